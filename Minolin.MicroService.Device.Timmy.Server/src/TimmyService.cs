/*
 * The Timmy device service. PrepareService reads the stored settings and devices, creates the
 * Welnebex server, builds the device manager over it, and only then starts listening. StopAsync
 * stops the server before the base service stops.
 */
using Minolin.Core.SDK.Welnebex;
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Timmy.Server.Controllers;
using Minolin.MicroService.ServiceModel;

namespace Minolin.MicroService.Device.Timmy.Server
{
    /// <summary>
    /// The Timmy device service: its device manager works over the Welnebex terminal server, which
    /// listens on setting 1 (ServerDevicePort) when stored, else on DeviceService:DevicePort, and asks
    /// the terminals for settings 2 and 3 (UserName, Password) when they are set.
    /// </summary>
    public class TimmyService : DeviceManagementBackgroundService
    {
        #region Variables
        private ServerWelnebex prvServer;
        #endregion

        #region Constructor Logic
        public TimmyService(IServiceProvider serviceProvider, LoggerBase loggerBase, IServiceDiscovery discovery,
            IWebApiSettings webApiSettings, IDeviceServiceConfig serviceConfig)
            : base(serviceProvider, loggerBase, discovery, webApiSettings, serviceConfig)
        {
        }
        #endregion

        #region Methods
        protected override async Task PrepareService(CancellationToken stoppingToken)
        {
            // Without Storage there are no settings, and Setting gives null for each ID.
            var settings = Storage == null ? null : (await Storage.GetSettingAsync(null, null)).Output?.ToList();
            string Setting(IDSetting id) => settings?.FirstOrDefault(n => n.ID == (int)id)?.Value;

            // A missing or unparsable value falls back to the configured port. For example, "9000"
            // gives 9000, and "70000" doesn't fit a ushort, so the config value is used.
            ushort port = ushort.TryParse(Setting(IDSetting.ServerDevicePort), out var stored) ? stored : ServiceConfig.DevicePort;
            prvServer = new ServerWelnebex(port, Setting(IDSetting.UserName), Setting(IDSetting.Password));
            var converter = new DeviceController(this);
            var devices = Storage == null ? null : (await Storage.GetDevicesAsync()).Output?.Select(converter.Convert).ToList();
            // An empty device list when there is no Storage or no output.
            DeviceManager = new TimmyDeviceManager(prvServer, devices ?? []);
            // Started last, so terminals can connect only after DeviceManager exists.
            prvServer.Start();
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // Closes the listener and every terminal before the base service stops.
            prvServer?.Stop();
            await base.StopAsync(cancellationToken);
        }

        protected override List<Type> CollectControllerTypes()
        {
            var Result = base.CollectControllerTypes();
            Result.Add(typeof(DeviceController));
            Result.Add(typeof(AttendanceLogController));
            Result.Add(typeof(FileExportController));

            return Result;
        }
        #endregion
    }
}
