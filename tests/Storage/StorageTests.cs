/*
 * Checks the storage plug-in loader and the SQLite storage behind IStorageData. It covers finding
 * the plug-in, its script parsing, and the add, get, edit and delete calls for devices, export
 * layouts, database transfers and settings. CreateStorage gives each test its own database file
 * with every table, so tests share no rows. Results come back with a Result code, where 0 means
 * success, and an Output holding the new ID, the affected row count or the rows read.
 */
using Minolin.MicroService.Device.DataManagement;
using Minolin.MicroService.Device.DataManagement.DataBase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Storage;

public class StorageTests
{
    /// <summary>
    /// Loads the SQLite plug-in from the Database folder beside the tests, as the program does, and
    /// makes the tables in a new database file.
    /// </summary>
    internal static IStorageData CreateStorage()
    {
        var management = new Management<IStorageData>();
        Assert.Equal((int)Error.Success, management.Load().Result);
        var storage = management.Items.Single().Create();
        // A new GUID-named file in the temp folder keeps each call's data apart.
        storage.Configuration("Data Source=" + Path.Combine(Path.GetTempPath(), $"storage-{Guid.NewGuid():N}.db"));
        Assert.Equal(0, storage.CreateDatabase());
        Assert.Equal(0, storage.CreateTable<Device>(nameof(Device)));
        Assert.Equal(0, storage.CreateTable<FileExport>(nameof(FileExport)));
        Assert.Equal(0, storage.CreateTable<FileExportField>(nameof(FileExportField)));
        Assert.Equal(0, storage.CreateTable<ExportConversion>(nameof(ExportConversion)));
        Assert.Equal(0, storage.CreateTable<DatabaseTransfer>(nameof(DatabaseTransfer)));
        Assert.Equal(0, storage.CreateTable<DatabaseTransferField>(nameof(DatabaseTransferField)));
        Assert.Equal(0, storage.CreateTable<TransferConversion>(nameof(TransferConversion)));
        Assert.Equal(0, storage.CreateTable<Setting>(nameof(Setting)));
        return storage;
    }

    [Fact]
    public async Task Management_loads_the_plug_in_from_the_Database_folder_with_its_resource_names()
    {
        var management = new Management<IStorageData>();
        // By default the loader looks in a path ending in Database.
        Assert.EndsWith("Database", management.Path);
        Assert.Equal((int)Error.Success, await management.Load());
        Assert.Equal("SQLite", management[0]);
        Assert.StartsWith("Stores devices", management["SQLite"].Description);
        Assert.IsAssignableFrom<IStorageData>(management["SQLite"].Create());

        // A folder whose name has a dot, holding a library that is not a .NET assembly too.
        string folder = Path.Combine(Path.GetTempPath(), $"plugins-{Guid.NewGuid():N}.v2");
        Directory.CreateDirectory(folder);
        foreach (var file in Directory.GetFiles(management.Path)) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        File.WriteAllBytes(Path.Combine(folder, "aaa_native.dll"), [0x7F, 0x45, 0x4C, 0x46, 2, 1, 1, 0]);
        var other = new Management<IStorageData> { Path = folder };
        Assert.Equal((int)Error.Success, await other.Load());
        Assert.Equal("SQLite", other[0]);
    }

    [Fact]
    public async Task A_script_declaring_any_type_with_an_ignored_section_gives_its_command_whole()
    {
        var management = new Management<IStorageData>();
        await management.Load();
        // Query is not reachable through the interface, so it is built by reflection from the
        // plug-in's assembly and read through dynamic.
        var queryType = management["SQLite"].PlugInType.Assembly.GetType("Minolin.MicroService.Device.DataManagement.SqlLite.Query");
        // The DECLARE line becomes a parameter and is dropped from the command. The IGNORE markers
        // are removed but their text stays, and semicolons inside quotes do not split the
        // statement.
        dynamic query = Activator.CreateInstance(queryType, "DECLARE @Code int;\nSELECT 'a;' AS A, --IGNORE--'a;'--IGNORE-- AS B WHERE Code = @Code");
        Assert.Equal("SELECT 'a;' AS A, 'a;' AS B WHERE Code = @Code", (string)query.Command);
        Assert.Equal("int", (string)query.Parameters[0].TypeName);
    }

