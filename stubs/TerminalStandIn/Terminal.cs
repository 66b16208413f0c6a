// Stand-in for an attendance terminal (a device, not rebuilt here). It connects to the SDK's terminal
// server over WebSocket and answers its requests from its own state: a clock, the logs with a read
// mark, settings, users, access and holidays as they were sent to it. The messages are the SDK's own
// format (README, "Terminal stand-in").
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;

namespace TerminalStandIn
{
    public class Terminal
    {
        #region Commands (the SDK's WelnebexCMD values)
        const int SET = 1, GET = 2, DATETIME = 4, TRAFFIC = 8, DEVICESETTING = 16, LIST = 32, USER = 64, DELETE = 128,
            CLEAN = 256, ACCESS = 512, DEVICEINFO = 1024, HOLIDAY = 2048, REMOTE = 4096;
        const int PageSize = 20;
        #endregion

        #region Variables
        private readonly ClientWebSocket prvSocket = new ClientWebSocket();
        private readonly SemaphoreSlim prvSendLock = new SemaphoreSlim(1, 1);
        private readonly ConcurrentDictionary<long, TaskCompletionSource<JObject>> prvPunches = new ConcurrentDictionary<long, TaskCompletionSource<JObject>>();
        private readonly object prvLock = new object();
        private readonly List<(JObject Log, bool Read)> prvLogs = new List<(JObject, bool)>();
        private long prvPunchID;
        #endregion

        public Terminal(string serial)
        {
            Serial = serial;
        }

        #region State
        public string Serial { get; }
        public TimeSpan ClockOffset { get; set; }
        public DateTime Now => DateTime.Now + ClockOffset;
        public JObject Settings { get; set; } = new JObject();
        public Dictionary<long, JObject> Users { get; } = new Dictionary<long, JObject>();
        public JToken Access { get; set; }
        public Dictionary<long, JObject> UserAccess { get; } = new Dictionary<long, JObject>();
        public JToken Holidays { get; set; }
        /// <summary>
        /// Delay before each answer, to try the server's timeout.
        /// </summary>
        public TimeSpan AnswerDelay { get; set; }
        public bool IsConnected => prvSocket.State == WebSocketState.Open;

        /// <summary>
        /// Adds a log as the terminal records one, without sending it.
        /// </summary>
        public JObject AddLog(long userId, int mode, int inOut, DateTime? date = null)
        {
            var log = new JObject { ["UserID"] = userId, ["Date"] = date ?? Now, ["Mode"] = mode, ["InOut"] = inOut, ["Event"] = 0 };
            lock (prvLock) prvLogs.Add((log, false));
            return log;
        }
        #endregion

        #region Connection
        public async Task ConnectAsync(Uri server, string userName = null, string password = null)
        {
            // The SDK's WebSocket answers pings but takes no unasked pong, so no keep-alive is sent.
            prvSocket.Options.KeepAliveInterval = TimeSpan.Zero;
            prvSocket.Options.SetRequestHeader("Serial", Serial);
            if (userName != null || password != null)
                prvSocket.Options.SetRequestHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userName}:{password}")));
            await prvSocket.ConnectAsync(server, CancellationToken.None);
            _ = Task.Run(ReceiveAsync);
        }

        public async Task CloseAsync()
        {
            if (IsConnected) await prvSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            prvSocket.Abort();
        }

