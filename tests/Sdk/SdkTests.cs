using Minolin.Core.SDK.Welnebex;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using TerminalStandIn;
using Xunit;

namespace Tests.Sdk;

public class SdkTests : IDisposable
{
    private readonly ServerWelnebex prvServer;
    private readonly Uri prvUri;

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own server and port with
    /// no devices registered.
    /// </summary>
    public SdkTests()
    {
        ushort port = FreePort();
        // Terminals must present these credentials. The three-second timeout bounds how long a
        // device call waits for the terminal's answer before giving null or false.
        prvServer = new ServerWelnebex(port, "admin", "secret") { Timeout = TimeSpan.FromSeconds(3) };
        prvServer.Start();
        prvUri = new Uri($"ws://127.0.0.1:{port}/");
    }

    public void Dispose() => prvServer.Stop();

    /// <summary>
    /// Port 0 makes the OS pick an unused port; the listener is stopped at once so the server can
    /// bind the same number.
    /// </summary>
    internal static ushort FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The terminal's connect can finish before the server has registered the serial. The loop
    /// polls the indexer up to 100 times at 20 ms, about two seconds, and the returned device is
    /// null if it never appears.
    /// </summary>
    private async Task<(Terminal, IDevice)> ConnectAsync(string serial = "S1")
    {
        var terminal = new Terminal(serial);
        await terminal.ConnectAsync(prvUri, "admin", "secret");
        for (int i = 0; i < 100 && prvServer[serial] == null; i++) await Task.Delay(20);
        return (terminal, prvServer[serial]);
    }

    /// <summary>
    /// Awaiting the collection yields true while another item is ready and false at the end; an
    /// empty source gives an empty list.
    /// </summary>
    private static async Task<List<T>> ReadAll<T>(IAwaiterCollection<T> items)
    {
        var list = new List<T>();
        while (await items) list.Add(items.Current);
        return list;
    }

