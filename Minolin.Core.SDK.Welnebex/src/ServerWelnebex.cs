using Minolin.Core.SDK.Welnebex.WebSocket;
using System.Collections.Concurrent;
using System.Text;
using System.Web;

namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// The terminal server: listens on a port, takes the terminals' WebSocket connections and hands out
    /// one <see cref="DeviceWelnebex"/> per serial. A terminal upgrades to WebSocket with its serial in a
    /// "Serial" header or a "serial" query value and, when the server has credentials, with them as HTTP
    /// Basic credentials: without a serial it gets 400, with wrong credentials 401.
    /// </summary>
    public class ServerWelnebex
    {
        #region Variables
        private readonly ushort prvPort;
        private readonly string prvUserName;
        private readonly string prvPassword;
        private readonly ConcurrentDictionary<string, DeviceWelnebex> prvDevices;
        private volatile Http prvHttp;
        #endregion

        #region Constructor Logic
        public ServerWelnebex(ushort port, string userName = null, string password = null)
        {
            prvPort = port;
            prvUserName = userName;
            prvPassword = password;
            prvDevices = new ConcurrentDictionary<string, DeviceWelnebex>();
        }
        #endregion

        #region Events and Properties
        /// <summary>
        /// Raised when a terminal connects; a handler that returns false closes the terminal.
        /// </summary>
        public event ConnectedDevice OnConnected;
        public event DisconnectedDevice OnDisconnected;
        /// <summary>
        /// Raised for each punch a terminal sends; the terminal is answered with the traffic's Access and
        /// Message as the handlers leave them.
        /// </summary>
        public event RealTimeTraffic OnRealTimeTraffic;

        /// <summary>
        /// How long a request waits for the terminal's answer.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The connected terminals.
        /// </summary>
        public IEnumerable<IDevice> Devices => prvDevices.Values.Where(n => n.IsConnected);
        /// <summary>
        /// The connected terminal with this serial, or null.
        /// </summary>
        public IDevice this[string serial] => serial != null && prvDevices.TryGetValue(serial, out var device) && device.IsConnected ? device : null;
        #endregion

        #region Methods
        public void Start()
        {
            var http = new Http();
            http.Initialize(prvPort);
            prvHttp = http;
            _ = AcceptAsync(http);
        }

        public void Stop()
        {
            var http = prvHttp;
            prvHttp = null;
            http?.Close();
            foreach (var device in prvDevices.Values) device.Disconnected();
        }

        private async Task AcceptAsync(Http http)
        {
            HttpRequest request;
            while (prvHttp == http && (request = await http.GetHttpRequestAsync()) != null)
            {
                _ = ConnectAsync(request);
            }
        }

        private async Task ConnectAsync(HttpRequest request)
        {
            string serial = Header(request, "Serial");
            int query = request.Url.IndexOf('?');
            if (string.IsNullOrEmpty(serial) && query >= 0) serial = HttpUtility.ParseQueryString(request.Url.Substring(query + 1))["serial"];
            if (string.IsNullOrEmpty(serial) || !request.IsWebSocket())
            {
                await RefuseAsync(request, 400, "Bad Request");
                return;
            }
            if (!string.IsNullOrEmpty(prvUserName) || !string.IsNullOrEmpty(prvPassword))
            {
                string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{prvUserName}:{prvPassword}"));
                if (Header(request, "Authorization") != expected)
                {
                    request.Response.Headers = new Dictionary<string, string> { ["WWW-Authenticate"] = "Basic realm=\"Welnebex\"" };
                    await RefuseAsync(request, 401, "Unauthorized");
                    return;
                }
            }
            var socket = await request.AcceptWebSocket();
            if (socket == null)
            {
                await RefuseAsync(request, 400, "Bad Request");
                return;
            }
            var device = prvDevices.GetOrAdd(serial, n => new DeviceWelnebex(n, this));
            if (!device.Attach(socket)) device.Disconnected();
        }

        private static string Header(HttpRequest request, string name)
        {
            return request.Headers?.FirstOrDefault(n => string.Equals(n.Key.Trim(), name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        private static async Task RefuseAsync(HttpRequest request, int state, string message)
        {
            request.Response.State = state;
            request.Response.StateMessage = message;
            try
            {
                await request.Response.Send();
            }
            catch (Exception)
            {
            }
        }

        internal bool Connected(IDevice device) => OnConnected?.Invoke(device) ?? true;
        internal void Disconnected(IDevice device) => OnDisconnected?.Invoke(device);
        internal void RealTimeTraffic(ITraffic traffic) => OnRealTimeTraffic?.Invoke(traffic);
        #endregion
    }
}
