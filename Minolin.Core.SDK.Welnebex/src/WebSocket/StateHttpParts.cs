/*
 * One flag bit per part of an HTTP message, so several parts can be marked in a single value.
 */
namespace Minolin.Core.SDK.Welnebex.WebSocket
{
    [Flags]
    internal enum StateHttpParts
    {
        None = 0,
        Method = 1,
        Url = 2,
        Version = 4,
        Header = 8,
        Body = 16
    }
}