    /// <summary>
    /// The OnConnected handler returns true to accept the terminal. After the close the indexer no
    /// longer finds the serial, but reconnecting with the same serial hands back the very same
    /// device object.
    /// </summary>
    [Fact]
    public async Task Terminal_connects_and_disconnects_with_events_and_keeps_its_device_object()
    {
        var connected = new TaskCompletionSource<string>();
        var disconnected = new TaskCompletionSource<string>();
        prvServer.OnConnected += n => { connected.TrySetResult(n.Serial); return true; };
        prvServer.OnDisconnected += n => disconnected.TrySetResult(n.Serial);

        var (terminal, device) = await ConnectAsync();
        Assert.Equal("S1", await connected.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.True(device.IsConnected);
        Assert.Same(device, prvServer.Devices.Single());

        await terminal.CloseAsync();
        Assert.Equal("S1", await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Null(prvServer["S1"]);
        Assert.False(device.IsConnected);

        var (_, again) = await ConnectAsync();
        Assert.Same(device, again);
    }

    /// <summary>
    /// Three refusals: a 401 for a bad password, and a 400 for a bare ClientWebSocket that sends
    /// neither Serial nor Authorization header. The third is a terminal whose upgrade succeeds but
    /// whose OnConnected handler returns false, so the server drops it afterwards.
    /// </summary>
    [Fact]
    public async Task Wrong_credentials_a_missing_serial_and_a_refusing_handler_are_refused()
    {
        var wrong = new Terminal("S2");
        var error = await Assert.ThrowsAsync<WebSocketException>(() => wrong.ConnectAsync(prvUri, "admin", "wrong"));
        Assert.Contains("401", error.Message);

        var noSerial = new ClientWebSocket();
        error = await Assert.ThrowsAsync<WebSocketException>(() => noSerial.ConnectAsync(prvUri, CancellationToken.None));
        Assert.Contains("400", error.Message);

        prvServer.OnConnected += n => false;
        var (terminal, _) = await ConnectAsync("S3");
        // Refusal by the handler happens after the handshake, so the test polls for up to about
        // two seconds until the terminal sees the close.
        for (int i = 0; i < 100 && terminal.IsConnected; i++) await Task.Delay(20);
        Assert.False(terminal.IsConnected);
        Assert.Null(prvServer["S3"]);
    }

    [Fact]
    public async Task Stopping_the_server_or_a_connection_reset_before_its_request_leaves_the_process_running()
    {
        // 200 servers are each stopped while a client connection is still open and unread; none of
        // this may bring the test process down.
        for (int i = 0; i < 200; i++)
        {
            ushort port = FreePort();
            var server = new ServerWelnebex(port);
            server.Start();
            using var client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            server.Stop();
        }
        for (int i = 0; i < 100; i++)
        {
            using var client = new TcpClient();
            client.Connect(IPAddress.Loopback, prvUri.Port);
            // Linger enabled with a zero timeout makes Close send a TCP reset instead of a normal
            // shutdown, before any HTTP request arrives.
            client.Client.LingerState = new LingerOption(true, 0);
            client.Client.Close();
        }
        // After 100 resets the shared server must still accept a normal terminal.
        var (_, device) = await ConnectAsync();
        Assert.True(device.IsConnected);
    }

    /// <summary>
    /// A terminal's frames as a plain socket sends them (masked), and its reader over the same socket.
    /// </summary>
    private async Task<(Socket, WebSocket)> ConnectRawAsync(string serial)
    {
        // NoDelay sends each small write at once, so the split pieces below reach the server as
        // separate segments.
        var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
        await socket.ConnectAsync(IPAddress.Loopback, prvUri.Port);
        string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret"));
        await socket.SendAsync(Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: x\r\nConnection: Upgrade\r\nUpgrade: websocket\r\n" +
            $"Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\nSerial: {serial}\r\nAuthorization: Basic {credentials}\r\n\r\n"));
        var head = new StringBuilder();
        var one = new byte[1];
        while (!head.ToString().EndsWith("\r\n\r\n") && await socket.ReceiveAsync(one) == 1) head.Append((char)one[0]);
        Assert.StartsWith("HTTP/1.1 101", head.ToString());
        // isServer false makes the reader expect the server's unmasked frames; a zero keep-alive
        // interval keeps it from sending its own pings on the shared socket.
        return (socket, WebSocket.CreateFromStream(new NetworkStream(socket), false, null, TimeSpan.Zero));
    }

    private static byte[] MaskedFrame(string text)
    {
        var payload = Encoding.UTF8.GetBytes(text);
        // 0x81 is a final text frame. The mask bit is ORed into the length byte, or into 126,
        // which flags a two-byte big-endian length covering payloads up to 65535 bytes. A 200-byte
        // payload gives 81 FE 00 C8, and an empty text gives a 6-byte frame of header and mask
        // only.
        var head = payload.Length < 126 ? new byte[] { 0x81, (byte)(0x80 | payload.Length) } : new byte[] { 0x81, 0xFE, (byte)(payload.Length >> 8), (byte)payload.Length };
        var mask = new byte[] { 1, 2, 3, 4 };
        // Payload byte i is XORed with mask byte i % 4, as a client must do.
        return head.Concat(mask).Concat(payload.Select((n, i) => (byte)(n ^ mask[i % 4]))).ToArray();
    }

    [Fact]
    public async Task Empty_and_split_frames_of_a_terminal_are_read_whole()
    {
        var (socket, reader) = await ConnectRawAsync("R1");
        // Each answer carries the handler's message, so the two replies show that both punches
        // were read and in which order.
        prvServer.OnRealTimeTraffic += n => { n.Message = $"Hello {n.UserID}"; return true; };
        var first = MaskedFrame("{\"ID\":-1,\"Command\":8,\"Data\":{\"UserID\":1}}");
        string text = "{\"ID\":-2,\"Command\":8,\"Data\":{\"UserID\":2},\"Pad\":\"\"}";
        // The x run is inserted inside the Pad string, before the closing quote and brace, growing
        // the ASCII payload to exactly 200 bytes. With the 4-byte header and 4-byte mask the frame
        // is 208 bytes.
        var second = MaskedFrame(text.Insert(text.Length - 2, new string('x', 200 - text.Length)));
        // An empty frame, then the second frame (200 bytes of payload) in three pieces, the first behind a whole frame.
        await socket.SendAsync(MaskedFrame("").Concat(first).Concat(second.Take(158)).ToArray());
        await Task.Delay(200);
        // 158 bytes of the second frame went out first, its 8 header and mask bytes plus 150
        // payload bytes; these 45 bytes end at offset 203.
        await socket.SendAsync(second.Skip(158).Take(45).ToArray());
        await Task.Delay(200);
        // The last 5 bytes finish the frame; the 200 ms pauses keep the three pieces in separate
        // reads.
        await socket.SendAsync(second.Skip(203).ToArray());

        var buffer = new byte[1024];
        foreach (var expected in new[] { "Hello 1", "Hello 2" })
        {
            var received = await reader.ReceiveAsync(buffer, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(expected, JObject.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count))["Data"].Value<string>("Message"));
        }
        socket.Dispose();
    }

