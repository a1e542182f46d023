/*
 * Serves quote, option chain, filter and depth-of-book subscriptions from shared caches, sending
 * each quote symbol to the streaming adapter or the polling adapter. Quote subscriptions are
 * ref-counted under _quoteLockObject, and a SnapMap counts outstanding symbols until replies
 * complete the QuoteResponse. Option chain and filter requests for one key share a single fetch,
 * and its reply answers every waiting caller. Unsubscribes are deferred through ActionQueue, lower
 * the conflation, or leave idle streams to a 10-second timer. Connection, pause and preference
 * messages switch between streaming mode and polling mode, where conflated quotes refresh every 60
 * seconds. Initialize creates the adapters and timers and must run before use.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using System.Reflection;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    ///     This service exposes the ability to subscribe for quote streaming data
    /// </summary>
    [Export(typeof(IInitializeDataService))]
    [Export(typeof(IQuoteService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class QuoteService : IQuoteService, IInitializeDataService, IInitialize,
        IStreamingService<QuoteRequest, QuoteResponse>,
        IStreamingService<QuoteRequest, List<QuoteItem>>,
        IStreamingService<OptionChainRequest, List<OptionLeg>>,
        IStreamingService<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>,
        IStreamingService<string, DepthOfBook>,
        IMessagingListener
    {
        #region nested

        /// <summary>
        ///     Maintains which symbols are subscribed for Live Vol data.
        /// </summary>
        private class LiveVolSubscriptionCollection
        {
            /// <summary>
            /// Records whether the quote tool needs Live Vol data for the symbol. GetSub creates an
            /// entry only when required is true. Because LiveVolSubscription is a struct, GetSub
            /// returns a copy, so the changed flag takes effect only when the last line writes it
            /// back into the dictionary. Turning the need off for an unknown symbol still stores an
            /// entry, with both flags false.
            /// </summary>
            public void SetLiveVolNeededForQuote(string symbol, bool required)
            {
                LiveVolSubscription sub = GetSub(symbol, required);
                sub.QuoteSubscribed = required;
                _subscriptions[symbol] = sub;
            }
            /// <summary>
            /// Same as SetLiveVolNeededForQuote but for the option chain flag. The two flags are
            /// independent, so clearing one leaves the other tool's need in place.
            /// </summary>
            public void SetLiveVolNeededForOptionChain(string symbol, bool required)
            {
                LiveVolSubscription sub = GetSub(symbol, required);
                sub.OptionChainSubscribed = required;
                _subscriptions[symbol] = sub;

            }

            /// <summary>
            /// A symbol needs Live Vol data when either tool's flag is set, and a symbol with no
            /// entry needs none. Keys are compared exactly as callers pass them (the default string
            /// comparer is case-sensitive), so the same symbol in a different letter case is a
            /// separate entry.
            /// </summary>
            public bool IsLiveVolNeeded(string symbol)
            {
                LiveVolSubscription sub;
                return (_subscriptions.TryGetValue(symbol, out sub) && sub.Subscribed);
            }

            /// <summary>
            /// Gets the subscription for the specified symbol and optionally creates it if it doesn't exist.
            /// </summary>
            /// <param name="symbol"></param>
            /// <param name="createIfMissing">Whether or not to create the sub for you if it doesn't exist.</param>
            private LiveVolSubscription GetSub(string symbol, bool createIfMissing)
            {
                LiveVolSubscription liveVolSubscription;
                if (_subscriptions.TryGetValue(symbol, out liveVolSubscription))
                {
                    return liveVolSubscription; // already exists
                }

                //otherwise create?
                if (createIfMissing)
                {
                    liveVolSubscription = new LiveVolSubscription { Symbol = symbol };
                    _subscriptions.Add(symbol, liveVolSubscription);
                    return liveVolSubscription;
                }
                // No entry exists and none is wanted. The method returns an unstored default with
                // both flags false and a null Symbol, which the calling setter then stores under
                // the symbol.
                return new LiveVolSubscription(); // default
            }


            /// <summary>
            /// Clears both tool needs, so IsLiveVolNeeded reports false for the symbol afterwards.
            /// The entry itself stays in the dictionary with both flags false.
            /// </summary>
            internal void TurnOffAllLiveVolData(string symbol)
            {
                SetLiveVolNeededForOptionChain(symbol, false);
                SetLiveVolNeededForQuote(symbol, false);
            }


            /// <summary>
            /// Per-symbol need flags, keyed by the symbol string exactly as callers pass it.
            /// </summary>
            private Dictionary<string, LiveVolSubscription> _subscriptions = new Dictionary<string, LiveVolSubscription>();
        }

        /// <summary>
        /// Value type: every read from the dictionary yields a copy, so any change must be written
        /// back through the indexer before it takes effect.
        /// </summary>
        private struct LiveVolSubscription
        {
            public string Symbol;

            public bool QuoteSubscribed;
            public bool OptionChainSubscribed;

            /// <summary>
            /// True while at least one tool needs the data. SetLiveVolDataRequired keeps a symbol's
            /// feed subscribed only in that case.
            /// </summary>
            public bool Subscribed
            {
                get { return QuoteSubscribed || OptionChainSubscribed; }
            }
        }

        /// <summary>
        /// Packs the cache item and the target conflation into one value, because
        /// ThreadPool.QueueUserWorkItem accepts a single state object. The struct is boxed when it
        /// is queued.
        /// </summary>
        private struct UpdateConflationParams
        {
            public SecurityCacheItem cacheItem;
            public ConflationLevel conflation;
        }

        #endregion

        #region Fields
        /// <summary>
        /// Streaming adapter. Initialize creates it and hands it the quote, option, depth-of-book
        /// and filter caches. FinalizeService finalizes it and sets it to null.
        /// </summary>
        private ActivFinancialAdapter _afAdapter;

        /// <summary>
        /// Polling adapter. It is built with _cacheCollection and serves every GetSnapshotData
        /// request, in chunks of at most MaxPollingSymbolLimit symbols.
        /// </summary>
        private BellenorAdapter _pollingAdapter;

        /// <summary>
        /// Receives the counting requests that the background workers in the quote Subscribe
        /// methods send, one request per chunk of up to 50 streaming symbols.
        /// </summary>
        private BellenorCountingAdapter _countingAdapter;

        private DalbebexAdapter _dalbebexAdapter;

        /// <summary>
        /// Quote cache keyed by upper-case symbol. Each entry carries state, per-conflation
        /// reference counts, the ActionQueue of deferred requests and the QuoteItem handed to
        /// callers. This class changes entries' state but never removes them from this cache.
        /// </summary>
        private CacheCollection<SecurityCacheItem> _cacheCollection;

        /// <summary>
        /// Option chain cache keyed by OptionChainRequest.RequestKey. When an entry's last
        /// reference goes, the entry is emptied and marked Unsubscribed but kept in the cache.
        /// </summary>
        private readonly CacheCollection<OptionsCacheItem> _optionCacheCollection;

        /// <summary>
        /// Filter cache keyed by upper-case filter symbol. Unsubscribe removes an entry when its
        /// last reference goes, so the next Subscribe starts from a fresh entry.
        /// </summary>
        private readonly CacheCollection<FilterCacheItem> _filterCacheCollection;

        /// <summary>
        /// Depth-of-book cache keyed by upper-case symbol. An entry is removed only when its last
        /// reference goes while the streaming adapter is connected.
        /// </summary>
        private readonly CacheCollection<DepthOfBookCacheItem> _depthOfBookCacheCollection;

        /// <summary>
        /// Largest group of OptionChain-conflated symbols that SubscribeAll will stream. The
        /// OptionChainChunking setting replaces it.
        /// </summary>
        private int _optionRequestLimit = 500;

        private readonly ILog _logger;

        /// <summary>
        /// One-shot timer that stops unreferenced streams 10 seconds after the most recent
        /// StartUnsubscriptionTimer call. Initialize creates it disabled.
        /// </summary>
        private Timer _unSubscriptionTimer;

        /// <summary>
        /// Periodic 60-second poll of referenced symbols. It is armed only when entering polling
        /// mode or resuming in it.
        /// </summary>
        private Timer _refreshTimer;

        /// <summary>
        /// Set from StreamingStateSubject messages. While it is true, OnCacheItemStateChanged
        /// leaves queued actions where they are.
        /// </summary>
        private bool _isStreamingPause;

        /// <summary>
        /// Refreshed from ConfigLog on every quote Subscribe call and read everywhere else. When it
        /// is false, customLog stays null in the quote methods, and every use of customLog is
        /// guarded by this flag.
        /// </summary>
        private bool _isSummaryLog;
        /// <summary>
        /// FinalizeService sets it and Initialize clears it. While it is set, both quote
        /// Unsubscribe methods return at once, and the Disconnect message handler skips
        /// UpdateFrequency.
        /// </summary>
        private bool _finalized;
        /// <summary>
        /// True in polling mode. In that mode, quote subscriptions that request a conflation are
        /// served by snapshots, and only unconflated ones keep streaming.
        /// </summary>
        private bool _isPolling;

        /// <summary>
        /// Tracks which tools still need Live Vol data for each symbol, so a symbol's feed is
        /// dropped only when no tool needs it.
        /// </summary>
        private LiveVolSubscriptionCollection _liveVolSubscriptions;

        /// <summary>
        /// Decides whether new streaming batches are also sent to the counting adapter. The
        /// isSnaptorCountingRequired setting overrides it.
        /// </summary>
        private bool _isQuoteCountingNeeded = true;

        /// <summary>
        /// Option chain requests waiting for an in-flight or postponed snap, keyed by request key.
        /// The request that creates a key's list starts the fetch. ProcessOptionSnapRequestQueue
        /// reuses the first entry's parameters to fetch again after a connect.
        /// </summary>
        private readonly Dictionary<string, List<Request<OptionChainRequest, List<OptionLeg>>>> _duplicateOptionSnapRequests = new Dictionary<string, List<Request<OptionChainRequest, List<OptionLeg>>>>();

        /// <summary>
        /// Filter requests waiting for a SubscribeFilters reply, keyed by upper-case symbol.
        /// OnFilterSubscriptionResponseReceived answers the whole list and then removes it.
        /// </summary>
        private readonly Dictionary<string, List<Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>>> _duplicateFiltersRequests = new Dictionary<string, List<Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>>>();

        private readonly Queue<Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>> _filtersRequestQueue = new Queue<Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>>();

        /// <summary>
        /// Open QuoteResponse requests by id. An entry is removed once its response reports
        /// RequestComplete. Until then, a request with an identical symbol list reuses the entry's
        /// response instead of fetching again.
        /// </summary>
        private Dictionary<long, SnapMap> _snapRequestIdMap = new Dictionary<long, SnapMap>();

        /// <summary>
        /// Pre-incremented before each use, so the first map id is 1. That leaves 0 free to mean
        /// "no map" in polling requests and in QuoteResponse_PropertyChanged.
        /// </summary>
        private long _snapRequestCounter = 0;

        private const int SILVERLIGHT_FILTER_SYMBOL_LIMIT = 15;

        private const string INVALIDFILTERSYMBOL = "Filter symbol is invalid";

        /// <summary>
        /// Letters followed by '=' and optional trailing whitespace. For example, 'EUR=' matches,
        /// while 'IBM' and 'EUR=X' do not.
        /// </summary>
        private const string CurrencyRegex = @"^[a-zA-Z]+=\s*$";

        //Bellenor supports only 50 symbols in a request
        private const int MaxPollingSymbolLimit = 50;

        /// <summary>
        /// Serializes the quote Subscribe and Unsubscribe methods and
        /// QuoteResponse_PropertyChanged. It guards the routing of quote cache items,
        /// _snapRequestIdMap and _snapRequestCounter.
        /// </summary>
        object _quoteLockObject = new object();

        /// <summary>
        /// DefaultFrequency preference value that selects polling mode.
        /// </summary>
        private const string UPDATEFREQUENCY_1MIN = "1 Minute - Auto Update";

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the caches here because Initialize passes them to the adapters. It then fills
        /// the MEF imports and registers the message handlers through the parameterless Subscribe.
        /// Adapters and timers do not exist until Initialize runs.
        /// </summary>
        [ImportingConstructor]
        public QuoteService(ILog logger)
        {
            _logger = logger;
            _cacheCollection = new CacheCollection<SecurityCacheItem>();
            _optionCacheCollection = new CacheCollection<OptionsCacheItem>();
            _filterCacheCollection = new CacheCollection<FilterCacheItem>();
            _depthOfBookCacheCollection = new CacheCollection<DepthOfBookCacheItem>();
            _liveVolSubscriptions = new LiveVolSubscriptionCollection();

            //used for subscriptions over normal FD subscription mechanism
            if (this != null) { ((IMessagingListener)this).Subscribe(); }
        }
        #endregion

        #region Imports
        /// <summary>
        /// Each Lazy import is resolved on its first .Value access. All the imports are filled by
        /// SatisfyImportsOnce, which the constructor reaches through the parameterless Subscribe.
        /// </summary>
        [Import]
        public Lazy<IConfiguration> Configuration { get; set; }

        [Import]
        public IConfigLog ConfigLog { get; set; }

        [Import]
        public Lazy<SessionModel> SessionData { get; set; }

        [Import]
        public Lazy<IGlobalPreferences> GlobalPreferences { get; set; }

        [Import]
        public Lazy<IOptionAnalyticsService> OptionAnalyticsService { get; set; }

        #endregion

        #region IQuoteService Members

        /// <summary>
        /// Subscribe for quotes that are not option chains requested by HCQuotePad and HCTradeBoard
        /// </summary>
        public void Subscribe(Request<QuoteRequest, QuoteResponse> request)
        {
            // Receives the cached or newly created QuoteItem for every requested symbol, in
            // request order. Further down it may be replaced by the shared response of an
            // identical pending request.
            QuoteResponse quoteResponse = new QuoteResponse();
            // Both lists are built during the loop and sent afterwards. Streaming symbols go to
            // the adapter in one batch; polling symbols are fetched as snapshots in chunks.
            List<string> streamingSnapshotList = new List<string>();
            List<string> pollingSnapshotList = new List<string>();
            CustomLog customLog = null;
            // Set when a cached item still has no Quote. Even if nothing needs fetching, the
            // response then cannot be marked complete at once.
            bool unCachedSymbolExists = false;

            try
            {
                SessionData.Value.UpdateLastActivityTime();
                // The trace mask is read again on every call, so switching it on takes effect at
                // the next subscribe.
                _isSummaryLog = ConfigLog.IsMaskEnabled(TraceMasks.LogMask12);
                if (_isSummaryLog)
                {
                    customLog = new CustomLog(TraceMasks.LogMask12);
                    customLog.MethodInfo = MethodBase.GetCurrentMethod();
                }
                bool isStreaming = request.RequestParams.IsStreaming;
                ConflationLevel conflation = request.RequestParams.Conflation;

                // Routing, reference counting and the SnapMap bookkeeping all happen under this
                // lock. That serializes them against the quote Unsubscribe methods and against
                // QuoteResponse_PropertyChanged.
                lock (_quoteLockObject)
                {
                    foreach (string symbol in request.RequestParams.SymbolList)
                    {
                        // A blank symbol ends the whole call here. Symbols handled before it keep
                        // their new cache entries and references, nothing is fetched, and this
                        // request never gets InvokeComplete.
                        if (String.IsNullOrWhiteSpace(symbol))
                        {
                            _logger.Error(MethodBase.GetCurrentMethod(), "Symbol is null or empty");
                            return;
                        }

                        // Symbols are upper-cased for every cache lookup, so 'ibm' and 'IBM' share
                        // one cache entry.
                        string symb = symbol.ToUpper();
                        SecurityCacheItem cacheItem = _cacheCollection[symb];

                        if (cacheItem != null)
                        {
                            // Removing before adding keeps the handler from being attached twice,
                            // however often the same symbol is subscribed.
                            cacheItem.PropertyChanged -= OnCacheItemStateChanged;
                            cacheItem.PropertyChanged += OnCacheItemStateChanged;

                            // Polling route: currency symbols always go here, and snapshot-only
                            // requests go here unless the item is already Streaming. Example: a
                            // non-streaming request for an item in Snapshot state is polled, while
                            // one for a Streaming item falls through to the branches below.
                            if (ValidateInternationalCurrencySymbol(symb) || (!isStreaming && cacheItem.State != CacheItemState.Streaming))
                            {
                                //metal.XAU= or SPIFFX:AUD=ILQD etc
                                if (!pollingSnapshotList.Contains(symb))
                                {
                                    pollingSnapshotList.Add(symb);
                                }
                            }
                            else if (_isPolling && cacheItem.NeedConflation != ConflationLevel.NoSpecification && conflation != ConflationLevel.NoSpecification)
                            {
                                // In polling mode, when both the item and the request name a
                                // conflation, the symbol is polled rather than streamed. A
                                // streaming request whose conflation compares higher than the
                                // item's raises NeedConflation and marks the item Inflight, unless
                                // the item is Unsubscribed.
                                if (isStreaming && cacheItem.NeedConflation < conflation && cacheItem.State != CacheItemState.Unsubscribed)
                                {
                                    cacheItem.State = CacheItemState.Inflight;
                                    cacheItem.NeedConflation = conflation;
                                }

                                // The Contains check keeps a symbol that appears twice in the
                                // request from being polled twice.
                                if (!pollingSnapshotList.Contains(symb))
                                    pollingSnapshotList.Add(symb);
                            }
                            else
                            {
                                if (_isSummaryLog)
                                {
                                    customLog.Message = String.Format("{0,-5} state = {1}, conflation = {2}, Cookie = {3}, Refs = {4}", symb, cacheItem.State.ToString(), cacheItem.NeedConflation.ToString(), cacheItem.Cookie.ToString(), cacheItem.RefCount.ToString());
                                    _logger.Trace(customLog);
                                }

                                // Going to request streaming .. start a snapshot unless already streaming
                                if (isStreaming &&
                                    ((cacheItem.State == CacheItemState.Unsubscribed) ||
                                     (cacheItem.State == CacheItemState.StreamingSnapshot) ||
                                     (cacheItem.State == CacheItemState.Snapshot) ||
                                     (cacheItem.State == CacheItemState.NoSpecification && cacheItem.RefCount == 0)))
                                {
                                    // Starts or restarts streaming when the item is Unsubscribed,
                                    // fed only by snapshots, or in NoSpecification state with no
                                    // references yet. Marking it Inflight with the new conflation
                                    // before the batch call keeps a later request for the same
                                    // symbol from adding it to another batch.
                                    cacheItem.State = CacheItemState.Inflight;
                                    cacheItem.NeedConflation = conflation;
                                    cacheItem.NeedStreaming = true;
                                    //Don't start streaming here - there may be more symbols requested
                                    streamingSnapshotList.Add(symb);
                                }
                                else if (isStreaming && cacheItem.NeedConflation > conflation)
                                {
                                    // The item's conflation compares higher than the requested
                                    // one, so the stream must change. While State is
                                    // NoSpecification, the change waits in ActionQueue until
                                    // OnCacheItemStateChanged sees State become Streaming or
                                    // StreamingSnapshot. In any other state, UpdateConflation
                                    // applies it now.
                                    if (cacheItem.State == CacheItemState.NoSpecification)
                                    {
                                        if (_isSummaryLog)
                                        {
                                            customLog.Message = String.Format("{0,-5} Adding Subscribe action to queue conflation = {1}", symb, conflation.ToString());
                                            _logger.Trace(customLog);
                                        }
                                        //Add to Action Queue to perform subscribe after unsubscribe action has been processed
                                        ActionRequest actionRequest = new ActionRequest { Conflation = conflation, IsStreaming = isStreaming, Action = StreamingActions.Subscribe };
                                        cacheItem.ActionQueue.Enqueue(actionRequest);
                                    }
                                    else
                                    {
                                        _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("{0,-5} updating conflation to = {1}", symb, conflation.ToString()));
                                        UpdateConflation(cacheItem, conflation);
                                    }
                                }
                            }

                            // Each streaming subscription adds one reference at its conflation
                            // level. Currency symbols are never ref-counted because they are
                            // always polled. Unsubscribe relies on RefCount, NonConflationCount
                            // and the per-level counts built here.
                            if (isStreaming && !ValidateInternationalCurrencySymbol(symb))
                            {
                                cacheItem.AddRef(conflation);
                            }

                            if (cacheItem.QuoteItem.Quote == null)
                            {
                                unCachedSymbolExists = true;
                            }

                            quoteResponse.QuoteList.Add(cacheItem.QuoteItem);
                            cacheItem.HitCount++;
                        }
                        else
                        {
                            // Uncached symbol: a new QuoteItem goes into the response now and is
                            // also passed to the new cache item.
                            QuoteItem quoteItem = new QuoteItem(symb);
                            quoteResponse.QuoteList.Add(quoteItem);

                            //symbol not cached
                            //add reference to quote item and update cache
                            SecurityCacheItem cacheItemValue = new SecurityCacheItem(quoteItem, conflation, isStreaming, request.RequestParams.SymbolList.Count > 1);
                            if (isStreaming && !ValidateInternationalCurrencySymbol(symb))
                            {
                                cacheItemValue.AddRef(conflation);
                            }
                            cacheItemValue.PropertyChanged += OnCacheItemStateChanged;

                            if (_isSummaryLog)
                            {
                                customLog.Message = String.Format("{0,-5} cache item added", symb);
                                _logger.Trace(customLog);
                            }
                            // The entry is added before routing, so a repeat of this symbol later
                            // in the same request takes the cached branch.
                            _cacheCollection.Add(symb, cacheItemValue);

                            // A new symbol is polled when it is a currency symbol, when the
                            // request is snapshot-only, or when the request names a conflation in
                            // polling mode. Every other new symbol joins the streaming batch.
                            if (ValidateInternationalCurrencySymbol(symb) || !isStreaming || (_isPolling && conflation != ConflationLevel.NoSpecification))
                            {
                                //metal.XAU= or SPIFFX:AUD=ILQD etc
                                pollingSnapshotList.Add(symb);
                            }
                            else
                            {
                                streamingSnapshotList.Add(symb);
                            }
                        }
                    }

                    SnapMap map = null;
                    bool sendPollingRequest = true;

                    // Example: a request for two symbols that are both Streaming and already have
                    // quotes only adds references. Nothing is fetched, no SnapMap is created, and
                    // the response is complete at once.
                    if (streamingSnapshotList.Count == 0 && pollingSnapshotList.Count == 0 && !unCachedSymbolExists)
                    {
                        //all quotes are cached - Send response immediately
                        quoteResponse.RequestComplete = true;
                    }
                    else
                    {
                        //check for an existing SnapService request with the same symbol list
                        map = _snapRequestIdMap.Where(map1 => map1.Value.RequestSymbolList.Count == request.RequestParams.SymbolList.Count && map1.Value.RequestSymbolList.SequenceEqual(request.RequestParams.SymbolList)).Select(map1 => map1.Value).FirstOrDefault();
                        // Maps match only when the symbol lists are equal element by element, in
                        // the same order and letter case as requested, so [IBM, MSFT] and [MSFT,
                        // IBM] get separate maps. On a match, this caller receives the same
                        // QuoteResponse object and its completion.
                        if (map != null)
                        {
                            //another snap request with the same symbol list already exists - Send response after we receive streaming snap response for this snapmap
                            quoteResponse = map.Response;
                            // The earlier request already sent its polling batch, so this
                            // request's polling list is not fetched. Its streaming list, if any,
                            // is still started below against the shared map.
                            sendPollingRequest = false;
                        }
                        else
                        {
                            // The pending counts start at the batch sizes. Example: 120 polled and
                            // 0 streamed symbols give PollingPendingCount 120. Replies for chunks
                            // of 50, 50 and 20 bring it to 0, at which point GetSnapshotData marks
                            // the response complete.
                            map = new SnapMap
                            {
                                RequestSymbolList = request.RequestParams.SymbolList,
                                StreamingSymbolList = streamingSnapshotList,
                                StreamingPendingCount = streamingSnapshotList.Count,
                                PollingSymbolList = pollingSnapshotList,
                                PollingPendingCount = pollingSnapshotList.Count,
                                Conflation = request.RequestParams.Conflation,
                                Response = quoteResponse
                            };
                            // Remove-then-add keeps a single handler. The handler deletes this map
                            // from _snapRequestIdMap as soon as RequestComplete changes.
                            map.Response.PropertyChanged -= QuoteResponse_PropertyChanged;
                            map.Response.PropertyChanged += QuoteResponse_PropertyChanged;

                            // The pre-incremented counter becomes this map's id. GetSnapshotData
                            // below reads the same counter, and both steps happen under the same
                            // lock.
                            _snapRequestIdMap.Add(++_snapRequestCounter, map);

                            // Nothing is pending for this map, so no response will lower the counts.
                            if (map.StreamingPendingCount == 0 && map.PollingPendingCount == 0)
                            {
                                // If setting RequestComplete raises PropertyChanged on this
                                // thread, QuoteResponse_PropertyChanged takes _quoteLockObject
                                // again. Monitor locks allow that on the owning thread, so the
                                // handler removes the map that was just added.
                                map.Response.RequestComplete = true;
                            }
                        }
                    }
                    if (pollingSnapshotList.Count > 0)
                    {
                        if (sendPollingRequest)
                        {
                            _logger.Debug(String.Format("Calling polling adapter for symbols {0}", String.Join(",", pollingSnapshotList.ToArray())));
                            // Tagged with the new map's id, so that each chunk reply lowers this
                            // map's PollingPendingCount. The reuse branch sets sendPollingRequest
                            // to false, so this call only runs for a newly created map.
                            GetSnapshotData(pollingSnapshotList, _snapRequestCounter);
                        }
                    }
                    if (streamingSnapshotList.Count > 0)
                    {
                        // Without a connected streaming adapter, the batch is not started here and
                        // the map's StreamingPendingCount stays as set.
                        if (_afAdapter != null && _afAdapter.IsConnected)
                        {
                            if (_logger.IsDebugEnabled)
                            {
                                _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("Calling start streaming for symbols {0} with conflation = {1}", String.Join(",", streamingSnapshotList.ToArray()), conflation.ToString()));
                            }

                            // The map travels with the batch to the adapter. Within this class,
                            // only PollingPendingCount is ever lowered.
                            _afAdapter.StartStreaming(streamingSnapshotList, conflation, isStreaming, 0, map);
                        }

                        // Counting runs only for streaming batches, and never for quote requests
                        // made on behalf of an option chain.
                        if (_isQuoteCountingNeeded && !request.RequestParams.IsOptionChainRequest)
                        {
                            //Call snaptor counting adapter to do the symbol count in case of NBBO filters.
                            //Launching the counting request from a background thread
                            BackgroundWorker worker = new BackgroundWorker();
                            // Runs on a BackgroundWorker thread, outside _quoteLockObject, and
                            // sends one counting request per chunk. Example: 120 symbols give
                            // chunks starting at index 0, 50 and 100, with sizes 50, 50 and 20.
                            worker.DoWork += (sender, e) =>
                            {
                                var symbolList = e.Argument as List<string>;
                                if (symbolList != null && symbolList.Any())
                                {
                                    for (int index = 0; index < symbolList.Count; index = index + MaxPollingSymbolLimit)
                                    {
                                        //Create chunks of symbol with 50 symbols in each chunk
                                        int count = Math.Min(symbolList.Count - index, MaxPollingSymbolLimit);
                                        List<string> symbListChunk = symbolList.GetRange(index, count);
                                        Request<List<string>, bool> countingRequest = new Request<List<string>, bool>(symbListChunk);
                                        countingRequest.Invoke(_countingAdapter);
                                    }
                                }
                            };
                            // GetRange(0, Count) passes a shallow copy, so the worker never
                            // touches the list that was also handed to the streaming adapter and
                            // stored in the SnapMap.
                            worker.RunWorkerAsync(streamingSnapshotList.GetRange(0, streamingSnapshotList.Count));
                        }
                    }
                }
                // Called after the lock is released, possibly with the shared response.
                // RequestComplete may still be false here and become true later as replies arrive.
                request.InvokeComplete(quoteResponse);
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. If one occurs before InvokeComplete, the caller gets
                // no reply.
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Releases one streaming reference per symbol and decides what happens to the stream. In
        /// polling mode the item's state is settled at once. In streaming mode, a zero count starts
        /// the 10-second timer or queues an Unsubscribe, while a non-zero count may lower the
        /// stream's conflation to what the remaining subscribers use. Currency symbols are skipped
        /// because they hold no references.
        /// </summary>
        public void Unsubscribe(Request<QuoteRequest, QuoteResponse> request)
        {
            lock (_quoteLockObject)
            {
                // After FinalizeService the adapter is gone, so nothing is released.
                if (_finalized)
                {
                    return;
                }
                CustomLog customLog = null;
                try
                {
                    // customLog is created only if tracing was on at the last quote Subscribe.
                    // Before any Subscribe, _isSummaryLog is false and no trace is written.
                    if (_isSummaryLog)
                    {
                        customLog = new CustomLog(TraceMasks.LogMask12);
                        customLog.MethodInfo = MethodBase.GetCurrentMethod();
                    }
                    foreach (string symbol in request.RequestParams.SymbolList)
                    {
                        // As in Subscribe, a blank symbol stops the loop. Symbols before it have
                        // already been released; those after it are not.
                        if (String.IsNullOrWhiteSpace(symbol))
                        {
                            _logger.Error(MethodBase.GetCurrentMethod(), "Symbol is null or empty");
                            return;
                        }

                        string symb = symbol.ToUpper();
                        if (!ValidateInternationalCurrencySymbol(symb))
                        {
                            SecurityCacheItem cacheItem = _cacheCollection[symb];
                            if (cacheItem == null)
                            {
                                _logger.Error(MethodBase.GetCurrentMethod(), "Attempt to Unsubscribe symbol not subscibed: " + symb);
                                continue;
                            }

                            // The guard skips RemoveRef once the count is zero, so extra
                            // Unsubscribe calls release nothing. RemoveRef receives the request's
                            // conflation so the matching level count can drop.
                            if (cacheItem.RefCount > 0)
                            {
                                cacheItem.RemoveRef(request.RequestParams.Conflation);
                            }
                            // Polling mode: an unconflated stream is stopped as soon as its last
                            // unconflated reference goes. With no references left the item becomes
                            // Unsubscribed. With only conflated references left it becomes
                            // StreamingSnapshot, which RefreshTimerTick polls.
                            if (_isPolling)
                            {
                                if (_afAdapter.IsConnected && request.RequestParams.Conflation == ConflationLevel.NoSpecification && cacheItem.NonConflationCount == 0)
                                {
                                    _afAdapter.StopStreaming(symb);
                                }
                                if (cacheItem.RefCount == 0)
                                {
                                    cacheItem.State = CacheItemState.Unsubscribed;
                                }
                                else if (cacheItem.NonConflationCount == 0)
                                {
                                    cacheItem.State = CacheItemState.StreamingSnapshot;
                                }
                            }
                            else if (cacheItem.RefCount == 0)
                            {
                                // Streaming mode with no references left. While State is
                                // NoSpecification, the release waits in ActionQueue. Otherwise the
                                // 10-second timer is (re)started; at the tick it stops every
                                // stream that is still unreferenced, so resubscribing within those
                                // 10 seconds keeps the stream alive.
                                if (cacheItem.State == CacheItemState.NoSpecification)
                                {
                                    if (_isSummaryLog)
                                    {
                                        customLog.Message = String.Format("{0,-5} Adding Unsubscribe to queue conflation = {1}", symb, request.RequestParams.Conflation.ToString());
                                        _logger.Trace(customLog);
                                    }
                                    //Add to Action Queue to perform unsubscribe after subscribe action has been processed
                                    ActionRequest actionRequest = new ActionRequest { Action = StreamingActions.Unsubscribe, Conflation = request.RequestParams.Conflation };
                                    cacheItem.ActionQueue.Enqueue(actionRequest);
                                }
                                else
                                {
                                    StartUnsubscriptionTimer();
                                }
                            }
                            else if ((cacheItem.NormalConflationCount > 0 && cacheItem.NeedConflation != ConflationLevel.Normal) ||
                                    (cacheItem.OptionChainConflationCount > 0 && cacheItem.NeedConflation != ConflationLevel.OptionChain && cacheItem.NormalConflationCount == 0))
                            {
                                // References remain but none is unconflated, so the stream moves
                                // to the level the remaining subscribers use: Normal if any Normal
                                // reference exists, otherwise OptionChain. Example: one
                                // NoSpecification and two Normal references on a NoSpecification
                                // stream; once RemoveRef leaves NonConflationCount at 0,
                                // UpdateConflation(Normal) runs.
                                if (cacheItem.NonConflationCount == 0)
                                {
                                    if (cacheItem.State == CacheItemState.NoSpecification)
                                    {
                                        if (_isSummaryLog)
                                        {
                                            customLog.Message = String.Format("{0,-5} Adding Subscribe to queue conflation = {1}", symb, request.RequestParams.Conflation.ToString());
                                            _logger.Trace(customLog);
                                        }
                                        //Add to Action Queue to perform subscribe after the pending action has been processed
                                        ActionRequest actionRequest = new ActionRequest { Action = StreamingActions.Subscribe, IsStreaming = true, Conflation = request.RequestParams.Conflation };
                                        cacheItem.ActionQueue.Enqueue(actionRequest);
                                    }
                                    else
                                    {
                                        if (cacheItem.NormalConflationCount > 0)
                                        {
                                            _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling update conflation for symbol {0} with conflation = Normal", symb));
                                            UpdateConflation(cacheItem, ConflationLevel.Normal);
                                        }
                                        else
                                        {
                                            _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling update conflation for symbol {0} with conflation = OptionChain", symb));
                                            UpdateConflation(cacheItem, ConflationLevel.OptionChain);
                                        }
                                    }
                                }
                            }
                            // The handler is detached even when references remain.
                            // OnCacheItemStateChanged stops hearing this item's State changes
                            // until a later Subscribe re-attaches it.
                            cacheItem.PropertyChanged -= OnCacheItemStateChanged;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), ex);
                }
            }
        }

        /// <summary>
        /// Uses the same per-symbol routing and reference counting as the QuoteResponse overload,
        /// but answers straight away with the QuoteItem list. There is no SnapMap and no completion
        /// flag, and polling replies carry request id 0.
        /// </summary>
        public void Subscribe(Request<QuoteRequest, List<QuoteItem>> request)
        {
            List<QuoteItem> quoteList = new List<QuoteItem>();
            List<string> streamingSnapshotList = new List<string>();
            List<string> pollingSnapshotList = new List<string>();
            CustomLog customLog = null;

            try
            {
                SessionData.Value.UpdateLastActivityTime();
                _isSummaryLog = ConfigLog.IsMaskEnabled(TraceMasks.LogMask12);
                if (_isSummaryLog)
                {
                    customLog = new CustomLog(TraceMasks.LogMask12);
                    customLog.MethodInfo = MethodBase.GetCurrentMethod();
                }
                bool isStreaming = request.RequestParams.IsStreaming;
                ConflationLevel conflation = request.RequestParams.Conflation;

                lock (_quoteLockObject)
                {
                    foreach (string symbol in request.RequestParams.SymbolList)
                    {
                        if (String.IsNullOrWhiteSpace(symbol))
                        {
                            _logger.Error(MethodBase.GetCurrentMethod(), "Symbol is null or empty");
                            // A blank symbol returns before InvokeComplete, so the caller receives
                            // no list at all.
                            return;
                        }

                        string symb = symbol.ToUpper();
                        SecurityCacheItem cacheItem = _cacheCollection[symb];

                        if (cacheItem != null)
                        {
                            cacheItem.PropertyChanged -= OnCacheItemStateChanged;
                            cacheItem.PropertyChanged += OnCacheItemStateChanged;

                            if (ValidateInternationalCurrencySymbol(symb) || (!isStreaming && cacheItem.State != CacheItemState.Streaming))
                            {
                                //metal.XAU= or SPIFFX:AUD=ILQD etc
                                if (!pollingSnapshotList.Contains(symb))
                                {
                                    pollingSnapshotList.Add(symb);
                                }
                            }
                            else if (_isPolling && cacheItem.NeedConflation != ConflationLevel.NoSpecification && conflation != ConflationLevel.NoSpecification)
                            {
                                if (isStreaming && cacheItem.NeedConflation < conflation && cacheItem.State != CacheItemState.Unsubscribed)
                                {
                                    cacheItem.State = CacheItemState.Inflight;
                                    cacheItem.NeedConflation = conflation;
                                }

                                if (!pollingSnapshotList.Contains(symb))
                                    pollingSnapshotList.Add(symb);
                            }
                            else
                            {
                                if (_isSummaryLog)
                                {
                                    customLog.Message = String.Format("{0,-5} state = {1}, conflation = {2}, Cookie = {3}, Refs = {4}", symb, cacheItem.State.ToString(), cacheItem.NeedConflation.ToString(), cacheItem.Cookie.ToString(), cacheItem.RefCount.ToString());
                                    _logger.Trace(customLog);
                                }

                                // Going to request streaming .. start a snapshot unless already streaming
                                if (isStreaming &&
                                    ((cacheItem.State == CacheItemState.Unsubscribed) ||
                                     (cacheItem.State == CacheItemState.StreamingSnapshot) ||
                                     (cacheItem.State == CacheItemState.Snapshot) ||
                                     (cacheItem.State == CacheItemState.NoSpecification && cacheItem.RefCount == 0)))
                                {
                                    cacheItem.State = CacheItemState.Inflight;
                                    cacheItem.NeedConflation = conflation;
                                    cacheItem.NeedStreaming = true;
                                    //Don't start streaming here - there may be more symbols requested
                                    streamingSnapshotList.Add(symb);
                                }
                                else if (isStreaming && cacheItem.NeedConflation > conflation)
                                {
                                    if (cacheItem.State == CacheItemState.NoSpecification)
                                    {
                                        if (_isSummaryLog)
                                        {
                                            customLog.Message = String.Format("{0,-5} Adding Subscribe action to queue conflation = {1}", symb, conflation.ToString());
                                            _logger.Trace(customLog);
                                        }

                                        //Add to Action Queue to perform subscribe after unsubscribe action has been processed
                                        ActionRequest actionRequest = new ActionRequest { Conflation = conflation, IsStreaming = isStreaming, Action = StreamingActions.Subscribe };
                                        cacheItem.ActionQueue.Enqueue(actionRequest);
                                    }
                                    else
                                    {
                                        _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("{0,-5} updating conflation to = {1}", symb, conflation.ToString()));
                                        UpdateConflation(cacheItem, conflation);
                                    }
                                }
                            }

                            if (isStreaming && !ValidateInternationalCurrencySymbol(symb))
                            {
                                cacheItem.AddRef(conflation);
                            }
                            // Unlike the QuoteResponse overload, a QuoteItem whose Quote has not
                            // arrived yet does not hold anything back here.
                            quoteList.Add(cacheItem.QuoteItem);
                            cacheItem.HitCount++;
                        }
                        else
                        {
                            QuoteItem quoteItem = new QuoteItem(symb);
                            quoteList.Add(quoteItem);

                            //symbol not cached
                            //add reference to quote item and update cache
                            SecurityCacheItem cacheItemValue = new SecurityCacheItem(quoteItem, conflation, isStreaming, request.RequestParams.SymbolList.Count > 1);
                            if (isStreaming && !ValidateInternationalCurrencySymbol(symb))
                            {
                                cacheItemValue.AddRef(conflation);
                            }
                            cacheItemValue.PropertyChanged += OnCacheItemStateChanged;

                            if (_isSummaryLog)
                            {
                                customLog.Message = String.Format("{0,-5} cache item added", symb);
                                _logger.Trace(customLog);
                            }
                            _cacheCollection.Add(symb, cacheItemValue);

                            if (ValidateInternationalCurrencySymbol(symb) || !isStreaming || (_isPolling && conflation != ConflationLevel.NoSpecification))
                            {
                                //metal.XAU= or SPIFFX:AUD=ILQD etc
                                pollingSnapshotList.Add(symb);
                            }
                            else
                            {
                                streamingSnapshotList.Add(symb);
                            }
                        }
                    }

                    if (pollingSnapshotList.Count > 0)
                    {
                        _logger.Debug(String.Format("Calling polling adapter for symbols {0}", String.Join(",", pollingSnapshotList.ToArray())));
                        // Sent without a request id, so the replies only trace and adjust no
                        // SnapMap.
                        GetSnapshotData(pollingSnapshotList);
                    }
                    if (streamingSnapshotList.Count > 0)
                    {
                        if (_afAdapter != null && _afAdapter.IsConnected)
                        {
                            if (_logger.IsDebugEnabled)
                            {
                                _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("Calling start streaming for symbols {0} with conflation = {1}", String.Join(",", streamingSnapshotList.ToArray()), conflation.ToString()));
                            }
                            // Started without a SnapMap, since this overload tracks no completion.
                            _afAdapter.StartStreaming(streamingSnapshotList, conflation, isStreaming);
                        }

                        if (_isQuoteCountingNeeded && !request.RequestParams.IsOptionChainRequest)
                        {
                            //Call snaptor counting adapter to do the symbol count in case of NBBO filters.
                            //Launching the counting request from a background thread
                            BackgroundWorker worker = new BackgroundWorker();
                            worker.DoWork += (sender, e) =>
                            {
                                var symbolList = e.Argument as List<string>;
                                if (symbolList != null && symbolList.Any())
                                {
                                    for (int index = 0; index < symbolList.Count; index = index + MaxPollingSymbolLimit)
                                    {
                                        int count = Math.Min(symbolList.Count - index, MaxPollingSymbolLimit);
                                        List<string> symbListChunk = symbolList.GetRange(index, count);
                                        Request<List<string>, bool> countingRequest = new Request<List<string>, bool>(symbListChunk);
                                        countingRequest.Invoke(_countingAdapter);
                                    }
                                }
                            };
                            worker.RunWorkerAsync(streamingSnapshotList.GetRange(0, streamingSnapshotList.Count));
                        }
                    }
                }
                request.InvokeComplete(quoteList);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Mirrors the QuoteResponse Unsubscribe step for step, except that the quote tool's Live
        /// Vol need is released first.
        /// </summary>
        public void Unsubscribe(Request<QuoteRequest, List<QuoteItem>> request)
        {
            lock (_quoteLockObject)
            {
                if (_finalized)
                {
                    return;
                }
                CustomLog customLog = null;
                if (_isSummaryLog)
                {
                    customLog = new CustomLog(TraceMasks.LogMask12);
                    customLog.MethodInfo = MethodBase.GetCurrentMethod();
                }

                try
                {
                    // The quote tool's Live Vol need is released for every listed symbol before the
                    // ref counts are checked; the option chain's need is kept.
                    foreach (string liveVolSymbol in request.RequestParams.SymbolList)
                    {
                        // Symbols are passed exactly as the caller wrote them, so the Live Vol
                        // entry is keyed by the caller's letter case. Null or empty symbols return
                        // early there and are rejected by the loop below.
                        SetLiveVolDataRequired("Quote", liveVolSymbol, false);
                    }
                    foreach (string symbol in request.RequestParams.SymbolList)
                    {
                        if (String.IsNullOrWhiteSpace(symbol))
                        {
                            _logger.Error(MethodBase.GetCurrentMethod(), "Symbol is null or empty");
                            return;
                        }

                        string symb = symbol.ToUpper();
                        if (!ValidateInternationalCurrencySymbol(symb))
                        {
                            SecurityCacheItem cacheItem = _cacheCollection[symb];
                            if (cacheItem == null)
                            {
                                _logger.Error(MethodBase.GetCurrentMethod(), "Attempt to Unsubscribe symbol not subscibed: " + symb);
                                continue;
                            }

                            if (cacheItem.RefCount > 0)
                            {
                                cacheItem.RemoveRef(request.RequestParams.Conflation);
                            }
                            if (_isPolling)
                            {
                                if (_afAdapter.IsConnected && request.RequestParams.Conflation == ConflationLevel.NoSpecification && cacheItem.NonConflationCount == 0)
                                {
                                    _afAdapter.StopStreaming(symb);
                                }
                                if (cacheItem.RefCount == 0)
                                {
                                    cacheItem.State = CacheItemState.Unsubscribed;
                                }
                                else if (cacheItem.NonConflationCount == 0)
                                {
                                    cacheItem.State = CacheItemState.StreamingSnapshot;
                                }
                            }
                            else if (cacheItem.RefCount == 0)
                            {
                                if (cacheItem.State == CacheItemState.NoSpecification)
                                {
                                    if (_isSummaryLog)
                                    {
                                        customLog.Message = String.Format("{0,-5} Adding Unsubscribe to queue conflation = {1}", symb, request.RequestParams.Conflation.ToString());
                                        _logger.Trace(customLog);
                                    }

                                    //Add to Action Queue to perform unsubscribe after subscribe action has been processed
                                    ActionRequest actionRequest = new ActionRequest { Action = StreamingActions.Unsubscribe, Conflation = request.RequestParams.Conflation };
                                    cacheItem.ActionQueue.Enqueue(actionRequest);
                                }
                                else
                                {
                                    StartUnsubscriptionTimer();
                                }
                            }
                            else if ((cacheItem.NormalConflationCount > 0 && cacheItem.NeedConflation != ConflationLevel.Normal) ||
                                    (cacheItem.OptionChainConflationCount > 0 && cacheItem.NeedConflation != ConflationLevel.OptionChain && cacheItem.NormalConflationCount == 0))
                            {
                                if (cacheItem.NonConflationCount == 0)
                                {
                                    if (cacheItem.State == CacheItemState.NoSpecification)
                                    {
                                        if (_isSummaryLog)
                                        {
                                            customLog.Message = String.Format("{0,-5} Adding Subscribe to queue conflation = {1}", symb, request.RequestParams.Conflation.ToString());
                                            _logger.Trace(customLog);
                                        }

                                        //Add to Action Queue to perform subscribe after the pending action has been processed
                                        ActionRequest actionRequest = new ActionRequest { Action = StreamingActions.Subscribe, IsStreaming = true, Conflation = request.RequestParams.Conflation };
                                        cacheItem.ActionQueue.Enqueue(actionRequest);
                                    }
                                    else
                                    {
                                        if (cacheItem.NormalConflationCount > 0)
                                        {
                                            _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling update conflation for symbol {0} with conflation = Normal", symb));
                                            UpdateConflation(cacheItem, ConflationLevel.Normal);
                                        }
                                        else
                                        {
                                            _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling update conflation for symbol {0} with conflation = OptionChain", symb));
                                            UpdateConflation(cacheItem, ConflationLevel.OptionChain);
                                        }
                                    }
                                }
                            }
                            cacheItem.PropertyChanged -= OnCacheItemStateChanged;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), ex);
                }
            }
        }

        /// <summary>
        /// Serves an option chain from the cache keyed by RequestKey, or starts or joins a single
        /// snap fetch for that key. A cached snapshot answers at once. Otherwise the request waits
        /// in _duplicateOptionSnapRequests, the first waiter triggers GetOptionChainSnap, and that
        /// call's callback answers every waiter.
        /// </summary>
        public void Subscribe(Request<OptionChainRequest, List<OptionLeg>> request)
        {
            try
            {
                // Checked before anything is cached or referenced, so a blank symbol changes no
                // state.
                if (String.IsNullOrWhiteSpace(request.RequestParams.RequestSymbol))
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), "Symbol is null or empty");
                    return;
                }
                // The upper-cased symbol is written back into the request parameters, so the
                // adapter and any later replay see it in upper case.
                request.RequestParams.RequestSymbol = request.RequestParams.RequestSymbol.ToUpper();
                string symbol = request.RequestParams.RequestSymbol;
                OptionTypes optionType = request.RequestParams.OptionType;
                string requestKey = request.RequestParams.RequestKey;
                bool isSnapSubscribe = false;

                // The option chain's Live Vol need is registered before the chain is looked up.
                // The feed is subscribed only if the symbol already has an entry in the quote
                // cache.
                SetLiveVolDataRequired("Option Chain", symbol, true);
                SessionData.Value.UpdateLastActivityTime();

                // The lookup is by RequestKey, not by symbol, so different request keys for one
                // symbol get separate cache entries.
                OptionsCacheItem cacheItem = _optionCacheCollection[requestKey];

                if (cacheItem == null)
                {
                    // A new entry is added without AddRef. An existing entry gains one reference
                    // for each further subscriber.
                    cacheItem = new OptionsCacheItem();

                    if (_isSummaryLog)
                    {
                        CustomLog customLog = new CustomLog(TraceMasks.LogMask12);
                        customLog.MethodInfo = MethodBase.GetCurrentMethod();
                        customLog.Message = string.Format("Adding new option cache item for symbol {0} optionType {1}", symbol, optionType);
                        _logger.Trace(customLog);
                    }

                    _optionCacheCollection.Add(requestKey, cacheItem);
                }
                else
                {
                    cacheItem.AddRef();
                }

                // Three cases. A filled chain in Snapshot state answers now. An empty chain, or a
                // filled chain in NoSpecification state, waits for a fetch. Any other state gets
                // no reply from this call.
                if (cacheItem.OptionChain.Count > 0 && cacheItem.State == CacheItemState.Snapshot)
                {
                    request.InvokeComplete(cacheItem.OptionChain);
                }
                else if (cacheItem.OptionChain.Count == 0 || (cacheItem.OptionChain.Count > 0 && cacheItem.State == CacheItemState.NoSpecification))
                {
                    //add to duplicate option snap requests cache
                    List<Request<OptionChainRequest, List<OptionLeg>>> requestList;
                    // An existing list means a fetch for this key is already under way or waiting
                    // for a connection, so this request only joins the list.
                    if (_duplicateOptionSnapRequests.TryGetValue(requestKey, out requestList))
                    {
                        // The list object is locked because Unsubscribe removes requests from it
                        // under the same lock.
                        lock (requestList)
                        {
                            requestList.Add(request);
                        }

                        _duplicateOptionSnapRequests[requestKey] = requestList;
                    }
                    else
                    {
                        _duplicateOptionSnapRequests.Add(requestKey, new List<Request<OptionChainRequest, List<OptionLeg>>> { request });
                        // Only the request that creates the list starts a fetch.
                        isSnapSubscribe = true;
                    }
                }

                // If the adapter is not connected, the list stays in place.
                // ProcessOptionSnapRequestQueue fetches it when a Connect message arrives and the
                // option cache holds entries.
                if (isSnapSubscribe && _afAdapter != null && _afAdapter.IsConnected)
                {
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling GetOptionChainSnap to get option snap for symbol {0} optionType {1}", symbol, optionType));

                    // While the entry is Inflight, a later request joins the waiting list only if
                    // the cached chain is empty.
                    cacheItem.State = CacheItemState.Inflight;

                    // The callback receives the request key and reads the cache entry again,
                    // because references may have changed during the download.
                    _afAdapter.GetOptionChainSnap(request.RequestParams, delegate(string reqKey)
                    {
                        OptionsCacheItem cachedItem = _optionCacheCollection[reqKey];
                        // Every subscriber left during the download, so the chain is discarded and
                        // no waiter is answered. The key's list is still removed below.
                        if (cachedItem.RefCount == 0)
                        {
                            // Someone has unsubscribed while the snap data was downloading - clear the cached chain
                            cachedItem.OptionChain.Clear();
                            cachedItem.OptionRoots.Clear();
                            cachedItem.State = CacheItemState.Unsubscribed;
                        }
                        else
                        {
                            cachedItem.State = CacheItemState.Snapshot;
                            List<OptionLeg> optionChain = _optionCacheCollection[reqKey].OptionChain;
                            //invoke response handlers for any duplicate requests that were made while this request was downloading
                            List<Request<OptionChainRequest, List<OptionLeg>>> requestList;
                            // Every waiter, including the request that started the fetch, receives
                            // the same OptionChain list object.
                            if (_duplicateOptionSnapRequests.TryGetValue(reqKey, out requestList))
                            {
                                lock (requestList)
                                {
                                    foreach (Request<OptionChainRequest, List<OptionLeg>> req in requestList)
                                    {
                                        req.InvokeComplete(optionChain);
                                    }
                                }
                            }
                        }
                        //remove from duplicate option snap requests cache since we are done processing it
                        _duplicateOptionSnapRequests.Remove(reqKey);
                        if (_isSummaryLog)
                        {
                            CustomLog customLog = new CustomLog(TraceMasks.LogMask12);
                            customLog.MethodInfo = MethodBase.GetCurrentMethod();
                            customLog.Message = string.Format("Option chain snap response complete for requestKey {0}", reqKey);
                            _logger.Trace(customLog);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Withdraws the request from any pending fetch and drops one reference. The key's waiting
        /// list is deleted once it is empty. At zero references the cache entry is emptied and
        /// marked Unsubscribed but kept, so the next Subscribe for the key fetches again.
        /// </summary>
        public void Unsubscribe(Request<OptionChainRequest, List<OptionLeg>> request)
        {
            if (String.IsNullOrWhiteSpace(request.RequestParams.RequestSymbol))
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Symbol is null or empty");
                return;
            }

            string symbol = request.RequestParams.RequestSymbol.ToUpper();
            OptionTypes optionType = request.RequestParams.OptionType;
            string requestKey = request.RequestParams.RequestKey;

            //remove from duplicate cache
            List<Request<OptionChainRequest, List<OptionLeg>>> dupReqList;
            if (_duplicateOptionSnapRequests != null && _duplicateOptionSnapRequests.TryGetValue(requestKey, out dupReqList))
            {
                lock (dupReqList)
                {
                    if (dupReqList != null && dupReqList.Any())
                    {
                        dupReqList.Remove(request);
                    }
                    if (dupReqList != null && dupReqList.Count == 0)
                    {
                        // With no waiters left, the key's list is dropped, so the next Subscribe
                        // for this key starts a fetch of its own.
                        _duplicateOptionSnapRequests.Remove(requestKey);
                    }
                }
            }

            //clear cached option chain
            OptionsCacheItem optionCacheItem;
            if (_optionCacheCollection != null && _optionCacheCollection.TryGetValue(requestKey, out optionCacheItem) && optionCacheItem != null)
            {
                if (optionCacheItem.RefCount > 0)
                {
                    optionCacheItem.RemoveRef();
                }

                // At zero references, the chain and roots are cleared and the entry stays in the
                // cache as Unsubscribed.
                if (optionCacheItem.RefCount == 0)
                {
                    optionCacheItem.OptionChain.Clear();
                    optionCacheItem.OptionRoots.Clear();
                    optionCacheItem.State = CacheItemState.Unsubscribed;
                    if (_isSummaryLog)
                    {
                        CustomLog customLog = new CustomLog(TraceMasks.LogMask12);
                        customLog.MethodInfo = MethodBase.GetCurrentMethod();
                        customLog.Message = string.Format("Option chain cache cleared for symbol {0} optionType {1}", symbol, optionType);
                        _logger.Trace(customLog);
                    }
                }
            }
        }

        /// <summary>
        /// Serves filter results for a symbol from the filter cache. A Streaming entry answers at
        /// once. An entry in NoSpecification state queues the request; the first queued request
        /// calls SubscribeFilters, and OnFilterSubscriptionResponseReceived answers the whole
        /// queue. Any other state gets no reply from this call.
        /// </summary>
        public void Subscribe(Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>> request)
        {
            try
            {
                // The block count comes from this request. On a cache hit, the entry keeps the
                // RecordBlocks stored by the subscriber that created it.
                int blocks = request.RequestParams.RequestBlocks;

                ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>> responseWrapper = null;

                string symbol = request.RequestParams.RequestSymbol;
                bool isSnapSubscribe = false;

                if (String.IsNullOrWhiteSpace(symbol))
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), "Filter symbol is null or empty");
                    return;
                }

                symbol = symbol.ToUpper();

                FilterCacheItem cacheItem;

                if (!_filterCacheCollection.TryGetValue(symbol, out cacheItem))
                {
                    // RecordBlocks is stored so that SubscribeAll can resubscribe later with the
                    // same block count.
                    cacheItem = new FilterCacheItem { RecordBlocks = request.RequestParams.RequestBlocks };
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Adding new filter cache item for symbol {0}", symbol));
                    _filterCacheCollection.Add(symbol, cacheItem);
                }
                else
                {
                    cacheItem.AddRef();
                }

                if (cacheItem.State == CacheItemState.Streaming)
                {
                    // ReadOnlyObservableCollection wraps the cache's FilterItems rather than
                    // copying them, so later changes to the cached items show through to the
                    // caller.
                    responseWrapper = new ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>(null);
                    responseWrapper.Response = new ReadOnlyObservableCollection<FilterQuoteItem>(cacheItem.FilterItems);
                    // An invalid symbol still gets a reply, with Error status and a message that
                    // names the symbol.
                    if (cacheItem.IsValidSymbol)
                    {
                        responseWrapper.Status = ResponseStatusCode.Success;
                    }
                    else
                    {
                        responseWrapper.Status = ResponseStatusCode.Error;
                        responseWrapper.ErrorMessage = string.Format("{0} - {1}", INVALIDFILTERSYMBOL, symbol);
                        _logger.Error(MethodBase.GetCurrentMethod(), responseWrapper.ErrorMessage);
                    }
                    request.InvokeComplete(responseWrapper);
                }
                else if (cacheItem.State == CacheItemState.NoSpecification)
                {
                    //add to duplicate filter requests cache
                    List<Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>> requestList;
                    if (_duplicateFiltersRequests.TryGetValue(symbol, out requestList))
                    {
                        requestList.Add(request);
                        _duplicateFiltersRequests[symbol] = requestList;
                    }
                    else
                    {
                        _duplicateFiltersRequests.Add(symbol, new List<Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>> { request });
                        isSnapSubscribe = true;
                    }
                }

                // Without a connection, the queued request waits. ProcessFiltersRequestQueue sends
                // SubscribeFilters again when a Connect message arrives.
                if (isSnapSubscribe && _afAdapter != null && _afAdapter.IsConnected)
                {
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling GetFilters for symbol {0}", symbol));
                    _afAdapter.SubscribeFilters(symbol, blocks, OnFilterSubscriptionResponseReceived);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Drops one reference. At zero, the adapter subscription is cancelled if connected, the
        /// items are cleared, and both the waiting list and the cache entry are removed, so a later
        /// Subscribe starts from a fresh entry.
        /// </summary>
        public void Unsubscribe(Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>> request)
        {
            string symb = request.RequestParams.RequestSymbol;
            // UnsubscribeFilters receives this request's block count, not the RecordBlocks stored
            // on the entry.
            int rb = request.RequestParams.RequestBlocks;

            if (String.IsNullOrWhiteSpace(symb))
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Filter symbol is null or empty");
                return;
            }
            symb = symb.ToUpper();
            //remove from duplicate filters cache
            List<Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>> requestList;
            if (_duplicateFiltersRequests.TryGetValue(symb, out requestList) && requestList != null && requestList.Any())
            {
                requestList.Remove(request);
            }

            FilterCacheItem cacheItem = null;

            if (_filterCacheCollection.TryGetValue(symb, out cacheItem) && cacheItem != null)
            {
                if (cacheItem.RefCount > 0)
                {
                    cacheItem.RemoveRef();
                }

                if (cacheItem.RefCount == 0)
                {
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Clearing filters for symbol {0}", symb));

                    if (_afAdapter != null && _afAdapter.IsConnected)
                    {
                        _afAdapter.UnsubscribeFilters(symb, rb);
                    }

                    // Cleared even when disconnected. Callers holding the read-only wrapper then
                    // see an empty collection.
                    cacheItem.FilterItems.Clear();
                    if (_duplicateFiltersRequests.ContainsKey(symb))
                    {
                        _duplicateFiltersRequests.Remove(symb);
                    }

                    _filterCacheCollection.Remove(symb);
                }
            }
        }

        /// <summary>
        /// Set only by ConnectionStateSubject messages from the quotes source.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// 500 unless the OptionChainChunking setting replaces it. SubscribeAll compares the size
        /// of the OptionChain group against it.
        /// </summary>
        public int OptionRequestLimit
        {
            get { return _optionRequestLimit; }
        }

        /// <summary>
        ///     Manage whether or not to turn on subscription of Live Vol data.  Use this method to specify that
        ///     LiveVol data is needed for the specified symbol and tool.  May be called multiple times and will figure out
        ///     whether or not to subscribe based on whether any references are out there.
        /// </summary>
        /// <param name="toolName"></param>
        /// <param name="symbol"></param>
        /// <param name="required"></param>
        public void SetLiveVolDataRequired(string toolName, string symbol, bool required)
        {
            // Null or empty symbols are ignored before the tool name is checked, so an unknown
            // tool name with an empty symbol does not throw.
            if (String.IsNullOrEmpty(symbol)) return;

            // Only "Quote" and "Option Chain" are accepted, and those are the exact strings the
            // callers in this class pass. Any other name throws ArgumentOutOfRangeException.
            switch (toolName)
            {
                case "Quote":
                    _liveVolSubscriptions.SetLiveVolNeededForQuote(symbol, required);
                    break;
                case "Option Chain":
                    _liveVolSubscriptions.SetLiveVolNeededForOptionChain(symbol, required);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("toolName", "ToolName was not defined.");
            }


            // The decision uses both tools' needs together. Example: the option chain still needs
            // the feed while the quote tool turns its need off. IsLiveVolNeeded stays true, and
            // SubscribeCacheItemToLiveVolData returns early because the item is already
            // subscribed.
            if (_liveVolSubscriptions.IsLiveVolNeeded(symbol))
            {
                SubscribeCacheItemToLiveVolData(symbol);
            }
            else
            {
                UnSubscribeCacheItemToLiveVolData(symbol);
            }
        }

        /// <summary>
        /// Every call adds a reference, including the call that creates the entry. Only the
        /// creating call starts streaming, and only if the adapter is connected. SubscribeAll later
        /// restarts entries whose state is NoSpecification or StreamingSnapshot.
        /// </summary>
        public void Subscribe(Request<string, DepthOfBook> request)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(request.RequestParams))
                {
                    string symb = request.RequestParams.ToUpper();
                    DepthOfBookCacheItem cacheItem = null;
                    if (!_depthOfBookCacheCollection.TryGetValue(symb, out cacheItem))
                    {
                        DepthOfBook depthOfBook = new DepthOfBook(symb);
                        cacheItem = new DepthOfBookCacheItem(depthOfBook);
                        _depthOfBookCacheCollection.Add(symb, cacheItem);

                        if (_afAdapter != null && _afAdapter.IsConnected)
                        {
                            _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("Streaming depth of book request for symbols {0} ", symb));
                            _afAdapter.StartDepthOfBookStreaming(new List<string> { symb });
                        }
                    }

                    cacheItem.AddRef();
                    // The caller receives the cached DepthOfBook object that all subscribers of
                    // the symbol share.
                    request.InvokeComplete(cacheItem.DepthOfBookData);
                }
                else
                {
                    // A blank symbol is logged at debug level and gets no reply.
                    _logger.Debug(MethodBase.GetCurrentMethod(), "No symbol to stream");
                }

            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Stops streaming and removes the entry only when the last reference goes while the
        /// adapter is connected. Otherwise the entry stays in the cache, possibly with zero
        /// references.
        /// </summary>
        public void Unsubscribe(Request<string, DepthOfBook> request)
        {
            try
            {
                string symb = request.RequestParams;
                if (!String.IsNullOrWhiteSpace(symb))
                {
                    DepthOfBookCacheItem cacheItem = null;

                    symb = symb.ToUpper();

                    if (_depthOfBookCacheCollection.TryGetValue(symb, out cacheItem))
                    {
                        if (cacheItem.RefCount > 0)
                        {
                            cacheItem.RemoveRef();
                        }

                        if (_afAdapter.IsConnected && cacheItem.RefCount == 0)
                        {
                            _afAdapter.StopDepthOfBookStreaming(symb, cacheItem.Cookie);
                            _depthOfBookCacheCollection.Remove(symb);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        #endregion

        #region IInitialization Members
        /// <summary>
        /// the system calls this method when closing the FA
        /// </summary>
        public void FinalizeService()
        {
            try
            {
                // Set first, so quote Unsubscribe calls and the Disconnect message handler see the
                // shutdown. The handler then skips UpdateFrequency, which reads _afAdapter, and
                // _afAdapter is set to null below.
                _finalized = true;
                _logger.Debug(MethodBase.GetCurrentMethod(), "Disposing quote service");

                //Unsubscribing from GlobalPreferences events
                GlobalPreferences.Value.PropertyChanged -= OnGlobalPreferencesPropertyChanged;

                // The timers are disposed and then set to null, so the Start and Stop timer
                // helpers become no-ops afterwards.
                _unSubscriptionTimer.Dispose();
                _refreshTimer.Dispose();
                _refreshTimer = null;
                _unSubscriptionTimer = null;
                _afAdapter.Finalize();
                _afAdapter = null;
                _pollingAdapter = null;
                _countingAdapter = null;
                _dalbebexAdapter = null;
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// here we create the needed objects, initialize connection and listen to the user status
        /// </summary>
        public bool Initialize(ConfigurationDictionary properties)
        {
            try
            {
                // Cleared so that a service finalized earlier accepts quote Unsubscribe calls
                // again once re-initialized.
                _finalized = false;
                _logger.Debug(MethodBase.GetCurrentMethod(), "Initializing quote service");

                // The initial mode comes from the preference alone. UpdateFrequency later also
                // takes the adapter connection into account.
                _isPolling = (String.IsNullOrEmpty(GlobalPreferences.Value.DefaultFrequency) || !(GlobalPreferences.Value.DefaultFrequency.Equals(UPDATEFREQUENCY_1MIN))) ? false : true;

                //Subscribing for GlobalPreferences events to switch between streaming and polling
                GlobalPreferences.Value.PropertyChanged += OnGlobalPreferencesPropertyChanged;
                // The adapter is given the four caches this service owns and works on the same
                // entries this class reads.
                _afAdapter = new ActivFinancialAdapter(_cacheCollection, _optionCacheCollection, _depthOfBookCacheCollection, _filterCacheCollection);

                _pollingAdapter = new BellenorAdapter(Configuration.Value, _logger, _cacheCollection);
                _countingAdapter = new BellenorCountingAdapter(Configuration.Value, _logger);
                _dalbebexAdapter = new DalbebexAdapter(Configuration.Value, _logger);

                // Both timers start disabled, with -1 as due time and period. StartRefreshTimer
                // and StartUnsubscriptionTimer arm them.
                _unSubscriptionTimer = new Timer(UnSubscriptionTimerTick, this, -1, -1);
                _refreshTimer = new Timer(RefreshTimerTick, this, -1, -1);

                // Connect is attempted only after the adapter initializes successfully. If it
                // fails, only an error is logged and this method carries on.
                if (_afAdapter.Initialize())
                {
                    _afAdapter.Connect();
                }
                else
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), "Error initializing streaming adapter");
                }

                // A missing section or key keeps the defaults: limit 500 and counting on. A value
                // Convert cannot parse throws; the catch logs it, and the conflation message
                // subscription below is then skipped.
                ConfigurationDictionary activSection = Configuration.Value.GetDictionary("ActivFinancial");
                string value;
                if (activSection != null)
                {
                    if (activSection.TryGetValue("OptionChainChunking", out value) && !String.IsNullOrEmpty(value))
                    {
                        _optionRequestLimit = Convert.ToInt32(value);
                    }

                    if (activSection.TryGetValue("isSnaptorCountingRequired", out value) && !String.IsNullOrEmpty(value))
                    {
                        _isQuoteCountingNeeded = Convert.ToBoolean(value);
                    }
                }

                // A conflation rate change rebuilds every stream. All streams are dropped, the
                // adapter reloads its conflation settings, positive rates from the message
                // override the intervals, and SubscribeAll restarts eligible symbols. A rate of
                // zero or less leaves that interval unchanged.
                MessagingService<ConflationRateSubject>.Instance.Subscribe(subject =>
                {
                    UnSubscribeAll();
                    SetConflationValuesFromPreferences();
                    if (subject.TradeConflationRate > 0)
                    {
                        _afAdapter.NormalConflationInterval = subject.TradeConflationRate;
                    }

                    if (subject.OptionChainConflationRate > 0)
                    {
                        _afAdapter.OptionChainConflationInterval = subject.OptionChainConflationRate;
                    }

                    if (subject.DepthOfBookConflationRate > 0)
                    {
                        _afAdapter.DepthOfBookConflationInterval = subject.DepthOfBookConflationRate;
                    }

                    SubscribeAll();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
            // Returns true even when a step above threw; failures show only in the log.
            return true;
        }
        #endregion

        #region IMessageListener Members    
        /// <summary>
        ///     this method is defined in the IMessagingListener interface. it subscribe to the following type of messages
        ///     <list type="bullet">
        ///         <item>
        ///             <description>
        ///                 Application state - this message indicates the application session was extended
        ///             </description>
        ///         </item>
        ///         <item>
        ///             <description>
        ///                 Streaming state - this message indicates that updates are paused or resumed
        ///             </description>
        ///         </item>
        ///         <item>
        ///             <description>
        ///                 Connection status of user - this message indicate the connection status for the user (i.e.
        ///                 Connected / Disconnected)
        ///             </description>
        ///         </item>
        ///     </list>
        /// </summary>
        public void Subscribe()
        {
            //Component Factory construction
            ClassFactory.Container.SatisfyImportsOnce(this);

            //Message Subscription
            MessagingService<ApplicationStateSubject>.Instance.Subscribe(subject =>
                                                                         {
                                                                             // Extending the session initializes and connects the
                                                                             // streaming adapter again.
                                                                             if (ApplicationStateSubject.AppSessionExtend == subject)
                                                                             {
                                                                                 Reconnect();
                                                                             }
                                                                         });
            MessagingService<StreamingStateSubject>.Instance.Subscribe(subject =>
                                                                       {
                                                                           // Pause and resume arrive as one subject. The flag
                                                                           // also stops OnCacheItemStateChanged from processing
                                                                           // queued actions while paused.
                                                                           _isStreamingPause = (subject == StreamingStateSubject.Pause);
                                                                           StartStopUpdates(_isStreamingPause);
                                                                       });

            MessagingService<ConnectionStateSubject>.Instance.Subscribe(subject =>
                                                                        {
                                                                            // Only connection changes for the quotes source
                                                                            // matter here.
                                                                            if (subject.Source == ConnectionSource.Quotes)
                                                                            {
                                                                                if (ConnectionState.Connect == subject.State)
                                                                                {
                                                                                    // On connect, UpdateFrequency decides the mode
                                                                                    // again, switching to streaming and resubscribing
                                                                                    // everything unless the preference selects 1-minute
                                                                                    // polling. After that, any option chain or filter
                                                                                    // fetch that was waiting for the connection is sent.
                                                                                    IsConnected = true;
                                                                                    UpdateFrequency();
                                                                                    if (_optionCacheCollection.Count > 0)
                                                                                    {
                                                                                        ProcessOptionSnapRequestQueue();
                                                                                    }
                                                                                    if (_filterCacheCollection.Count > 0)
                                                                                    {
                                                                                        ProcessFiltersRequestQueue();
                                                                                    }
                                                                                }
                                                                                else if (ConnectionState.Disconnect == subject.State)
                                                                                {
                                                                                    // On disconnect, a running service re-evaluates the
                                                                                    // mode, which selects polling while the adapter
                                                                                    // reports itself disconnected. During shutdown
                                                                                    // _afAdapter may already be null, so referenced
                                                                                    // Streaming or NoSpecification quote items are
                                                                                    // instead marked StreamingSnapshot directly.
                                                                                    IsConnected = false;
                                                                                    if (!_finalized)
                                                                                    {
                                                                                        UpdateFrequency();
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        //mark streaming cache items as streaming snapshot as we could loose updates while disconnected
                                                                                        IEnumerable<string> streamingSymbolList = _cacheCollection.Values.Where(cacheItem => (cacheItem.State == CacheItemState.Streaming || cacheItem.State == CacheItemState.NoSpecification) && cacheItem.RefCount > 0).Select(cacheItem => cacheItem.QuoteItem.Symbol);
                                                                                        foreach (string symbol in streamingSymbolList)
                                                                                        {
                                                                                            _cacheCollection[symbol].State = CacheItemState.StreamingSnapshot;
                                                                                        }
                                                                                        _logger.Debug(MethodBase.GetCurrentMethod(), "Disconnected as part of app shutdown");
                                                                                    }
                                                                                }
                                                                            }
                                                                        });
        }

        /// <summary>
        ///     this method need to be defined as part of the IMessagingListener interface but we not use it as we
        ///     unsubscribe to the message after there is no interest (for exampe, after close of application)
        /// </summary>
        public void Unsubscribe()
        {
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Same initialize-then-connect sequence as Initialize, used when the session is extended.
        /// </summary>
        private void Reconnect()
        {
            if (_afAdapter.Initialize())
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), "Reconnecting streaming server");
                _afAdapter.Connect();
            }
            else
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error initializing streaming adapter");
            }
        }

        /// <summary>
        /// Drops all streaming subscriptions, marking referenced streaming items StreamingSnapshot,
        /// before disconnecting the adapter.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                UnSubscribeAll();
                _logger.Debug(MethodBase.GetCurrentMethod(), "Disconnecting Streaming server");
                _afAdapter.Disconnect();
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        private void StartRefreshTimer()
        {
            if (_refreshTimer != null)
            {
                // First tick after 60 seconds, then one every 60 seconds.
                _refreshTimer.Change(60000, 60000);
            }
        }

        private void StopRefreshTimer()
        {
            if (_refreshTimer != null)
            {
                // Passing -1 for both values disables the timer without disposing it, so it can be
                // armed again.
                _refreshTimer.Change(-1, -1);
            }
        }

        private void StartUnsubscriptionTimer()
        {
            if (_unSubscriptionTimer != null)
            {
                // One-shot: fires once, 10 seconds from now. Each call restarts the countdown, so
                // several unsubscribes within 10 seconds of each other lead to a single tick.
                _unSubscriptionTimer.Change(10000, -1);
            }
        }

        private void StopUnsubscriptionTimer()
        {
            if (_unSubscriptionTimer != null)
            {
                _unSubscriptionTimer.Change(-1, -1);
            }
        }

        /// <summary>
        /// Sends the symbols to the polling adapter as one request per chunk of at most 50. A
        /// requestId of 0 means no SnapMap. Otherwise each reply subtracts its chunk size from that
        /// map's PollingPendingCount. Example: 120 symbols with id 3 become three requests of 50,
        /// 50 and 20, all carrying id 3.
        /// </summary>
        private void GetSnapshotData(List<string> symbols, long requestId = 0)
        {
            if (symbols.Count > 0)
            {
                //create chunks of symbol snap requests
                for (int index = 0; index < symbols.Count; index = index + MaxPollingSymbolLimit)
                {
                    // Chunk length is the remaining count capped at MaxPollingSymbolLimit. At
                    // index 100 of 120 it is 20.
                    List<string> symbRequestList = symbols.GetRange(index, (((symbols.Count - index) > MaxPollingSymbolLimit) ? (MaxPollingSymbolLimit) : (symbols.Count - index)));
                    PollingRequest pollingRequest = new PollingRequest { RequestId = requestId, SymbolList = symbRequestList };
                    Request<PollingRequest, List<QuoteItem>> request = new Request<PollingRequest, List<QuoteItem>>(pollingRequest,
                        delegate(Response<PollingRequest, List<QuoteItem>> response)
                        {
                            if (response.Result != null && _isSummaryLog)
                            {
                                CustomLog customLog = new CustomLog(TraceMasks.LogMask12);
                                customLog.MethodInfo = MethodBase.GetCurrentMethod();
                                customLog.Message = string.Format("Polling response complete for symbols {0}", String.Join(",", symbRequestList.ToArray()));
                                _logger.Trace(customLog);
                            }

                            // A reply whose map has already been removed, because its response
                            // completed, finds nothing and changes nothing.
                            if (response.Params.RequestId != 0)
                            {
                                SnapMap map;

                                if (_snapRequestIdMap.TryGetValue(response.Params.RequestId, out map))
                                {
                                    // The map object itself is the lock here, so replies for
                                    // different chunks of one map subtract one at a time.
                                    lock (map)
                                    {
                                        map.PollingPendingCount -= response.Params.SymbolList.Count;

                                        if ((map.PollingPendingCount == 0) && (map.StreamingPendingCount == 0))
                                            map.Response.RequestComplete = true;
                                    }
                                }
                            }
                        });
                    request.Invoke(_pollingAdapter);
                }
            }
        }

        private void UpdateConflation(SecurityCacheItem cacheItem, ConflationLevel conflation)
        {
            // The stream is already active .. start the process of updating the conflation for this symbol.  Note that 
            // all requests for conflation updates are queued through the streaming adapter rather than being performed
            // immediately.
            CustomLog customLog = new CustomLog(TraceMasks.LogMask12);
            customLog.MethodInfo = MethodBase.GetCurrentMethod();

            // Does nothing when the streaming adapter is missing or disconnected. NeedConflation
            // and State then stay unchanged.
            if (_afAdapter != null && _afAdapter.IsConnected)
            {
                if (_isSummaryLog)
                {
                    customLog.Message = String.Format("{0,-5}: current conflation = {1} , current cookie = {2}", cacheItem.QuoteItem.Symbol, cacheItem.NeedConflation.ToString(), cacheItem.Cookie.ToString());
                    _logger.Trace(customLog);
                }

                // Items started in a batch, which SubscribeAll marks with IsPartOfMultiple, are
                // stopped and restarted on their own at the new conflation. They are then marked
                // single, so later changes take the in-place path below.
                if (cacheItem.IsPartOfMultiple)
                {
                    cacheItem.State = CacheItemState.Inflight;
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling stop streaming for symbol {0}", cacheItem.QuoteItem.Symbol));
                    _afAdapter.StopStreaming(cacheItem.QuoteItem.Symbol);
                    cacheItem.NeedConflation = conflation;
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling start streaming for symbol {0}", cacheItem.QuoteItem.Symbol));
                    _afAdapter.StartStreaming(cacheItem.QuoteItem.Symbol, conflation);
                    cacheItem.IsPartOfMultiple = false;
                }
                else
                {
                    // A single item is marked Inflight and given its new NeedConflation now. The
                    // adapter call itself runs on a pool thread.
                    cacheItem.State = CacheItemState.Inflight;
                    cacheItem.NeedConflation = conflation;
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling streaming adapter update conflation for symbol {0}", cacheItem.QuoteItem.Symbol));

                    var updateConflation = new UpdateConflationParams();
                    updateConflation.cacheItem = cacheItem;
                    updateConflation.conflation = conflation;
                    // The struct is boxed as the work item's state. The callback reads the item's
                    // Cookie when it runs, not at the moment it is queued.
                    ThreadPool.QueueUserWorkItem(UpdateConfationThreadCallBack, updateConflation);
                }

                if (_isSummaryLog)
                {
                    customLog.Message = String.Format("{0,-5}: new conflation = {1} , new cookie = {2}", cacheItem.QuoteItem.Symbol, cacheItem.NeedConflation.ToString(), cacheItem.Cookie.ToString());
                    _logger.Trace(customLog);
                }
            }
        }

        /// <summary>
        /// Runs on a ThreadPool thread. It unboxes the parameters and asks the adapter to change
        /// the stream identified by the symbol and the item's current cookie.
        /// </summary>
        private void UpdateConfationThreadCallBack(object state)
        {
            UpdateConflationParams updateConflation = (UpdateConflationParams)state;
            _afAdapter.UpdateConflation(updateConflation.cacheItem.QuoteItem.Symbol, updateConflation.cacheItem.Cookie, updateConflation.conflation);
        }

        /// <summary>
        /// Does nothing while disconnected. Otherwise, referenced items that are Streaming or
        /// NoSpecification are first marked StreamingSnapshot, so SubscribeAll and the refresh
        /// timer pick them up again, and then the adapter drops every stream.
        /// </summary>
        private void UnSubscribeAll()
        {
            if (_afAdapter.IsConnected)
            {
                //first mark these cacheitems in the streaming state (as the streaming adapter will unsubscribe immediately, otherwise we want to complete the snap)
                IEnumerable<string> streamingSymbolList = _cacheCollection.Values.Where(cacheItem => (cacheItem.State == CacheItemState.Streaming || cacheItem.State == CacheItemState.NoSpecification) && cacheItem.RefCount > 0).Select(cacheItem => cacheItem.QuoteItem.Symbol);
                foreach (string symbol in streamingSymbolList)
                {
                    _cacheCollection[symbol].State = CacheItemState.StreamingSnapshot;
                }
                _logger.Debug(MethodBase.GetCurrentMethod(), "Calling UnSubscribeAll on streaming adapter");
                _afAdapter.UnSubscribeAll();
                UnSubscribeCacheItemsToLiveVolData(streamingSymbolList);
            }
        }

        /// <summary>
        /// Restarts streaming after a full unsubscribe or a resume, in three passes. First, each
        /// open SnapMap's streaming symbols restart with their map. Next, the remaining eligible
        /// quote items start in one batch per conflation level. Last, depth-of-book and filter
        /// subscriptions are renewed. Every started quote item is marked Inflight and
        /// IsPartOfMultiple.
        /// </summary>
        private void SubscribeAll()
        {
            if (_afAdapter != null && _afAdapter.IsConnected)
            {
                List<string> symbolsSubscribed = new List<string>();

                //call map subscribe for each snap map
                foreach (SnapMap map in _snapRequestIdMap.Values)
                {
                    if (map.StreamingSymbolList.Count > 0)
                    {
                        foreach (string symb in map.StreamingSymbolList)
                        {
                            _cacheCollection[symb].State = CacheItemState.Inflight;
                            _cacheCollection[symb].IsPartOfMultiple = true;
                        }

                        _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("Calling start streaming for snapmap symbols {0} with conflation = {1}", String.Join(",", map.StreamingSymbolList.ToArray()), map.Conflation.ToString()));
                        _afAdapter.StartStreaming(map.StreamingSymbolList, map.Conflation, true, 0, map);
                        // Recorded so that the per-level pass below does not start these symbols a
                        // second time.
                        symbolsSubscribed.AddRange(map.StreamingSymbolList);
                    }
                }

                //call subscribe for all other symbols that can be subscribed as eligibile symbols (Conflation level => symbollist)
                Array values = Enum.GetValues(typeof(ConflationLevel));
                // Enum.GetValues yields every ConflationLevel, so each level gets at most one
                // StartStreaming call.
                foreach (ConflationLevel level in values)
                {
                    // Eligible items: not restarted through a map above, in Snapshot,
                    // StreamingSnapshot or NoSpecification state, at this level, wanting
                    // streaming, referenced, and not currency symbols.
                    List<string> symbolList = _cacheCollection.Values.Where(cacheItem => !symbolsSubscribed.Contains(cacheItem.QuoteItem.Symbol) && (cacheItem.State == CacheItemState.Snapshot || cacheItem.State == CacheItemState.StreamingSnapshot || cacheItem.State == CacheItemState.NoSpecification) && (cacheItem.NeedConflation == level && cacheItem.NeedStreaming && cacheItem.RefCount > 0) && !ValidateInternationalCurrencySymbol(cacheItem.QuoteItem.Symbol)).Select(cacheItem => cacheItem.QuoteItem.Symbol).ToList();
                    if (symbolList.Count > 0)
                    {
                        // Example: with the default limit of 500, 600 eligible OptionChain symbols
                        // are not streamed at all, and all 600 are left StreamingSnapshot. A group
                        // of 500 or fewer is streamed in one call.
                        if (level == ConflationLevel.OptionChain && symbolList.Count > OptionRequestLimit)
                        {
                            foreach (string symb in symbolList)
                            {
                                _cacheCollection[symb].State = CacheItemState.StreamingSnapshot;
                            }
                            _logger.Info(MethodBase.GetCurrentMethod(), string.Format("To many Option Symbols, setting to StreamingSnapshot for {0} symbols", symbolList.Count()));
                        }
                        else
                        {
                            foreach (string symb in symbolList)
                            {
                                _cacheCollection[symb].State = CacheItemState.Inflight;
                                _cacheCollection[symb].IsPartOfMultiple = true;
                            }

                            _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("Calling start streaming for symbols {0} with conflation = {1}", String.Join(",", symbolList.ToArray()), level.ToString()));
                            _afAdapter.StartStreaming(symbolList, level);
                        }
                    }
                }

                //get only streaming symbols for depth of book
                List<string> depthOfBookList = _depthOfBookCacheCollection.Values.Where(cacheItem => (cacheItem.State == CacheItemState.NoSpecification || cacheItem.State == CacheItemState.StreamingSnapshot)).Select(cacheItem => cacheItem.DepthOfBookData.Symbol).ToList();
                // Depth-of-book entries in NoSpecification or StreamingSnapshot state are
                // restarted in one call, whatever their reference count.
                if (depthOfBookList.Count() > 0)
                {
                    _afAdapter.StartDepthOfBookStreaming(depthOfBookList);
                }


                // Filters are resubscribed only from StreamingSnapshot, using the block count
                // stored when each entry was created.
                List<FilterRequest> filterSymbolList = _filterCacheCollection.Where(cacheItem => cacheItem.Value.State == CacheItemState.StreamingSnapshot).Select(cacheItem => new FilterRequest { RequestSymbol = cacheItem.Key, RequestBlocks = cacheItem.Value.RecordBlocks }).ToList();
                foreach (FilterRequest filterRequest in filterSymbolList)
                {
                    _afAdapter.SubscribeFilters(filterRequest.RequestSymbol, filterRequest.RequestBlocks, OnFilterSubscriptionResponseReceived);
                }
            }
        }

        /// <summary>
        /// Currency-style symbols are always polled and never ref-counted. A symbol qualifies if it
        /// contains ':' or matches CurrencyRegex. Null or empty input gives false.
        /// </summary>
        private bool ValidateInternationalCurrencySymbol(string symbol)
        {
            //Checking whether it is an international currency symbol or not
            return (!string.IsNullOrEmpty(symbol) && symbol.Contains(":")) ||
                   (!string.IsNullOrEmpty(symbol) && Regex.Match(symbol, CurrencyRegex).Success);
        }

        /// <summary>
        /// Runs on a timer thread 10 seconds after the most recent StartUnsubscriptionTimer call.
        /// It takes items with no references that still want streaming and are Streaming or
        /// Snapshot. When connected they go Inflight and are stopped in one call; when disconnected
        /// they are only marked Unsubscribed. Items that regained references before the tick are
        /// skipped.
        /// </summary>
        private void UnSubscriptionTimerTick(Object state)
        {
            //get all cache items with ref count = 0
            List<string> unSubscriptionList = _cacheCollection.Values.Where(cacheItem => cacheItem.RefCount == 0 && cacheItem.NeedStreaming && ((cacheItem.State == CacheItemState.Streaming || cacheItem.State == CacheItemState.Snapshot) && !ValidateInternationalCurrencySymbol(cacheItem.QuoteItem.Symbol))).Select(cacheItem => cacheItem.QuoteItem.Symbol).ToList();

            if (unSubscriptionList.Count > 0)
            {
                if (_afAdapter.IsConnected)
                {
                    foreach (string symbol in unSubscriptionList)
                    {
                        _cacheCollection[symbol].State = CacheItemState.Inflight;
                    }
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling stop streaming for symbols {0}", String.Join(",", unSubscriptionList.ToArray())));
                    _afAdapter.StopStreaming(unSubscriptionList);
                }
                else
                {
                    foreach (string symbol in unSubscriptionList)
                    {
                        _cacheCollection[symbol].State = CacheItemState.Unsubscribed;
                    }
                }
                // Both tools' Live Vol needs are cleared for these symbols, and each one's Live
                // Vol feed is unsubscribed.
                UnSubscribeCacheItemsToLiveVolData(unSubscriptionList);

                if (_isSummaryLog)
                {
                    CustomLog customLog = new CustomLog(TraceMasks.LogMask12);
                    customLog.MethodInfo = MethodBase.GetCurrentMethod();
                    customLog.Message = string.Format("Quote cache cleared for symbols {0}", String.Join(",", unSubscriptionList.ToArray()));
                    _logger.Trace(customLog);
                }
            }
        }

        private void RefreshTimerTick(Object state)
        {
            // Polls every referenced, non-currency item that wants streaming and is in
            // StreamingSnapshot, NoSpecification or Snapshot state. Streaming and Inflight items
            // are left alone. Replies carry no SnapMap id.
            List<string> refreshList = _cacheCollection.Values.Where(cacheItem => cacheItem.NeedStreaming && !ValidateInternationalCurrencySymbol(cacheItem.QuoteItem.Symbol) && ((cacheItem.State == CacheItemState.StreamingSnapshot || cacheItem.State == CacheItemState.NoSpecification || cacheItem.State == CacheItemState.Snapshot) && cacheItem.RefCount > 0)).Select(cacheItem => cacheItem.QuoteItem.Symbol).ToList();
            if (refreshList.Count > 0)
            {
                if (_isSummaryLog)
                {
                    CustomLog customLog = new CustomLog(TraceMasks.LogMask12);
                    customLog.MethodInfo = MethodBase.GetCurrentMethod();
                    customLog.Message = string.Format("Sending polling request for symbols {0}", String.Join(",", refreshList.ToArray()));
                    _logger.Trace(customLog);
                }
                GetSnapshotData(refreshList);
            }
        }

        /// <summary>
        /// Applies the actions queued in an item's ActionQueue when its State becomes Streaming or
        /// StreamingSnapshot. This happens only while connected, in streaming mode and not paused.
        /// Queued Subscribes are tallied by conflation; an Unsubscribe cancels an earlier Subscribe
        /// of the same level or else counts as a release. The net result restarts the item, changes
        /// its conflation, or starts the unsubscription timer.
        /// </summary>
        private void OnCacheItemStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_afAdapter != null && _afAdapter.IsConnected && !_isStreamingPause && !_isPolling)
            {
                SecurityCacheItem cache = null;
                if (sender is SecurityCacheItem)
                {
                    cache = sender as SecurityCacheItem;
                }
                // Reacts only to State changes on items that have something queued.
                if (cache != null && e.PropertyName == "State" && !cache.ActionQueue.IsEmpty)
                {
                    int normalConflationCount = 0;
                    int optionChainConflationCount = 0;
                    int nonConflationCount = 0;
                    int unSubscriptionCount = 0;
                    int subscriptionCount = 0;
                    int conflationCount = 0;

                    // In any other state the queue is left intact and every count stays zero, so
                    // none of the branches below acts.
                    if ((cache.State == CacheItemState.StreamingSnapshot) || (cache.State == CacheItemState.Streaming))
                    {
                        while (cache.ActionQueue.Count > 0)
                        {
                            ActionRequest actionRequest;
                            cache.ActionQueue.TryDequeue(out actionRequest);

                            if (actionRequest.Action == StreamingActions.Subscribe)
                            {
                                if (actionRequest.Conflation != ConflationLevel.NoSpecification)
                                {
                                    if (actionRequest.Conflation == ConflationLevel.Normal)
                                    {
                                        Interlocked.Increment(ref normalConflationCount);
                                    }
                                    else if (actionRequest.Conflation == ConflationLevel.OptionChain)
                                    {
                                        Interlocked.Increment(ref optionChainConflationCount);
                                    }
                                }
                                else
                                {
                                    Interlocked.Increment(ref nonConflationCount);
                                }
                            }
                            else
                            {
                                // An Unsubscribe cancels one earlier Subscribe of the same
                                // conflation from this drain; otherwise it counts as a release.
                                // Example: [Subscribe Normal, Unsubscribe Normal, Unsubscribe
                                // NoSpecification] gives 0 subscriptions and 1 release.
                                if (actionRequest.Conflation == ConflationLevel.NoSpecification && nonConflationCount > 0)
                                {
                                    Interlocked.Decrement(ref nonConflationCount);
                                }
                                else if (actionRequest.Conflation == ConflationLevel.Normal && normalConflationCount > 0)
                                {
                                    Interlocked.Decrement(ref normalConflationCount);
                                }
                                else if (actionRequest.Conflation == ConflationLevel.OptionChain && optionChainConflationCount > 0)
                                {
                                    Interlocked.Decrement(ref optionChainConflationCount);
                                }
                                else
                                {
                                    Interlocked.Increment(ref unSubscriptionCount);
                                }
                            }
                        }
                        // Subscriptions are the Subscribe actions left uncancelled.
                        // conflationCount leaves out the unconflated ones.
                        subscriptionCount = normalConflationCount + optionChainConflationCount + nonConflationCount;
                        conflationCount = normalConflationCount + optionChainConflationCount;
                    }

                    if (_isSummaryLog)
                    {
                        StringBuilder builder = new StringBuilder();
                        builder.AppendLine(string.Format("{0,-5} state: {1}, conflation = {2}, Cookie = {3}, Refs = {4}", cache.QuoteItem.Symbol, cache.State.ToString(), cache.NeedConflation.ToString(), cache.Cookie.ToString(), cache.RefCount.ToString()));
                        builder.AppendLine(string.Format("Action Queue Count: {0}", cache.ActionQueue.Count.ToString()));
                        builder.AppendLine(string.Format("NonConflation requests: {0}", nonConflationCount.ToString()));
                        builder.AppendLine(string.Format("Normal Conflation requests: {0}", normalConflationCount.ToString()));
                        builder.AppendLine(string.Format("OptionChain Conflation requests: {0}", optionChainConflationCount.ToString()));
                        builder.Append(string.Format("Unsubscription requests: {0}", unSubscriptionCount.ToString()));
                        CustomLog customLog = new CustomLog(TraceMasks.LogMask12);
                        customLog.MethodInfo = MethodBase.GetCurrentMethod();
                        customLog.Message = builder.ToString();
                        _logger.Trace(customLog);

                        builder = null;
                    }

                    if (cache.State == CacheItemState.StreamingSnapshot)
                    {
                        // A snapshot-only item with more subscribes than releases is started
                        // again. Its conflation is NoSpecification if any unconflated subscribe
                        // was queued, otherwise Normal when the Normal count is at least the
                        // OptionChain count, otherwise OptionChain. Example: Normal 1 and
                        // OptionChain 2 give OptionChain.
                        if (subscriptionCount > unSubscriptionCount)
                        {
                            cache.State = CacheItemState.Inflight;
                            cache.NeedStreaming = true;
                            cache.NeedConflation = (nonConflationCount > 0) ? ConflationLevel.NoSpecification : ((normalConflationCount >= optionChainConflationCount) ? ConflationLevel.Normal : ConflationLevel.OptionChain);
                            _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling start streaming for symbol {0} with conflation = {1}", cache.QuoteItem.Symbol, cache.NeedConflation));
                            _afAdapter.StartStreaming(cache.QuoteItem.Symbol, cache.NeedConflation);
                        }
                        else if (subscriptionCount < unSubscriptionCount && cache.RefCount == 0)
                        {
                            // More releases than subscribes, with no references left, starts the
                            // 10-second timer. Equal counts change nothing.
                            _logger.Debug(MethodBase.GetCurrentMethod(), "Starting unsubscription timer");
                            StartUnsubscriptionTimer();
                        }
                    }
                    else
                    {
                        // The item is already Streaming, so a net subscribe changes its conflation
                        // in place when needed. Any queued unconflated subscribe moves it to
                        // NoSpecification unless it is already there. Otherwise it moves to Normal
                        // if any Normal subscribe was queued, else to OptionChain.
                        if (subscriptionCount > unSubscriptionCount)
                        {
                            if (nonConflationCount > 0 && conflationCount >= 0 && cache.NeedConflation != ConflationLevel.NoSpecification)
                            {
                                _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling update conflation for symbol {0} with conflation = None", cache.QuoteItem.Symbol));
                                UpdateConflation(cache, ConflationLevel.NoSpecification);
                            }
                            else if (nonConflationCount == 0 && conflationCount > 0)
                            {
                                if (normalConflationCount > 0)
                                {
                                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling update conflation for symbol {0} with conflation = Normal", cache.QuoteItem.Symbol));
                                    UpdateConflation(cache, ConflationLevel.Normal);
                                }
                                else
                                {
                                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling update conflation for symbol {0} with conflation = OptionChain", cache.QuoteItem.Symbol));
                                    UpdateConflation(cache, ConflationLevel.OptionChain);
                                }
                            }
                        }
                        else if (subscriptionCount < unSubscriptionCount && cache.RefCount == 0)
                        {
                            _logger.Debug(MethodBase.GetCurrentMethod(), "Starting unsubscription timer");
                            StartUnsubscriptionTimer();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches every waiting option chain again after a connect, using the first waiter's
        /// parameters for each key. The keys are copied with ToList because each callback removes
        /// its key from the dictionary. Each callback marks the entry Snapshot and answers every
        /// waiter for that key.
        /// </summary>
        private void ProcessOptionSnapRequestQueue()
        {
            foreach (string key in _duplicateOptionSnapRequests.Keys.ToList())
            {
                Request<OptionChainRequest, List<OptionLeg>> request = _duplicateOptionSnapRequests[key][0];
                if (request != null && (request.RequestParams != null))
                {
                    _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling GetOptionChainSnap to get option snap for symbol {0} optionType {1}", request.RequestParams.RequestSymbol, request.RequestParams.OptionType));
                    _afAdapter.GetOptionChainSnap(request.RequestParams, delegate(string reqKey)
                    {
                        _optionCacheCollection[reqKey].State = CacheItemState.Snapshot;
                        List<OptionLeg> optionChain = _optionCacheCollection[reqKey].OptionChain;
                        //invoke response handlers for any duplicate requests that were made while this request was downloading
                        List<Request<OptionChainRequest, List<OptionLeg>>> requestList;
                        if (_duplicateOptionSnapRequests.TryGetValue(reqKey, out requestList))
                        {
                            foreach (Request<OptionChainRequest, List<OptionLeg>> req in requestList)
                            {
                                req.InvokeComplete(optionChain);
                            }
                            _duplicateOptionSnapRequests.Remove(reqKey);
                        }
                        if (_isSummaryLog)
                        {
                            CustomLog customLog = new CustomLog(TraceMasks.LogMask12);
                            customLog.MethodInfo = MethodBase.GetCurrentMethod();
                            customLog.Message = string.Format("Option chain snap response complete for RequestKey {0}", reqKey);
                            _logger.Trace(customLog);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Sends SubscribeFilters again for each symbol that has waiting requests and whose cache
        /// entry still exists, using the first waiter's block count. The reply answers and then
        /// clears that symbol's list.
        /// </summary>
        private void ProcessFiltersRequestQueue()
        {
            foreach (string key in _duplicateFiltersRequests.Keys.ToList())
            {
                Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>> request = _duplicateFiltersRequests[key][0];
                if (request != null)
                {
                    int blocks = request.RequestParams.RequestBlocks;
                    if (_filterCacheCollection.ContainsKey(key))
                    {
                        _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Calling SubscribeFilters to get filters for symbol {0}", key));
                        _afAdapter.SubscribeFilters(key, blocks, OnFilterSubscriptionResponseReceived);
                    }
                }
            }
        }

        /// <summary>
        /// Adapter callback for a filter subscription. It builds one wrapper over the cached
        /// FilterItems, with Error status for an invalid symbol, hands that same wrapper to every
        /// waiting request, and then drops the list. A resubscription from SubscribeAll finds no
        /// list, so only the wrapper is built.
        /// </summary>
        private void OnFilterSubscriptionResponseReceived(string symb)
        {
            ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>> responseWrapper = new ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>(null);
            responseWrapper.Response = new ReadOnlyObservableCollection<FilterQuoteItem>(_filterCacheCollection[symb].FilterItems);
            if (_filterCacheCollection[symb].IsValidSymbol)
            {
                responseWrapper.Status = ResponseStatusCode.Success;
            }
            else
            {
                responseWrapper.Status = ResponseStatusCode.Error;
                responseWrapper.ErrorMessage = string.Format("{0} - {1}", INVALIDFILTERSYMBOL, symb);
                _logger.Error(MethodBase.GetCurrentMethod(), responseWrapper.ErrorMessage);
            }
            List<Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>>> requestList;
            if (_duplicateFiltersRequests.TryGetValue(symb, out requestList))
            {
                foreach (Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>> req in requestList)
                {
                    req.InvokeComplete(responseWrapper);
                }
                _duplicateFiltersRequests.Remove(symb);
            }
        }

        /// <summary>
        /// Only a DefaultFrequency change can switch the mode; other preference changes are
        /// ignored.
        /// </summary>
        private void OnGlobalPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DefaultFrequency")
            {
                UpdateFrequency();
            }
        }

        /// <summary>
        /// When DefaultFrequency is set to "1 Minute - Auto Update" or the streaming adapter is not connected,
        /// we switch to polling mode. In all other cases we switch to streaming mode.
        /// </summary>
        private void UpdateFrequency()
        {
            // Examples: an empty preference with the adapter connected gives streaming. The '1
            // Minute - Auto Update' preference gives polling whatever the connection. Any other
            // preference with the adapter disconnected gives polling.
            _isPolling = ((String.IsNullOrEmpty(GlobalPreferences.Value.DefaultFrequency) ||
                          !(GlobalPreferences.Value.DefaultFrequency.Equals(UPDATEFREQUENCY_1MIN))) &&
                          _afAdapter.IsConnected) ? false : true;

            if (_isPolling)
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), "Switching to polling mode");

                // Only conflated streams switch to snapshots: they are stopped, polled at once and
                // then every 60 seconds. Unconflated Streaming items keep streaming while
                // connected. If the adapter is disconnected, they are only marked
                // StreamingSnapshot.
                List<string> symbolsToSnap = new List<string>();
                //set cacheitems to inflight for all agressively streaming symbols and issue a snap to refresh data immediately
                foreach (SecurityCacheItem cacheItem in _cacheCollection.Values)
                {
                    if (cacheItem.RefCount > 0 && !ValidateInternationalCurrencySymbol(cacheItem.QuoteItem.Symbol) && cacheItem.NeedStreaming && cacheItem.State == CacheItemState.Streaming)
                    {
                        if (cacheItem.NeedConflation != ConflationLevel.NoSpecification)
                        {
                            cacheItem.State = CacheItemState.StreamingSnapshot;
                            symbolsToSnap.Add(cacheItem.QuoteItem.Symbol);
                        }
                        else if (!_afAdapter.IsConnected)
                        {
                            //unsubscribe not possible, not connected
                            cacheItem.State = CacheItemState.StreamingSnapshot;
                        }
                    }
                }
                if (symbolsToSnap.Count > 0)
                {
                    _afAdapter.StopStreaming(symbolsToSnap);
                    GetSnapshotData(symbolsToSnap);
                }
                StartRefreshTimer();
                // When the adapter is down, referenced depth-of-book and filter entries that were
                // Streaming are marked StreamingSnapshot, which SubscribeAll restarts later.
                if (!_afAdapter.IsConnected)
                {
                    //unsubscription for depth of book, filters done in http adapter
                    foreach (DepthOfBookCacheItem cacheItem in _depthOfBookCacheCollection.Values)
                    {
                        if (cacheItem.RefCount > 0 && cacheItem.State == CacheItemState.Streaming)
                        {
                            cacheItem.State = CacheItemState.StreamingSnapshot;
                        }
                    }

                    foreach (FilterCacheItem cacheItem in _filterCacheCollection.Values)
                    {
                        if (cacheItem.RefCount > 0 && cacheItem.State == CacheItemState.Streaming)
                        {
                            cacheItem.State = CacheItemState.StreamingSnapshot;
                        }
                    }
                }
            }
            else
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), "Switching to streaming mode");
                // Polling stops before the streams are rebuilt.
                StopRefreshTimer();

                // bounce all of the subscriptions .. this will force them to figure out their settings
                UnSubscribeAll();

                // make sure we are actually set to streaming mode (set by option.xml)
                SetConflationValuesFromPreferences();
                SubscribeAll();
            }
        }

        private void SetConflationValuesFromPreferences()
        {
            _afAdapter.ConfigureConflation();
        }

        /// <summary>
        ///     functions that stop / start updates by unsubscribing streaming updating a snapshots
        /// </summary>
        /// <param name="pauseUpdates"></param>
        private void StartStopUpdates(bool pauseUpdates)
        {
            // Pause and resume depend on the mode. In streaming mode, pause drops all streams and
            // resume runs SubscribeAll. In polling mode, pause stops the refresh timer and the
            // unconflated streams still running. Resume restarts the timer, polls conflated items
            // at once, and restarts unconflated items left StreamingSnapshot or Inflight.
            if (pauseUpdates)
            {
                if (_isPolling)
                {
                    StopRefreshTimer();
                    List<string> symbolsToStop = _cacheCollection.Values.Where(cacheItem => cacheItem.RefCount > 0 && cacheItem.NeedConflation == ConflationLevel.NoSpecification && cacheItem.State == CacheItemState.Streaming).Select(cacheItem => cacheItem.QuoteItem.Symbol).ToList();
                    if (symbolsToStop.Count > 0)
                    {
                        _afAdapter.StopStreaming(symbolsToStop);
                        foreach (string symbol in symbolsToStop)
                        {
                            _cacheCollection[symbol].State = CacheItemState.StreamingSnapshot;
                        }
                    }
                }
                else
                {
                    UnSubscribeAll();
                }
            }
            else
            {
                if (_isPolling)
                {
                    StartRefreshTimer();
                    // The immediate poll means data does not wait up to 60 seconds for the first
                    // timer tick.
                    List<string> symbolsToSnap = _cacheCollection.Values.Where(cacheItem => !ValidateInternationalCurrencySymbol(cacheItem.QuoteItem.Symbol) && cacheItem.NeedStreaming && cacheItem.RefCount > 0 && cacheItem.NeedConflation != ConflationLevel.NoSpecification).Select(cacheItem => cacheItem.QuoteItem.Symbol).ToList();
                    GetSnapshotData(symbolsToSnap);
                    //If some symbols stopped streaming earlier then we need to restart them
                    List<string> normalStreamingSymbols = _cacheCollection.Values.Where(cacheItem => cacheItem.RefCount > 0 && cacheItem.NeedConflation == ConflationLevel.NoSpecification && (cacheItem.State == CacheItemState.StreamingSnapshot || cacheItem.State == CacheItemState.Inflight)).Select(cacheItem => cacheItem.QuoteItem.Symbol).ToList();
                    if (normalStreamingSymbols.Count > 0)
                    {
                        foreach (string symbol in normalStreamingSymbols)
                        {
                            _cacheCollection[symbol].State = CacheItemState.Inflight;
                        }
                        _afAdapter.StartStreaming(normalStreamingSymbols, ConflationLevel.NoSpecification);
                    }
                }
                else
                {
                    SubscribeAll();
                }
            }
        }

        /// <summary>
        /// Removes a SnapMap once its response reports RequestComplete, so a later identical symbol
        /// list starts a new fetch. The handler unhooks itself first. If no map holds the response,
        /// FirstOrDefault yields 0; ids start at 1, so that Remove does nothing.
        /// </summary>
        private void QuoteResponse_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            lock (_quoteLockObject)
            {
                if (e.PropertyName == "RequestComplete")
                {
                    QuoteResponse respone = sender as QuoteResponse;
                    respone.PropertyChanged -= QuoteResponse_PropertyChanged;

                    //if request complete, remove entry from this map
                    long requestId = _snapRequestIdMap.Where(map => map.Value.Response == respone).Select(map => map.Key).FirstOrDefault();
                    _snapRequestIdMap.Remove(requestId);
                }
            }
        }

        /// <summary>
        /// Looks up the upper-cased symbol. A symbol without a quote cache entry is ignored.
        /// </summary>
        private void UnSubscribeCacheItemToLiveVolData(string symbol)
        {
            SecurityCacheItem cacheItem = null;
            if (_cacheCollection.TryGetValue(symbol.ToUpper(), out cacheItem))
            {
                UnSubscribeCacheItemToLiveVolData(cacheItem);
            }
        }

        /// <summary>
        /// Only symbols already in the quote cache are handled. If the quote has not arrived yet,
        /// the subscription is deferred by assigning OnQuoteReceived, which replaces any callback
        /// set earlier.
        /// </summary>
        private void SubscribeCacheItemToLiveVolData(string symbol)
        {
            SecurityCacheItem cacheItem = null;
            if (_cacheCollection.TryGetValue(symbol.ToUpper(), out cacheItem))
            {
                // check if quote has been fetched in the cacheItem.  If not, subscribe when it arrives.
                if (cacheItem.QuoteItem.Quote != null)
                {
                    SubscribeCacheItemToLiveVolData(cacheItem);
                }
                else
                {
                    cacheItem.OnQuoteReceived = SubscribeCacheItemToLiveVolData;
                }
            }
        }

        /// <summary>
        /// Subscribes out live vol containers for streaming.
        /// </summary>
        /// <param name="securityCacheItem"></param>
        private void SubscribeCacheItemToLiveVolData(SecurityCacheItem securityCacheItem)
        {
            // Returns early when the item cannot take Live Vol feeds or already has one, so
            // repeated calls never subscribe twice.
            if (!securityCacheItem.CanSubscribeToLiveVolFeeds() || securityCacheItem.IsSubscribedToLiveVolFeeds)
            {
                // Either it can't subscribe to live vol feeds, or it's already subscribing (in either case, returning silently)
                return;
            }
            string symbol = securityCacheItem.QuoteItem.Symbol;
            // A leading '.' is dropped for the Live Vol request, so '.ABC' becomes 'ABC'.
            if (symbol.StartsWith(".")) symbol = symbol.Substring(1); // trim . char from beginning
            // The request is built once per cache item and reused on later subscribes. Its
            // callback accepts only a successful reply for the same trimmed symbol.
            if (securityCacheItem.LiveVolDataRequest == null)
            {
                securityCacheItem.LiveVolDataRequest = new Request<OptionStatisticsRequest, ResponseWrapper<OptionStatisticsContainer>>(new OptionStatisticsRequest { Symbol = symbol },
                    res =>
                    {
                        if (res.Params.Symbol == symbol && res.Result.Status == ResponseStatusCode.Success)
                        {
                            securityCacheItem.InitializeLiveVolContainer(res.Result.Response);
                        }
                    });
            }

            OptionAnalyticsService.Value.Subscribe(securityCacheItem.LiveVolDataRequest);
            securityCacheItem.IsSubscribedToLiveVolFeeds = true;
        }

        /// <summary>
        /// Unsubscribes the stored request if there is one, then clears the flag and disposes the
        /// container. The request object stays on the item for reuse.
        /// </summary>
        private void UnSubscribeCacheItemToLiveVolData(SecurityCacheItem securityCacheItem)
        {
            if (securityCacheItem.LiveVolDataRequest != null)
            {
                OptionAnalyticsService.Value.Unsubscribe(securityCacheItem.LiveVolDataRequest);
            }
            securityCacheItem.IsSubscribedToLiveVolFeeds = false;
            securityCacheItem.DisposeLiveVolContainer();
        }

        /// <summary>
        /// For each symbol, clears both tools' needs and drops the item's Live Vol feed. Called
        /// when quote streams are stopped.
        /// </summary>
        private void UnSubscribeCacheItemsToLiveVolData(IEnumerable<string> symbolList)
        {
            foreach (string symbol in symbolList)
            {
                _liveVolSubscriptions.TurnOffAllLiveVolData(symbol);

                SecurityCacheItem cacheItem = null;
                if (_cacheCollection.TryGetValue(symbol.ToUpper(), out cacheItem))
                {
                    UnSubscribeCacheItemToLiveVolData(cacheItem);
                }
            }
        }
        #endregion
    }
}
