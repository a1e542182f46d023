/*
 * Holds one depth-of-book result with its request state, a cookie, a queue of pending actions and
 * a reference count that callers raise and lower through interlocked operations. The count starts
 * at zero. State begins as Inflight and raises a change notification only when a new value differs
 * from the current one.
 */
using Tellevex.Kali.Common.PAL;
using System.Collections.Concurrent;
using System.Threading;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class DepthOfBookCacheItem : ObservableObject
    {
        int _refcount;

        public DepthOfBookCacheItem(BusinessObjects.DepthOfBook depthOfBook)
        {
            DepthOfBookData = depthOfBook;
            State = CacheItemState.Inflight;
        }

        public BusinessObjects.DepthOfBook DepthOfBookData { get; private set; }
        public long Cookie { get; set; }
        CacheItemState _state;
        /// <summary>
        /// Setting the same state again raises no notification, so listeners see only real
        /// transitions.
        /// </summary>
        public CacheItemState State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    RaisePropertyChanged("State");
                }
            }
        }
        public int RefCount
        {
            // A compare-exchange of zero with zero gives an atomic read of the current count without changing it.
            get { return Interlocked.CompareExchange(ref _refcount, 0, 0); }
        }

        public void AddRef()
        {
            Interlocked.Increment(ref _refcount);
        }

        public void RemoveRef()
        {
            Interlocked.Decrement(ref _refcount);
        }
        public ConcurrentQueue<ActionRequest> ActionQueue { get; set; }
    }
}
