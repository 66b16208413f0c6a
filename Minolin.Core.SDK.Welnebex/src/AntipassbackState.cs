/*
 * Names three anti-passback states, int-backed, with Disable as zero.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public enum AntipassbackState : int
    {
        Disable = 0,
        Inside,
        Outside
    }

}
