/*
 * Connection states of a device, from Unknown through connecting to authorization failure.
 */
namespace Minolin.MicroService.Device.Definitions
{
    public enum DeviceConnectionState
    {
        Unknown,
        Connecting,
        Connected,
        Accesible,
        Inaccesible,
        Error,
        Unauthorized,
    }
}
