/*
 * Handler type for IDevice.OnDisconnected: gets the device and returns nothing.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public delegate void DisconnectedDevice(IDevice device);

}
