/*
 * Side from which a field is padded out to its fixed length.
 */
namespace Minolin.MicroService.Device.Definitions
{
    public enum FillingDirection
    {
        FromLeft,
        FromRight,
    }
}
