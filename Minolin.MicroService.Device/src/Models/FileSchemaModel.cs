/*
 * Classes that describe export fields by name, description and type, with their formatting strings
 * and enumerator values, each with a description.
 */
namespace Minolin.MicroService.Device.Models;

public class ExportFieldNames
{
	public string Name { get; set; }
	public string Description { get; set; }
	public string Type { get; set; }
	public List<FormattingItem> FormattingItems { get; set; }
	public List<EnumeratorItem> EnumeratorValues { get; set; }
}

public class FormattingItem
{
	public string Formatting { get; set; }
	public string Description { get; set; }
}

public class EnumeratorItem
{
	public string Description { get; set; }
	public object Value { get; set; }
}
