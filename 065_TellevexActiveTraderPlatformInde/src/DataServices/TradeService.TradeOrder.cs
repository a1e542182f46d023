/*
 * Turns trade-order XML responses into updated Trade objects and completes each asynchronous
 * request with a ResponseWrapper. The equity and option handler has two branches: directed equity
 * or option orders not routed to the auto marketplace are read from ORDER_RECORD elements, and
 * every other order is read from namespaced order elements. A separate handler covers mutual-fund
 * orders. Each handler fills the request's own Trade in place, chooses its next TradeState
 * (Verify, Edit or Confirm), and publishes a confirm notification for the states that count as
 * confirmed. Every path ends in exactly one InvokeComplete call, and the two exception handlers
 * complete with an Error status and no response.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class TradeService : BaseHttpService, ITradeService
    {
        /// <summary>
        /// Handles an equity or option trade response. It mutates the Trade passed in as the
        /// request parameter rather than building a new one, so the caller receives the same object
        /// it sent, now carrying the order number, costs and next TradeState. The wrapper is
        /// created before the try so the catch block can reuse it.
        /// </summary>
        protected void ProcessTradeOrderAsync(HttpServiceContext<Trade, ResponseWrapper<Trade>> asyncContext)
        {
            var tradeOrder = asyncContext.Request.RequestParams;
            // The wrapper is given the logger so its status parsing can log. Its Status, messages
            // and Response are filled in by the branches below.
            var wrapperResult = new ResponseWrapper<Trade>(_logger);
            try
            {

                // The whole response document is parsed once here and shared by both branches.
                XDocument xmlData = asyncContext.Context.XmlData;

                // Directed orders go to the ORDER_RECORD format only when their route's
                // marketplace is not AutoMarketplace. A directed order routed to the auto
                // marketplace falls through to the namespaced branch further down, along with all
                // non-directed orders.
                if (tradeOrder.IsDirectedEquity || tradeOrder.IsDirectedOption)
                {
                    if (!AutoMarketplace.Equals(tradeOrder.Route.Marketplace))
                    {
                        // An Error status from the response header ends this branch without
                        // reading order data. The trade gets a fallback state from
                        // AssignTradeState, and the response is null.
                        if (wrapperResult.ParseMauiStatus(xmlData, MethodBase.GetCurrentMethod().Name) ==
                            ResponseStatusCode.Error)
                        {
                            wrapperResult.Response = null;
                            AssignTradeState(tradeOrder);
                        }
                        else
                        {
                            // One scratch variable serves as the out target of every TryParse
                            // below. This works because each ternary reads dTemp immediately after
                            // its own TryParse call.
                            double dTemp;

                            // Reads the optional status block under the DT root. SingleOrDefault
                            // yields null when there is no Status element, but throws when there
                            // is more than one, and the catch block then turns that into an Error
                            // response.
                            var dtMessage =
                                xmlData.Descendants(DTRootTag)
                                    .Descendants(StatusTag)
                                    .Select(status => new
                                    {
                                        Message = status.GetElemValue(ErrorTextTag),
                                        IsError = status.GetElemValue(ErrorSeverityTag) == "E"
                                    }).SingleOrDefault();

                            // A missing status block or empty text leaves the wrapper status
                            // unchanged. Severity "E" makes it an error, and any other severity,
                            // such as "W", makes it a warning whose text later decides between the
                            // Edit and Confirm states.
                            if (dtMessage != null && !string.IsNullOrEmpty(dtMessage.Message))
                            {
                                if (dtMessage.IsError)
                                {
                                    wrapperResult.Status = ResponseStatusCode.Error;
                                    wrapperResult.ErrorMessage = dtMessage.Message;
                                }
                                else
                                {
                                    wrapperResult.Status = ResponseStatusCode.Warn;
                                    wrapperResult.WarningMessage = dtMessage.Message;
                                }
                            }

                            // The projection assigns OrderNumber and EstimatedCommission straight
                            // onto the trade as it runs. Because Select is lazy and FirstOrDefault
                            // stops after one element, only the first ORDER_RECORD is evaluated,
                            // so those fields come from that record alone. Each numeric field
                            // falls back to 0 when its text does not parse. For example, "4.95"
                            // gives 4.95, and an empty value gives 0.
                            var orderDataOpt = xmlData.Descendants("ORDER_RECORD")
                                .Select(order => new
                                {
                                    OrderNumber =
                                        tradeOrder.OrderNumber =
                                            order.Element("BASE_ORDER").GetElemValue("ORDER_NUM"),
                                    EstimatedCommission =
                                        tradeOrder.EstimatedCommission =
                                            double.TryParse(order.GetElemValue("EST_COMMISSIONS"), out dTemp) ? dTemp : 0,
                                    TotalCost =
                                        double.TryParse(order.GetElemValue("TOTAL_COST"), out dTemp) ? dTemp : 0,
                                    NetProcceeds =
                                        double.TryParse(order.GetElemValue("NET_PROCEEDS"), out dTemp) ? dTemp : 0,
                                    TradeState = order.Element("BASE_ORDER").GetElemValue(Response_IndTag),
                                    Availability =
                                        order.Element(EquityOrderTag) != null &&
                                        double.TryParse(
                                            order.Element(EquityOrderTag)
                                                .Element(HTBLocateFieldsTag)
                                                .GetElemValue(HTBLocateAvailabilityTag), out dTemp) ? dTemp : 0,
                                    InterestRate =
                                        order.Element(EquityOrderTag) != null &&
                                        double.TryParse(
                                            order.Element(EquityOrderTag)
                                                .Element(HTBLocateFieldsTag)
                                                .GetElemValue(HTBLocateRateTag), out dTemp) ? dTemp : 0

                                }).FirstOrDefault();


                            // Without an ORDER_RECORD the trade keeps its earlier state, but it is
                            // still returned as the response below.
                            if (orderDataOpt != null)
                            {
                                // The match is a case-sensitive substring test on the action
                                // description. "Buy" or "Buy to Cover" takes the total cost, and
                                // any sell action takes the net proceeds.
                                if (tradeOrder.TradeAction.Description.Contains("Buy"))
                                {
                                    tradeOrder.TotalCost = orderDataOpt.TotalCost;
                                }
                                else
                                {
                                    tradeOrder.TotalCost = orderDataOpt.NetProcceeds;
                                }

                                // The BASE_ORDER response indicator picks the next step: "V" means
                                // the order still needs verifying. "A" confirms it, except for an
                                // SOC order with no warning, which goes to Edit instead. Any other
                                // value, including a missing one, falls back to AssignTradeState.
                                if ("V".Equals(orderDataOpt.TradeState))
                                {
                                    tradeOrder.TradeState = Trade.TradeOperationType.Verify;
                                }
                                else if ("A".Equals(orderDataOpt.TradeState))
                                {
                                    tradeOrder.TradeState = tradeOrder.IsSOC && string.IsNullOrEmpty(wrapperResult.WarningMessage) ?
                                        Trade.TradeOperationType.Edit : Trade.TradeOperationType.Confirm;
                                }
                                else
                                {
                                    AssignTradeState(tradeOrder);
                                }

                                // Hard-to-borrow locate data is copied only when the trade already
                                // has a HardToBorrow object and the parsed rate is negative. A
                                // rate that was missing or unparseable became 0, so it never
                                // triggers this copy.
                                if (tradeOrder.Security != null && tradeOrder.Security.HardToBorrow != null &&
                                    orderDataOpt.InterestRate < 0)
                                {
                                    tradeOrder.Security.HardToBorrow.PreviewConfirmAvailability =
                                        orderDataOpt.Availability;
                                    tradeOrder.Security.HardToBorrow.PreviewConfirmInterest =
                                        orderDataOpt.InterestRate.TruncateDouble(3);
                                }
                            }
                            // The trade is returned even when the DT status above set Error, so
                            // callers must check Status as well as Response.
                            wrapperResult.Response = tradeOrder;
                            // In this branch only Confirm publishes a notification. An SOC order
                            // moved to Edit does not.
                            if (tradeOrder.TradeState == Trade.TradeOperationType.Confirm)
                            {
                                PublishTradeConfirmNotification(tradeOrder);
                            }
                        }
                        // Completing and returning here keeps the namespaced branch below from
                        // parsing the same document again and from calling InvokeComplete a second
                        // time.
                        asyncContext.Request.InvokeComplete(wrapperResult);
                        return;
                    }
                }

                // Specific-share (lot-level) orders use the specified-lots namespaces, and all
                // other orders use the standard trade and order namespaces. Both parsing the
                // status and locating order elements depend on this choice.
                var tradeNamespace = SpecifiedLotsTradeNamespace;
                var orderNamespace = SpecifiedLotsOrderNamespace;
                if (asyncContext.Request.RequestParams.IsSpecificShare)
                {
                    tradeNamespace = SpecifiedLotsTradeNamespace;
                    orderNamespace = SpecifiedLotsOrderNamespace;
                }
                else
                {
                    tradeNamespace = TradeNamespace;
                    orderNamespace = OrderNamespace;
                }

                // Parses the response header status in the chosen namespace. On Error the trade
                // gets only a fallback state and no response.
                if (wrapperResult.ParseStatus(xmlData, tradeNamespace, MethodBase.GetCurrentMethod().Name) ==
                    ResponseStatusCode.Error)
                {
                    wrapperResult.Response = null;
                    AssignTradeState(tradeOrder);
                }
                else
                {
                    // Both flags are set inside the UI-synchronised block and read after it, where
                    // they decide whether a confirm notification is published.
                    var isVerification = false;
                    var publishTradeConfirmation = false;
                    // Verification is detected by a substring search over the serialised XML. A
                    // verify marker found anywhere in the text, whether in names or in values,
                    // sends the flow toward Verify.
                    var responseSimple = xmlData.ToString();
                    if (responseSimple.Contains(TradeVerify) || responseSimple.Contains(SpecificShareVerify))
                    {
                        isVerification = true;
                    }

                    // The Select below replaces tradeOrder.Security with a new Security whose
                    // initializer sets no HardToBorrow. The existing object is kept here so it can
                    // be reattached afterwards.
                    HardToBorrow htbOld = null;
                    if (tradeOrder.Security != null && tradeOrder.Security.HardToBorrow != null)
                    {
                        htbOld = tradeOrder.Security.HardToBorrow; //Used later
                    }
                    // All changes to the trade happen inside this delegate. The code after it
                    // reads the TradeState and publishTradeConfirmation values set here.
                    UISync.Send(() =>
                    {
                        // As in the directed branch, the properties are written onto the trade
                        // during projection, and only the first order element is evaluated.
                        // Account and order number become "" when missing. Quantity, commission,
                        // total cost, net proceeds and limit/stop price are read without a null
                        // check, so a missing element or non-numeric text, such as "10.5" for the
                        // long quantity, throws and ends in the catch block. Security comes from
                        // the first Security element under any order element, and its Type is
                        // copied from the request.
                        var orderDataOpt =
                            xmlData.Descendants(tradeNamespace + OrderTag)
                                .Select(
                                    order =>
                                        new
                                        {
                                            AccountNumber =
                                                tradeOrder.AccountData.Number =
                                                    order.Element(orderNamespace + AccountTag) != null
                                                        ? order.Element(orderNamespace + AccountTag).Value
                                                        : "",
                                            OrderNumber =
                                                tradeOrder.OrderNumber =
                                                    order.Element(orderNamespace + OrderNumberTag) != null
                                                        ? order.Element(orderNamespace + OrderNumberTag).Value
                                                        : "",
                                            Security =
                                                tradeOrder.Security =
                                                    xmlData.Descendants(tradeNamespace + OrderTag)
                                                        .Elements(
                                                            OrderNamespace + SecurityTag)
                                                        .Select(sec => new Security
                                                        {
                                                            Type =
                                                                asyncContext.Request.RequestParams.Security
                                                                    .
                                                                    Type,
                                                            Symbol =
                                                                sec.GetElemValue(PositionsNamespace + SymbolTag),
                                                            SCCode =
                                                                sec.GetElemValue(PositionsNamespace + ScCodeTag),
                                                            Description =
                                                                sec.GetElemValue(PositionsNamespace + NameTag),
                                                            Cusip =
                                                                sec.GetElemValue(PositionsNamespace + CusipTag),
                                                            OptionStrikePrice =
                                                                sec.GetElemValue<double>(
                                                                    PositionsNamespace +
                                                                    OptionStrikePriceTag,
                                                                    v => Double.Parse(v))
                                                        }).FirstOrDefault(),
                                            IsExchangeTradedFund =
                                                tradeOrder.IsExchangeTradedFund =
                                                    order.Element(orderNamespace + ETFIndTag) != null
                                                        ? order.Element(orderNamespace + ETFIndTag)
                                                            .Value.
                                                            Equals("Y")
                                                        : false,
                                            Quantity =
                                                tradeOrder.Quantity =
                                                    new long?(
                                                        long.Parse(
                                                            order.Element(orderNamespace +
                                                                          QuantityTag)
                                                                .Value)),
                                            EstimatedCommission =
                                                tradeOrder.EstimatedCommission =
                                                    Double.Parse(
                                                        order.Element(orderNamespace +
                                                                      EstimatedCommissionTag)
                                                            .Value),
                                            TotalCost =
                                                tradeOrder.TotalCost =
                                                    Double.Parse(order.Element(orderNamespace +
                                                                               TotalCostTag).Value),
                                            NetProceeds =
                                                tradeOrder.NetProceeds =
                                                    Double.Parse(
                                                        order.Element(orderNamespace +
                                                                      NetProceedsTag)
                                                            .Value),
                                            LimitStopPrice =
                                                tradeOrder.LimitStopPrice =
                                                    order.Element(orderNamespace +
                                                                  LimitStopPriceTag).
                                                        Value,
                                            Availability =
                                                    order.GetElemValue<double>(
                                                        OrderNamespace + HTBLocateAvailableQtyTag,
                                                        Convert.ToDouble),
                                            InterestRate =
                                                    order.GetElemValue<double>(
                                                        OrderNamespace + HTBInterestRateTag,
                                                        Convert.ToDouble)
                                        }).FirstOrDefault();
                        // When no order element was found, the trade only gets a fallback state,
                        // but the wrapper is still marked Success below.
                        if (orderDataOpt != null)
                        {
                            // A replace order changes state only on a verification response. A
                            // Verify operation on a non-SOP order moves to Verify. A Confirm
                            // operation publishes a notification, and it also moves to Confirm
                            // unless the order is SOC. A replace order in any other case keeps its
                            // current state and publishes nothing.
                            if (tradeOrder.IsReplace)
                            {
                                if (isVerification)
                                {
                                    if (tradeOrder.TradeOperation == Trade.TradeOperationType.Verify && !tradeOrder.IsSOP)
                                    {
                                        tradeOrder.TradeState = Trade.TradeOperationType.Verify;
                                    }
                                    else if (Trade.TradeOperationType.Confirm == tradeOrder.TradeOperation)
                                    {
                                        if(!tradeOrder.IsSOC)
                                        {
                                            tradeOrder.TradeState = Trade.TradeOperationType.Confirm;
                                        }
                                        publishTradeConfirmation = true;
                                    }
                                }
                            }
                            else if (isVerification)
                            {
                                tradeOrder.TradeState = Trade.TradeOperationType.Verify;
                            }
                            else if (
                                (!tradeOrder.IsSOP && tradeOrder.IsSOC) ||
                                (tradeOrder.IsSOP && tradeOrder.IsSOC && string.IsNullOrEmpty(wrapperResult.WarningMessage))
                                )
                            {
                                tradeOrder.TradeState = Trade.TradeOperationType.Edit;
                                publishTradeConfirmation = true;
                            }
                            else
                            {
                                tradeOrder.TradeState = Trade.TradeOperationType.Confirm;
                                publishTradeConfirmation = true;
                            }

                            // Only directed orders that reached this branch, meaning those routed
                            // to the auto marketplace, replace the parsed total cost with net
                            // proceeds on sells. For buys the value is the same total cost already
                            // assigned.
                            if (tradeOrder.IsDirectedEquity || tradeOrder.IsDirectedOption)
                            {
                                if (tradeOrder.TradeAction.Description.Contains("Buy"))
                                {
                                    tradeOrder.TotalCost = orderDataOpt.TotalCost;
                                }
                                else
                                {
                                    tradeOrder.TotalCost = orderDataOpt.NetProceeds;
                                }
                            }

                            //restore HTB info + add locate data and interest
                            if (htbOld != null)
                            {
                                // Reattaches the saved HardToBorrow to the freshly built Security,
                                // so the locate preview values below land on the original object.
                                tradeOrder.Security.HardToBorrow = htbOld;

                                // The locate preview values are copied only for a negative rate,
                                // the same rule as in the directed branch.
                                if (orderDataOpt.InterestRate < 0)
                                {
                                    tradeOrder.Security.HardToBorrow.PreviewConfirmAvailability =
                                        orderDataOpt.Availability;
                                    tradeOrder.Security.HardToBorrow.PreviewConfirmInterest =
                                        orderDataOpt.InterestRate.TruncateDouble(3);
                                }
                            }


                        }
                        else
                        {
                            AssignTradeState(tradeOrder);
                        }
                    });
                    // Success is set here regardless of whether an order element was found, so an
                    // empty order response still reports Success.
                    wrapperResult.Status = ResponseStatusCode.Success;
                    wrapperResult.Response = tradeOrder;
                    // Publishing happens outside the UI-synchronised block, once all trade fields
                    // have been set.
                    if (publishTradeConfirmation)
                    {
                        PublishTradeConfirmNotification(tradeOrder);
                    }
                }
                asyncContext.Request.InvokeComplete(wrapperResult);
            }
            catch (Exception e)
            {
                // Any exception in either branch, including the parse failures above, is logged
                // and reported as an Error with no response. The catch calls InvokeComplete itself
                // because the calls in the try were not reached.
                _logger.Error(MethodBase.GetCurrentMethod(),
                    "Error processing EquityOptionTrade order response", e);
                wrapperResult.Status = ResponseStatusCode.Error;
                wrapperResult.Response = null;
                asyncContext.Request.InvokeComplete(wrapperResult);
            }
        }

        /// <summary>
        /// Failure callback for an equity or option order request. It ignores the context's
        /// contents, logs a fixed message and completes with an Error status, a null response and
        /// no error text. The wrapper is built without a logger, unlike the one used on success.
        /// </summary>
        protected void HandleTradeOrderExceptionAsync(HttpServiceContext<Trade, ResponseWrapper<Trade>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(),
                "Error retrieving EquityTrade order");

            asyncContext.Request.InvokeComplete(new ResponseWrapper<Trade>
            {
                Status = ResponseStatusCode.Error,
                Response = null
            });
        }

        /// <summary>
        /// Same failure handling for multi-leg option orders; only the logged message differs.
        /// </summary>
        protected void HandleMLOTradeOrderExceptionAsync(HttpServiceContext<Trade, ResponseWrapper<Trade>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(),
                "Error retrieving MultiLegOption Trade order");

            asyncContext.Request.InvokeComplete(new ResponseWrapper<Trade>
            {
                Status = ResponseStatusCode.Error,
                Response = null
            });
        }

        /// <summary>
        /// Handles a mutual-fund trade response with the same completion contract as the equity
        /// handler: one InvokeComplete call, Success with the mutated trade or Error with a null
        /// response. It always uses the standard trade namespace, with no specific-share variant.
        /// </summary>
        protected void ProcessMutualFundTradeOrderAsync(HttpServiceContext<Trade, ResponseWrapper<Trade>> asyncContext)
        {
            var tradeOrder = asyncContext.Request.RequestParams;
            var wrapperResult = new ResponseWrapper<Trade>(_logger);
            try
            {
                XDocument xmlData = asyncContext.Context.XmlData;

                // A header Error skips order parsing and gives the trade only a fallback state.
                if (wrapperResult.ParseStatus(xmlData, TradeNamespace, MethodBase.GetCurrentMethod().Name) ==
                    ResponseStatusCode.Error)
                {
                    wrapperResult.Response = null;
                    AssignTradeState(tradeOrder);
                }
                else
                {
                    var isVerification = false;
                    var response = xmlData.ToString();
                    // Like the equity path, verification is a substring match on the serialised
                    // XML, here against the mutual-fund verify marker.
                    if (response.Contains(TradeMFVerify))
                    {
                        isVerification = true;
                    }

                    UISync.Send(() =>
                    {
                        // Runs in two steps. The first Select pairs each order element with the
                        // first ExchangeSecurity in the document and assigns that to
                        // tradeOrder.ExchangeSecurity. The second Select copies fields onto the
                        // trade. FirstOrDefault stops after one element, so both steps run only
                        // for the first order. Quantity is parsed as a double into MFQuantity, so
                        // fractional shares such as "12.345" are accepted. Redemption fee, load or
                        // fee, both disclosure messages, total cost and net proceeds have no null
                        // check, and a missing element throws into the catch block.
                        // MFExchangeSymbol is empty when there is no exchange security.
                        var orderData =
                            xmlData.Descendants(TradeNamespace + OrderTag)
                                .Select(order =>
                                    new
                                    {
                                        order,
                                        exchangeSecurity =
                                            tradeOrder.ExchangeSecurity =
                                                xmlData.Descendants(TradeNamespace + OrderTag)
                                                    .
                                                    Elements(
                                                        OrderNamespace + ExchangeSecurityTag)
                                                    .Select(sec => new Security
                                                    {
                                                        Type =
                                                            asyncContext.Request.RequestParams
                                                                .Security.
                                                                Type,
                                                        Symbol =
                                                            sec.GetElemValue(PositionsNamespace +
                                                                             SymbolTag),
                                                        SCCode =
                                                            sec.GetElemValue(PositionsNamespace +
                                                                             ScCodeTag),
                                                        Cusip =
                                                            sec.GetElemValue(PositionsNamespace +
                                                                             CusipTag),
                                                        OptionStrikePrice =
                                                            sec.GetElemValue<double>(
                                                                PositionsNamespace +
                                                                OptionStrikePriceTag,
                                                                v => Double.Parse(v))
                                                    }).FirstOrDefault()
                                    }).Select(
                                        entry =>
                                            new
                                            {
                                                AccountNumber =
                                                    tradeOrder.AccountData.Number =
                                                        entry.order.Element(OrderNamespace + AccountTag) !=
                                                        null
                                                            ? entry.order.Element(OrderNamespace + AccountTag)
                                                                .Value
                                                            : "",
                                                OrderNumber =
                                                    tradeOrder.OrderNumber =
                                                        entry.order.Element(OrderNamespace + OrderNumberTag) !=
                                                        null
                                                            ? entry.order.Element(OrderNamespace +
                                                                              OrderNumberTag).
                                                                  Value
                                                            : "",
                                                Security =
                                                    tradeOrder.Security =
                                                        xmlData.Descendants(TradeNamespace + OrderTag)
                                                            .Elements(
                                                                OrderNamespace + SecurityTag)
                                                            .Select(sec => new Security
                                                            {
                                                                Type =
                                                                    asyncContext.Request
                                                                        .RequestParams
                                                                        .Security.
                                                                        Type,
                                                                Symbol =
                                                                    sec.GetElemValue(PositionsNamespace +
                                                                                     SymbolTag),
                                                                SCCode =
                                                                    sec.GetElemValue(PositionsNamespace +
                                                                                     ScCodeTag),
                                                                Description =
                                                                    sec.GetElemValue(PositionsNamespace +
                                                                                     NameTag),
                                                                Cusip =
                                                                    sec.GetElemValue(PositionsNamespace +
                                                                                     CusipTag),
                                                                OptionStrikePrice =
                                                                    sec.GetElemValue<double>(
                                                                        PositionsNamespace +
                                                                        OptionStrikePriceTag,
                                                                        v => Double.Parse(v))
                                                            }).FirstOrDefault(),
                                                IsExchangeTradedFund =
                                                    tradeOrder.IsExchangeTradedFund =
                                                        entry.order.Element(OrderNamespace + ETFIndTag) != null
                                                            ? entry.order.Element(OrderNamespace + ETFIndTag)
                                                                .Value.
                                                                Equals("Y")
                                                            : false,
                                                Quantity =
                                                    tradeOrder.MFQuantity =
                                                        new double?(
                                                            double.Parse(
                                                                entry.order.Element(OrderNamespace +
                                                                                QuantityTag)
                                                                    .Value)),
                                                EstimatedCommission =
                                                    tradeOrder.EstimatedCommission =
                                                        Double.Parse(
                                                            entry.order.Element(OrderNamespace +
                                                                            EstimatedCommissionTag)
                                                                .Value),

                                                EstimatedRedemptionFee =
                                                    tradeOrder.EstimatedRedemptionFee =
                                                        Double.Parse(
                                                            entry.order.Element(
                                                                OrderNamespace + EstimatedRedemptionTag)
                                                                .Value),

                                                LoadOrFee =
                                                    tradeOrder.LoadOrFee =
                                                        Double.Parse(
                                                            entry.order.Element(OrderNamespace + LoadOrFeeTag)
                                                                .Value),

                                                DisclosureMessage =
                                                    tradeOrder.DisclosureMessage = entry.order.Element(
                                                        OrderNamespace + DisclosureMessageTag).Value
                                                        .RemoveTags(),

                                                AddDisclosureMessage =
                                                    tradeOrder.AddDisclosureMessage = entry.order.Element(
                                                        OrderNamespace + AddDisclosureMessageTag).Value
                                                        .RemoveTags(),

                                                TotalCost =
                                                    tradeOrder.TotalCost =
                                                        Double.Parse(entry.order.Element(OrderNamespace +
                                                                                     TotalCostTag).Value),
                                                NetProceeds =
                                                    tradeOrder.NetProceeds =
                                                        Double.Parse(
                                                            entry.order.Element(OrderNamespace +
                                                                            NetProceedsTag)
                                                                .Value),
                                                MFExchangeSymbol =
                                                    tradeOrder.MFExchangeSymbol =
                                                        entry.exchangeSecurity == null
                                                            ? string.Empty
                                                            : entry.exchangeSecurity.Symbol
                                            }).FirstOrDefault();

                        // The response type sets the state. A non-verification response confirms
                        // the order, and a verification response goes to Edit when LoadOrFee is
                        // positive, otherwise to Verify. For example, a verification response with
                        // LoadOrFee 2.5 gives Edit, and one with 0 gives Verify. LoadOrFee was
                        // just assigned by the projection above.
                        if (orderData != null)
                        {
                            tradeOrder.TradeState = !isVerification ? Trade.TradeOperationType.Confirm :
                                (tradeOrder.LoadOrFee > 0 ? Trade.TradeOperationType.Edit : Trade.TradeOperationType.Verify);
                        }
                        else
                        {
                            AssignTradeState(tradeOrder);
                        }
                        return;
                    });
                    // As in the equity handler, Success is set even when no order element was
                    // found.
                    wrapperResult.Status = ResponseStatusCode.Success;
                    wrapperResult.Response = tradeOrder;
                    // Only the Confirm state publishes here. Whether the fallback state from
                    // AssignTradeState can trigger a notification depends on what that method
                    // assigns.
                    if (tradeOrder.TradeState == Trade.TradeOperationType.Confirm)
                    {
                        PublishTradeConfirmNotification(tradeOrder);
                    }
                }

                asyncContext.Request.InvokeComplete(wrapperResult);
            }
            catch (Exception e)
            {
                // Parse or structure failures are logged and completed as Error with a null
                // response.
                _logger.Error(MethodBase.GetCurrentMethod(),
                    "Error processing MutualFund Trade order response", e);
                wrapperResult.Status = ResponseStatusCode.Error;
                wrapperResult.Response = null;
                asyncContext.Request.InvokeComplete(wrapperResult);
            }
        }
    }
}
