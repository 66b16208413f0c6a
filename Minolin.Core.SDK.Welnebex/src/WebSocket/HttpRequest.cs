/*
 * Holds one parsed HTTP request with its client socket and a response tied to the same socket.
 * IsWebSocket checks the upgrade headers. AcceptWebSocket completes the WebSocket handshake: it
 * computes the accept key, sends a 101 reply and passes the socket to a new WebSocket object.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Minolin.Core.SDK.Welnebex.WebSocket
{
    internal class HttpRequest
    {
        /// <summary>
        /// Created on first use in each thread, as one instance can't hash on two threads at once.
        /// </summary>
        [ThreadStatic]
        private static SHA1? _SHA1;

        /// <summary>
        /// Fixed GUID that the WebSocket handshake appends to the client key before hashing.
        /// </summary>
        private const string SHA1_GUID_KEY = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private Socket _Socket;
        internal HttpRequest(string method,string url,Dictionary<string,string>? headers,string body, Socket socket) 
        {
            Method = method;
            Url = url;
            Headers = headers;
            Body = body;
            Response = new HttpResponse(method, url, socket);
            _Socket = socket;
        }

        public string Method { get; }
        public string Url { get; }
        public Dictionary<string, string>? Headers { get; }
        public string Body { get; }
        public HttpResponse Response { get; }

        /// <summary>
        /// Requires the exact, case-sensitive values "Upgrade" and "websocket" after trimming, so a
        /// Connection value such as "keep-alive, Upgrade" gives false.
        /// </summary>
        public bool IsWebSocket()
        {
            if (Headers?.ContainsKey("Connection") ?? false) 
            {
                var con = Headers["Connection"];
                if(con?.Trim() == "Upgrade")
                {
                    if (Headers?.ContainsKey("Upgrade") ?? false)
                    {
                        var Upgrade = Headers["Upgrade"];
                        if (Upgrade?.Trim() == "websocket")
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public async Task<WebSocket?> AcceptWebSocket()
        {
            if (IsWebSocket())
            {
                if(Headers!.ContainsKey("Sec-WebSocket-Key") && Headers.ContainsKey("Sec-WebSocket-Version"))
                {
                    // The accept value is Base64 of SHA-1 over the client key followed by the
                    // GUID. The hash is 20 bytes, so the Base64 text is 28 characters.
                    var key = Encoding.UTF8.GetBytes(Headers["Sec-WebSocket-Key"] + SHA1_GUID_KEY);
                    if(_SHA1 == null) _SHA1 = SHA1.Create();
                    key = _SHA1.ComputeHash(key);
                    if (Response.Headers == null)
                    {
                        Response.Headers = new Dictionary<string, string>();
                    }
                    // The version must parse as a byte, 0 to 255. Otherwise null is returned and
                    // nothing is sent, although Response.Headers may already have been created.
                    if (!byte.TryParse(Headers["Sec-WebSocket-Version"], out var version))
                    {
                        return null;
                    }
                    // Dictionary.Add throws on a key already present, so these lines can succeed
                    // only once per response.
                    Response.Headers.Add("Connection", "Upgrade");
                    Response.Headers.Add("Upgrade", "websocket");
                    Response.Headers.Add("Sec-WebSocket-Accept",Convert.ToBase64String(key));
                    Response.State = 101;
                    Response.StateMessage = "Switching Protocols";
                    // Send leaves the socket open for status 101, so the WebSocket gets a live
                    // connection.
                    await Response.Send();
                    return new WebSocket(_Socket, Headers["Sec-WebSocket-Key"],version);

                }
            }
            return null;
        }
    }
}
