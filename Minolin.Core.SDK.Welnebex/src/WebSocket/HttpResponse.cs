/*
 * Builds one HTTP/1.1 reply and writes it to the client socket as a single buffer: the status
 * line, optional headers, a blank line, then an optional UTF-8 body. Callers set State,
 * StateMessage, Headers and Body before calling Send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Minolin.Core.SDK.Welnebex.WebSocket
{
    internal class HttpResponse
    {
        private Socket _Socket;
        internal HttpResponse(string method, string url, Socket socket) 
        {
            Headers = null;
            Body = null;
            Method = method;
            Url = url;
            _Socket = socket;
            StateMessage = string.Empty;
        }

        public string Method { get; }
        public string Url { get; }
        public Dictionary<string, string>? Headers { get; set; }
        public string? Body { get; set; }
        public int State { get; set; }
        public string StateMessage { get; set; }
        public async Task Send()
        {
            byte[]? responseBody = null;
            // A null or empty Body sends no body and no Content-Length.
            if (!string.IsNullOrEmpty(Body)) responseBody = Encoding.UTF8.GetBytes(Body);

            var response = $"HTTP/1.1 {State} {StateMessage}\r\n";
            // The Content-Length, Date and Server lines are written only when Headers is non-null,
            // even if it is empty.
            if(Headers != null) 
            {
                if(responseBody != null)response += $"Content-Length: {responseBody.Length}\r\n";

                // Date is the current UTC time formatted with the invariant culture, followed by
                // "GMT".
                response += $"Date: {DateTime.Now.ToUniversalTime().ToString("ddd, dd MMM yyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)} GMT" + "\r\n";
                response += $"Server: CalviTro" + "\r\n";
                foreach(var Key in Headers.Keys)
                {
                    response += Key + ": " + Headers[Key] +"\r\n";
                }
            }
            // Blank line that ends the header block.
            response += "\r\n";
            byte[] responseHeader = Encoding.UTF8.GetBytes(response);

            using(var ms = new MemoryStream())
            {
                ms.Write(responseHeader,0, responseHeader.Length);
                if(responseBody != null) ms.Write(responseBody,0, responseBody.Length);
                // Sends the whole buffer through the Begin/End send pair and waits until it
                // completes.
                CTask<int?> cTaskSend = new CTask<int?>(n => (n.AsyncState as Socket)?.EndSend(n));
                _Socket.BeginSend(ms.ToArray(),0,(int)ms.Length, SocketFlags.None,cTaskSend.AsyncCallback,_Socket);
                await cTaskSend;
            }
            // Any status other than 101 disconnects after sending, so a connection carries one
            // reply; with 101 the socket stays open for the WebSocket.
            if(State != 101) await _Socket.DisconnectAsync(true);
        }
    }
}
