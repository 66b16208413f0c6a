/*
 * Command flags, so an action bit and a subject bit combine; for example, GET|USER gives 66.
 */
namespace Minolin.Core.SDK.Welnebex
{
    [Flags]
    internal enum WelnebexCMD : int
    {
        None = 0,
        SET = 1,
        GET = 2,
        DATETIME = 4,
        TRAFFIC = 8,
        DEVICESETTING = 16,
        LIST = 32,
        USER = 64,
        DELETE = 128,
        CLEAN = 256,
        ACCESS = 512,
        DEVICEINFO = 1024,
        HOLIDAY = 2048,
        REMOTE = 4096
    }
}
