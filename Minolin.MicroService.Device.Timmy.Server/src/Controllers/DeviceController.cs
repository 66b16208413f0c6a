/*
 * Handles device records on the "device" route, with the base class doing the work. This
 * controller gives it two things: a match test between a stored device and an incoming model, and
 * conversions both ways between the stored record and DeviceModel. Note that the stored type names
 * its flag IsEnable while the model uses IsEnabled.
 */
using Minolin.MicroService.Device.Controllers;
using Minolin.MicroService.Device.Timmy.Server.Definitions;
using Minolin.MicroService.ServiceModel;

namespace Minolin.MicroService.Device.Timmy.Server.Controllers
{
    [Controller("device")]
    internal class DeviceController : DeviceBase<DeviceModel>
    {
        public DeviceController(DeviceManagementBackgroundService service) : base(service)
        {
        }

        /// <summary>
        /// Serial is checked first and name only as a fallback, so "A1" and "B2" with the same name
        /// still match and return true.
        /// </summary>
        public override bool CheckDevice(DataManagement.DataBase.Device First, DeviceModel Second)
        {
            if (First.Serial == Second.Serial)
                return true;
            else if (Second.Name == First.Name)
                return true;
            else
                return false;
        }

        public override DeviceModel Convert(DataManagement.DataBase.Device device)
        {
            return new DeviceModel
            {
                Serial = device.Serial,
                Name = device.Name,
                IsEnabled = device.IsEnable,
                ID = (uint)device.ID
            };
        }

        /// <summary>
        /// Mirrors the other Convert, casting the uint ID back to int.
        /// </summary>
        public override DataManagement.DataBase.Device Convert(DeviceModel device)
        {
            return new DataManagement.DataBase.Device
            {
                Serial = device.Serial,
                Name = device.Name,
                IsEnable = device.IsEnabled,
                ID = (int)device.ID
            };
        }
    }
}
