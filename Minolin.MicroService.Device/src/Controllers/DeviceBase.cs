/*
 * Provides generic device endpoints for a device model T. Records are read and written through the
 * static Storage of DeviceManagementBackgroundService, and changes are mirrored into the injected
 * service's DeviceManager, which holds the live device objects. Subclasses supply the mapping
 * between the database Device record and T, and the duplicate test, through the three virtual
 * members. Add and Update compare the incoming device with every stored record before writing, and
 * they touch the live manager only after the database write. Endpoints that need live state first
 * load the record, convert it to T and locate the live device with Find.
 */
using System.Globalization;
using Minolin.MicroService.Device.DataManagement.DataBase;
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Models;
using Minolin.MicroService.Device.Properties;
using Minolin.MicroService.ServiceModel;

namespace Minolin.MicroService.Device.Controllers;
public class DeviceBase<T>(DeviceManagementBackgroundService service)
    where T : DeviceBaseModel
{
    #region -- Private Members --
    /// <summary>
    /// Only DeviceManager is used from this instance; storage is always reached through the static
    /// Storage property instead.
    /// </summary>
    protected readonly DeviceManagementBackgroundService prvService = service;
    #endregion

    #region -- Interface --
    [HttpGet]
    public IResult Get(uint? id, out List<T>? devices)
    {
        if (DeviceManagementBackgroundService.Storage != null)
        {
            DBResult<IEnumerable<DataManagement.DataBase.Device>?> dv = DeviceManagementBackgroundService.Storage.GetDevicesAsync().Result;

            if (dv.Output != null)
            {
                devices = [];
                foreach (DataManagement.DataBase.Device? d in dv.Output)
                {
                    T? device = Convert(d);
                    if (device != null)
                        devices.Add(device);
                }
            }
            else devices = null;
        }
        else devices = null;


        return Results.Ok();
    }

    [HttpPost]
    public async Task<IResult> Add(T device)
    {
        List<(string tag, object value)> messages = [];
        if (DeviceManagementBackgroundService.Storage != null)
        {
            // Starts false and is ORed with each record's check, so a single matching record is
            // enough to reject the device.
            bool IsDuplicate = false;
            DBResult<IEnumerable<DataManagement.DataBase.Device>?> gdResult = await DeviceManagementBackgroundService.Storage.GetDevicesAsync();

            if (gdResult.Output != null)
            {
                foreach (DataManagement.DataBase.Device? dbDevice in gdResult.Output)
                {
                    if (dbDevice != null)
                        IsDuplicate = CheckDevice(dbDevice, device) || IsDuplicate;
                }
            }

            if (!IsDuplicate)
            {
                // When Convert yields null nothing is stored, yet Ok is still returned with the ID
                // the caller sent.
                DataManagement.DataBase.Device? dv = Convert(device);
                if (dv != null)
                {
                    DBResult<int> adResult = await DeviceManagementBackgroundService.Storage.AddDeviceAsync(dv);
                    if (adResult.Result != DataManagement.DataBase.Model.DBOperationResult.Successfull)
                        return Results.UnprocessableEntity(messages);
                    // The int from AddDeviceAsync becomes the device ID, so the live copy added
                    // next carries the same ID as its record.
                    device.ID = (uint)adResult.Output;
                    prvService.DeviceManager?.Add(device);
                }
                return Results.Ok(device.ID);
            }

            return Results.UnprocessableEntity(messages);
        }

        return Results.UnprocessableEntity(messages);
    }



    [HttpPost("ConnectionState", contentType: "application/json")]
    public IResult GetDeviceConnectionState(int[]? deviceIds, out List<DeviceBaseModel>? devices)
    {
        // Keeps the live devices whose ID is listed. For example, ids [3, 5] against live devices
        // 3 and 4 select only 3. A null deviceIds makes the comparison null rather than true, so
        // the list comes back empty.
        List<DeviceBaseModel>? query = prvService?.DeviceManager?.Devices
                                                .Where(n => deviceIds?.Any(id => id == n?.ID) == true)
                                                .ToList();

        devices = [];
        if (query != null)
            foreach (DeviceBaseModel device in query)
                if (device != null)
                {
                    // The flag is written onto the live object itself, so the shared instance in
                    // the manager keeps it.
                    device.IsConnected = prvService?.DeviceManager?.IsConnected(device) == true;
                    devices.Add(device);
                }
        return Results.Ok();
    }

    [HttpPut]
    public async Task<IResult> Update(T device)
    {
        List<(string tag, object value)> messages = [];
        if (DeviceManagementBackgroundService.Storage != null)
        {
            bool IsDuplicate = false;
            bool IsFind = false;
            DBResult<IEnumerable<DataManagement.DataBase.Device>?> gdResult = await DeviceManagementBackgroundService.Storage.GetDevicesAsync();

            if (gdResult.Output != null)
            {
                foreach (DataManagement.DataBase.Device? dbDevice in gdResult.Output)
                {
                    if (dbDevice != null)
                    {
                        // The record with the same ID marks the target as found and is kept out of
                        // the duplicate check, so a device is never compared with its own stored
                        // version.
                        if (dbDevice.ID == device.ID)
                            IsFind = true;
                        else
                            IsDuplicate = CheckDevice(dbDevice, device) || IsDuplicate;
                    }
                }
            }

            // Writes only when the target record exists and no other record clashes with it.
            if (!IsDuplicate && IsFind)
            {
                DataManagement.DataBase.Device? dv = Convert(device);
                if (dv != null)
                {
                    DBResult<int> adResult = await DeviceManagementBackgroundService.Storage.EditDeviceAsync(dv);
                    // The live manager is updated only when EditDeviceAsync reports a positive
                    // Output.
                    if (adResult.Output > 0)
                    {
                        // The live object is cast to T. If it is a different model type the cast
                        // yields null and the manager is left as it is.
                        T? deviceT = prvService.DeviceManager?.Devices?.FirstOrDefault(n => n.ID == device.ID) as T;
                        if (deviceT != null)
                            prvService.DeviceManager?.Update(deviceT, device);
                    }
                }
                return Results.Ok();
            }

            return Results.UnprocessableEntity(messages);
        }

        return Results.UnprocessableEntity(messages);        
    }

    [HttpDelete]
    public async Task<IResult> Remove(uint? id)
    {
        // An ID of 0 is rejected the same way as a missing one.
        if (id == null || id == 0)
            return Results.UnprocessableEntity(new HttpError<string>(string.Format(CultureInfo.CurrentCulture, Resources.Error_ArgumentRquired, Resources.Device_ID)));

        if (DeviceManagementBackgroundService.Storage != null)
        {
            // The record is deleted from storage first, then any live object with that ID is
            // removed from the manager.
            await DeviceManagementBackgroundService.Storage.DeleteDevicesAsync((int)id.Value);
            T? device = prvService.DeviceManager?.Devices?.FirstOrDefault(n => n.ID == id.Value) as T;
            if (device != null)
                prvService.DeviceManager?.Remove(device);
        }

        return Results.Ok();
    }

    [HttpGet("schema", contentType: "application/json")]
    public IResult GetSchema(byte? typeID, out List<DataSchemaModel> schema)
    {
        schema = [];

        // Every typeID reaches the default branch, so the schema always comes from the
        // SchemaAttribute data of T.
        switch (typeID)
        {
            default:
                schema = SchemaAttribute.GetSchema<T>();
                break;
        }

        return Results.Ok();
    }

    [HttpGet("info", contentType: "application/json")]
    public IResult GetInfo(uint? id, out DeviceInfoBase? info)
    {
        if (id == null || id == 0)
        {
            info = null;
            return Results.UnprocessableEntity(new HttpError<string>(string.Format(CultureInfo.CurrentCulture, Resources.Error_ArgumentRquired, Resources.Device_ID)));
        }
        else
        {

            if (DeviceManagementBackgroundService.Storage != null && id != null)
            {
                // Blocks on GetDeviceAsync. The record is converted to T so that Find can match it
                // to a live device.
                DBResult<DataManagement.DataBase.Device?> gdResult = DeviceManagementBackgroundService.Storage.GetDeviceAsync((int)id.Value).Result;
                if (gdResult.Output != null)
                {
                    T? dbdv = Convert(gdResult.Output);
                    if (dbdv != null)
                    {
                        IDMDevice? device = prvService?.DeviceManager?.Find(dbdv);
                        if (device != null)
                        {
                            info = prvService?.DeviceManager?.GetDeviceInfo(device);
                            return Results.Ok();
                        }
                    }
                }
            }
            // A missing record, failed conversion or absent live device all give a null info with
            // Ok, unlike a missing ID, which gets UnprocessableEntity.
            info = null;
            return Results.Ok();

        }

        
    }

    [HttpGet("GetDate", contentType: "application/json")]
    public IResult GetDateTime(uint? id, out DateTime? time)
    {
        // Starts null so that every failed lookup returns Ok with no time. An ID of 0 is not
        // rejected here and is looked up as is.
        time = null;
        if (DeviceManagementBackgroundService.Storage != null && id != null)
        {
            DBResult<DataManagement.DataBase.Device?> gdResult = DeviceManagementBackgroundService.Storage.GetDeviceAsync((int)id.Value).Result;
            if (gdResult.Output != null)
            {
                T? dbdv = Convert(gdResult.Output);
                if (dbdv != null)
                {
                    IDMDevice? device = prvService?.DeviceManager?.Find(dbdv);
                    if (device != null)
                        time = prvService?.DeviceManager?.GetDateTime(device);
                }
            }
        }
        return Results.Ok();
    }

    [HttpPost("SetDate", contentType: "application/json")]
    public async Task<IResult> SetDateTime(DeviceTime DeviceTime)
    {
        if (DeviceManagementBackgroundService.Storage != null)
        {
            // The ID is cast to int for the storage lookup, as in the other single-device
            // endpoints.
            DBResult<DataManagement.DataBase.Device?> gdResult = await DeviceManagementBackgroundService.Storage.GetDeviceAsync((int)DeviceTime.ID);
            if (gdResult.Output != null)
            {
                T? dbdv = Convert(gdResult.Output);
                if (dbdv != null)
                {
                    IDMDevice? device = prvService?.DeviceManager?.Find(dbdv);
                    if (device != null)
                        prvService?.DeviceManager?.SetDateTime(device, DeviceTime.Time.HasValue ? DeviceTime.Time.Value : DateTime.Now);
                }
            }
        }
        return Results.Ok();
    }
    #endregion

    #region -- Virtual Members --
    /// <summary>
    /// By default both conversions return null and CheckDevice returns true. A subclass that keeps
    /// these defaults gets an empty list from Get and stores nothing, while Add and Update reject
    /// as soon as any other record exists.
    /// </summary>
    public virtual T? Convert(DataManagement.DataBase.Device device) { return null; }
    public virtual DataManagement.DataBase.Device? Convert(T device) { return null; }
    public virtual bool CheckDevice(DataManagement.DataBase.Device First, T Second) { return true; }
    #endregion
}
