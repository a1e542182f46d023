/*
 * Serves option statistics and option filter subscriptions from ref-counted per-symbol caches that
 * a timer refreshes, and passes chart, analytics and probability requests straight to a second
 * adapter. Initialize must run after construction to create both adapters and a timer that starts
 * stopped. Subscribe completes at once with the cached container, which starts Inflight; only
 * creating a new entry triggers an immediate fetch through the LiveVol adapter and starts the
 * timer. Fetch callbacks fill that same container, so subscribers see later data through the
 * object they already hold. Unsubscribe drops a reference, removes the entry at zero and stops the
 * timer once both caches are empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Threading;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.Abstractions;
using Timer = System.Threading.Timer;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Shared creation with two exports makes one instance serve both interfaces, so the caches and
    /// timer are common to all users.
    /// </summary>
    [Export(typeof(IOptionAnalyticsService))]
    [Export(typeof(IInitializeDataService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OptionAnalyticsService : IOptionAnalyticsService, IInitializeDataService
    {
        private const string LiveVolDictionary = "LiveVol";
        private const string IntervalKey = "interval";
        /// <summary>
        /// Default polling period in milliseconds when the configuration gives no usable interval.
        /// </summary>
        private const int TimerInterval = 120000;
        private DalbebexAdapter _dalbebexAdapter;
        private LiveVolAdaptor _liveVolAdapter;
        private IConfiguration _configuration;
        private Lazy<SessionModel> _sessionModel;
        private readonly ILog _logger;
        private Timer _refreshTimer;
        /// <summary>
        /// Set by StartRefreshTimer and cleared by StopRefreshTimer, in both cases only while both
        /// lock objects are held.
        /// </summary>
        private bool _isTimerRunning;
        private int _timerInterval;
        /// <summary>
        /// Both caches are keyed by symbol; entries are added to and removed from the filter cache
        /// only under _optionFilterLockObject and the stats cache only under
        /// _optionStatsLockObject.
        /// </summary>
        private readonly CacheCollection<OptionFilterCacheItem> _filterCacheCollection; 
        private readonly CacheCollection<OptionStatisticsCacheItem> _optionsStatsCacheCollection;
        private object _optionFilterLockObject = new object();
        private object _optionStatsLockObject = new object();

        /// <summary>
        /// Disposes the timer and clears the adapters; StartRefreshTimer skips a null timer
        /// afterward. Any exception is logged instead of thrown.
        /// </summary>
        public void FinalizeService()
        {
            try
            {
                _refreshTimer.Dispose();
                _refreshTimer = null;
                _liveVolAdapter = null;
                _dalbebexAdapter = null;
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// The timer is created with infinite due time and period, so it does not fire until
        /// StartRefreshTimer calls Change. The properties argument is not read; settings come from
        /// the injected configuration.
        /// </summary>
        public bool Initialize(ConfigurationDictionary properties)
        {
            _liveVolAdapter = new LiveVolAdaptor(_configuration, _logger);
            _dalbebexAdapter = new DalbebexAdapter(_configuration, _logger);
            GetTimerInterval();
            _refreshTimer = new Timer(OnTimerCallBack,this,Timeout.Infinite,Timeout.Infinite);
            return true;
        }

        /// <summary>
        /// Only stores dependencies and creates the empty caches; the adapters and timer wait for
        /// Initialize.
        /// </summary>
        [ImportingConstructor]
        public OptionAnalyticsService(ILog logger, IConfiguration configuration,
            Lazy<SessionModel> sessionModel)
        {
            _logger = logger;
            _configuration = configuration;
            _sessionModel = sessionModel;
            _filterCacheCollection = new CacheCollection<OptionFilterCacheItem>();
            _optionsStatsCacheCollection = new CacheCollection<OptionStatisticsCacheItem>();
        }

        public void Subscribe(Request<OptionStatisticsRequest, ResponseWrapper<OptionStatisticsContainer>> request)
        {
            try
            {
                string requestSymbol = request.RequestParams.Symbol;
                bool newRequest = false;
                OptionStatisticsCacheItem cacheItem;

                // A new entry is added without AddRef, so its starting count comes from
                // ReferenceCounter; each later subscriber for the same symbol adds one reference.
                lock (_optionStatsLockObject)
                {
                    if (!_optionsStatsCacheCollection.TryGetValue(requestSymbol, out cacheItem))
                    {
                        cacheItem = new OptionStatisticsCacheItem(requestSymbol);
                        _optionsStatsCacheCollection.Add(requestSymbol, cacheItem);
                        newRequest = true;
                    }
                    else
                    {
                        cacheItem.AddRef();
                    }
                }

                // The wrapper gets the cache item's container object itself, initially Inflight,
                // so later updates from the fetch callback reach this subscriber without a new
                // completion.
                var responseContainer = new ResponseWrapper<OptionStatisticsContainer>(null);
                responseContainer.Response = cacheItem.OptionStatisticsContainer;

                _logger.Debug(MethodBase.GetCurrentMethod(),
                    string.Format("Invoke complete : Symbol-{0} RefCount-{1}", requestSymbol, cacheItem.RefCount));
                request.InvokeComplete(responseContainer);
                // Only a new entry starts a fetch; repeat subscribers rely on the shared container
                // and the timer.
                if (newRequest)
                {
                    _logger.Debug(MethodBase.GetCurrentMethod(),
                        string.Format("Subscribe: Symbol-{0} RefCount-{1}", requestSymbol, cacheItem.RefCount));
                    RequestOptionStats(request.RequestParams.Symbol);
                    StartRefreshTimer();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        public void Unsubscribe(Request<OptionStatisticsRequest, ResponseWrapper<OptionStatisticsContainer>> request)
        {
            try
            {
                string requestSymbol = request.RequestParams.Symbol;

                lock (_optionStatsLockObject)
                {
                    // RefCount is kept from going below zero. Once it reaches zero, the container
                    // is detached and the entry removed, while subscribers keep whatever container
                    // reference they already hold.
                    OptionStatisticsCacheItem cacheItem = _optionsStatsCacheCollection[requestSymbol];
                    if (cacheItem != null)
                    {
                        _logger.Debug(MethodBase.GetCurrentMethod(),
                            string.Format("Unsubscribe: Symbol-{0} RefCount-{1}", requestSymbol, cacheItem.RefCount));
                        if (cacheItem.RefCount > 0)
                        {
                            cacheItem.RemoveRef();
                        }
                        if (cacheItem.RefCount == 0)
                        {
                            cacheItem.OptionStatisticsContainer = null;
                            _optionsStatsCacheCollection.Remove(requestSymbol);
                        }
                    }
                }
                // Called after the lock is released; StopRefreshTimer takes both locks itself and
                // stops only when both caches are empty.
                StopRefreshTimer();
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        public void Subscribe(Request<FilterRequest, ResponseWrapper<OptionFiltersContainer>> request)
        {
            try
            {
                ResponseWrapper<OptionFiltersContainer> responseContainer = null;
                string requestSymbol = request.RequestParams.RequestSymbol;
                var requestCustomscan = request.RequestParams.CustomScan;
                bool newRequest = false;
                OptionFilterCacheItem cacheItem;

                lock (_optionFilterLockObject)
                {
                    // The cache is keyed by symbol alone, so a later subscriber with a different
                    // CustomScan shares the entry and the scan stored by the first subscriber.
                    if (!_filterCacheCollection.TryGetValue(requestSymbol, out cacheItem))
                    {
                        cacheItem = new OptionFilterCacheItem(requestSymbol, requestCustomscan);
                        _filterCacheCollection.Add(requestSymbol, cacheItem);
                        newRequest = true;
                    }
                    else
                    {
                        cacheItem.AddRef();
                    }
                }
                responseContainer = new ResponseWrapper<OptionFiltersContainer>(null);
                responseContainer.Response = cacheItem.OptionFiltersContainer;

                _logger.Debug(MethodBase.GetCurrentMethod(),
                    string.Format("Invoke complete: Symbol-{0} RefCount-{1}", requestSymbol, cacheItem.RefCount));
                request.InvokeComplete(responseContainer);
                if (newRequest)
                {
                    _logger.Debug(MethodBase.GetCurrentMethod(),
                        string.Format("Subscribe: Symbol-{0} RefCount-{1}", requestSymbol, cacheItem.RefCount));
                    RequestOptionFilters(request.RequestParams.RequestSymbol, requestCustomscan);
                    StartRefreshTimer();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        public void Unsubscribe(Request<FilterRequest, ResponseWrapper<OptionFiltersContainer>> request)
        {
            try
            {
                string requestSymbol = request.RequestParams.RequestSymbol;

                lock (_optionFilterLockObject)
                {
                    OptionFilterCacheItem cacheItem = _filterCacheCollection[requestSymbol];
                    if (cacheItem != null)
                    {
                        _logger.Debug(MethodBase.GetCurrentMethod(),
                            string.Format("Unsubscribe: Symbol-{0} RefCount-{1}", requestSymbol, cacheItem.RefCount));
                        if (cacheItem.RefCount > 0)
                        {
                            cacheItem.RemoveRef();
                        }
                        if (cacheItem.RefCount == 0)
                        {
                            // At zero references the filter list is cleared in place, which also
                            // empties the list any subscriber still sees through its container,
                            // before the entry is removed.
                            if (cacheItem.OptionFiltersContainer.OptionFilterItems != null)
                            {
                                cacheItem.OptionFiltersContainer.OptionFilterItems.Clear();
                            }
                            _filterCacheCollection.Remove(requestSymbol);
                        }
                    }
                }
                StopRefreshTimer();
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Chart, analytics and probability requests bypass the caches and go straight to the
        /// Dalbebex adapter.
        /// </summary>
        public void Execute(Request<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>> request)
        {
            request.Invoke(_dalbebexAdapter);
        }
        public void Execute(Request<GetAnalyticsRequest, ResponseWrapper<ObservableCollection<OptionAnalytics>>> request)
        {
            request.Invoke(_dalbebexAdapter);
        }

        public void Execute(Request<OptionAnalyticsProbabilityBarRequest, ResponseWrapper<OptionAnalyticsProbabilityBarData>> request)
        {
            request.Invoke(_dalbebexAdapter);
        }

       /// <summary>
       /// Reads the interval key from the LiveVol configuration section. For example, 30000 gives a
       /// 30-second period, while a missing, blank, unparseable, zero or negative value such as -5
       /// falls back to 120000.
       /// </summary>
       private void GetTimerInterval()
        {
            string interval = null;
            if (_configuration != null)
            {
                ConfigurationDictionary dictionary = _configuration.GetDictionary(LiveVolDictionary);
                if (dictionary != null)
                {
                    dictionary.TryGetValue(IntervalKey, out interval);
                }
            }
            if (string.IsNullOrWhiteSpace(interval) || !int.TryParse(interval, out _timerInterval) ||
                _timerInterval <= 0)
            {
                _timerInterval = TimerInterval;
            }
        }

        /// <summary>
        /// Checks without locks first, then rechecks under both locks so two concurrent subscribers
        /// can't both start the timer. The locks are taken filter then stats, the same order as in
        /// StopRefreshTimer. Due time and period both equal the interval, so the first poll comes
        /// one full interval after the start.
        /// </summary>
        private void StartRefreshTimer()
        {
            if (!_isTimerRunning)
            {
                if (_filterCacheCollection.Count > 0 || _optionsStatsCacheCollection.Count > 0)
                {
                    if (_refreshTimer != null)
                    {
                        lock (_optionFilterLockObject)
                        {
                            lock (_optionStatsLockObject)
                            {
                                if (!_isTimerRunning)
                                {
                                    if (_filterCacheCollection.Count > 0 || _optionsStatsCacheCollection.Count > 0)
                                    {
                                        _refreshTimer.Change(_timerInterval,  _timerInterval);
                                        _isTimerRunning = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of StartRefreshTimer: it stops only when both caches are empty, rechecking under
        /// both locks; Change(-1, -1) sets due time and period to infinite.
        /// </summary>
        private void StopRefreshTimer()
        {
            if (_filterCacheCollection.Count == 0 && _optionsStatsCacheCollection.Count == 0)
            {
                if (_isTimerRunning)
                {
                    if (_refreshTimer != null)
                    {
                        lock (_optionFilterLockObject)
                        {
                            lock (_optionStatsLockObject)
                            {
                                if (_isTimerRunning && _filterCacheCollection.Count == 0 &&
                                    _optionsStatsCacheCollection.Count == 0)
                                {
                                    _refreshTimer.Change(-1,-1);
                                    _isTimerRunning = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends one filter fetch through the LiveVol adapter. The callback looks the symbol up
        /// again because Unsubscribe may have removed the entry while the fetch was in flight; in
        /// that case the result is only logged.
        /// </summary>
        private  void RequestOptionFilters(string requestSymbol, CustomScan customScan)
        {
            var request = new Request<FilterRequest, ResponseWrapper<List<FilterQuoteItem>>>(
                new FilterRequest()
                {
                    RequestSymbol = requestSymbol,
                    CustomScan = customScan
                },
                (response) =>
                {
                    string responseSymbol = response.Params.RequestSymbol;
                    OptionFilterCacheItem cachItem;
                    if (_filterCacheCollection.TryGetValue(responseSymbol, out cachItem))
                    {
                        // The timestamp comes from the session's DratefenTime and is set on
                        // success and failure alike; a failure also clears the items and sets
                        // Failure state.
                        cachItem.OptionFiltersContainer.TimeStamp = _sessionModel.Value.DratefenTime.Value;
                        if (response.Result.Status == ResponseStatusCode.Success)
                        {
                            cachItem.OptionFiltersContainer.State = LiveVolCacheItemState.Success;
                            cachItem.OptionFiltersContainer.OptionFilterItems = response.Result.Response;
                            _logger.Debug(MethodBase.GetCurrentMethod(),
                                string.Format("OptionFilterItems updated for symbol - {0}", responseSymbol));
                        }
                        else
                        {
                            cachItem.OptionFiltersContainer.State = LiveVolCacheItemState.Failure;
                            cachItem.OptionFiltersContainer.OptionFilterItems = null;
                            _logger.Error(MethodBase.GetCurrentMethod(),
                                string.Format("Error processing response - {0}", responseSymbol));
                        }
                    }
                    else
                    {
                        _logger.Debug(MethodBase.GetCurrentMethod(),
                            string.Format("Symbol not in cache - {0}", responseSymbol));
                    }
                });
            request.Invoke(_liveVolAdapter);
        }

        /// <summary>
        /// Same flow as RequestOptionFilters for statistics: the result lands in the cached
        /// container only if the symbol is still subscribed.
        /// </summary>
        private void RequestOptionStats(string requestSymbol)
        {
            var request = new Request<OptionStatisticsRequest, ResponseWrapper<OptionStatistics>>(
                new OptionStatisticsRequest() { Symbol = requestSymbol },
                (response) =>
                {
                    string responseSymbol = response.Params.Symbol;
                    OptionStatisticsCacheItem cachItem;
                    if (_optionsStatsCacheCollection.TryGetValue(responseSymbol, out cachItem))
                    {
                        // Statistics are replaced on success, or set to null with Failure state
                        // otherwise.
                        cachItem.OptionStatisticsContainer.TimeStamp = _sessionModel.Value.DratefenTime.Value;
                        if (response.Result.Status == ResponseStatusCode.Success)
                        {
                            cachItem.OptionStatisticsContainer.State = LiveVolCacheItemState.Success;
                            cachItem.OptionStatisticsContainer.Statistics = response.Result.Response;
                            _logger.Debug(MethodBase.GetCurrentMethod(),
                                string.Format("Options Stats updated for symbol - {0}", responseSymbol));
                        }
                        else
                        {
                            cachItem.OptionStatisticsContainer.State = LiveVolCacheItemState.Failure;
                            cachItem.OptionStatisticsContainer.Statistics = null;
                            _logger.Error(MethodBase.GetCurrentMethod(),
                                string.Format("Error processing response - {0}", responseSymbol));
                        }
                    }
                    else
                    {
                        _logger.Debug(MethodBase.GetCurrentMethod(),
                            string.Format("Symbol not in cache - {0}", responseSymbol));
                    }
                });
            request.Invoke(_liveVolAdapter);
        }
        /// <summary>
        /// Timer callback that issues a fetch for every cached filter symbol with its stored
        /// CustomScan, then for every stats symbol. Each cache's lock is held while its requests
        /// are issued, so subscribes and unsubscribes for that cache wait until dispatch ends. The
        /// context argument is not used.
        /// </summary>
        public void OnTimerCallBack(object context)
        {
            try
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Polling Option Filters."));
                lock (_optionFilterLockObject)
                {
                    foreach (var item in _filterCacheCollection)
                    {
                        RequestOptionFilters(item.Value.RequestSymbol, item.Value.CustomScan);
                    }
                }
                _logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Polling Option Stats."));
                lock (_optionStatsLockObject)
                {
                    foreach (var item in _optionsStatsCacheCollection)
                    {
                        RequestOptionStats(item.Key);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Holds the shared filter container plus the symbol and scan that the timer reuses on each
        /// poll; the container starts Inflight until the first reply.
        /// </summary>
        public class OptionFilterCacheItem : ReferenceCounter
        {
            public OptionFilterCacheItem(string requestSymbol, CustomScan customscan = null)
            {
                OptionFiltersContainer = new OptionFiltersContainer();
                OptionFiltersContainer.State = LiveVolCacheItemState.Inflight;
                RequestSymbol = requestSymbol;
                CustomScan = customscan;
            }
            public OptionFiltersContainer OptionFiltersContainer { get; set; }
            public CustomScan CustomScan { get; set; }
            public string RequestSymbol { get; set; }
        }

        /// <summary>
        /// Holds the shared statistics container, created for the symbol and marked Inflight until
        /// the first reply.
        /// </summary>
        public class OptionStatisticsCacheItem : ReferenceCounter
        {
            public OptionStatisticsCacheItem(string symbol)
            {
                OptionStatisticsContainer = new OptionStatisticsContainer(symbol);
                OptionStatisticsContainer.State = LiveVolCacheItemState.Inflight;
            }
            public OptionStatisticsContainer OptionStatisticsContainer { get; set; }
        }

    }
}
