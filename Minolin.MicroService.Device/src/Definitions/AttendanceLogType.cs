/*
 * Categories of attendance events, from normal passes to mission and leave records.
 */
namespace Minolin.MicroService.Device.Definitions
{
    public enum AttendanceLogType
    {
        Normal,
        Enter,
        Exit,
        Mission,
        Leave,
        Custom
    }
}
