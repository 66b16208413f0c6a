/*
 * End-to-end tests of the running program's web API, shared through ProgramFixture. They cover
 * devices, terminal connection and clock, attendance logs and their export, settings, file export
 * layouts and database transfers. Terminal objects connect over WebSocket and are given logs
 * through AddLog. The helpers poll device/ConnectionState until the service sees a connection
 * change. Because state is shared, each test adds its own devices and layouts and sets changed
 * defaults back.
 */
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;
using Minolin.MicroService.Device.Controllers;
using TerminalStandIn;
using Xunit;

namespace Tests.Program;

[Collection("Program")]
public class ProgramTests(ProgramFixture program)
{
    /// <summary>
    /// POST device answers with the new device's ID as a bare number.
    /// </summary>
    private async Task<int> AddDevice(string name, string serial)
    {
        return (int)await program.Send(HttpMethod.Post, "device", new { name, serial, isEnabled = true });
    }

    private async Task<bool> IsConnected(int id)
    {
        // Takes a list of IDs; only the first entry of the answer is read.
        var state = await program.Send(HttpMethod.Post, "device/ConnectionState", new[] { id });
        return (bool)state["devices"][0]["isConnected"];
    }

    private async Task<Terminal> Connect(int id, string serial)
    {
        var terminal = new Terminal(serial);
        await terminal.ConnectAsync(ProgramFixture.Terminals);
        // Polls for up to about two seconds; the caller asserts the connection state itself where
        // it matters.
        for (int i = 0; i < 100 && !await IsConnected(id); i++) await Task.Delay(20);
        return terminal;
    }

    private static JsonArray Items(JsonNode node, string name) => node[name].AsArray();

    [Fact]
    public async Task Devices_are_listed_added_updated_and_removed_and_duplicates_refused()
    {
        int id = await AddDevice("Gate A", "A-1");
        Assert.Contains(Items(await program.Get("device"), "devices"), n => (int)n["id"] == id && (string)n["serial"] == "A-1");
        // The same serial under another name is refused. The next line refuses the same name under
        // another serial.
        await program.Send(HttpMethod.Post, "device", new { name = "Gate B", serial = "A-1" }, HttpStatusCode.UnprocessableEntity);
        await program.Send(HttpMethod.Post, "device", new { name = "Gate A", serial = "A-2" }, HttpStatusCode.UnprocessableEntity);

        // The update omits isEnabled, and the listing below shows it as false afterwards.
        await program.Send(HttpMethod.Put, "device", new { id, name = "Gate A2", serial = "A-1" });
        await program.Send(HttpMethod.Put, "device", new { id = 999, name = "Nowhere", serial = "N-1" }, HttpStatusCode.UnprocessableEntity);
        Assert.Contains(Items(await program.Get("device"), "devices"), n => (int)n["id"] == id && (string)n["name"] == "Gate A2" && !(bool)n["isEnabled"]);
        Assert.Equal("Gate A2", ProgramFixture.Service.Running.DeviceManager.Devices.Single(n => n.ID == id).Name);

        // A delete with no id is refused with 422.
        await program.Send(HttpMethod.Delete, "device", null, HttpStatusCode.UnprocessableEntity);
        await program.Send(HttpMethod.Delete, $"device?id={id}", null);
        Assert.DoesNotContain(Items(await program.Get("device"), "devices"), n => (int)n["id"] == id);
        Assert.DoesNotContain(ProgramFixture.Service.Running.DeviceManager.Devices, n => n.ID == id);
    }

