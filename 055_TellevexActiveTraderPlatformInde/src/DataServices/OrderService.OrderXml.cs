/*
 * Turns an XML reply for order status, order details or currency exchange into OrderStatus objects
 * and hands them to Callback on the UI thread. A deferred LINQ query maps each order element into
 * an OrderStatus, together with its first security, first exchange security and time-sorted
 * executions. For non-currency replies the results are walked once to fold complex option legs
 * into one synthesized parent per order number, with executed and trade quantities summed over the
 * legs, while simple orders pass through unchanged. The merged list, or for currency exchange the
 * raw query, is captured by a delegate posted through UISync. Failures before the post are logged
 * and yield false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class OrderService : BaseHttpService, IOrderService
    {
        /// <summary>
        /// Parses the order elements, merges the legs of complex option orders into one parent per
        /// order number, and posts the result to the UI thread. Returns true only when a
        /// non-currency-exchange reply produced at least one order. Empty replies, currency
        /// exchange replies and parse failures all return false.
        /// </summary>
        private bool ProcessOrderXML(RequestType requestType, XDocument xmlDatatoParse, string accountNumber)
        {
            // Only the order-list branch sets this, right after its post, so the result says
            // nothing about whether a currency exchange delegate was posted.
            bool processed = false;

            // The try spans query execution, merging and posting, but not the bodies of the posted
            // delegates, which run later on the UI thread outside this frame.
            try
            {
                // Both delegates start null and each is assigned at most once further down, so the
                // null checks before assigning them always pass within a single call.
                UISync.SimpleSendOrPostDelegate orderListDelegate = null;
                // Unlike the order-list delegate, this one checks for orders itself when it runs,
                // because no count is taken before it is posted.
                UISync.SimpleSendOrPostDelegate currencyExchangeDelegate = null;

                // The delegates capture this variable, not its value. The order-list branch
                // reassigns it to the merged list before building its delegate, while the currency
                // exchange branch leaves the query in place. Inside the query, TrailingValueAmount
                // takes the amount field when the indicator is "D"; otherwise it takes the percent
                // field with "%" removed (for example "5%" gives 5.0); otherwise it is 0.
                // DisplayQuantity and Quantity are null, not zero, when their elements are absent.
                // IsPegged and IsHidden are true only for "Y", and IsFixedIncome only for a
                // display quote request id of "F".
                IEnumerable<OrderStatus> orderList = null;
                // Chooses only where the order elements themselves are found. Fields inside an
                // order are read under OrderStatusNamespace, security fields under
                // PositionsNamespace and the executions container under DetailsNamespace, for
                // every request type. For a request type other than the three handled below it
                // stays null. Also in the query, ComplexOptionType is filled only when the complex
                // option flag is set. ConditionalOrderType has every ":" removed and is empty for
                // non-conditional orders. ReplaceOrderQueryParameters comes from the conditional
                // URL field for conditional orders and from the cancel-replace query list
                // otherwise.
                XNamespace namespaceToUse = null;

                // OrderDetails and CurrencyExchange replies share DetailsNamespace for locating
                // the order elements.
                if (requestType == RequestType.OrderStatus)
                {
                    // Status replies find orders in the same namespace their fields are read from,
                    // so one namespace covers the whole order element.
                    namespaceToUse = OrderStatusNamespace;
                }
                else if (requestType == RequestType.OrderDetails || requestType == RequestType.CurrencyExchange)
                {
                    // Currency exchange replies locate orders under the details namespace exactly
                    // as detail replies do; the two differ only later, in whether legs are merged.
                    namespaceToUse = DetailsNamespace;
                    // Only the details and currency exchange cases log the request type; status
                    // replies are not logged here.
                    _logger.Debug("OrderService : ProcessOrderXML requestType=" + requestType);

                }

                // This is a deferred query, so each enumeration below (Count, Select, foreach)
                // re-reads the XML and builds new OrderStatus objects. The multi-leg containers
                // therefore hold the instances from the foreach pass, and any exception thrown
                // while parsing surfaces at the first enumeration.
                orderList = from order in xmlDatatoParse.Descendants(namespaceToUse + OrderTag)
                            let IsMFOrder = order.GetElemValue<bool>(OrderStatusNamespace + MFOrderTag, Convert.ToBoolean)
                            let IsOptionOrder = order.GetElemValue<bool>(OrderStatusNamespace + OptionTag, Convert.ToBoolean)
                            let IsContingent = order.GetElemValue<bool>(OrderStatusNamespace + ContingentTag, Convert.ToBoolean)
                            let IsMultiContingent = order.GetElemValue<bool>(OrderStatusNamespace + MultiContingentTag, Convert.ToBoolean)
                            let IsOCO = order.GetElemValue<bool>(OrderStatusNamespace + OCOTag, Convert.ToBoolean)
                            let IsOTO = order.GetElemValue<bool>(OrderStatusNamespace + OTOTag, Convert.ToBoolean)
                            let IsOTOCO = order.GetElemValue<bool>(OrderStatusNamespace + OTOCOTag, Convert.ToBoolean)
                            let IsCurrencyExchange = order.GetElemValue<bool>(OrderStatusNamespace + CurrencyExchangeTag, Convert.ToBoolean)
                            let IsInternationalOrder = order.GetElemValue<bool>(OrderStatusNamespace + InternationalOrderTag, Convert.ToBoolean)
                            let IsFixedIncome = "F".Equals(order.GetElemValue(OrderStatusNamespace + DisplayQuoteRequestIdTag))
                            let IsConditional = order.GetElemValue<bool>(OrderStatusNamespace + IsConditionalTag, Convert.ToBoolean)
                            let OrderDate = order.GetElemValue(OrderStatusNamespace + OrderEntryDateTag).Substring(0, 10)
                            let OrderTime = order.GetElemValue(OrderStatusNamespace + OrderEntryTimeTag).Substring(11, 8)
                            let OrderDtTime = OrderDate + " " + OrderTime
                            let CancelDate = order.GetElemValue(OrderStatusNamespace + CancelDateTag, Convert.ToDateTime)
                            let MostRecentDate = order.GetElemValue(OrderStatusNamespace + DisplayMostRecentDateTag, Convert.ToDateTime)
                            let GTCExpirationDate = order.GetElemValue(OrderStatusNamespace + DisplayGtcExpirationDateTag)
                            let GTCExpirationTime = order.GetElemValue(OrderStatusNamespace + DisplayGtcExpirationTimeTag)
                            let TIF = order.GetElemValue(OrderStatusNamespace + TimeInForceTag)
                            select new OrderStatus
                            {
                                // OrderDateTime uses the same slicing: the first 10 characters of
                                // the entry date plus characters 11 to 18 of the entry time.
                                // Either string being shorter throws. If the combined value does
                                // not match DateTimePattern, the current local time is used
                                // instead.
                                OptionType = order.GetElemValue(OrderStatusNamespace + OptionTypeTag),
                                AccountNumber = order.GetElemValue(OrderStatusNamespace + AccountNumberTag),
                                ActionCode = order.GetElemValue(OrderStatusNamespace + ActionCodeTag),
                                ActionDescription = order.GetElemValue(OrderStatusNamespace + ActionDescriptionTag),
                                AveragePrice = order.GetElemValue(OrderStatusNamespace + AveragePriceTag, Convert.ToDouble),
                                BasketName = order.GetElemValue(OrderStatusNamespace + BasketNameTag),
                                CancelDate = GetCancelDateTime(CancelDate, MostRecentDate, GTCExpirationTime, TIF),
                                ComplexOptionType =
                                   (order.GetElemValue(OrderStatusNamespace + IsComplexOptionTag, Convert.ToBoolean)) ? order.GetElemValue(OrderStatusNamespace + ComplexOptionTypeTag) : string.Empty,
                                ConditionalOrderType = IsConditional ? order.GetElemValue(OrderStatusNamespace + ConditionalOrderTypeTag).Replace(":", string.Empty) : string.Empty,
                                ConditionCode = order.GetElemValue(OrderStatusNamespace + ConditionCodeTag),
                                ContingentDescription = order.GetElemValue(OrderStatusNamespace + ConditionalLinkedDesc).Replace(BoldStart, string.Empty).Replace(BoldEnd, string.Empty),
                                DebitCreditEvenIndicator = order.GetElemValue(OrderStatusNamespace + DbCrEvenIndicatorTag),
                                Destination = order.GetElemValue(OrderStatusNamespace + DestinationTag),
                                ExecutedQuantity = order.GetElemValue(OrderStatusNamespace + DisplayExecutedTradeQtyTag, Convert.ToDouble),
                                FromCurrencyCode = order.GetElemValue(OrderStatusNamespace + FromCurrencyCodeTag),
                                FromCurrencyCodeForAutoFX = order.GetElemValue(OrderStatusNamespace + FromCurrencyCodeForAutoFXTag),
                                FromCurrencyUnicode = order.GetElemValue(OrderStatusNamespace + FromCurrencyUnicodeTag),
                                FromCurrencyUnicodeForAutoFX = order.GetElemValue(OrderStatusNamespace + FromCurrencyUnicodeForAutoFXTag),
                                FromQuantity = order.GetElemValue(OrderStatusNamespace + FromQuantityTag),
                                FXOrderText = order.GetElemValue(OrderStatusNamespace + FxOrderTextTag),
                                GTCExpirationDate = GetDateTime(GTCExpirationDate, DateTimePattern),
                                GTCExpirationTime = GetDateTime(GTCExpirationTime, DateTimePattern),
                                HasAutoCurrencyExchange = order.GetElemValue(OrderStatusNamespace + AutoCurrencyExchangeTag, Convert.ToBoolean),
                                HasLatendFXOrder = order.GetElemValue(OrderStatusNamespace + LatendFxOrderTag, Convert.ToBoolean),
                                HasLinkedOrder = string.IsNullOrEmpty(order.GetElemValue(OrderStatusNamespace + LinkedOrderNumberTag)) ? false : true,
                                IsBasketOrder = order.GetElemValue(OrderStatusNamespace + IsBasketOrderTag, Convert.ToBoolean),
                                IsComplexOption = order.GetElemValue(OrderStatusNamespace + IsComplexOptionTag, Convert.ToBoolean),
                                IsConditionalOrder = IsConditional,
                                IsQuotable = order.GetElemValue(OrderStatusNamespace + IsQuotableTag, Convert.ToBoolean),
                                IsLadderOrder = order.GetElemValue(OrderStatusNamespace + LadderOrderTag, Convert.ToBoolean),
                                IsPrimaryConditionalOrder = order.GetElemValue(OrderStatusNamespace + PrimaryTag, Convert.ToBoolean),
                                LevelOneAccountIndicator = order.GetElemValue(OrderStatusNamespace + LevelOneAccountIndicatorTag, Convert.ToBoolean),
                                LimitPrice = order.GetElemValue(OrderStatusNamespace + DisplayLimitPriceTag),
                                LinkedOrderNumber = order.GetElemValue(OrderStatusNamespace + LinkedOrderNumberTag),
                                PriceCurrencyCode = order.GetElemValue(OrderStatusNamespace + PriceCurrencyCodeTag),
                                MarketSession = order.GetElemValue(OrderStatusNamespace + MarketSessionTag),
                                CancelIndicator = order.GetElemValue(OrderStatusNamespace + DisplayCanCancelOrderTag, Convert.ToBoolean),
                                OrderDateTime = GetDateTime(OrderDtTime, DateTimePattern).HasValue ? GetDateTime(OrderDtTime, DateTimePattern).Value : DateTime.Now,
                                OrderStatusDescription = order.GetElemValue(OrderStatusNamespace + OrderDescriptionTag),
                                OrderNumber = order.GetElemValue(OrderStatusNamespace + OrderNumberTag),
                                FBSIOrderNum = order.GetElemValue(OrderStatusNamespace + FBSIOrderNumTag),
                                ConditionalTradeType = GetConditionalTradeType(IsContingent, IsMultiContingent, IsOCO, IsOTO, IsOTOCO),
                                SecurityType = GetSecurityType(IsMFOrder, IsOptionOrder, IsCurrencyExchange, IsInternationalOrder, IsFixedIncome),
                                PortfolioReviewIndicator = order.GetElemValue(OrderStatusNamespace + PortfolioReviewIndicatorTag),
                                PortfolioReviewType = order.GetElemValue(OrderStatusNamespace + PortfolioReviewTypeTag),
                                PriceTypeCode = order.GetElemValue(OrderStatusNamespace + PriceTypeCodeTag),
                                PriceTypeDescription = order.GetElemValue(OrderStatusNamespace + PriceTypeDescriptionTag),
                                PriceYield = order.GetElemValue(OrderStatusNamespace + PriceYieldTag),
                                ReplaceOrderQueryParameters =
                                   IsConditional ? order.GetElemValue(OrderStatusNamespace + DisplayConditionalUrlTag) : order.GetElemValue(OrderStatusNamespace + DisplayCancelRepQueryListTag),
                                QtyType = order.GetElemValue(OrderStatusNamespace + QtyTypeTag),
                                ReplaceIndicator = order.GetElemValue(OrderStatusNamespace + DisplayCanCancelReplaceOrderTag, Convert.ToBoolean),
                                RoutingCode = order.GetElemValue(OrderStatusNamespace + RoutingCodeTag),
                                SecondaryConditionalOrderNumber = order.GetElemValue(OrderStatusNamespace + ConditionalOrderNumberTag),
                                Status = order.GetElemValue(OrderStatusNamespace + OrderStatusTag),
                                StopPrice = order.GetElemValue(OrderStatusNamespace + DisplayStopPriceTag),
                                TaxLotsAvailable = order.GetElemValue(OrderStatusNamespace + TaxLotsAvailableTag, Convert.ToBoolean),
                                TimeInForce = TIF,
                                ToCurrencyCode = order.GetElemValue(OrderStatusNamespace + ToCurrencyCodeTag),
                                ToCurrencyUnicode = order.GetElemValue(OrderStatusNamespace + ToCurrencyUnicodeTag),
                                ToQuantity = order.GetElemValue(OrderStatusNamespace + ToQuantityTag),
                                TradeQuantity = order.GetElemValue(OrderStatusNamespace + TradeQuantityTag, Convert.ToDouble),
                                TradeRouteIndicator = order.GetElemValue(OrderStatusNamespace + TradeRouteIndicatorTag),
                                TradeType = order.GetElemValue(OrderStatusNamespace + TradeTypeTag),
                                TrailingValueAmount =
                                    "D".Equals(order.GetElemValue(OrderStatusNamespace + TrailingValueIndicatorTag))
                                                   ? order.GetElemValue(OrderStatusNamespace + TrailingValueAmountTag, Convert.ToDouble)
                                                   : (!string.IsNullOrEmpty(order.GetElemValue(OrderStatusNamespace + TrailingValuePercentTag))) ? Convert.ToDouble(order.GetElemValue(OrderStatusNamespace + TrailingValuePercentTag).Replace("%", ""))
                                                   : 0.0d,
                                TrailingValueIndicator = order.GetElemValue(OrderStatusNamespace + TrailingValueIndicatorTag),
                                TrailingValueType = order.GetElemValue(OrderStatusNamespace + TrailingValueTypeTag),
                                MarketplaceCode = order.GetElemValue(OrderStatusNamespace + MarketplaceCodeTag),
                                DisplayQuantity = order.Element(OrderStatusNamespace + DisplayQtyTag) == null ? (decimal?)null : order.GetElemValue(OrderStatusNamespace + DisplayQtyTag, Convert.ToDecimal),
                                Quantity = order.Element(OrderStatusNamespace + QuantityTag) == null ? (decimal?)null : order.GetElemValue(OrderStatusNamespace + QuantityTag, Convert.ToDecimal),
                                DiscretionaryAmount = order.GetElemValue(OrderStatusNamespace + DiscretionaryAmtTag, Convert.ToDouble),
                                IsPegged = "Y".Equals(order.GetElemValue(OrderStatusNamespace + PeggingIndTag)),
                                IsHidden = "Y".Equals(order.GetElemValue(OrderStatusNamespace + HiddenOrderIndTag)),
                                Security = (from security in order.Descendants(OrderStatusNamespace + SecurityTag)
                                            let securityType = security.GetElemValue(PositionsNamespace + InstrumentTypeTag)
                                            let symbol = security.GetElemValue(PositionsNamespace + SymbolTag)
                                            let expiryDate = security.GetElemValue(PositionsNamespace + OptionExpirationDateTag)
                                            select new Security
                                            {
                                                // Securities with instrument type "8" get a leading
                                                // "-" on the symbol. For example, symbol "ABC"
                                                // becomes "-ABC".
                                                Symbol = securityType.Equals("8") ? "-" + symbol : symbol,
                                                Cusip = security.GetElemValue(PositionsNamespace + CusipTag),
                                                SEDOL = security.GetElemValue(PositionsNamespace + SedolTag),
                                                ISIN = security.GetElemValue(PositionsNamespace + IsinTag),
                                                InstrumentType = securityType,
                                                Description = security.GetElemValue(PositionsNamespace + SecurityNameTag),
                                                OptionStrikePrice = security.GetElemValue(PositionsNamespace + OptionStrikePriceTag, Convert.ToDouble),
                                                CallPutIndicator = security.GetElemValue(PositionsNamespace + CallPutIndicatorTag),
                                                OptionExpirationDate = GetDateTime(expiryDate, DatePattern).HasValue ? GetDateTime(expiryDate, DatePattern).Value : DateTime.Now,
                                                OptionContractSymbol = security.GetElemValue(PositionsNamespace + OptionContractSymbolTag)
                                            }).FirstOrDefault(),
                                ExchangeSecurity = (from exchangeSecurity in order.Descendants(OrderStatusNamespace + ExchangeSecurityTag)
                                                    select new Security
                                                    {
                                                        // Only these four fields are filled for the
                                                        // exchange-side security. Only the first
                                                        // ExchangeSecurity element is used, and the property
                                                        // is null when there is none.
                                                        Symbol = exchangeSecurity.GetElemValue(PositionsNamespace + SymbolTag),
                                                        Description = exchangeSecurity.GetElemValue(PositionsNamespace + SecurityNameTag),
                                                        Cusip = exchangeSecurity.GetElemValue(PositionsNamespace + CusipTag),
                                                        InstrumentType = exchangeSecurity.GetElemValue(PositionsNamespace + InstrumentTypeTag)
                                                    }).FirstOrDefault(),
                                Executions = new ObservableCollection<OrderExecution>((from orderExecution in order.Descendants(DetailsNamespace + ExecutionsTag).Descendants(ValueTag)
                                                                                       let ExecDate = orderExecution.GetElemValue(ExecDateTag).Substring(0, 10)
                                                                                       let ExecTime = orderExecution.Element(ExecTimeTag) != null ? orderExecution.GetElemValue(ExecTimeTag).Substring(11, 8) : "00:00:00"
                                                                                       let ExecutionDateTime = ExecDate + " " + ExecTime
                                                                                       select new OrderExecution
                                                                                       {
                                                                                           // The execution timestamp is built from the first 10
                                                                                           // characters of the date value and characters 11 to
                                                                                           // 18 of the time value. When the time element is
                                                                                           // missing, midnight ("00:00:00") is used. A date
                                                                                           // value shorter than 10 characters throws, and so
                                                                                           // does a time value shorter than 19. Executions are
                                                                                           // sorted by this timestamp.
                                                                                           ExecutionDateTime = GetDateTime(ExecutionDateTime, DateTimePattern).GetValueOrDefault(),
                                                                                           ExecutionStatus = orderExecution.Element(ExecStatusTag) != null ? orderExecution.GetElemValue(ExecStatusTag) : string.Empty,
                                                                                           ExecutionId = orderExecution.Element(ExecIDTag) != null ? orderExecution.GetElemValue(ExecIDTag) : string.Empty,
                                                                                           Quantity = orderExecution.Element(ExecSharesTag) != null ? orderExecution.GetElemValue(ExecSharesTag, Convert.ToDouble) : 0.0d,
                                                                                           Price = orderExecution.Element(PriceTag) != null ? orderExecution.GetElemValue(PriceTag, Convert.ToDouble) : 0.0d,
                                                                                           ExecutionMarketCode = orderExecution.Element(ExecMarketCodeTag) != null ? orderExecution.GetElemValue(ExecMarketCodeTag) : string.Empty,
                                                                                           ExecutionExchangeLPid = orderExecution.Element(ExecLPIDTag) != null ? orderExecution.GetElemValue(ExecLPIDTag) : string.Empty
                                                                                       }).OrderBy(item => item.ExecutionDateTime))
                            };

                // Count() runs the whole query here. A parse failure in any order, such as a short
                // date string, is thrown at this point, and the catch below turns it into a false
                // return with nothing posted.
                if (orderList.Count() > 0 && requestType != RequestType.CurrencyExchange)
                {
                    // Order numbers are logged from another enumeration of the deferred query,
                    // which is a separate parse pass from the loop below.
                    var orderNumbers = orderList.Select((o => o.OrderNumber));
                    // Each leg of a complex order is a separate row, so its number appears once
                    // per leg. For example, two legs of order 500 and a simple order 501 log
                    // "Orders in response: 500,500,501". ToArray forces this enumeration before
                    // the join.
                    base.Logger.Info(string.Format("Orders in response: {0}", string.Join(",", orderNumbers.ToArray())));

                    // Maps an order number to the synthesized parent of a complex option order.
                    // Later legs find their parent through it, and after the loop it drives the
                    // trade quantity totals.
                    var masterOrderDictionary = new Dictionary<string, OrderStatus>();
                    // Holds what Callback receives: each parent once, at its first leg's position,
                    // plus every simple order. Legs are not added here and are reachable only
                    // through their parent's MultiLegOptionOrderLegs.
                    var filteredOrderList = new List<OrderStatus>();
                    // Shared lookup of order numbers for parents and simple orders alike. It is
                    // used only to detect repeats and is not passed on.
                    var orderNumberDictionary = new Dictionary<string, OrderStatus>();

                    // This is the third enumeration of the query, after Count and the logging
                    // Select, so it parses the XML again. The objects stored in the output and in
                    // parents all come from this pass.
                    foreach (var o in orderList)
                    {
                        if (o != null)
                        {
                            // All rows that share an order number and are flagged IsComplexOption
                            // are treated as legs of one multi-leg order. The first leg seen
                            // supplies the parent's header fields.
                            if (o.IsComplexOption)
                            {
                                // Declared fresh for each leg; it ends up holding either the
                                // existing parent or a newly created one.
                                OrderStatus container = null;
                                // A null OrderNumber would make the dictionary calls below throw
                                // ArgumentNullException, which ends the whole reply in the catch.
                                var orderNumber = o.OrderNumber;
                                // Leaves container null for a number not seen yet, which sends the
                                // first leg into the creation branch.
                                masterOrderDictionary.TryGetValue(orderNumber, out container);

                                // The container is created once per order number and added to the
                                // output list at the position of its first leg, which keeps the
                                // reply's ordering.
                                if (container == null)
                                {
                                    // The parent copies header fields from the first leg only;
                                    // later legs with different values for these fields do not
                                    // change it. ExecutedQuantity and TradeQuantity are built from
                                    // all legs instead. The leg and execution collections that are
                                    // appended to below are not set here, so this code depends on
                                    // OrderStatus creating them.
                                    container = new OrderStatus()
                                                    {
                                                        IsComplexOption = true,
                                                        IsConditionalOrder = o.IsConditionalOrder,
                                                        ConditionalOrderType = o.ConditionalOrderType,
                                                        ContingentDescription = o.ContingentDescription,
                                                        IsPrimaryConditionalOrder = o.IsPrimaryConditionalOrder,
                                                        ActionCode = o.ActionCode,
                                                        ActionDescription = o.ActionDescription,
                                                        AccountNumber = o.AccountNumber,
                                                        CancelIndicator = o.CancelIndicator,
                                                        ReplaceIndicator = o.ReplaceIndicator,
                                                        ComplexOptionType = o.ComplexOptionType,
                                                        Security = o.Security,
                                                        PriceCurrencyCode = o.PriceCurrencyCode,
                                                        PriceTypeCode = o.PriceTypeCode,
                                                        PriceTypeDescription = o.PriceTypeDescription,
                                                        OrderStatusDescription = o.OrderStatusDescription,
                                                        OrderNumber = orderNumber,
                                                        OrderDateTime = o.OrderDateTime,
                                                        OptionType = o.OptionType,
                                                        Destination = o.Destination,
                                                        Status = o.Status,
                                                        CancelDate = o.CancelDate,
                                                        ConditionalTradeType = o.ConditionalTradeType,
                                                        SecurityType = o.SecurityType,
                                                        TimeInForce = o.TimeInForce,
                                                        MarketSession = o.MarketSession,
                                                        TradeType = o.TradeType,
                                                        LimitPrice = o.LimitPrice,
                                                        PriceYield = o.PriceYield,
                                                        StopPrice = o.StopPrice,
                                                        AveragePrice = o.AveragePrice,
                                                        QtyType = o.QtyType,
                                                        RoutingCode = o.RoutingCode,
                                                        TradeRouteIndicator = o.TradeRouteIndicator,
                                                        DebitCreditEvenIndicator = o.DebitCreditEvenIndicator,
                                                        ConditionCode = o.ConditionCode
                                                };

                                    // Registering the parent before its first leg is attached lets
                                    // each later leg with this number find it through TryGetValue.
                                    masterOrderDictionary.Add(orderNumber, container);
                                    // Placing the parent here, when its first leg is met, fixes it
                                    // at that leg's position in reply order, even though more legs
                                    // arrive afterwards.
                                    filteredOrderList.Add(container);
                                    // Add throws on a duplicate key. This would happen if a simple
                                    // order with this same number was seen earlier, and it fails
                                    // the whole reply through the catch.
                                    orderNumberDictionary.Add(container.OrderNumber, container);
                                }

                                // accumulate quanities and executions here... 
                                container.ExecutedQuantity += o.ExecutedQuantity;
                               
                                // ExecutedQuantity was summed onto the parent just above, starting
                                // from the parent's initial value; for example, legs with 3 and 2
                                // executed give 5. Every leg, the first included, is stored on the
                                // parent in reply order.
                                container.MultiLegOptionOrderLegs.Add(o);

                                // Each leg's executions arrive already sorted by time from the
                                // query, so the parent holds sorted runs back to back. For
                                // example, a leg A with fills at 10:00 and 10:05 followed by a leg
                                // B filled at 09:58 leaves 09:58 last.
                                foreach (var execution in o.Executions)
                                {
                                    // Leg executions are appended in leg order, so the parent's
                                    // Executions collection is not re-sorted by time.
                                    container.Executions.Add(execution);
                                }
                            }
                            else
                            {
                                // A duplicate simple order is still added to the output list; only
                                // the lookup keeps the first instance.
                                filteredOrderList.Add(o);
                                // Parents are in this lookup too, so a simple row that reuses a
                                // complex order's number takes the duplicate branch and is logged
                                // rather than throwing.
                                if (!orderNumberDictionary.ContainsKey(o.OrderNumber))
                                {
                                    // The first simple order with a given number owns the lookup
                                    // entry, and later rows with that number never replace it.
                                    orderNumberDictionary.Add(o.OrderNumber, o);
                                }
                                else
                                {
                                    // Logging is the only effect: the row stays in the output and
                                    // the loop continues.
                                    _logger.Error(string.Format( "Duplicate order - Order number: {0}",o.OrderNumber));
                                }

                            }
                        }
                    }

                    // calc the trade quantity for stuff 
                    foreach (var keyAndValue in masterOrderDictionary)
                    {
                        // Runs once per parent, after every leg of every order has been collected
                        // in the loop above.
                        var masterCopy = keyAndValue.Value;
                        // Starting from zero means the parent's TradeQuantity is replaced, not
                        // added to; for example, three legs of 1, 2 and 1 give 4.
                        double tradeQtyValue = 0;
                        // Walks the legs in the order they were appended, which is reply order.
                        foreach (var leg in masterCopy.MultiLegOptionOrderLegs)
                        {
                            // The parent's trade quantity is the sum of the leg quantities. For
                            // example, legs of 10 and 10 give 20. It is computed after all legs
                            // are collected so that it covers every leg.
                            tradeQtyValue += leg.TradeQuantity;    
                        }
                        
                        // The legs keep their own TradeQuantity values; only the parent carries
                        // the total.
                        masterCopy.TradeQuantity = tradeQtyValue;

                    
                    }


                    // orderList is reassigned so that the posted delegate sees the filtered,
                    // merged list rather than the deferred query.
                    orderList = filteredOrderList;

                    // Always null here, so a new delegate is created on every call that reaches
                    // this branch.
                    if (orderListDelegate == null)
                    {
                        // The anonymous method captures orderList, requestType and accountNumber.
                        // Because orderList was reassigned just above, Callback receives the
                        // already-built List of merged orders, and enumerating it on the UI thread
                        // does not parse the XML again.
                        orderListDelegate = delegate()
                                                {
                                                    // The merged list goes into the cache on the UI
                                                    // thread, where the grid reads it.
                                                    Callback(requestType, orderList, accountNumber);
                                                };
                    }


                    // Posting hands Callback to the UI thread. processed becomes true right after
                    // the post, before the callback actually runs.
                    UISync.Post(orderListDelegate);
                    // Set before the UI thread runs Callback, so a failure inside Callback cannot
                    // change this result.
                    processed = true;
                }
                else if (requestType == RequestType.CurrencyExchange)
                {
                    // Reached for every currency exchange reply, empty or not, since the first
                    // condition excludes this request type entirely.
                    if (currencyExchangeDelegate == null)
                    {
                        // This branch posts without checking for orders. The delegate still runs
                        // Count() on the deferred query, so the XML is parsed on the UI thread,
                        // and an exception there is not caught by the try in this method. Callback
                        // is invoked only when orders exist.
                        currencyExchangeDelegate = delegate()
                                                       {
                                                           // Executes the deferred query on the UI thread, and
                                                           // an empty reply ends here with no Callback.
                                                           if (orderList.Count() > 0)
                                                           {
                                                               // This second Count parses the XML again only to
                                                               // produce the log message.
                                                               _logger.Debug(string.Format("OrderService : currency exchange orders = [{0}]", orderList.Count()));
                                                               // Callback gets the deferred query itself, not a
                                                               // list, so each enumeration by the receiver parses
                                                               // the XML anew and yields new OrderStatus objects.
                                                               // Complex option legs are not merged for this
                                                               // request type.
                                                               Callback(requestType, orderList, accountNumber);
                                                           }
                                                       };
                    }
                    // Nothing after this post touches processed, so it stays false, and the method
                    // does not wait for the delegate to run.
                    UISync.Post(currencyExchangeDelegate);
                }
            }
            catch (Exception ex)
            {
                // All parse and merge errors end here and are only logged. The caller sees false,
                // and Callback is not called for this reply.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing Orders list response", ex);
            }

            // True means a merged list was posted, not that Callback has run or succeeded.
            return processed;

        }
    }
}
