/*
 * Integration tests of the database-transfer endpoints, run against a TDS server that stores each
 * database as a SQLite file. The constructor starts a fresh server for each test with one
 * dbDataCenter table, and Dispose stops it. The running program is shared through ProgramFixture,
 * so a test that changes settings puts them back. The last test follows terminal logs through a
 * saved transfer, the DefaultDatabaseTransfer setting and a direct call to the service's timer
 * handler into the table, then through a failed login into the service's error log.
 */
using System.Net;
using Microsoft.Data.Sqlite;
using Minolin.MicroService.Device;
using Minolin.MicroService.Device.Controllers;
using SqlServerStandIn;
using TerminalStandIn;
using Xunit;

namespace Tests.Program;

[Collection("Program")]
public class DatabaseTransferTests : IDisposable
{
    private readonly ProgramFixture prvProgram;
    private readonly TdsServer prvSqlServer;
    private readonly string prvServer;

    public DatabaseTransferTests(ProgramFixture program)
    {
        prvProgram = program;
        // Port 0 lets the server take any free port, which is read back from Port after Start. The
        // folder name is unique, so no two servers share databases.
        prvSqlServer = new TdsServer(0, "sa", "secret", Path.Combine(Path.GetTempPath(), $"sqlserver-{Guid.NewGuid():N}"));
        // CardID, Date and Time together must be unique, so a second copy of the same punch can't
        // become a second row.
        prvSqlServer.RunScript("dbDataCenter", "CREATE TABLE tblInOutData (CardID bigint NOT NULL, Date int NOT NULL, Time int NOT NULL, InOutType tinyint, DeviceName nvarchar(50), UNIQUE (CardID, Date, Time));");
        prvSqlServer.Start();
        // The host,port form that SQL Server connection strings use.
        prvServer = $"127.0.0.1,{prvSqlServer.Port}";
    }

    public void Dispose() => prvSqlServer.Stop();

    /// <summary>
    /// Credentials passed in the query string to each endpoint; a wrong password makes the login
    /// fail.
    /// </summary>
    private string Login(string password = "secret") => $"ServerName={prvServer}&UserName=sa&Password={password}";

    [Fact]
    public async Task Check_connection_accepts_good_credentials_and_refuses_others_with_422()
    {
        await prvProgram.Get($"databasetransfer/checkconnection?{Login()}&DatabaseName=dbDataCenter");
        var refused = await prvProgram.Get($"databasetransfer/checkconnection?{Login("wrong")}&DatabaseName=dbDataCenter", HttpStatusCode.UnprocessableEntity);
        // The server's login error text reaches the client as the problem detail.
        Assert.Equal("Login failed for user 'sa'.", (string)refused["detail"]);
        await prvProgram.Get($"databasetransfer/checkconnection?{Login()}&DatabaseName=missing", HttpStatusCode.UnprocessableEntity);
        // Windows authentication, with no database named, is refused with 422 as well.
        await prvProgram.Get($"databasetransfer/checkconnection?ServerName={prvServer}&IsWindowsAuthentication=true", HttpStatusCode.UnprocessableEntity);
    }

    [Fact]
    public async Task Databases_tables_and_columns_list_what_the_server_holds()
    {
        prvSqlServer.RunScript("Payroll", "CREATE TABLE Staff (ID integer PRIMARY KEY, Name nvarchar(40), Version rowversion);");
        var databases = (await prvProgram.Get($"databasetransfer/databases?{Login()}"))["databases"].AsArray();
        Assert.Equal(new[] { "dbDataCenter", "Payroll" }, databases.Select(n => (string)n));
        var tables = (await prvProgram.Get($"databasetransfer/tables?{Login()}&databaseName=Payroll"))["tables"].AsArray();
        // Tables are listed with their schema prefix, dbo.
        Assert.Equal("dbo.Staff", (string)Assert.Single(tables));
        var columns = (await prvProgram.Get($"databasetransfer/columns?{Login()}&databaseName=dbDataCenter&tableName=dbo.tblInOutData"))["columns"].AsArray();
        // The types are SqlDbType values: 0 is BigInt, 8 is Int, 20 is TinyInt and 12 is NVarChar.
        // Nullability follows the NOT NULL clauses.
        Assert.Equal(new[] { ("CardID", 0, false), ("Date", 8, false), ("Time", 8, false), ("InOutType", 20, true), ("DeviceName", 12, true) },
            columns.Select(n => ((string)n["destinationField"], (int)n["destinationFieldType"], (bool)n["isNullable"])));
        // A column type with no SqlDbType member is listed without a type.
        columns = (await prvProgram.Get($"databasetransfer/columns?{Login()}&databaseName=Payroll&tableName=dbo.Staff"))["columns"].AsArray();
        // A null type is read as -1 so the tuples can be compared.
        Assert.Equal(new[] { ("ID", 0), ("Name", 12), ("Version", -1) }, columns.Select(n => ((string)n["destinationField"], (int?)n["destinationFieldType"] ?? -1)));
        await prvProgram.Get($"databasetransfer/tables?{Login("wrong")}&databaseName=Payroll", HttpStatusCode.UnprocessableEntity);
    }

