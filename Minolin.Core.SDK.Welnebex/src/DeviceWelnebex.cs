/*
 * Keeps one terminal's WebSocket connection and turns the SDK's request/answer protocol into the
 * IDevice calls. Attach stores the socket and starts ReceiveAsync, which parses each JSON frame. A
 * terminal's own real-time punch is handled on the thread pool and answered; any other message
 * goes to Answer and is matched with the one pending request. RequestAsync holds prvRequestLock
 * from sending until End, which releases it once through a compare-and-swap on prvRequest, so a
 * timeout, a lost connection and the final answer can race without ending a request twice. List
 * answers fill an AwaitableQueue page by page.
 */
using Minolin.Core.SDK.Welnebex.WebSocket;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// A terminal connected to <see cref="ServerWelnebex"/>, one object per serial, kept when the terminal
    /// reconnects. Every operation is one request answered by the terminal (see WelnebexMessage); one
    /// request runs at a time, and a timeout or a lost connection gives null or false.
    /// </summary>
    public class DeviceWelnebex : IDevice
    {
        #region Variables
        /// <summary>
        /// The owning server: its Timeout bounds every request, and it is told about each connect,
        /// disconnect and punch after the device's own events.
        /// </summary>
        private readonly ServerWelnebex prvServer;
        /// <summary>
        /// Count one, so one request is pending at a time; it is taken in RequestAsync and released
        /// only in End.
        /// </summary>
        private readonly SemaphoreSlim prvRequestLock;
        /// <summary>
        /// Kept apart from the request lock so real-time answers and requests, sent from different
        /// threads, never write frames to the socket at the same time.
        /// </summary>
        private readonly SemaphoreSlim prvSendLock;
        /// <summary>
        /// The current connection, or null; replaced by Attach on reconnect and cleared only by the
        /// receive loop of the same socket.
        /// </summary>
        private volatile WebSocket.WebSocket prvSocket;
        /// <summary>
        /// The pending request; set in RequestAsync, read by Answer and cleared by End.
        /// </summary>
        private TaskRequest prvRequest;
        /// <summary>
        /// Raised once per request; Answer takes only a message with the latest ID, so a late
        /// answer to a timed-out request is dropped.
        /// </summary>
        private long prvRequestID;
        #endregion

        #region Constructor Logic
        internal DeviceWelnebex(string serial, ServerWelnebex server)
        {
            Serial = serial;
            prvServer = server;
            prvRequestLock = new SemaphoreSlim(1, 1);
            prvSendLock = new SemaphoreSlim(1, 1);
        }
        #endregion

        #region Events and Properties
        public event ConnectedDevice OnConnected;
        public event RealTimeTraffic OnRealTimeTraffic;
        public event DisconnectedDevice OnDisconnected;

        public string Serial { get; }
        public bool IsConnected => prvSocket?.State == WebSocketState.Open;
        #endregion

        #region Connection
        /// <summary>
        /// Takes over the terminal's new connection and reads its messages until it closes.
        /// </summary>
        internal bool Attach(WebSocket.WebSocket socket)
        {
            prvSocket = socket;
            _ = ReceiveAsync(socket);
            // The non-short-circuit & runs both the device's and the server's handlers; no handler
            // counts as true, and false makes ServerWelnebex close the terminal. The receive loop
            // is already running, so messages can arrive before the handlers return.
            return (OnConnected?.Invoke(this) ?? true) & prvServer.Connected(this);
        }

        private async Task ReceiveAsync(WebSocket.WebSocket socket)
        {
            try
            {
                byte[] data;
                // A null frame ends the loop the same way as a closed connection.
                while ((data = await socket.ReceiveAsync()) != null)
                {
                    WelnebexMessage message;
                    try
                    {
                        message = JsonConvert.DeserializeObject<WelnebexMessage>(Encoding.UTF8.GetString(data));
                    }
                    catch (JsonException)
                    {
                        // A frame that isn't valid JSON is skipped and the connection stays open.
                        continue;
                    }
                    if (message == null) continue;
                    // The exact comparison matters: answers to log requests carry GET | TRAFFIC
                    // and go to Answer, and only a bare TRAFFIC is a punch. Punches run off this
                    // loop so slow handlers don't hold up answers.
                    if (message.Command == WelnebexCMD.TRAFFIC)
                        _ = Task.Run(() => AnswerRealTimeTrafficAsync(socket, message));
                    else
                        Answer(message);
                }
            }
            catch (Exception)
            {
                // A frame the WebSocket can't take ends the connection for the terminal too.
                _ = socket.Close().ContinueWith(n => n.Exception);
            }
            // Only the loop of the still-current socket cleans up. After a reconnect, Attach has
            // already replaced prvSocket, so the old loop ends without failing the new
            // connection's request or raising a disconnect.
            if (Interlocked.CompareExchange(ref prvSocket, null, socket) == socket)
            {
                // Ends the pending request at once with null instead of letting it wait out the
                // timeout.
                if (prvRequest is TaskRequest request) End(request, null);
                OnDisconnected?.Invoke(this);
                prvServer.Disconnected(this);
            }
        }

        public void Disconnected()
        {
            // Only closes the socket; the disconnect events come from ReceiveAsync when its loop
            // ends.
            prvSocket?.Close();
        }

        /// <summary>
        /// Writes the message as one UTF-8 JSON frame; a failed send gives false and never throws.
        /// </summary>
        private async Task<bool> SendAsync(WebSocket.WebSocket socket, WelnebexMessage message)
        {
            await prvSendLock.WaitAsync();
            try
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                prvSendLock.Release();
            }
        }

        /// <summary>
        /// The device handlers run first, then the server's, and the reply carries Access and
        /// Message as they left them, with the punch's own ID. The result of the send is ignored.
        /// </summary>
        private async Task AnswerRealTimeTrafficAsync(WebSocket.WebSocket socket, WelnebexMessage message)
        {
            var traffic = ToTraffic(message.Data);
            OnRealTimeTraffic?.Invoke(traffic);
            prvServer.RealTimeTraffic(traffic);
            await SendAsync(socket, new WelnebexMessage
            {
                ID = message.ID,
                Command = WelnebexCMD.TRAFFIC,
                Data = JToken.FromObject(new { traffic.Access, traffic.Message })
            });
        }

        /// <summary>
        /// Used both for punches and for each item of a log list, so every traffic points back to
        /// this device.
        /// </summary>
        private ITraffic ToTraffic(JToken data)
        {
            var traffic = data.ToObject<Traffic>(WelnebexMessage.Serializer);
            traffic.Device = this;
            return traffic;
        }
        #endregion

        #region Requests
        /// <summary>
        /// Sends one request once the one before it has ended; pages, when given, takes each page of a
        /// list answer and null when the list ends.
        /// </summary>
        private async Task<TaskRequest> RequestAsync(WelnebexCMD command, object payload, Action<JToken> pages = null)
        {
            // The request goes to the socket that was current at the call, even if a reconnect
            // follows.
            var socket = prvSocket;
            // Waiting for the lock is bounded by the same Timeout. With no connection or no turn
            // in time nothing is sent, and pages still gets its end marker.
            if (socket == null || !await prvRequestLock.WaitAsync(prvServer.Timeout))
            {
                pages?.Invoke(null);
                return null;
            }
            var request = new TaskRequest(command) { Temporary = pages };
            var message = new WelnebexMessage
            {
                ID = Interlocked.Increment(ref prvRequestID),
                Command = command,
                Data = payload == null ? null : JToken.FromObject(payload, WelnebexMessage.Serializer)
            };
            // Set before sending, so an answer that comes back fast finds its request.
            prvRequest = request;
            // Runs when the request ends or after Timeout, whichever comes first; if the request
            // has already ended, End's compare-and-swap fails and nothing happens.
            _ = request.Task.WaitAsync(prvServer.Timeout).ContinueWith(n => End(request, null));
            // A failed send ends the request right away with null and frees the next one.
            if (!await SendAsync(socket, message)) End(request, null);
            return request;
        }

        private void Answer(WelnebexMessage message)
        {
            var request = prvRequest;
            // Ignores a message when no request is pending, when IsExpected rejects its command,
            // or when its ID is not the latest one.
            if (request == null || !request.IsExpected(message.Command) || message.ID != Interlocked.Read(ref prvRequestID)) return;
            // Pages come only from answers without Error.
            if (request.Temporary is Action<JToken> pages && message.Error == null) pages(message.Data);
            // A page with More set keeps the request open. For example, answers with More true,
            // true and false give three page calls and then End. An Error makes the result null.
            if (!message.More) End(request, new ResultCommand<JToken>(message.Error == null ? message.Data : null, message.Command));
        }

        /// <summary>
        /// Ends a request once: the next request may start, the list it fills is completed and the
        /// caller gets the result (null on timeout or a lost connection). The caller goes on off the
        /// receiving thread, so a blocking call there can't hold up the answers.
        /// </summary>
        private void End(TaskRequest request, IResultCommand result)
        {
            // Only the first caller for this request gets past here, so the lock is released once
            // per request.
            if (Interlocked.CompareExchange(ref prvRequest, null, request) == request)
            {
                prvRequestLock.Release();
                // The list is completed before the result is set, so the queue already has its end
                // when the caller resumes.
                Task.Run(() =>
                {
                    (request.Temporary as Action<JToken>)?.Invoke(null);
                    request.TrySetResult(result);
                });
            }
        }

        private async Task<T> GetAsync<T>(WelnebexCMD command, object payload = null)
        {
            var request = await RequestAsync(command, payload);
            // No request was sent: no connection, or no turn before Timeout.
            if (request == null) return default;
            var result = (await request.Task as ResultCommand<JToken>)?.Result;
            // A missing answer or a JSON null gives default. So a bool setter gives false on
            // timeout, on an Error or on a null Data, and true only when the terminal answers
            // true.
            return result == null || result.Type == JTokenType.Null ? default : result.ToObject<T>(WelnebexMessage.Serializer);
        }

        private async Task<IAwaiterCollection<T>> GetListAsync<T>(WelnebexCMD command, Func<JToken, T> convert, object payload = null)
        {
            // The queue is handed back as soon as the request is sent, and items appear as pages
            // arrive; the end marker from End completes it.
            var queue = new AwaitableQueue<T>();
            var request = await RequestAsync(command, payload, page =>
            {
                if (page == null) queue.TaskComplete();
                else foreach (var item in page) queue.Add(convert(item));
            });
            // Null only when nothing was sent.
            return request == null ? null : queue;
        }
        #endregion

        #region IDevice
        public Task<DateTime?> GetDateTimeAsync() => GetAsync<DateTime?>(WelnebexCMD.GET | WelnebexCMD.DATETIME);
        /// <summary>
        /// Each synchronous form blocks on its async twin and gives the same null, false or default
        /// when the request fails.
        /// </summary>
        public DateTime? GetDateTime() => GetDateTimeAsync().Result;

        /// <summary>
        /// Waits for the answer but drops its value; the void forms can't report failure.
        /// </summary>
        public Task SetDateTimeAsync(DateTime time) => GetAsync<bool>(WelnebexCMD.SET | WelnebexCMD.DATETIME, time);
        public void SetDateTime(DateTime time) => SetDateTimeAsync(time).Wait();

        public Task<IAwaiterCollection<ITraffic>> GetNewLogsAsync() => GetListAsync(WelnebexCMD.GET | WelnebexCMD.TRAFFIC, ToTraffic);
        /// <summary>
        /// Result is ready once the request is sent, not when the list ends; the enumerator goes on
        /// yielding as pages arrive, and it is null if nothing was sent.
        /// </summary>
        public IEnumerator<ITraffic> GetNewLogs() => GetNewLogsAsync().Result;

        public Task<IAwaiterCollection<ITraffic>> GetAllLogsAsync(DateTime? from, DateTime? to) =>
            GetListAsync(WelnebexCMD.GET | WelnebexCMD.TRAFFIC | WelnebexCMD.LIST, ToTraffic, new { From = from, To = to });
        public IEnumerator<ITraffic> GetAllLogs(DateTime? from, DateTime? to) => GetAllLogsAsync(from, to).Result;

        public Task<SettingInfo> GetSettingAsync() => GetAsync<SettingInfo>(WelnebexCMD.GET | WelnebexCMD.DEVICESETTING);
        public SettingInfo GetSetting() => GetSettingAsync().Result;

        public Task SetSettingAsync(SettingInfo settingInfo) => GetAsync<bool>(WelnebexCMD.SET | WelnebexCMD.DEVICESETTING, settingInfo);
        public void SetSetting(SettingInfo settingInfo) => SetSettingAsync(settingInfo).Wait();

        public Task<IAwaiterCollection<UserBase>> GetUserListsAsync() =>
            GetListAsync(WelnebexCMD.GET | WelnebexCMD.USER | WelnebexCMD.LIST, n => n.ToObject<UserBase>(WelnebexMessage.Serializer));
        public IEnumerator<UserBase> GetUserLists() => GetUserListsAsync().Result;

        public Task<User> GetUserInfoAsync(long UserID, IdentificationType identificationType) =>
            GetAsync<User>(WelnebexCMD.GET | WelnebexCMD.USER, new { UserID, IdentificationType = identificationType });
        public User GetUserInfo(long UserID, IdentificationType identificationType) => GetUserInfoAsync(UserID, identificationType).Result;

        public Task<bool> SetUserInfoAsync(User user) => GetAsync<bool>(WelnebexCMD.SET | WelnebexCMD.USER, user);
        public bool SetUserInfo(User user) => SetUserInfoAsync(user).Result;

        public Task<bool> DeleteUserAsync(User user) => GetAsync<bool>(WelnebexCMD.DELETE | WelnebexCMD.USER, user);
        public bool DeleteUser(User user) => DeleteUserAsync(user).Result;

        public Task<bool> CleanUserAsync() => GetAsync<bool>(WelnebexCMD.CLEAN | WelnebexCMD.USER);
        public bool CleanUser() => CleanUserAsync().Result;

        public Task<DeviceInfo> GetDeviceInfoAsync() => GetAsync<DeviceInfo>(WelnebexCMD.GET | WelnebexCMD.DEVICEINFO);
        public DeviceInfo GetDeviceInfo() => GetDeviceInfoAsync().Result;

        public Task<Access> GetAccessAsync() => GetAsync<Access>(WelnebexCMD.GET | WelnebexCMD.ACCESS);
        public Access GetAccess() => GetAccessAsync().Result;

        public Task<bool> SetAccessAsync(Access access) => GetAsync<bool>(WelnebexCMD.SET | WelnebexCMD.ACCESS, access);
        public bool SetAccess(Access access) => SetAccessAsync(access).Result;

        public Task<bool> SetUserAccessAsync(IEnumerable<AccessUser> accessUsers) =>
            GetAsync<bool>(WelnebexCMD.SET | WelnebexCMD.ACCESS | WelnebexCMD.USER, accessUsers);
        public bool SetUserAccess(IEnumerable<AccessUser> accessUsers) => SetUserAccessAsync(accessUsers).Result;

        /// <summary>
        /// The ID is sent as a bare JSON number, not as an object.
        /// </summary>
        public Task<bool> DeleteUserAccessAsync(long userID) => GetAsync<bool>(WelnebexCMD.DELETE | WelnebexCMD.ACCESS | WelnebexCMD.USER, userID);
        public bool DeleteUserAccess(long userID) => DeleteUserAccessAsync(userID).Result;

        public Task<bool> SetHolidayAsync(Holidays holidays) => GetAsync<bool>(WelnebexCMD.SET | WelnebexCMD.HOLIDAY, holidays);
        public bool SetHoliday(Holidays holidays) => SetHolidayAsync(holidays).Result;

        public Task<User> GetRemoteUserAsync(long userID, IdentificationType identificationType, bool admin, string name) =>
            GetAsync<User>(WelnebexCMD.GET | WelnebexCMD.REMOTE | WelnebexCMD.USER,
                new { UserID = userID, IdentificationType = identificationType, Admin = admin, Name = name });
        public User GetRemoteUser(long userID, IdentificationType identificationType, bool admin, string name) =>
            GetRemoteUserAsync(userID, identificationType, admin, name).Result;
        #endregion
    }
}
