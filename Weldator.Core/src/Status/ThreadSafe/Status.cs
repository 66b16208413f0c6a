/*
 * Holds a set of enum flags in one int that threads set and clear atomically. Each change first
 * claims the _StartSet gate with a compare-exchange, then compare-exchanges the flag word and
 * releases the gate. A failed attempt waits up to 50 ms on the event before the next try. Each set
 * or remove ends by setting and at once resetting the event, which can wake waiting threads before
 * their timeout.
 */
using System.Threading;

namespace Weldator.Core.Status.ThreadSafe
{
    public class Status<TState> where TState : Enum
    {
        /// <summary>
        /// Bitwise union of the enum values currently set.
        /// </summary>
        private volatile int _Flags;
        /// <summary>
        /// Gate held as 1 around each flag change, so one thread at a time edits _Flags.
        /// </summary>
        private volatile int _StartSet;                
        /// <summary>
        /// Starts signalled, so early waits return at once until a later call resets it.
        /// </summary>
        private EventWaitHandle _Wait;
        public Status()
        {
            _Flags = 0;
            _StartSet = 0;
            _Wait = new EventWaitHandle(true, EventResetMode.ManualReset);
        }
        public bool this[TState status] 
        {
            get
            {
                int Value = Convert.ToInt32(status);
                return this[Value];
            }
        }
        public bool this[int input] 
        {
            get
            {                
                // True only when every bit of input is set, so input 0 is true; flags 0b0101 with
                // input 0b0100 gives true, with 0b0110 false.
                if((input & _Flags) == input)
                {
                    return true;
                }
                else{
                    return false;
                }
            }            
        }
        public bool TrySetFlag(TState status, bool WaitUntilSet = false)
        {
            // CFlag is reread on each try, so a concurrent change only causes a retry.
            int CFlag = _Flags;
            int Value = Convert.ToInt32(status);
            int TempResult = 0;
            bool RtnValue = false;            
            do{
                // If another thread holds the gate, this try is skipped and counts as a failure.
                TempResult = Interlocked.CompareExchange(ref _StartSet, 1, 0);
                if(TempResult == 0)
                {
                    CFlag = _Flags;
                    TempResult = Interlocked.CompareExchange(ref _Flags, (CFlag | Value), CFlag);
                    // Success also needs the word to still hold the new value after the exchange.
                    RtnValue = ((TempResult == CFlag) && (_Flags == (CFlag | Value)));
                    Interlocked.Exchange(ref _StartSet, 0);
                }
                if(!RtnValue)
                {
                    _Wait.WaitOne(50);
                }
            }while(!RtnValue & WaitUntilSet);
            _Wait.Set();
            _Wait.Reset();
            return RtnValue;
        }
        /// <summary>
        /// Sets status only when none of the notFlag bits are set; CFlag is recomputed with those
        /// bits cleared each try, so the exchange fails while any of them is present.
        /// </summary>
        public bool TrySetFlag(TState status, TState notFlag, bool WaitUntilSet)
        {
            int CFlag = 0;
            int Value = Convert.ToInt32(status);
            int TempResult = 0;
            bool RtnValue = false;            
            do{
                TempResult = Interlocked.CompareExchange(ref _StartSet, 1, 0);
                if(TempResult == 0)
                {
                    // Example: flags 0b0011, notFlag 0b0010 gives CFlag 0b0001, which does not
                    // match 0b0011, so the call waits.
                    CFlag = (_Flags & ~Convert.ToInt32(notFlag));
                    TempResult = Interlocked.CompareExchange(ref _Flags, (CFlag | Value), CFlag);
                    RtnValue = ((TempResult == CFlag) && (_Flags == (CFlag | Value)));
                    Interlocked.Exchange(ref _StartSet, 0);
                }
                if(!RtnValue)
                {
                    _Wait.WaitOne(50);
                }
            }while(!RtnValue & WaitUntilSet);
            _Wait.Set();
            _Wait.Reset();
            return RtnValue;
        }
        public bool TryRemoveFlag(TState status)
        {
            int CFlag = _Flags;
            int Value = Convert.ToInt32(status);
            int TempResult = 0;
            bool RtnValue = false;
            bool IsSet = false;
            do{
                TempResult = Interlocked.CompareExchange(ref _StartSet, 1, 0);
                if(TempResult == 0)
                {
                    CFlag =  _Flags;
                    TempResult = Interlocked.CompareExchange(ref _Flags, (CFlag & ~Value), CFlag);
                    // IsSet only decides whether to wait before the next try; the loop ends on the
                    // exchange result alone.
                    IsSet = (_Flags == (CFlag & ~Value));
                    RtnValue = TempResult == CFlag;
                    Interlocked.Exchange(ref _StartSet, 0);
                }
                if(!(RtnValue & IsSet))
                {
                    _Wait.WaitOne(50);
                }
            }while(!RtnValue);
            _Wait.Set();
            _Wait.Reset();
            return RtnValue;
        }
    }
}
