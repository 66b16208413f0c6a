/*
 * Holds a device's IP address with new and total traffic counts.
 */
namespace Minolin.MicroService.Device.Models;

public class DeviceInfoBase
{
    public int NewTraffic { get; set; }
    public int TrafficCount { get; set; }
    public string IP { get; set; }
}
