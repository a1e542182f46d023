/*
 * Handles the reply to a single-account balance request. It finds the account's cached
 * AccountBalances object and locks it. Inside the lock it reads the XML reply into the status
 * message, timestamps, indicator flags and short interest, and it fills the prior, intraday and
 * real-time sections only the first time each is loaded. It then derives current balances and
 * completes the request. The second handler completes the request with an error when the HTTP call
 * itself fails. Each path in both handlers ends by calling InvokeComplete.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Balances service class implementation
    /// </summary>
    public partial class BalancesService : BaseHttpService, IBalancesService
    {
        /// <summary>
        /// Success callback that merges the parsed XML into the shared cached object instead of
        /// building a new one, so later replies for the same account add to what earlier ones
        /// loaded.
        /// </summary>
        protected void ProcessSingleAccountBalanceAsync(HttpServiceContext<BalanceRequest, ResponseWrapper<AccountBalances>> asyncContext)
        {
            var response = new ResponseWrapper<AccountBalances>(_logger);
            try
            {
                // Get the cache item for this account
                var accountBalancesCacheItem = _accountBalancesCache.FirstOrDefault(a => a.AccountNumber == asyncContext.Request.RequestParams.Account.Number);
                // With no cache entry for the account, nothing is parsed and the caller gets Error
                // with a null Response.
                if (accountBalancesCacheItem == null)
                {
                    response.Status = ResponseStatusCode.Error;
                    asyncContext.Request.InvokeComplete(response);
                    return;
                }

                var accountBalances = accountBalancesCacheItem.AccountBalancesItem;
                // Locking the cached object serializes this merge with any other code that locks
                // the same instance.
                lock(accountBalances)
                {
                    // The Has flags are inverted and captured before parsing, so true means "not
                    // yet loaded". They are captured here because the Parse calls below may change
                    // them, and SetInitialCurrentBalances must see the state on entry.
                    var isPriorBalances = !accountBalances.HasPriorBalance;
                    var isIntradayBalances = !accountBalances.HasIntradayBalance;
                    var isRealTimeBalances = !accountBalances.HasRealTimeBalance;

                    var xdoc = asyncContext.Context.XmlData;
                    // If the status check does not report Success, the cached object is still
                    // returned below, unchanged by this reply.
                    if (response.ParseMauiStatus(xdoc, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.Success)
                    {
                        // SingleOrDefault throws when the reply holds more than one status
                        // element; the catch block turns that into an Error response.
                        var statusInfo = xdoc.Descendants(BrokerageBalanceStatusTag).Select(status => new
                        {
                            Message = status.GetElemValue(ErrorTextTag),
                            // ErrorSeverity "E" marks an error
                            IsError = status.GetElemValue(ErrorSeverityTag) == "E"
                        }).SingleOrDefault();

                        // A non-empty message downgrades the response to Warning, or to Error when
                        // the severity is "E". An empty message leaves the status untouched.
                        if (statusInfo != null && !string.IsNullOrEmpty(statusInfo.Message))
                        {
                            accountBalances.StatusMessage = statusInfo.Message;
                            response.Status = statusInfo.IsError ? ResponseStatusCode.Error : ResponseStatusCode.Warning;
                        }

                        // The prior-balance timestamp is taken only on the first load where both
                        // the intraday and prior sections are still missing.
                        if (isIntradayBalances)
                        {
                            if (isPriorBalances)
                            {
                                // A missing NightlyCycleTimes element makes nightlyCycleTimes
                                // null, and the Element call below throws into the catch block.
                                var nightlyCycleTimes = xdoc.Descendants(NightlyCycleTimesTag).SingleOrDefault();
                                var cycleDate = nightlyCycleTimes.Element(PriorTimestampDateTag).Value;
                                var cycleTime = nightlyCycleTimes.Element(PriorTimestampTimeTag).Value;

                                // The date must be 8 characters (yyyyMMdd) and the time 6
                                // (HHmmss); for example, time "093015" becomes 09:30:15. Any other
                                // length leaves the timestamp as it was, and non-digit text throws
                                // a FormatException into the catch block.
                                if (cycleDate.Length == 8 && cycleTime.Length == 6)
                                {
                                    accountBalances.PriorBalances.Timestamp = new DateTime(Convert.ToInt32(cycleDate.Substring(0, 4)),
                                                                                              Convert.ToInt32(cycleDate.Substring(4, 2)),
                                                                                              Convert.ToInt32(cycleDate.Substring(6, 2)),
                                                                                              Convert.ToInt32(cycleTime.Substring(0, 2)),
                                                                                              Convert.ToInt32(cycleTime.Substring(2, 2)),
                                                                                              Convert.ToInt32(cycleTime.Substring(4, 2)));
                                }
                            }
                        }

                        // The balance element is required: if it is absent, balanceNode is null
                        // and the next line throws into the catch block.
                        var balanceNode = xdoc.Descendants(BrokerageBalanceTag).SingleOrDefault();

                        // Parse the RealTime balance timestamp
                        var realtimeBalancestimestampNode = balanceNode.Element(RealTimeTimestampTag);
                        if (realtimeBalancestimestampNode != null)
                        {
                            var dateTimeString = realtimeBalancestimestampNode.Value;
                            // Only a 14-character yyyyMMddHHmmss value is used; other lengths keep
                            // the previous real-time timestamp.
                            if (dateTimeString.Length == 14)
                            {
                                accountBalances.RealtimeBalances.Timestamp = new DateTime(Convert.ToInt32(dateTimeString.Substring(0, 4)),
                                    Convert.ToInt32(dateTimeString.Substring(4, 2)),
                                    Convert.ToInt32(dateTimeString.Substring(6, 2)),
                                    Convert.ToInt32(dateTimeString.Substring(8, 2)),
                                    Convert.ToInt32(dateTimeString.Substring(10, 2)),
                                    Convert.ToInt32(dateTimeString.Substring(12, 2)));
                            }
                        }

                        var asOfDateNode = balanceNode.Element(AsOfDateTag);
                        if (asOfDateNode != null)
                        {
                            var strAsOfDate = asOfDateNode.Value;
                            // The as-of date takes its day from the reply and its time of day from
                            // the local clock. No length check is made, so a string shorter than 8
                            // characters throws into the catch block.
                            var defaultDate = DateTime.Now;
                            accountBalances.AsOfDate = new DateTime(Convert.ToInt32(strAsOfDate.Substring(0, 4)),
                                Convert.ToInt32(strAsOfDate.Substring(4, 2)),
                                Convert.ToInt32(strAsOfDate.Substring(6, 2)),
                                defaultDate.Hour, defaultDate.Minute, defaultDate.Second);
                        }

                        // Each indicator below is true only for the exact value "Y". When its
                        // element is absent, the cached flag keeps its earlier value.
                        var intraAccountIndicator = balanceNode.Element(IntraAccountIndicatorTag);
                        if (intraAccountIndicator != null)
                        {
                            accountBalances.IntradayAccountIndicator = intraAccountIndicator.Value == "Y";
                        }

                        var unpricedOrderIndicatorNode = balanceNode.Element(IsUnpricedOrderIndicatorExistsTag);
                        if (unpricedOrderIndicatorNode != null)
                        {
                            accountBalances.IsUnpricedOrderExists = unpricedOrderIndicatorNode.Value == "Y";
                        }

                        var unpricedPositionIndicatorNode = balanceNode.Element(IsUnpricedPositionIndicatorExistsTag);
                        if (unpricedPositionIndicatorNode != null)
                        {
                            accountBalances.IsUnpricedPositionExists = unpricedPositionIndicatorNode.Value == "Y";
                        }

                        var marginCallIndicatorNode = balanceNode.Element(IsMarginCallIndicatorTag);
                        if (marginCallIndicatorNode != null)
                        {
                            accountBalances.IsMarginCallIndicator = marginCallIndicatorNode.Value == "Y";
                        }

                        var discretionaryMarginIndicatorNode = balanceNode.Element(IsDiscretionaryMarginIndicatorTag);
                        if (discretionaryMarginIndicatorNode != null)
                        {
                            accountBalances.IsDiscretionaryMarginIndicator = discretionaryMarginIndicatorNode.Value == "Y";
                        }

                        var multipleMarginIndicatorNode = balanceNode.Element(IsMultipleMarginIndicatorTag);
                        if (multipleMarginIndicatorNode != null)
                        {
                            accountBalances.IsMultipleMarginIndicator = multipleMarginIndicatorNode.Value == "Y";
                        }

                        var DisplayRealTimeBalancesIndicatorNode = balanceNode.Element(IsDisplayRealTimeBalancesTag);
                        if (DisplayRealTimeBalancesIndicatorNode != null)
                        {
                            // Unlike the other indicators, this one is true for either "R" or "U".
                            accountBalances.IsDisplayRealTimeBalances = DisplayRealTimeBalancesIndicatorNode.Value == "R" || DisplayRealTimeBalancesIndicatorNode.Value == "U";
                        }

                        // The hard-to-borrow indicator is always overwritten. Short interest is
                        // read only when it is "Y" and is stored negated, so a reported 12.50
                        // becomes -12.50; otherwise both interest fields keep their earlier
                        // values.
                        accountBalances.HTBAccountIndicator = balanceNode.GetElemValue(HardToBorrowAcctIndTag);
                        if (accountBalances.HTBAccountIndicator == "Y")
                        {
                            accountBalances.MTDShortInterest = -balanceNode.GetElemValue(MonthToDateShrtAccrIntTag, Convert.ToDecimal);
                            accountBalances.DailyShortInterest = -balanceNode.GetElemValue(DailyShrtAccrIntTag, Convert.ToDecimal);
                        }

                        // populate the prior balance if it hasn't been loaded previously
                        if (isPriorBalances)
                        {
                            // These Parse calls rely on the flags captured at entry, so a section
                            // already present in the cache is not overwritten by later replies.
                            ParsePriorBalances(xdoc, accountBalances);
                        }

                        // populate the intraday balance if it hasn't been loaded previously
                        if (isIntradayBalances)
                        {
                            ParseIntradayBalances(xdoc, accountBalances);
                        }

                        if (isRealTimeBalances)
                        {
                            ParseRealtimeBalances(xdoc, accountBalances);
                        }

                        // The cache entry is marked for a later refresh whenever _isAlertDown is
                        // set.
                        accountBalancesCacheItem.CacheUpdateRequired = _isAlertDown;

                        // The entry flags are passed on so current balances are set up only for
                        // the sections that were loaded in this call.
                        SetInitialCurrentBalances(accountBalances, isPriorBalances, isIntradayBalances,isRealTimeBalances);
                        BuildBalancesInformation(accountBalances,asyncContext.Request.RequestParams.Account);
                    }
                    // The response carries the shared cached instance itself, so the caller sees
                    // the same object that later replies will update.
                    response.Response = accountBalances;
                    asyncContext.Request.InvokeComplete(response);
                }
             }
            catch (Exception ex)
            {
                // Any parse failure, including the null elements and bad date strings noted above,
                // ends here. It discards the partly merged object from the response, but changes
                // already made to the cache stay.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing account balances response", ex);
                response.Response = null;
                response.Status = ResponseStatusCode.Error;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Failure callback for the HTTP call. It logs and completes with a fresh Error wrapper
        /// built with a null logger and no balances, and it leaves the cache untouched.
        /// </summary>
        protected void HandleSingleAccountBalanceExceptionAsync(HttpServiceContext<BalanceRequest, ResponseWrapper<AccountBalances>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving balances");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<AccountBalances>(null) { Status = ResponseStatusCode.Error, Response = null });
        }
    }
}
