/*
 * A queue that producers fill with Add, AddRange and TaskComplete while one consumer reads it,
 * either with await through the queue acting as its own awaiter or by blocking enumeration through
 * MoveNext. Producers and the awaiting consumer share the running flag, the queued items and a
 * single stored continuation. Each side checks the other's state after publishing its own, so
 * whichever sees both ready runs or wakes the continuation. Every path takes the continuation with
 * Interlocked.Exchange before running it, so it runs at most once. A blocking reader instead waits
 * on a reset event created on first need. After TaskComplete and a drained queue, reads end with
 * false, or with the exception given to SetException.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Minolin.Core.SDK.Welnebex
{
    class AwaitableQueue<T> : IAwaiterCollection<T>, INotifyCompletion
    {
        ConcurrentQueue<T> prvQueue;
        /// <summary>
        /// The one pending awaiter continuation, or null when nobody awaits; every path swaps it to
        /// null before running it.
        /// </summary>
        volatile Action prvContinuation;
        /// <summary>
        /// Captured in OnCompleted; when not null, producers resume the continuation through it
        /// instead of calling it directly.
        /// </summary>
        volatile SynchronizationContext prvContext;
        /// <summary>
        /// Created by the first blocking MoveNext that finds the queue empty; producers only Set it
        /// when no continuation is pending.
        /// </summary>
        ManualResetEventSlim? prvResetEvent;
        /// <summary>
        /// Item stored by the last successful dequeue; Current returns it.
        /// </summary>
        T? prvLastValue;
        volatile bool prvIsRunning;
        volatile Exception? prvException;
        public AwaitableQueue()
        {
            prvQueue = new ConcurrentQueue<T>();
            prvIsRunning = true;
            prvException = null;
        }
        /// <summary>
        /// Copies the items in the order the enumeration yields them.
        /// </summary>
        public AwaitableQueue(IEnumerable<T> enumerable)
        {
            prvException = null;
            prvQueue = new ConcurrentQueue<T>();
            foreach (var item in enumerable)
            {
                prvQueue.Enqueue(item);
            }
        }
        public void Add(T item)
        {
            prvQueue?.Enqueue(item);
            // A full fence, so that OnCompleted either sees the item or its continuation is seen here.
            Interlocked.MemoryBarrier();
            if (prvIsRunning)
            {
                // A pending continuation takes priority; a blocking reader is woken only when
                // nobody is awaiting.
                if (prvContinuation != null)
                {
                    // The continuation resumes on the context it was awaited on, or else on the
                    // thread pool, so Add never runs consumer code inline.
                    if (prvContext != null)
                    {
                        Action? action = Interlocked.Exchange(ref prvContinuation, null);
                        if (action != null) prvContext.Post(n => action?.Invoke(), null);
                    }
                    else
                    {
                        Action? action = Interlocked.Exchange(ref prvContinuation, null);
                        if (action != null) ThreadPool.QueueUserWorkItem(n => action?.Invoke());
                    }
                }
                else if (prvResetEvent != null) prvResetEvent?.Set();
            }
        }
        /// <summary>
        /// Enqueues the whole batch before signalling once, so one wake-up sees all of it; unlike
        /// Add, with no captured context the continuation runs on the calling thread.
        /// </summary>
        public void AddRange(IEnumerable<T> enumerable)
        {
            foreach (var item in enumerable) prvQueue.Enqueue(item);
            Interlocked.MemoryBarrier();
            if (prvIsRunning)
            {
                if (prvContinuation != null)
                {
                    if (prvContext != null)
                    {
                        Action? action = Interlocked.Exchange(ref prvContinuation, null);
                        if (action != null) prvContext.Post(n => action(), null);
                    }
                    else Interlocked.Exchange(ref prvContinuation, null)?.Invoke();
                }
                else if (prvResetEvent != null) prvResetEvent.Set();
            }
        }
        /// <summary>
        /// Ends production; a later call after the flag is cleared does nothing. The flag is
        /// cleared before the fence, so a consumer woken here sees it false and reaches the end of
        /// the stream once the queue is drained.
        /// </summary>
        public void TaskComplete()
        {
            if (prvIsRunning)
            {
                prvIsRunning = false;
                Interlocked.MemoryBarrier();
                if (prvContinuation != null)
                {
                    if (prvContext != null)
                    {
                        Action? action = Interlocked.Exchange(ref prvContinuation, null);
                        if (action != null) prvContext.Post(n => (n as Action)?.Invoke(), action);
                    }
                    else Interlocked.Exchange(ref prvContinuation, null)?.Invoke();
                }
                else if (prvResetEvent != null) prvResetEvent.Set();
            }
        }
        /// <summary>
        /// True until TaskComplete clears the running flag.
        /// </summary>
        public bool IsAwaitable { get { return prvIsRunning; } }

        /// <summary>
        /// The exception is thrown to the consumer in place of the end of the stream, once the queued
        /// items are read.
        /// </summary>
        public void SetException(Exception exception)
        {
            prvException = exception;
        }
        /// <summary>
        /// The queue is its own awaiter, so only one await can be pending on it at a time.
        /// </summary>
        IAwaiterCollection<T> IAwaiterCollection<T>.GetAwaiter()
        {
            return this;
        }
        /// <summary>
        /// Captures the current synchronization context together with the continuation; registering
        /// a second continuation while one is pending throws.
        /// </summary>
        void INotifyCompletion.OnCompleted(Action continuation)
        {
            if (continuation == null) throw new ArgumentNullException("continuation action can not be null");
            if (prvContinuation != null) throw new ArgumentNullException("Dont Use to await");
            Interlocked.Exchange(ref prvContext, SynchronizationContext.Current);
            Interlocked.Exchange(ref prvContinuation, continuation);
            // An item or the end may have come in after IsCompleted was read and before the
            // continuation was stored; it is then run here, once.
            if (!prvIsRunning || !prvQueue.IsEmpty) Interlocked.Exchange(ref prvContinuation, null)?.Invoke();
        }
        /// <summary>
        /// Lets await finish synchronously when an item is waiting or production has ended.
        /// </summary>
        bool IAwaiterCollection<T>.IsCompleted
        {
            get
            {
                return !prvIsRunning || !prvQueue.IsEmpty;
            }
        }
        /// <summary>
        /// Runs after each await: true with Current set to the dequeued item, or, once TaskComplete
        /// has run and every item has been read, false or the stored exception thrown.
        /// </summary>
        bool IAwaiterCollection<T>.GetResult() => prvQueue.TryDequeue(out prvLastValue) || EndOfStream();
        
        /// <summary>
        /// The queue is its own enumerator and reading removes items, so an enumeration cannot
        /// restart from the beginning.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this;
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }
        public T? Current => prvLastValue;
        object IEnumerator.Current => prvLastValue;
        void IDisposable.Dispose()
        {
        }
        /// <summary>
        /// Blocks until an item arrives or production ends. A non-empty queue is read at once;
        /// otherwise the reader waits on the event only while still running and empty, and resets
        /// it for the next wait. It then either ends the stream or dequeues, looping while running
        /// when no item was taken.
        /// </summary>
        bool IEnumerator.MoveNext()
        {
            do
            {
                if (!prvQueue.IsEmpty) return prvQueue.TryDequeue(out prvLastValue);
                if (prvIsRunning)
                {
                    // CompareExchange keeps whichever event was stored first if two calls race to
                    // create it.
                    Interlocked.CompareExchange(ref prvResetEvent, new ManualResetEventSlim(false), null);
                    if (prvIsRunning && prvQueue.IsEmpty) prvResetEvent.Wait();
                    prvResetEvent.Reset();
                    if (!prvIsRunning && prvQueue.IsEmpty) return EndOfStream();
                    if (prvQueue.TryDequeue(out prvLastValue)) return true;
                }
            } while (prvIsRunning);
            // Reached once production has stopped: whatever remains is drained first, then the
            // stream ends.
            return prvQueue.TryDequeue(out prvLastValue) || EndOfStream();
        }
        /// <summary>
        /// The end of the stream: false, or the producer's exception when one was set.
        /// </summary>
        private bool EndOfStream() => prvException != null ? throw prvException : false;
        /// <summary>
        /// Items are removed as they are read, so the sequence cannot be restarted.
        /// </summary>
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }
    }
}
