/*
 * Maps numeric keys to output strings with a default, and offers a key-value pair type for such
 * mappings.
 */
namespace Minolin.MicroService.Device.Models;

public class FieldConversionModel
{
	public FieldConversionModel()
	{
		Conversion = new Dictionary<long, string>();
	}

	public Dictionary<long, string> Conversion { get; set; }
	public long Default { get; set; }
	/// <summary>
	/// Counts the entries in Conversion; the constructor creates an empty dictionary, so this is
	/// zero until entries are added.
	/// </summary>
	public int Count => Conversion.Count;

	/// <summary>
	/// Ready-made mapping for keys 0 to 4, whose Default of 237 matches the string for key 0.
	/// </summary>
	public static readonly FieldConversionModel Timax = new()
	{
		Default = 237,
		Conversion = new()
						{
							{ 0 , "237" },
							{ 1 , "226" },
							{ 2 , "235" },
							{ 3 , "204" },
							{ 4 , "236" }
						}
	};
}

public class ConversionItem
{
	public ConversionItem()
	{
		key = 0;
		Value = string.Empty;
	}
	public long key { get; set; }
	public string Value { get; set; }
}
