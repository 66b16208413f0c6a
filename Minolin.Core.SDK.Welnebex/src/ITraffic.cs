/*
 * One traffic record from a device: user, time, identification mode, in/out and event codes,
 * counters and an image. Message, Access and Mark are the only writable members; the rest are
 * read-only.
 */
namespace Minolin.Core.SDK.Welnebex
{
    public interface ITraffic
    {
        IDevice Device { get; }
        long UserID { get; }
        DateTime Date { get; }
        IdentificationMode Mode { get; }
        int InOut { get; }
        int Event { get; }
        int MaxCount { get; }
        int Count { get; }
        byte[] Image { get; }
        string Message { get; set; }
        bool Access { get; set; }
        bool Mark { get; set; }
    }
}
