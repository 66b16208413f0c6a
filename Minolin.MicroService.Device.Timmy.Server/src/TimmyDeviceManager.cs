/*
 * Links the stored Timmy device records to terminals connected to the Welnebex server, by serial.
 * Find wraps a connected terminal in a Handle together with the stored device's ID. Every terminal
 * operation casts its IDMDevice back to Handle, so it needs a value from Find, and it turns SDK
 * results into the service's models. The device list is guarded by a lock on itself, and Devices
 * hands out a copy.
 */
using Minolin.Core.SDK.Welnebex;
using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Models;
using Minolin.MicroService.Device.Timmy.Server.Definitions;
using IdentificationMode = Minolin.MicroService.Device.Definitions.IdentificationMode;
using TerminalMode = Minolin.Core.SDK.Welnebex.IdentificationMode;

namespace Minolin.MicroService.Device.Timmy.Server
{
    /// <summary>
    /// The stored Timmy devices, each found among the terminals connected to the Welnebex server by
    /// its serial.
    /// </summary>
    public class TimmyDeviceManager : IDeviceManager
    {
        #region Variables
        private readonly ServerWelnebex prvServer;
        private readonly List<DeviceModel> prvDevices;
        #endregion

        #region Constructor Logic
        public TimmyDeviceManager(ServerWelnebex server, IEnumerable<DeviceModel> devices)
        {
            prvServer = server;
            // Null records are dropped, and the sequence is read only once.
            prvDevices = devices.Where(n => n != null).ToList();
        }
        #endregion

        #region Devices
        public IEnumerable<DeviceBaseModel> Devices
        {
            get
            {
                lock (prvDevices) return prvDevices.ToList();
            }
        }

        public void Add<T>(T deviceBase) where T : DeviceBaseModel
        {
            lock (prvDevices) prvDevices.Add(deviceBase as DeviceModel);
        }

        public void Remove<T>(T deviceBase) where T : DeviceBaseModel
        {
            // Removes every entry with the same ID, so a duplicate goes too.
            lock (prvDevices) prvDevices.RemoveAll(n => n.ID == deviceBase.ID);
        }

        public void Update<T>(T deviceBase, T newDevice) where T : DeviceBaseModel
        {
            // Changes deviceBase in place and leaves the list alone; since the list holds
            // references, the stored entry changes when deviceBase is that entry.
            deviceBase.Name = newDevice.Name;
            deviceBase.IsEnabled = newDevice.IsEnabled;
            if (deviceBase is DeviceModel device && newDevice is DeviceModel changed)
                device.Serial = changed.Serial;
        }

        public bool IsConnected(DeviceBaseModel device)
        {
            // A model that isn't a DeviceModel gives a null serial, and the indexer gives null for
            // it, so it counts as not connected.
            return prvServer[(device as DeviceModel)?.Serial] != null;
        }

        public IDMDevice Find(DeviceBaseModel device)
        {
            var terminal = prvServer[(device as DeviceModel)?.Serial];
            return terminal == null ? null : new Handle(terminal, device.ID);
        }
        #endregion

        #region Terminal
        public DateTime? GetDateTime(IDMDevice device)
        {
            // The cast throws InvalidCastException for an IDMDevice that didn't come from Find.
            return ((Handle)device).Terminal.GetDateTime();
        }

        public bool SetDateTime(IDMDevice device, DateTime dateTime)
        {
            var terminal = ((Handle)device).Terminal;
            terminal.SetDateTime(dateTime);
            // SetDateTime gives no answer, so success here means only that the terminal was still
            // connected after the call.
            return terminal.IsConnected;
        }

        public IEnumerable<IAttendanceLog> GetLogs(IDMDevice device, bool justNew, DateTime? startDate, DateTime? endDate)
        {
            var handle = (Handle)device;
            // The enumerator is null when no request was sent, and the loop then gives an empty
            // list.
            var traffics = justNew ? handle.Terminal.GetNewLogs() : handle.Terminal.GetAllLogs(startDate, endDate);
            var logs = new List<IAttendanceLog>();
            while (traffics != null && traffics.MoveNext())
            {
                var traffic = traffics.Current;
                // The date range is also checked here, for new logs too, and both ends are
                // inclusive. With endDate 18:00, a log at 18:00 is kept and one at 18:01 is
                // skipped.
                if ((startDate != null && traffic.Date < startDate) || (endDate != null && traffic.Date > endDate)) continue;
                logs.Add(new AttendanceLog
                {
                    DeviceID = handle.DeviceID,
                    PersonnelCode = traffic.UserID,
                    Date = traffic.Date,
                    AuthenticationType = ToIdentificationMode(traffic.Mode),
                    LogType = (AttendanceLogType)traffic.InOut,
                    Image = traffic.Image
                });
            }
            return logs;
        }

        public DeviceInfoBase GetDeviceInfo(IDMDevice device)
        {
            var terminal = ((Handle)device).Terminal;
            // Two requests in turn; if the settings request fails, the info is still returned,
            // with a null IP.
            var info = terminal.GetDeviceInfo();
            if (info == null) return null;
            return new DeviceInfoBase
            {
                NewTraffic = info.NewTrafficCount,
                TrafficCount = info.TrafficCount,
                IP = terminal.GetSetting()?.NetIpAddress?.ToString()
            };
        }

        /// <summary>
        /// The terminal's identification mode by meaning; one the service doesn't know is Unknown.
        /// </summary>
        private static IdentificationMode ToIdentificationMode(TerminalMode mode)
        {
            // Maps by meaning, not by number.
            return mode switch
            {
                TerminalMode.Fingerprint => IdentificationMode.Finger,
                TerminalMode.Card => IdentificationMode.Card,
                TerminalMode.FingerAndPassword => IdentificationMode.FingerprintAndPassword,
                TerminalMode.CardAndFinger => IdentificationMode.CardFinger,
                TerminalMode.Face => IdentificationMode.Face,
                TerminalMode.FaceAndPassword => IdentificationMode.FaceAndPassword,
                TerminalMode.FaceAndCard => IdentificationMode.CardAndFace,
                TerminalMode.CardAndPassword => IdentificationMode.CardAndPassword,
                TerminalMode.FaceAndFingerprint => IdentificationMode.FingerprintAndFace,
                TerminalMode.FaceAndPasswordOrCard => IdentificationMode.FaceAndCardOrPassword,
                _ => IdentificationMode.Unknown
            };
        }
        #endregion

        /// <summary>
        /// A connected terminal and the ID of its stored device.
        /// </summary>
        private class Handle(IDevice terminal, uint deviceID) : IDMDevice
        {
            public IDevice Terminal { get; } = terminal;
            public uint DeviceID { get; } = deviceID;
        }
    }
}
