/*
 * Post-processing for two balance responses: margin calls and DC balance. Each Process handler
 * finds the cached AccountBalances whose AccountNumber matches the request's account, reads the
 * XML in asyncContext.Context.XmlData, updates that cached object in place and hands it back
 * through asyncContext.Request.InvokeComplete inside a ResponseWrapper. Each
 * Handle...ExceptionAsync method only logs and completes the request with an Error status and a
 * null Response, which is the same outcome a caller sees for an unknown account or a parse
 * failure. The margin-call handler rebuilds MarginCallDetails inside a delegate given to
 * UISync.Post, after all parsing has finished. SetInitialCurrentBalances copies fields from the
 * intraday, realtime and prior sub-balances into the top-level AccountBalances properties,
 * according to which streams were requested.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using System.Collections.Concurrent;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class BalancesService : BaseHttpService, IBalancesService
    {
        #region PostProcessing       

        /// <summary>
        /// Parses nothing. Logs the failure and completes the request with Error and a null
        /// Response, so the caller never receives partial margin-call data from this path.
        /// </summary>
        protected void HandleMultiMarginCallsExceptionAsync(HttpServiceContext<BalanceRequest, ResponseWrapper<AccountBalances>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving Multi Margin Calls");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<AccountBalances>(null)
            {
                Status = ResponseStatusCode.Error,
                Response = null,
            });
        }

        /// <summary>
        /// Reads the status, the cycle timestamp, the margin-call details and the day-trade-call
        /// details from the margin-call XML. It writes them into the cached AccountBalances for the
        /// request's account and completes the request with that same cached object.
        /// </summary>
        protected void ProcessMarginCallsAsync(HttpServiceContext<BalanceRequest, ResponseWrapper<AccountBalances>> asyncContext)
        {
            // One wrapper serves every completion path, including the catch block, so its Status
            // may already have been changed by ParseMauiStatus or the severity check before an
            // exception resets it.
            ResponseWrapper<AccountBalances> marginCallsResponse = new ResponseWrapper<AccountBalances>(_logger);

            try
            {
                // Only an account already in the cache is updated. For an unknown account the
                // request completes with an Error status and no balances.
                var accountBalancesCacheResult = _accountBalancesCache.FirstOrDefault(a => a.AccountNumber == asyncContext.Request.RequestParams.Account.Number);
                if (accountBalancesCacheResult == null)
                {
                    marginCallsResponse.Response = null;
                    marginCallsResponse.Status = ResponseStatusCode.Error;
                    asyncContext.Request.InvokeComplete(marginCallsResponse);
                    return;
                }

                // The cached object itself is modified, not a copy, so any other holder of this
                // cache entry sees the new status message, timestamp and details.
                var accountBalances = accountBalancesCacheResult.AccountBalancesItem;

                var doc = asyncContext.Context.XmlData;

                // When ParseMauiStatus does not report Success, the whole parsing block is skipped
                // and the unchanged cached balances are still returned below.
                if (marginCallsResponse.ParseMauiStatus(doc, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.Success)
                {
                    // IsError will be true only if Severity = 'E'. Severity = 'W' we do not want to error out
                    // Since this results in errors seen in Active trader message bar. Hence we add a new property
                    // that can be used by the client to display as needed.
                    var requestStatus = doc.Descendants(MarginCallResponseStatusTag)
                                        .Select(status => new
                                        {
                                            Message = status.GetElemValue(ErrorTextTag),
                                            IsError = status.GetElemValue(ErrorSeverityTag) == "E"
                                        }).SingleOrDefault();

                    // SingleOrDefault above gives null when no status element exists. More than
                    // one status element throws, which ends in the catch block with an Error
                    // status. A status element with empty text leaves both StatusMessage and
                    // Status untouched.
                    if ((requestStatus != null) && (!String.IsNullOrEmpty(requestStatus.Message)))
                    {
                        accountBalances.StatusMessage = requestStatus.Message;
                        // Even with severity E, processing carries on, so the details are still
                        // parsed and the caller receives the balances together with an Error
                        // status.
                        marginCallsResponse.Status = requestStatus.IsError == true ? ResponseStatusCode.Error : ResponseStatusCode.Warning;
                    }

                    // Handle Cycle Date and Time Stamp
                    var allData = doc.Descendants(DataAreaTag).SingleOrDefault();
                    // If the data area or either timestamp element is absent, this throws a
                    // NullReferenceException and the request completes with Error from the catch
                    // block.
                    var cycleDate = allData.Element(PriorTimestampDateTag).Value;
                    var cycleTime = allData.Element(PriorTimestampTimeTag).Value;
                    // Only the exact lengths yyyyMMdd and HHmmss are converted. Any other length
                    // leaves TimeStamp as it was. For example, cycleTime 093015 gives hours 09,
                    // minutes 30 and seconds 15. Non-digit text makes Convert.ToInt32 throw, and
                    // an out-of-range part such as month 13 makes the DateTime constructor throw;
                    // both end in the catch block.
                    if ((cycleDate.Length == 8) && (cycleTime.Length == 6))
                    {
                        accountBalances.MarginCallSummary.TimeStamp = new DateTime(System.Convert.ToInt32(cycleDate.Substring(0, 4)), System.Convert.ToInt32(cycleDate.Substring(4, 2)), System.Convert.ToInt32(cycleDate.Substring(6, 2)),
                            System.Convert.ToInt32(cycleTime.Substring(0, 2)), System.Convert.ToInt32(cycleTime.Substring(2, 2)), System.Convert.ToInt32(cycleTime.Substring(4, 2)));
                    }

                    // Each margin-call element yields one record. The House, Fed and Exch amounts
                    // stay null when their element is absent, which lets the later loop turn one
                    // element into zero to three rows. Status is read with Element().Value, so a
                    // missing status element throws here. ToList runs the query now, so parsing
                    // errors are raised inside this try block and not inside the posted delegate.
                    var marginCallDetails = doc.Descendants(MarginCallDetailsTag)
                                          .Select(detail => new
                                          {
                                              DueDate = detail.GetElemValue<DateTime>(MarginCallDueDateTag, Convert.ToDateTime),
                                              CallAmountDue = detail.GetElemValue<decimal>(MarginCallAmountDueTag, Convert.ToDecimal),
                                              Status = detail.Element(MarginCallStatusTag).Value,
                                              IssuedOn = detail.GetElemValue<DateTime>(MarginCallIssuedOnTag, Convert.ToDateTime),
                                              HouseOriginal = (detail.Element(MarginCallHouseOriginalTag) == null ? null : (decimal?)detail.GetElemValue<decimal>(MarginCallHouseOriginalTag, Convert.ToDecimal)),
                                              HouseCurrent = (detail.Element(MarginCallHouseCurrentTag) == null ? null : (decimal?)detail.GetElemValue<decimal>(MarginCallHouseCurrentTag, Convert.ToDecimal)),
                                              FedOriginal = (detail.Element(MarginCallFedOriginalTag) == null ? null : (decimal?)detail.GetElemValue<decimal>(MarginCallFedOriginalTag, Convert.ToDecimal)),
                                              FedCurrent = (detail.Element(MarginCallFedCurrentTag) == null ? null : (decimal?)detail.GetElemValue<decimal>(MarginCallFedCurrentTag, Convert.ToDecimal)),
                                              ExchOriginal = (detail.Element(MarginCallExchOriginalTag) == null ? null : (decimal?)detail.GetElemValue<decimal>(MarginCallExchOriginalTag, Convert.ToDecimal)),
                                              ExchCurrent = (detail.Element(MarginCallExchCurrentTag) == null ? null : (decimal?)detail.GetElemValue<decimal>(MarginCallExchCurrentTag, Convert.ToDecimal))
                                          }).ToList();

                    // Every field of a day-trade element is read unconditionally, and each element
                    // later becomes exactly one row. ToList again forces parsing to happen before
                    // the Post call.
                    var marginCallDayTradeDetails = doc.Descendants(DayTradeCallDetailsTag)
                                        .Select(dayTradeDetail => new
                                        {
                                            DueDate = dayTradeDetail.GetElemValue<DateTime>(DayTradeCallDueDateTag, Convert.ToDateTime),
                                            CallAmountDue = dayTradeDetail.GetElemValue<decimal>(DayTradeCallAmountDueTag, Convert.ToDecimal),
                                            Status = dayTradeDetail.GetElemValue(DayTradeCallStatusTag),
                                            IssuedOn = dayTradeDetail.GetElemValue<DateTime>(DayTradeCallIssuedOnTag, Convert.ToDateTime),
                                            DayOriginal = dayTradeDetail.GetElemValue<decimal>(DayTradeCallDayOriginalTag, Convert.ToDecimal),
                                            DayCurrent = dayTradeDetail.GetElemValue<decimal>(DayTradeCallDayCurrentTag, Convert.ToDecimal)
                                        }).ToList();


                    // The delegate only reads the two lists that are already built, so it no
                    // longer touches the XML document.
                    UISync.Post(() =>
                    {
                        // Clearing first makes the list reflect only this response. A response
                        // with no detail elements leaves it empty.
                        accountBalances.MarginCallDetails.Clear();

                        if (marginCallDetails.Count > 0)
                        {
                            // Rows keep document order. For each margin-call element the rows come
                            // in the order House, Federal, Exchange, and all day-trade rows follow
                            // afterwards. For example, an element with house and exchange amounts
                            // but no fed amounts gives two rows that share DueDate, CallAmountDue,
                            // Status and IssuedOn.
                            foreach (var detail in marginCallDetails)
                            {
                                // A House row exists only when the original amount element is
                                // present. If the current amount element is missing, Current
                                // becomes 0.
                                if (detail.HouseOriginal != null)
                                {
                                    accountBalances.MarginCallDetails.Add(new MarginCallDetail
                                    {
                                        DueDate = detail.DueDate,
                                        CallAmountDue = detail.CallAmountDue,
                                        Status = detail.Status,
                                        IssuedOn = detail.IssuedOn,
                                        Original = detail.HouseOriginal == null ? 0 : (decimal)detail.HouseOriginal,
                                        Current = detail.HouseCurrent == null ? 0 : (decimal)detail.HouseCurrent,
                                        TypeOfCall = TypeOfCallHouse
                                    });
                                }
                                // Same rule for Federal: the original amount decides whether a row
                                // is added, and a missing current amount becomes 0.
                                if (detail.FedOriginal != null)
                                {
                                    accountBalances.MarginCallDetails.Add(new MarginCallDetail
                                    {
                                        DueDate = detail.DueDate,
                                        CallAmountDue = detail.CallAmountDue,
                                        Status = detail.Status,
                                        IssuedOn = detail.IssuedOn,
                                        Original = detail.FedOriginal == null ? 0 : (decimal)detail.FedOriginal,
                                        Current = detail.FedCurrent == null ? 0 : (decimal)detail.FedCurrent,
                                        TypeOfCall = TypeOfCallFederal
                                    });
                                }
                                // Same rule for Exchange: the original amount decides whether a
                                // row is added, and a missing current amount becomes 0.
                                if (detail.ExchOriginal != null)
                                {
                                    accountBalances.MarginCallDetails.Add(new MarginCallDetail
                                    {
                                        DueDate = detail.DueDate,
                                        CallAmountDue = detail.CallAmountDue,
                                        Status = detail.Status,
                                        IssuedOn = detail.IssuedOn,
                                        Original = detail.ExchOriginal == null ? 0 : (decimal)detail.ExchOriginal,
                                        Current = detail.ExchCurrent == null ? 0 : (decimal)detail.ExchCurrent,
                                        TypeOfCall = TypeOfCallExchange
                                    });
                                }
                            }
                        }

                        // Day-trade rows are added with no presence checks, one per element.
                        if (marginCallDayTradeDetails.Count > 0)
                        {
                            foreach (var dayTradeDetail in marginCallDayTradeDetails)
                            {
                                accountBalances.MarginCallDetails.Add(new MarginCallDetail
                                {
                                    DueDate = dayTradeDetail.DueDate,
                                    CallAmountDue = dayTradeDetail.CallAmountDue,
                                    Status = dayTradeDetail.Status,
                                    IssuedOn = dayTradeDetail.IssuedOn,
                                    Original = dayTradeDetail.DayOriginal,
                                    Current = dayTradeDetail.DayCurrent,
                                    TypeOfCall = TypeOfCallDayTrade
                                });
                            }
                        }
                    });

                    // Now that we have the distinct margin call summary, we can get the HasMarginBalance property.
                    if (accountBalances.MarginCallSummary.MarginCallsToday > 0 || accountBalances.MarginCallSummary.DayTradeCallsToday > 0)
                    {
                        // Both flags are only ever set to true here, never reset, so a later
                        // response showing no calls leaves them as they were. The counts come from
                        // MarginCallSummary, which this method does not fill apart from TimeStamp,
                        // and not from the details rebuilt in the posted delegate.
                        accountBalances.IsMarginCallIndicator = true;
                        accountBalances.HasMarginBalance = true;
                    }
                }

                // This is the same cached instance, returned whether parsing succeeded, reported a
                // warning or reported an error.
                marginCallsResponse.Response = accountBalances;

                asyncContext.Request.InvokeComplete(marginCallsResponse);
            }
            catch (Exception e)
            {
                // Any failure lands here: the cache lookup, XML access, number or date conversion,
                // or a duplicate element. Response is reset to null even if the balances had
                // already been assigned.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing margin call response", e);
                marginCallsResponse.Response = null;
                marginCallsResponse.Status = ResponseStatusCode.Error;
                asyncContext.Request.InvokeComplete(marginCallsResponse);
            }
        }


        /// <summary>
        /// Logs and completes with Error and a null Response. It is the failure counterpart of
        /// ProcessMarginCallsAsync.
        /// </summary>
        protected void HandleMarginCallsExceptionAsync(HttpServiceContext<BalanceRequest, ResponseWrapper<AccountBalances>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving Margin Calls");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<AccountBalances>(null)
            {
                Status = ResponseStatusCode.Error,
                Response = null,
            });
        }

        /// <summary>
        /// Reads only the as-of timestamp from the DC balance XML into the cached
        /// AccountBalances.TimeStamp, which is the top-level timestamp and not the margin-call
        /// summary's. It then completes the request with the cached object.
        /// </summary>
        protected void ProcessDCBalanceAsync(HttpServiceContext<BalanceRequest, ResponseWrapper<AccountBalances>> asyncContext)
        {

            ResponseWrapper<AccountBalances> dcbResponse = new ResponseWrapper<AccountBalances>(_logger);

            try
            {
                // With no cache, or no entry for this account, the request completes with an
                // Error status and no balances.
                if (_accountBalancesCache != null)
                {
                    // Same account-number lookup as the margin-call handler. The first matching
                    // cache entry wins.
                    var accountBalancesCacheResult = _accountBalancesCache.FirstOrDefault(a => a.AccountNumber == asyncContext.Request.RequestParams.Account.Number);
                    if (accountBalancesCacheResult == null)
                    {
                        dcbResponse.Response = null;
                        dcbResponse.Status = ResponseStatusCode.Error;
                        asyncContext.Request.InvokeComplete(dcbResponse);
                        return;
                    }

                    AccountBalances accountBalances = accountBalancesCacheResult.AccountBalancesItem;
                    XDocument xmlResponse = asyncContext.Context.XmlData;

                    // Elements in this response are namespaced, so the status and the as-of tag
                    // are both looked up under PositionNamespace.
                    if (dcbResponse.ParseStatus(xmlResponse, PositionNamespace, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.Success)
                    {
                        if (accountBalances != null && xmlResponse != null)
                        {
                            // A missing as-of element gives null and leaves TimeStamp as it was.
                            // More than one such element throws and ends in the catch block.
                            var timeStamp = xmlResponse.Descendants(PositionNamespace + DCAsOfDateTag).SingleOrDefault();
                            if (timeStamp != null)
                            {
                                string asOfDateText = timeStamp.Value.ToString();
                                DateTime asOfDate;
                                // TryParse uses the current culture. Text it cannot parse is
                                // ignored quietly, with no error status.
                                if (!string.IsNullOrEmpty(asOfDateText) && DateTime.TryParse(asOfDateText, out asOfDate))
                                {
                                    accountBalances.TimeStamp = asOfDate;
                                }
                            }
                        }
                    }

                    // The cached balances are returned even when ParseStatus did not report
                    // Success.
                    dcbResponse.Response = accountBalances;

                    asyncContext.Request.InvokeComplete(dcbResponse);
                }
                else
                {
                    // With no cache at all, the outcome is the same as for an unknown account.
                    dcbResponse.Response = null;
                    dcbResponse.Status = ResponseStatusCode.Error;
                    asyncContext.Request.InvokeComplete(dcbResponse);
                }
            }
            catch (Exception e)
            {
                // Response is cleared here, so an exception after the lookup never returns the
                // cached balances.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing DC Balance response", e);
                dcbResponse.Status = ResponseStatusCode.Error;
                dcbResponse.Response = null;
                asyncContext.Request.InvokeComplete(dcbResponse);
            }
        }

        /// <summary>
        /// Logs and completes with Error and a null Response. It is the failure counterpart of
        /// ProcessDCBalanceAsync.
        /// </summary>
        protected void HandleDCBalanceExceptionAsync(HttpServiceContext<BalanceRequest, ResponseWrapper<AccountBalances>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving DC Balance");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<AccountBalances>(null)
            {
                Status = ResponseStatusCode.Error,
                Response = null,
            });
        }

        #endregion

        /// <summary>
        /// This is done here to copy over the relevant Account Balances fields according to the streaming requests 
        /// made
        /// </summary>
        /// <param name="accountBalances"></param>
        /// <param name="priorBalancesRequested"></param>
        /// <param name="intradayBalancesRequested"></param>
        /// <param name="realtimeBalancesRequested"></param>
        private void SetInitialCurrentBalances(AccountBalances accountBalances, bool priorBalancesRequested, bool intradayBalancesRequested, bool realtimeBalancesRequested)
        {
            // RealtimeBalances must be non-null whatever the flags, because PrecMetalMktValue is
            // read from it unconditionally. IntradayBalances or PriorBalances is read for
            // SettledCash depending on IntradayAccountIndicator. Properties in a block whose flag
            // is false keep their previous values.
            var intradayBalances = accountBalances.IntradayBalances;
            var priorBalances = accountBalances.PriorBalances;
            var realtimeBalances = accountBalances.RealtimeBalances;            
            // SettledCash is set on every call, whatever the request flags. The source is chosen
            // by IntradayAccountIndicator, not by intradayBalancesRequested.
            accountBalances.SettledCash = accountBalances.IntradayAccountIndicator ? intradayBalances.SettledCash : priorBalances.SettledCash;
            if (intradayBalancesRequested)
            {
                accountBalances.ForCashTrades = intradayBalances.ForCashTrades;
                accountBalances.CashCoveredPutReserve = intradayBalances.CashCoveredPutReserve;
                // A missing intraday CashSpreadReserve becomes 0 instead of staying null.
                accountBalances.CashSpreadReserve = intradayBalances.CashSpreadReserve.HasValue ? intradayBalances.CashSpreadReserve.Value : 0;
                accountBalances.MarginEquity = intradayBalances.MarginEquity;
                accountBalances.MarginEquityPercentage = intradayBalances.MarginEquityPercentage;
                accountBalances.TotalCashAndMargin = intradayBalances.TotalCashAndMargin;
                accountBalances.ForMarginTrades = intradayBalances.ForMarginTrades;
                accountBalances.ForNonMarginSecurities = intradayBalances.ForNonMarginSecurities;
                accountBalances.IntradayBuyingPower = intradayBalances.IntradayBuyingPower;
                accountBalances.AvailableToWithdraw = intradayBalances.AvailableToWithdraw;
                accountBalances.Cash = intradayBalances.Cash;
                accountBalances.MarginBalance = intradayBalances.MarginBalance;
                accountBalances.ShortBalance = intradayBalances.ShortBalance;
                accountBalances.ForCorporateBonds = intradayBalances.ForCorporateBonds;
                accountBalances.ForMunicipalBonds = intradayBalances.ForMunicipalBonds;
                accountBalances.ForGovernmentBonds = intradayBalances.ForGovernmentBonds;
                accountBalances.FederalCall = intradayBalances.FederalCall;
                accountBalances.UnsettledTrades = intradayBalances.UnsettledTrades;
                accountBalances.BuyingPowerUsed = intradayBalances.BuyingPowerUsed;
                accountBalances.BuyingPowerTodaysExecutedTransactions = intradayBalances.BuyingPowerTodaysExecutedTransactions;
                accountBalances.BuyingPowerCommittedToOpenOrders = intradayBalances.BuyingPowerCommittedToOpenOrders;
                accountBalances.PurchasingPowerUsed = intradayBalances.PurchasingPowerUsed;
                accountBalances.PurchasingPowerTodaysExecutedTransactions = intradayBalances.PurchasingPowerTodaysExecutedTransactions;
                accountBalances.PurchasingPowerCommittedToOpenOrders = intradayBalances.PurchasingPowerCommittedToOpenOrders;
                accountBalances.RcbRetail = intradayBalances.RcbRetail;
                accountBalances.IntradayPendingMargin = intradayBalances.IntradayPendingMargin;
                accountBalances.IntradayPendingMarginPercentage = intradayBalances.IntradayPendingMarginPercentage;
                accountBalances.IntraUnCollectedBalance = intradayBalances.IntraUnCollectedBalance;
                // HeldInMargin is written here and again in the realtime block. When both flags
                // are true, the realtime value wins because that block runs later.
                accountBalances.HeldInMargin = intradayBalances.HeldInMargin;
                accountBalances.AvailNoMarginImpact = intradayBalances.AvailNoMarginImpact;
                accountBalances.Dividend = intradayBalances.Dividend;
                accountBalances.CashDVPRVP = intradayBalances.CashDVPRVP;
                accountBalances.CashWhenIssue = intradayBalances.CashWhenIssue;
            }
            // PrecMetalMktValue is always set, in this order of precedence: realtime, then
            // intraday, then 0. For example, realtime null and intraday 250 gives 250.
            if (realtimeBalances.PrecMetalMktValue != null)
            {
                accountBalances.PrecMetalMktValue = realtimeBalances.PrecMetalMktValue.Value;
            }
            else if (intradayBalances.PrecMetalMktValue != null)
            {
                accountBalances.PrecMetalMktValue = (decimal)intradayBalances.PrecMetalMktValue;
            }
            else
            {
                accountBalances.PrecMetalMktValue = 0;
            }
            // Only these realtime fields follow realtimeBalancesRequested. PrecMetalMktValue above
            // ignores the flag.
            if (realtimeBalancesRequested)
            {
                accountBalances.TotalAccountValue = realtimeBalances.TotalAccountValue;
                accountBalances.CashMarketValue = realtimeBalances.CashMarketValue;
                accountBalances.Options = realtimeBalances.Options;
                accountBalances.OptionsInTheMoney = realtimeBalances.OptionsInTheMoney;
                accountBalances.HeldInMargin = realtimeBalances.HeldInMargin;
                accountBalances.HeldShort = realtimeBalances.HeldShort;
                accountBalances.HouseCallSurplus = realtimeBalances.HouseCallSurplus;
                accountBalances.ExchangeCallSurplus = realtimeBalances.ExchangeCallSurplus;
                accountBalances.AcctEquityPercent = realtimeBalances.AcctEquityPercent;
                accountBalances.DailyMarkToMarket = realtimeBalances.DailyMarkToMarket;
            }
            // Of the prior balances, only MarketValue depends on this flag. SettledCash may still
            // come from the prior balances above when the flag is false.
            if (priorBalancesRequested)
            {
                accountBalances.MarketValue = priorBalances.MarketValue;
            }
        }

    }
}
