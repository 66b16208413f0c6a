/*
 * Handler type that receives a log message and its SystemLogType.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public delegate void SystemLog(string log, SystemLogType logType);
}