    /// <summary>
    /// With a 100 ms ping interval and a 500 ms timeout, an unanswered ping would end the
    /// connection well within 1.5 s. The pending receive must stay incomplete and the socket open.
    /// </summary>
    [Fact]
    public async Task A_terminals_keep_alive_ping_is_answered()
    {
        var client = new ClientWebSocket();
        client.Options.KeepAliveInterval = TimeSpan.FromMilliseconds(100);
        client.Options.KeepAliveTimeout = TimeSpan.FromMilliseconds(500);
        client.Options.SetRequestHeader("Serial", "K1");
        client.Options.SetRequestHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret")));
        await client.ConnectAsync(prvUri, CancellationToken.None);
        var receive = client.ReceiveAsync(new byte[1024], CancellationToken.None);
        await Task.Delay(1500);
        Assert.False(receive.IsCompleted);
        Assert.Equal(WebSocketState.Open, client.State);
        client.Abort();
    }

    /// <summary>
    /// The MAC built byte by byte must equal the parsed text, including its hash code. The sort
    /// expects 80-… before FF-…, so bytes compare as unsigned values.
    /// </summary>
    [Fact]
    public void Mac_addresses_set_by_byte_or_text_are_equal_and_sort_by_value()
    {
        MAC text = "00-1A-2B-3C-4D-5E";
        var bytes = new MAC();
        for (int i = 0; i < 6; i++) bytes[i] = text[i];
        Assert.Equal(text, bytes);
        Assert.Equal(text.GetHashCode(), bytes.GetHashCode());
        var sorted = new List<MAC> { "FF-00-00-00-00-01", "00-00-00-00-00-02", "80-00-00-00-00-00" };
        sorted.Sort();
        Assert.Equal(new[] { "00-00-00-00-00-02", "80-00-00-00-00-00", "FF-00-00-00-00-01" }, sorted.Select(n => n.ToString()));
    }

    [Fact]
    public async Task Clock_is_read_and_set()
    {
        var (terminal, device) = await ConnectAsync();
        terminal.ClockOffset = TimeSpan.FromHours(-3);
        var clock = await device.GetDateTimeAsync();
        Assert.InRange(clock.Value, DateTime.Now.AddHours(-3).AddMinutes(-1), DateTime.Now.AddHours(-3).AddMinutes(1));

        var target = new DateTime(2030, 1, 2, 3, 4, 5);
        await device.SetDateTimeAsync(target);
        // The synchronous getter must return at least the set time and less than a minute past it.
        Assert.InRange(device.GetDateTime().Value, target, target.AddMinutes(1));
    }

