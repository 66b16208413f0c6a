/*
 * Turns one attendance log entry into the value for one destination database column, following
 * this record's mapping settings. The internal ConvertValue chooses its path by column type. For a
 * non-text column with a source field, it reads the log member straight into the matching CLR
 * type; otherwise it passes the entry to Utility.Format and parses the resulting string, adding
 * any problems to the caller's message list. The public ConvertValue takes the source field, maps
 * enum codes through ConversionModel, applies Formatting, padding and additives, and then converts
 * the result to the CLR type that ConvertType gives for DestinationFieldType. That public overload
 * also writes FillingDirection back onto the record when it is unset.
 */
using System.Data;
using System.Globalization;
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Properties;

namespace Minolin.MicroService.Device.Models;

/// <summary>
/// Mapping of one source attendance field, or a constant, to one destination column, together with
/// the formatting, padding and null rules applied on the way.
/// </summary>
public record DatabaseTransferFieldModel: IFormatInfoProvider
{
    /// <summary>
    /// Fixed English culture used by the public ConvertValue for Formatting and for the final
    /// DateTime conversion, so that output does not follow the machine's culture for those steps.
    /// </summary>
    private static CultureInfo _culture = new CultureInfo("en");
    /// <summary>
    /// Day zero for integer date columns: a Date ten days after G1900 is stored as 10.
    /// </summary>
    private static readonly DateTime G1900 = new DateTime(1900, 1, 1);
    public int? ID { get; set; }
    public int? SqlTypeLength { get; set; }
    /// <summary>
    /// Column name, used in this record only in the message for a null going into a non-nullable
    /// column.
    /// </summary>
    public string DestinationField { get; set; }
    public SqlDbType? DestinationFieldType { get; set; }
    /// <summary>
    /// Read only by the internal ConvertValue, when it decides what an empty value becomes.
    /// </summary>
    public bool IsNullable { get; set; }
    public AttendanceLogField? FieldName { get; set; }
    public string Formatting { get; set; }
    /// <summary>
    /// Target width for padding; it has an effect only together with a non-empty FillingChar.
    /// </summary>
    public int? FixedLength { get; set; }
    /// <summary>
    /// Only the first character is used as padding.
    /// </summary>
    public string FillingChar { get; set; }
    /// <summary>
    /// Null is treated as FromLeft, and the public ConvertValue stores that default back here.
    /// </summary>
    public FillingDirection? FillingDirection { get; set; }
    public bool IsUnique { get; set; }
    /// <summary>
    /// Used by the internal ConvertValue when a nullable column gets no value; a null IfNull there
    /// gives DBNull instead.
    /// </summary>
    public string IfNull { get; set; }
    /// <summary>
    /// Maps numeric enum codes, such as those of LogType and AuthenticationType, to replacement
    /// text in the public ConvertValue; the first item whose key matches and whose Value is
    /// non-empty wins.
    /// </summary>
    public List<ConversionItem> ConversionModel { get; set; }
    public string RightAdditive { get; set; }
    public string LeftAdditive { get; set; }
    /// <summary>
    /// Source value for the Custom field; "now" and "today", in any letter case, become the current
    /// time or date when the column maps to DateTime.
    /// </summary>
    public string ConstantValue { get; set; }

