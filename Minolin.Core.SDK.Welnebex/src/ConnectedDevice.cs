/*
 * Handler type for IDevice.OnConnected: gets the device and returns a bool.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public delegate bool ConnectedDevice(IDevice device);
}