    [Fact]
    public async Task Devices_add_get_edit_and_delete()
    {
        var storage = CreateStorage();
        var added = await storage.AddDeviceAsync(new Device { Name = "Gate", Serial = "S1", IsEnable = true });
        Assert.Equal(0, added.Result);
        int id = added.Output;
        Assert.True(id > 0);
        // New IDs run on by one from the first device's ID.
        Assert.Equal(id + 1, (await storage.AddDeviceAsync(new Device { Name = "Back", Serial = "S2" })).Output);

        var device = (await storage.GetDeviceAsync(id)).Output;
        Assert.Equal(("Gate", "S1", true), (device.Name, device.Serial, device.IsEnable));

        // The edit replaces the whole row: IsEnable, not given here, is stored as false
        // afterwards.
        Assert.Equal(1, (await storage.EditDeviceAsync(new Device { ID = id, Name = "Front", Serial = "S1" })).Output);
        Assert.Equal(new[] { "Front", "Back" }, (await storage.GetDevicesAsync()).Output.Select(n => n.Name));
        Assert.False((await storage.GetDeviceAsync(id)).Output.IsEnable);

        Assert.Equal(1, (await storage.DeleteDevicesAsync(id)).Output);
        var missing = await storage.GetDeviceAsync(id);
        // A missing ID is not an error: Result stays 0 and Output is null.
        Assert.Equal(0, missing.Result);
        Assert.Null(missing.Output);
    }

    [Fact]
    public async Task File_export_layouts_with_fields_and_conversions()
    {
        var storage = CreateStorage();
        int layout = (await storage.AddFileExportAsync(new FileExport { Name = "CSV", RecordSeparator = "\n", FieldSeparator = "," })).Output;
        int field = (await storage.AddFileExportFieldAsync(new FileExportField { FileExportID = layout, FieldName = 3, FixedLength = 4, FillingChar = "0", Formatting = "yyyy" })).Output;
        int second = (await storage.AddFileExportFieldAsync(new FileExportField { FileExportID = layout, ConstantValue = "X" })).Output;
        Assert.Equal(1, (await storage.AddFileExportFieldConversionAsync(new ExportConversion { FileExportFieldID = field, Value = 1, Conversion = "IN" })).Output);

        // Edits replace whole rows, so RecordSeparator and the field's FixedLength, left out, read
        // back as null.
        Assert.Equal(1, (await storage.EditFileExportAsync(new FileExport { ID = layout, Name = "Text", IsEncrypted = true, FieldSeparator = ";" })).Output);
        Assert.Equal(1, (await storage.EditFileExportFieldAsync(new FileExportField { ID = field, FileExportID = layout, FieldName = 3, Formatting = "HH:mm" })).Output);
        var stored = (await storage.GetFileExportAsync(layout)).Output.Single();
        Assert.Equal(("Text", true, ";", null), (stored.Name, stored.IsEncrypted, stored.FieldSeparator, stored.RecordSeparator));
        // A null ID lists every layout; only one exists.
        Assert.Single((await storage.GetFileExportAsync(null)).Output);
        var fields = (await storage.GetFileExportFieldsAsync(layout)).Output.ToList();
        Assert.Equal(new int?[] { 3, null }, fields.Select(n => n.FieldName));
        Assert.Equal(("HH:mm", (int?)null), (fields[0].Formatting, fields[0].FixedLength));
        Assert.Equal("IN", (await storage.GetFileExportFieldConversionAsync(field)).Output.Single().Conversion);

        // By own ID: the second field only.
        Assert.Equal(1, (await storage.DeleteFileExportFieldAsync(null, second)).Output);
        // By parent: the layout's conversions and fields, then the layout.
        Assert.Equal(1, (await storage.DeleteFileExportFieldConversionAsync(null, layout)).Output);
        Assert.Empty((await storage.GetFileExportFieldConversionAsync(field)).Output);
        // One row, since the second field was already deleted by its own ID.
        Assert.Equal(1, (await storage.DeleteFileExportFieldAsync(layout, null)).Output);
        Assert.Empty((await storage.GetFileExportFieldsAsync(layout)).Output);
        Assert.Equal(1, (await storage.DeleteFileExportAsync(layout)).Output);
        Assert.Empty((await storage.GetFileExportAsync(null)).Output);
    }

