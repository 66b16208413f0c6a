/*
 * Keeps a set of enum bit flags in one integer that callers change with compare-and-swap, and lets
 * a caller whose swap failed wait asynchronously until another change finishes. Status holds the
 * flags, and each Try method retries its swap after awaiting the shared AwaitableWaitHandler.
 * Every Try method calls Set on that handler before it returns, which resumes the waiters so they
 * retry against the new flags.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace Minolin.Core.SDK.Welnebex
{
    internal class AwaitableWaitHandler : INotifyCompletion
    {
        private ConcurrentQueue<Action> _CompleteActions;
        private SynchronizationContext _Context = null;
        /// <summary>
        /// 1 once Set has run, until an await takes it; a Set that comes before the await's
        /// continuation is queued is not lost.
        /// </summary>
        private int _IsSet;

        public AwaitableWaitHandler()
        {
            _CompleteActions = new ConcurrentQueue<Action>();
        }
        /// <summary>
        /// The await machinery calls this after IsCompleted returned false. If a Set ran between
        /// that check and the enqueue, the stored flag is taken here and Set runs again, so the new
        /// continuation is not left waiting.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            if (continuation == null)
            {
                throw new ArgumentNullException("continuation action can not be null");
            }
            // The context of the latest awaiter is kept and used for every continuation released
            // by the next Set.
            Interlocked.Exchange(ref _Context, SynchronizationContext.Current);
            _CompleteActions.Enqueue(continuation);
            if (Interlocked.Exchange(ref _IsSet, 0) == 1) Set();
        }

        public bool IsCompleted
        {
            // Reading this takes the flag. If a Set has run since the flag was last taken, the
            // await finishes at once and the flag goes back to 0.
            get { return Interlocked.Exchange(ref _IsSet, 0) == 1; }
        }

        public AwaitableWaitHandler GetAwaiter()
        {
            return this;
        }

        public void GetResult()
        {
            return;
        }

        public void Set()
        {
            Interlocked.Exchange(ref _IsSet, 1);
            // Continuations are taken off the queue before any of them runs, so one that enqueues
            // again during its run is not picked up by this loop.
            List<Action> tasks = new List<Action>();
            while (_CompleteActions.TryDequeue(out Action act))
            {
                tasks.Add(act);
            }
            foreach (var action in tasks)
            {
                if (action != null)
                {
                    // With a captured context, continuations are posted to it; otherwise they run
                    // on the thread that called Set.
                    if (_Context != null)
                    {
                        _Context.Post((n) => { action?.Invoke(); }, null);
                    }
                    else
                    {
                        action?.Invoke();
                    }
                }
                else
                    break;
            }
        }
    }
    internal class Status<TState> where TState : Enum
    {
        int prvFlags;
        AwaitableWaitHandler prvWait;

        public Status()
        {
            prvFlags = 0;
            prvWait = new AwaitableWaitHandler();
        }

        public bool this[TState status]
        {
            get
            {
                var input = Convert.ToInt32(status);
                return this[input];
            }
        }
        /// <summary>
        /// True only when every bit of input is set, and input 0 is always true. With flags 0b0101,
        /// input 0b0100 gives true and input 0b0110 gives false.
        /// </summary>
        public bool this[int input]
        {
            get
            {
                return (input & prvFlags) == input;
            }
        }

        /// <summary>
        /// ==> تلاش برای فعال سازی حالت برای ارتباط موفق
        /// </summary>
        /// <param name="status">حالت</param>
        public async Task<bool> TrySetFlag(TState status, bool WaitUntilSet = false)
        {
            int prvOriginalFlags = prvFlags;
            int prvExtension = Convert.ToInt32(status);
            int prvTemp = 0;
            bool prvResult = false;
            // The swap succeeds only if the flags still equal the value just read. On failure the
            // call awaits the handler. It loops again only when WaitUntilSet is true; otherwise it
            // returns false after that one wait.
            do
            {
                prvOriginalFlags = prvFlags;
                prvTemp = Interlocked.CompareExchange(ref prvFlags,
                    prvOriginalFlags | prvExtension, prvOriginalFlags);
                prvResult = (prvTemp == prvOriginalFlags) &&
                    prvFlags == (prvOriginalFlags | prvExtension);
                if (!prvResult)
                {
                    await prvWait;
                }
            } while (!prvResult & WaitUntilSet);
            prvWait.Set();
            return prvResult;
        }

        public async Task<bool> TrySetFlag(TState status, TState notFlag, bool WaitUntilSet)
        {
            int prvOriginalFlags = 0;
            int prvExtension = Convert.ToInt32(status);
            int prvTemp = 0;
            bool prvResult = false;
            do
            {
                // The expected value is the current flags with the notFlag bits cleared, so the
                // swap can only succeed while none of those bits is set. With flags 0b0110 and
                // notFlag 0b0010, the expected value is 0b0100, which does not match, so the call
                // waits.
                prvOriginalFlags = prvFlags & ~Convert.ToInt32(notFlag);
                prvTemp = Interlocked.CompareExchange(ref prvFlags,
                    prvOriginalFlags | prvExtension, prvOriginalFlags);
                prvResult = (prvTemp == prvOriginalFlags) &&
                    prvFlags == (prvOriginalFlags | prvExtension);
                if (!prvResult)
                {
                    await prvWait;
                }
            } while (!prvResult & WaitUntilSet);
            prvWait.Set();
            return prvResult;
        }

        /// <summary>
        /// ==> تلاش برای حذف کردن حالت برای ارتباط موفق
        /// </summary>
        /// <param name="status">حالت</param>
        public async Task<bool> TryRemoveFlag(TState status)
        {
            int prvOriginalFlags = prvFlags;
            int prvRemove = Convert.ToInt32(status);
            int prvTemp = 0;
            bool prvResult = false;
            // This loop has no WaitUntilSet opt-out and keeps waiting and retrying until the bits
            // are cleared, so it returns true whenever it returns.
            do
            {
                prvOriginalFlags = prvFlags;
                prvTemp = Interlocked.CompareExchange(ref prvFlags,
                    prvOriginalFlags & ~prvRemove, prvOriginalFlags);
                prvResult = (prvTemp == prvOriginalFlags) &&
                    prvFlags == (prvOriginalFlags & ~prvRemove);
                if (!prvResult)
                {
                    await prvWait;
                }
            } while (!prvResult);
            prvWait.Set();
            return prvResult;
        }

        /// <summary>
        /// ==> متن حالت ارتباط
        /// </summary>
        public override string ToString()
        {
            // Bit 0 comes first, so the text reads from the lowest bit up; flags 5 give 1010
            // followed by 28 zeros.
            char[] chars = new char[32];
            int i = 0x1;
            for (int j = 0; j < 32; j++)
            {
                if ((prvFlags & i) == 0)
                {
                    chars[j] = '0';
                }
                else
                {
                    chars[j] = '1';
                }
                i <<= 1;
            }
            return "State : " + new string(chars);
        }
    }
}