    [Fact]
    public async Task New_logs_are_read_once_and_all_logs_by_date_range_in_pages()
    {
        var (terminal, device) = await ConnectAsync();
        var day = new DateTime(2026, 3, 1, 8, 0, 0);
        // Users 100 to 144 with mode 3, InOut alternating 0 and 1, one day apart; log 1 is user
        // 101, InOut 1, day plus one.
        for (int i = 0; i < 45; i++) terminal.AddLog(100 + i, 3, i % 2, day.AddDays(i));

        var logs = await ReadAll(await device.GetNewLogsAsync());
        Assert.Equal(45, logs.Count);
        Assert.Equal(Enumerable.Range(100, 45).Select(n => (long)n), logs.Select(n => n.UserID));
        Assert.Equal((IdentificationMode.Card, 1, day.AddDays(1)), (logs[1].Mode, logs[1].InOut, logs[1].Date));
        Assert.Same(device, logs[0].Device);
        // A second read of new logs is empty, since the first read consumed them.
        Assert.Empty(await ReadAll(await device.GetNewLogsAsync()));

        // Both ends of the range are included: days 10 through 12 give users 110, 111 and 112.
        var range = await ReadAll(await device.GetAllLogsAsync(day.AddDays(10), day.AddDays(12)));
        Assert.Equal(new long[] { 110, 111, 112 }, range.Select(n => n.UserID));
        // The synchronous enumerator with no dates returns every log, read or not.
        var enumerator = device.GetAllLogs(null, null);
        int count = 0;
        while (enumerator.MoveNext()) count++;
        Assert.Equal(45, count);
    }

    [Fact]
    public async Task Device_info_and_settings()
    {
        var (terminal, device) = await ConnectAsync();
        terminal.AddLog(1, 1, 0);
        // One user with both a card and a password, plus the one log added above, is expected to
        // give a count of 1 in each info field.
        await device.SetUserInfoAsync(new User(null, null, 1234, 99, 7, "Ann", null, false, true, VerifyMode.CardAndPassword, IdentificationType.Card));
        var info = await device.GetDeviceInfoAsync();
        Assert.Equal((1, 1, 1, 1, 1), (info.UserCount, info.TrafficCount, info.NewTrafficCount, info.CardCount, info.PasswordCount));

        await device.SetSettingAsync(new SettingInfo { Volume = 5, NetIpAddress = new IPWelnebex("127.0.0.1") });
        // Only Language is set here, yet Volume and the address from the first call survive, so
        // unset fields leave stored values alone.
        await device.SetSettingAsync(new SettingInfo { Language = 2 });
        var setting = device.GetSetting();
        Assert.Equal((5, 2, "127.0.0.1"), (setting.Volume, setting.Language, setting.NetIpAddress.ToString()));
    }

    [Fact]
    public async Task Users_are_listed_read_set_deleted_cleaned_and_enrolled_remotely()
    {
        var (terminal, device) = await ConnectAsync();
        Assert.True(await device.SetUserInfoAsync(new User(null, new byte[] { 1, 2 }, null, 55, 7, "Ann", "A7", true, true, VerifyMode.CardAndFinger, IdentificationType.Card)));
        Assert.True(device.SetUserInfo(new User(8, IdentificationType.Password) { Name = "Bob" }));

        // The listing keeps insertion order. The second user, built with only an ID and a type, is
        // still stored with its name.
        Assert.Equal(new[] { "Ann", "Bob" }, (await ReadAll(await device.GetUserListsAsync())).Select(n => n.Name));
        var ann = await device.GetUserInfoAsync(7, IdentificationType.Card);
        Assert.Equal(("A7", true, 55L, VerifyMode.CardAndFinger), (ann.AliasID, ann.Admin, ann.Card.Value, ann.VerifyMode));
        Assert.Equal(new byte[] { 1, 2 }, ann.Finger);
        Assert.Null(await device.GetUserInfoAsync(9, IdentificationType.Card));

        Assert.True(await device.DeleteUserAsync(ann));
        // Deleting the same user again reports false because it no longer exists.
        Assert.False(device.DeleteUser(ann));
        Assert.Equal(new long[] { 8 }, terminal.Users.Keys);

        // Remote enrollment of user 20 is expected to come back named, with admin set and enabled.
        var remote = await device.GetRemoteUserAsync(20, IdentificationType.FaceOne, true, "Eve");
        Assert.Equal((20L, "Eve", true, true), (remote.UserID, remote.Name, remote.Admin, remote.Enable));
        Assert.True(await device.CleanUserAsync());
        Assert.Empty(terminal.Users);
    }

