/*
 * Runs a small HTTP listener on a raw TCP socket. Initialize binds to every IPv4 address on the
 * given port and starts an accept loop. Each accepted connection is read once and parsed into
 * method, url, headers and body, and the result is added to a shared queue. Callers take parsed
 * requests with GetHttpRequestAsync, which awaits that queue, so nothing arrives until Initialize
 * has run. Accepting and parsing run as fire-and-forget async void methods. Close ends the loop by
 * clearing the listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Minolin.Core.SDK.Welnebex.WebSocket
{
    internal class Http
    {
        private string[] _Methods;
        /// <summary>
        /// Listening socket, null before Initialize and after Close; volatile because Close can
        /// clear it while the accept loop keeps reading it.
        /// </summary>
        private volatile Socket? _Socket;

        /// <summary>
        /// Parsed requests wait here; ConvertRequest adds them and GetHttpRequestAsync takes them.
        /// </summary>
        private AwaitableQueue<HttpRequest> _httpRequests;
        public event SystemLog? OnLogSystem;
        public Http()
        {
            _Socket = null;
            OnLogSystem = null;
            HttpVersion = null;
            _Methods = new string[] { "GET", "PUT", "HEAD", "POST", "DELETE", "CONNECT", "OPTIONS", "TRACE" };
            _httpRequests = new AwaitableQueue<HttpRequest>();
        }

        public string? HttpVersion {  get; set; }
        public void Initialize(ushort port)
        {
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // IPAddress.Any listens on every local IPv4 interface.
            var point = new IPEndPoint(System.Net.IPAddress.Any, port);

            _Socket.Bind(point);

            // Backlog: up to 1500 connections the system may hold before they are accepted.
            _Socket.Listen(1500);

            // Not awaited: GetClient is async void and returns to this caller at its first await,
            // so Initialize returns while accepting goes on.
            GetClient();
        }

        private async void GetClient()
        {
            
            // The loop ends once Close has set _Socket to null; a null from AcceptAsync just skips
            // that round.
            while (_Socket?.IsBound ?? false)
            {
                var socket = await AcceptAsync();
                // ConvertRequest is not awaited, so a slow client does not hold up the next
                // accept.
                if (socket != null) ConvertRequest(socket);
                OnLogSystem?.Invoke("Next AcceptAsync",SystemLogType.Info);
            }
        }
        /// <summary>
        /// Reads one chunk from the client and walks it character by character as a state machine.
        /// NextPart is the part now being read, FindPart collects a flag for each completed part,
        /// and builder holds the characters of the current token.
        /// </summary>
        private async void ConvertRequest(Socket socket)
        {
            OnLogSystem?.Invoke("ConvertRequast Start", SystemLogType.Info);
            StateHttpParts FindPart = StateHttpParts.None;
            StateHttpParts NextPart = StateHttpParts.Method;


            // Only this one receive is parsed; bytes sent after it are not read here. A peer that
            // closed at once yields an empty array, which fills no part, so the socket is closed
            // below.
            var data = await ReceiveAsync(socket);
            if (data == null)
            {
                socket.Close();
                return;
            }
            string request = Encoding.UTF8.GetString(data);
            string method = string.Empty;
            string url = string.Empty;
            string version = string.Empty;
            string Body = string.Empty;
            Dictionary<string,string>? Headers = new Dictionary<string, string>();
            StringBuilder builder = new StringBuilder();
            string HeaderKey = string.Empty;
            bool HeaderFind = false;
            for (int Next = 0; Next < request.Length; Next++)
            {
                switch (NextPart)
                {
                    // The method ends at the first space, so "GET / HTTP/1.1" gives "GET".
                    // FindPart is assigned here rather than or-ed because this is the first flag
                    // set.
                    case StateHttpParts.Method:
                        if(request[Next] == ' ')
                        {

                            method =  builder.ToString();
                            NextPart = StateHttpParts.Url;
                            FindPart = StateHttpParts.Method;
                            builder.Clear();
                        }
                        else
                        {
                            builder.Append(request[Next]);  
                        }
                        break;
                    case StateHttpParts.Url:
                        // The url runs to the next space, which is "/" in that example.
                        if (request[Next] == ' ')
                        {

                            url = builder.ToString();
                            NextPart = StateHttpParts.Version;
                            FindPart |= StateHttpParts.Url;
                            builder.Clear();
                        }
                        else
                        {
                            builder.Append(request[Next]);
                        }
                        break;
                    case StateHttpParts.Version:
                        // The version ends at CR or LF. A CR directly followed by LF is consumed
                        // as one line break, so the header state does not begin on the LF.
                        if (request[Next] == '\r' || request[Next] == '\n')
                        {
                            version = builder.ToString();
                            NextPart = StateHttpParts.Header;
                            FindPart |= StateHttpParts.Version;
                            builder.Clear();
                            if(request[Next] == '\r')
                            {
                                if(Next+1 < request.Length && request[Next+1] == '\n')
                                {
                                    Next++;
                                }
                            }
                        }
                        else
                        {
                            builder.Append(request[Next]);
                        }
                        break;
                    case StateHttpParts.Header:
                        // A line end only counts once a colon has been seen on the line. The first
                        // colon splits key from value; later colons, as in "Host: a:80", stay in
                        // the value because HeaderFind is already true.
                        if((request[Next] == '\r' || request[Next] == '\n') && HeaderFind)
                        {
                            if (request[Next] == '\r')
                            {
                                if (Next + 1 < request.Length && request[Next + 1] == '\n')
                                {
                                    Next++;
                                }
                            }
                            // Only the value is trimmed. TryAdd keeps the first of duplicate keys,
                            // which the default comparer matches case-sensitively.
                            Headers.TryAdd(HeaderKey, builder.ToString().Trim());
                            builder.Clear();
                            // Looks past the line end over further CR/LF characters; an LF there
                            // means a blank line, so the headers are done. For example, after
                            // "Host: a\r\n" with Next on that LF, "\r\n" follows: NextTwo 1 is CR
                            // and 2 is LF, so Next moves to that LF and the loop's increment
                            // starts the body just after it.
                            int NextTwo = 1;
                            while(Next+NextTwo < request.Length && (request[Next + NextTwo] == '\r' || request[Next + NextTwo] == '\n'))
                            {
                                if (request[Next+ NextTwo] == '\n') { 
                                    Next += NextTwo;
                                    NextPart = StateHttpParts.Body;
                                    FindPart |= StateHttpParts.Header;
                                    break;
                                }
                                NextTwo++;
                            }
                            HeaderFind = false;
                        }
                        else if(request[Next] == ':' && !HeaderFind)
                        {
                            HeaderKey = builder.ToString();
                            builder.Clear();
                            HeaderFind = true;
                        }
                        else
                        {
                            builder.Append(request[Next]);
                        }
                        break;
                    case StateHttpParts.Body:
                        // The rest of the text is the body, unchanged; setting Next to the length
                        // ends the loop.
                        Body = request.Substring(Next);
                        Next = request.Length;
                        break;
                    default:
                        throw new Exception();
                }
            }
            // Requests whose method, url and version were all completed are queued; other sockets
            // are closed without a reply.
            if(FindPart.HasFlag(StateHttpParts.Method | StateHttpParts.Url | StateHttpParts.Version))
            {
                HttpRequest httpRequest = new HttpRequest(method, url, Headers, Body, socket);
                _httpRequests.Add(httpRequest);
            }
            else socket.Close();
            OnLogSystem?.Invoke("ConvertRequast Start", SystemLogType.Info);
        }
        /// <summary>
        /// Waits on the queue. When the await reports false the result is null; otherwise the
        /// queue's Current is returned.
        /// </summary>
        public async Task<HttpRequest?> GetHttpRequestAsync()
        {
            OnLogSystem?.Invoke("GetHttpRequestAsync Call", SystemLogType.Info);
            if (await (IAwaiterCollection<HttpRequest>)_httpRequests)
            {
                OnLogSystem?.Invoke("GetHttpRequestAsync return", SystemLogType.Info);
                return _httpRequests.Current;
            }
            return null;
        }

        /// <summary>
        /// Wraps the Begin/End accept pair so it can be awaited. The lambda reads the listener back
        /// from AsyncState, and any EndAccept error becomes null, so GetClient gets a null socket
        /// instead of an exception.
        /// </summary>
        private async Task<Socket?> AcceptAsync()
        {
            OnLogSystem?.Invoke("AcceptAsync Call", SystemLogType.Info);
            if (_Socket != null)
            {
                CTask<Socket?> cTask = new CTask<Socket?>(n => {
                    OnLogSystem?.Invoke("AcceptAsync return socket", SystemLogType.Info);
                    Socket? s = null;
                    try
                    {
                    s = (n.AsyncState as Socket)?.EndAccept(n);
                    }catch
                    {
                        
                    }
                    return s;
                    });
                // A BeginAccept that throws, as on a listener closed meanwhile, gives null too.
                try
                {
                    _Socket.BeginAccept(cTask.AsyncCallback, _Socket);
                }
                catch
                {
                    return null;
                }
                return await cTask;
            }
            return null;
        }
        private async Task<byte[]?> ReceiveAsync(Socket socket)
        {
            // One buffer of 14336 bytes bounds how much of a request is read.
            byte[] Buffer = new byte[14336];
            CTask<int?> cTaskReceive = new CTask<int?>(n => {
                OnLogSystem?.Invoke("ReceiveAsync return Data", SystemLogType.Info);
                // A failed receive, such as a connection reset by the peer, gives null and the
                // request is dropped; BeginReceive runs this at once when the reset came first.
                try
                {
                    return (n.AsyncState as Socket)?.EndReceive(n);
                }
                catch
                {
                    return null;
                }
            });

            socket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, cTaskReceive.AsyncCallback, socket);
            var Size = await cTaskReceive;
            if (Size != null) 
            {
                // Trims the buffer to the bytes actually received; for example, 512 bytes give a
                // 512-byte array.
                return Buffer.Take(Size.Value).ToArray();
            }
            return null;

        }

        /// <summary>
        /// Stops listening. Errors from Disconnect or Close are ignored and _Socket is cleared in
        /// any case, which ends the GetClient loop; a second call does nothing.
        /// </summary>
        public void Close()
        {
            if (_Socket != null)
            {
                try
                {
                    if(_Socket.Connected) _Socket.Disconnect(false);

                    _Socket.Close();
                }
                catch
                {
                }

                _Socket = null;
            }
        }
    }
}
