/*
 * Hosts the device service as a Windows service with a web API, and on a schedule copies new
 * device logs into a SQL Server table. A static start-up method loads the list of stores, opens
 * the first one, creates its tables and default export and transfer settings, and then builds the
 * host that registers the hosted service. Once started, the hosted service runs its hooks and the
 * base web API, then reads a stored "Scheduling" setting and arms a one-shot timer. Each timer
 * tick writes new logs for every known device through the default transfer's command, then rearms
 * the timer.
 */
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.DataManagement;
using Minolin.MicroService.Device.DataManagement.DataBase;
using Minolin.MicroService.Device.Models;
using Minolin.MicroService.ServiceModel;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Minolin.MicroService.Device.Controllers;

namespace Minolin.MicroService.Device
{
    /// <summary>
    /// Each scheduled tick and the start-up path share the static Management and Storage fields
    /// below, so they hold one value per process, not one per instance.
    /// </summary>
    public class DeviceManagementBackgroundService : WebApiBackgroundService
    {
        private readonly LoggerBase prvLogger;
        public readonly IDeviceServiceConfig ServiceConfig;
        public static Management<IStorageData> Management;
        /// <summary>
        /// Storage stays null when loading fails, no store is listed or the first name is empty;
        /// ExecuteAsync checks for null before reading the schedule.
        /// </summary>
        public static IStorageData Storage;
        /// <summary>
        /// Builds and runs the host with T as the hosted service; the returned task is the host's
        /// run task.
        /// </summary>
        public static Task RunDefaultConfiguredInstanceAsync<T>(string serviceName, string[] args)
            where T : DeviceManagementBackgroundService
        {
            IHost Host;

            // Any failure during storage setup is swallowed so that the host still starts, and
            // Storage keeps whatever it held when the failure came.
            try
            {
                Management = new Management<IStorageData>();
                // This blocks on the load, and only a result of 0 lets the setup go on.
                var LoadResult = Management.Load().Result;

                if (LoadResult == 0)
                {
                    if (Management.Count > 0)
                    {
                        // The first entry gives a name, which then indexes the store to create and
                        // use.
                        var DatabaseSelectedName = Management[0];
                        if (!string.IsNullOrEmpty(DatabaseSelectedName))
                        {
                            // Create is called before Instance is read, so Storage refers to the
                            // created store.
                            Management[DatabaseSelectedName]?.Create();
                            Storage = Management[DatabaseSelectedName]?.Instance;
                            CreateTables(Storage);
                        }
                    }
                }
            }
            catch
            {
            }

            Host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args)
                .ConfigureServices((services) =>
                {
                    //Check If Appsettings.Json File Exists
                    if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "appsettings.json"))
                    {
                        services.AddSingleton<IConfiguration>(_ =>
                            new ConfigurationBuilder()
                                .AddJsonFile("appsettings.json")
                                .Build())
                        .ConfigureDefaultWebApiSettings(null);
                    }
                    else
                    {
                        var Settings = WebApiSettings.CreateDefaultSettings(null, null,
                            null, null);

                        services.ConfigureDefaultWebApiSettings(Settings);
                    }

                    services.ConfigureDefaultLoggerSettings()
                        .ConfigureLoggerClient()
                        .ConfigureDiscovery();

                    services.AddHostedService<T>();


