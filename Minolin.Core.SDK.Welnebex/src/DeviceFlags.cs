/*
 * Bit flags: each state has its own bit, so Connected|Busy is 10.
 */
namespace Minolin.Core.SDK.Welnebex
{
    [Flags]
    internal enum DeviceFlags
    {
        None = 0,
        Run = 1,
        Connected = 2,
        Send = 4,
        Busy = 8
    }
}
