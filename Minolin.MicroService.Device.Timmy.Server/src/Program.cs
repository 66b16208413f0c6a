/*
 * Runs TimmyService under the default device-management host as "Timmy Server".
 */
using Minolin.MicroService.Device;
using Minolin.MicroService.Device.Timmy.Server;

await DeviceManagementBackgroundService.RunDefaultConfiguredInstanceAsync<TimmyService>("Timmy Server", args);
