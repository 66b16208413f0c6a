/*
 * Serves GET and POST handlers for the "setting" route over the store held in the static
 * DeviceManagementBackgroundService.Storage. Get gathers every stored setting and appends a
 * service-version entry. Set updates or adds each posted setting by ID and name, then reloads what
 * depends on it: file export for ID 5, database transfer for ID 6, and the scheduler for the
 * setting named Scheduling. When Storage is null both handlers touch nothing and still return Ok.
 */
using Microsoft.AspNetCore.Http;
using Minolin.MicroService.Device.DataManagement.DataBase;
using Minolin.MicroService.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Minolin.MicroService.Device.Controllers
{
    [Controller("setting")]
    class SettingController
    {
        /// <summary>
        /// Injected background service whose scheduling model Set replaces before restarting
        /// scheduling; storage itself is reached through the class's static Storage.
        /// </summary>
        readonly DeviceManagementBackgroundService prvService;

        public SettingController(DeviceManagementBackgroundService service)
        {
            prvService = service;
        }


        /// <summary>
        /// The list reaches the caller only through the out parameter, and the returned result is a
        /// bare Ok; a null Storage leaves the list empty, without even the version entry.
        /// </summary>
        [HttpGet]
        public IResult Get(out List<Setting> settings)
        {
            settings = new List<Setting>();

            if (DeviceManagementBackgroundService.Storage is not null)
            {
                // Both filters are null, and the task is waited on synchronously through Result.
                var result = DeviceManagementBackgroundService.Storage.GetSettingAsync(null, null).Result;

                // A nonzero Result or null Output adds no stored rows, but the version entry below
                // is still appended.
                if (result is not null && result.Result == 0 && result.Output is not null)
                {
                    settings.AddRange(result.Output);
                }

                // ID -1 sets this computed entry apart from stored rows; Value is null when the
                // entry assembly or its version is unavailable.
                settings.Add(new Setting { ID = -1, Name = "Service Version", Value = Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString() });
            }

            return Results.Ok();
        }

        [HttpPost]
        public async Task<IResult> Set(Setting[] settings)
        {
            if (DeviceManagementBackgroundService.Storage is not null)
            {
                foreach (var setting in settings)
                {
                    var Setting = await DeviceManagementBackgroundService.Storage.GetSettingAsync(setting.ID, setting.Name);
                    var exist = Setting.Output?.FirstOrDefault();

                    // A lookup counts as found only when it returned Result 0 and at least one
                    // row; anything else falls to the add branch.
                    if (Setting is not null && Setting.Result == 0 && exist is not null)
                    {
                        await DeviceManagementBackgroundService.Storage.UpdateSettingAsync(setting);

                        // Reloads fire only when the stored value changed, e.g. ID 5 stored as "A"
                        // and posted as "A" updates the row but skips FileExportBase.LoadDefault.
                        if (setting.ID == 5 && exist.Value != setting.Value)
                        {
                            FileExportBase.LoadDefault();
                        }

                        if (setting.ID == 6 && exist.Value != setting.Value)
                        {
                            DatabaseTransferController.LoadDefault();
                        }

                        // Unlike IDs 5 and 6, Scheduling is re-parsed and rerun on every update,
                        // even when its value is unchanged.
                        if (setting.Name == "Scheduling")
                        {
                            prvService._SchedulingModel = JsonSerializer.Deserialize<SchedulingModel>(setting.Value ?? "");
                            prvService.RunScheduling();
                        }
                    }
                    else
                    {
                        // With no previous value to compare, the ID 5 and 6 reloads and the
                        // scheduling rerun always fire in this branch.
                        await DeviceManagementBackgroundService.Storage.AddSettingAsync(setting);

                        if (setting.ID == 5)
                        {
                            FileExportBase.LoadDefault();
                        }

                        if (setting.ID == 6)
                        {
                            DatabaseTransferController.LoadDefault();
                        }

                        if (setting.Name == "Scheduling")
                        {
                            prvService._SchedulingModel = JsonSerializer.Deserialize<SchedulingModel>(setting.Value ?? "");
                            prvService.RunScheduling();
                        }
                    }
                }
            }

            return Results.Ok();
        }
    }
}
