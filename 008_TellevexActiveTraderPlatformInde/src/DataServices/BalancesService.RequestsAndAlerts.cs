/*
 * Serves account balance requests from a per-account cache and keeps that cache current from
 * balance alerts. Execute answers from the cache when it is fresh enough; otherwise, or for
 * margin-call operations, it builds endpoint parameters and passes them to Update with matching
 * process and exception handlers. Subscribe forces a real-time refetch and records the request;
 * the alert handlers patch cached figures and start refetches for subscribed accounts. The cache
 * list, the subscription list, _isAlertDown and the per-account timers are shared between request
 * calls, alert callbacks and timer callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class BalancesService : BaseHttpService, IBalancesService, IService<BalanceRequest,
        ResponseWrapper<AccountBalances>>, IStreamingService<BalanceRequest,
        ResponseWrapper<AccountBalances>>, IMessagingListener
    {
        /// <summary>
        /// One timer per account number, created by the first SPBSM alert for a subscribed account
        /// and re-armed by each later one; entries are never removed here.
        /// </summary>
        private Dictionary<string, Timer> _realTimeFetchingTimer = new Dictionary<string, Timer>();
        private XNamespace PositionNamespace = "http://xmlns.tellevex.example/ralrivik/at/position/2009/11/config";

        /// <summary>
        /// Read only when building request XML, for the product code placed in every passthrough
        /// template.
        /// </summary>
        [Import]
        public Lazy<SessionModel> SessionModelData { get; set; }

        /// <summary>
        /// Reads configuration flags, then wires up messaging, balance alerts and connection-state
        /// tracking, so the service reacts to events as soon as it is constructed.
        /// </summary>
        [ImportingConstructor]
        public BalancesService([Import] IConfiguration configuration, [Import] ILog logger,
            [Import] UserConfigurationModel userConfigModel)
            : base(configuration, logger)
        {
            _logger = logger;
            _accountBalancesCache = new List<AccountBalancesCache>();
            _subscribedBalanceRequests = new List<BalanceRequest>();
            _userConfigurationModel = userConfigModel;

            _configuration = configuration;
            // Each flag overwrites the user model only if the "Balances" dictionary exists, holds
            // the key and the text parses as a bool. For example, "True" parses and sets the flag,
            // but "yes" fails to parse and leaves the model's existing value.
            ConfigurationDictionary balanceConfigurationDictionary = _configuration.GetDictionary("Balances");
            string valueString;
            bool isDCBalancesNewTagsAvailable;
            if (balanceConfigurationDictionary != null
                && balanceConfigurationDictionary.TryGetValue("DisplayNewTags", out valueString)
                && bool.TryParse(valueString, out isDCBalancesNewTagsAvailable))
            {
                _userConfigurationModel.IsBalancesNewTagsAvailable = isDCBalancesNewTagsAvailable;
            }

            bool isSPBSMAlertsAvailable;
            if (balanceConfigurationDictionary != null
                && balanceConfigurationDictionary.TryGetValue("IsSPBSMAlertAvailable", out valueString)
                && bool.TryParse(valueString, out isSPBSMAlertsAvailable))
            {
                _userConfigurationModel.IsSPBSMAlertAvailable = isSPBSMAlertsAvailable;
            }

            if (this != null)
            {
                ((IMessagingListener)this).Subscribe();
            }

            // Sets up the balance-alert subscription; the SPBSM and OOBAL/SPBDT handlers below are
            // the consumers of those alerts.
            SubscribeBalanceAlert();

            // Only connection-state changes whose source is the alert channel affect balances;
            // other sources are ignored.
            MessagingService<ConnectionStateSubject>.Instance.Subscribe(subject =>
            {
                if(subject.Source==ConnectionSource.Alert)
                {
                    // Any state other than Disconnected counts as up. Reconnecting resets only
                    // this flag and does not clear CacheUpdateRequired on entries already marked.
                    _isAlertDown = subject.State==ConnectionState.Disconnected;
                    if(_isAlertDown)
                    {
                        // While alerts are down, cached figures can no longer be trusted to be
                        // patched, so every entry is marked for refetch on its next Execute.
                        foreach(var cache in _accountBalancesCache)
                        {
                            cache.CacheUpdateRequired = true;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Completes the request from the cache or starts an endpoint fetch whose handlers complete
        /// it later. The cache lookup, entry creation and request start run under the lock on this
        /// instance.
        /// </summary>
        public void Execute(Request<BalanceRequest, ResponseWrapper<AccountBalances>> request)
        {

            // A missing account or a blank account number completes immediately with
            // InvalidRequest, before the lock is taken and without touching the cache.
            if (request.RequestParams.Account == null || string.IsNullOrWhiteSpace(request.RequestParams.Account.Number))
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ErrMsgInvalidRequest);

                request.InvokeComplete(new ResponseWrapper<AccountBalances>(null)
                {
                    Status = ResponseStatusCode.InvalidRequest,
                    ErrorMessage = ErrMsgInvalidRequest
                });

                return;
            }

            lock (this)
            {
                string accountNumber = request.RequestParams.Account.Number;

                // Lookup is by exact, case-sensitive account number. Entries are only ever added,
                // with the account number set at creation.
                AccountBalancesCache cache = _accountBalancesCache.FirstOrDefault(a => a.AccountNumber.Equals(accountNumber));

                // Because && binds tighter than ||, intraday data is only required when SPBSM
                // alerts are not configured. Example: an entry that is not stale, has real-time
                // data, lacks intraday data and has SPBSM available gives true && false, so a
                // Balances request is served from cache. With SPBSM unavailable the same entry
                // refetches. Margin-call operations always refetch.
                if (cache == null || cache.CacheUpdateRequired || !cache.AccountBalancesItem.HasRealTimeBalance
                    || !cache.AccountBalancesItem.HasIntradayBalance && !_userConfigurationModel.IsSPBSMAlertAvailable
                    || request.RequestParams.Operation == BalanceRequestType.MultiMarginCall
                    || request.RequestParams.Operation == BalanceRequestType.MarginCall)
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();

                    // A first request for an account creates an empty entry. It inherits the
                    // alert-down state, so if alerts are down it stays stale after this fetch as
                    // well.
                    if (cache == null)
                    {
                        cache = new AccountBalancesCache(new AccountBalances { AccountNumber = accountNumber });
                        cache.CacheUpdateRequired = _isAlertDown;
                        _accountBalancesCache.Add(cache);
                    }
                    else
                    {
                        // With alerts down, existing intraday figures are treated as absent, which
                        // sets the intraday flag in the request XML below to 'Y'.
                        cache.AccountBalancesItem.HasIntradayBalance = cache.AccountBalancesItem.HasIntradayBalance
                            && !_isAlertDown;
                    }

                    switch (request.RequestParams.Operation)
                    {
                        case BalanceRequestType.Balances:
                            // Account type "5" goes to the DC balance endpoint with plain ACCNUM
                            // and BALANCE_ONLY parameters. All other types use the XML
                            // passthrough.
                            if ("5".Equals(request.RequestParams.Account.AccountType))
                            {
                                parameters.Add("ACCNUM", accountNumber);
                                parameters.Add("BALANCE_ONLY", "Y");

                                Update(_endpoints["DCBalanceEndPoint"],
                                        request,
                                        parameters,
                                        this.GetShuntedAction<BalanceRequest, ResponseWrapper<AccountBalances>>(
                                                this.ProcessDCBalanceAsync),
                                        this.GetShuntedAction<BalanceRequest, ResponseWrapper<AccountBalances>>(
                                                this.HandleDCBalanceExceptionAsync),
                                        "");
                            }
                            else
                            {
                                // The three Y/N flags ask only for the parts the cache lacks.
                                // Example: an entry that is not stale, has intraday and prior data
                                // but no real-time data produces 'N', 'N', 'Y'. Trust accounts add
                                // "1", others an empty string. The HTB agreement value is passed
                                // through as is.
                                parameters.Add("REQUEST_XML",
                                                              string.Format(REQUEST_BALANCE_XML_TEMPLATE,
                                                              SessionModelData.Value.MauiProductCode,
                                                              accountNumber,
                                                              (!cache.AccountBalancesItem.HasIntradayBalance
                                                              || cache.CacheUpdateRequired) ? 'Y' : 'N',
                                                              (!cache.AccountBalancesItem.HasPriorBalance) ? 'Y' : 'N',
                                                              (!cache.AccountBalancesItem.HasRealTimeBalance
                                                              || cache.CacheUpdateRequired) ? 'Y' : 'N',
                                                              request.RequestParams.Account.IsTrustAccount ? "1" : String.Empty,
                                                              request.RequestParams.Account.HTBAgreeSigned));
                                // Both single-account paths pass an empty final argument to Update
                                // and use process and exception handlers wrapped by
                                // GetShuntedAction.
                                Update(_endpoints["MauiPassthroughEndpoint"],
                                        request,
                                        parameters,
                                        this.GetShuntedAction<BalanceRequest, ResponseWrapper<AccountBalances>>(
                                                this.ProcessSingleAccountBalanceAsync),
                                        this.GetShuntedAction<BalanceRequest, ResponseWrapper<AccountBalances>>(
                                                this.HandleSingleAccountBalanceExceptionAsync),
                                        "");
                            }
                            break;
                        // Multi and single margin calls use their own templates, which carry only
                        // the product code and account number. They share the passthrough endpoint
                        // but have separate handlers.
                        case BalanceRequestType.MultiMarginCall:

                            parameters.Add("REQUEST_XML",
                                                          string.Format(REQUEST_MULTI_MARGIN_CALLS_XML_TEMPLATE,
                                                          SessionModelData.Value.MauiProductCode, accountNumber));
                            Update(_endpoints["MauiPassthroughEndpoint"],
                                    request,
                                    parameters,
                                    this.GetShuntedAction<BalanceRequest, ResponseWrapper<AccountBalances>>(
                                            this.ProcessMultiMarginCallsAsync),
                                    this.GetShuntedAction<BalanceRequest, ResponseWrapper<AccountBalances>>(
                                            this.HandleMultiMarginCallsExceptionAsync),
                                    "");
                            break;
                        // Reached because the cache condition above always sends margin-call
                        // operations here.
                        case BalanceRequestType.MarginCall:

                            parameters.Add("REQUEST_XML",
                                                          string.Format(REQUEST_MARGIN_CALLS_XML_TEMPLATE,
                                                          SessionModelData.Value.MauiProductCode, accountNumber));
                            Update(_endpoints["MauiPassthroughEndpoint"],
                                    request,
                                    parameters,
                                    this.GetShuntedAction<BalanceRequest, ResponseWrapper<AccountBalances>>(
                                            this.ProcessMarginCallsAsync),
                                    this.GetShuntedAction<BalanceRequest, ResponseWrapper<AccountBalances>>(
                                            this.HandleMarginCallsExceptionAsync),
                                    "");
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // The fresh cached balances are returned at once with Success, and no endpoint
                    // call is made.
                    request.InvokeComplete(new ResponseWrapper<AccountBalances>(null)
                    {
                        Status = ResponseStatusCode.Success,
                        Response = cache.AccountBalancesItem
                    });
                }
            }
        }

        /// <summary>
        /// Validates like Execute, forces a real-time fetch, then registers the request for
        /// alert-driven refreshes.
        /// </summary>
        public void Subscribe(Request<BalanceRequest, ResponseWrapper<AccountBalances>> request)
        {
            if (request.RequestParams.Account == null || string.IsNullOrWhiteSpace(request.RequestParams.Account.Number))
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ErrMsgInvalidRequest);

                request.InvokeComplete(new ResponseWrapper<AccountBalances>(null)
                {
                    Status = ResponseStatusCode.InvalidRequest,
                    ErrorMessage = ErrMsgInvalidRequest
                });

                return;
            }

            // This lookup and flag change run outside the lock. Execute takes the lock itself.
            AccountBalancesCache cache = _accountBalancesCache.FirstOrDefault(a => a.AccountNumber.Equals(request.RequestParams.Account.Number));
            if (cache != null)
            {
                // Clearing the real-time flag makes the cache condition in Execute true, so a
                // subscription always fetches at least once instead of being served from cache.
                cache.AccountBalancesItem.HasRealTimeBalance = false;
            }
            // Execute runs before the request is registered, so alerts arriving during this call
            // do not yet treat the account as subscribed.
            this.Execute(request);
            lock (this)
            {
                // List.Add keeps duplicates, so subscribing the same request twice registers it
                // twice.
                _subscribedBalanceRequests.Add(request.RequestParams);
            }
        }

        /// <summary>
        /// Removes one registration. A request subscribed twice stays subscribed until it is
        /// removed twice. Timers already armed for the account are not stopped here.
        /// </summary>
        public void Unsubscribe(Request<BalanceRequest, ResponseWrapper<AccountBalances>> request)
        {
            lock (this)
            {
                // Remove drops only the first entry equal to this request and does nothing if none
                // matches.
                _subscribedBalanceRequests.Remove(request.RequestParams);
            }
        }

        /// <summary>
        /// Applies SPBSM alerts to the cached intraday figures, but only when the alert is newer
        /// than the cached timestamp. For subscribed accounts it then schedules a delayed real-time
        /// refetch.
        /// </summary>
        private void ProcessSPBSMBalanceAlert(BalancesAlertSubject alertSubject)
        {
            if (alertSubject == null)
            {
                this._logger.Error("BalancesService: Received Balances alert subject is NULL");
                return;
            }

            Alert balanceAlert = alertSubject.State as Alert;

            // OOBAL and SPBDT alerts are filtered out here and handled by ProcessBalanceAlert, so
            // each alert is processed by exactly one of the two handlers.
            if (balanceAlert == null || balanceAlert.AccountItem == null
                || balanceAlert.BalancesAlertData == null
                || !"SPBSM".Equals(balanceAlert.MessageType))
            {
                this._logger.Info("BalancesService: Ignoring the received alert since it is not a SPBSM alert");
                return;
            }

            _logger.Info(string.Format("BalancesService: ISSPBSMAVAILABLE:{0} -> Processing SPBSM Alert.", _userConfigurationModel.IsSPBSMAlertAvailable));
            AccountBalancesCache cache = null;

            // Alerts for accounts never requested through Execute have no cache entry and are
            // dropped.
            cache = _accountBalancesCache.FirstOrDefault(bal => balanceAlert.AccountNumber.Equals(bal.AccountNumber));
            Account account = balanceAlert.AccountItem;
            
            if (cache == null || cache.AccountBalancesItem == null)
            {
                this._logger.Info("BalancesService: Ignoring the received Balances alert since the account for the balance update is not found in cache");
                return;
            }

            AccountBalances accountBalances = cache.AccountBalancesItem;

            DateTime updateTimeStamp;
            // An unparsable timestamp, or one not strictly later than the cached one, ignores the
            // alert. Example: cached 10:00:05 and alert 10:00:05 gives CompareTo 0, so nothing is
            // updated. This keeps out-of-order alerts from overwriting newer data.
            if (DateTime.TryParse(balanceAlert.BalancesAlertData.UpdateTimeStamp, out updateTimeStamp)
                && updateTimeStamp.CompareTo(accountBalances.TimeStamp) > 0)
            {
                this._logger.Info("BalancesService: Updating the intraday details using SPBSM alert");
                // Intraday fields are copied first, then current balances are derived, and the
                // timestamp is stored last so the newer-than check above compares against this
                // alert.
                this.SetIntradayBalancesFromAlert(account, accountBalances, balanceAlert);
                this.SetInitialCurrentBalances(accountBalances, false, true, false);
                accountBalances.TimeStamp = updateTimeStamp;

                if (_subscribedBalanceRequests != null && _realTimeFetchingTimer != null)
                {
                    // Only subscribed accounts get a real-time refetch; for others the alert patch
                    // alone is kept.
                    bool isRealTimeRequest = _subscribedBalanceRequests.Any(req => req.Account.Number.Equals(account.Number));

                    if (isRealTimeRequest)
                    {
                        // The timer is created dormant, with infinite due time and period. Its
                        // state is the Account from this first alert, and the callback keeps this
                        // entry's AccountBalances object.
                        if (!_realTimeFetchingTimer.ContainsKey(account.Number))
                        {
                            // When the timer fires, it clears the real-time flag so Execute
                            // refetches, and invokes a Balances request with a null second
                            // argument against this service.
                            _realTimeFetchingTimer.Add(account.Number, new Timer((acc) =>
                            {
                                accountBalances.HasRealTimeBalance = false;
                                Request<BalanceRequest, ResponseWrapper<AccountBalances>> request
                                    = new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(
                                        new BalanceRequest() {
                                            Account = (Account)acc,
                                            Operation = BalanceRequestType.Balances
                                        }, null);
                                request.Invoke(this);
                            }, account, Timeout.Infinite, Timeout.Infinite));
                        }

                        // Each alert pushes the single firing back to a full interval, so a burst
                        // of alerts ends in one refetch after alerts stop for
                        // RealTimeFetchingInterval.
                        _realTimeFetchingTimer[account.Number].Change(RealTimeFetchingInterval, Timeout.Infinite);

                    }
                }
                else
                {
                    this._logger.Error(MethodBase.GetCurrentMethod(), "Error fetching real time data");
                }
            }
        }

        /// <summary>
        /// Copies SPBSM alert figures onto the cached balances. It returns quietly if any argument
        /// is null, but expects account.Indicators, accountBalances.IntradayBalances and
        /// balanceAlert.BalancesAlertData to be present.
        /// </summary>
        private void SetIntradayBalancesFromAlert(Account account, AccountBalances accountBalances, Alert balanceAlert)
        {
            if (account == null || accountBalances == null || balanceAlert == null)
            {
                return;
            }

            // Top-level buying-power fields are overwritten only for margin-agreed accounts not
            // flagged for day trading. Here both TotalCashAndMargin and ForMarginTrades take the
            // alert's TotalCashAndMargin.
            if (account.Indicators.IsMarginAgree && !accountBalances.DayTradeIndicator)
            {
                accountBalances.TotalCashAndMargin = balanceAlert.BalancesAlertData.TotalCashAndMargin;
                accountBalances.ForMarginTrades = balanceAlert.BalancesAlertData.TotalCashAndMargin;
                accountBalances.BuyingPowerCommittedToOpenOrders = balanceAlert.BalancesAlertData.BuyingPowerCommitOpenOrd;
                accountBalances.ForNonMarginSecurities = balanceAlert.BalancesAlertData.ForNonMarginSecurities;
            }

            // Intraday fields are copied for every account type, with no margin or day-trade
            // condition.
            accountBalances.IntradayBalances.ForCashTrades = balanceAlert.BalancesAlertData.ForCashTrades;
            accountBalances.IntradayBalances.TotalCashAndMargin = balanceAlert.BalancesAlertData.TotalCashAndMargin;
            accountBalances.IntradayBalances.SettledCash = balanceAlert.BalancesAlertData.SettledCash;
            accountBalances.IntradayBalances.ForNonMarginSecurities = balanceAlert.BalancesAlertData.ForNonMarginSecurities;
            accountBalances.IntradayBalances.TotalAccountValue = balanceAlert.BalancesAlertData.TotalAccountValue;
            accountBalances.IntradayBalances.IntradayBuyingPower = balanceAlert.BalancesAlertData.IntradayBuyingPower;
            accountBalances.IntradayBalances.Options = balanceAlert.BalancesAlertData.Options;
            accountBalances.IntradayBalances.OptionsInTheMoney = balanceAlert.BalancesAlertData.OptionsInTheMoney;
            accountBalances.IntradayBalances.HeldShort = balanceAlert.BalancesAlertData.HeldShort;
            accountBalances.IntradayBalances.HouseCallSurplus = balanceAlert.BalancesAlertData.HouseCallSurplus;
            accountBalances.IntradayBalances.CashCoveredPutReserve = balanceAlert.BalancesAlertData.CashCoveredPutReserve;
            accountBalances.IntradayBalances.CashSpreadReserve = balanceAlert.BalancesAlertData.CashSpreadReserve;
            accountBalances.IntradayBalances.MarginEquity = balanceAlert.BalancesAlertData.MarginEquity;
            accountBalances.IntradayBalances.MarginEquityPercentage = balanceAlert.BalancesAlertData.MarginEquityPercentage;
            accountBalances.IntradayBalances.ForMarginTrades = balanceAlert.BalancesAlertData.ForMarginTrades;
            accountBalances.IntradayBalances.AvailableToWithdraw = balanceAlert.BalancesAlertData.AvailableToWithdraw;
            accountBalances.IntradayBalances.Cash = balanceAlert.BalancesAlertData.Cash;
            accountBalances.IntradayBalances.MarginBalance = balanceAlert.BalancesAlertData.MarginBalance;
            accountBalances.IntradayBalances.ShortBalance = balanceAlert.BalancesAlertData.ShortBalance;
            accountBalances.IntradayBalances.ForCorporateBonds = balanceAlert.BalancesAlertData.ForCorporateBonds;
            accountBalances.IntradayBalances.ForMunicipalBonds = balanceAlert.BalancesAlertData.ForMunicipalBonds;
            accountBalances.IntradayBalances.ForGovernmentBonds = balanceAlert.BalancesAlertData.ForGovernmentBonds;
            accountBalances.IntradayBalances.FederalCall = balanceAlert.BalancesAlertData.FederalCall;
            accountBalances.IntradayBalances.BuyingPowerUsed = balanceAlert.BalancesAlertData.BuyingPowerUsed;
            accountBalances.IntradayBalances.BuyingPowerTodaysExecutedTransactions = balanceAlert.BalancesAlertData.BuyingPowerTodaysExecutedTransactions;
            accountBalances.IntradayBalances.BuyingPowerCommittedToOpenOrders = balanceAlert.BalancesAlertData.BuyingPowerCommittedToOpenOrders;
            accountBalances.IntradayBalances.PurchasingPowerUsed = balanceAlert.BalancesAlertData.PurchasingPowerUsed;
            accountBalances.IntradayBalances.PurchasingPowerTodaysExecutedTransactions = balanceAlert.BalancesAlertData.PurchasingPowerTodaysExecutedTransactions;
            accountBalances.IntradayBalances.PurchasingPowerCommittedToOpenOrders = balanceAlert.BalancesAlertData.PurchasingPowerCommittedToOpenOrders;
            accountBalances.IntradayBalances.PrecMetalMktValue = balanceAlert.BalancesAlertData.PrecMetalMktValue;
            accountBalances.IntradayBalances.IntraUnCollectedBalance = balanceAlert.BalancesAlertData.IntraUnCollectedBalance;
            accountBalances.IntradayBalances.RcbRetail = balanceAlert.BalancesAlertData.RcbRetail;
            accountBalances.IntradayBalances.HeldInMargin = balanceAlert.BalancesAlertData.HeldInMargin;
            accountBalances.IntradayBalances.AvailNoMarginImpact = balanceAlert.BalancesAlertData.AvlNoMrgnImAmt;
            accountBalances.IntradayBalances.CashSpreadReserve = balanceAlert.BalancesAlertData.CashSpreadReserve;
            accountBalances.IntradayBalances.UnsettledTrades = balanceAlert.BalancesAlertData.UnsettledTrades;
            accountBalances.IntradayBalances.Dividend = balanceAlert.BalancesAlertData.Dividend;
            accountBalances.IntradayBalances.CashDVPRVP = balanceAlert.BalancesAlertData.CashDVPRVP;
            accountBalances.IntradayBalances.CashWhenIssue = balanceAlert.BalancesAlertData.CashWhenIssue;
        }

        /// <summary>
        /// Handles every non-SPBSM balance alert, such as OOBAL and SPBDT. It patches what it can
        /// and drops cached flags so that a follow-up Balances request refetches the rest.
        /// </summary>
        private void ProcessBalanceAlert(BalancesAlertSubject alertSubject)
        {
            if (alertSubject == null)
            {
                this._logger.Info("BalancesService: Received Balances alert subject is NULL");
                return;
            }

            Alert balanceAlert = alertSubject.State as Alert;

            // Mirror of the SPBSM filter: SPBSM alerts are left to ProcessSPBSMBalanceAlert.
            if (balanceAlert == null || balanceAlert.AccountItem == null
                || balanceAlert.BalancesAlertData == null
                || "SPBSM".Equals(balanceAlert.MessageType))
            {
                this._logger.Info("BalancesService: Ignoring the received alert since it is not a OBAL/SPBDT alert");
                return;
            }

            _logger.Info(string.Format("BalancesService: ISSPBSMAVAILABLE:{0} -> Processing OOBAL/SPBDT Alert.", _userConfigurationModel.IsSPBSMAlertAvailable));
            AccountBalancesCache cache
                = _accountBalancesCache.FirstOrDefault(bal => balanceAlert.AccountNumber.Equals(bal.AccountNumber));
            Account account = balanceAlert.AccountItem;

            if (cache == null || cache.AccountBalancesItem == null)
            {
                this._logger.Info("BalancesService: Ignoring the received Balances alert since the account for the balance update is not found in cache");
                return;
            }

            AccountBalances accountBalancesItem = cache.AccountBalancesItem;
            bool ignoreOOBAL = false;
            // Despite its name, this is true whenever the account has a subscription, whatever the
            // message type. It decides whether real-time data must be refetched.
            bool ignoreSPBDT = _subscribedBalanceRequests
                .Any(req => req.Account.Number.Equals(account.Number));

            DateTime updateTimeStamp;
            // Unlike the SPBSM path, the timestamp is taken without a newer-than check, so an
            // older alert can move it backwards.
            if(DateTime.TryParse(balanceAlert.BalancesAlertData.UpdateTimeStamp, out updateTimeStamp))
            {
                accountBalancesItem.TimeStamp = updateTimeStamp;
            }
            // An OOBAL alert is applied directly only to margin-agreed, non-day-trade accounts,
            // using its buy-power fields. Any other OOBAL alert cannot be applied and forces an
            // intraday refetch instead.
            if ("OOBAL".Equals(balanceAlert.MessageType ))
            {
                // Here TotalCashAndMargin and ForMarginTrades both take CashMarginBuyPower, and
                // ForNonMarginSecurities takes NonMarginBuyPower.
                if (account.Indicators.IsMarginAgree && !accountBalancesItem.DayTradeIndicator)
                {
                    accountBalancesItem.TotalCashAndMargin = balanceAlert.BalancesAlertData.CashMarginBuyPower;
                    accountBalancesItem.ForMarginTrades = balanceAlert.BalancesAlertData.CashMarginBuyPower;
                    accountBalancesItem.BuyingPowerCommittedToOpenOrders = balanceAlert.BalancesAlertData.BuyingPowerCommitOpenOrd;
                    accountBalancesItem.ForNonMarginSecurities = balanceAlert.BalancesAlertData.NonMarginBuyPower;
                }
                else
                {
                    ignoreOOBAL = true;
                }
            }
            else if ("SPBDT".Equals(balanceAlert.MessageType))
            {
                // SPBDT alerts are never patched in and always force an intraday refetch. Message
                // types other than OOBAL or SPBDT only update the timestamp and refetch only for
                // subscribed accounts.
                ignoreOOBAL = true;
            }

            // Example: an applied OOBAL for an unsubscribed account leaves both flags false, so no
            // request is made. An SPBDT alert for a subscribed account clears both the intraday
            // and real-time flags.
            if (ignoreOOBAL || ignoreSPBDT)
            {
                // Flags are only ever cleared here, never set. A flag already false stays false.
                accountBalancesItem.HasIntradayBalance = !ignoreOOBAL && accountBalancesItem.HasIntradayBalance;
                accountBalancesItem.HasRealTimeBalance = !ignoreSPBDT && accountBalancesItem.HasRealTimeBalance;

                Request<BalanceRequest, ResponseWrapper<AccountBalances>> request =
                new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(new BalanceRequest()
                {
                    Account = account,
                    Operation = BalanceRequestType.Balances
                }, null);
                // Once executed, the cleared flags make Execute fetch instead of serving the
                // cache, and the Y flags in the request XML ask for exactly the dropped parts.
                request.Invoke(this);
            }
        }
    }
}
