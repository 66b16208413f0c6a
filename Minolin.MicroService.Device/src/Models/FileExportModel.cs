/*
 * Describes how attendance logs are written as delimited text and writes them to a stream. Each
 * log becomes one record whose fields are formatted one by one through Utility.Format, using the
 * device lookup passed in. Separators go only between items, so there are no trailing separators.
 */
using Microsoft.AspNetCore.Http;
using Minolin.MicroService.Device.Definitions;
using System.Globalization;

namespace Minolin.MicroService.Device.Models;

public class FileExportModel
{
	public FileExportModel()
		: this(false)
	{
	}

	/// <summary>
	/// With setDefault false every property stays null or false; with true it fills a quoted
	/// comma-separated layout, and its last two fields have no FieldName and only a Formatting
	/// string.
	/// </summary>
	public FileExportModel(bool setDefault)
	{
		if (setDefault)
		{
			RecordSeparator = Environment.NewLine;
			FieldSeparator = ",";
			Name = "Default DataCenter";
			Fields = new()
			{
				new ExportFieldModel() { FieldName=AttendanceLogField.PersonelCode, FixedLength=10 , FillingChar="0", FillingDirection=FillingDirection.FromLeft, RightAdditive="\""  , LeftAdditive="\""},
				new ExportFieldModel() { FieldName=AttendanceLogField.Date,Formatting=@"HH\:mm\:ss"  , RightAdditive="\""  , LeftAdditive="\""},
				new ExportFieldModel() { FieldName=AttendanceLogField.Date,Formatting=@"{fa}yyyy/MM/dd"  , RightAdditive="\""  , LeftAdditive="\""},
				new ExportFieldModel() {
					FieldName=AttendanceLogField.LogType, ConversionModel = new()
					{
						new () { key = 0,Value="237"},
						new () { key = 1,Value="226" },
						new () { key = 2,Value="235"},
						new () { key = 3,Value="204" },
						new () { key = 4,Value="236"}
					} ,Formatting=@"X2"  , RightAdditive="\""  , LeftAdditive="\""},
				new ExportFieldModel() { Formatting=@"""08""" },
				new ExportFieldModel() { Formatting=@"""000""" }
				
			};
		}
	}

	public int? ID { get; set; }

	public bool IsEncrypted { get; set; }
	public string RecordSeparator { get; set; }
	public string FieldSeparator { get; set; }
	public List<ExportFieldModel> Fields { get; set; }
	public string Name { get; set; }

	/// <summary>
	/// Copies Fields into a new list whose ExportFieldModel items are shared with this instance; a
	/// null Fields stays null.
	/// </summary>
	public FileExportModel ShallowClone()
	{
		FileExportModel t = new FileExportModel()
		{
			Fields = Fields?.ToList(),
			RecordSeparator = RecordSeparator,
			FieldSeparator = FieldSeparator,
			ID = ID,
			IsEncrypted = IsEncrypted,
			Name = Name
		};
		return t;
	}

	/// <summary>
	/// Returns null on success or when Fields is null, and returns Unprocessable Entity as soon as
	/// one field fails to format; text already written stays in the writer.
	/// </summary>
	internal IResult? Format<T>(IEnumerable<T> data, StreamWriter sw, Dictionary<uint, DeviceBaseModel> devices) where T : IAttendanceLog
	{
		if (Fields != null)
		{
			var tips = new List<(string type, string property, object value)>();
			List<(string property, object value)> fieldTips = new();
			bool newLine = false;
			foreach (T? log in data)
			{
				// Writes the record separator before every log but the first; for two logs with
				// three fields the output is "a,b,c", a newline, then "d,e,f".
				if (newLine)
				{
					sw.Write(RecordSeparator);
				}

				int fieldCounter = 0;
				foreach (ExportFieldModel? field in Fields)
				{
					if (fieldCounter != 0)
					{
						sw.Write(FieldSeparator);
					}

					if (!Utility.Format(field, log, devices, fieldTips, out string fieldValue, out CultureInfo culture))
					{
						return Results.UnprocessableEntity(tips);
					}
					// Clears the tips so each field's call starts with an empty list.
					fieldTips.Clear();
					sw.Write(fieldValue);

					fieldCounter++;
				}
				newLine = true;
			}

		}

		return null;
	}
}
