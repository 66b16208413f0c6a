/*
 * Unit tests that drive the log formatters directly, with no service running.
 * FileExportModel.Format writes attendance logs as text through a StreamWriter, and
 * DatabaseTransferFieldModel.ConvertValue turns one log field into a typed column value. The tests
 * format the same afternoon punch, Punch, and look up device names in the one-entry Devices table.
 * Because of that, each expected string can be traced by hand from 14:05:09 on 21 March 2026.
 */
using System.Data;
using Microsoft.AspNetCore.Http;
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Controllers;
using Minolin.MicroService.Device.Models;
using Minolin.MicroService.Device.Properties;
using Minolin.MicroService.Device.Timmy.Server.Definitions;
using Xunit;

namespace Tests.Framework;

public class FieldFormattingTests
{
    /// <summary>
    /// Personnel code 42 on device 3. The afternoon hour separates 24-hour output from 12-hour
    /// output, and the date is 1405/01/01 in the Persian calendar, which the {J} formats expect.
    /// </summary>
    private static readonly AttendanceLog Punch = new AttendanceLog
    {
        PersonnelCode = 42, Date = new DateTime(2026, 3, 21, 14, 5, 9), DeviceID = 3, LogType = AttendanceLogType.Enter,
        AuthenticationType = IdentificationMode.Card
    };

    private static readonly Dictionary<uint, DeviceBaseModel> Devices = new() { [3] = new DeviceModel { ID = 3, Name = "Front gate" } };

    /// <summary>
    /// Formats the logs into memory and decodes the bytes as UTF-8. The StreamWriter's default
    /// encoding writes no byte-order mark, so the text compares directly with plain literals. The
    /// IResult is null on success.
    /// </summary>
    private static (IResult, string) Write(FileExportModel layout, params AttendanceLog[] logs)
    {
        using var text = new MemoryStream();
        using var writer = new StreamWriter(text);
        var result = layout.Format(logs, writer, Devices);
        // The writer buffers its output, so without this flush the stream could still be empty or
        // partial when it is read.
        writer.Flush();
        return (result, System.Text.Encoding.UTF8.GetString(text.ToArray()));
    }

    [Fact]
    public void The_default_layout_writes_quoted_padded_fields_one_record_a_line()
    {
        var second = new AttendanceLog { PersonnelCode = 7, Date = new DateTime(2026, 12, 1, 8, 0, 0), LogType = AttendanceLogType.Exit };
        // FileExportModel(true) builds the default layout. The expected text shows its rules:
        // quoted fields separated by commas, the personnel code padded with zeros to ten digits,
        // the time as HH:mm:ss, the Persian date, and records joined by Environment.NewLine with
        // none after the last record.
        var (result, text) = Write(new FileExportModel(true), Punch, second);
        Assert.Null(result);
        Assert.Equal("\"0000000042\",\"14:05:09\",\"1405/01/01\",\"226\",\"08\",\"000\"" + Environment.NewLine
            + "\"0000000007\",\"08:00:00\",\"1405/09/10\",\"235\",\"08\",\"000\"", text);
    }

    [Fact]
    public void Fields_follow_padding_additive_conversion_calendar_and_time_rules()
    {
        // Each field tests one rule: FixedLength padding with FillingChar on the side
        // FillingDirection names, additives placed outside the padded width, a conversion list
        // tried before Formatting, and Date formats with a {J} or {G} calendar prefix or the mmm
        // and sss totals.
        var layout = new FileExportModel
        {
            FieldSeparator = "|",
            Fields =
            [
                new ExportFieldModel { FieldName = AttendanceLogField.PersonelCode, FixedLength = 6, FillingChar = "_", FillingDirection = FillingDirection.FromRight, LeftAdditive = "P-" },
                new ExportFieldModel { FieldName = AttendanceLogField.DeviceName },
                new ExportFieldModel { FieldName = AttendanceLogField.AuthenticationType, ConversionModel = [new ConversionItem { key = 2, Value = "C" }] },
                new ExportFieldModel { FieldName = AttendanceLogField.LogType, Formatting = "X2", ConversionModel = [new ConversionItem { key = 0, Value = "N" }] },
                new ExportFieldModel { FieldName = AttendanceLogField.Date, Formatting = "{J}yyyy/MM/dd" },
                new ExportFieldModel { FieldName = AttendanceLogField.Date, Formatting = "{G}yyyy-MM-dd HH:mm" },
                new ExportFieldModel { FieldName = AttendanceLogField.Date, Formatting = "mmm" },
                new ExportFieldModel { FieldName = AttendanceLogField.Date, Formatting = "sss" },
                new ExportFieldModel { FieldName = AttendanceLogField.Custom, ConstantValue = "X", RightAdditive = ";" },
                new ExportFieldModel { FieldName = AttendanceLogField.DeviceID, FixedLength = 3, FillingChar = "0" },
            ]
        };
        var (result, text) = Write(layout, Punch);
        Assert.Null(result);
        // Traced by hand: 42 padded on the right to six characters gives 42____, then P- goes in
        // front. Card converts through key 2 to C. Enter has no entry at key 0, so its value 1 is
        // formatted with X2 as 01. For mmm, 14×60+5 = 845 minutes plus 9/60 = 0.15. For sss,
        // 14×3600+5×60+9 = 50709 seconds. DeviceID 3 is padded on the left by default to 003.
        Assert.Equal("P-42____|Front gate|C|01|1405/01/01|2026-03-21 14:05|845.15|50709|X;|003", text);
    }

