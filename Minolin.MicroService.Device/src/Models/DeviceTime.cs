/*
 * Pairs a device ID with an optional time value.
 */
namespace Minolin.MicroService.Device.Models;

public class DeviceTime
{
	public uint ID { get; set; }
	public DateTime? Time { get; set; }
}
