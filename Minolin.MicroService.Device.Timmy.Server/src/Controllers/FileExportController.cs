/*
 * Serves the "fileexport" route, with all behaviour taken from FileExportBase and the background
 * service it is given.
 */
using Minolin.MicroService.Device.Controllers;
using Minolin.MicroService.Device.Timmy.Server.Definitions;
using Minolin.MicroService.ServiceModel;

namespace Minolin.MicroService.Device.Timmy.Server.Controllers
{
    [Controller("fileexport")]
    internal class FileExportController : FileExportBase
    {
        public FileExportController(DeviceManagementBackgroundService service) : base(service)
        {
        }
    }
}
