// Stand-in for Microsoft SQL Server (see TdsServer.cs). Usage:
//   dotnet run --project stubs/SqlServerStandIn -- <port> <user> <password> <data folder> [<database> <script.sql>]
// Each database is <data folder>/<name>.db; the optional script is run in that database at start.
using SqlServerStandIn;

if (args.Length < 4)
{
    Console.WriteLine("usage: <port> <user> <password> <data folder> [<database> <script.sql>]");
    return 2;
}
var server = new TdsServer(int.Parse(args[0]), args[1], args[2], args[3]);
if (args.Length >= 6)
    server.RunScript(args[4], File.ReadAllText(args[5]));
server.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{server.Port}, data in {Path.GetFullPath(args[3])}");
await Task.Delay(Timeout.Infinite);
return 0;
