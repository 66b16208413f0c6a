namespace Minolin.MicroService.Device
{
    /// <summary>
    /// The handle of a live device that <see cref="IDeviceManager.Find"/> gives back; the device
    /// manager alone knows what it holds.
    /// </summary>
    public interface IDMDevice
    {
    }
}
