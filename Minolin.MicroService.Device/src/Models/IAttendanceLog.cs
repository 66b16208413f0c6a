/*
 * Contract for one attendance record: personnel code, time, device, log type, how the person was
 * identified, and an optional image.
 */
using Minolin.MicroService.Device.Definitions;
using System;

namespace Minolin.MicroService.Device.Models
{
    public interface IAttendanceLog
    {
        long PersonnelCode { get; set; }

        DateTime Date { get; set; }

        uint DeviceID { get; set; }

        AttendanceLogType LogType { get; set; }

        IdentificationMode AuthenticationType { get; set; }

        byte[]? Image { get; set; }
    }
}
