/*
 * Byte-backed door sensor settings, with Disable as zero and the two named modes as 1 and 2.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public enum DoorSensorState : byte
    {
        Disable = 0,
        NormalClosed,
        NormalOpen
    }

}
