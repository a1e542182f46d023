/*
 * Tracks one security subscription: its QuoteItem, how it was requested (conflation, streaming,
 * part of a multi-symbol request), a cookie, a state, a hit count and reference counts split by
 * conflation level. If the quote has not arrived at construction, the item listens on the
 * QuoteItem, calls OnQuoteReceived when the first non-null quote appears, and then stops
 * listening. Volatility statistics arrive through an OptionStatisticsContainer:
 * InitializeLiveVolContainer attaches one, its Statistics changes are copied into the quote's IV
 * and HV fields, and DisposeLiveVolContainer detaches it.
 */
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class SecurityCacheItem : ObservableObject
    {
        /// <summary>
        /// Total references. The three counters below split the same references by conflation
        /// level, so each RemoveRef must pass the level that was given to the matching AddRef.
        /// </summary>
        int _refcount;
        private int _notConflatedCount;
        private int _optionConflatedCount;
        private int _normalConflatedCount;
        private static readonly System.ComponentModel.PropertyChangedEventArgs LiveVolDataPropertyChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("LiveVolData");

        /// <summary>
        /// HitCount starts at 1 while RefCount starts at 0, and callers take references through
        /// AddRef. The quote listener is attached only when no quote is present yet, so an item
        /// built around a filled quote never calls OnQuoteReceived.
        /// </summary>
        public SecurityCacheItem(QuoteItem quoteItem, ConflationLevel conflation, bool isStreaming, bool isPartOfMultiple)
        {
            QuoteItem = quoteItem;
            NeedConflation = conflation;
            NeedStreaming = isStreaming;
            IsPartOfMultiple = isPartOfMultiple;
            if (QuoteItem != null && QuoteItem.Quote == null)
            {
                QuoteItem.PropertyChanged += OnQuoteItemPropertyChanged;
            }
            ActionQueue = new ConcurrentQueue<ActionRequest>();
            State = CacheItemState.Inflight;
            HitCount = 1;
        }

        /// <summary>
        /// Reads OnQuoteReceived when the quote arrives, so the callback may be set after
        /// construction. The handler detaches after the first non-null quote, so later quote
        /// replacements do not call the callback again. A null Quote leaves the handler attached.
        /// </summary>
        private void OnQuoteItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Quote")
            {
                if (this.QuoteItem.Quote != null)
                {
                    if (OnQuoteReceived != null)
                    {
                        OnQuoteReceived(this);
                    }

                    this.QuoteItem.PropertyChanged -= OnQuoteItemPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Here we need to check
        /// *) Quote item is null or the item's quote is null
        /// *) Item is symbol is null or whitespace
        /// *) Item is not an option or root option
        /// 
        /// Our Data team have told us that it is not possible to know whether an item is an option at this point
        /// because we don't have access to asset type. So we use some hueristics here to determine option
        /// </summary>
        internal bool CanSubscribeToLiveVolFeeds()
        {
            if (this.QuoteItem == null)
            {
                return false;
            }

            // Once a quote with a security is present, its own flag decides. The symbol test below
            // applies only before that: "ABC" passes, while "", ".ABC" and "-ABC" do not.
            if (this.QuoteItem.Quote != null && this.QuoteItem.Quote.Security != null)
            {
                return this.QuoteItem.Quote.IsLiveVolDataApplicable;
            }

            //Here we haven't got FIDS response, so we use the below hueristic to determine
            return
                !string.IsNullOrEmpty(this.QuoteItem.Symbol)
                && !this.QuoteItem.Symbol.StartsWith(".")
                && !this.QuoteItem.Symbol.StartsWith("-");
        }

        /// <summary>
        /// Detaches from the previous container first so that its events stop reaching this item.
        /// It then copies the new container's current data into the quote and only after that
        /// listens for further changes. Calling it twice with the same container leaves a single
        /// subscription.
        /// </summary>
        internal void InitializeLiveVolContainer(BusinessObjects.OptionStatisticsContainer container)
        {
            UnRegisterLiveVolDataEvents();
            LiveVolDataContainer = container;
            OnLiveVolDataChanged();
            RegisterLiveVolDataEvents();
        }

        /// <summary>
        /// Unsubscribing has to come before the property is cleared, because the unregister step
        /// needs the container reference.
        /// </summary>
        internal void DisposeLiveVolContainer()
        {
            UnRegisterLiveVolDataEvents();
            LiveVolDataContainer = null;
        }

        public QuoteItem QuoteItem { get; set; }
        public long Cookie { get; set; }

        public int NormalConflationCount
        {
            get { return _normalConflatedCount; }
        }

        public int NonConflationCount
        {
            get { return _notConflatedCount; }
        }

        public int OptionChainConflationCount
        {
            get { return _optionConflatedCount; }
        }

        public bool NeedStreaming { get; set; }

        public ConflationLevel NeedConflation { get; set; }

        public bool IsPartOfMultiple { get; set; }

        public int RefCount
        {
            get { return _refcount; }
        }

        CacheItemState _state;
        public CacheItemState State
        {
            get { return _state;}
            set
            {
                if (_state != value)
                {
                    _state = value;
                    RaisePropertyChanged("State");
                }
            }
        }

        internal BusinessObjects.OptionStatisticsContainer LiveVolDataContainer { get; set; }
        /// <summary>
        /// Can only be set from outside; the quote listener reads it when the first quote arrives.
        /// </summary>
        public Action<SecurityCacheItem> OnQuoteReceived { private get; set; }
        internal Kali.Common.Abstractions.Request<OptionStatisticsRequest, ResponseWrapper<BusinessObjects.OptionStatisticsContainer>> LiveVolDataRequest { get; set; }

        private void RegisterLiveVolDataEvents()
        {
            if (LiveVolDataContainer != null)
            {
                LiveVolDataContainer.PropertyChanged += OnLiveVolDataContainerPropertyChanged;
            }
        }

        private void UnRegisterLiveVolDataEvents()
        {
            if (LiveVolDataContainer != null)
            {
                LiveVolDataContainer.PropertyChanged -= OnLiveVolDataContainerPropertyChanged;
            }
        }

        /// <summary>
        /// Acts only on Statistics changes. LiveVolData listeners are told first, and then the new
        /// values are written into the quote.
        /// </summary>
        private void OnLiveVolDataContainerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Statistics")
            {
                RaisePropertyChanged(LiveVolDataPropertyChangedEventArgs);
                OnLiveVolDataChanged();
            }
        }

        /// <summary>
        /// Does nothing until both a quote and a container exist. On Success with statistics, it
        /// copies the three IV values and the four HV values. A group is flagged unavailable only
        /// when every value in it is zero: IV30, IV60 and IV90 all 0 gives true, while IV60 at 0.25
        /// gives false. Failure marks both groups unavailable, and any other state leaves the quote
        /// as it is.
        /// </summary>
        private void OnLiveVolDataChanged()
        {
            if (this.QuoteItem.Quote == null || LiveVolDataContainer == null)
            {
                return;
            }
            using (var quote = this.QuoteItem.Quote)
            {
                if (LiveVolDataContainer.State == LiveVolCacheItemState.Success && LiveVolDataContainer.Statistics != null)
                {
                    var statistics = LiveVolDataContainer.Statistics;
                    this.QuoteItem.Quote.IV30 = statistics.IV30;
                    this.QuoteItem.Quote.IV60 = statistics.IV60;
                    this.QuoteItem.Quote.IV90 = statistics.IV90;
                    this.QuoteItem.Quote.IVValuesUnavailable = statistics.IV30 == 0 && statistics.IV60 == 0 && statistics.IV90 == 0;
                    this.QuoteItem.Quote.HV10 = statistics.HV10;
                    this.QuoteItem.Quote.HV20 = statistics.HV20;
                    this.QuoteItem.Quote.HV30 = statistics.HV30;
                    this.QuoteItem.Quote.HV60 = statistics.HV60;
                    this.QuoteItem.Quote.HVValuesUnavailable = statistics.HV10 == 0 && statistics.HV20 == 0 && statistics.HV30 == 0 && statistics.HV60 == 0;
                }
                else if (LiveVolDataContainer.State == LiveVolCacheItemState.Failure && this.QuoteItem.Quote != null)
                {
                    this.QuoteItem.Quote.IVValuesUnavailable = true;
                    this.QuoteItem.Quote.HVValuesUnavailable = true;
                }
            }
        }

        public ConcurrentQueue<ActionRequest> ActionQueue { get; set; }
        int _hitCount;

        public int HitCount
        {
            get { return _hitCount; }
            set { _hitCount = value; }
        }

        /// <summary>
        /// A conflation level other than None, Normal and OptionChain raises only the total, so the
        /// total can exceed the sum of the three counters.
        /// </summary>
        public void AddRef(ConflationLevel conflation)
        {
            Interlocked.Increment(ref _refcount);
            switch (conflation)
            {
                case ConflationLevel.None:
                    Interlocked.Increment(ref _notConflatedCount);
                    break;
                case ConflationLevel.Normal:
                    Interlocked.Increment(ref _normalConflatedCount);
                    break;
                case ConflationLevel.OptionChain:
                    Interlocked.Increment(ref _optionConflatedCount);
                    break;
            }
        }

        /// <summary>
        /// Mirrors AddRef counter by counter. The counts are not clamped, so each call must pair
        /// with an AddRef at the same level.
        /// </summary>
        public void RemoveRef(ConflationLevel conflation)
        {
            Interlocked.Decrement(ref _refcount);
            switch (conflation)
            {
                case ConflationLevel.None:
                    Interlocked.Decrement(ref _notConflatedCount);
                    break;
                case ConflationLevel.Normal:
                    Interlocked.Decrement(ref _normalConflatedCount);
                    break;
                case ConflationLevel.OptionChain:
                    Interlocked.Decrement(ref _optionConflatedCount);
                    break;
            }
        }
        /// <summary>
        /// Indicates whether we subscribed with Livevol(Historical or Streaming) or not
        /// </summary>
        public bool IsSubscribedToLiveVolFeeds { get; set; }
    }
}
