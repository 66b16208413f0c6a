/*
 * Contract for holding a collection of device models and acting on them: adding, removing and
 * replacing entries, checking connection, and reaching a device's clock, attendance logs and
 * information.
 */
using Minolin.MicroService.Device.Models;
using System;
using System.Collections.Generic;

namespace Minolin.MicroService.Device
{
    public interface IDeviceManager
    {
        IEnumerable<DeviceBaseModel> Devices { get; }

        void Add<T>(T deviceBase) where T : DeviceBaseModel;
        void Remove<T>(T deviceBase) where T : DeviceBaseModel;
        void Update<T>(T deviceBase, T newDevice) where T : DeviceBaseModel;

        /// <summary>
        /// Find's result is nullable, and the clock, log and info calls take the resolved IDMDevice
        /// rather than the model, so callers go through Find first.
        /// </summary>
        IDMDevice? Find(DeviceBaseModel device);
        DateTime? GetDateTime(IDMDevice device);
        bool SetDateTime(IDMDevice device, DateTime dateTime);
        bool IsConnected(DeviceBaseModel device);
        IEnumerable<IAttendanceLog> GetLogs(IDMDevice device, bool justNew, DateTime? startDate, DateTime? endDate);
        DeviceInfoBase GetDeviceInfo(IDMDevice device);
    }
}
