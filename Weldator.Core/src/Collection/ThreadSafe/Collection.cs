/*
 * A growable array-backed collection that coordinates Add, Clear, Contains, CopyTo and enumeration
 * through a shared Status flag word instead of locks. Each operation sets its own flag once the
 * conflicting flags are clear, waiting and retrying until it can, and removes the flag when done.
 * Add may call Capacity, which raises Resize to grow the array, and Clear calls Capacity(0) to
 * drop the array before zeroing the count. The enumerator reads the live array under Get at each
 * step rather than from a snapshot.
 */
using System.Collections;
using System.Threading;

namespace Weldator.Core.Collection.ThreadSafe
{
    public partial class Collection<T> : ICollection<T>
    {
        /// <summary>
        /// Backing store; its length is the capacity, and only the first _Count slots hold items.
        /// </summary>
        private volatile T[] _Values;
        private volatile int _Count;
        private bool _IsReadOnly;
        /// <summary>
        /// Shared flag word that each operation uses to exclude conflicting ones; the enumerator
        /// reaches it directly.
        /// </summary>
        private Weldator.Core.Status.ThreadSafe.Status<Status> _Status; 
        [Flags]
        internal enum Status
        {            
            None = 0,
            Add = 1,
            Remove = 1 << 1,
            Get = 1 << 2,
            Clear = 1 << 3,
            Resize = 1 << 4,            
            All = Add | Remove | Get | Clear | Resize
        }
        public Collection()
        {
            _Status = new Weldator.Core.Status.ThreadSafe.Status<Status>();
            _Count = 0;
            _Values = new T[0];
        }
        public int Count{
            get
            {
                return _Count;
            }
        }
        public bool IsReadOnly{
            get
            {
                return _IsReadOnly;
            }
        }
        public void Add(T item)
        {
            // With WaitUntilSet true the call loops until the flag is set, so it blocks while
            // another Add, a Remove or a Clear holds its flag.
            if(_Status.TrySetFlag(Status.Add, Status.Add | Status.Remove | Status.Clear, true))
            {
                if(_Values.Length == _Count)
                {
                    Capacity(_Count + 1);
                }
                // The slot is written before the count is raised, so a reader bounded by Count
                // reaches it only after it holds the item.
                _Values[_Count] = item;
                Interlocked.Increment(ref _Count);
                _Status.TryRemoveFlag(Status.Add);
            }
        }        
        private void Capacity(int Size)
        {
            if(_Values.Length < Size)
            {
                // Resize may run alongside the Add flag held by the caller, but waits out Remove,
                // Get and Clear.
                if(_Status.TrySetFlag(Status.Resize, Status.Remove | Status.Get | Status.Clear, true))
                {
                    int TempCapacity = 0;
                    if(_Values.Length == 0)
                    {
                        TempCapacity = 4;
                    }
                    else{
                        TempCapacity = (_Values.Length * 2);
                    }
                    // Doubling past int.MaxValue wraps negative, and as uint that exceeds
                    // int.MaxValue, so it is clamped; 1073741824 * 2 becomes int.MinValue, read as
                    // 2147483648.
                    if((uint)TempCapacity > (uint)int.MaxValue)
                    {
                        TempCapacity = int.MaxValue;
                    }
                    // Examples: length 0 gives 4 and length 4 gives 8; a Size larger than the
                    // doubled value wins.
                    if(TempCapacity < Size)
                    {
                        TempCapacity = Size;
                    }
                    T[] TempValue = new T[TempCapacity];
                    Array.Copy(_Values, 0, TempValue, 0, _Values.Length);                    
                    Interlocked.Exchange(ref _Values, TempValue);
                    _Status.TryRemoveFlag(Status.Resize);
                }
            }
            else{
                // A request for zero drops the array; any other size at or below the current
                // length does nothing.
                if(Size == 0)
                {
                    // Clear calls this while holding its own flag, so Clear is not among the
                    // excluded bits.
                    if(_Status.TrySetFlag(Status.Resize, 
                    Status.Add | Status.Remove | Status.Get, true))
                    {
                        _Values = new T[0];
                        _Status.TryRemoveFlag(Status.Resize);
                    }
                }
            }
        }
        public void Clear()
        {            
            if(_Status.TrySetFlag(Status.Clear, 
                Status.Add | Status.Get | Status.Resize, true))
            {
                Capacity(0);
                Interlocked.Exchange(ref _Count, 0);
                _Status.TryRemoveFlag(Status.Clear);
            }
        }
        public bool Contains(T item)
        {
            bool RtnValue = false;
            if(_Status.TrySetFlag(Status.Get, Status.Clear | Status.Resize, true))
            {
                // Linear scan over the used slots with the default equality comparer; an empty
                // collection returns false.
                for(int i = 0; i < _Count; i++)
                {
                    if(EqualityComparer<T>.Default.Equals(item, _Values[i]))
                    {
                        RtnValue = true;
                        break;
                    }
                }
                _Status.TryRemoveFlag(Status.Get);
            }
            return RtnValue;
        }
        public void CopyTo(T[] array, int arrayIndex)
        {
            if(_Status.TrySetFlag(Status.Get, Status.Clear | Status.Resize, true))
            {
                // The finally releases Get even when the copy throws, for instance on a negative
                // index or a target with no room.
                try
                {
                    int CopyCount = 0;
                    // Copies the items from the start of the collection to arrayIndex in the target, as
                    // many as the target has room for.
                    if(_Count < array.Length - arrayIndex)
                    {
                        CopyCount = _Count;
                    }
                    else{
                        // Example: Count 5, length 10 and arrayIndex 7 leave room for 3, so 3
                        // items are copied.
                        CopyCount = array.Length - arrayIndex;
                    }
                    Array.Copy(_Values, 0, array, arrayIndex, CopyCount);
                }
                finally
                {
                    _Status.TryRemoveFlag(Status.Get);
                }
            }
        }      
        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this);
        }      
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        } 

        //Enumerator
        internal class Enumerator : IEnumerator<T>
        {
            private volatile int _Index;
            private T? _Value;
            private Collection<T> _Collection;
            public Enumerator(Collection<T> collection)
            {
                _Collection = collection;
                _Index = 0;
                _Value = default;
            }
            public T Current{
                get
                {
                    return _Value;
                }
            }
            object IEnumerator.Current{
                get
                {
                    return _Value;
                }
            }
            public void Dispose()
            {
                return;
            }
            public bool MoveNext()
            {
                bool RtnValue = false;
                // Each step takes Get separately, so the collection can change between steps and
                // the enumerator sees the current array and count.
                if(_Collection._Status.TrySetFlag(
                    Status.Get, Status.Clear | Status.Resize, true))
                {
                    // At the end MoveNext returns false and Current keeps the last item read.
                    if(_Index < _Collection.Count)
                    {
                        _Value = _Collection._Values[_Index];
                        RtnValue = true;
                        _Index++;
                    }
                    _Collection._Status.TryRemoveFlag(Status.Get);
                }
                return RtnValue;
            }
            public void Reset()
            {
                // Reset rewinds the position only; Current keeps its value until the next
                // MoveNext.
                _Index = 0;
            }
        }
    }
}
