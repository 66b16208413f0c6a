using System.Globalization;
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Properties;

namespace Minolin.MicroService.Device.Models;

/// <summary>
/// Turns one field of one attendance log into text, by the rules of a file-export or transfer field.
/// </summary>
internal static class Utility
{
	/// <summary>
	/// The culture used when a format names none, as for the transfer fields.
	/// </summary>
	private static readonly CultureInfo prvCulture = new CultureInfo("en");

	/// <summary>
	/// Gives the field's value as text: the log's value (the device name from devices; Custom is
	/// ConstantValue; a field with no FieldName is its Formatting text as a literal), enum fields
	/// mapped through ConversionModel by number, then Formatting, then FixedLength padding with
	/// FillingChar from FillingDirection, then the additives. culture is the culture the text was
	/// written with. A format that fails adds a message and gives false.
	/// </summary>
	internal static bool Format(IFormatInfoProvider field, IAttendanceLog log, Dictionary<uint, DeviceBaseModel> devices,
		List<(string message, object param)> messages, out string value, out CultureInfo culture)
	{
		value = null;
		culture = prvCulture;
		object temp = null;
		bool isEnum = false;
		switch (field.FieldName)
		{
			case null:
				temp = field.Formatting;
				break;
			case AttendanceLogField.PersonelCode:
				temp = log.PersonnelCode;
				break;
			case AttendanceLogField.Date:
				temp = log.Date;
				break;
			case AttendanceLogField.DeviceID:
				temp = log.DeviceID;
				break;
			case AttendanceLogField.DeviceName:
				temp = devices != null && devices.TryGetValue(log.DeviceID, out var device) ? device?.Name : "";
				break;
			case AttendanceLogField.AuthenticationType:
				temp = (long)log.AuthenticationType;
				isEnum = true;
				break;
			case AttendanceLogField.LogType:
				temp = (long)log.LogType;
				isEnum = true;
				break;
			case AttendanceLogField.Image:
				temp = log.Image == null ? null : Convert.ToBase64String(log.Image);
				break;
			case AttendanceLogField.ReceiveDateTime:
				temp = DateTime.Now;
				break;
			case AttendanceLogField.Custom:
				temp = field.ConstantValue;
				break;
		}

		if (isEnum)
		{
			var conversion = field.ConversionModel?.FirstOrDefault(n => n.key == (long)temp);
			if (conversion != null && !string.IsNullOrEmpty(conversion.Value))
				temp = conversion.Value;
		}

		if (field.FieldName != null && !string.IsNullOrEmpty(field.Formatting) && temp is IFormattable formattable)
		{
			try
			{
				temp = temp is DateTime date
					? date.Formatting(field.Formatting, culture, out culture)
					: formattable.ToString(field.Formatting, culture);
			}
			catch (FormatException)
			{
				messages.Add((string.Format(Resources.Error_FieldFormatting, field.FieldName, field.Formatting), null));
				return false;
			}
		}

		string text = temp is IFormattable number ? number.ToString(null, culture) : temp as string;
		if (field.FixedLength != null && !string.IsNullOrEmpty(field.FillingChar))
		{
			text = field.FillingDirection == FillingDirection.FromRight
				? text?.PadRight(field.FixedLength.Value, field.FillingChar.First())
				: text?.PadLeft(field.FixedLength.Value, field.FillingChar.First());
		}
		if (!string.IsNullOrEmpty(field.LeftAdditive))
			text = field.LeftAdditive + text;
		if (!string.IsNullOrEmpty(field.RightAdditive))
			text = text + field.RightAdditive;

		value = text;
		return true;
	}

	/// <summary>
	/// Writes a date by a format that may start with {J} or {j} (Persian calendar), {G} (Gregorian),
	/// {fa} or {en} (that culture); "mmm" and "sss" give the minutes or seconds since midnight.
	/// </summary>
	internal static string Formatting(this DateTime date, string format, CultureInfo culture)
	{
		return date.Formatting(format, culture, out _);
	}

	private static string Formatting(this DateTime date, string format, CultureInfo culture, out CultureInfo used)
	{
		used = culture;
		if (format.StartsWith("{J}") || format.StartsWith("{j}") || format.StartsWith("{fa}"))
			used = new CultureInfo("fa");
		else if (format.StartsWith("{G}") || format.StartsWith("{en}"))
			used = new CultureInfo("en");
		if (format.StartsWith('{'))
			format = format.Substring(format.IndexOf('}') + 1);

		if (format == "mmm")
			return date.TimeOfDay.TotalMinutes.ToString(used);
		if (format == "sss")
			return date.TimeOfDay.TotalSeconds.ToString(used);
		return date.ToString(format, used);
	}
}
