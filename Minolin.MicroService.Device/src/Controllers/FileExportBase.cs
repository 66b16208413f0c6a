/*
 * Reads, lists, saves and deletes file export layouts kept in the shared storage of
 * DeviceManagementBackgroundService, and keeps one layout loaded as a static default. Each layout
 * is read in three levels: the export row, its fields, then each field's value conversions, and
 * LoadDefault and GetFileExportSettings build them the same way. Saving writes the export, then
 * its fields, then each field's conversions; deleting goes the other way, conversions before
 * fields before the export. The export with ID 1 can be neither edited nor deleted, and all
 * storage work is skipped while the storage is null.
 */
using Minolin.MicroService.Device.DataManagement.DataBase;
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Models;
using Minolin.MicroService.Device.Properties;
using Minolin.MicroService.ServiceModel;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Minolin.MicroService.Device.Controllers
{
    /// <summary>
    /// The static default is one object shared by every instance and every derived type. The
    /// endpoints go straight to the static storage.
    /// </summary>
    public abstract class FileExportBase
    {
        /// <summary>
        /// Runs once, before the type is first used. If the storage is not set yet at that moment,
        /// Default stays an empty model until LoadDefault runs again, as SetFileExportSettings does
        /// when the default export is saved.
        /// </summary>
        static FileExportBase()
        {
            _Default = new FileExportModel();
            LoadDefault();
        }
        /// <summary>
        /// Replaced with a new object, not changed in place, each time LoadDefault runs.
        /// </summary>
        private static FileExportModel _Default;
        public static FileExportModel Default => _Default;
        /// <summary>
        /// Setting 5, named "DefaultFileExport", picks the default export. When that setting is
        /// missing or empty, the first export the storage returns for a null ID is used, and its ID
        /// is written back into the setting so later loads pick the same export. Every storage call
        /// here blocks on .Result.
        /// </summary>
        public static void LoadDefault()
        {
            // Reset first. If the storage is null or any read below fails, Default ends up as an
            // empty model rather than keeping the previous one.
            _Default = new FileExportModel();
            int? fileExportID = null;
            if (DeviceManagementBackgroundService.Storage != null)
            {
                var r1 = DeviceManagementBackgroundService.Storage.GetSettingAsync(5, "DefaultFileExport").Result;
                // The setting value is used only when the call returned result code 0 and the
                // first output row has a non-empty value.
                if (r1 != null && r1.Result == 0)
                {
                    var ss = r1.Output?.FirstOrDefault()?.Value;
                    if (!string.IsNullOrEmpty(ss))
                    {
                        // int.Parse throws on a value that is not a whole number. That exception
                        // leaves LoadDefault, and when the static constructor is running it
                        // surfaces as a type initialization failure.
                        fileExportID = int.Parse(ss);
                    }
                }
                // With fileExportID still null, only the first row the storage returns for a null
                // ID is used. With an ID, only the first matching row is used.
                var r = DeviceManagementBackgroundService.Storage.GetFileExportAsync(fileExportID).Result;
                if (r != null && r.Result == 0)
                {
                    if (r.Output != null)
                    {
                        var fe = r.Output.FirstOrDefault();
                        if (fe != null)
                        {
                            _Default.ID = fe.ID;
                            _Default.IsEncrypted = fe.IsEncrypted;
                            _Default.FieldSeparator = fe.FieldSeparator;
                            _Default.RecordSeparator = fe.RecordSeparator;
                            _Default.Name = fe.Name;
                            // Fields are loaded only for the chosen export. If this read fails or
                            // its output is null, Fields is left as the fresh model has it, and no
                            // conversions are read.
                            var r2 = DeviceManagementBackgroundService.Storage.GetFileExportFieldsAsync(_Default.ID).Result;
                            if (r2 != null && r2.Result == 0)
                            {
                                if (r2.Output != null)
                                {
                                    _Default.Fields = new List<ExportFieldModel>();
                                    foreach (var field in r2.Output)
                                    {
                                        // The stored ints are cast back to the nullable enums. A
                                        // C# enum cast does not check that the number is a defined
                                        // member, so an unknown number passes through unchanged.
                                        _Default.Fields.Add(new ExportFieldModel
                                        {
                                            FieldName = (AttendanceLogField?)field.FieldName,
                                            FillingChar = field.FillingChar,
                                            FillingDirection = (FillingDirection?)field.FillingDirection,
                                            FixedLength = field.FixedLength,
                                            Formatting = field.Formatting,
                                            LeftAdditive = field.LeftAdditive,
                                            RightAdditive = field.RightAdditive,
                                            ConstantValue = field.ConstantValue,
                                            ID = field.ID
                                        });
                                    }
                                    // A second pass makes one storage call per field.
                                    // field.ID.Value throws if a stored field came back without an
                                    // ID.
                                    foreach (var field in _Default.Fields)
                                    {
                                        var r3 = DeviceManagementBackgroundService.Storage.GetFileExportFieldConversionAsync(
                                            field.ID.Value).Result;
                                        if (r3 != null && r3.Result == 0)
                                        {
                                            if (r3.Output != null)
                                            {
                                                field.ConversionModel = new List<ConversionItem>();
                                                foreach (var c in r3.Output)
                                                {
                                                    // The stored Value becomes key, and Conversion
                                                    // becomes Value, with a null Conversion turned into
                                                    // an empty string. SetFileExportSettings writes them
                                                    // back with the roles swapped the same way.
                                                    field.ConversionModel.Add(new ConversionItem()
                                                    {
                                                        key = c.Value,
                                                        Value = c.Conversion ?? ""
                                                    });
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            // Runs only when no usable setting existed. It records the export just
                            // loaded so the choice stays fixed. The result of the add call is
                            // discarded.
                            if (fileExportID == null)
                            {
                                _ = DeviceManagementBackgroundService.Storage.AddSettingAsync(new Setting
                                {
                                    ID = 5,
                                    Name = "DefaultFileExport",
                                    Value = _Default.ID.ToString()
                                }).Result;
                            }
                        }
                    }
                }
            }
        }
        protected readonly DeviceManagementBackgroundService prvService;

        public FileExportBase(DeviceManagementBackgroundService service)
        {
            prvService = service;
        }
        /// <summary>
        /// Describes the fields an export layout may use, each with a value type and, for
        /// enumerators and dates, the allowed values or formats. Derived classes may override it to
        /// change the list.
        /// </summary>
        public virtual List<ExportFieldNames> GetExportFieldNames()
        {
            List<ExportFieldNames> l = new List<ExportFieldNames>();
            l.Add(new ExportFieldNames
            {
                Name = "DeviceID",
                Description = Resources.ResourceManager.GetString("DeviceID_ATD"),
                Type = "Number"
            });
            l.Add(new ExportFieldNames
            {
                Name = "DeviceName",
                Description = Resources.ResourceManager.GetString("DeviceName_ATD"),
                Type = "String"
            });
            l.Add(new ExportFieldNames { Name = "Image", Description = Resources.ResourceManager.GetString("Image_ATD"), Type = "Binary" });
            // The counter is read and incremented inside the Select. ToList runs the query at
            // once, so each split item gets the next enum value in text order. For example, "A / B
            // / C" gives A=0, B=1 and C=2 after Trim.
            int IdentificationModeValue = 0;
            l.Add(new ExportFieldNames
            {
                Name = "AuthenticationType",
                Description = Resources.ResourceManager.GetString("AuthenticationType_ATD"),
                Type = "FixedEnumerator",
                EnumeratorValues =
                    Resources.AuthenticationType
                        .Split('/')
                        .Select(x => new EnumeratorItem() { Description = x.Trim(), Value = (IdentificationMode)(IdentificationModeValue++) })
                        .ToList()
            });
            // Log types are numbered the same way, so the position of each name in the resource
            // text sets its AttendanceLogType value, counting from 0.
            int AttendanceLogTypeValue = 0;
            l.Add(new ExportFieldNames
            {
                Name = "LogType",
                Description = Resources.ResourceManager.GetString("LogType_ATD"),
                Type = "FixedEnumerator",
                EnumeratorValues =
                    Resources.AttendanceLogType
                        .Split('/')
                        .Select(x => new EnumeratorItem() { Description = x.Trim(), Value = (AttendanceLogType)(AttendanceLogTypeValue++) })
                        .ToList()
            });
            // In the descriptions, date patterns with a {J} prefix are paired with the Jalali
            // calendar and those with {G} with the Gregorian calendar. The time-only patterns
            // further down have no prefix. In the verbatim strings, a backslash makes the next
            // colon a literal character instead of the culture's time separator.
            l.Add(new ExportFieldNames
            {
                Name = "Date",
                Description = Resources.ResourceManager.GetString("Date_ATD"),
                Type = "DateAndTime",
                FormattingItems =
                    [
                        new FormattingItem() { Formatting = "{J}yyyy/MM/dd HH:mm:ss", Description = Resources.Jalali + " - " + Resources.Year_Month_Day + " " + Resources.Hour_24_And_Minute_Second },
                        new FormattingItem() { Formatting = "{J}yyyy/MM/dd hh:mm:ss tt", Description =  Resources.Jalali + " - " + Resources.Year_Month_Day + " " + Resources.Hour_12_And_Minute_Second_AM_PM },
                        new FormattingItem() { Formatting = "{G}yyyy/MM/dd HH:mm:ss", Description =  Resources.Gregorian + " - " + Resources.Year_Month_Day + " " + Resources.Hour_24_And_Minute_Second },
                        new FormattingItem() { Formatting = "{G}yyyy/MM/dd hh:mm:ss tt", Description =  Resources.Gregorian + " - " + Resources.Year_Month_Day + " " + Resources.Hour_12_And_Minute_Second_AM_PM },



                        new FormattingItem() { Formatting = "{J}yyyy/MM/dd HH:mm", Description = Resources.Jalali + " - " + Resources.Year_Month_Day + " " + Resources.Hour_24_And_Minute },
                        new FormattingItem() { Formatting = @"{J}yyyy/MM/dd hh\:mm tt", Description =  Resources.Jalali + " - " + Resources.Year_Month_Day + " " + Resources.Hour_12_And_Minute_AM_PM },
                        new FormattingItem() { Formatting = "{G}yyyy/MM/dd HH:mm", Description =  Resources.Gregorian + " - " + Resources.Year_Month_Day + " " + Resources.Hour_24_And_Minute },
                        new FormattingItem() { Formatting = @"{G}yyyy/MM/dd hh\:mm tt", Description =  Resources.Gregorian + " - " + Resources.Year_Month_Day + " " + Resources.Hour_12_And_Minute_AM_PM },
                        new FormattingItem() { Formatting = "{J}yyyy/MM/dd", Description = Resources.Jalali + " - " + Resources.Year_Month_Day },
                        new FormattingItem() { Formatting = "{G}yyyy/MM/dd", Description =  Resources.Gregorian + " - " + Resources.Year_Month_Day },
                        new FormattingItem() { Formatting = "{J}yyyy/MM", Description = Resources.Jalali + " - " + Resources.Year_Month },
                        new FormattingItem() { Formatting = "{G}yyyy/MM", Description =  Resources.Gregorian + " - " + Resources.Year_Month },
                        new FormattingItem() { Formatting = "{j}MM/dd", Description = Resources.Jalali + " - " + Resources.Month_Day },
                        new FormattingItem() { Formatting = "{G}MM/dd", Description = Resources.Gregorian + " - " + Resources.Month_Day },
                        new FormattingItem() { Formatting = "{j}yyyy", Description = Resources.Jalali + " - " + Resources.Year },
                        new FormattingItem() { Formatting = "{G}yyyy", Description =  Resources.Gregorian + " - " + Resources.Year },
                        new FormattingItem() { Formatting = "{j}MM", Description = Resources.Jalali + " - " + Resources.Month },
                        new FormattingItem() { Formatting = "{G}MM", Description =  Resources.Gregorian + " - " + Resources.Month },
                        new FormattingItem() { Formatting = "{j}dd", Description = Resources.Jalali + " - " + Resources.Day },
                        new FormattingItem() { Formatting = "{G}dd", Description =  Resources.Gregorian + " - " + Resources.Day },



                        new FormattingItem() { Formatting = @"HH\:mm\:ss", Description = Resources.Hour_24_And_Minute_Second },
                        new FormattingItem() { Formatting = @"hh\:mm\:ss tt", Description =  Resources.Hour_12_And_Minute_Second_AM_PM },
                        new FormattingItem() { Formatting = @"HH\:mm", Description = Resources.Hour_24_And_Minute },
                        new FormattingItem() { Formatting = @"hh\:mm tt", Description =  Resources.Hour_12_And_Minute_AM_PM },
                        new FormattingItem() { Formatting = "HH", Description = Resources.Hour_24 },
                        new FormattingItem() { Formatting = "hh tt", Description =  Resources.Hour_12_AM_PM },
                        new FormattingItem() { Formatting = "mm", Description = Resources.Minute },
                        new FormattingItem() { Formatting = "ss", Description = Resources.Second },
                        new FormattingItem() { Formatting = "mmm", Description =  Resources.Time_Minute },
                        new FormattingItem() { Formatting = "sss", Description = Resources.Time_Second },

                    ]
            });
            // PersonnelCode and Custom are typed BigNumber, while DeviceID uses Number.
            l.Add(new ExportFieldNames { Name = "PersonnelCode", Description = Resources.ResourceManager.GetString("PersonnelCode_ATD"), Type = "BigNumber" });
            l.Add(new ExportFieldNames { Name = "Custom", Description = Resources.ResourceManager.GetString("Custom_ATD"), Type = "BigNumber" });
            return l;
        }
        /// <summary>
        /// The list goes out through the out parameter. The returned result carries a null body.
        /// </summary>
        [HttpGet("getfields", "application/json", false)]
        public IResult GetExportFieldNames(out List<ExportFieldNames> fileExport)
        {
            fileExport = GetExportFieldNames();
            return Results.Ok(null);
        }
        /// <summary>
        /// Lists every export the storage returns for a null ID. Each one is built with its fields
        /// and their conversions, the same way LoadDefault builds the default. Returns OK with an
        /// empty list when the storage is null or the read fails.
        /// </summary>
        [HttpGet]
        public IResult GetFileExportSettings(out List<FileExportModel> fileExports)
        {
            fileExports = new List<FileExportModel>();
            if (DeviceManagementBackgroundService.Storage != null)
            {
                var r = DeviceManagementBackgroundService.Storage.GetFileExportAsync(null).Result;
                if (r != null && r.Result == 0)
                {
                    if (r.Output != null)
                    {
                        FileExportModel model = null;
                        foreach (var fe in r.Output)
                        {
                            model = new FileExportModel();
                            model.ID = fe.ID;
                            model.IsEncrypted = fe.IsEncrypted;
                            model.FieldSeparator = fe.FieldSeparator;
                            model.RecordSeparator = fe.RecordSeparator;
                            model.Name = fe.Name;
                            // If this read fails or returns null output, the model is still added
                            // without its Fields being set, and the loop goes on to the next
                            // export.
                            var r2 = DeviceManagementBackgroundService.Storage.GetFileExportFieldsAsync(model.ID).Result;
                            if (r2 != null && r2.Result == 0)
                            {
                                if (r2.Output != null)
                                {
                                    model.Fields = new List<ExportFieldModel>();
                                    foreach (var field in r2.Output)
                                    {
                                        model.Fields.Add(new ExportFieldModel
                                        {
                                            FieldName = (AttendanceLogField?)field.FieldName,
                                            FillingChar = field.FillingChar,
                                            FillingDirection = (FillingDirection?)field.FillingDirection,
                                            FixedLength = field.FixedLength,
                                            Formatting = field.Formatting,
                                            LeftAdditive = field.LeftAdditive,
                                            RightAdditive = field.RightAdditive,
                                            ConstantValue = field.ConstantValue,
                                            ID = field.ID
                                        });
                                    }
                                    // As in LoadDefault, this makes one conversion read per field,
                                    // and a field with a null ID throws here.
                                    foreach (var field in model.Fields)
                                    {
                                        var r3 = DeviceManagementBackgroundService.Storage.GetFileExportFieldConversionAsync(
                                            field.ID.Value).Result;
                                        if (r3 != null && r3.Result == 0)
                                        {
                                            if (r3.Output != null)
                                            {
                                                field.ConversionModel = new List<ConversionItem>();
                                                foreach (var c in r3.Output)
                                                {
                                                    field.ConversionModel.Add(new ConversionItem()
                                                    {
                                                        key = c.Value,
                                                        Value = c.Conversion ?? ""
                                                    });
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                            fileExports.Add(model);
                        }
                    }
                }
            }

            return Results.Ok(null);
        }
        /// <summary>
        /// Creates the export when its ID is null and edits it otherwise. It then saves each given
        /// field and its conversions, deletes stored fields that are no longer listed, and reloads
        /// Default when the caller's ID matches it. Only ID 1 gets 422. Every other path returns
        /// OK, including null input, a missing storage or a failed storage call.
        /// </summary>
        [HttpPut]
        public async Task<IResult> SetFileExportSettings(FileExportModel fileExport)
        {
            if (fileExport != null && DeviceManagementBackgroundService.Storage != null)
            {
                if (fileExport.ID == 1)
                {
                    return Results.UnprocessableEntity("UnEditable resource");
                }
                // A null ID becomes 0, and 0 selects the add branch below.
                FileExport export = new FileExport()
                {
                    IsEncrypted = fileExport.IsEncrypted,
                    FieldSeparator = fileExport.FieldSeparator,
                    ID = fileExport.ID.GetValueOrDefault(),
                    Name = fileExport.Name,
                    RecordSeparator = fileExport.RecordSeparator
                };
                // Filled only in the edit branch.
                List<int> DeleteFields = new List<int>();
                DBResult<int> result=null;
                if (export.ID == 0)
                {
                    result = await DeviceManagementBackgroundService.Storage.AddFileExportAsync(export);
                }
                else
                {
                    result = await DeviceManagementBackgroundService.Storage.EditFileExportAsync(export);
                    // A stored field whose ID is not among the incoming fields is marked for
                    // deletion. For example, stored fields 10, 11 and 12 against incoming fields
                    // 10 and 12 plus a new one with a null ID mark only 11. A null Fields list
                    // marks nothing, so leaving Fields out keeps every stored field.
                    var FieldsResult = await DeviceManagementBackgroundService.Storage.GetFileExportFieldsAsync(export.ID);
                    if (FieldsResult != null && FieldsResult.Result == 0)
                    {
                        var listExist = FieldsResult.Output?.Select(n => n.ID).ToList();
                        if (listExist != null)
                        {
                            if (fileExport.Fields != null)
                            {
                                foreach (var exist in listExist)
                                {
                                    if (!fileExport.Fields.Any(n => n.ID == exist))
                                    {
                                        DeleteFields.Add(exist);
                                    }
                                }
                            }
                        }
                    }
                }
                // Fields are written only when the add or edit returned code 0 and a non-zero
                // Output. For an add, that Output is taken as the new export ID.
                if (result != null && result.Result == 0)
                {
                    if (result.Output != 0)
                    {
                        if (export.ID == 0)
                        {
                            export.ID = result.Output;
                        }
                        if (fileExport.Fields != null)
                        {
                            foreach (var Field in fileExport.Fields)
                            {
                                // A null field ID becomes 0 in the stored row. The incoming
                                // Field.ID still decides between edit and add.
                                var field = new FileExportField()
                                {
                                    ID = Field.ID.GetValueOrDefault(),
                                    FileExportID = export.ID,
                                    FieldName = (int?)Field.FieldName,
                                    FillingDirection = (int?)Field.FillingDirection,
                                    FillingChar = Field.FillingChar,
                                    FixedLength = Field.FixedLength,
                                    Formatting = Field.Formatting,
                                    LeftAdditive = Field.LeftAdditive,
                                    RightAdditive = Field.RightAdditive,
                                    ConstantValue = Field.ConstantValue
                                };
                                if (Field.ID.HasValue)
                                {
                                    result = await DeviceManagementBackgroundService.Storage.EditFileExportFieldAsync(field);
                                }
                                else
                                {
                                    result = await DeviceManagementBackgroundService.Storage.AddFileExportFieldAsync(field);
                                    // A new field's ID is taken from the insert result so that its
                                    // conversions below point at the new row. If the insert fails,
                                    // no conversions are written for it.
                                    if (result?.Result != 0) continue;
                                    if (field.ID == 0)
                                    {
                                        field.ID = result.Output;
                                    }
                                }
                                // A null ConversionModel leaves the stored conversions untouched.
                                // A list, even an empty one, replaces them: an existing field has
                                // all its conversions deleted first, then each item is added. A
                                // new field has nothing to delete. The results of these delete and
                                // add calls are not checked.
                                if (Field.ConversionModel != null)
                                {
                                    if (Field.ID.HasValue)
                                    {
                                        await DeviceManagementBackgroundService.Storage.DeleteFileExportFieldConversionAsync(field.ID, null);
                                    }
                                    foreach (var item in Field.ConversionModel)
                                    {
                                        // key is stored as Value and Value as Conversion, the
                                        // reverse of the mapping used when loading.
                                        await DeviceManagementBackgroundService.Storage.AddFileExportFieldConversionAsync(new ExportConversion()
                                        {
                                            FileExportFieldID = field.ID,
                                            Conversion = item.Value,
                                            Value = item.key
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                // Runs whether or not the export add or edit succeeded, because DeleteFields was
                // filled before that result was checked. Each removed field loses its conversions
                // first, and the field row is deleted only if that step returned 0.
                if (DeleteFields.Count > 0)
                {
                    foreach (var DeleteID in DeleteFields)
                    {
                        var resultDelete = await DeviceManagementBackgroundService.Storage.DeleteFileExportFieldConversionAsync(DeleteID, null);
                        if (resultDelete.Result == 0)
                        {
                            await DeviceManagementBackgroundService.Storage.DeleteFileExportFieldAsync(null, DeleteID);
                        }
                    }
                }
                // Compared against the caller's ID, not the stored one. When it matches, the default
                // is read again from storage, as saved.
                if (_Default.ID == fileExport.ID)
                {
                    LoadDefault();
                }
            }
            return Results.Ok(null);
        }
        /// <summary>
        /// Deletes one export in three steps: its conversions, then its fields, then the export
        /// row, each only when the step before returned 0. A null ID or a missing storage does
        /// nothing, and ID 1 gets 422. Every other path returns OK whether or not the deletes
        /// succeeded.
        /// </summary>
        [HttpDelete]
        public async Task<IResult> DeleteFileExportSettings(int? ID)
        {
            if (ID.HasValue && DeviceManagementBackgroundService.Storage != null)
            {
                int id = ID.Value;
                if (id == 1)
                {
                    return Results.UnprocessableEntity("Undeletable resource");

                }
                // The export ID goes in the second argument here. SetFileExportSettings passes a
                // field ID in the first argument of this same call.
                var result = await DeviceManagementBackgroundService.Storage.DeleteFileExportFieldConversionAsync(default ,id);
                if (result.Result == 0)
                {
                    // Here the export ID goes in the first argument. SetFileExportSettings passes
                    // a field ID in the second argument of this same call.
                    result = await DeviceManagementBackgroundService.Storage.DeleteFileExportFieldAsync(
                        ID.Value, default);
                    if (result.Result == 0)
                    {
                        result = await DeviceManagementBackgroundService.Storage.DeleteFileExportAsync(ID.Value);
                    }
                }

            }
            return Results.Ok(null);
        }
    }
}
