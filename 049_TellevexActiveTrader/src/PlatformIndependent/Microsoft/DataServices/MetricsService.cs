/*
 * Collects OmnitureSubject messages from MessagingService, queues them, and sends them one by one
 * from a background thread to the "MetricsEndpoint" address through BaseHttpService.Update. The
 * constructor's subscription handler enqueues each message, stamps _lastRequestTime and signals
 * _requestWaitHandle. Each of these steps runs under lockObject. Initialize starts the worker
 * thread, and FinalizeService stops it after the queue drains. Dispose calls FinalizeService. The
 * worker sends a queued item only after two seconds with no new message or send, which spaces a
 * burst of messages about two seconds apart. RequestNext wraps each dequeued subject in a Request
 * and invokes it with this service, and Execute turns the subject's fields into the named
 * parameters of the metrics call.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using MethodBase = System.Reflection.MethodBase;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    [Export(typeof(IInitializeDataService))]
    [Export(typeof(IMetricsService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MetricsService : BaseHttpService, IMetricsService, IInitializeDataService
    {
        /// <summary>
        /// Starts true, so FinalizeService does nothing and the worker loop cannot run until
        /// Initialize clears it.
        /// </summary>
        protected bool _shutdown = true;
        /// <summary>
        /// An AutoResetEvent lets one WaitOne through per Set and then resets, so several enqueues
        /// before the worker wakes give a single wakeup. The inner drain loop in
        /// BackgroundMetricsReporting picks up the rest.
        /// </summary>
        protected EventWaitHandle _requestWaitHandle = new AutoResetEvent(false);
        private ILog _logger;
        private SessionModel _sessionModelData;
        private Thread _workerThread;
        /// <summary>
        /// Shared by the subscription callback and the worker thread, and Enqueue and Dequeue
        /// happen inside lockObject.
        /// </summary>
        private Queue<OmnitureSubject> _requestQueue = new Queue<OmnitureSubject>();
        /// <summary>
        /// Updated on every enqueue and after every send. Example: messages at t=0 s and t=1 s mean
        /// the first send happens after t=3 s, and the second about two seconds after that.
        /// </summary>
        protected DateTime _lastRequestTime;
        private object lockObject = new object();

        [ImportingConstructor]
        public MetricsService([Import]IConfiguration configuration, [Import]ILog logger, SessionModel sessionModelData)
            : base(configuration, logger)
        {
            _logger = logger;
            _sessionModelData = sessionModelData;
            // The handler runs on the publisher's thread and stays subscribed for the life of the
            // service. Messages that arrive before Initialize are discarded when Initialize clears
            // the queue.
            MessagingService<OmnitureSubject>.Instance.Subscribe(subject =>
                {
                    lock (lockObject)
                    {
                        _lastRequestTime = DateTime.Now;
                        _requestQueue.Enqueue(subject);
                        _requestWaitHandle.Set();
                    }
                });
        }

        [Import]
        public IConfigLog ConfigLog { get; set; }

        /// <summary>
        /// When request is null, no parameters are sent and the request is never completed.
        /// </summary>
        public void Execute(Request<OmnitureSubject, bool> request)
        {
            var parms = new Dictionary<string, object>();
            if (request != null)
            {
                // ID is a double in [0, 1) drawn from a new Random on each call, so it differs
                // from request to request.
                var random = new Random();
                // View names not listed in the mapping are passed through unchanged.
                parms.Add("PAGE", GetSourceViewnameToPageMapping(request.RequestParams.SourceViewname));
                parms.Add("MODULE", request.RequestParams.Source.GetEnumDescription());
                parms.Add("DESC", GetTargetActionToDescription(request.RequestParams.TargetAction));
                parms.Add("EVENT", request.RequestParams.Event.GetEnumDescription());
                parms.Add("CHANNEL", _sessionModelData.ProductId.ToString().ToLower());
                parms.Add("ID", random.NextDouble());
                // Added only when Bricklet is non-blank. The value carries its own "&VSBRICKLET="
                // prefix, so "ChartView" becomes "&VSBRICKLET=chart".
                if (!String.IsNullOrWhiteSpace(request.RequestParams.Bricklet))
                {
                    parms.Add("BRICKLET", String.Format("&VSBRICKLET={0}",ConvertBricklet(request.RequestParams.Bricklet)));
                }

                // Success completes the request with true and failure with false, through the two
                // callbacks below. The debug trace that follows is written whatever the outcome.
                base.Update<OmnitureSubject, bool>(_endpoints["MetricsEndpoint"], request, parms, ProcessMetricsRequestAsync, ErrorMetricsRequestAsync, "");
                // ConfigLog is filled by MEF property import. When the mask is on, it logs the
                // parameters as tab-separated key=value pairs.
                if (ConfigLog.IsMaskEnabled(TraceMasks.DataServicesRequests))
                {
                    var sb = new StringBuilder();
                    foreach (var pair in parms)
                    {
                        sb.Append(String.Format("{0}={1}\t", pair.Key, pair.Value));
                    }
                    Logger.Debug(MethodBase.GetCurrentMethod(), String.Format("Omniture request:\t\t{0}", sb.ToString()));
                }
            }
        }

        /// <summary>
        /// Maps a view name to a page name with a switch. Unknown values are returned unchanged,
        /// and null matches no case and comes back as null.
        /// </summary>
        private string GetSourceViewnameToPageMapping(string source)
        {
            string mappedValue = source;
            switch (source)
            {
				case "SetAlertView":
					mappedValue = "SOLVENOR_Set_Alerts";
					break;
				case "WatchListView":
					mappedValue = "SOLVENOR_Watchlist";
					break;
				case "ShellView":
					mappedValue = "SOLVENOR_Main";
					break;
				case "NewsView":
					mappedValue = "SOLVENOR_News";
					break;
				case "TradeView":
					mappedValue = "SOLVENOR_Trade";
					break;
				case "OrderStatusView":
					mappedValue = "SOLVENOR_Orders";
					break;
				case "MLOTradeManagerView":
					mappedValue = "SOLVENOR_MLO-Trade";
					break;
				case "ChartView":
					mappedValue = "SOLVENOR_Chart";
					break;
				case "OptionChainView":
					mappedValue = "SOLVENOR_OptionChain";
					break;
				case "SettingsContainerView":
					mappedValue = "SOLVENOR_Settings";
					break;
				case "QuoteView":
					mappedValue = "SOLVENOR_Quote";
					break;
				case "FindPosInAccountsView":
					mappedValue = "SOLVENOR_FindPositions";
					break;
				case "FiltersView":
					mappedValue = "SOLVENOR_Filters";
					break;
				case "DirectedTradeView":
					mappedValue = "SOLVENOR_Directed_Trade";
					break;
				case "MultiTradeView":
					mappedValue = "SOLVENOR_MultiTrade";
					break;
				case "HistoryView":
					mappedValue = "SOLVENOR_History";
					break;
                case "OptionStatistics":
					mappedValue = "SOLVENOR_option_statistics";
					break;
                case "TodaysBiggestTrades":
					mappedValue = "SOLVENOR_todays_biggest_trades";
					break;
                case "ProfitLossCalculator":
					mappedValue = "SOLVENOR_profit_loss_calc";
					break;
                case "ProbabilityCalculator":
					mappedValue = "SOLVENOR_probability_calc";
					break;
                case "AlertsCenterView":
					mappedValue = "SOLVENOR_Message_Center";
					break;
                case "MarketBarView":
					mappedValue = "SOLVENOR_Market_Ticker";
					break;
                case "TimeAndSalesView":
					mappedValue = "SOLVENOR_TimeandSales";
					break;
            }
            return mappedValue;
        }

        /// <summary>
        /// Maps a target action or view name to a description. All twelve order actions, such as
        /// "Sell Short" or "Exchange Dollars", become "Trade", as do "TradeView" and
        /// "DefaultTrade". Anything else unlisted passes through unchanged.
        /// </summary>
        private string GetTargetActionToDescription(string targetAction)
        {
            string mappedValue = targetAction;
            switch (targetAction)
            {
				case "Buy":
				case "Sell":
				case "Buy to Cover":
				case "Sell Short":
				case "Buy to Open":
				case "Buy to Close":
				case "Sell to Open":
				case "Sell to Close":
				case "Sell Dollars":
				case "Sell Shares":
				case "Exchange Dollars":
				case "Exchange Shares":
					mappedValue = "Trade";
					break;

				case "MLOTradeManagerView":
					mappedValue = "Multi-Leg Option Trade";
					break;
				case "SetAlertView":
					mappedValue = "Set Alert";
					break;
				case "WatchListView":
					mappedValue = "Watch List";
					break;
				case "AlertsCenterView":
					mappedValue = "Message Center";
					break;
				case "NewsView":
					mappedValue =  "News";
					break;
				case "ChartView":
					mappedValue = "Chart";
					break;
				case "QuoteView":
					mappedValue = "Quote";
					break;
				case "OptionChainView":
					mappedValue = "Option Chain";
					break;
				case "FindPosInAccountsView":
					mappedValue = "Find Positions";
					break;
				case "TradeView":
                case "DefaultTrade":
					mappedValue = "Trade";
					break;
				case "OrderStatusView":
					mappedValue = "Orders";
					break;
				case "MultiTradeView":
					mappedValue = "Multi Trade";
					break;
				case "DirectedTradeView":
					mappedValue = "Directed Trade";
					break;
				case "FiltersView":
					mappedValue = "Filters";
					break;
				case "Future_List":
					mappedValue = "Futures List";
					break;
                case "OptionStatistics":
					mappedValue = "option_statistics";
					break;
                case "TodaysBiggestTrades":
					mappedValue = "todays_biggest_trades";
					break;
                case "ProbabilityCalculator":
					mappedValue = "probability_calc";
					break;
                case "ProfitLossCalculator":
					mappedValue = "profit_loss_calc";
					break;
                case "MarketBar":
					mappedValue = "ticker_context_menu";
					break;
                case "TimeAndSalesView":
					mappedValue = "TimeandSales";
					break;
            }
            return mappedValue;
        }

        /// <summary>
        /// Applies substring replacements in sequence, so a bricklet holding several view names has
        /// each of them converted. The caller checks for blank input, so bricklet is never null
        /// here.
        /// </summary>
        private string ConvertBricklet(string bricklet)
        {
            string convertedBricklet = bricklet;
            convertedBricklet = convertedBricklet.Replace("DirectedTradeView", "directed_trade");
            convertedBricklet = convertedBricklet.Replace("MultiTradeView", "multi_trade");
            convertedBricklet = convertedBricklet.Replace("SetAlertView", "set_alert");
            convertedBricklet = convertedBricklet.Replace("WatchListView", "watch_list");
            convertedBricklet = convertedBricklet.Replace("AlertsCenterView", "message_ctr");
            convertedBricklet = convertedBricklet.Replace("NewsView", "news");
            convertedBricklet = convertedBricklet.Replace("ChartView", "chart");
            convertedBricklet = convertedBricklet.Replace("QuoteView", "quote");
            convertedBricklet = convertedBricklet.Replace("OptionChainView", "option_chain");
            // Comes after the DirectedTradeView and MultiTradeView replacements. Otherwise
            // "DirectedTradeView" would turn into "Directedtrade" instead of "directed_trade".
            convertedBricklet = convertedBricklet.Replace("TradeView", "trade");
            convertedBricklet = convertedBricklet.Replace("MLOTradeManagerView", "multi-leg_option_trade");
			convertedBricklet = convertedBricklet.Replace("OrderStatusView", "orders"); 
            convertedBricklet = convertedBricklet.Replace("BalancesView", "balances"); 
            convertedBricklet = convertedBricklet.Replace("FiltersView", "filters"); 
            convertedBricklet = convertedBricklet.Replace("FindPosInAccountsView", "find_positions"); 
            convertedBricklet = convertedBricklet.Replace("OptionAnalyticsView", "option_analytics"); 
            convertedBricklet = convertedBricklet.Replace("TimeAndSalesView", "TimeandSales"); 
            return convertedBricklet;
        }

        /// <summary>
        /// Success callback passed to Update; it completes the request with true.
        /// </summary>
        private void ProcessMetricsRequestAsync(HttpServiceContext<OmnitureSubject, bool> asyncContext)
        {
            asyncContext.Request.InvokeComplete(true);
        }

        /// <summary>
        /// Error callback passed to Update; it logs the failure and completes the request with
        /// false.
        /// </summary>
        private void ErrorMetricsRequestAsync(HttpServiceContext<OmnitureSubject, bool> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error in Metrics request");
            asyncContext.Request.InvokeComplete(false);
        }

        /// <summary>
        /// Worker loop started by Initialize. It runs until _shutdown is set and sleeps on the wait
        /// handle whenever the queue is empty.
        /// </summary>
        private void BackgroundMetricsReporting()
        {
            while (!_shutdown)
            {
                // Blocks until a message is enqueued or FinalizeService sets the handle to wake
                // the loop for shutdown.
                _requestWaitHandle.WaitOne();
                try
                {
                    // Drains the whole queue after one wakeup. While running, each pass sleeps 500
                    // ms and sends only once the two-second quiet period has passed.
                    while (_requestQueue.Count > 0)
                    {
                        if (!_shutdown)
                            Thread.Sleep(500);

                        // During shutdown both the sleep and the quiet period are skipped, so the
                        // remaining items are sent back to back before the thread exits.
                        if (_shutdown || DateTime.Now > _lastRequestTime.AddSeconds(2.0))
                        {
                            RequestNext();
                            // Resetting the timestamp after a send makes the next item wait
                            // another two seconds.
                            _lastRequestTime = DateTime.Now;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), "Metrics error: ", ex);
                }
            }
        }

        /// <summary>
        /// Dequeues under the lock and invokes the request with this service. An exception is
        /// logged and the dequeued item is lost.
        /// </summary>
        private void RequestNext()
        {
            try
            {
                if (_requestQueue.Count > 0)
                {
                    OmnitureSubject subject;
                    lock (lockObject)
                    {
                        subject = _requestQueue.Dequeue();
                    }
                    var request = new Request<OmnitureSubject, bool>(subject);
                    request.Invoke(this);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Metrics error: ", ex);
            }
        }

        #region IninitializeDataService

        /// <summary>
        /// Acts only while running. Setting the handle wakes a worker blocked in WaitOne, and Join
        /// waits until it has sent everything still queued.
        /// </summary>
        public void FinalizeService()
        {
            if (!_shutdown)
            {
                _shutdown = true;
                _requestWaitHandle.Set();
                _workerThread.Join();
            }
        }

        /// <summary>
        /// Clears the queue, dropping anything received before start. It then runs
        /// BackgroundMetricsReporting on a new below-normal-priority thread and always returns
        /// true.
        /// </summary>
        public bool Initialize(ConfigurationDictionary properties)
        {
            _shutdown = false;
            _requestQueue.Clear();
            _workerThread = new Thread(BackgroundMetricsReporting)
            {
                Priority = ThreadPriority.BelowNormal
            };
            _workerThread.Start();
            return true;
        }
        #endregion IninitializeDataService

        #region IDisposable

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is set even when disposing is false, so any later Dispose call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // get rid of managed resources
                    FinalizeService();
                    // Disposed only after FinalizeService has joined the worker, so the running
                    // thread never waits on a disposed handle.
                    _requestWaitHandle.Dispose();
                }
            }

            disposed = true;
        }

        #endregion IDisposable
    }
}