        /// <summary>
        /// Records a punch and sends it as real-time traffic; gives the server's answer (Access, Message).
        /// </summary>
        public async Task<JObject> PunchAsync(long userId, int mode = 1, int inOut = 0)
        {
            var log = AddLog(userId, mode, inOut);
            long id = -Interlocked.Increment(ref prvPunchID);
            var answer = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            prvPunches[id] = answer;
            await SendAsync(new JObject { ["ID"] = id, ["Command"] = TRAFFIC, ["Data"] = log });
            return await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        private async Task ReceiveAsync()
        {
            var buffer = new byte[64 * 1024];
            try
            {
                while (IsConnected)
                {
                    using var text = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await prvSocket.ReceiveAsync(buffer, CancellationToken.None);
                        text.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    var message = JObject.Parse(Encoding.UTF8.GetString(text.ToArray()));
                    if (message.Value<int>("Command") == TRAFFIC && prvPunches.TryRemove(message.Value<long>("ID"), out var answer))
                        answer.TrySetResult(message["Data"] as JObject);
                    else
                        _ = Task.Run(() => AnswerAsync(message));
                }
            }
            catch (Exception)
            {
            }
            Closed?.Invoke();
        }

        /// <summary>
        /// Raised when the connection has ended.
        /// </summary>
        public event Action Closed;

        private async Task SendAsync(JObject message)
        {
            await prvSendLock.WaitAsync();
            try
            {
                await prvSocket.SendAsync(Encoding.UTF8.GetBytes(message.ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                prvSendLock.Release();
            }
        }
        #endregion

        #region Answers
        private async Task AnswerAsync(JObject request)
        {
            await Task.Delay(AnswerDelay);
            long id = request.Value<long>("ID");
            int command = request.Value<int>("Command");
            JToken data = request["Data"];
            string error = null;
            var answers = new List<JObject>();
            lock (prvLock)
            {
                var result = Answer(command, data, ref error, out var list);
                if (list == null)
                    answers.Add(new JObject { ["ID"] = id, ["Command"] = command, ["Data"] = result, ["Error"] = error });
                // Lists go out in pages; every page but the last has More set.
                for (int i = 0; list != null && (i == 0 || i < list.Count); i += PageSize)
                    answers.Add(new JObject { ["ID"] = id, ["Command"] = command, ["Data"] = new JArray(list.Skip(i).Take(PageSize)), ["More"] = i + PageSize < list.Count });
            }
            foreach (var answer in answers) await SendAsync(answer);
        }

        private JToken Answer(int command, JToken data, ref string error, out List<JToken> list)
        {
            list = null;
            long userId = (data as JObject)?.Value<long?>("UserID") ?? 0;
            switch (command)
            {
                case GET | DATETIME:
                    return Now;
                case SET | DATETIME:
                    ClockOffset = data.Value<DateTime>() - DateTime.Now;
                    return true;
                case GET | TRAFFIC:
                    list = new List<JToken>();
                    for (int i = 0; i < prvLogs.Count; i++)
                    {
                        if (prvLogs[i].Read) continue;
                        list.Add(prvLogs[i].Log);
                        prvLogs[i] = (prvLogs[i].Log, true);
                    }
                    return null;
                case GET | TRAFFIC | LIST:
                    var from = data?.Value<DateTime?>("From");
                    var to = data?.Value<DateTime?>("To");
                    list = prvLogs.Select(n => n.Log).Where(n => (from == null || n.Value<DateTime>("Date") >= from) && (to == null || n.Value<DateTime>("Date") <= to))
                        .Cast<JToken>().ToList();
                    return null;
                case GET | DEVICESETTING:
                    return Settings;
                case SET | DEVICESETTING:
                    foreach (var item in ((JObject)data).Properties().Where(n => n.Value.Type != JTokenType.Null)) Settings[item.Name] = item.Value;
                    return true;
                case GET | USER | LIST:
                    list = Users.Values.Select(n => (JToken)new JObject(n.Properties().Where(p => p.Name is "UserID" or "Name" or "AliasID" or "Admin" or "IdentificationType"))).ToList();
                    return null;
                case GET | USER:
                    if (Users.TryGetValue(userId, out var user)) return user;
                    error = $"user {userId} not found";
                    return null;
                case SET | USER:
                    Users[userId] = (JObject)data;
                    return true;
                case DELETE | USER:
                    return Users.Remove(userId);
                case CLEAN | USER:
                    Users.Clear();
                    return true;
                case GET | DEVICEINFO:
                    return new JObject
                    {
                        ["ModelName"] = "Terminal stand-in",
                        ["UserCount"] = Users.Count,
                        ["FaceCount"] = Users.Values.Count(n => n["Face"]?.Type == JTokenType.String),
                        ["FingerCount"] = Users.Values.Count(n => n["Finger"]?.Type == JTokenType.String),
                        ["CardCount"] = Users.Values.Count(n => n["Card"]?.Type == JTokenType.Integer),
                        ["PasswordCount"] = Users.Values.Count(n => n["Password"]?.Type == JTokenType.Integer),
                        ["TrafficCount"] = prvLogs.Count,
                        ["NewTrafficCount"] = prvLogs.Count(n => !n.Read),
                        ["Time"] = Now,
                    };
                case GET | ACCESS:
                    return Access;
                case SET | ACCESS:
                    Access = data;
                    return true;
                case SET | ACCESS | USER:
                    foreach (JObject item in (JArray)data) UserAccess[item.Value<long>("UserID")] = item;
                    return true;
                case DELETE | ACCESS | USER:
                    return UserAccess.Remove(data.Value<long>());
                case SET | HOLIDAY:
                    Holidays = data;
                    return true;
                case GET | REMOTE | USER:
                    // Enrols the user on the terminal with the details sent, as a person at the terminal would.
                    var enrolled = new JObject((JObject)data) { ["Enable"] = true };
                    Users[userId] = enrolled;
                    return enrolled;
                default:
                    error = $"command {command} is not known";
                    return null;
            }
        }
        #endregion
    }
}
