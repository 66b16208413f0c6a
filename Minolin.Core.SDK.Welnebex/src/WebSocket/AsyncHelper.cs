/*
 * Adapts a Begin/End style asynchronous call so it can be awaited. A CTask is built with the
 * function that ends the operation, its AsyncCallback is passed to the Begin call, and the
 * instance itself is awaited because GetAwaiter returns it. The await machinery reads IsCompleted,
 * registers the continuation through OnCompleted, and calls GetResult after resuming. Result, run
 * by the callback, stores the end function's value and sets the flag before running the
 * continuation. Each instance serves one operation and one await.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Minolin.Core.SDK.Welnebex.WebSocket
{
    internal interface ITask<T> : INotifyCompletion
    {
        bool IsCompleted { get; }
        T GetResult();

        ITask<T> GetAwaiter();
    }
    internal class CTask<T> : ITask<T>, INotifyCompletion
    {
        private readonly AsyncCallback _AsyncCallback;
        private readonly Func<IAsyncResult, T> _AsyncResult;
        private volatile Action _Completed;
        private volatile bool _IsCompleted;
        private volatile SynchronizationContext _Context;
        private T _result;
        public CTask(Func<IAsyncResult, T> func)
        {
            _AsyncResult = func;
            _IsCompleted = false;
            _AsyncCallback = new AsyncCallback(Result);
        }

        public T GetResult()
        {
            return _result;
        }
        public ITask<T> GetAwaiter()
        {
            return this;
        }

        private void Result(IAsyncResult asyncResult)
        {
            _result = _AsyncResult(asyncResult);
            _IsCompleted = true;
            // A full fence, so that OnCompleted either sees the result or its continuation is seen here.
            Interlocked.MemoryBarrier();
            if (_Completed != null)
            {
                // The continuation runs on the SynchronizationContext captured when it was
                // registered, if there was one; otherwise it runs inline on the callback thread.
                if (_Context != null)
                {
                    var continuation = Interlocked.Exchange(ref _Completed, null);
                    _Context.Post((n) => (n as Action)?.Invoke(), continuation);
                }
                else
                    Interlocked.Exchange(ref _Completed, null)?.Invoke();
            }
        }

        public void OnCompleted(Action continuation)
        {
            if (continuation == null)
            {
                throw new ArgumentNullException("continuation action can not be null");
            }
            // Only one continuation may ever be registered, so a CTask can be awaited only once.
            if (_Completed != null)
            {
                throw new ArgumentNullException("Dont Use to await");
            }
            // The context is stored before the continuation, so when Result finds _Completed set
            // it also sees the context to post to.
            Interlocked.Exchange(ref _Context, SynchronizationContext.Current);
            Interlocked.Exchange(ref _Completed, continuation);
            // The result may have come in after IsCompleted was read and before the continuation
            // was stored; it is then run here, once.
            if (_IsCompleted) Interlocked.Exchange(ref _Completed, null)?.Invoke();
        }

        public bool IsCompleted
        {
            get
            {
                Thread.Sleep(1);
                return _IsCompleted;
            }
        }

        public AsyncCallback AsyncCallback => _AsyncCallback;
    }
}
