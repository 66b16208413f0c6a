/*
 * Describes how one attendance log field is rendered: a fixed length padded with a filling
 * character from a chosen side, a format string, value conversions, left and right additives, and
 * a constant value, the only member with a setter.
 */
using Minolin.MicroService.Device.Models;
using System.Collections.Generic;

namespace Minolin.MicroService.Device.Definitions
{
    interface IFormatInfoProvider
    {
        AttendanceLogField? FieldName { get; }
        int? FixedLength { get; }
        string? FillingChar { get; }
        FillingDirection? FillingDirection { get; }
        string? Formatting { get; }
        List<ConversionItem>? ConversionModel { get; }
        string? RightAdditive { get; }
        string? LeftAdditive { get; }
        string? ConstantValue { set; get; }
    }
}