    [Fact]
    public async Task A_connected_terminal_gives_its_state_schema_info_and_clock()
    {
        int id = await AddDevice("Clock", "C-1");
        Assert.False(await IsConnected(id));
        var terminal = await Connect(id, "C-1");
        Assert.True(await IsConnected(id));
        Assert.Contains(Items(await program.Get("device/schema"), "schema"), n => (string)n["name"] == "Serial");

        terminal.Settings["NetIpAddress"] = "127.0.0.1";
        terminal.AddLog(1, 1, 0);
        var info = (await program.Get($"device/info?id={id}"))["info"];
        // One log gives one new entry and one entry in total. The IP comes from the terminal's
        // NetIpAddress setting.
        Assert.Equal((1, 1, "127.0.0.1"), ((int)info["newTraffic"], (int)info["trafficCount"], (string)info["ip"]));
        await program.Get("device/info", HttpStatusCode.UnprocessableEntity);

        var clock = (DateTime)(await program.Get($"device/GetDate?id={id}"))["time"];
        Assert.InRange(clock, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        await program.Send(HttpMethod.Post, "device/SetDate", new { id, time = new DateTime(2030, 5, 6, 7, 8, 9) });
        // SetDate moves the terminal's clock; the one-minute window allows for time passing after
        // the set.
        Assert.InRange(terminal.Now, new DateTime(2030, 5, 6, 7, 8, 9), new DateTime(2030, 5, 6, 7, 9, 9));
        // An unknown device is not an error: the answer is 200 with a null time.
        Assert.Null((await program.Get("device/GetDate?id=999"))["time"]);

        await terminal.CloseAsync();
        for (int i = 0; i < 100 && await IsConnected(id); i++) await Task.Delay(20);
        Assert.False(await IsConnected(id));
        // After the terminal disconnects, info is null rather than an error status.
        Assert.Null((await program.Get($"device/info?id={id}"))["info"]);
    }

    [Fact]
    public async Task Attendance_logs_of_one_or_all_devices_new_or_by_dates_and_their_export()
    {
        int first = await AddDevice("Log A", "L-1"), second = await AddDevice("Log B", "L-2");
        var one = await Connect(first, "L-1");
        var two = await Connect(second, "L-2");
        one.AddLog(42, 3, 1, new DateTime(2021, 1, 10, 8, 0, 0));
        one.AddLog(43, 8, 2, new DateTime(2021, 2, 10, 17, 30, 0));
        two.AddLog(44, 1, 0, new DateTime(2021, 3, 10, 12, 0, 0));

        // Filtering by deviceID returns only the first terminal's two logs, in the order they were
        // added.
        var logs = Items(await program.Get($"attendancelog?deviceID={first}"), "logs");
        Assert.Equal(new[] { (42L, 2, 1), (43L, 4, 2) }, logs.Select(n => ((long)n["personnelCode"], (int)n["authenticationType"], (int)n["logType"])));
        Assert.All(logs, n => Assert.Equal(first, (int)n["deviceID"]));

        // The date range picks up the February and March logs from both devices; their order isn't
        // checked.
        var ranged = Items(await program.Get("attendancelog?startDate=2021-02-01&endDate=2021-12-31"), "logs");
        Assert.Equal(new[] { 43L, 44L }, ranged.Select(n => (long)n["personnelCode"]).Order());

        // justNew returns a log only once, so the second request finds nothing new.
        Assert.Equal(44L, (long)Items(await program.Get($"attendancelog?deviceID={second}&justNew=true"), "logs").Single()["personnelCode"]);
        Assert.Empty(Items(await program.Get($"attendancelog?deviceID={second}&justNew=true"), "logs"));

        var export = await program.Http.GetStringAsync($"attendancelog/export?deviceID={first}");
        var persian = new CultureInfo("fa");
        // The export uses the default layout. The expected dates are formatted with the fa
        // culture, whose calendar gives the Persian dates that the layout writes.
        Assert.Equal($"\"0000000042\",\"08:00:00\",\"{new DateTime(2021, 1, 10).ToString("yyyy/MM/dd", persian)}\",\"226\",\"08\",\"000\"" + Environment.NewLine
            + $"\"0000000043\",\"17:30:00\",\"{new DateTime(2021, 2, 10).ToString("yyyy/MM/dd", persian)}\",\"235\",\"08\",\"000\"", export);
        await one.CloseAsync();
        await two.CloseAsync();
    }

    [Fact]
    public async Task Settings_are_listed_with_the_service_version_and_saved()
    {
        var settings = Items(await program.Get("setting"), "settings");
        Assert.Contains(settings, n => (int)n["id"] == -1 && (string)n["name"] == "Service Version" && n["value"] != null);
        // Setting 5, the default file export, starts at layout 1.
        Assert.Contains(settings, n => (int)n["id"] == 5 && (string)n["value"] == "1");

        // Saving the Scheduling setting updates the running service's model at once.
        await program.Send(HttpMethod.Post, "setting", new[] { new { id = 4, name = "Scheduling", value = "{\"State\":1,\"TimeInterval\":7}" } });
        Assert.Equal(7, ProgramFixture.Service.Running._SchedulingModel.TimeInterval);
        await program.Send(HttpMethod.Post, "setting", new[] { new { id = 4, name = "Scheduling", value = "{\"State\":0}" } });
        Assert.Contains(Items(await program.Get("setting"), "settings"), n => (int)n["id"] == 4 && ((string)n["value"]).Contains("\"State\":0"));

        await program.Send(HttpMethod.Put, "fileexport", new { name = "Codes", fieldSeparator = ";", fields = new[] { new { fieldName = 0 } } });
        // The new layout has the highest ID.
        int layout = Items(await program.Get("fileexport"), "fileExports").Select(n => (int)n["id"]).Max();
        await program.Send(HttpMethod.Post, "setting", new[] { new { id = 5, name = "DefaultFileExport", value = layout.ToString() } });
        Assert.Equal(layout, FileExportBase.Default.ID);
        // Sets the default back to 1 for the other tests that share the program.
        await program.Send(HttpMethod.Post, "setting", new[] { new { id = 5, name = "DefaultFileExport", value = "1" } });
        Assert.Equal(1, FileExportBase.Default.ID);

        await program.Send(HttpMethod.Put, "databasetransfer", new { name = "Other", serverName = "127.0.0.1", databaseName = "HR", tableName = "Logs" });
        int transfer = Items(await program.Get("databasetransfer"), "databaseTransfers").Select(n => (int)n["id"]).Max();
        await program.Send(HttpMethod.Post, "setting", new[] { new { id = 6, name = "DefaultDatabaseTransfer", value = transfer.ToString() } });
        Assert.Equal(transfer, DatabaseTransferController.Default.ID);
        await program.Send(HttpMethod.Post, "setting", new[] { new { id = 6, name = "DefaultDatabaseTransfer", value = "1" } });
        Assert.Equal(1, DatabaseTransferController.Default.ID);
    }

    [Fact]
    public async Task File_export_layouts_are_listed_added_edited_and_deleted_but_layout_1_is_kept()
    {
        var fields = Items(await program.Get("fileexport/getfields"), "fileExport");
        // Date offers formatting choices, and LogType's first enum value is described as Normal.
        Assert.Contains(fields, n => (string)n["name"] == "Date" && n["formattingItems"].AsArray().Count > 0);
        Assert.Equal("Normal", (string)fields.Single(n => (string)n["name"] == "LogType")["enumeratorValues"][0]["description"]);

        var layouts = Items(await program.Get("fileexport"), "fileExports");
        // Layout 1 is the built-in default; its six fields match the six quoted fields of the
        // default export.
        Assert.Equal(("Default DataCenter", 6), ((string)layouts[0]["name"], layouts[0]["fields"].AsArray().Count));

        await program.Send(HttpMethod.Put, "fileexport", new
        {
            name = "Mine", fieldSeparator = "|", recordSeparator = "\n",
            fields = new object[] { new { fieldName = 0, fixedLength = 8, fillingChar = "0" }, new { fieldName = 5, conversionModel = new[] { new { key = 1, value = "IN" } } } }
        });
        // A PUT with no id adds a layout, which is read back as the last one listed.
        var mine = Items(await program.Get("fileexport"), "fileExports").Last();
        int id = (int)mine["id"];
        Assert.Equal(("Mine", "IN"), ((string)mine["name"], (string)mine["fields"][1]["conversionModel"][0]["value"]));

        // The edit carries one field, matched by its ID. Afterwards the layout has only that
        // field: the other one is removed.
        await program.Send(HttpMethod.Put, "fileexport", new { id, name = "Mine 2", fields = new[] { new { id = (int)mine["fields"][0]["id"], fieldName = 1, formatting = "HH:mm" } } });
        mine = Items(await program.Get("fileexport"), "fileExports").Single(n => (int)n["id"] == id);
        Assert.Equal(("Mine 2", 1, "HH:mm"), ((string)mine["name"], mine["fields"].AsArray().Count, (string)mine["fields"][0]["formatting"]));

        // Layout 1 can't be edited or deleted.
        await program.Send(HttpMethod.Put, "fileexport", new { id = 1, name = "Changed" }, HttpStatusCode.UnprocessableEntity);
        await program.Send(HttpMethod.Delete, "fileexport?ID=1", null, HttpStatusCode.UnprocessableEntity);
        await program.Send(HttpMethod.Delete, $"fileexport?ID={id}", null);
        Assert.DoesNotContain(Items(await program.Get("fileexport"), "fileExports"), n => (int)n["id"] == id);
    }

    [Fact]
    public async Task Database_transfers_are_listed_added_edited_and_deleted_but_1_and_2_are_kept()
    {
        var transfers = Items(await program.Get("databasetransfer"), "databaseTransfers");
        // Transfer 1 writes to tblInOutData with eight fields.
        Assert.Equal(("tblInOutData", 8), ((string)transfers[0]["tableName"], transfers[0]["fields"].AsArray().Count));

        // Transfer 2 is built-in too, so the one edited here is added after it.
        await program.Send(HttpMethod.Put, "databasetransfer", new { name = "Second", tableName = "Other" });
        await program.Send(HttpMethod.Put, "databasetransfer", new
        {
            name = "Payroll", serverName = "127.0.0.1,1433", userName = "sa", password = "secret", databaseName = "HR", tableName = "Punches",
            fields = new[] { new { destinationField = "Code", destinationFieldType = 0, fieldName = 0, conversionModel = new[] { new { key = 1, value = "A" } } } }
        });
        var added = Items(await program.Get("databasetransfer"), "databaseTransfers").Last();
        int id = (int)added["id"];
        Assert.Equal(("Punches", "Code", "A"), ((string)added["tableName"], (string)added["fields"][0]["destinationField"], (string)added["fields"][0]["conversionModel"][0]["value"]));

        await program.Send(HttpMethod.Put, "databasetransfer", new { id, name = "Payroll", tableName = "Punches2", fields = new[] { new { id = (int)added["fields"][0]["id"], destinationField = "Person", fieldName = 0 } } });
        added = Items(await program.Get("databasetransfer"), "databaseTransfers").Single(n => (int)n["id"] == id);
        Assert.Equal(("Punches2", "Person"), ((string)added["tableName"], (string)added["fields"][0]["destinationField"]));

        await program.Send(HttpMethod.Delete, "databasetransfer?ID=1", null, HttpStatusCode.UnprocessableEntity);
        await program.Send(HttpMethod.Delete, "databasetransfer?ID=2", null, HttpStatusCode.UnprocessableEntity);
        await program.Send(HttpMethod.Delete, $"databasetransfer?ID={id}", null);
        // Deleting an ID that no longer exists is refused.
        await program.Send(HttpMethod.Delete, $"databasetransfer?ID={id}", null, HttpStatusCode.UnprocessableEntity);
        Assert.DoesNotContain(Items(await program.Get("databasetransfer"), "databaseTransfers"), n => (int)n["id"] == id);
    }
}
