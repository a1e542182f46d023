/*
 * Turns a batch of trades into one XML request, sends it to the passthrough endpoint and writes
 * the reply back onto the same trade objects. Execute builds the request XML with
 * GetRequestTemplate and hands it to Update, along with ProcessMultiTradeResponseAsync for a reply
 * and HandleMultiTradeExceptionAsync for a failed call. The reply handler reads each ORDER_RECORD
 * into a flat summary and pairs records with requested trades by list position. It then posts the
 * updates through UISync and completes the request. GetOrderTypeParams and GetTradeConditionParams
 * turn a trade's order type and condition into fixed-size arrays of string parameters.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.Util;

    /// <summary>
    /// TradeService.cs
    /// </summary>
    public partial class TradeService : BaseHttpService, ITradeService
    {
        /// <summary>
        /// Returns a five-slot array whose slots depend on the order type. Slot 0 holds the limit
        /// or stop price, slot 1 the stop price, and slots 2 to 4 hold the trailing amount, the
        /// BasedOn code and the DollarPercent flag. Slots the type does not use stay null.
        /// </summary>
        private string[] GetOrderTypeParams(Trade requestTrade)
        {
            string[] orderTypeParams = new string[5];
            // A null trade, a null order type, or a key outside the listed cases (the default
            // branch) returns all five slots null.
            if (requestTrade != null && requestTrade.OrderType != null)
            {
                switch (requestTrade.OrderType.Key)
                {
                    case Trade.OrderTypes.Limit:
                    case Trade.OrderTypes.StopLoss:
                        orderTypeParams[0] = requestTrade.LimitStopPriceAsDouble.ToString();
                        break;
                    // For example, a StopLimit trade with a limit price of 10.5 and StopPrice "10"
                    // yields { "10.5", "10", null, null, null }. Convert.ToDecimal throws when
                    // StopPrice is not numeric, and the caller has to handle that.
                    case Trade.OrderTypes.StopLimit:
                        orderTypeParams[0] = requestTrade.LimitStopPriceAsDouble.ToString();
                        orderTypeParams[1] = Convert.ToDecimal(requestTrade.StopPrice).ToString();
                        break;
                    // All four trailing variants fill the same slots. They differ only in what the
                    // order type's own DollarPercent value puts in slot 4.
                    case Trade.OrderTypes.TrailingStopLimitDollar:
                    case Trade.OrderTypes.TrailingStopLimitPercent:
                    case Trade.OrderTypes.TrailingStopDollar:
                    case Trade.OrderTypes.TrailingStopPercent:
                        orderTypeParams[2] = requestTrade.Amount.ToString();
                        orderTypeParams[3] = requestTrade.BasedOn.Code;
                        orderTypeParams[4] = requestTrade.OrderType.DollarPercent;
                        break;
                    default : break;
                }
            }
                
            return orderTypeParams;
        }

        /// <summary>
        /// Returns a two-slot array: slot 0 holds the all-or-none code and slot 1 the do-not-reduce
        /// code. A slot stays null when the trade's condition does not include that flag, and a
        /// null trade or condition leaves both slots null.
        /// </summary>
        private string[] GetTradeConditionParams(Trade requestTrade)
        {
            string[] conditionParams = new string[2];
            if (requestTrade != null && requestTrade.Condition != null)
            {
                switch (requestTrade.Condition.Key)
                {
                    case Trade.Conditions.AllOrNone:
                        conditionParams[0] = requestTrade.Condition.Code;
                        break;
                    case Trade.Conditions.DoNotReduce:
                        conditionParams[1] = requestTrade.Condition.Code;
                        break;
                    // The combined condition has no single code to copy, so each flag's code is
                    // looked up separately in AllConditionList. Single throws unless exactly one
                    // entry matches each key.
                    case Trade.Conditions.AllorNoneAndDoNotReduce:
                        conditionParams[0] = Trade.AllConditionList.Single(c => c.Key == Trade.Conditions.AllOrNone).Code;
                        conditionParams[1] = Trade.AllConditionList.Single(c => c.Key == Trade.Conditions.DoNotReduce).Code;
                        break;
                    default: break;
                }
            }
            return conditionParams;
        }

        /// <summary>
        /// Completes the request with an Error wrapper that carries the original trades when the
        /// template is empty or an exception is thrown. Otherwise completion comes later, from one
        /// of the two callbacks passed to Update.
        /// </summary>
        public void Execute(Request<List<Trade>, ResponseWrapper<List<Trade>>> request)
        {
            Dictionary<string, object> urlOptions = new Dictionary<string, object>();

            try
            {
                // A null or empty template means nothing is sent. The else branch then reports the
                // error straight away, so the caller is not left waiting.
                string xmlData = GetRequestTemplate(request.RequestParams);
                if (!string.IsNullOrEmpty(xmlData))
                {
                    urlOptions.Add("REQUEST_XML", xmlData);
                    
                    // The request XML travels only as the REQUEST_XML option. Update receives the
                    // reply handler and the failure handler, and which one runs decides how the
                    // request completes.
                    Update(_endpoints["MauiPassthroughEndpoint"], request, urlOptions, ProcessMultiTradeResponseAsync, HandleMultiTradeExceptionAsync, string.Empty);
                }
                else
                {
                    request.InvokeComplete(new ResponseWrapper<List<Trade>>() { Status = ResponseStatusCode.Error, ErrorMessage = "Error Processing Request", Response = request.RequestParams });
                }
            }
            catch (Exception e)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error Processing Request", e);
                request.InvokeComplete(new ResponseWrapper<List<Trade>>() { Status = ResponseStatusCode.Error, ErrorMessage = "Error Processing Request", Response = request.RequestParams });
            }
        }

        /// <summary>
        /// Completes the request exactly once, either at the end of the try block or in the catch.
        /// On success the response wrapper's Response is the requested list itself, not a copy.
        /// </summary>
        protected void ProcessMultiTradeResponseAsync(HttpServiceContext<List<Trade>, ResponseWrapper<List<Trade>>> asyncContext)
        {
            var response = new ResponseWrapper<List<Trade>>(_logger);
            var requestedTrades = asyncContext.Request.RequestParams;
            try
            {
                var doc = asyncContext.Context.XmlData;

                // When the status parsed from the reply is Error, no records are read. Each
                // requested trade's state is reset through AssignTradeState, and the wrapper goes
                // back with a null Response.
                if (response.ParseMauiStatus(doc, MethodInfo.GetCurrentMethod().Name) == ResponseStatusCode.Error)
                {
                    response.Response = null;
                    requestedTrades.ForEach(t => AssignTradeState(t));
                }
                else
                {
                    // This is set when an error-code element appears anywhere in the reply, not
                    // only inside one record. When set, it overrides every per-record result
                    // below.
                    var blockingTradesError = doc.Descendants(ErrorCodeTag).FirstOrDefault() != null;

                    // Each stage adds one lookup to the anonymous row, and the last stage flattens
                    // the row into the fields used below. The SingleOrDefault calls throw if a
                    // record holds more than one BASE_ORDER, status, dollar-value or equity-order
                    // element. The catch block then turns that into an Error response. A record
                    // whose equity order lacks locate fields gets a null HTBLocateFields. The ETF
                    // flag is true only when the indicator is exactly "Y". The per-record Status
                    // follows the error severity: empty gives Complete, "E" gives Error, and any
                    // other value, for example "W", gives Pending.
                    var trades = doc.Descendants("ORDER_RECORD").Select(orderRecord => new
                                    {
                                        orderRecord,
                                        baseOrder = orderRecord.Descendants("BASE_ORDER")
                                                               .Select(baseOrder => baseOrder)
                                                               .SingleOrDefault()
                                    }
                                ).Select(a => new
                                    {
                                        a.orderRecord,
                                        a.baseOrder,
                                        security = a.baseOrder != null ? a.baseOrder.Descendants(SecurityMultiTag)
                                                              .Select(security => security)
                                                              .FirstOrDefault() : null
                                    }
                                ).Select(a => new
                                    {
                                        a.orderRecord,
                                        a.baseOrder,
                                        a.security,
                                        orderStatus = a.orderRecord.Descendants(OrderRequestStatusTag)
                                                                   .Select(order => order)
                                                                   .SingleOrDefault()
                                    }
                                ).Select(a => new
                                    {
                                        a.orderRecord,
                                        a.baseOrder,
                                        a.security,
                                        a.orderStatus,
                                        errorSeverity = a.orderStatus != null ? a.orderStatus.GetElemValue(OrderErrorSeverityTag) : string.Empty
                                    }
                                ).Select(a => new
                                    {
                                        OrderNumber = a.baseOrder != null ? a.baseOrder.GetElemValue("ORDER_NUM") : string.Empty,
                                        TradeState = a.baseOrder != null ? a.baseOrder.GetElemValue(Response_IndTag) : string.Empty,
                                        IsExchangeTradedFund = a.security != null ? a.security.GetElemValue(ETFIndicatorTag).Equals("Y") : false,
                                        DollarValues = a.orderRecord.Descendants(DollarValuesResponseTag).Select(
                                                dollarValues => new 
                                                    {
                                                        TotalCost = dollarValues.GetElemValue<double>("TOTAL_COST", Convert.ToDouble),
                                                        NetProceeds = dollarValues.GetElemValue<double>("NET_PROCEEDS", Convert.ToDouble),
                                                        EstimatedCommission = dollarValues.GetElemValue<double>("EST_COMMISSIONS", Convert.ToDouble)
                                                    }).SingleOrDefault(),
                                        EquityOrder = a.orderRecord.Descendants(EquityOrderTag).Select(
                                                equityOrder => new
                                                {
                                                   HTBLocateFields = equityOrder.Descendants("PROCEEDS_ORDER_FIELDS")
                                                                          .Select(pof => pof.Descendants("HTB_LOCATE_FIELDS")
                                                                          .Select(htb => new
                                                                                    {
                                                                                        Availability = htb.GetElemValue<double>("HTB_AVAILABILITY", Convert.ToDouble),
                                                                                        InterestRate = htb.GetElemValue<double>("HTB_INTEREST_RATE", Convert.ToDouble)
                                                                                    }
                                                                          )).SelectMany(htbField => htbField).SingleOrDefault()
                                                }).SingleOrDefault(),
                                        DataError = a.orderStatus != null ? a.orderStatus.GetElemValue(OrderErrorTextTag) : string.Empty,
                                        Status = string.IsNullOrEmpty(a.errorSeverity)
                                                    ? ResponseStatusCode.Complete 
                                                    : (a.errorSeverity == "E" ? ResponseStatusCode.Error : ResponseStatusCode.Pending),
                                    }
                                ).ToList();
                    // When the reply has no records and no blocking error, the requested trades
                    // are returned unchanged under the status already parsed.
                    if (trades != null && trades.Count > 0)
                    {
                        // Every change to the trade objects is wrapped in this delegate and passed
                        // to UISync.Post instead of being made inline.
                        UISync.SimpleSendOrPostDelegate update = () =>
                        {
                            // Record i is written onto requested trade i, so the reply's record
                            // order must match the order of the trades that were sent.
                            for (int i = 0; i < trades.Count; i++)
                            {
                                // Under a blocking error, a trade with no error text of its own is
                                // marked Blocked, and a trade with error text is marked Error. In
                                // both cases any order number is cleared.
                                if (blockingTradesError)
                                {
                                    requestedTrades[i].TradeRequestStatus = string.IsNullOrWhiteSpace(trades[i].DataError) ? ResponseStatusCode.Blocked : ResponseStatusCode.Error;
                                    requestedTrades[i].OrderNumber = string.Empty;
                                }
                                else
                                {
                                    // The order number, status and ETF flag are copied on every
                                    // non-blocking path, even when the record's status is Error or
                                    // Pending.
                                    requestedTrades[i].OrderNumber = trades[i].OrderNumber;
                                    // DollarValues and EquityOrder come from SingleOrDefault, so
                                    // they are null when a record lacks those elements; such a
                                    // record leaves the trade's figures as they were.
                                    if (trades[i].DollarValues != null)
                                    {
                                        requestedTrades[i].TotalCost = trades[i].DollarValues.TotalCost;
                                        requestedTrades[i].NetProceeds = trades[i].DollarValues.NetProceeds;
                                        requestedTrades[i].EstimatedCommission = trades[i].DollarValues.EstimatedCommission;
                                    }
                                    requestedTrades[i].TradeRequestStatus = trades[i].Status;
                                    requestedTrades[i].IsExchangeTradedFund = trades[i].IsExchangeTradedFund;
                                    if (requestedTrades[i].Security != null && requestedTrades[i].Security.HardToBorrow != null)
                                    {
                                        // Preview figures are copied only for hard-to-borrow
                                        // securities, and only when the reply carries locate fields
                                        // with a negative interest rate. The rate is truncated to three decimals, e.g.
                                        // -4.56789 becomes -4.567 if TruncateDouble cuts rather
                                        // than rounds.
                                        if (trades[i].EquityOrder != null && trades[i].EquityOrder.HTBLocateFields != null && trades[i].EquityOrder.HTBLocateFields.InterestRate < 0)
                                        {
                                            requestedTrades[i].Security.HardToBorrow.PreviewConfirmAvailability = trades[i].EquityOrder.HTBLocateFields.Availability;
                                            requestedTrades[i].Security.HardToBorrow.PreviewConfirmInterest = (trades[i].EquityOrder.HTBLocateFields.InterestRate).TruncateDouble(3);
                                        }
                                    }
                                }
                                // The message is set on both branches, with markup removed. With
                                // no error text in the record, the message comes from whatever
                                // RemoveTags returns for an empty string.
                                requestedTrades[i].StatusMessage = HTMLParser.RemoveTags(trades[i].DataError);

                                // The reply's state code decides the next step: "V" means Verify
                                // and "A" means Confirm. Any other code, including an empty one
                                // from a missing BASE_ORDER, is left to AssignTradeState.
                                if ("V".Equals(trades[i].TradeState))
                                {
                                    requestedTrades[i].TradeState = Trade.TradeOperationType.Verify;
                                }
                                else if ("A".Equals(trades[i].TradeState))
                                {
                                    requestedTrades[i].TradeState = Trade.TradeOperationType.Confirm;
                                }
                                else
                                {
                                    AssignTradeState(requestedTrades[i]);
                                }
                                
                                // This check runs after every branch, so a Confirm state set by
                                // AssignTradeState also publishes the notification.
                                if (requestedTrades[i].TradeState == Trade.TradeOperationType.Confirm)
                                {
                                    PublishTradeConfirmNotification(requestedTrades[i]);
                                }
                            }
                        };

                        UISync.Post(update);
                    }
                    else
                    {
                        // This case covers a reply with an error code but no order records. Every
                        // requested trade becomes an Error with its order number cleared.
                        if (blockingTradesError)
                        {
                            //Get the ErrorText from PSLOEEXO_RESPONSE node
                            var psLOErrorNode = doc.Descendants(PSLOEEXOResponseTag).FirstOrDefault();
                            // When the response node is missing, the status message is set to an
                            // empty string.
                            var psLOErrorText = psLOErrorNode != null ? psLOErrorNode.GetElemValue(ErrorTextTag) : string.Empty;
                            requestedTrades.ForEach(t =>
                                                        {
                                                            t.TradeRequestStatus = ResponseStatusCode.Error;
                                                            t.OrderNumber = string.Empty;
                                                            t.StatusMessage = psLOErrorText;
                                                        });

                        }
                    }

                    // The same list object is handed back whether the posted update has run or
                    // not. Its fields are whatever the UISync delegate has written by the time the
                    // caller reads them.
                    response.Response = requestedTrades;
                }

                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception ex)
            {
                // Any exception while parsing or mapping ends up here. The request still
                // completes, with Error status and a null Response, so trade changes already made
                // are not reported.
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error processing multi trade response", ex);
                response.Status = ResponseStatusCode.Error;
                response.Response = null;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Runs when the call itself fails. No trade is touched, and the request completes with
        /// Error status and a null Response.
        /// </summary>
        protected void HandleMultiTradeExceptionAsync(HttpServiceContext<List<Trade>, ResponseWrapper<List<Trade>>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error in multi trade request");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<List<Trade>>() { Status = ResponseStatusCode.Error, Response = null });
        }
    }
}