    /// <summary>
    /// A bare subclass, built with a null argument, so the test can call GetExportFieldNames and
    /// get the fields and formats offered to users.
    /// </summary>
    private class Layouts() : FileExportBase(null);

    [Fact]
    public void The_offered_date_formats_write_the_month_and_the_12_hour_marker()
    {
        var offered = new Layouts().GetExportFieldNames().Single(n => n.Name == "Date").FormattingItems;
        // Adds one Date column for each offered format, in the same order, so each written value
        // lines up with its offered entry by index.
        var layout = new FileExportModel { FieldSeparator = "|", Fields = offered.Select(n => new ExportFieldModel { FieldName = AttendanceLogField.Date, Formatting = n.Formatting }).ToList() };
        var values = Write(layout, Punch).Item2.Split('|');
        // A 12-hour time ends with its culture's afternoon marker, not with the minutes or seconds.
        Assert.All(offered.Zip(values).Where(n => n.First.Formatting.Contains("hh")), n => Assert.False(char.IsDigit(n.Second[^1]), n.Second));
        // The Gregorian month-day format writes 03/21 for 21 March. Its index is found by matching
        // its Description against the resource strings.
        Assert.Equal("03/21", values[offered.FindIndex(n => n.Description == Resources.Gregorian + " - " + Resources.Month_Day)]);
    }

    [Fact]
    public void A_format_that_fails_stops_the_export_with_422()
    {
        // A single letter is read as a standard DateTime format string, and Q is not one.
        // Formatting therefore throws, and Format answers with an error result instead of null.
        var layout = new FileExportModel { Fields = [new ExportFieldModel { FieldName = AttendanceLogField.Date, Formatting = "Q" }] };
        var (result, _) = Write(layout, Punch);
        Assert.Equal(StatusCodes.Status422UnprocessableEntity, ((IStatusCodeHttpResult)result).StatusCode);
    }

