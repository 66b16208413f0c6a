/*
 * Abstract base for device models, holding the ID, a schema-tagged name and enabled and connected
 * flags.
 */
using Minolin.MicroService.Device.Definitions;

namespace Minolin.MicroService.Device.Models;

public abstract class DeviceBaseModel
{
	public uint ID { get; set; }

	[Schema(1, "_Device_Name")]
	public string Name { get; set; }
	public bool IsEnabled { get; set; }
	public bool IsConnected { get; set; }
}