    /// <summary>
    /// Builds the column value and reports problems through messages. It returns false only when
    /// the typed path finds no supported conversion or when Utility.Format fails; parse failures
    /// and unknown column types add a message but still return true, so callers must also compare
    /// the message count.
    /// </summary>
    internal bool ConvertValue(IAttendanceLog log, Dictionary<uint, DeviceBaseModel> devices,
        List<(string message, object param)> messages, out object value)
    {
        value = default;
        // Snapshot of the message count, so that the null handling at the end reacts only to
        // messages added by this call.
        var messageCount = messages.Count;
        // Typed path: a source field is set and the column is not a text type. A null
        // DestinationFieldType also passes this test and then ends as unsupported. Text columns
        // and mappings without a FieldName go through Utility.Format instead.
        if (FieldName != null && DestinationFieldType != SqlDbType.Char && DestinationFieldType != SqlDbType.NChar &&
            DestinationFieldType != SqlDbType.Text && DestinationFieldType != SqlDbType.NText &&
            DestinationFieldType != SqlDbType.VarChar && DestinationFieldType != SqlDbType.NVarChar)
        {
            var pending = false;
            switch (DestinationFieldType)
            {
                case SqlDbType.Binary:
                case SqlDbType.Image:
                case SqlDbType.VarBinary:
                    // Binary columns take the raw image whatever FieldName is; a null image falls
                    // through to the null handling at the end.
                    value = log.Image;
                    break;
                default:
                    pending = true;
                    break;
            }


            // Only a column that is not binary is converted by type, and only without Formatting.
            if (pending && Formatting == null)
            {
                pending = false;
                switch (DestinationFieldType)
                {
                    case SqlDbType.TinyInt:
                        switch (FieldName!.Value)
                        {
                            case AttendanceLogField.PersonelCode:
                                // Narrowing casts: in an unchecked context an integral code over
                                // 255 wraps, so 300 becomes 44, and no message is added.
                                value = (byte)log.PersonnelCode;
                                break;
                            case AttendanceLogField.DeviceID:
                                value = (byte)log.DeviceID;
                                break;
                            case AttendanceLogField.LogType:
                                // Enums are cast through int first to get their numeric code.
                                value = (byte)(int)log.LogType;
                                break;
                            case AttendanceLogField.AuthenticationType:
                                value = (byte)(int)log.AuthenticationType;
                                break;
                            default:
                                pending = true;
                                break;
                        }

                        break;
                    case SqlDbType.SmallInt:
                        switch (FieldName!.Value)
                        {
                            case AttendanceLogField.PersonelCode:
                                value = (short)log.PersonnelCode;
                                break;
                            case AttendanceLogField.DeviceID:
                                value = (short)log.DeviceID;
                                break;
                            case AttendanceLogField.LogType:
                                value = (short)(int)log.LogType;
                                break;
                            case AttendanceLogField.AuthenticationType:
                                value = (short)(int)log.AuthenticationType;
                                break;
                            default:
                                pending = true;
                                break;
                        }

                        break;
                    case SqlDbType.Int:
                        switch (FieldName!.Value)
                        {
                            case AttendanceLogField.PersonelCode:
                                value = (int)log.PersonnelCode;
                                break;
                            case AttendanceLogField.DeviceID:
                                value = (int)log.DeviceID;
                                break;
                            case AttendanceLogField.LogType:
                                value = (int)log.LogType;
                                break;
                            case AttendanceLogField.AuthenticationType:
                                value = (int)log.AuthenticationType;
                                break;
                            case AttendanceLogField.Date:
                                // Whole days since G1900: a Date 10 days and 6 hours later gives
                                // 10, and dates before G1900 give negative numbers.
                                value = (log.Date - G1900).Days;
                                break;
                            default:
                                pending = true;
                                break;
                        }

                        break;
                    case SqlDbType.BigInt:
                        switch (FieldName!.Value)
                        {
                            case AttendanceLogField.PersonelCode:
                                value = log.PersonnelCode;
                                break;
                            case AttendanceLogField.DeviceID:
                                value = (long)log.DeviceID;
                                break;
                            case AttendanceLogField.LogType:
                                value = (long)(int)log.LogType;
                                break;
                            case AttendanceLogField.AuthenticationType:
                                value = (long)(int)log.AuthenticationType;
                                break;
                            case AttendanceLogField.Date:
                                value = (long)(log.Date - G1900).Days;
                                break;
                            case AttendanceLogField.ReceiveDateTime:
                                // Ticks are 100-nanosecond units, so dividing by 10,000,000 gives
                                // whole seconds of local time since the start of year 1.
                                value = (DateTime.Now.Ticks / 10_000_000);
                                break;
                            default:
                                pending = true;
                                break;
                        }

                        break;
                    case SqlDbType.DateTime:
                    case SqlDbType.SmallDateTime:
                    case SqlDbType.Date:
                    case SqlDbType.DateTime2:
                        switch (FieldName!.Value)
                        {
                            case AttendanceLogField.Date:
                                value = log.Date;
                                break;
                            case AttendanceLogField.ReceiveDateTime:
                                // The receive time is the local clock at the moment of conversion,
                                // not a value taken from the log.
                                value = DateTime.Now;
                                break;
                            default:
                                pending = true;
                                break;
                        }

                        break;
                    case SqlDbType.DateTimeOffset:
                        switch (FieldName!.Value)
                        {
                            case AttendanceLogField.Date:
                                // The offset comes from the DateTime's Kind, so a local or
                                // unspecified Date gets the local zone's offset.
                                value = new DateTimeOffset(log.Date);
                                break;
                            case AttendanceLogField.ReceiveDateTime:
                                value = new DateTimeOffset(DateTime.Now);
                                break;
                            default:
                                pending = true;
                                break;
                        }

                        break;
                    default:
                        pending = true;
                        break;
                }
            }


            // Still pending means no case matched. This includes every non-binary column that has
            // Formatting set, because the typed switch is then skipped and such a column is
            // reported and rejected here.
            if (pending)
            {
                messages.Add((string.Format(Resources.Error_ConversionNotSupported, FieldName, DestinationFieldType),
                    null));
                return false;
            }
        }
        else
        {
            // Utility.Format yields the string and the culture to parse it with; a false result
            // ends the call with false.
            if (!Utility.Format(this, log, devices, messages, out var s, out var culture)) return false;

            // A null string leaves value null, which the null handling below turns into IfNull,
            // DBNull or an error message.
            if (s != null)
            {
                bool parsing;
                switch (DestinationFieldType)
                {
                    // NumberStyles.Any lets the text carry a sign, thousands separators, a
                    // currency symbol, an exponent and a decimal point in the given culture.
                    case SqlDbType.BigInt:
                        // On failure the parsed value is the type's default, such as 0.
                        parsing = long.TryParse(s, NumberStyles.Any, culture, out var lv);
                        value = lv;

                        break;
                    case SqlDbType.Decimal:
                    case SqlDbType.Money:
                    case SqlDbType.SmallMoney:
                        parsing = decimal.TryParse(s, NumberStyles.Any, culture, out var dv);
                        value = dv;

                        break;
                    case SqlDbType.Float:
                        parsing = double.TryParse(s, NumberStyles.Any, culture, out var fv);
                        value = fv;

                        break;
                    case SqlDbType.Real:
                        parsing = float.TryParse(s, NumberStyles.Any, culture, out var dbv);
                        value = dbv;
                        break;
                    case SqlDbType.Int:
                        parsing = int.TryParse(s, NumberStyles.Any, culture, out var iv);
                        value = iv;

                        break;
                    case SqlDbType.SmallInt:
                        parsing = short.TryParse(s, NumberStyles.Any, culture, out var sv);
                        value = sv;

                        break;
                    case SqlDbType.TinyInt:
                        parsing = byte.TryParse(s, NumberStyles.Any, culture, out var bv);
                        value = bv;

                        break;
                    case SqlDbType.Char:
                    case SqlDbType.NChar:
                    case SqlDbType.NText:
                    case SqlDbType.NVarChar:
                    case SqlDbType.Text:
                    case SqlDbType.VarChar:
                        value = s;
                        parsing = true;
                        break;
                    // Any other column type, such as Bit or a date type, adds a cannot-convert
                    // message and leaves value null. Because a message was added, the null
                    // handling is skipped and the method still returns true.
                    default:
                        messages.Add((string.Format(Resources.Error_CanNotConvert, FieldName, s,
                            DestinationFieldType), null));
                        parsing = true;
                        break;
                }


                // A failed parse adds a message and still returns true; that message also stops
                // the null handling from replacing the value.
                if (!parsing)
                {
                    messages.Add((string.Format(Resources.Error_ConversionNotSupported, FieldName,
                        DestinationFieldType), null));
                }
            }
        }

        // Runs only when this call added no message. A nullable column gets IfNull as a string, or
        // DBNull; a non-nullable column keeps a null value and adds a message.
        if (messageCount == messages.Count && value == null)
        {
            if (IsNullable)
            {
                if (IfNull == null)
                    value = DBNull.Value;
                else
                    value = IfNull;
            }
            else
            {
                value = null;
                messages.Add((string.Format(Resources.Error_NonNullableNullInsert, DestinationField),
                    null));
            }
        }

        return true;
    }

