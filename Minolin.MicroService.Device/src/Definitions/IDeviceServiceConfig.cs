/*
 * Configuration contract exposing the device port as a 16-bit unsigned value.
 */
namespace Minolin.MicroService.Device.Definitions
{
    public interface IDeviceServiceConfig
    {
        ushort DevicePort { get; set; }
    }
}
