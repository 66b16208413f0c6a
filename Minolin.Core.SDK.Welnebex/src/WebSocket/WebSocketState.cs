/*
 * Three connection states: None, Open and Close.
 */
namespace Minolin.Core.SDK.Welnebex.WebSocket
{
    internal enum WebSocketState
    {
        None,
        Open,
        Close
    }
}
