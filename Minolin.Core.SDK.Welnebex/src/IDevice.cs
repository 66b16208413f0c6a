/*
 * Contract for one device: three events for connecting, real-time traffic and disconnecting, a
 * Serial and a connection flag, then most operations offered as pairs, a Task-returning async form
 * and a blocking form taking the same arguments. Reads return values, and most writes report
 * success as a bool. Log and user listings come back as an IAwaiterCollection from the async form
 * and as a plain IEnumerator from the blocking one.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public interface IDevice
    {
        event ConnectedDevice OnConnected;
        event RealTimeTraffic OnRealTimeTraffic;
        event DisconnectedDevice OnDisconnected;

        string Serial { get; }
        bool IsConnected { get; }
        void Disconnected();
        /// <summary>
        /// The time comes back nullable, so callers must handle the case where no value is
        /// returned.
        /// </summary>
        Task<DateTime?> GetDateTimeAsync();
        DateTime? GetDateTime();

        Task SetDateTimeAsync(DateTime time);
        void SetDateTime(DateTime time);

        Task<IAwaiterCollection<ITraffic>> GetNewLogsAsync();
        IEnumerator<ITraffic> GetNewLogs();

        /// <summary>
        /// Both bounds of the log range are nullable DateTime values.
        /// </summary>
        Task<IAwaiterCollection<ITraffic>> GetAllLogsAsync(DateTime? from, DateTime? to);
        IEnumerator<ITraffic> GetAllLogs(DateTime? from, DateTime? to);

        Task<SettingInfo> GetSettingAsync();
        SettingInfo GetSetting();

        Task SetSettingAsync(SettingInfo settingInfo);
        void SetSetting(SettingInfo settingInfo);

        Task<IAwaiterCollection<UserBase>> GetUserListsAsync();
        IEnumerator<UserBase> GetUserLists();

        /// <summary>
        /// A user is looked up by ID together with an IdentificationType, so the same ID can be
        /// asked for with different credential types.
        /// </summary>
        Task<User> GetUserInfoAsync(long UserID, IdentificationType identificationType);
        User GetUserInfo(long UserID, IdentificationType identificationType);

        Task<bool> SetUserInfoAsync(User user);
        bool SetUserInfo(User user);

        Task<bool> DeleteUserAsync(User user);
        bool DeleteUser(User user);

        Task<bool> CleanUserAsync();
        bool CleanUser();

        Task<DeviceInfo> GetDeviceInfoAsync();
        DeviceInfo GetDeviceInfo();

        Task<Access> GetAccessAsync();
        Access GetAccess();

        Task<bool> SetAccessAsync(Access access);
        bool SetAccess(Access access);

        /// <summary>
        /// Takes a whole batch of AccessUser entries and returns a single bool for the batch.
        /// </summary>
        bool SetUserAccess(IEnumerable<AccessUser> accessUsers);
        Task<bool> SetUserAccessAsync(IEnumerable<AccessUser> accessUsers);

        Task<bool> DeleteUserAccessAsync(long userID);
        bool DeleteUserAccess(long userID);

        Task<bool> SetHolidayAsync(Holidays holidays);
        bool SetHoliday(Holidays holidays);

        Task<User> GetRemoteUserAsync(long userID, IdentificationType identificationType, bool admin, string name);
        User GetRemoteUser(long userID, IdentificationType identificationType, bool admin, string name);
    }
}
