/*
 * Lets one object be awaited, through GetAwaiter, IsCompleted, OnCompleted and GetResult, and also
 * enumerated as a sequence of T. Awaiting it yields a bool.
 */
using System.Runtime.CompilerServices;

namespace Minolin.Core.SDK.Welnebex
{
    public interface IAwaiterCollection<T> : INotifyCompletion, IEnumerator<T>, IEnumerable<T>
    {
        new bool IsCompleted { get; }
        new bool GetResult();
        IAwaiterCollection<T> GetAwaiter();
        bool IsAwaitable { get; }
    }
}
