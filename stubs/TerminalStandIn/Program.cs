// Stand-in for an attendance terminal (see Terminal.cs). Usage:
//   dotnet run --project stubs/TerminalStandIn -- <serial> [ws://127.0.0.1:5050/] [user] [password]
// Each input line "punch <userId> [mode] [inOut]" records a punch and sends it as real-time traffic.
using TerminalStandIn;

var terminal = new Terminal(args.Length > 0 ? args[0] : "TERMINAL-1");
var server = new Uri(args.Length > 1 ? args[1] : "ws://127.0.0.1:5050/");
var closed = new TaskCompletionSource();
terminal.Closed += () => closed.TrySetResult();
await terminal.ConnectAsync(server, args.Length > 2 ? args[2] : null, args.Length > 3 ? args[3] : null);
Console.WriteLine($"terminal {terminal.Serial} connected to {server}");
string line;
while ((line = Console.ReadLine()) != null && terminal.IsConnected)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length >= 2 && words[0] == "punch" && long.TryParse(words[1], out var userId))
    {
        var answer = await terminal.PunchAsync(userId, words.Length > 2 ? int.Parse(words[2]) : 1, words.Length > 3 ? int.Parse(words[3]) : 0);
        Console.WriteLine($"Access: {answer?["Access"]} Message: {answer?["Message"]}");
    }
    else if (words.Length > 0)
    {
        Console.WriteLine("punch <userId> [mode] [inOut]");
    }
}
await closed.Task;
Console.WriteLine("connection closed");
