using System.Runtime.CompilerServices;

namespace Minolin.Core.SDK.Welnebex.WebSocket
{
    /// <summary>
    /// This is a minimal awaiter shape, so an implementation can be used directly with `await`.
    /// </summary>
    internal interface ITask<T> : INotifyCompletion
    {
        T GetResult();
        bool IsCompleted { get; }
    }
}
