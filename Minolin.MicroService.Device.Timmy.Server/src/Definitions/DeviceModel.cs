using Minolin.MicroService.Device.Definitions;
using Minolin.MicroService.Device.Models;

namespace Minolin.MicroService.Device.Timmy.Server.Definitions
{
    /// <summary>
    /// A Timmy terminal, known by the serial it connects with.
    /// </summary>
    public class DeviceModel : DeviceBaseModel
    {
        [Schema(2, "_Device_Serial")]
        public string Serial { get; set; }
    }
}
