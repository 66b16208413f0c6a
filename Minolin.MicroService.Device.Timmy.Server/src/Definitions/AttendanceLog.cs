/*
 * A plain record that TimmyDeviceManager.GetLogs fills from each terminal traffic, with the stored
 * device's ID and the user ID as personnel code.
 */
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Models;

namespace Minolin.MicroService.Device.Timmy.Server.Definitions
{
    /// <summary>
    /// One traffic record of a Timmy terminal.
    /// </summary>
    public class AttendanceLog : IAttendanceLog
    {
        public long PersonnelCode { get; set; }
        public DateTime Date { get; set; }
        public uint DeviceID { get; set; }
        public AttendanceLogType LogType { get; set; }
        public IdentificationMode AuthenticationType { get; set; }
        public byte[] Image { get; set; }
    }
}
