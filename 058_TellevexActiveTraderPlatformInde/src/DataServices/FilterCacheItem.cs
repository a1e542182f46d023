/*
 * Holds the filter quote items gathered for one request, with its state, a cookie, a record-block
 * count, a completion callback and a reference count adjusted through interlocked calls.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class FilterCacheItem
    {
        int _refCount;

        /// <summary>
        /// Counts the creator as the first reference, so a new item has RefCount 1, starts Inflight
        /// and has IsValidSymbol set to true.
        /// </summary>
        public FilterCacheItem()
        {
            AddRef();
            FilterItems = new System.Collections.ObjectModel.ObservableCollection<BusinessObjects.FilterQuoteItem>();
            State = CacheItemState.Inflight;
            IsValidSymbol = true;
        }


        public System.Collections.ObjectModel.ObservableCollection<BusinessObjects.FilterQuoteItem> FilterItems { get; set; }

        public Action<string> ResponseCompleteCallback { get; set; }

        public CacheItemState State { get; set; }

        public bool IsValidSymbol { get; set; }

        public long Cookie { get; set; }

        public int RecordBlocks { get; set; }

        public int RefCount
        {
            get { return _refCount; }
        }

        public void AddRef()
        {
            Interlocked.Increment(ref _refCount);
        }

        public void RemoveRef()
        {
            Interlocked.Decrement(ref _refCount);
        }

    }
}
