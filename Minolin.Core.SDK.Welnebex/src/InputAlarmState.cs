/*
 * Input alarm settings: zero disables, while 1 and 2 name the two alarm outputs.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public enum InputAlarmState : int
    {
        Disable = 0,
        AlarmOneOutput = 1,
        AlarmTwoOutput = 2
    }

}