    [Fact]
    public async Task The_scheduled_transfer_copies_new_logs_into_the_default_transfers_table()
    {
        int device = (int)await prvProgram.Send(HttpMethod.Post, "device", new { name = "Transfer gate", serial = "X-1", isEnabled = true });
        var terminal = new Terminal("X-1");
        await terminal.ConnectAsync(ProgramFixture.Terminals);
        // Waits up to about two seconds for DeviceManager.Find to return a connection for the
        // saved device, so that the logs below are read from the terminal.
        for (int i = 0; i < 100 && ProgramFixture.Service.Running.DeviceManager.Find(ProgramFixture.Service.Running.DeviceManager.Devices.Single(n => n.ID == device)) == null; i++)
            await Task.Delay(20);
        terminal.AddLog(42, 3, 1, new DateTime(2026, 3, 21, 8, 5, 9));
        terminal.AddLog(43, 8, 2, new DateTime(2026, 3, 21, 17, 30, 0));
        // A repeat of the first punch; the table still ends up with one row for it.
        terminal.AddLog(42, 3, 1, new DateTime(2026, 3, 21, 8, 5, 9));

        // The {en} prefix writes the date in the Gregorian calendar as 20260321. The conversion
        // list turns keys 2 and 4 into 235 and 236 for InOutType.
        await prvProgram.Send(HttpMethod.Put, "databasetransfer", new
        {
            name = "Stand-in", serverName = prvServer, userName = "sa", password = "secret", databaseName = "dbDataCenter", tableName = "dbo.tblInOutData", enabled = true,
            fields = new object[]
            {
                new { destinationField = "CardID", destinationFieldType = 0, fieldName = 0 },
                new { destinationField = "Date", destinationFieldType = 8, fieldName = 1, formatting = "{en}yyyyMMdd" },
                new { destinationField = "Time", destinationFieldType = 8, fieldName = 1, formatting = "HHmmss" },
                new { destinationField = "InOutType", destinationFieldType = 20, fieldName = 4, conversionModel = new[] { new { key = 2, value = "235" }, new { key = 4, value = "236" } } },
                new { destinationField = "DeviceName", destinationFieldType = 12, sqlTypeLength = 50, fieldName = 3 },
            }
        });
        // Takes the new transfer's ID from the listing by its name.
        int transfer = (await prvProgram.Get("databasetransfer"))["databaseTransfers"].AsArray().Where(n => (string)n["name"] == "Stand-in").Select(n => (int)n["id"]).Single();
        // Setting 6 picks the transfer the schedule runs, and setting 4 turns scheduling on. The
        // next assertion shows that the controller's static Default follows setting 6.
        await prvProgram.Send(HttpMethod.Post, "setting", new object[]
        {
            new { id = 6, name = "DefaultDatabaseTransfer", value = transfer.ToString() },
            new { id = 4, name = "Scheduling", value = "{\"State\":1,\"TimeInterval\":60}" }
        });
        Assert.Equal(transfer, DatabaseTransferController.Default.ID);

        // Runs one scheduled pass at once instead of waiting for the timer.
        ProgramFixture.Service.Running.TimerHandler(null);

        // The server keeps each database as a SQLite file, so the rows are read back directly.
        using var connection = new SqliteConnection("Data Source=" + prvSqlServer.DatabasePath("dbDataCenter"));
        connection.Open();
        using var command = new SqliteCommand("SELECT CardID, Date, Time, InOutType, DeviceName FROM tblInOutData ORDER BY CardID", connection);
        using var reader = command.ExecuteReader();
        var rows = new List<(long, long, long, long, string)>();
        while (reader.Read()) rows.Add((reader.GetInt64(0), reader.GetInt64(1), reader.GetInt64(2), reader.GetInt64(3), reader.GetString(4)));
        // Both punches of 21 March, with times 08:05:09 and 17:30:00 as HHmmss numbers, and a
        // single row for the two copies of the punch by 42.
        Assert.Equal(new[] { (42L, 20260321L, 80509L, 235L, "Transfer gate"), (43L, 20260321L, 173000L, 236L, "Transfer gate") }, rows);

        // A transfer whose database can't be opened is reported in the service's error log.
        await prvProgram.Send(HttpMethod.Put, "databasetransfer", new { id = transfer, name = "Stand-in", serverName = prvServer, userName = "sa", password = "wrong", databaseName = "dbDataCenter", tableName = "dbo.tblInOutData" });
        // A new log, so the next pass has something to send while logging in with the wrong
        // password.
        terminal.AddLog(44, 3, 1);
        // Starts one second earlier, so a log entry written within the same second still falls
        // inside the search range.
        DateTime start = DateTime.Now.AddSeconds(-1);
        ProgramFixture.Service.Running.TimerHandler(null);
        bool reported = false;
        // Polls the DeviceLog logger for up to about five seconds for an entry from TimerHandler
        // that contains Login failed, since the entry may be written after the call returns.
        for (int i = 0; i < 50 && !reported; i++, await Task.Delay(100))
            reported = new global::Weldator.Core.LoggerReader("DeviceLog", null).Search(true, nameof(DeviceManagementBackgroundService.TimerHandler), start, null, "Login failed", true, null, null, null).Any();
        Assert.True(reported);

        // The whole Program collection shares the fixture, so the default transfer is set back to
        // 1 for the other tests.
        await prvProgram.Send(HttpMethod.Post, "setting", new[] { new { id = 6, name = "DefaultDatabaseTransfer", value = "1" } });
        await terminal.CloseAsync();
    }
}
