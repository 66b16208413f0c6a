/*
 * Reads the DevicePort value from the "DeviceService" configuration section once, at construction.
 */
using Microsoft.Extensions.Configuration;
using System;

namespace Minolin.MicroService.Device.Definitions
{
	public class DeviceServiceConfig : IDeviceServiceConfig
	{
		public DeviceServiceConfig(IConfiguration config)
		{
			var section = config.GetSection("DeviceService");
			// A missing key gives 0.
			DevicePort = section.GetValue<UInt16>("DevicePort");
		}

		public UInt16 DevicePort { get; set; }

	}
}