    [Fact]
    public void Transfer_values_are_converted_for_each_column_type()
    {
        // Wraps the first ConvertValue overload. That overload reports success by its return
        // value, adds any problems to the given list and passes the value out. This helper fails
        // the test whenever the call returns false.
        object Convert(DatabaseTransferFieldModel field, out List<(string message, object param)> messages)
        {
            messages = new();
            Assert.True(field.ConvertValue(Punch, Devices, messages, out var value));
            return value;
        }
        // The value is cast to the column's CLR type: BigInt to long, SmallInt to short and
        // TinyInt to byte. Enter becomes 1 and Card becomes 2.
        Assert.Equal(42L, Convert(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.PersonelCode, DestinationFieldType = SqlDbType.BigInt }, out _));
        Assert.Equal((short)1, Convert(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.LogType, DestinationFieldType = SqlDbType.SmallInt }, out _));
        Assert.Equal((byte)2, Convert(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.AuthenticationType, DestinationFieldType = SqlDbType.TinyInt }, out _));
        Assert.Equal(46100, Convert(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Date, DestinationFieldType = SqlDbType.Int }, out _));
        // DateTime2 keeps the DateTime as it is. NVarChar applies Formatting first, so the same
        // field can fill a text column with a Persian date.
        Assert.Equal(Punch.Date, Convert(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Date, DestinationFieldType = SqlDbType.DateTime2 }, out _));
        Assert.Equal("1405/01/01", Convert(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Date, DestinationFieldType = SqlDbType.NVarChar, Formatting = "{J}yyyy/MM/dd" }, out _));
        Assert.Equal("Front gate", Convert(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.DeviceName, DestinationFieldType = SqlDbType.VarChar }, out _));
        // These three set no field. Each expects the number written in Formatting, parsed as
        // decimal, double or float according to the column type.
        Assert.Equal(12.5m, Convert(new DatabaseTransferFieldModel { DestinationFieldType = SqlDbType.Decimal, Formatting = "12.5" }, out _));
        Assert.Equal(12.345678901d, Convert(new DatabaseTransferFieldModel { DestinationFieldType = SqlDbType.Float, Formatting = "12.345678901" }, out _));
        Assert.Equal(1.5f, Convert(new DatabaseTransferFieldModel { DestinationFieldType = SqlDbType.Real, Formatting = "1.5" }, out _));

        // Nulls: a nullable column takes IfNull or DBNull; a non-nullable one is reported.
        Assert.Equal("none", Convert(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Custom, DestinationFieldType = SqlDbType.VarChar, IsNullable = true, IfNull = "none" }, out _));
        Assert.Equal(DBNull.Value, Convert(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Custom, DestinationFieldType = SqlDbType.VarChar, IsNullable = true }, out _));
        // A non-nullable column still returns true, but with a null value and one message that
        // names the DestinationField.
        Assert.Null(Convert(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Custom, DestinationField = "Code", DestinationFieldType = SqlDbType.VarChar }, out var messages));
        Assert.Equal("Code can't be null.", Assert.Single(messages).message);

        var unsupported = new List<(string message, object param)>();
        // There is no conversion from the personnel code to Bit. The call returns false, and its
        // message names both the field and the SqlDbType.
        Assert.False(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.PersonelCode, DestinationFieldType = SqlDbType.Bit }.ConvertValue(Punch, Devices, unsupported, out _));
        Assert.Equal("PersonelCode can't be converted to Bit.", Assert.Single(unsupported).message);
        Assert.False(new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Date, DestinationFieldType = SqlDbType.VarChar, Formatting = "Q" }.ConvertValue(Punch, Devices, unsupported, out _));
    }

    [Fact]
    public void The_scheduled_transfer_conversion_maps_formats_pads_and_types_values()
    {
        // The second ConvertValue overload takes a plain map from ID to name instead of device
        // models, and it returns the value directly.
        var names = new Dictionary<uint, string> { [3] = "Front gate" };
        // Copies the Timax table into ConversionItem form. Card maps through it to 235, which is
        // then typed as Int.
        var timax = FieldConversionModel.Timax.Conversion.Select(n => new ConversionItem { key = n.Key, Value = n.Value }).ToList();
        Assert.Equal(235, new DatabaseTransferFieldModel { FieldName = AttendanceLogField.AuthenticationType, DestinationFieldType = SqlDbType.Int, ConversionModel = timax }.ConvertValue(Punch, names));
        Assert.Equal(1L, new DatabaseTransferFieldModel { FieldName = AttendanceLogField.LogType, DestinationFieldType = SqlDbType.BigInt }.ConvertValue(Punch, names));
        // sss yields 50709 seconds, and the Float column parses that text into a double.
        Assert.Equal(50709d, new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Date, DestinationFieldType = SqlDbType.Float, Formatting = "sss" }.ConvertValue(Punch, names));
        Assert.Equal("1405/01/01", new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Date, DestinationFieldType = SqlDbType.NVarChar, Formatting = "{J}yyyy/MM/dd" }.ConvertValue(Punch, names));
        // Padding applies to the value alone, turning 42 into 00042. The additives then wrap the
        // padded text.
        Assert.Equal("[00042]", new DatabaseTransferFieldModel { FieldName = AttendanceLogField.PersonelCode, DestinationFieldType = SqlDbType.VarChar, FixedLength = 5, FillingChar = "0", LeftAdditive = "[", RightAdditive = "]" }.ConvertValue(Punch, names));
        Assert.Equal("Front gate", new DatabaseTransferFieldModel { FieldName = AttendanceLogField.DeviceName, DestinationFieldType = SqlDbType.NChar }.ConvertValue(Punch, names));
        Assert.Equal("Front gate", new DatabaseTransferFieldModel { FieldName = AttendanceLogField.DeviceName, DestinationFieldType = SqlDbType.Char }.ConvertValue(Punch, names));
        // An absent image becomes DBNull. The next line shows that a present image passes through
        // as its bytes.
        Assert.Equal(DBNull.Value, new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Image, DestinationFieldType = SqlDbType.VarBinary }.ConvertValue(Punch, names));
        Assert.Equal(new byte[] { 1, 2 }, new DatabaseTransferFieldModel { FieldName = AttendanceLogField.Image, DestinationFieldType = SqlDbType.VarBinary }.ConvertValue(new AttendanceLog { Image = [1, 2] }, names));
        // Formatting 000 gives 003, which the Int column parses back to 3, so the padding doesn't
        // survive in a numeric column.
        Assert.Equal(3, new DatabaseTransferFieldModel { FieldName = AttendanceLogField.DeviceID, DestinationFieldType = SqlDbType.Int, Formatting = "000" }.ConvertValue(Punch, names));

        // The default transfer's Date and Time columns of an afternoon punch.
        var transfer = new DatabaseTransferModel(true).Fields;
        // The default transfer writes the date as yyMMdd (2026-03-21 becomes 260321) and the time
        // on a 24-hour clock (14:05:09 becomes 140509).
        Assert.Equal((260321, 140509), (transfer[1].ConvertValue(Punch, names), transfer[2].ConvertValue(Punch, names)));
    }
}
