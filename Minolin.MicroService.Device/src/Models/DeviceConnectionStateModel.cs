/*
 * Immutable, value-compared record pairing a device ID with its connection state.
 */
using Minolin.MicroService.Device.Definitions;

namespace Minolin.MicroService.Device.Models;

internal record DeviceConnectionStateModel(uint DeviceID, DeviceConnectionState ConnectionState);