    /// <summary>
    /// Maps the destination SqlDbType to the TypeCode that the public ConvertValue converts its
    /// final value to. Binary, image, GUID and variant columns map to Object, so their value is
    /// returned as is; Real maps to Double and DateTimeOffset to DateTime. A null or unlisted type
    /// gives Object.
    /// </summary>
    internal TypeCode ConvertType(SqlDbType? type)
    {
        if (type == null) return TypeCode.Object;
        switch (type)
        {
            case SqlDbType.BigInt:
                return TypeCode.Int64;
            case SqlDbType.Binary:
                return TypeCode.Object;
            case SqlDbType.Bit:
                return TypeCode.Boolean;
            case SqlDbType.Char:
                return TypeCode.String;
            case SqlDbType.DateTime:
                return TypeCode.DateTime;
            case SqlDbType.Decimal:
                return TypeCode.Decimal;
            case SqlDbType.Float:
                return TypeCode.Double;
            case SqlDbType.Image:
                return TypeCode.Object;
            case SqlDbType.Int:
                return TypeCode.Int32;
            case SqlDbType.Money:
                return TypeCode.Decimal;
            case SqlDbType.NChar:
                return TypeCode.String;
            case SqlDbType.NText:
                return TypeCode.String;
            case SqlDbType.NVarChar:
                return TypeCode.String;
            case SqlDbType.Real:
                return TypeCode.Double;
            case SqlDbType.UniqueIdentifier:
                return TypeCode.Object;
            case SqlDbType.SmallDateTime:
                return TypeCode.DateTime;
            case SqlDbType.SmallInt:
                return TypeCode.Int16;
            case SqlDbType.SmallMoney:
                return TypeCode.Decimal;
            case SqlDbType.Text:
                return TypeCode.String;
            // Timestamp, Xml, Udt and Structured are all treated as strings.
            case SqlDbType.Timestamp:
                return TypeCode.String;
            case SqlDbType.TinyInt:
                return TypeCode.Byte;
            case SqlDbType.VarBinary:
                return TypeCode.Object;
            case SqlDbType.VarChar:
                return TypeCode.String;
            case SqlDbType.Variant:
                return TypeCode.Object;
            case SqlDbType.Xml:
                return TypeCode.String;
            case SqlDbType.Udt:
                return TypeCode.String;
            case SqlDbType.Structured:
                return TypeCode.String;
            case SqlDbType.Date:
                return TypeCode.DateTime;
            case SqlDbType.Time:
                return TypeCode.DateTime;
            case SqlDbType.DateTime2:
                return TypeCode.DateTime;
            case SqlDbType.DateTimeOffset:
                return TypeCode.DateTime;
            default:
                return TypeCode.Object;
        }
    }

