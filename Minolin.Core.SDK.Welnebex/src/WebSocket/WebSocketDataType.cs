/*
 * WebSocket frame opcodes from RFC 6455: continuation, text, binary, close, ping and pong.
 */
namespace Minolin.Core.SDK.Welnebex.WebSocket
{
    internal enum WebSocketDataType : int
    {
        Continue = 0x00,
        Text = 0x01,
        Binary = 0x02,
        Close = 0x08,
        Ping = 0x09,
        Pong = 0x0A
    }
}