    [Fact]
    public async Task Access_user_access_and_holidays_reach_the_terminal()
    {
        var (terminal, device) = await ConnectAsync();
        // Before any access setup the terminal has nothing to return, so the read gives null.
        Assert.Null(await device.GetAccessAsync());
        var group = new AccessGroup();
        group[2] = true;
        var week = new AccessWeek { Monday = new AccessDay { SectionOne = new AccessSection { Start = TimeSpan.FromHours(8), End = TimeSpan.FromHours(17) } } };
        var access = new Access { OpenDoorDelay = 3, AccessWeeks = new AccessWeeks { Two = week }, AccessGroups = new AccessGroups { One = group } };
        Assert.True(await device.SetAccessAsync(access));
        var stored = device.GetAccess();
        Assert.Equal(3, stored.OpenDoorDelay);
        Assert.Equal(TimeSpan.FromHours(17), stored.AccessWeeks.Two.Monday.SectionOne.End);
        Assert.True(stored.AccessGroups.One[2]);
        // Setting entry 2 of the group is expected to convert to the number 3.
        Assert.Equal(3L, (long?)stored.AccessGroups.One);

        var groupId = AccessGroupID.Create();
        Assert.True(await device.SetUserAccessAsync(new[] { new AccessUser { UserID = 7, Group = groupId, WeekZoneOne = week } }));
        // The terminal keeps the group as the UID of the created ID.
        Assert.Equal(groupId.UID, terminal.UserAccess[7].Value<byte>("Group"));
        Assert.True(await device.DeleteUserAccessAsync(7));
        // A second delete of the same user's access reports false.
        Assert.False(device.DeleteUserAccess(7));

        var holidays = new Holidays();
        holidays.Add(new Holiday { Name = "New year", StartDay = new DateTime(2027, 1, 1), EndDay = new DateTime(2027, 1, 2) });
        Assert.True(device.SetHoliday(holidays));
        Assert.Equal("New year", terminal.Holidays[0].Value<string>("Name"));
    }

    [Fact]
    public async Task A_real_time_punch_is_answered_with_the_handlers_access()
    {
        var (terminal, device) = await ConnectAsync();
        ITraffic seen = null;
        // The handler grants access to user 7 only and records the traffic it saw, so mode,
        // direction and device can be checked after the answer.
        prvServer.OnRealTimeTraffic += n => { seen = n; n.Access = n.UserID == 7; n.Message = $"Hello {n.UserID}"; return true; };

        // Mode 8 is expected to arrive as Face and direction 1 to pass through unchanged.
        var answer = await terminal.PunchAsync(7, 8, 1);
        Assert.Equal((true, "Hello 7"), (answer.Value<bool>("Access"), answer.Value<string>("Message")));
        Assert.Equal((IdentificationMode.Face, 1), (seen.Mode, seen.InOut));
        Assert.Same(device, seen.Device);
        Assert.False((await terminal.PunchAsync(8)).Value<bool>("Access"));
    }

    [Fact]
    public async Task A_timeout_or_a_lost_connection_gives_null_or_false()
    {
        var (terminal, device) = await ConnectAsync();
        // The terminal's one-second answer delay outlasts the 300 ms timeout, so both reads give
        // null instead of throwing.
        prvServer.Timeout = TimeSpan.FromMilliseconds(300);
        terminal.AnswerDelay = TimeSpan.FromSeconds(1);
        Assert.Null(await device.GetDateTimeAsync());
        Assert.Null(await device.GetDeviceInfoAsync());

        terminal.AnswerDelay = TimeSpan.Zero;
        prvServer.Timeout = TimeSpan.FromSeconds(3);
        // With the delay removed and the timeout restored, the same device answers again.
        Assert.NotNull(await device.GetDateTimeAsync());

        await terminal.CloseAsync();
        // After the terminal closes, each call fails at once: reads give null and commands false.
        for (int i = 0; i < 100 && device.IsConnected; i++) await Task.Delay(20);
        Assert.Null(await device.GetDateTimeAsync());
        Assert.False(await device.CleanUserAsync());
        Assert.Null(await device.GetNewLogsAsync());
    }
}
