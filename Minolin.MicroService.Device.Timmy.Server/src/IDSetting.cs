/*
 * Numbers three settings: a server device port, a user name and a password.
 */
namespace Minolin.MicroService.Device.Timmy.Server
{
    public enum IDSetting
    {
        ServerDevicePort = 1,
        UserName = 2,
        Password = 3
    }
}
