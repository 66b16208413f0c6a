/*
 * Serves the attendance logs of stored devices that the device manager finds live, either as a
 * list through an out parameter or as one plain-text body built by FileExportBase.Default. Both
 * actions go through GetAttendanceLog. It reads the stored devices from the shared storage, turns
 * each into a TDevice with the overridable Convert, looks that up in the manager and keeps only
 * the logs that are TLog. Convert gives null here, so unless a subclass overrides it no device is
 * matched and no logs come back.
 */
using System.Text;
using Minolin.MicroService.Device.Models;
using Minolin.MicroService.ServiceModel;

namespace Minolin.MicroService.Device.Controllers;

/// <summary>
/// Reads the attendance logs of the stored devices that are connected, and exports them in the
/// default file layout.
/// </summary>
public class AttendanceLogBase<TLog, TDevice>(DeviceManagementBackgroundService service)
    where TLog : IAttendanceLog
    where TDevice : DeviceBaseModel
{
    #region -- Private Members --
    protected readonly DeviceManagementBackgroundService prvService = service;
    #endregion

    #region -- Interface --
    [HttpGet]
    public IResult Get(uint? deviceID, bool justNew, DateTime? startDate, DateTime? endDate, out List<TLog> logs)
    {
        // Result blocks until the query ends; the logs leave through the out parameter, and the
        // returned result carries only the status.
        logs = GetAttendanceLog(deviceID, justNew, startDate, endDate).Result.ToList();
        return Results.Ok();
    }

    [HttpGet("export", contentType: "text/plain")]
    public async Task<IResult> Export(uint? deviceID, bool justNew, DateTime? startDate, DateTime? endDate)
    {
        var logs = await GetAttendanceLog(deviceID, justNew, startDate, endDate);
        // Keyed by ID so the formatter can give each log's device name; two devices with the same
        // ID make ToDictionary throw.
        var devices = prvService.DeviceManager?.Devices?.ToDictionary(n => n.ID) ?? [];
        using var text = new MemoryStream();
        using (var writer = new StreamWriter(text))
        {
            var error = FileExportBase.Default.Format(logs, writer, devices);
            if (error != null)
                return error;
        }
        // The writer's block has ended, so its buffered text has been flushed into the stream;
        // ToArray still works although disposing the writer closed the stream.
        return Results.Text(Encoding.UTF8.GetString(text.ToArray()), "text/plain");
    }
    #endregion

    #region -- Virtual Members --
    public virtual TDevice Convert(DataManagement.DataBase.Device device) { return null; }

    /// <summary>
    /// The logs of one stored device or of all, only the new ones or those within the dates; a
    /// device that is not connected gives none.
    /// </summary>
    public virtual async Task<IEnumerable<TLog>> GetAttendanceLog(uint? deviceID, bool justNew, DateTime? startDate, DateTime? endDate)
    {
        List<TLog> result = [];
        var storage = DeviceManagementBackgroundService.Storage;
        var manager = prvService.DeviceManager;
        if (storage == null || manager == null)
            return result;
        IEnumerable<DataManagement.DataBase.Device> devices = deviceID == null
            ? (await storage.GetDevicesAsync()).Output
            : [(await storage.GetDeviceAsync((int)deviceID.Value)).Output];
        foreach (var stored in devices ?? [])
        {
            TDevice device = stored == null ? null : Convert(stored);
            IDMDevice live = device == null ? null : manager.Find(device);
            if (live != null)
                result.AddRange(manager.GetLogs(live, justNew, startDate, endDate)?.OfType<TLog>() ?? []);
        }
        return result;
    }
    #endregion
}
