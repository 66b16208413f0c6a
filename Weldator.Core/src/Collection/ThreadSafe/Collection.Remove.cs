namespace Weldator.Core.Collection.ThreadSafe
{
    public partial class Collection<T>
    {
        public bool Remove(T item)
        {
            bool RtnValue = false;
            // Remove waits until no other operation is in progress, so the items can be shifted
            // down without a reader or writer seeing a half-moved array.
            if(_Status.TrySetFlag(Status.Remove, Status.All, true))
            {
                for(int i = 0; i < _Count; i++)
                {
                    if(EqualityComparer<T>.Default.Equals(item, _Values[i]))
                    {
                        Array.Copy(_Values, i + 1, _Values, i, _Count - i - 1);
                        Interlocked.Decrement(ref _Count);
                        _Values[_Count] = default;
                        RtnValue = true;
                        break;
                    }
                }
                _Status.TryRemoveFlag(Status.Remove);
            }
            return RtnValue;
        }
    }
}
