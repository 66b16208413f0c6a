/*
 * Handler type that receives a device together with a User and returns nothing.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public delegate void NewUserDevice(IDevice device, User user);
}
