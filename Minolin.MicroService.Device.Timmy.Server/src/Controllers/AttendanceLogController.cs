/*
 * Exposes attendance logs through the "attendancelog" route, with nearly all work done by the
 * shared base class. The base class is given the background service and this controller's way to
 * turn a stored device record into the DeviceModel it returns.
 */
using Minolin.MicroService.Device.Controllers;
using Minolin.MicroService.Device.Timmy.Server.Definitions;
using Minolin.MicroService.ServiceModel;

namespace Minolin.MicroService.Device.Timmy.Server.Controllers
{
    [Controller("attendancelog")]
    internal class AttendanceLogController : AttendanceLogBase<AttendanceLog, DeviceModel>
    {
        public AttendanceLogController(DeviceManagementBackgroundService service) : base(service)
        {
        }

        /// <summary>
        /// Copies the name, serial and enabled flag across and casts the stored signed ID to uint.
        /// </summary>
        public override DeviceModel Convert(DataManagement.DataBase.Device device)
        {
            return new DeviceModel
            {
                Name = device.Name,
                ID = (uint)device.ID,
                IsEnabled = device.IsEnable,
                Serial = device.Serial
            };
        }

        /// <summary>
        /// Passes the device, new-only and date-range filters unchanged to the base query.
        /// </summary>
        public override Task<IEnumerable<AttendanceLog>> GetAttendanceLog(uint? deviceID, bool justNew, DateTime? startDate, DateTime? endDate)
        {
            return base.GetAttendanceLog(deviceID, justNew, startDate, endDate);
        }
    }
}
