/*
 * Log levels with implicit values: Error is 0 and Info is 1.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public enum SystemLogType
    {
        Error,
        Info
    }

}
