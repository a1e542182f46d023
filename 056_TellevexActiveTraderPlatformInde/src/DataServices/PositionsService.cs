/*
 * Caches brokerage positions per account and keeps them current from position alerts, serving
 * portfolio, single-position, option-strategy and hard-to-borrow requests over HTTP. A portfolio
 * request fills the shared account dictionaries from one service reply, while other callers queue
 * behind an in-flight flag and are answered together when the reply is handled. Alerts from the
 * messaging bus are matched to cached positions by account type, CUSIP and SEDOL. They either
 * patch the cached Position in place or trigger a single-position refetch whose reply is merged
 * back into the cache. When quantity and cost-basis alerts disagree, a background worker refetches
 * the position at growing intervals until they agree or the attempts run out, reporting each poll
 * through a tracking request. Request entry points, service callbacks and alert handling share one
 * monitor on the instance, and collection changes are posted to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The MEF shared creation policy makes the container hand every importer the same instance.
    /// All callers therefore see one set of caches, one in-flight flag and one set of polling
    /// workers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPositionsService))]
    public class PositionsService : BaseHttpService, IPositionsService, IMessagingListener
    {
        /// <summary>
        /// Namespace of the portfolio reply. It qualifies the account, position and most field
        /// elements there. It also qualifies the status that ParseStatus reads in the portfolio,
        /// single-position and option replies, and the htbPosition flag in both position parsers.
        /// </summary>
        private readonly XNamespace AtPositionNamespace = (XNamespace)@"http://xmlns.tellevex.com/ralrivik/at/position/2009/11/config";
        /// <summary>
        /// Namespace of the per-position fields in the single-position reply; the portfolio parser
        /// uses it only for formatFlag.
        /// </summary>
        private readonly XNamespace CdmPositionNamespace = (XNamespace)@"http://xmlns.tellevex.com/ralrivik/at/cdm/positions/2009/11";
        /// <summary>
        /// Namespace for every element of the hard-to-borrow reply, including the status read by
        /// ParseStatus.
        /// </summary>
        private readonly XNamespace AtHTBPositionNamespace = (XNamespace)@"http://xmlns.tellevex.com/ralrivik/at/htbposition/2013/03";
        /// <summary>
        /// Namespace for the option summary elements: options groups, their securities and option
        /// legs.
        /// </summary>
        private readonly XNamespace OptionSummaryNamespace = (XNamespace)@"http://xmlns.tellevex.com/ralrivik/at/optionsummary/2012/03";

        /// <summary>
        /// Error texts placed in ResponseWrapper.ErrorMessage and given to the logger.
        /// AccountPositionsFailureMessage is what a per-account request receives when its account
        /// is not in the cache.
        /// </summary>
        private const string PortfolioPositionsFailureMessage = "Error processing portfolio positions";
        private const string AccountPositionsFailureMessage = "Account not found in positions cache";
        private const string PositionErrorFailureMessage = "Error processing account positions";
        private const string OptionPositionsFailureMessage = "Error processing option positions";
        private const string HTBPositionsFailureMessage = "Error processing HTB positions";
        /// <summary>
        /// Local element names. Each is combined with one of the namespaces above before lookup, so
        /// a name on its own never matches an element.
        /// </summary>
        private const string accountTag = "account";
        private const string brokerageAccountTag = "brokerageAccount";
        private const string numberTag = "number";
        private const string positionTag = "position";
        private const string financialInstrumentTag = "financialInstrument";
        private const string symbolTag = "symbol";
        private const string cusipTag = "CUSIP";
        private const string sedolTag = "sedol";
        private const string instrumentTypeTag = "instrumentType";
        private const string tlaAssetIdTag = "tlaAssetId";
        private const string financialInstrumentNameTag = "name";
        /// <summary>
        /// Read with updateTimestampFormat. A position without this element gets DateTime's default
        /// value as both its quantity and cost-basis timestamp.
        /// </summary>
        private const string positionTimestampTag = "posLastUpdTmst";
        private const string quantityTag = "quantity";
        private const string displayQuantityTag = "displayQuantity";
        private const string formatFlagTag = "formatFlag";
        /// <summary>
        /// The portfolio parser reads displayIntradayQty and the single-position parser reads
        /// displayIntradayQuantity, so the two replies carry the intraday quantity under different
        /// names.
        /// </summary>
        private const string displayIntradayQtyTag = "displayIntradayQty";
        private const string displayIntradatQuantityTag = "displayIntradayQuantity";
        private const string acctTypeTag = "acctType";
        private const string currencyCodeTag = "currencyCode";
        private const string currencyNameTag = "currencyName";
        private const string currencySymbolTag = "currencySymbol";
        private const string basketIndTag = "basketInd";
        private const string positionCostBasisTag = "displayPositionCostBasis";
        private const string averageCostPerShareTag = "averageCostPerShare";
        private const string houseRequirementPercentageTag = "houseRequirementPercentage";
        private const string unpricedPositionIndTag = "unpricedPositionInd";
        private const string shadowIndTag = "shadowInd";
        private const string marketValueTag = "marketValue";
        private const string mostRecentValueTag = "mostRecentValue";
        private const string coreAccIndTag = "coreAcctInd";
        private const string assetCategoryTag = "assetCategory";
        private const string conversionRatioTag = "convRatio";
        private const string fdicCorePositionTag = "fdicCorePosition";
        private const string foreignPositionCostBasisTag = "foreignPositionBasis";
        private const string foreignAvgCostPerShareTag = "foreignAvgCostPerShare";
        private const string PositionNIGOTag = "positionNIGO";
        private const string BasisMethodTag = "basisMethod";
        private const string QuantityMatchCodeTag = "tlaQuantityMatchCode";
        private const string cbaIdStatusCodeTag = "cbaIdStatusCode";
        private const string faceAmountTag = "faceAmount";
        private const string factorAmountTag = "factorAmount";
        private const string mostRecentPriceTag = "mostRecentPrice";
        private const string foreignRecentValueTag = "foreignRecentValue";
        private const string foreignPrevMarketValueTag = "foreignPrevMktValue";
        private const string quoteableTag = "quoteable";
        private const string gainLossTag = "gainLoss";
        private const string gainLossPercentageTag = "gainLossPercent";
        private const string positionTypeCodeTag = "positionTypeCode";
        /// <summary>
        /// Compared with accountTASConvertedCode. Only the exact value "Y" marks a position as
        /// converted, which sends its alerts through the timestamped update paths.
        /// </summary>
        private const string accountTASConvertedTag = "acctTasConversionStatus";
        private const string htbPositionTag = "htbPosition";

        /// <summary>
        /// Names inside the hard-to-borrow reply: each htbPosition holds a security with symbol and
        /// name, plus the numeric fields below.
        /// </summary>
        private const string securityTag = "security";
        private const string nameTag = "name";
        private const string htbQuantityTag = "qty";
        private const string closePriceTag = "closePrice";
        private const string closeValueTag = "closeValue";
        private const string shortInterestRateTag = "shrtIntRate";
        private const string dailyAccrudeInterestTag = "dailyAccrudeInt";
        private const string monthlyAccrudeInterestTag = "monAccrudeInt";

        private const string accountTASConvertedCode = "Y";
        private const string shadowIndicatorSetCode = "S";
        /// <summary>
        /// Parsed with ParseExact and the invariant culture, so the text needs exactly six
        /// fractional-second digits and these separators. Any other form throws, and the whole
        /// reply ends in the handler's catch block.
        /// </summary>
        private const string updateTimestampFormat = "yyyy-MM-dd-HH.mm.ss.ffffff";

        /// <summary>
        /// Element names in the option summary reply. A Strategy comes from an options element, and
        /// each StrategyLeg comes from an optionLeg below it.
        /// </summary>
        private const string PairStrategyDescTag = "pairStartegyDesc";
        private const string LegSymbExpDateTag = "legSymExpDt";
        private const string LegStrikePriceTag = "legOpStrikePrice";
        private const string LegSymbPCIndTag = "legSymPCInd";
        private const string LegSharesTag = "legShares";
        private const string PositionBasisTag = "positionBasis";
        private const string OptionsTag = "options";
        private const string OptionLegTag = "optionLeg";
        private const string OptionLegList = "optionLegList";
        private const string SymbolTag = "symbol";
        private const string SecurityTag = "security";
        private const string LegAccountTypeTag = "legAccountTypeCode";
        private const string CbaMatchCodeTag = "cbaMatchCode";

        /// <summary>
        /// Also passed to the base class. Used by every callback for errors, and by the
        /// ResponseWrappers built on the success paths.
        /// </summary>
        private readonly ILog _logger;

        /// <summary>
        /// Writable position collections keyed by account number. The read-only dictionary below
        /// wraps each of them, and the two are always added or replaced together so a key maps to a
        /// wrapper of the current collection.
        /// </summary>
        private readonly Dictionary<string, ObservableCollection<Position>> _accountPostions;
        /// <summary>
        /// Read-only views handed to callers. A ReadOnlyObservableCollection reflects later adds
        /// and removes on the collection it wraps. Callers therefore see alert-driven changes
        /// without asking again, until a portfolio reload replaces the collection.
        /// </summary>
        private readonly Dictionary<string, ReadOnlyObservableCollection<Position>> _readOnlyAccountPositions;

        /// <summary>
        /// Same pairing for hard-to-borrow data. Filled only by ProcessHardToBorrowPositionsAsync
        /// and keyed by the request's account number.
        /// </summary>
        private readonly Dictionary<string, ObservableCollection<HardToBorrowPositionResponse>> _hardToBorrowPositions;
        private readonly Dictionary<string, ReadOnlyObservableCollection<HardToBorrowPositionResponse>> _readOnlyHardToBorrowPositions;
        /// <summary>
        /// True from the moment a portfolio fetch is issued until its success or error callback
        /// finishes. While it is set, both account-level Execute overloads queue requests instead
        /// of answering them.
        /// </summary>
        private volatile bool portfolioPositionsInFlight;
        /// <summary>
        /// Per-account requests received during a portfolio fetch. FireUpdatesAllPositions answers
        /// each from the refreshed cache and empties the list.
        /// </summary>
        private List<Request<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>>> _startupAcctPosRequests;
        /// <summary>
        /// Portfolio requests received during a fetch. All of them receive the same response object
        /// as the request that started the fetch.
        /// </summary>
        private List<Request<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>>> _pendingRequests;
        /// <summary>
        /// Stop events of the polling workers, keyed by Position. A worker adds its own entry when
        /// it starts, and StopBackgroundWorker signals and removes it.
        /// </summary>
        private Dictionary<Position, AutoResetEvent> _missingOrMismatchedAlertWorkers;
        /// <summary>
        /// Guards _missingOrMismatchedAlertWorkers. The polling threads take only this lock, not
        /// the instance monitor, when they read or change that dictionary.
        /// </summary>
        private object _autoResetEventLock = new object();
        /// <summary>
        /// Successive waits of a polling worker: 30, 60, 90 and 120 seconds, so the last refetch
        /// comes about 300 seconds after the worker starts. RequestMismatchedPosition compares
        /// against FourthCallbackTimespan to recognise the final attempt.
        /// </summary>
        private TimeSpan FirstCallbackTimespan = new TimeSpan(0, 0, 30);
        private TimeSpan SecondCallbackTimespan = new TimeSpan(0, 1, 0);
        private TimeSpan ThirdCallbackTimespan = new TimeSpan(0, 1, 30);
        private TimeSpan FourthCallbackTimespan = new TimeSpan(0, 2, 0);

        /// <summary>
        /// Wraps a service callback so it runs inside lock(this), the same monitor taken by the
        /// Execute overloads and the alert handler. Cache writes from HTTP callbacks therefore
        /// never overlap request handling on another thread. Monitor is reentrant, so code already
        /// holding the lock can call a locking overload on the same thread.
        /// </summary>
        private AsyncResponseCallback<P, R> GetShuntedAction<P, R>(Action<HttpServiceContext<P, R>> action)
        {
            return context => { lock (this) { action(context); } };
        }

        [ImportingConstructor]
        public PositionsService([Import]IConfiguration configuration, [Import]ILog logger) : base(configuration, logger)
        {
            _logger = logger;
            _pendingRequests = new List<Request<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>>>();
            _startupAcctPosRequests = new List<Request<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>>>();
            _accountPostions = new Dictionary<string, ObservableCollection<Position>>();
            _readOnlyAccountPositions = new Dictionary<string, ReadOnlyObservableCollection<Position>>();
            _hardToBorrowPositions = new Dictionary<string, ObservableCollection<HardToBorrowPositionResponse>>();
            _readOnlyHardToBorrowPositions = new Dictionary<string, ReadOnlyObservableCollection<HardToBorrowPositionResponse>>();

            _missingOrMismatchedAlertWorkers = new Dictionary<Position, AutoResetEvent>();

            // Two subscriptions to position alerts result from this. The one inside Subscribe only
            // logs; the one below processes each alert under the instance lock, so alert handling
            // cannot interleave with service callbacks.
            Subscribe();
            MessagingService<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject.PositionAlertSubject>.Instance.Subscribe(alert =>
            {
                lock (this)
                {
                    ProcessPositionAlert(alert);
                }
            });
        }

        /// <summary>
        /// Answers a request for one account's positions without contacting the service. During a
        /// portfolio fetch the request waits in _startupAcctPosRequests. Otherwise it receives the
        /// cached read-only collection with CACHED status, or APPLICATION_ERROR and a null response
        /// when the account is not cached. Nothing here starts a fetch, so a portfolio request has
        /// to fill the cache first.
        /// </summary>
        public void Execute(Request<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>> request)
        {
            lock (this)
            {
                if (portfolioPositionsInFlight)
                {
                    // Queued rather than answered from the cache, because the running fetch
                    // replaces this account's collection when it arrives.
                    _startupAcctPosRequests.Add(request);
                }
                else if (_readOnlyAccountPositions.Keys.Contains(request.RequestParams) && _readOnlyAccountPositions[request.RequestParams] != null)
                {
                    // CACHED rather than OK. The same read-only collection is returned on every
                    // call until a reload replaces it.
                    request.InvokeComplete(
                        new ResponseWrapper<ReadOnlyObservableCollection<Position>>(null)
                        {
                            Status = ResponseStatusCode.CACHED,
                            Response = _readOnlyAccountPositions[request.RequestParams]
                        });
                }
                else
                {
                    request.InvokeComplete(
                        new ResponseWrapper<ReadOnlyObservableCollection<Position>>(null)
                        {
                            Status = ResponseStatusCode.APPLICATION_ERROR,
                            Response = null,
                            ErrorMessage = AccountPositionsFailureMessage
                        });
                }
            }
        }
        
        /// <summary>
        /// Returns the positions of every account. The first call with an empty cache and no fetch
        /// running sets the in-flight flag and asks the portfolio endpoint. Calls arriving before
        /// the reply are queued, and later calls get the cached dictionary with CACHED status. A
        /// cache emptied by logout or disconnect makes the next call fetch again.
        /// </summary>
        public void Execute(Request<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>> request)
        {
            lock (this)
            {
                if (portfolioPositionsInFlight)
                {
                    // Joins the fetch already running instead of issuing a second portfolio call.
                    _pendingRequests.Add(request);
                }
                else if (_readOnlyAccountPositions.Count == 0)
                {
                    // Set inside the lock before Update, so any caller that takes the lock
                    // afterwards queues. ProcessAllAccountPositionsAsync clears it in its finally
                    // block, and HandleAllAccountPositionsExceptionAsync clears it as its first
                    // step.
                    portfolioPositionsInFlight = true;
                    
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    
                    Update(_endpoints["PortfolioPositionsEndPoint"], request, parameters,
                        GetShuntedAction<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>>(ProcessAllAccountPositionsAsync),
                        GetShuntedAction<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>>(HandleAllAccountPositionsExceptionAsync), string.Empty);
                }
                else
                {
                    request.InvokeComplete(
                        new ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>(null)
                        {
                            Status = ResponseStatusCode.CACHED,
                            Response = _readOnlyAccountPositions
                        });
                }
            }
        }

        /// <summary>
        /// Fetches all positions of one account. ProcessSingleAccountPositionsAsync then picks out
        /// the one matching the request's CUSIP, SEDOL and account type. RequestPosition reaches
        /// the service through this overload. It takes no lock itself; the shunted callbacks do.
        /// </summary>
        public void Execute(Request<PositionRequest, ResponseWrapper<Position>> request)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // ACCNUM is the only parameter sent. CUSIP, SEDOL and account type are applied only to
            // the reply.
            parameters.Add("ACCNUM", request.RequestParams.AccountNumber);
            
            Update(_endpoints["PositionsEndpoint"], request, parameters,
                GetShuntedAction<PositionRequest, ResponseWrapper<Position>>(ProcessSingleAccountPositionsAsync),
                GetShuntedAction<PositionRequest, ResponseWrapper<Position>>(HandleSingleAccountPositionsExceptionAsync), string.Empty);
        }

        /// <summary>
        /// Reports one cost-basis poll attempt to the tracking endpoint, with the delay text and
        /// the alert type reported as missing. null is passed as the success callback, and
        /// HandleCostBasisPolledExceptionAsync completes the request on error.
        /// </summary>
        public void Execute(Request<CostBasisPolledRequest, object> request)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("TIMESPAN", request.RequestParams.RequestTimeSpan);
            parameters.Add("MISSING_ALERT", request.RequestParams.MissingAlert);

            Update(_endpoints["CostBasisPolledEndpoint"], request, parameters, null, HandleCostBasisPolledExceptionAsync, string.Empty);
        }

        /// <summary>
        /// Fetches the option strategy summary for an account on every call; nothing is cached. The
        /// symbol to filter on stays in the request for ProcessOptionPositionsAsync.
        /// </summary>
        public void Execute(Request<OptionSummaryRequest, ResponseWrapper<List<Strategy>>> request)
        {
            lock (this)
            {
                string accountnumber = request.RequestParams.AccountNumber;

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("ACCNUM", accountnumber);

                Update(_endpoints["OptionSummaryEndPoint"], request, parameters,
                    GetShuntedAction<OptionSummaryRequest, ResponseWrapper<List<Strategy>>>(ProcessOptionPositionsAsync),
                    GetShuntedAction<OptionSummaryRequest, ResponseWrapper<List<Strategy>>>(HandleOptionPositionsExceptionAsync), string.Empty);
            }
        }

        /// <summary>
        /// Hard-to-borrow data is cached by account number alone. When the account has an entry,
        /// the cached collection is returned with CACHED status, even if the request's Cusip
        /// differs from the one that filled it. Otherwise the account and CUSIP are sent to the
        /// service.
        /// </summary>
        public void Execute(Request<HardToBorrowPositionRequest, ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>> request)
        {
            lock (this)
            {
                string accountnumber = request.RequestParams.AccountNumber;

                if (_readOnlyHardToBorrowPositions.Count > 0 && _readOnlyHardToBorrowPositions.ContainsKey(accountnumber))
                { 
                    request.InvokeComplete(
                        new ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>(null)
                        {
                            Status = ResponseStatusCode.CACHED,
                            Response = _readOnlyHardToBorrowPositions[accountnumber]
                        });

                    // Returning here keeps a cached answer from also starting a service call.
                    return;
                }

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("ACCNUM", request.RequestParams.AccountNumber);
                parameters.Add("CUSIPNUM", request.RequestParams.Cusip);

                Update(_endpoints["HardToBorrowPositionsEndpoint"], request, parameters, 
                    GetShuntedAction<HardToBorrowPositionRequest, ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>>(ProcessHardToBorrowPositionsAsync),
                    GetShuntedAction<HardToBorrowPositionRequest, ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>>(HandlesHardToBorrowPositionsExceptionAsync), string.Empty);
            }
        }

        /// <summary>
        /// Applies one position alert to the cache. Only Alert states that have an AccountItem and
        /// a non-blank account type and CUSIP are handled. The extraction helpers return empty
        /// strings for message types other than SPPOS, MCPOS and CBUPD, so any other type stops at
        /// the blank check. Every alert that gets past these checks and finds no cached position
        /// leads to a refetch.
        /// </summary>
        private void ProcessPositionAlert(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject.PositionAlertSubject alertSubject)
        {

            // State objects of any other type are ignored.
            if (!(alertSubject.State is Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Alert))
            {
                return;
            }

            Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Alert alert = alertSubject.State as Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Alert;
            if (alert.AccountItem == null)
            {
                return;
            }

            // Each helper reads from the cost-basis or the position payload depending on the
            // message type, so an unrecognised type yields blank strings here.
            string accountType = GetPositionAlertTypeFromAlert(alert);
            string cusip = GetPositionCusipFromAlert(alert);
            string sedol = GetPositionSedolFromAlert(alert);


            //Look up how many positions have the accountType, Cusip
            //if > 1 for SPPOS Alert then make a request for the position
            //else search dic collection and update the position or make a request for the position if needed



            if (string.IsNullOrWhiteSpace(accountType) || string.IsNullOrWhiteSpace(cusip))
            {
                return;
            }
            
            Position existingPosition = null;
            // MCPOS alerts without a SEDOL are matched on the alert's currency symbol against
            // Position.Symbol, across all account types. Currency positions get a trailing "=" on
            // Symbol during parsing, so only a symbol in that same form matches. All other alerts
            // match on account type, CUSIP and SEDOL.
            if ("MCPOS".Equals(alert.MessageType) && string.IsNullOrWhiteSpace(alert.PositionAlertData.Sedol))
            {
                existingPosition = GetMatchingCurrency(alert.AccountNumber, alert.PositionAlertData.CurrencySymbol);
            }
            else
            {
                existingPosition = GetMatchingPosition(alert.AccountNumber, cusip, sedol, accountType);
            }

            // Does the position exist in the cache
            if (existingPosition != null)
            {
                // SPPOS carries a quantity. When more than one cached position in the account
                // shares this type and CUSIP, the position is refetched instead of patching the
                // one that matched. Otherwise converted accounts go through the timestamp checks
                // of UpdateConvertedPosition, and other accounts just take the quantity.
                if ("SPPOS".Equals(alert.MessageType))
                {
                    if (MultipleCusipMatches(cusip, alert.AccountNumber, accountType))
                    {
                        RequestPosition(alert.AccountNumber, accountType, cusip, sedol);
                    }
                    else if (existingPosition.AccountTASConverted)
                    {
                        UpdateConvertedPosition(alert, alert.AccountItem, existingPosition);
                    }
                    else
                    {
                        UpdateUnconvertedPosition(alert, alert.AccountItem, existingPosition);
                    }
                }
                else if ("MCPOS".Equals(alert.MessageType))
                {
                    // MCPOS alerts always take the unconverted path, whatever AccountTASConverted
                    // holds.
                    UpdateUnconvertedPosition(alert, alert.AccountItem, existingPosition);
                }
                else if ("CBUPD".Equals(alert.MessageType))
                {
                    // CBUPD alerts carry cost basis. They change the position only for converted
                    // accounts; an unconverted match leaves the cache untouched.
                    if (MultipleCusipMatches(cusip, alert.AccountNumber, accountType))
                    {
                        RequestPosition(alert.AccountNumber, accountType, cusip, sedol);
                    }
                    else if (existingPosition.AccountTASConverted)
                    {
                        UpdateConvertedPositionCostBasis(alert, alert.AccountItem, existingPosition);    
                    }
                }
            }
            else
            {
                // Applies to all three message types, so even a cost-basis alert for a position
                // not in the cache leads to a fetch that can add it.
                RequestPosition(alert.AccountNumber, accountType, cusip, sedol);
            }
            
        }
        
    /// <summary>
    /// Handles the reply to a single-position fetch. The reply is parsed into Position objects for
    /// its one brokerage account, and the one matching the request's CUSIP, SEDOL and account type
    /// is chosen. It is either added to the cache or copied over the cached instance, so existing
    /// references see the new values. Any exception, including one from parsing, completes the
    /// request with APPLICATION_ERROR.
    /// </summary>
    protected void ProcessSingleAccountPositionsAsync(HttpServiceContext<PositionRequest, ResponseWrapper<Position>> asyncContext)
        {
            ResponseWrapper<Position> response = new ResponseWrapper<Position>(_logger);
            string accountNumber = asyncContext.Request.RequestParams.AccountNumber;
            try
            {
                // Parse XML document
                XDocument doc = asyncContext.Context.XmlData;
                // ParseStatus sets a status from the reply before parsing. The no-document branch
                // and the success path below both overwrite it.
                response.ParseStatus(doc, AtPositionNamespace, MethodBase.GetCurrentMethod().Name);

                if (doc == null)
                {
                    response.Status = ResponseStatusCode.APPLICATION_ERROR;
                    response.ErrorMessage = PositionErrorFailureMessage;
                    response.Response = null;
                    asyncContext.Request.InvokeComplete(response);
                    return;
                }

                // SingleOrDefault expects exactly one brokerageAccount. Two or more make it throw,
                // and none leaves accounts null so the next read throws; either way the catch
                // block answers. International and currency positions take cost basis and average
                // cost from the foreign fields, while USDCostBasis and USDCostPerShare always come
                // from the dollar fields. A formatFlag of 2 makes CloseQuantity 0 without reading
                // displayQuantity, and currency symbols get "=" appended, so XYZ becomes XYZ=. The
                // nested anonymous projections produce the @t.t.t paths.
                var accounts = doc.Descendants(AtPositionNamespace + brokerageAccountTag).Select(account => new
                {
                    AccountNumber = account.Element(AtPositionNamespace + numberTag).Value,
                    AccountPositions = account.Descendants(AtPositionNamespace + positionTag).Select(
                        position => new { position, AssetCategory = (AssetCategory)position.GetElemValue(CdmPositionNamespace + assetCategoryTag, Convert.ToInt32) }).Select(
                        @t => new { t, financialInstrumentElement = @t.position.Descendants(CdmPositionNamespace + financialInstrumentTag).FirstOrDefault() }).Select(
                        @t => new { t, updateTimestamp = @t.t.position.Element(CdmPositionNamespace + positionTimestampTag) == null ? new DateTime() : DateTime.ParseExact(@t.t.position.GetElemValue(CdmPositionNamespace + positionTimestampTag), updateTimestampFormat, CultureInfo.InvariantCulture) }).Select(
                        @t => new Position
                        {
                            HasIntradayActivity = "S".Equals(@t.t.t.position.GetElemValue(CdmPositionNamespace + shadowIndTag)),
                            AccountType = @t.t.t.position.Element(CdmPositionNamespace + acctTypeTag) != null ? @t.t.t.position.Element(CdmPositionNamespace + acctTypeTag).Value : "",
                            CloseQuantity = @t.t.t.position.GetElemValue(CdmPositionNamespace + formatFlagTag, Convert.ToInt32) == 2
                                                    ? 0
                                                    : Convert.ToDecimal(@t.t.t.position.Element(CdmPositionNamespace + displayQuantityTag).Value),
                            IntradayQuantity = @t.t.t.position.Element(CdmPositionNamespace + displayIntradatQuantityTag) != null ? Convert.ToDecimal(@t.t.t.position.Element(CdmPositionNamespace + displayIntradatQuantityTag).Value) : new decimal(0),
                            CurrencyCode = @t.t.t.position.Element(CdmPositionNamespace + currencyCodeTag) != null ? @t.t.t.position.Element(CdmPositionNamespace + currencyCodeTag).Value : "",
                            CurrencyName = @t.t.t.position.Element(CdmPositionNamespace + currencyNameTag) != null ? @t.t.t.position.Element(CdmPositionNamespace + currencyNameTag).Value : "",
                            CurrencySymbol = @t.t.t.position.Element(CdmPositionNamespace + currencySymbolTag) != null ? @t.t.t.position.Element(CdmPositionNamespace + currencySymbolTag).Value : "",
                            BasketIndicator = @t.t.t.position.Element(CdmPositionNamespace + basketIndTag) != null ? Convert.ToBoolean(@t.t.t.position.Element(CdmPositionNamespace + basketIndTag).Value) : false,
                            AccountTASConverted = accountTASConvertedCode.Equals(@t.t.t.position.GetElemValue(CdmPositionNamespace + accountTASConvertedTag)),
                            PositionNIGO = ((@t.t.t.position.Element(CdmPositionNamespace + PositionNIGOTag) != null) && @t.t.t.position.Element(CdmPositionNamespace + PositionNIGOTag).Value.ToUpper().Equals("Y")),
                            BasisMethod = @t.t.t.position.Element(CdmPositionNamespace + BasisMethodTag) != null ? @t.t.t.position.Element(CdmPositionNamespace + BasisMethodTag).Value : "",
                            QuantityMatchCode = @t.t.t.position.Element(CdmPositionNamespace + QuantityMatchCodeTag) != null ? @t.t.t.position.Element(CdmPositionNamespace + QuantityMatchCodeTag).Value : "",
                            CBAIdStatusCode = (CostBasisRecalcStatusCode)@t.t.t.position.GetElemValue(CdmPositionNamespace + cbaIdStatusCodeTag, Convert.ToInt32),
                            LatestCostBasisUpdateTimestamp = @t.updateTimestamp,
                            LatestQuantityUpdateTimestamp = @t.updateTimestamp,
                            PositionCostBasis = @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryInternational) || @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryCurrency) ? @t.t.t.position.GetElemValue(CdmPositionNamespace + foreignPositionCostBasisTag, Convert.ToDecimal) : @t.t.t.position.GetElemValue(CdmPositionNamespace + positionCostBasisTag, ConvertCostBasis),
                            USDCostBasis = @t.t.t.position.GetElemValue(CdmPositionNamespace + positionCostBasisTag, ConvertCostBasis),
                            AverageCostPerShare = @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryInternational) || @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryCurrency) ? @t.t.t.position.GetElemValue(CdmPositionNamespace + foreignAvgCostPerShareTag, Convert.ToDecimal) : @t.t.t.position.GetElemValue(CdmPositionNamespace + averageCostPerShareTag, Convert.ToDecimal),
                            USDCostPerShare = @t.t.t.position.GetElemValue(CdmPositionNamespace + averageCostPerShareTag, Convert.ToDecimal),
                            HouseRequirementPercentage = @t.t.t.position.Element(CdmPositionNamespace + houseRequirementPercentageTag) != null ? Convert.ToDecimal(@t.t.t.position.Element(CdmPositionNamespace + houseRequirementPercentageTag).Value) : new decimal(0),
                            UnpricedPositionIndicator = @t.t.t.position.Element(CdmPositionNamespace + unpricedPositionIndTag) != null ? Convert.ToBoolean(@t.t.t.position.Element(CdmPositionNamespace + unpricedPositionIndTag).Value) : false,
                            IsCorePosition = @t.t.t.position.Element(CdmPositionNamespace + coreAccIndTag) != null ? Convert.ToBoolean(@t.t.t.position.Element(CdmPositionNamespace + coreAccIndTag).Value) : false,
                            IsFDICCorePosition = @t.t.t.position.Element(CdmPositionNamespace + fdicCorePositionTag) != null ? Convert.ToBoolean(@t.t.t.position.Element(CdmPositionNamespace + fdicCorePositionTag).Value) : false,
                            ConversionRatio = @t.t.t.position.GetElemValue(CdmPositionNamespace + conversionRatioTag, 1.0, txt =>
                            {
                                // TryParse leaves 0 for unparseable text, and zero becomes 1. So
                                // "0" and "abc" both give a ratio of 1, while "2.5" gives 2.5; the
                                // parsed ratio is never zero.
                                double value;
                                double.TryParse(txt, out value);
                                if (value == 0) { value = 1; }
                                return value;
                            }),
                            PositionAssetCategory = @t.t.t.AssetCategory,
                            Symbol = @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryCurrency) ? @t.t.financialInstrumentElement.GetElemValue(CdmPositionNamespace + symbolTag)+ "=" : @t.t.financialInstrumentElement.GetElemValue(CdmPositionNamespace + symbolTag),
                            Cusip = @t.t.financialInstrumentElement.GetElemValue(CdmPositionNamespace + cusipTag, ""),
                            SEDOL = @t.t.t.position.GetElemValue(CdmPositionNamespace + sedolTag),
                            InstrumentType = @t.t.financialInstrumentElement.GetElemValue(CdmPositionNamespace + instrumentTypeTag, ""),
                            InstrumentName = @t.t.financialInstrumentElement.GetElemValue(CdmPositionNamespace + financialInstrumentNameTag, ""),
                            RawMarketValue = @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryInternational) ? @t.t.t.position.GetElemValue(CdmPositionNamespace + foreignRecentValueTag, new decimal(0), Convert.ToDecimal) : @t.t.t.position.GetElemValue(CdmPositionNamespace + marketValueTag, new decimal(0), Convert.ToDecimal),
                            CloseValue = @t.t.t.position.GetElemValue(CdmPositionNamespace + foreignPrevMarketValueTag, new decimal(0), Convert.ToDecimal),
                            MostRecentValue = @t.t.t.position.GetElemValue(CdmPositionNamespace + mostRecentValueTag, new decimal(0), Convert.ToDecimal),
                            FaceAmount = @t.t.t.position.GetElemValue(CdmPositionNamespace + faceAmountTag, Convert.ToDecimal),
                            FactorAmount = @t.t.t.position.GetElemValue(CdmPositionNamespace + factorAmountTag, Convert.ToDecimal),
                            MostRecentPrice = @t.t.t.position.GetElemValue(CdmPositionNamespace + mostRecentPriceTag, Convert.ToDouble),
                            IsQuotable = @t.t.t.position.GetElemValue(CdmPositionNamespace + quoteableTag, Convert.ToBoolean),
                            GainLoss = @t.t.t.position.GetElemValue(CdmPositionNamespace + gainLossTag, ConvertToNullableDouble),
                            GainLossPercentage = @t.t.t.position.GetElemValue(CdmPositionNamespace + gainLossPercentageTag, ConvertToNullableDouble),
                            AssetId = @t.t.t.position.GetElemValue(CdmPositionNamespace + tlaAssetIdTag),
                            PositionTypeCode = @t.t.t.position.GetElemValue(CdmPositionNamespace + positionTypeCodeTag),
                            IsHTBPosition = @t.t.t.position.GetElemValue(AtPositionNamespace + htbPositionTag, Convert.ToBoolean)
                        }).ToList()
                    }).SingleOrDefault();

                if (accounts.AccountPositions != null)
                {
                    // The request's CUSIP, SEDOL and account type pick the position out of the
                    // reply using the same rules applied to the cache, so a request with a SEDOL
                    // ignores the CUSIP.
                    var cusip = asyncContext.Request.RequestParams.Cusip;
                    var sedol = asyncContext.Request.RequestParams.Sedol;
                    var accountType = asyncContext.Request.RequestParams.AccountType;
                    var newPosition = GetMatchingPosition(accounts.AccountPositions, cusip, sedol, accountType);
                    if (newPosition == null)
                    {
                        // Fail because we didn't find any matching positions in the service results
                        // This should never happen; but if it does fail the initial request
                        response.Status = ResponseStatusCode.APPLICATION_ERROR;
                        response.ErrorMessage = PositionErrorFailureMessage;
                        asyncContext.Request.InvokeComplete(response);
                    }
                    else
                    {
                        // Copying into the cached instance rather than swapping it keeps valid the
                        // object already held by the collection, by polling workers and as a key
                        // in _missingOrMismatchedAlertWorkers.
                        Position existingPosition = GetMatchingPosition(accountNumber, cusip, sedol, accountType);
                        if(existingPosition == null)
                        {
                            // Position isn't in the cache.  Add it
                            AddPosition(asyncContext.Request.RequestParams.AccountNumber, newPosition);
                            // The response carries the new instance. AddPosition posts the insert
                            // to the UI thread, so the collection may not hold it yet when the
                            // caller receives it, and it is never added when the account has no
                            // cached collection.
                            response.Response = newPosition;
                        }
                        else
                        {
                            // Position is in the cache.  Update the cache.
                            newPosition.CopyTo(existingPosition);
                            // Quantity is read after the copy, so a refetch that shows a closed
                            // position drops it. The removal is also posted to the UI thread.
                            if (existingPosition.Quantity == 0)
                            {
                                RemovePosition(asyncContext.Request.RequestParams.AccountNumber, existingPosition);
                            }
                            response.Response = existingPosition;
                        }
                        // Once a match is found, OK replaces whatever status ParseStatus had set.
                        response.Status = ResponseStatusCode.OK;

                        // We have a complete response to the request.  Let the system know.
                        asyncContext.Request.InvokeComplete(response);
                    }
                }
            }
            catch (Exception ex)
            {
                // Parsing, conversion and matching failures all end here with a null response.
                _logger.Error(MethodBase.GetCurrentMethod(), PositionErrorFailureMessage, ex);
                response.Status = ResponseStatusCode.APPLICATION_ERROR;
                response.ErrorMessage = PositionErrorFailureMessage;
                response.Response = null;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Handles the portfolio reply. Each account element replaces that account's collection and
        /// wrapper; accounts absent from the reply keep their old entries, and the dictionary field
        /// is returned. Every exit, including no document and an exception, completes the starting
        /// request and flushes the queued requests through FireUpdatesAllPositions. The finally
        /// block then clears the in-flight flag.
        /// </summary>
        protected void ProcessAllAccountPositionsAsync(HttpServiceContext<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>> asyncContext)
        {
            ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>> response = new ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>(_logger);
             
            try
            {
                // Parse XML document
                XDocument doc = asyncContext.Context.XmlData;
                // The no-document branch keeps the status ParseStatus sets here; the success path
                // overwrites it with OK.
                response.ParseStatus(doc, AtPositionNamespace, MethodBase.GetCurrentMethod().Name);

                // With no document, the starting request and the queued ones get the existing
                // cache as it stands, and nothing is parsed or replaced.
                if (doc == null)
                {
                    response.Response = _readOnlyAccountPositions;
                    asyncContext.Request.InvokeComplete(response);
                    FireUpdatesAllPositions(response);
                    return;
                }

                // The query is lazy: nothing is parsed until the foreach below. A malformed
                // position therefore throws partway through, and accounts handled before it stay
                // replaced while later ones keep their old data. Unlike the single-position
                // parser, fields are read in the portfolio namespace, except formatFlag. The
                // quantity comes from quantity rather than displayQuantity, with 0 as the default,
                // and FaceAmount, FactorAmount and MostRecentPrice also default to 0.
                var accounts = doc.Descendants(AtPositionNamespace + accountTag).Select(account => new
                    {
                        AccountNumber = account.Element(AtPositionNamespace + numberTag).Value,
                        AccountPositions = account.Descendants(AtPositionNamespace + positionTag).Select(position => new{position, AssetCategory = (AssetCategory)position.GetElemValue(AtPositionNamespace + assetCategoryTag, Convert.ToInt32)}).Select(
                            @t => new {@t, financialInstrumentElement = @t.position.Descendants(AtPositionNamespace + financialInstrumentTag).FirstOrDefault()}).Select(
                            @t => new { @t, updateTimestamp = @t.t.position.Element(AtPositionNamespace + positionTimestampTag) == null ? new DateTime() : DateTime.ParseExact(@t.t.position.GetElemValue(AtPositionNamespace + positionTimestampTag), updateTimestampFormat, CultureInfo.InvariantCulture)}).Select(
                            @t => new Position()
                                {
                                    HasIntradayActivity = "S".Equals(@t.t.t.position.GetElemValue(AtPositionNamespace + shadowIndTag)),
                                    AccountType = @t.t.t.position.Element(AtPositionNamespace + acctTypeTag) != null ? @t.t.t.position.Element(AtPositionNamespace + acctTypeTag).Value : "",
                                    CloseQuantity = @t.t.t.position.GetElemValue(CdmPositionNamespace + formatFlagTag, Convert.ToInt32) == 2
                                                            ? 0
                                                            : @t.t.t.position.GetElemValue(AtPositionNamespace + quantityTag, new decimal(0), Convert.ToDecimal),
                                    IntradayQuantity = @t.t.t.position.GetElemValue(AtPositionNamespace + displayIntradayQtyTag, new decimal(0), Convert.ToDecimal),
                                    CurrencyCode = @t.t.t.position.Element(AtPositionNamespace + currencyCodeTag) != null ? @t.t.t.position.Element(AtPositionNamespace + currencyCodeTag).Value : "",
                                    CurrencyName = @t.t.t.position.Element(AtPositionNamespace + currencyNameTag) != null ? @t.t.t.position.Element(AtPositionNamespace + currencyNameTag).Value : "",
                                    CurrencySymbol = @t.t.t.position.Element(AtPositionNamespace + currencySymbolTag) != null ? @t.t.t.position.Element(AtPositionNamespace + currencySymbolTag).Value : "",
                                    BasketIndicator = @t.t.t.position.Element(AtPositionNamespace + basketIndTag) != null ? Convert.ToBoolean(@t.t.t.position.Element(AtPositionNamespace + basketIndTag).Value) : false,
                                    AccountTASConverted = accountTASConvertedCode.Equals(@t.t.t.position.GetElemValue(AtPositionNamespace + accountTASConvertedTag)),
                                    PositionNIGO = ((@t.t.t.position.Element(AtPositionNamespace + PositionNIGOTag) != null) && @t.t.t.position.Element(AtPositionNamespace + PositionNIGOTag).Value.ToUpper().Equals("Y")),
                                    BasisMethod = @t.t.t.position.Element(AtPositionNamespace + BasisMethodTag) != null ? @t.t.t.position.Element(AtPositionNamespace + BasisMethodTag).Value : "",
                                    CBAIdStatusCode = (CostBasisRecalcStatusCode)@t.t.t.position.GetElemValue(AtPositionNamespace + cbaIdStatusCodeTag, Convert.ToInt32),
                                    QuantityMatchCode = @t.t.t.position.Element(AtPositionNamespace + QuantityMatchCodeTag) != null ? @t.t.t.position.Element(AtPositionNamespace + QuantityMatchCodeTag).Value : "",
                                    LatestCostBasisUpdateTimestamp = @t.updateTimestamp,
                                    LatestQuantityUpdateTimestamp = @t.updateTimestamp,
                                    PositionCostBasis = @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryInternational) || @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryCurrency) ? @t.t.t.position.GetElemValue(AtPositionNamespace + foreignPositionCostBasisTag, Convert.ToDecimal) : @t.t.t.position.GetElemValue(AtPositionNamespace + positionCostBasisTag, ConvertCostBasis),
                                    USDCostBasis = @t.t.t.position.GetElemValue(AtPositionNamespace + positionCostBasisTag, ConvertCostBasis),
                                    AverageCostPerShare = @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryInternational) || @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryCurrency) ? @t.t.t.position.GetElemValue(AtPositionNamespace + foreignAvgCostPerShareTag, Convert.ToDecimal) : @t.t.t.position.GetElemValue(AtPositionNamespace + averageCostPerShareTag, Convert.ToDecimal),
                                    USDCostPerShare = @t.t.t.position.GetElemValue(AtPositionNamespace + averageCostPerShareTag, Convert.ToDecimal),
                                    HouseRequirementPercentage = @t.t.t.position.Element(AtPositionNamespace + houseRequirementPercentageTag) != null ? Convert.ToDecimal(@t.t.t.position.Element(AtPositionNamespace + houseRequirementPercentageTag).Value) : new decimal(0),
                                    UnpricedPositionIndicator = @t.t.t.position.Element(AtPositionNamespace + unpricedPositionIndTag) != null ? Convert.ToBoolean(@t.t.t.position.Element(AtPositionNamespace + unpricedPositionIndTag).Value) : false,
                                    IsCorePosition = @t.t.t.position.Element(AtPositionNamespace + coreAccIndTag) != null ? Convert.ToBoolean(@t.t.t.position.Element(AtPositionNamespace + coreAccIndTag).Value) : false,
                                    IsFDICCorePosition = @t.t.t.position.Element(AtPositionNamespace + fdicCorePositionTag) != null ? Convert.ToBoolean(@t.t.t.position.Element(AtPositionNamespace + fdicCorePositionTag).Value) : false,
                                    ConversionRatio = @t.t.t.position.GetElemValue(AtPositionNamespace + conversionRatioTag, 1.0, txt =>
                                        {
                                            // Same rule as the single-position parser: zero or
                                            // unparseable text gives 1.
                                            double value;
                                            double.TryParse(txt, out value);
                                            if (value == 0) { value = 1; }
                                            return value;
                                        }),
                                    PositionAssetCategory = @t.t.t.AssetCategory,
                                    Symbol = @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryCurrency) ? @t.t.financialInstrumentElement.GetElemValue(AtPositionNamespace + symbolTag,"")+ "=" : @t.t.financialInstrumentElement.GetElemValue(AtPositionNamespace + symbolTag, ""),
                                    Cusip = @t.t.financialInstrumentElement.GetElemValue(AtPositionNamespace + cusipTag, ""),
                                    SEDOL = @t.t.t.position.GetElemValue(AtPositionNamespace + sedolTag),
                                    InstrumentType = @t.t.financialInstrumentElement.GetElemValue(AtPositionNamespace + instrumentTypeTag, ""),
                                    InstrumentName = @t.t.financialInstrumentElement.GetElemValue(AtPositionNamespace + financialInstrumentNameTag, ""),
                                    RawMarketValue = @t.t.t.AssetCategory.Equals(AssetCategory.AssetCategoryInternational) ? @t.t.t.position.GetElemValue(AtPositionNamespace + foreignRecentValueTag, new decimal(0), Convert.ToDecimal) : @t.t.t.position.GetElemValue(AtPositionNamespace + marketValueTag, new decimal(0), Convert.ToDecimal),
                                    CloseValue = @t.t.t.position.GetElemValue(AtPositionNamespace + foreignPrevMarketValueTag, new decimal(0), Convert.ToDecimal),
                                    MostRecentValue = @t.t.t.position.GetElemValue(AtPositionNamespace + mostRecentValueTag, new decimal(0), Convert.ToDecimal),
                                    FaceAmount = @t.t.t.position.GetElemValue(AtPositionNamespace + faceAmountTag, new decimal(0), Convert.ToDecimal),
                                    FactorAmount = @t.t.t.position.GetElemValue(AtPositionNamespace + factorAmountTag, new decimal(0), Convert.ToDecimal),
                                    MostRecentPrice = @t.t.t.position.GetElemValue(AtPositionNamespace + mostRecentPriceTag, 0.0, Convert.ToDouble),
                                    IsQuotable = @t.t.t.position.GetElemValue(AtPositionNamespace + quoteableTag, Convert.ToBoolean),
                                    GainLoss = @t.t.t.position.GetElemValue(AtPositionNamespace + gainLossTag, ConvertToNullableDouble),
                                    GainLossPercentage = @t.t.t.position.GetElemValue(AtPositionNamespace + gainLossPercentageTag, ConvertToNullableDouble),
                                    AssetId = @t.t.t.position.GetElemValue(AtPositionNamespace + tlaAssetIdTag),
                                    PositionTypeCode = @t.t.t.position.GetElemValue(AtPositionNamespace + positionTypeCodeTag),
                                    IsHTBPosition = @t.t.t.position.GetElemValue(AtPositionNamespace + htbPositionTag, Convert.ToBoolean)
                                }).ToList()
                        });

                // Each account gets a new ObservableCollection and a new read-only wrapper rather
                // than having its contents replaced. A caller still holding a collection returned
                // earlier keeps the old instance, whose positions no longer receive alert updates.
                // The fresh collections reach callers through the dictionary in the response.
                foreach (var account in accounts)
                {
                    if (_accountPostions.ContainsKey(account.AccountNumber))
                    {
                        _accountPostions[account.AccountNumber] = new ObservableCollection<Position>(account.AccountPositions);
                        _readOnlyAccountPositions[account.AccountNumber] = new ReadOnlyObservableCollection<Position>(_accountPostions[account.AccountNumber]);
                    }
                    else
                    {
                        _accountPostions.Add(account.AccountNumber, new ObservableCollection<Position>(account.AccountPositions));
                        _readOnlyAccountPositions.Add(account.AccountNumber, new ReadOnlyObservableCollection<Position>(_accountPostions[account.AccountNumber]));
                    }
                }

                // The dictionary field itself is assigned to the response, so later reloads and
                // the logout clear act on the same dictionary object.
                response.Response = _readOnlyAccountPositions;
                response.Status = ResponseStatusCode.OK;
                asyncContext.Request.InvokeComplete(response);
                FireUpdatesAllPositions(response);
            }
            catch (Exception ex)
            {
                // The cache as it stands is still returned, with APPLICATION_ERROR, so a partially
                // applied reload is what callers see. Queued per-account requests get errors
                // because FireUpdatesAllPositions checks this status.
                _logger.Error(MethodBase.GetCurrentMethod(), PortfolioPositionsFailureMessage, ex);
                response.Response = _readOnlyAccountPositions;
                response.Status = ResponseStatusCode.APPLICATION_ERROR;
                asyncContext.Request.InvokeComplete(response);
                FireUpdatesAllPositions(response);
            }
            finally
                {
                    // Cleared last, after the queues are flushed. The callback holds the instance
                    // lock, so other threads cannot add to the queues between the flush and this
                    // reset.
                    portfolioPositionsInFlight = false;
                }
                }
        /// <summary>
        /// Error callback for a single-position fetch. It completes the request with an error only
        /// when the account number is a key in the cache; for other accounts it only logs.
        /// </summary>
        protected void HandleSingleAccountPositionsExceptionAsync(HttpServiceContext<PositionRequest, ResponseWrapper<Position>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), PositionErrorFailureMessage);

            if (_readOnlyAccountPositions.Keys.Contains(asyncContext.Request.RequestParams.AccountNumber))
            { 
                asyncContext.Request.InvokeComplete(
                    new ResponseWrapper<Position>(null)
                    {
                        Status = ResponseStatusCode.APPLICATION_ERROR,
                        ErrorMessage = PositionErrorFailureMessage
                    });
            }
        }

        /// <summary>
        /// Error callback for the portfolio fetch. The flag is cleared first, so a caller answered
        /// below can start a new portfolio fetch at once. The cached dictionary, possibly empty,
        /// goes back with APPLICATION_ERROR, and every queued per-account request receives an
        /// error.
        /// </summary>
        protected void HandleAllAccountPositionsExceptionAsync(HttpServiceContext<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>> asyncContext)
        {
            portfolioPositionsInFlight = false;

            _logger.Error(MethodBase.GetCurrentMethod(), PortfolioPositionsFailureMessage);
            var response =
                new ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>(null)
                {
                    Status = ResponseStatusCode.APPLICATION_ERROR,
                    Response = _readOnlyAccountPositions
                };
            asyncContext.Request.InvokeComplete(response);
            FireUpdatesAllPositions(response);
        }
        
        /// <summary>
        /// Completes a failed tracking request with a bare object; nothing in it is read.
        /// </summary>
        protected void HandleCostBasisPolledExceptionAsync(HttpServiceContext<CostBasisPolledRequest, object> asyncContext)
        {
            asyncContext.Request.InvokeComplete(new object());
        }

        /// <summary>
        /// Builds the option strategies that involve the requested symbol. An options element is
        /// kept once for each direct security child with that symbol, so an element with two such
        /// children yields two identical strategies. Each kept element becomes a Strategy whose
        /// legs come from every optionLeg below it, and the list is sorted by strategy name. No
        /// match gives a null response with the status left by ParseStatus.
        /// </summary>
        protected void ProcessOptionPositionsAsync(HttpServiceContext<OptionSummaryRequest, ResponseWrapper<List<Strategy>>> asyncContext)
        {
            ResponseWrapper<List<Strategy>> response = new ResponseWrapper<List<Strategy>>(_logger);            

            // Compared with each security's symbol using string.Equals, so case matters.
            string SymbolBeingChecked = asyncContext.Request.RequestParams.Symbol;

            try
            {
                // Parse XML document
                XDocument doc = asyncContext.Context.XmlData;
                response.ParseStatus(doc, AtPositionNamespace, MethodBase.GetCurrentMethod().Name);

                // Only APPLICATION_ERROR stops here; any other status from ParseStatus goes on to
                // parsing and is kept in the response.
                if (response.Status == ResponseStatusCode.APPLICATION_ERROR)
                {
                    response.ErrorMessage = OptionPositionsFailureMessage;
                    response.Response = null;
                    asyncContext.Request.InvokeComplete(response);
                    return;
                }

                // Strategy.Symbol is the first security found anywhere under the options element
                // in document order. Leg quantities go from double to Int64 through Convert, which
                // rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. Leg PositionNIGO
                // needs an exact "Y", whereas the position parsers upper-case the text first. A
                // leg without an expiration element gets a null date.
                var strategies = doc.Descendants(OptionSummaryNamespace + OptionsTag).SelectMany(optionElem => optionElem.Elements(OptionSummaryNamespace + securityTag), (optionElem, sec) => new { optionElem, sec })
                    .Where(optionSecurity => optionSecurity.sec.GetElemValue(OptionSummaryNamespace + symbolTag).Equals(SymbolBeingChecked))
                    .Select(optionSecurity => optionSecurity.optionElem).Select(optionElem => new Strategy
                    {
                        Name = optionElem.GetElemValue(OptionSummaryNamespace + PairStrategyDescTag),
                        Symbol = optionElem.Descendants(OptionSummaryNamespace + securityTag).Select(sec => sec.GetElemValue(OptionSummaryNamespace + symbolTag)).FirstOrDefault(),
                        Legs = new ObservableCollection<StrategyLeg>(optionElem.Descendants(OptionSummaryNamespace + OptionLegTag).Select(leg =>
                               new StrategyLeg
                               {
                                   Symbol = leg.Descendants(OptionSummaryNamespace + securityTag).Select(sec => sec.GetElemValue(OptionSummaryNamespace + symbolTag)).FirstOrDefault(),
                                   ExpirationDate = leg.Element(OptionSummaryNamespace + LegSymbExpDateTag) != null ? leg.GetElemValue(OptionSummaryNamespace + LegSymbExpDateTag, Convert.ToDateTime) : (DateTime?)null,
                                   Strike = leg.GetElemValue(OptionSummaryNamespace + LegStrikePriceTag),
                                   AccountType = leg.GetElemValue(OptionSummaryNamespace + LegAccountTypeTag),
                                   CallPutIndicator = leg.GetElemValue(OptionSummaryNamespace + LegSymbPCIndTag),
                                   Quantity = Convert.ToInt64(leg.GetElemValue(OptionSummaryNamespace + LegSharesTag, Convert.ToDouble)),
                                   EvalPrice = leg.GetElemValue(OptionSummaryNamespace + PositionBasisTag, Convert.ToDouble),
                                   PositionNIGO = leg.GetElemValue(OptionSummaryNamespace + PositionNIGOTag).Equals("Y") ? true : false,
                                   CbaMatchCode = leg.GetElemValue(OptionSummaryNamespace + CbaMatchCodeTag)
                               }))
                    }).OrderBy(item => item.Name).ToList();

                // An empty result is reported as a null Response, not an empty list.
                if (strategies.Count > 0) { response.Response = strategies; }
                else { response.Response = null; }

                asyncContext.Request.InvokeComplete(response);
            }

            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), OptionPositionsFailureMessage, ex);
                response.Status = ResponseStatusCode.APPLICATION_ERROR;
                response.ErrorMessage = OptionPositionsFailureMessage;
                response.Response = null;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Error callback. It always completes with APPLICATION_ERROR and no strategies, since
        /// option summaries have no cache to fall back on.
        /// </summary>
        protected void HandleOptionPositionsExceptionAsync(HttpServiceContext<OptionSummaryRequest, ResponseWrapper<List<Strategy>>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), OptionPositionsFailureMessage);
            asyncContext.Request.InvokeComplete(
                new ResponseWrapper<List<Strategy>>(null)
                {
                    Status = ResponseStatusCode.APPLICATION_ERROR,
                    ErrorMessage = OptionPositionsFailureMessage,
                    Response = null
                });
        }

        /// <summary>
        /// Handles the hard-to-borrow reply. Each htbPosition element becomes a
        /// HardToBorrowPositionResponse, with symbol and name taken from its first security
        /// element. The list replaces the account's cached collection and wrapper, so the next
        /// Execute for that account is answered from the cache.
        /// </summary>
        protected void ProcessHardToBorrowPositionsAsync(HttpServiceContext<HardToBorrowPositionRequest, ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>> asyncContext)
        {
            ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>> response = new ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>(_logger);
            
            try
            {
                // Parse XML document
                XDocument doc = asyncContext.Context.XmlData;
                response.ParseStatus(doc, AtHTBPositionNamespace, MethodBase.GetCurrentMethod().Name);
                // No document: the request completes with ParseStatus's status and no response
                // set, and the cache stays as it was.
                if (doc == null)
                {
                    asyncContext.Request.InvokeComplete(response);
                    return;
                }

                var hardToBorrowPositions = doc.Descendants(AtHTBPositionNamespace + htbPositionTag).Select(position => new { position, securityElem = position.Descendants(AtHTBPositionNamespace + securityTag).FirstOrDefault() })
                    .Select(htb => new HardToBorrowPositionResponse
                    {
                        Symbol = htb.securityElem.GetElemValue(AtHTBPositionNamespace + symbolTag, ""),
                        Name = htb.securityElem.GetElemValue(AtHTBPositionNamespace + nameTag, ""),
                        Quantity = htb.position.GetElemValue(AtHTBPositionNamespace + htbQuantityTag, 0.0, Convert.ToDouble),
                        ClosePrice = htb.position.GetElemValue(AtHTBPositionNamespace + closePriceTag, 0.0, Convert.ToDouble),
                        CloseValue = htb.position.GetElemValue(AtHTBPositionNamespace + closeValueTag, 0.0, Convert.ToDouble),
                        ShortInterestRate = htb.position.GetElemValue(AtHTBPositionNamespace + shortInterestRateTag, 0.0, Convert.ToDouble),
                        DailyAccrudeInterest = htb.position.GetElemValue(AtHTBPositionNamespace + dailyAccrudeInterestTag, 0.0, Convert.ToDouble),
                        MonthlyAccrudeInterest = htb.position.GetElemValue(AtHTBPositionNamespace + monthlyAccrudeInterestTag, 0.0, Convert.ToDouble)
                    }).ToList();

                // convert to list of specialized htb responses
                // check existing position
                // update or add new dictionary entry
                var accountNumber = asyncContext.Request.RequestParams.AccountNumber;

                // Both dictionaries are written together so the read-only entry always wraps the
                // current writable collection. An account already cached gets new instances rather
                // than refilled ones.
                if (_hardToBorrowPositions.ContainsKey(accountNumber))
                {
                    _hardToBorrowPositions[accountNumber] = new ObservableCollection<HardToBorrowPositionResponse>(hardToBorrowPositions);
                    _readOnlyHardToBorrowPositions[accountNumber] = new ReadOnlyObservableCollection<HardToBorrowPositionResponse>(_hardToBorrowPositions[accountNumber]);
                }
                else
                {
                    _hardToBorrowPositions.Add(accountNumber, new ObservableCollection<HardToBorrowPositionResponse>(hardToBorrowPositions));
                    _readOnlyHardToBorrowPositions.Add(accountNumber, new ReadOnlyObservableCollection<HardToBorrowPositionResponse>(_hardToBorrowPositions[accountNumber]));
                }

                response.Response = _readOnlyHardToBorrowPositions[accountNumber];
                response.Status = ResponseStatusCode.OK;
                
                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception ex)
            {
                // A parsing failure leaves the cache untouched, since the list is built completely
                // before either dictionary is written.
                _logger.Error(MethodBase.GetCurrentMethod(), HTBPositionsFailureMessage, ex);
                response.Status = ResponseStatusCode.APPLICATION_ERROR;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Error callback. It returns the account's cached collection when there is one, otherwise
        /// null, together with APPLICATION_ERROR.
        /// </summary>
        protected void HandlesHardToBorrowPositionsExceptionAsync(HttpServiceContext<HardToBorrowPositionRequest, ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), HTBPositionsFailureMessage);
            ReadOnlyObservableCollection<HardToBorrowPositionResponse> cachedPositions;
            _readOnlyHardToBorrowPositions.TryGetValue(asyncContext.Request.RequestParams.AccountNumber, out cachedPositions);
            asyncContext.Request.InvokeComplete(
                new ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>(null)
                {
                    Status = ResponseStatusCode.APPLICATION_ERROR,
                    Response = cachedPositions
                });
        }

        /// <summary>
        /// Subscribes to the messaging bus. The position alert subscription here only logs; the
        /// processing one is set up in the constructor. On LoggedOut or Disconnected the four cache
        /// dictionaries are emptied, which makes the next portfolio request fetch again. The
        /// in-flight flag, the queued requests and the polling workers are not touched.
        /// </summary>
        public void Subscribe()
        {
            MessagingService<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject.PositionAlertSubject>.Instance.Subscribe(subject =>
            {
                _logger.Info(string.Format("PostionsService: Position alert received"));
            });

            MessagingService<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject.ApplicationStateSubject>.Instance.Subscribe(subject =>
            {
                // Other application states leave the caches alone.
                if (subject.Equals(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject.ApplicationStateSubject.LoggedOut) ||
                    subject.Equals(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject.ApplicationStateSubject.Disconnected))
                {
                    _logger.Info(string.Format("PostionsService: Clear cache"));
                    // Clear rather than replace, so the dictionary handed out earlier in responses
                    // becomes empty too.
                    _readOnlyAccountPositions.Clear();
                    _accountPostions.Clear();
                    _readOnlyHardToBorrowPositions.Clear();
                    _hardToBorrowPositions.Clear();
                }
            });
        }

        public void Unsubscribe()
        {
        }

        #region Private Methods
        /// <summary>
        /// Parses with double.TryParse in the current culture. Unparseable or empty text gives null
        /// instead of 0, so "12.5" yields 12.5 and "n/a" yields null. TryParse overwrites the NaN
        /// start value in both cases.
        /// </summary>
        internal double? ConvertToNullableDouble(string inValue)
        {
            double parsedValue = Double.NaN;
            if (Double.TryParse(inValue, out parsedValue))
            {
                return parsedValue;
            }
            return null;
        }

        /// <summary>
        /// Strips every "$" and parses the rest in the current culture. Blank input, or text that
        /// still fails to parse, gives 0. For example "$12.50" becomes 12.50 and "$-" becomes 0.
        /// </summary>
        internal decimal ConvertCostBasis(string value)
        {
          decimal result = 0;
          if (!String.IsNullOrWhiteSpace(value))
          {
            value = value.Replace("$", string.Empty);
            decimal.TryParse(value, out result);
          }
          return result;
        }

        /// <summary>
        /// Looks up the account's cached read-only collection. An uncached account gives null
        /// rather than an exception.
        /// </summary>
        private Position GetMatchingPosition(string accountNumber, string cusip, string sedol, string accountType)
        {
            ReadOnlyObservableCollection<Position> accountPositions;
            if (_readOnlyAccountPositions.TryGetValue(accountNumber, out accountPositions))
            {
                return GetMatchingPosition(accountPositions, cusip, sedol, accountType);
            }
            return null;
        }

        /// <summary>
        /// Finds one position by rules used for both the cache and a refetch reply. A blank CUSIP
        /// or account type gives null. Without a SEDOL, only positions that also lack one can
        /// match, on account type and CUSIP. With a SEDOL, account type and SEDOL decide and the
        /// CUSIP is ignored. For two positions sharing type and CUSIP where one carries SEDOL S1, a
        /// lookup without SEDOL returns the other; the first match in collection order wins.
        /// </summary>
        private Position GetMatchingPosition(IList<Position> accountPositions, string cusip, string sedol, string accountType)
        {
            if (string.IsNullOrWhiteSpace(cusip) || string.IsNullOrWhiteSpace(accountType))
            {
                return null;
            }

            Position positionMatch = null;
            if (string.IsNullOrWhiteSpace(sedol))
            {
                //no sedol so try matching on cusip
                positionMatch = accountPositions.FirstOrDefault(pos => accountType.Equals(pos.AccountType) && cusip.Equals(pos.Cusip) && string.IsNullOrWhiteSpace(pos.SEDOL));
            }
            else
            {
                //has sedol so try matching sedol
                positionMatch = accountPositions.FirstOrDefault(pos => accountType.Equals(pos.AccountType) && sedol.Equals(pos.SEDOL));
            }

            return positionMatch;
        }

        /// <summary>
        /// Matches on Symbol alone, across all account types. A blank account number or symbol, or
        /// an uncached account, gives null; the first match wins.
        /// </summary>
        private Position GetMatchingCurrency(string accountNumber, string symbol)
        {
            if (string.IsNullOrWhiteSpace(accountNumber) || string.IsNullOrWhiteSpace(symbol))
            {
                return null;
            }

            Position positionMatch = null;
            ReadOnlyObservableCollection<Position> accountPositions;
            if (_readOnlyAccountPositions.TryGetValue(accountNumber, out accountPositions))
            {
                positionMatch = accountPositions.FirstOrDefault(pos => symbol.Equals(pos.Symbol));
            }

            return positionMatch;
        }

        /// <summary>
        /// Counts positions with this account type and CUSIP, whatever their SEDOL. Two positions
        /// sharing type and CUSIP, one with a SEDOL and one without, count as two and give true.
        /// Blank arguments or an uncached account give false.
        /// </summary>
        private bool MultipleCusipMatches(string cusip, string accountNumber, string accountType)
        {
            if (string.IsNullOrWhiteSpace(cusip) || string.IsNullOrWhiteSpace(accountType) || string.IsNullOrWhiteSpace(accountNumber))
            {
                return false;
            }
            
            bool multipleMatches = false;
            ReadOnlyObservableCollection<Position> accountPositions;
            if (_readOnlyAccountPositions.TryGetValue(accountNumber, out accountPositions))
            {
                multipleMatches = accountPositions.Where(pos => accountType.Equals(pos.AccountType) && cusip.Equals(pos.Cusip)).Count() > 1;
            }

            return multipleMatches;
        }

        /// <summary>
        /// CBUPD reads the account type ID from the cost-basis data; SPPOS and MCPOS read it from
        /// the position data. The value from AccountTypeConverter.FromID is then compared with
        /// Position.AccountType. Other message types give an empty string, which
        /// ProcessPositionAlert rejects.
        /// </summary>
        private string GetPositionAlertTypeFromAlert(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Alert alert)
        {
            string accountType = string.Empty;

            if ("CBUPD".Equals(alert.MessageType))
            {
                accountType = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters.AccountTypeConverter.FromID(alert.CostBasisAlertData.AccountType);
            }
            else if ("SPPOS".Equals(alert.MessageType) || "MCPOS".Equals(alert.MessageType))
            {
                accountType = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters.AccountTypeConverter.FromID(alert.PositionAlertData.AccountType);
            }

            return accountType;
        }

        /// <summary>
        /// Same payload split as the account type: cost-basis data for CBUPD, position data for
        /// SPPOS and MCPOS, and an empty string otherwise.
        /// </summary>
        private string GetPositionCusipFromAlert(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Alert alert)
        {
            string cusip = string.Empty;

            if ("CBUPD".Equals(alert.MessageType))
            {
                cusip = alert.CostBasisAlertData.Cusip;
            }
            else if ("SPPOS".Equals(alert.MessageType) || "MCPOS".Equals(alert.MessageType))
            {
                cusip = alert.PositionAlertData.Cusip;
            }

            return cusip;
        }

        /// <summary>
        /// Only position alerts carry a SEDOL. CBUPD lookups therefore always take the no-SEDOL
        /// branch of GetMatchingPosition and only reach positions that have no SEDOL.
        /// </summary>
        private string GetPositionSedolFromAlert(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Alert alert)
        {
            string sedol = string.Empty;

            if ("SPPOS".Equals(alert.MessageType) || "MCPOS".Equals(alert.MessageType))
            {
                sedol = alert.PositionAlertData.Sedol;
            }

            return sedol;
        }

        /// <summary>
        /// Applies a quantity alert with no timestamp checks. The alert's quantity replaces
        /// IntradayQuantity, and a resulting Quantity of zero removes the position from the
        /// collection under acc.Number.
        /// </summary>
        private void UpdateUnconvertedPosition(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Alert alert, Account acc, Position pos)
        {
            pos.HasIntradayActivity = true;
            // Only "0" is changed; any other match code is left as it is.
            if ("0".Equals(pos.QuantityMatchCode))
            {
                pos.QuantityMatchCode = "1";
            }
            pos.IntradayQuantity = (decimal)alert.PositionAlertData.Quantity;

            if (pos.Quantity == 0)
            {
                RemovePosition(acc.Number, pos);
            }
        }

        /// <summary>
        /// Applies a quantity alert to a converted account. Alerts not newer than the stored
        /// quantity timestamp are ignored. A newer one stops any polling, stores quantity and
        /// timestamp, then either finds cost basis in step or marks the position in progress and
        /// starts polling. For example, if an earlier CBUPD left LatestInpiTimestamp at T and
        /// TempCBAIdStatusCode at Matching, an SPPOS stamped T with the same quantity promotes
        /// Matching and sets the match code to "0".
        /// </summary>
        private void UpdateConvertedPosition(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Alert alert, Account acc, Position pos)
        {
            DateTime updateTime = alert.PositionAlertData.UpdateTimestamp;
            
            // Positions parsed without a timestamp element hold DateTime's default value here, so
            // HasValue is true and any real alert time passes the comparison.
            if (!pos.LatestQuantityUpdateTimestamp.HasValue || (updateTime > pos.LatestQuantityUpdateTimestamp.Value))
            {
                // stop any existing timer for this position
                StopBackgroundWorker(pos);

                pos.HasIntradayActivity = true;
                pos.IntradayQuantity = (decimal)alert.PositionAlertData.Quantity;
                pos.LatestQuantityUpdateTimestamp = updateTime;

                // A zero quantity in the alert closes the position, which is removed without any
                // cost-basis bookkeeping.
                if (pos.IntradayQuantity == 0)
                {
                    RemovePosition(acc.Number, pos);
                }
                else
                {
                    // In step means the last cost-basis alert referred to exactly this quantity
                    // timestamp, and the position's Quantity equals the alert quantity.
                    if (pos.LatestInpiTimestamp != null && pos.LatestInpiTimestamp.Value.Equals(pos.LatestQuantityUpdateTimestamp.Value) && pos.Quantity == (decimal)alert.PositionAlertData.Quantity)
                    {
                        //updates stopped and upi and costbasis in sync
                        if (pos.TempCBAIdStatusCode != CostBasisRecalcStatusCode.Undefined)
                        {
                            pos.CBAIdStatusCode = pos.TempCBAIdStatusCode;
                            pos.TempCBAIdStatusCode = CostBasisRecalcStatusCode.Undefined;
                        }
                        // Only Matching clears the mismatch flag; any other status leaves "1".
                        pos.QuantityMatchCode = pos.CBAIdStatusCode == CostBasisRecalcStatusCode.Matching ? "0" : "1";
                    }
                    else
                    {
                        // Out of step: the position shows InProgress and "1" until a later alert
                        // or a refetch settles it.
                        pos.QuantityMatchCode = "1";
                        pos.CBAIdStatusCode = CostBasisRecalcStatusCode.InProgress;
                        StartBackgroundWorker(pos);
                    }
                }
            }
        }

        /// <summary>
        /// Applies a cost-basis alert to a converted account. BasisMethod becomes "Lot" before any
        /// check, so even an ignored alert changes it. A newer alert stops polling and stores cost
        /// basis, per-share cost and both timestamps. The recalculation status is applied only when
        /// quantity and INPI time line up with the last quantity alert; otherwise it is parked in
        /// TempCBAIdStatusCode for UpdateConvertedPosition to promote, and polling starts.
        /// </summary>
        private void UpdateConvertedPositionCostBasis(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Alert alert, Account acc, Position pos)
        {
            DateTime updateTime = alert.CostBasisAlertData.UpdateTimestamp;
            DateTime inpiTime = alert.CostBasisAlertData.InpiUpdateTimestamp;
            
            pos.BasisMethod = "Lot";

            // A zero-quantity cost-basis alert changes nothing beyond BasisMethod, timestamps
            // included.
            if (alert.CostBasisAlertData.Quantity == 0) { return; }

            if (!pos.LatestCostBasisUpdateTimestamp.HasValue || (updateTime > pos.LatestCostBasisUpdateTimestamp.Value))
            {
                // stop any existing timer for this position
                StopBackgroundWorker(pos);

                pos.HasIntradayActivity = true;
                pos.PositionCostBasis = (decimal)alert.CostBasisAlertData.CostBasis;
                pos.AverageCostPerShare = (decimal)alert.CostBasisAlertData.CostBasisPerShare;
                pos.LatestCostBasisUpdateTimestamp = updateTime;
                pos.LatestInpiTimestamp = inpiTime;

                if (pos.Quantity == (decimal)alert.CostBasisAlertData.Quantity)
                {
                    // The alert's INPI time has to equal the stored quantity timestamp, which ties
                    // this cost basis to the exact quantity update the cache holds.
                    if (pos.LatestQuantityUpdateTimestamp != null && pos.LatestQuantityUpdateTimestamp.Value.Equals(inpiTime))
                    {
                        pos.CBAIdStatusCode = alert.CostBasisAlertData.RecalcStatCode;
                        pos.TempCBAIdStatusCode = CostBasisRecalcStatusCode.Undefined;
                        pos.QuantityMatchCode = pos.CBAIdStatusCode == CostBasisRecalcStatusCode.Matching ? "0" : "1";
                    }
                    else
                    {
                        pos.QuantityMatchCode = "1";
                        pos.CBAIdStatusCode = CostBasisRecalcStatusCode.InProgress;
                        pos.TempCBAIdStatusCode = alert.CostBasisAlertData.RecalcStatCode;
                        StartBackgroundWorker(pos);
                    }
                }
                else
                {
                    // The quantities differ, so the cost basis refers to a quantity the cache has
                    // not seen; its status waits in the temporary field while polling runs.
                    pos.QuantityMatchCode = "1";
                    pos.CBAIdStatusCode = CostBasisRecalcStatusCode.InProgress;
                    pos.TempCBAIdStatusCode = alert.CostBasisAlertData.RecalcStatCode;
                    StartBackgroundWorker(pos);
                }
            }
        }

        /// <summary>
        /// Builds a PositionRequest and runs it through this service, so it goes to
        /// Execute(PositionRequest). ProcessSingleAccountPositionsAsync merges the reply into the
        /// cache before completing the request. onComplete, when given, receives the Position
        /// carried by the response.
        /// </summary>
        private void RequestPosition(string accountNumber, string accountType, string cusip, string sedol, Action<Position> onComplete = null)
        {
            PositionRequest request = new PositionRequest()
            {
                AccountNumber = accountNumber,
                Cusip = cusip,
                Sedol = sedol,
                AccountType = accountType
            };

            new Request<PositionRequest, ResponseWrapper<Position>>
                (request, response =>
                {
                    if (onComplete != null)
                    {
                        onComplete(response.Result.Response);
                    }
                })
                .Invoke(this);
        }

        /// <summary>
        /// Adds a fetched position to an account's collection on the UI thread; accounts without a
        /// cached collection are skipped. The add runs later, so the match is checked again inside
        /// the posted action under the instance lock. If the position appeared in the meantime, its
        /// values are copied over the existing one instead, and a zero quantity removes it.
        /// </summary>
        private void AddPosition(string accountNumber, Position positionToAdd)
        {
            ObservableCollection<Position> accountPositions;
            if (_accountPostions.TryGetValue(accountNumber, out accountPositions))
            {
                UISync.Post(() =>
                                {
                                    lock (this)
                                    {
                                        var existingPosition = GetMatchingPosition(accountNumber, positionToAdd.Cusip, positionToAdd.SEDOL, positionToAdd.AccountType);
                                        if (existingPosition == null)
                                        {
                                            accountPositions.Add(positionToAdd);
                                        }
                                        else
                                        {
                                            positionToAdd.CopyTo(existingPosition);
                                            if (existingPosition.Quantity == 0)
                                            {
                                                RemovePosition(accountNumber, existingPosition);
                                            }
                                        }
                                    }
                                });
            }
        }

        /// <summary>
        /// Removes a position through the UI thread. Membership is checked now and the removal
        /// happens later, so true means the removal was queued, not that it has run. False means
        /// the account is uncached or the position is not in its collection.
        /// </summary>
        private bool RemovePosition(string accountNumber, Position positionToRemove)
        {
            ObservableCollection<Position> accountPositions; 
            if (_accountPostions.TryGetValue(accountNumber, out accountPositions) && accountPositions.Contains(positionToRemove))
            {
                UISync.Post(() =>
                                {
                                    lock (this)
                                    { 
                                        accountPositions.Remove(positionToRemove);
                                    }
                                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a polling worker unless one is already registered for this position. The worker
        /// thread adds its own stop event to _missingOrMismatchedAlertWorkers when it begins
        /// running MissingOrMismatchedAlertTimerTick.
        /// </summary>
        private void StartBackgroundWorker(Position pos)
        {
            if (!_missingOrMismatchedAlertWorkers.ContainsKey(pos))
            {
                //start a background process to poll the service for updated position info
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += MissingOrMismatchedAlertTimerTick;
                worker.RunWorkerAsync(pos);
            }
        }

        /// <summary>
        /// Signals the position's stop event and forgets it; unknown positions are ignored. An
        /// AutoResetEvent stays set until a wait consumes it, so the worker returns at its next
        /// wait even if it is busy with a request. Both converted-update paths call this before
        /// applying a newer alert.
        /// </summary>
        private void StopBackgroundWorker(Position pos)
        {
            lock (_autoResetEventLock)
            {
                if (_missingOrMismatchedAlertWorkers.ContainsKey(pos))
                {
                    //stop the background process
                    _missingOrMismatchedAlertWorkers[pos].Set();
                    _missingOrMismatchedAlertWorkers.Remove(pos);
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. The alert type reported as missing comes from the two
        /// timestamps. No quantity timestamp gives "SPPOS"; a cost-basis timestamp that is absent
        /// or older than the quantity one gives "CBUPD"; otherwise it is "SPPOS". The worker then
        /// waits 30, 60, 90 and 120 seconds in turn, refetching after each timeout, and returns
        /// early whenever its stop event is set.
        /// </summary>
        private void MissingOrMismatchedAlertTimerTick(object sender, DoWorkEventArgs args)
        {
            //polls the service four times at growing intervals; stops when set signaled (costbasis match)
            Position pos = args.Argument as Position;
            // FirstOrDefault on a dictionary yields a default pair when no collection holds the
            // position, and that pair's Key is null; the first attempt checks for this.
            string accountNumber = _accountPostions.FirstOrDefault(acc => acc.Value.Contains(pos)).Key;
            string missingAlert = pos.LatestQuantityUpdateTimestamp == null ? "SPPOS" : (pos.LatestCostBasisUpdateTimestamp == null || pos.LatestCostBasisUpdateTimestamp < pos.LatestQuantityUpdateTimestamp) ? "CBUPD" : "SPPOS";
            // Created unsignalled, and registered only if no entry exists for the position yet.
            AutoResetEvent stopEvent = new AutoResetEvent(false);
            
            lock (_autoResetEventLock)
            {
                if (!_missingOrMismatchedAlertWorkers.ContainsKey(pos))
                {
                    _missingOrMismatchedAlertWorkers.Add(pos, stopEvent);
                }
            }
            
            // The first attempt also needs an account number; a position that is in no cached
            // collection ends the worker without a request. Later attempts reuse the number found
            // here.
            if (stopEvent.WaitOne(FirstCallbackTimespan))
            {
                return;
            }
            else if (pos != null && !string.IsNullOrWhiteSpace(accountNumber))
            {
                RequestMismatchedPosition(pos, accountNumber, FirstCallbackTimespan, missingAlert);
            }
            else
            {
                return;
            }

            if (stopEvent.WaitOne(SecondCallbackTimespan))
            {
                return;
            }
            else if (pos != null)
            {
                RequestMismatchedPosition(pos, accountNumber, SecondCallbackTimespan, missingAlert);
            }
            else
            {
                return;
            }

            if (stopEvent.WaitOne(ThirdCallbackTimespan))
            {
                return;
            }
            else if (pos != null)
            {
                RequestMismatchedPosition(pos, accountNumber, ThirdCallbackTimespan, missingAlert);
            }
            else
            {
                return;
            }

            if (stopEvent.WaitOne(FourthCallbackTimespan))
            {
                return;
            }
            else if (pos != null)
            {
                RequestMismatchedPosition(pos, accountNumber, FourthCallbackTimespan, missingAlert);
            }
            else
            {
                return;
            }
            
            // After the fourth attempt the entry is removed, so a later mismatch can start a new
            // worker for the same position.
            lock (_autoResetEventLock)
            {
                //all attempts completed remove the worker
                if (_missingOrMismatchedAlertWorkers.ContainsKey(pos))
                {
                    _missingOrMismatchedAlertWorkers.Remove(pos);
                }
            }
        }

        /// <summary>
        /// Refetches the position for one polling attempt. When the reply arrives, the cached
        /// position is checked: a match code of "0" or a status of Unavailable or Unmatching ends
        /// polling. An unsettled result on the last interval is reported as "Abandoned". Each
        /// attempt also reports its delay in minutes.
        /// </summary>
        private void RequestMismatchedPosition(Position pos, string accountNumber, TimeSpan time , string missingAlert)
        {
            RequestPosition(accountNumber, pos.AccountType, pos.Cusip, pos.SEDOL, newPosition =>
                                                                              {
                                                                                  if (newPosition != null)
                                                                                  {
                                                                                      // Clears the parked status on the returned position,
                                                                                      // which is the cached instance whenever the merge
                                                                                      // found one.
                                                                                      newPosition.TempCBAIdStatusCode = CostBasisRecalcStatusCode.Undefined;
                                                                                      
                                                                                      // These checks read pos, the cached instance that
                                                                                      // the merge has just overwritten while it is still
                                                                                      // in the cache, rather than the returned object.
                                                                                      if ("0".Equals(pos.QuantityMatchCode) || pos.CBAIdStatusCode == CostBasisRecalcStatusCode.Unavailable ||
                                                                                          pos.CBAIdStatusCode == CostBasisRecalcStatusCode.Unmatching)
                                                                                      {
                                                                                        StopBackgroundWorker(pos);
                                                                                      }
                                                                                      else
                                                                                      {
                                                                                          //last attempt to reqeust the position and it still wasn't in sync
                                                                                          if (time.Equals(FourthCallbackTimespan))
                                                                                          {
                                                                                              // Only on the fourth interval; an unsettled result
                                                                                              // earlier lets the worker go on to its next wait.
                                                                                              MakeCostBasisPollTrackingRequest("Abandoned", missingAlert);
                                                                                          }
                                                                                      }
                                                                                  }
                                                                              });

            //timespan displayed as interval in minutes to at most two decimal places
            var delay = (time.Hours * 60) + time.Minutes + (time.Seconds/60.0);
            // For the four intervals this sends "0.5", "1", "1.5" and "2"; 90 seconds gives 0 + 1
            // + 30/60.0 = 1.5. The text is formatted in the current culture, so the decimal
            // separator follows it.
            MakeCostBasisPollTrackingRequest(delay.ToString("0.##"), missingAlert);
        }

        /// <summary>
        /// Sends a tracking request through Execute(CostBasisPolledRequest). No completion callback
        /// is passed, so its result is not observed here.
        /// </summary>
        private void MakeCostBasisPollTrackingRequest(string time, string missingAlert)
        {
            var request = new CostBasisPolledRequest()
                                           {
                                               MissingAlert = missingAlert,
                                               RequestTimeSpan = time
                                           };

            new Request<CostBasisPolledRequest, object>(request).Invoke(this);
        }

        /// <summary>
        /// Answers everything queued during a portfolio fetch and empties both queues. All
        /// portfolio requests get the same response object. A per-account request gets OK and its
        /// collection only when the status is not APPLICATION_ERROR and the account has a non-null
        /// entry; otherwise it gets APPLICATION_ERROR with AccountPositionsFailureMessage. It runs
        /// inside the instance lock held by the shunted callbacks, so other threads cannot add to
        /// the queues meanwhile.
        /// </summary>
        private void FireUpdatesAllPositions(ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>> response)
        {
            // Notify listers that we are complete and any additional tasks they may have can now take place.
            if (_pendingRequests.Count > 0)
            {
                _pendingRequests.ForEach(request => request.InvokeComplete(response));
                //clear out the pending requests
                _pendingRequests.Clear();
            }

            if (_startupAcctPosRequests.Count > 0)
            {
                _startupAcctPosRequests.ForEach(request =>
                                                    {
                                                        ReadOnlyObservableCollection<Position> positions = null;

                                                        if (response.Status != ResponseStatusCode.APPLICATION_ERROR && _readOnlyAccountPositions.TryGetValue(request.RequestParams, out positions) && positions != null)
                                                        {
                                                            request.InvokeComplete(
                                                                new ResponseWrapper<ReadOnlyObservableCollection<Position>>(null)
                                                                {
                                                                    Status =
                                                                        ResponseStatusCode.OK,
                                                                    Response = positions
                                                                });
                                                        }
                                                        else
                                                        {
                                                            request.InvokeComplete(
                                                                new ResponseWrapper<ReadOnlyObservableCollection<Position>>(
                                                                    null)
                                                                {
                                                                    Status =
                                                                        ResponseStatusCode.APPLICATION_ERROR,
                                                                    Response = null,
                                                                    ErrorMessage =
                                                                        AccountPositionsFailureMessage
                                                                });
                                                        }
                                                    });

                // Cleared after the loop, so each queued request is answered once.
                _startupAcctPosRequests.Clear();
            }
        }

        #endregion
    }
}