    /// <summary>
    /// Single-row conversion: picks the source value and its TypeCode by FieldName, then applies
    /// enum mapping, Formatting, FixedLength padding and the additives, each of which may turn it
    /// into a string, and converts the result to ConvertType(DestinationFieldType). It does not
    /// read IsNullable or IfNull, so any null result becomes DBNull.
    /// </summary>
    public object ConvertValue(IAttendanceLog model, Dictionary<uint, string> DeviceNames)
    {
        object temp = null;
        // Tracks what temp currently holds so that the formatting switch can unbox it. A FieldName
        // with no case below leaves temp null and this at Object.
        var convertedType = TypeCode.Object;
        var isImage = false;
        var isEnum = false;
        var type = ConvertType(DestinationFieldType);
        switch (FieldName)
        {
            case AttendanceLogField.DeviceID:
                temp = model.DeviceID;
                convertedType = TypeCode.UInt32;
                break;
            case AttendanceLogField.DeviceName:
                // An unknown device ID gives an empty name rather than null.
                temp = DeviceNames.ContainsKey(model.DeviceID) ? DeviceNames[model.DeviceID] : "";
                convertedType = TypeCode.String;
                break;
            case AttendanceLogField.ReceiveDateTime:
                temp = DateTime.Now;
                convertedType = TypeCode.DateTime;
                break;
            case AttendanceLogField.PersonelCode:
                temp = model.PersonnelCode;
                convertedType = TypeCode.Int64;
                break;
            case AttendanceLogField.AuthenticationType:
                temp = model.AuthenticationType;
                convertedType = TypeCode.Int32;
                isEnum = true;
                break;
            case AttendanceLogField.Date:
                temp = model.Date;
                convertedType = TypeCode.DateTime;
                break;
            case AttendanceLogField.Image:
                temp = model.Image;
                // Image carries TypeCode.SByte only as a marker. isImage makes the image skip
                // formatting, padding and the additives, and it is returned as is.
                convertedType = TypeCode.SByte;
                isImage = true;
                break;
            case AttendanceLogField.LogType:
                temp = model.LogType;
                isEnum = true;
                convertedType = TypeCode.Int32;
                break;
            case AttendanceLogField.Custom:
                temp = ConstantValue;
                convertedType = TypeCode.String;
                // "now" and "today" are recognised only when the column maps to DateTime;
                // otherwise the constant stays as text.
                if (type == TypeCode.DateTime)
                {
                    if (ConstantValue?.ToLower() == "now")
                    {
                        temp = DateTime.Now;
                        convertedType = TypeCode.DateTime;
                    }

                    if (ConstantValue?.ToLower() == "today")
                    {
                        temp = DateTime.Today;
                        convertedType = TypeCode.DateTime;
                    }
                }

                break;
        }

