/*
 * Int-backed threat settings: zero disables, and 1–3 name alarm and door combinations.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public enum ThreatState : int
    {
        Disable = 0,
        OpenDoorAndAlarm = 1,
        JustAlarm = 2,
        JustOpenDoor = 3
    }
}
