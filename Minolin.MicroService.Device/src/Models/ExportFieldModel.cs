/*
 * Mutable record of optional settings for how one attendance log field is formatted, padded and
 * converted; it implements IFormatInfoProvider.
 */
using Minolin.MicroService.Device.Definitions;

namespace Minolin.MicroService.Device.Models;

public record ExportFieldModel : IFormatInfoProvider
{
    public int? ID { get; set; }
    public AttendanceLogField? FieldName { get; set; }
    public int? FixedLength { get; set; }
    public string? FillingChar { get; set; }
    public FillingDirection? FillingDirection { get; set; }
    public string? Formatting { get; set; }
    /// <summary>
    /// Record equality compares this list by reference, not by its items.
    /// </summary>
    public List<ConversionItem>? ConversionModel { get; set; }
    public string? RightAdditive { get; set; }
    public string? LeftAdditive { get; set; }
    public string? ConstantValue { get; set; }
}