        // An enum field resolves to text from ConversionModel, to the enum's name for string
        // columns, or to its Int64 code otherwise. For example, code 2 with a ConversionModel item
        // keyed 2 and valued "X" becomes "X".
        if (isEnum)
        {
            var value = Convert.ToInt64(temp);
            var conv = ConversionModel?.FirstOrDefault(n => n.key == value);
            if (conv != null && !string.IsNullOrEmpty(conv.Value))
            {
                temp = conv.Value;
                convertedType = TypeCode.String;
                isEnum = false;
            }
            else
            {
                if (type == TypeCode.String)
                {
                    // An enum's ToString gives the member name, or the number when the value has
                    // no named member.
                    temp = temp != null ? temp.ToString() : null;
                    convertedType = TypeCode.String;
                    isEnum = false;
                }
                else

                {
                    temp = value;
                    convertedType = TypeCode.Int64;
                    isEnum = false;
                }
            }
        }

        if (!isImage)
        {
            if (!string.IsNullOrEmpty(Formatting))
            {
                var mFormat = Formatting;
                bool check = false;
                // mmm and sss turn a DateTime into minutes or seconds since midnight as a double,
                // so 08:30:15 gives 510.25 or 30615. convertedType stays DateTime, so the padding
                // step later falls back to ToString.
                if (convertedType == TypeCode.DateTime)
                {
                    if (mFormat == "mmm")
                    {
                        temp = (temp as DateTime?)?.TimeOfDay.TotalMinutes;
                        check = true;
                    }
                    else if (mFormat == "sss")
                    {
                        temp = (temp as DateTime?)?.TimeOfDay.TotalSeconds;
                        check = true;
                    }
                }


                if (!check)
                {
                    // Unboxes temp as the type that convertedType names and formats it with
                    // _culture. String, Boolean and Char have no case, so Formatting leaves text
                    // untouched.
                    switch (convertedType)
                    {
                        case TypeCode.SByte:
                            temp = ((sbyte?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.Byte:
                            ((byte?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.Int16:
                            temp = ((short?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.UInt16:
                            temp = ((ushort?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.Int32:
                            temp = ((int?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.UInt32:
                            temp = ((uint?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.Int64:
                            temp = ((long?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.UInt64:
                            temp = ((ulong?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.Single:
                            temp = ((float?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.Double:
                            temp = ((double?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.Decimal:
                            temp = ((decimal?)temp)?.ToString(mFormat, _culture);
                            break;
                        case TypeCode.DateTime:
                            temp = ((DateTime?)temp)?.Formatting(mFormat, _culture);
                            break;
                    }
                }
            }
        }


        var ok = true;
        // Padding needs both FixedLength and a non-empty FillingChar. PadLeft and PadRight never
        // cut: with FixedLength 5 and '0' from the left, "42" becomes "00042", but "123456" stays
        // six characters long.
        if (FixedLength != null && !string.IsNullOrEmpty(FillingChar))
        {
            string strTemp = null;

            if (convertedType == TypeCode.String)
            {
                strTemp = ((string)temp);
            }
            else if (!isImage)
            {
                strTemp = temp != null ? temp.ToString() : null;
            }
            else
            {
                // An image cannot be padded and keeps its value.
                ok = false;
            }

            if (ok)
            {
                // Writes the default direction into the record, so later calls, and anyone reading
                // the property, see FromLeft.
                if (FillingDirection == null)
                    FillingDirection = Definitions.FillingDirection.FromLeft;
                temp = FillingDirection == Definitions.FillingDirection.FromLeft
                    ? strTemp?.PadLeft(FixedLength.Value, FillingChar.First())
                    : strTemp?.PadRight(FixedLength.Value, FillingChar.First());
                convertedType = TypeCode.String;
            }
        }

        // Additives wrap the value as text. A null value interpolates as empty, so with only
        // LeftAdditive "A" set, a null becomes "A" and no longer yields DBNull.
        if (!isImage)
        {
            if (!string.IsNullOrEmpty(LeftAdditive))
            {
                temp = $"{LeftAdditive}{temp}";
                convertedType = TypeCode.String;
            }

            if (!string.IsNullOrEmpty(RightAdditive))
            {
                temp = $"{temp}{RightAdditive}";
                convertedType = TypeCode.String;
            }
        }


        // DBNull is returned for any null here, whatever IsNullable says.
        if (temp == null)
        {
            return DBNull.Value;
        }

        // Final conversion to the destination's TypeCode. Convert parses strings in the current
        // culture, except for dates, which use _culture. Text that does not parse throws, as "A42"
        // would for an Int32 column. Object columns get temp unchanged.
        switch (type)
        {
            case TypeCode.Boolean:
                return Convert.ToBoolean(temp);
            case TypeCode.Char:
                return Convert.ToChar(temp);
            case TypeCode.SByte:
                return Convert.ToSByte(temp);
            case TypeCode.Byte:
                return Convert.ToByte(temp);
            case TypeCode.Int16:
                return Convert.ToInt16(temp);
            case TypeCode.UInt16:
                return Convert.ToUInt16(temp);
            case TypeCode.Int32:
                return Convert.ToInt32(temp);
            case TypeCode.UInt32:
                return Convert.ToUInt32(temp);
            case TypeCode.Int64:
                return Convert.ToInt64(temp);
            case TypeCode.UInt64:
                return Convert.ToUInt64(temp);
            case TypeCode.Single:
                return Convert.ToSingle(temp);
            case TypeCode.Double:
                return Convert.ToDouble(temp);
            case TypeCode.Decimal:
                return Convert.ToDecimal(temp);
            case TypeCode.DateTime:
                return Convert.ToDateTime(temp, _culture);
            case TypeCode.String:
                return Convert.ToString(temp);
            default:
                return temp;
        }
    }
}