    [Fact]
    public async Task Database_transfers_with_fields_and_conversions()
    {
        var storage = CreateStorage();
        int transfer = (await storage.AddDatabaseTransferAsync(new DatabaseTransfer { Name = "Main", ServerName = "127.0.0.1,1433", UserName = "sa", Password = "p", DatabaseName = "HR", TableName = "Logs", Enabled = true })).Output;
        Assert.True(transfer > 0);
        int field = (await storage.AddDatabaseTransferFieldAsync(new DatabaseTransferField { DatabaseTransferID = transfer, DestinationField = "Code", DestinationFieldType = 22, SqlTypeLength = 10, IsUnique = true, FieldName = 1 })).Output;
        Assert.Equal(1, (await storage.AddDatabaseTransferFieldConversionAsync(new TransferConversion { DatabaseTransferFieldID = field, Value = 0, Conversion = "237" })).Output);
        Assert.True((await storage.IsDatabaseTransferFieldExistAsync(transfer, null)).Output);

        // The whole-row edit leaves ServerName null and the field's IsUnique false, as the reads
        // below check.
        Assert.Equal(1, (await storage.EditDatabaseTransferAsync(new DatabaseTransfer { ID = transfer, Name = "Main", TableName = "Punches", IsWindowsAuthentication = true })).Output);
        Assert.Equal(1, (await storage.EditDatabaseTransferFieldAsync(new DatabaseTransferField { ID = field, DatabaseTransferID = transfer, DestinationField = "Person", IsNullable = true })).Output);
        var stored = (await storage.GetDatabaseTransferAsync(transfer)).Output.Single();
        Assert.Equal(("Punches", true, null), (stored.TableName, stored.IsWindowsAuthentication, stored.ServerName));
        var storedField = (await storage.GetDatabaseTransferFieldAsync(transfer)).Output.Single();
        Assert.Equal(("Person", true, false), (storedField.DestinationField, storedField.IsNullable, storedField.IsUnique));
        Assert.Equal("237", (await storage.GetDatabaseTransferFieldConversionAsync(field)).Output.Single().Conversion);

        // Child rows go first: the transfer's conversions, then its fields, then the transfer
        // itself.
        Assert.Equal(1, (await storage.DeleteDatabaseTransferFieldConversionAsync(null, transfer)).Output);
        Assert.Equal(1, (await storage.DeleteDatabaseTransferFieldAsync(transfer, null)).Output);
        Assert.False((await storage.IsDatabaseTransferFieldExistAsync(transfer, null)).Output);
        Assert.Equal(1, (await storage.DeleteDatabaseTransferAsync(transfer)).Output);
        // A second delete of the same transfer affects no rows but still succeeds.
        Assert.Equal(0, (await storage.DeleteDatabaseTransferAsync(transfer)).Output);
        Assert.Empty((await storage.GetDatabaseTransferAsync(null)).Output);
    }

    [Fact]
    public async Task Settings_get_by_id_or_name_add_and_update()
    {
        var storage = CreateStorage();
        // Settings take their IDs from the caller instead of generating them.
        Assert.Equal(1, (await storage.AddSettingAsync(new Setting { ID = 4, Name = "Scheduling", Value = "{}" })).Output);
        Assert.Equal(1, (await storage.AddSettingAsync(new Setting { ID = 5, Name = "DefaultFileExport", Value = "1" })).Output);
        Assert.Equal(2, (await storage.GetSettingAsync(null, null)).Output.Count());
        Assert.Equal("DefaultFileExport", (await storage.GetSettingAsync(5, null)).Output.Single().Name);
        // With ID 0 the name selects the setting; with both null every setting is returned.
        Assert.Equal(4, (await storage.GetSettingAsync(0, "Scheduling")).Output.Single().ID);
        Assert.Empty((await storage.GetSettingAsync(6, null)).Output);

        Assert.Equal(1, (await storage.UpdateSettingAsync(new Setting { ID = 5, Name = "DefaultFileExport", Value = "2" })).Output);
        Assert.Equal("2", (await storage.GetSettingAsync(5, null)).Output.Single().Value);
    }
}