                    // The config is registered so the hosted service's constructor can receive it.
                    services.AddSingleton<IDeviceServiceConfig, DeviceServiceConfig>();
                })
                .UseWindowsService((n) => { n.ServiceName = serviceName; })
                .Build()!;

            return Host.RunAsync();
        }

        /// <summary>
        /// Makes the storage tables and, while they hold no layout or no transfer, stores the
        /// defaults, which become the built-in layout 1 and transfer 1.
        /// </summary>
        private static void CreateTables(IStorageData storage)
        {
            // A nonzero result from CreateDatabase stops here, with no tables made and no defaults
            // stored.
            if (storage == null || storage.CreateDatabase() != 0) return;
            storage.CreateTable<DataManagement.DataBase.Device>(nameof(DataManagement.DataBase.Device));
            storage.CreateTable<FileExport>(nameof(FileExport));
            storage.CreateTable<FileExportField>(nameof(FileExportField));
            storage.CreateTable<ExportConversion>(nameof(ExportConversion));
            storage.CreateTable<DatabaseTransfer>(nameof(DatabaseTransfer));
            storage.CreateTable<DatabaseTransferField>(nameof(DatabaseTransferField));
            storage.CreateTable<TransferConversion>(nameof(TransferConversion));
            storage.CreateTable<Setting>(nameof(Setting));
            // The defaults are written only when Output is non-null and empty; a null Output makes
            // the comparison false and skips them.
            if (storage.GetFileExportAsync(null).Result.Output?.Any() == false)
            {
                new DefaultFileExport().SetFileExportSettings(new FileExportModel(true)).Wait();
                FileExportBase.LoadDefault();
            }
            if (storage.GetDatabaseTransferAsync(null).Result.Output?.Any() == false)
            {
                new DatabaseTransferController(null).SetDatabaseTransferSettings(new DatabaseTransferModel(true)).Wait();
                DatabaseTransferController.LoadDefault();
            }
        }

        /// <summary>
        /// A private subclass, built with a null base argument, used only to store the default file
        /// export at start-up.
        /// </summary>
        private class DefaultFileExport() : FileExportBase(null);

        /// <summary>
        /// Timer work and the start of scheduling are both skipped while this is null.
        /// </summary>
        public IDeviceManager DeviceManager { get; set; }

        public DeviceManagementBackgroundService(IServiceProvider serviceProvider, LoggerBase loggerBase,
            IServiceDiscovery discovery, IWebApiSettings webApiSettings, IDeviceServiceConfig serviceConfig)
            : base(serviceProvider, loggerBase, discovery, webApiSettings)
        {
            prvLogger = loggerBase!;
            ServiceConfig = serviceConfig;

            // The timer is created without a due time, so it does not fire until RunScheduling
            // calls Change.
            _Timer = new Timer(TimerHandler);
        }

        protected override sealed async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // PrepareService finishes before the base web API starts, while BeforeServiceStart
            // runs alongside it.
            await PrepareService(stoppingToken);

            var TaskList = new Task[]
            {
                BeforeServiceStart(stoppingToken),
                base.ExecuteAsync(stoppingToken)
            };

            // The schedule is read only after both tasks have completed.
            await Task.WhenAll(TaskList);

            if (Storage != null)
            {
                var Setting = await Storage.GetSettingAsync(4, "Scheduling"); //Name:Scheduling 
                if (Setting != null && Setting.Output != null)
                {
                    // Only the first returned row's Value is used, and an empty value leaves the
                    // timer unarmed.
                    string Scheduling = Setting.Output.FirstOrDefault()?.Value;
                    if (Scheduling != null && DeviceManager != null)
                    {
                        if (!string.IsNullOrEmpty(Scheduling))
                        {
                            // Malformed JSON throws here, which faults ExecuteAsync with that
                            // exception.
                            var Model = JsonSerializer.Deserialize<SchedulingModel>(Scheduling);
                            if (Model != null)
                            {
                                _SchedulingModel = Model;
                                RunScheduling();
                            }
                        }
                    }
                }
            }



        }

        /// <summary>
        /// Hook for derived services that must finish before the web API starts.
        /// </summary>
        protected virtual Task PrepareService(CancellationToken stoppingToken)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hook that runs alongside the base web API.
        /// </summary>
        protected virtual Task BeforeServiceStart(CancellationToken stoppingToken)
        {
            return Task.CompletedTask;
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            await base.StopAsync(cancellationToken);
        }

        /// <summary>
        /// Adds the transfer and setting controllers to the controllers collected by the base
        /// class.
        /// </summary>
        protected override List<Type> CollectControllerTypes()
        {
            var Result = base.CollectControllerTypes();
            Result.Add(typeof(DatabaseTransferController));
            Result.Add(typeof(SettingController));

            return Result;
        }


        /// <summary>
        /// Shared by all instances; connection failures in TimerHandler are written to its error
        /// log.
        /// </summary>
        public static Weldator.Core.Logger _Logger = new Weldator.Core.Logger("DeviceLog", null, null, null, true, true, true, false);
        public static FileLogger Log = new FileLogger(LoggingLevel.Debug, true, "Trace Log");


        #region Scheduling
        /// <summary>
        /// Used as a one-shot timer: every Change call here passes a period of -1.
        /// </summary>
        public Timer _Timer;
        /// <summary>
        /// Stays null until a valid Scheduling setting is read, and while it is null RunScheduling
        /// does nothing.
        /// </summary>
        public SchedulingModel _SchedulingModel;

        public void TimerHandler(Object timerObject)
        {
            if (DeviceManager != null)
            {
                // Null devices are left out, and of two devices that share an ID the first names it.
                var DeviceNames = DeviceManager.Devices?.Where(n => n != null).GroupBy(n => n.ID).ToDictionary(n => n.Key, n => n.First().Name ?? "") ?? new Dictionary<uint, string>();
                foreach (var DeviceModel in DeviceManager.Devices ?? [])
                {
                    if (DeviceModel != null)
                    {
                        // Devices without a matching agent are skipped.
                        var DeviceAgent = DeviceManager.Find(DeviceModel);

                        if (DeviceAgent != null)
                        {
                            var NewLogs = DeviceManager.GetLogs(DeviceAgent, true, null, null);

                            if (NewLogs != null && NewLogs.Count() > 0)
                            {
                                // Every device's logs go to the same destination, the default
                                // transfer.
                                var Replicate = DatabaseTransferController.Default;
                                // A connection is opened for each device that has new logs, and it
                                // is disposed at the end of the using block, also when the loop
                                // continues early.
                                using (var Connection = new SqlConnection(Replicate.CreateConnectionString(false)))
                                {
                                    // One command is reused for all of this device's logs, and
                                    // only its parameter values change between executions.
                                    var Cmd = Replicate.CreateCommand(Connection);

                                    try
                                    {
                                        Connection.Open();
                                    }
                                    catch (Exception exp)
                                    {
                                        // Nothing can be written without the connection; the
                                        // failure goes to the error log.
                                        _Logger.Error.AddLog(nameof(TimerHandler), string.Format(Properties.Resources.Error_DatabaseError, exp.Message), exp, null);
                                        // This skips to the next device; the using block still
                                        // disposes the connection.
                                        continue;
                                    }

                                    int Ok = 0, BadOk = 0, Count = 0;
                                    foreach (var Log in NewLogs)
                                    {
                                        if (Count > 10)
                                            break;

                                        for (int i = 0; i < Cmd.Parameters.Count; i++)
                                        {

                                            // The first character of the parameter name is dropped
                                            // before matching DestinationField, so "@Code" matches
                                            // the field "Code".
                                            var FieldName = Cmd.Parameters[i].ParameterName.Substring(1);
                                            var Setting = Replicate?.Fields?.FirstOrDefault(n => n.DestinationField == FieldName);

                                            // A parameter with no matching field, or whose field
                                            // has no FieldName, keeps the value it held for the
                                            // previous log.
                                            if (Setting != null && Setting.FieldName.HasValue)
                                            {
                                                Cmd.Parameters[i].Value = Setting.ConvertValue(Log, DeviceNames);
                                            }
                                        }

                                        try
                                        {
                                            Cmd.ExecuteNonQuery();
                                        }
                                        catch (SqlException exp) when (exp.Number == 547)
                                        {
                                            BadOk++;

                                            continue;
                                        }
                                        catch
                                        {
                                            continue;
                                        }

                                        Ok++;
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // The timer is rearmed after every tick, even when DeviceManager is null, so the next
            // wait counts from the end of this tick.
            RunScheduling();

        }

        /// <summary>
        /// Arms the one-shot timer from _SchedulingModel: State 1 waits TimeInterval minutes, State
        /// 2 waits until the next daily time, and any other state leaves the timer as it is.
        /// </summary>
        public void RunScheduling()
        {
            if (_SchedulingModel != null && _Timer != null)
            {
                if (_SchedulingModel.State == 1 && _SchedulingModel.TimeInterval.HasValue)
                {
                    // For example, a TimeInterval of 15 gives 15 × 1000 × 60 = 900,000 ms.
                    _Timer.Change(_SchedulingModel.TimeInterval.Value * 1000L * 60, -1L);
                }
                else if (_SchedulingModel.State == 2 && _SchedulingModel.TimeDaily != null)
                {
                    var Now = DateTime.Now.TimeOfDay;
                    bool IsFind = false;
                    //First attempt on a set date.
                    for (int i = 0; i < _SchedulingModel.TimeDaily.Length; i++)
                    {
                        // Times are checked in array order and the first later one wins, so an
                        // unsorted array may not pick the nearest time; with [08:00, 17:00] at
                        // 12:30, 17:00 gives 4.5 h = 16,200,000 ms.
                        var BalanceTime = (_SchedulingModel.TimeDaily[i] - Now);

                        if (BalanceTime.TotalMilliseconds > 0)
                        {
                            _Timer.Change((int)BalanceTime.TotalMilliseconds, -1);
                            IsFind = true;
                            break;
                        }
                    }

                    //Second try the appointed date tomorrow.
                    if (IsFind == false)
                    {
                        // An empty array leaves the timer untouched.
                        if (_SchedulingModel.TimeDaily.Length != 0)
                        {
                            // With every time already past, the first entry is taken tomorrow: at
                            // 18:00 with [08:00, 17:00], 08:00 + 24 h − 18:00 = 14 h.
                            var BalanceTime = _SchedulingModel.TimeDaily[0].Add(new TimeSpan(24, 0, 0)) - Now;
                            _Timer.Change((int)BalanceTime.TotalMilliseconds, -1);
                        }
                    }
                }
            }

        }

        #endregion

    }
}
