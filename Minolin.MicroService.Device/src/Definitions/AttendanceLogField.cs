/*
 * Lists the attendance log fields a format definition can refer to, tagged with the AttendanceLog
 * prefix.
 */
using Minolin.MicroService.ServiceModel.Classes;

namespace Minolin.MicroService.Device.Definitions
{
    [Prefix("AttendanceLog")]
    public enum AttendanceLogField
    {
        PersonelCode,
        Date,
        DeviceID,
        DeviceName,
        AuthenticationType,
        LogType,
        Image,
        ReceiveDateTime,
        Custom
    }
}
