/*
 * Builds the request arguments and the endpoint for each trade category the trade service submits:
 * equity, option and ETF orders, directed orders, mutual funds and multi-leg options. The
 * equity/option/ETF builder is the base; the directed builder reuses its dictionary, overwrites
 * the action and time-in-force entries, adds its own order-type fields and then folds everything
 * into a single XML string argument. The mutual fund and multi-leg builders stand alone and return
 * their results through out parameters. In every builder the Verify or Confirm operation picks the
 * endpoint, and Confirm also adds the order number. Parameters are added with Dictionary.Add,
 * which throws on a duplicate key, so each key is written on one branch only.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
    using Tellevex.Kali.Common.Abstractions;

    public partial class TradeService : BaseHttpService, ITradeService, IService<Trade, ResponseWrapper<Trade>>, IService<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>>, IService<ConditionalTrade, ResponseWrapper<ConditionalTrade>>, IService<List<Trade>, ResponseWrapper<List<Trade>>>, IService<object, ResponseWrapper<string>>, IService<string, ResponseWrapper<List<Quote>>>
    {     
        #region private methods

        /// <summary>
        /// Gathers the request parameters and endpoint for an equity, option or ETF trade.
        /// </summary>
        /// <param name="requestTrade">
        /// The request Trade.
        /// </param>
        /// <returns>
        /// The <see cref="Tuple"/>.
        /// </returns>
        private Tuple<Dictionary<string, dynamic>, string> GetEquityOptionETFRequestArgs(Trade requestTrade)
        {
            // Values are dynamic, so strings, codes and whole objects can share one map; a key
            // added twice here throws ArgumentException, which is why each parameter is added on
            // exactly one branch.
            var requestArguments = new Dictionary<string, dynamic>();
            // Stays empty when no branch below picks an endpoint, for example when the operation
            // is neither Verify nor Confirm.
            var endPoint = string.Empty;

            // A new order gets the full set of order fields, while a replace sends a reduced set
            // keyed by CUSIP together with the number of the order being cancelled.
            if (requestTrade.IsReplace == false)
            {
                requestArguments.Add(AccountParam, requestTrade.AccountData.Number);
                requestArguments.Add(AccountTypeParam, requestTrade.TradeType.Code);
                requestArguments.Add(SymbolParam, requestTrade.Security.TradingSymbol);
                requestArguments.Add(QuantityParam, requestTrade.Quantity.ToString());
                requestArguments.Add(PriceTypeParam, requestTrade.OrderType.Code);
                // Options are sent with the fixed order type "O" plus an option type, while every
                // other security type sends its own SC code as the order type.
                if (requestTrade.Security.Type == SecurityType.Option)
                {
                    requestArguments.Add(OrderTypeParam, "O");
                    requestArguments.Add(OptionTypeParam, this.GetOptionType(requestTrade));
                }
                else
                {
                    requestArguments.Add(OrderTypeParam, requestTrade.Security.SCCode);    
                }

                // Non-directed trades carry quantity type, action and time in force here, and
                // directed trades on the auto marketplace carry only TIF and action; other
                // directed trades get neither, and GetDirectedRequestArgs then writes both keys
                // through the indexer.
                if (requestTrade.IsDirectedTrade == false)
                {
                    requestArguments.Add(QtyTypeParam, requestTrade.QuantityType.Code);
                    requestArguments.Add(OrderActionParam, this.GetTradeAction(requestTrade.TradeAction.Code));
                    this.GetTimeInForceArgs(requestArguments, requestTrade);
                }
                else if (AutoMarketplace.Equals(requestTrade.Route.Marketplace))
                {
                    requestArguments.Add(TIFParam, requestTrade.TIF.Code);
                    requestArguments.Add(OrderActionParam, this.GetTradeAction(requestTrade.TradeAction.Code));
                }

                // Tax lots are sent only when confirming or on a skip-preview submit; the
                // specific-shares flag is "Y" when lots are present and "N" when the list is null
                // or empty.
                if (Trade.TradeOperationType.Confirm.Equals(requestTrade.TradeOperation) || requestTrade.IsSOP)
                {
                    if (requestTrade.TradeLots != null && requestTrade.TradeLots.Count > 0)
                    {
                        // The lot count and the unspecified remainder go with the serialized lots,
                        // so the count always equals the number of lots passed.
                        requestArguments.Add(TradeLotsParam, this.GetTradeLotsParameters(requestTrade.TradeLots));
                        requestArguments.Add(NumberTradeLotsParam, requestTrade.TradeLots.Count.ToString());
                        requestArguments.Add(UnspecifiedSharesRemainingParam, requestTrade.UnSpecifiedShares.ToString());
                        requestArguments.Add(SpecificSharesParam, "Y");
                    }
                    else
                    {
                        requestArguments.Add(SpecificSharesParam, "N");
                    }
                }

                // Only price-bearing order types add price keys; market orders and any type not
                // listed add nothing here.
                switch (requestTrade.OrderType.Key)
                {
                    case Trade.OrderTypes.Limit:
                    case Trade.OrderTypes.StopLoss:
                        // The invariant culture keeps a decimal point in the price whatever the
                        // user's locale, so 12.5 is sent as "12.5" and not "12,5".
                        requestArguments.Add(LimitStopPriceParam, requestTrade.LimitStopPriceAsDouble.ToString(CultureInfo.InvariantCulture));
                        break;
                    case Trade.OrderTypes.StopLimit:
                        requestArguments.Add(LimitStopPriceParam, requestTrade.LimitStopPriceAsDouble.ToString(CultureInfo.InvariantCulture));
                        // Directed option stop-limit orders send an empty stop price, while every
                        // other stop-limit sends the trade's stop price.
                        if (requestTrade.TradeCategory == Trade.TradeCategoryTypes.DirectedOption)
                        {
                            requestArguments.Add(StopPriceParam, string.Empty);
                        }
                        else
                        {
                            requestArguments.Add(StopPriceParam, requestTrade.StopPrice);
                        }

                        break;
                    case Trade.OrderTypes.TrailingStopLimitDollar:
                    case Trade.OrderTypes.TrailingStopLimitPercent:
                    case Trade.OrderTypes.TrailingStopDollar:
                    case Trade.OrderTypes.TrailingStopPercent:
                        // All four trailing variants share the same three keys: the trail amount,
                        // what it is based on, and the dollar/percent indicator of the order type.
                        requestArguments.Add(TrailValueParam, requestTrade.Amount);
                        requestArguments.Add(TrailValueTypeParam, requestTrade.BasedOn.Code);
                        requestArguments.Add(TrailValueIndParam, requestTrade.OrderType.DollarPercent);
                        break;
                }

                // Market orders carry no condition code; every other order type sends one.
                if (!requestTrade.OrderType.Key.Equals(Trade.OrderTypes.Market))
                {
                    requestArguments.Add(ConditionsParam, requestTrade.Condition.Code);
                }

                // A skip-preview submit returns early with its own endpoint, so the Verify/Confirm
                // switch below never runs and no ORDER_NUM is added on this path.
                if (requestTrade.IsSOP)
                {
                    requestArguments.Add(SkipOrderPreviewParam, "Y");
                    // Sent alongside the skip-preview flag, so a skip-preview request carries both
                    // the flag "Y" and "SOP"="on".
                    requestArguments.Add("SOP", "on");
                    // Specific-share trades use the specific-share endpoint family; all others use
                    // the stock/option family.
                    endPoint = requestTrade.IsSpecificShare ?
                                    SpecificShareSOPEndPoint :
                                    StockOptionSOPEndPoint;

                    return Tuple.Create(requestArguments, endPoint);
                }

                // Verify and Confirm both mark the preview as not skipped; only Confirm adds the
                // order number returned by the earlier verify step.
                switch (requestTrade.TradeOperation)
                {
                    case Trade.TradeOperationType.Verify:
                        requestArguments.Add(SkipOrderPreviewParam, "N");
                        endPoint = requestTrade.IsSpecificShare ?
                                        SpecificShareVerifyEndPoint :
                                        StockOptionVerifyEndPoint;
                        return Tuple.Create(requestArguments, endPoint);
                    case Trade.TradeOperationType.Confirm:
                        requestArguments.Add(SkipOrderPreviewParam, "N");
                        requestArguments.Add("ORDER_NUM", requestTrade.OrderNumber);
                        endPoint = requestTrade.IsSpecificShare ?
                                        SpecificShareConfirmEndPoint :
                                        StockOptionConfirmEndPoint;
                        return Tuple.Create(requestArguments, endPoint);
                    // Any other operation falls through to the final return with an empty
                    // endpoint.
                    default:
                        break;
                }
            }
            else
            {
                // Replace orders always carry account, trade type and quantity; the symbol is sent
                // only for directed replaces, because non-directed replaces identify the security
                // by CUSIP below.
                requestArguments.Add(AccountParam, requestTrade.AccountData.Number);
                requestArguments.Add(AccountTypeParam, requestTrade.TradeType.Code);

                requestArguments.Add(QuantityParam, requestTrade.Quantity.ToString());

                if (requestTrade.IsDirectedTrade)
                {
                    // Directed replaces send the plain price type code, while non-directed
                    // replaces append the dollar/percent indicator to it.
                    requestArguments.Add(PriceTypeParam, requestTrade.OrderType.Code);
                    requestArguments.Add(SymbolParam, requestTrade.Security.TradingSymbol);
                    requestArguments.Add(OptionTypeParam, this.GetOptionType(requestTrade));
                }
                else
                {
                    requestArguments.Add(OrderActionParam, this.GetActionCodeForReplace(requestTrade));
                    // The two values are concatenated with no separator, so a trailing order type
                    // yields its code directly followed by its dollar or percent marker.
                    requestArguments.Add(PriceTypeParam, string.Format("{0}{1}", requestTrade.OrderType.Code, requestTrade.OrderType.DollarPercent));
                    this.GetTimeInForceArgs(requestArguments, requestTrade);

                    // Equities send their quantity type; options send an empty quantity type and
                    // market code plus the option type; other security types add neither.
                    if (requestTrade.Security.Type == SecurityType.Equity)
                    {
                        requestArguments.Add(QtyTypeParam, requestTrade.QuantityType.Code);
                    }
                    else if (requestTrade.Security.Type == SecurityType.Option)
                    {
                        requestArguments.Add(QtyTypeParam, string.Empty);
                        requestArguments.Add(OptionTypeParam, this.GetOptionType(requestTrade));
                        requestArguments.Add(MarketCodeParam, string.Empty);
                    }
                }

                // The security is identified by CUSIP, with a fixed identifier-type value of "C".
                requestArguments.Add(SecurityIdParam, "C");
                requestArguments.Add(FibsiCusipIdParam, requestTrade.Security.Cusip);
                requestArguments.Add("ROUTING_CODE", requestTrade.RoutingCode);
                // Directed replaces reuse the standard limit and stop keys that
                // GetDirectedRequestArgs later reads, while non-directed replaces use the separate
                // "_A" keys.
                switch (requestTrade.OrderType.Key)
                {
                    case Trade.OrderTypes.Limit:
                    case Trade.OrderTypes.StopLoss:
                        if (requestTrade.IsDirectedTrade == true)
                        {
                            requestArguments.Add(LimitStopPriceParam, requestTrade.LimitStopPriceAsDouble.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            requestArguments.Add("LIMIT_STOP_PRICE_A", requestTrade.LimitStopPriceAsDouble.ToString(CultureInfo.InvariantCulture));
                        }
                        
                        break;
                    case Trade.OrderTypes.StopLimit:
                        if (requestTrade.IsDirectedTrade == true)
                        {
                            requestArguments.Add(LimitStopPriceParam, requestTrade.LimitStopPriceAsDouble.ToString(CultureInfo.InvariantCulture));
                            // As for new orders, a directed option sends an empty stop price and
                            // every other directed trade sends the stop price.
                            if (requestTrade.TradeCategory == Trade.TradeCategoryTypes.DirectedOption)
                            {
                                requestArguments.Add(StopPriceParam, string.Empty);
                            }
                            else
                            {
                                requestArguments.Add(StopPriceParam, requestTrade.StopPrice);
                            }                           
                        }
                        else
                        {
                            requestArguments.Add("LIMIT_STOP_PRICE_A", requestTrade.LimitStopPriceAsDouble.ToString(CultureInfo.InvariantCulture));
                            requestArguments.Add(StopPriceAParam, requestTrade.StopPrice);
                        }
  
                        break;
                    case Trade.OrderTypes.TrailingStopLimitDollar:
                    case Trade.OrderTypes.TrailingStopLimitPercent:
                    case Trade.OrderTypes.TrailingStopDollar:
                    case Trade.OrderTypes.TrailingStopPercent:
                        requestArguments.Add(TrailValueParam, requestTrade.Amount);
                        requestArguments.Add(TrailValueTypeParam, requestTrade.BasedOn.Code);
                        requestArguments.Add(TrailValueIndParam, requestTrade.OrderType.DollarPercent);
                        break;
                }

                // Unlike new orders, a replace sends the condition code for every order type,
                // including market orders.
                requestArguments.Add(ConditionsParam, requestTrade.Condition.Code);
                requestArguments.Add(RoutedTradeIndicatorParam, requestTrade.TradeRouteIndicator);
                // Identifies the original order being replaced; it is sent on both Verify and
                // Confirm.
                requestArguments.Add(CancelledOrderNumberParam, requestTrade.CancelOrderNumber);

                // Other operations leave the endpoint empty, and the method still returns the
                // arguments built so far.
                switch (requestTrade.TradeOperation)
                {
                    case Trade.TradeOperationType.Verify:
                        endPoint = ReplaceOrderVerifyEndPoint;
                        break;
                    case Trade.TradeOperationType.Confirm:
                        requestArguments.Add("ORDER_NUM", requestTrade.OrderNumber);
                        endPoint = ReplaceOrderConfirmEndPoint;
                        break;
                }
            }

            return Tuple.Create(requestArguments, endPoint);
        }

        /// <summary>
        /// A DT trade request is similar to equity/option/ETF with differences in some fields.
        /// </summary>
        /// <param name="requestTrade">
        /// The request trade.
        /// </param>
        /// <returns>
        /// Collection of parameters for a given trade request.
        /// </returns>
        private Dictionary<string, dynamic> GetDirectedRequestArgs(Trade requestTrade)
        {
            // Only the argument dictionary is reused; the endpoint the shared builder picked is
            // discarded, because directed trades are submitted as one XML argument.
            var equityOptionETFRequestData = this.GetEquityOptionETFRequestArgs(requestTrade);
            var requestParameters = equityOptionETFRequestData.Item1;

            // Directed options take their action from GetMauiActionCode, while other directed
            // trades use the action's DT code.
            var orderAction = requestTrade.IsDirectedOption
                                  ? this.GetMauiActionCode(requestTrade)
                                  : requestTrade.TradeAction.DTCode;
            // Sets OrderActionParam here; the shared builder adds the same key only for
            // non-directed or auto-marketplace trades, and any value it added there is replaced.
            requestParameters[OrderActionParam] = orderAction;

            // Using Trade CloseTime and Current Time to determine GTT/CC is during open or closed market
            if (Trade.TIFs.Day == requestTrade.TIF.Key
                && (requestTrade.Route.CloseTime <= new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 16, 0, 0)
                    || requestTrade.Route.CloseTime == new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0)))
            {
                // MARKET is Closed, use CC Time In Force
                requestParameters[TIFParam] = requestTrade.TIF.Code;
            }
            else
            {
                // MARKET is Open, use GTT Time In Force
                requestParameters[TIFParam] = requestTrade.TIF.DTCode;
            }

            // These order types exist only for directed trades, so the shared builder never added
            // these keys and Add cannot collide here.
            switch (requestTrade.OrderType.Key)
            {
                case Trade.OrderTypes.Limit:
                    // A limit order is flagged hidden ("Y") only when its display quantity equals
                    // TradeConstants.NONE; otherwise the flag is "N".
                    requestParameters.Add(
                        HiddenIndTag,
                        TradeConstants.NONE.Equals(requestTrade.DisplayQuantity) ? "Y" : "N");
                    break;
                case Trade.OrderTypes.Discretionary:
                    // Discretionary and reserve orders need a limit price that the shared builder
                    // adds only for Limit, StopLoss and StopLimit, so it is added here.
                    requestParameters.Add(LimitStopPriceParam, requestTrade.LimitStopPriceAsDouble.ToString(CultureInfo.InvariantCulture));
                    requestParameters.Add(DiscretionaryAmountParam, requestTrade.DiscretionaryAmount);
                    break;
                case Trade.OrderTypes.Reserve:
                    requestParameters.Add(LimitStopPriceParam, requestTrade.LimitStopPriceAsDouble.ToString(CultureInfo.InvariantCulture));
                    requestParameters.Add(DisplayQtyParam, requestTrade.DisplayQuantity);
                    break;
                case Trade.OrderTypes.DiscretionaryReserve:
                    requestParameters.Add(LimitStopPriceParam, requestTrade.LimitStopPriceAsDouble.ToString(CultureInfo.InvariantCulture));
                    requestParameters.Add(DiscretionaryAmountParam, requestTrade.DiscretionaryAmount);
                    requestParameters.Add(DisplayQtyParam, requestTrade.DisplayQuantity);
                    break;
            }

            // Maps the operation and flags to a processing indicator: on Verify, SOP plus SOC
            // gives "S" for new orders and "1" for replaces, SOP alone gives "1", and anything
            // else gives "N"; on Confirm, replaces and non-SOC orders give "P" and SOC orders give
            // "C".
            var processingIndicator = "N";
            // Operations other than Verify and Confirm keep the default "N".
            switch (requestTrade.TradeOperation)
            {
                case Trade.TradeOperationType.Verify:
                    if (requestTrade.IsSOP && requestTrade.IsSOC)
                    {
                        if (requestTrade.IsReplace == false)
                        {
                            processingIndicator = "S";
                        }
                        else
                        {
                            processingIndicator = "1";
                        }
                    }
                    else if (requestTrade.IsSOP)
                    {
                        processingIndicator = "1";
                    }
                    else
                    {
                        processingIndicator = "N";
                    }

                    break;
                case Trade.TradeOperationType.Confirm:
                    if (requestTrade.IsReplace)
                    {
                         processingIndicator = "P";
                    }
                    else
                    {
                         processingIndicator = requestTrade.IsSOC ? "C" : "P";
                    }

                    break;
            }

            // DTSymbol for an active Option should exclude ^
            string tradingSymbol = this.GetValueFromDictonary(requestParameters, SymbolParam) as string;
            // The "as" cast yields null when the symbol value is not a string; the blank check
            // then leaves it unchanged, so only a non-blank directed option symbol loses its first
            // character.
            if (requestTrade.IsDirectedOption && !string.IsNullOrWhiteSpace(tradingSymbol))
            {
                tradingSymbol = tradingSymbol.Substring(1);
            }

            // The routing code goes in exactly one slot: as the entry broker code for directed
            // options and as the destination broker code for every other directed trade.
            string destinationBrokerCode = requestTrade.IsDirectedOption ? string.Empty : requestTrade.Route.RoutingCode;
            string entryBrokerCode = requestTrade.IsDirectedOption ? requestTrade.Route.RoutingCode : string.Empty;

            // The result holds a single REQUEST_XML entry; every collected parameter is placed
            // positionally into the template, so the order of the arguments below must match the
            // template's numbered placeholders.
            var arguments = new Dictionary<string, dynamic>
                                {
                                    {
                                        "REQUEST_XML",
                                        string.Format(
                                            DT_XML_TEMPLATE,
                                            "LT",
                                            this.GetValueFromDictonary(requestParameters, AccountParam), /* account */
                                            requestTrade.IsReplace ? "R" : "O", /* newUpdateType */
                                            requestTrade.CancelOrderNumber, /* cancelOrderNumber */
                                            processingIndicator, /* processingIndicator */
                                            this.GetValueFromDictonary(requestParameters, "ORDER_NUM"), /* orderNumber */
                                            this.GetValueFromDictonary(requestParameters, AccountTypeParam), /* accountTradeType */
                                            this.GetValueFromDictonary(requestParameters, OrderActionParam), /* action */
                                            this.GetValueFromDictonary(requestParameters, QuantityParam), /* quantity */
                                            tradingSymbol, /* symbol */
                                            string.Empty, /* expDate */
                                            this.GetValueFromDictonary(requestParameters, TIFParam), /* tif */
                                            this.GetValueFromDictonary(requestParameters, OptionTypeParam), /* optionType */
                                            destinationBrokerCode, /* destinationBrokerCode */
                                            this.GetValueFromDictonary(requestParameters, PriceTypeParam), /* priceType */
                                            this.GetValueFromDictonary(requestParameters, LimitStopPriceParam), /* limit */
                                            requestTrade.Condition.Description.Contains("All") ? "A" : string.Empty, /* allOrNone */
                                            requestTrade.Condition.Description.Contains("Reduce") ? "R" : string.Empty, /* reduceOnly */
                                            this.GetValueFromDictonary(requestParameters, StopPriceParam), /* stop Price */
                                            this.GetValueFromDictonary(requestParameters, DisplayQtyParam), /* displayQty */
                                            this.GetValueFromDictonary(requestParameters, DiscretionaryAmountParam), /* discretionary Amount */
                                            requestTrade.IsPeggedEnabled && requestTrade.Pegged ? "Y": string.Empty, /* pegged */
                                            this.GetValueFromDictonary(requestParameters, TrailValueParam), /* trail value */
                                            this.GetValueFromDictonary(requestParameters, TrailValueIndParam), /* trailing value indicator */
                                            this.GetValueFromDictonary(requestParameters, TrailValueTypeParam), /* trailing value indicator type */
                                            this.GetValueFromDictonary(requestParameters, HiddenIndTag), /* hidden indicator */
                                            string.Empty, /* SOLICITTED_IND */
                                            entryBrokerCode, /* ENT_BRKR_CD */
                                            string.Empty) /* MODULE_REF_ID */
                                    }
                                };

            // The intermediate dictionary is not returned, so only values copied into the XML
            // reach the request.
            return arguments;
        }

        /// <summary>
        /// This method will be consumed for categeory = mutual_fund
        /// </summary>
        /// <param name="arguments">
        /// Request parameters
        /// </param>
        /// <param name="endPoint">
        /// endpoint
        /// </param>
        /// <param name="requestTrade">
        /// Trade Object
        /// </param>
        private void GetMutualFundRequestArgs(out Dictionary<string, dynamic> arguments, out string endPoint, Trade requestTrade)
        {
            // Both out parameters are assigned first, so the caller receives an empty endpoint
            // when no branch below selects one.
            arguments = new Dictionary<string, dynamic>();
            endPoint = string.Empty;

            arguments.Add(AccountParam, requestTrade.AccountData.Number);
            arguments.Add(AccountTypeParam, requestTrade.TradeType.Code);
            arguments.Add(SymbolParam, requestTrade.Security.TradingSymbol);
            // UniqueCodeRegex removes every match from the action code before it is sent, so the
            // unique-action variants share the base action value.
            arguments.Add(OrderActionParam, UniqueCodeRegex.Replace(requestTrade.TradeAction.Code, string.Empty));
            arguments.Add(QtyTypeParam, requestTrade.QuantityType.Code);

            // A dollar order sends the amount under the dollar key and a share order under the
            // shares key; any other quantity type sends neither, and MFQuantity must have a value
            // on both branches because Value is read directly.
            if (requestTrade.QuantityType.Key.Equals(Trade.QuantityTypes.Dollars))            
            {        
                arguments.Add(MFDollarParam, requestTrade.MFQuantity.Value.ToString(CultureInfo.InvariantCulture));
            }
            else if (requestTrade.QuantityType.Key.Equals(Trade.QuantityTypes.Shares))
            {
                arguments.Add(MFSharesParam, requestTrade.MFQuantity.Value.ToString(CultureInfo.InvariantCulture));
            }

            // Only the three exchange actions name the target fund, using MFExchangeSymbol.
            if (requestTrade.TradeAction.Key.Equals(Trade.Actions.ExchangeDollars) ||
             requestTrade.TradeAction.Key.Equals(Trade.Actions.ExchangeShares) || 
             requestTrade.TradeAction.Key.Equals(Trade.Actions.ExchangeSharesUnique))
            {
                arguments.Add(MFSecExchangeParam, requestTrade.MFExchangeSymbol);
            }

            switch (requestTrade.TradeOperation)
            {
                case Trade.TradeOperationType.Verify:
                    arguments.Add(SkipOrderPreviewParam, "N");
                    // Account type 0 uses the standard mutual fund endpoint and type 6 the L1
                    // endpoint; type 5 and any unlisted type leave the endpoint empty.
                    switch (requestTrade.BrokerageAccountType.Key)
                    {
                        case Trade.BrokerageAccountTypes.OLTXAccountType0:
                            endPoint = MutualFundVerifyEndPoint;
                            break;
                        case Trade.BrokerageAccountTypes.OLTXAccountType5:
                            break;
                        case Trade.BrokerageAccountTypes.OLTXAccountType6:
                            endPoint = MutualFundL1VerifyEndPoint;
                            break;
                    }

                    break;
                case Trade.TradeOperationType.Confirm:
                    arguments.Add(SkipOrderPreviewParam, "N");
                    // The order number from the preceding verify is added only on Confirm,
                    // mirroring the other builders.
                    arguments.Add("ORDER_NUM", requestTrade.OrderNumber);
                    switch (requestTrade.BrokerageAccountType.Key)
                    {
                        case Trade.BrokerageAccountTypes.OLTXAccountType0:
                            endPoint = MutualFundConfirmEndPoint;
                            break;
                        case Trade.BrokerageAccountTypes.OLTXAccountType5:
                            break;
                        case Trade.BrokerageAccountTypes.OLTXAccountType6:
                            endPoint = MutualFundL1ConfirmEndPoint;
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Method to gather the request arguments for a given trade object with catagory as MULTI_LEG_OPTION
        /// </summary>
        /// <param name="arguments">
        /// Request parameters out paramter
        /// </param>
        /// <param name="endPoint">
        /// Endpoint out paramater
        /// </param>
        /// <param name="requestTrade">
        /// Trade Object
        /// </param>
        private void GetMultiLegOptionRequestArgs(out Dictionary<string, dynamic> arguments, out string endPoint, Trade requestTrade)
        {
            // Both out parameters are assigned first, so the caller receives an empty endpoint
            // when the operation is neither Verify nor Confirm.
            arguments = new Dictionary<string, dynamic>();
            endPoint = string.Empty;

            arguments.Add(AccountParam, requestTrade.AccountData.Number);
            arguments.Add(AccountTypeParam, requestTrade.TradeType.Code);
            arguments.Add(SymbolParam, requestTrade.Security.TradingSymbol);
            // Leg tags are written only when at least two legs exist; with fewer, the request
            // carries the account, symbol and order-level fields but no legs.
            if (requestTrade.TradeLegs != null && requestTrade.TradeLegs.Count >= 2)
            {
                if (requestTrade.TradeLegs[0].Action != null)
                {
                    arguments.Add(Action1Tag, requestTrade.TradeLegs[0].Action.Code);
                }

                // For Calendar Spread Symbol1 is the security's symbol
                if (requestTrade.CurrentStrategy.Equals(OptionStrategy.CalendarSpread))
                {
                    arguments.Add(Symbol1Tag, requestTrade.Security.Symbol);    
                }
                else
                {
                    arguments.Add(Symbol1Tag, requestTrade.TradeLegs[0].OptionLeg.Contract);    
                }

                // A leg quantity is sent only when positive, so a zero-quantity leg keeps its
                // action and symbol but has no quantity key.
                if (requestTrade.TradeLegs[0].Quantity > 0)
                {
                    arguments.Add(Quantity1Tag, requestTrade.TradeLegs[0].Quantity.ToString());    
                }

                if (requestTrade.TradeLegs[1].Action != null)
                {
                    arguments.Add(Action2Tag, requestTrade.TradeLegs[1].Action.Code);
                    // Contract size is read only from the second leg, and only when that leg has
                    // an action and a quote attached.
                    if (requestTrade.TradeLegs[1].OptionLeg != null && requestTrade.TradeLegs[1].OptionLeg.OptionQuote != null)
                    {
                        arguments.Add(ContractSize, requestTrade.TradeLegs[1].OptionLeg.OptionQuote.ContractSize);
                    }
                }

                // A second leg without an option leg is sent under the security's trading symbol
                // instead of a contract.
                if (requestTrade.TradeLegs[1].OptionLeg != null)
                {
                    arguments.Add(Symbol2Tag, requestTrade.TradeLegs[1].OptionLeg.Contract);    
                }
                else
                {
                    arguments.Add(Symbol2Tag, requestTrade.Security.TradingSymbol);
                }

                if (requestTrade.TradeLegs[1].Quantity > 0)
                {
                    arguments.Add(Quantity2Tag, requestTrade.TradeLegs[1].Quantity.ToString());    
                }
                
                // Legs three and four are optional; when present, each must carry an OptionLeg,
                // because its Contract is read without a check.
                if (requestTrade.TradeLegs.Count > 2 && requestTrade.TradeLegs[2] != null)
                {
                    if (requestTrade.TradeLegs[2].Action != null)
                    {
                        arguments.Add(Action3Tag, requestTrade.TradeLegs[2].Action.Code);
                    }

                    arguments.Add(Symbol3Tag, requestTrade.TradeLegs[2].OptionLeg.Contract);
                    if (requestTrade.TradeLegs[2].Quantity > 0)
                    {
                        arguments.Add(Quantity3Tag, requestTrade.TradeLegs[2].Quantity.ToString());
                    }
                }
                
                if (requestTrade.TradeLegs.Count > 3 && requestTrade.TradeLegs[3] != null)
                {
                    if (requestTrade.TradeLegs[3].Action != null)
                    {
                        arguments.Add(Action4Tag, requestTrade.TradeLegs[3].Action.Code);    
                    }

                    arguments.Add(Symbol4Tag, requestTrade.TradeLegs[3].OptionLeg.Contract);
                    if (requestTrade.TradeLegs[3].Quantity > 0)
                    {
                        arguments.Add(Quantity4Tag, requestTrade.TradeLegs[3].Quantity.ToString());    
                    }
                }   
            }

            // Covered calls send no complex type or complex type ID; every other strategy sends
            // the pair derived from the strategy by Trade.
            if (!requestTrade.CurrentStrategy.Equals(OptionStrategy.CoveredCall))
            {
                var complexType = Trade.GetComplexTypeForStrategy(requestTrade.CurrentStrategy);
                arguments.Add(ComplexTypeTag, complexType);
                var complexTypeId = Trade.GetComplexIDForStrategy(requestTrade.CurrentStrategy);
                arguments.Add(ComplexTypeIDTag, complexTypeId);
            }

            // The order type code fills the debit/credit/even slot, and the net amount is sent as
            // an absolute value formatted with the invariant culture.
            arguments.Add(DebitCreditEvenTag, requestTrade.OrderType.Code);
            arguments.Add(NetAmountTag, requestTrade.AbsNetAmount.ToString(CultureInfo.InvariantCulture));
            arguments.Add(TIFParam, requestTrade.TIF.Code);
            arguments.Add(ConditionsParam, requestTrade.Condition.Code);

            switch (requestTrade.TradeOperation)
            {
                case Trade.TradeOperationType.Verify:
                    // The replace flag selects between the replace and new-order endpoints for
                    // both operations.
                    endPoint = requestTrade.IsReplace ? ReplaceMLOVerifyEndpoint : MLOVerifyEndpoint;
                    break;
                case Trade.TradeOperationType.Confirm:
                    arguments.Add("ORDER_NUM", requestTrade.OrderNumber);
                    endPoint = requestTrade.IsReplace ? ReplaceMLOConfirmEndpoint : MLOConfirmEndpoint;
                    break;
            }

            // A replace adds the identifiers of the order being cancelled; the action, CUSIP and
            // symbol come from the first leg, so a replace needs at least one leg with an action.
            if (requestTrade.IsReplace)
            {
                arguments.Add(CancelledOrderNumberParam, requestTrade.CancelOrderNumber);
                arguments.Add(OptionTypeParam, requestTrade.OptionType);
                // The market code is fixed to the auto marketplace value for every multi-leg
                // replace.
                arguments.Add(MarketCodeParam, AutoMarketplace);
                arguments.Add(RoutedTradeIndicatorParam, requestTrade.TradeRouteIndicator);
                arguments.Add("ROUTING_CODE", requestTrade.RoutingCode);
                arguments.Add(SecurityIdParam, "C");
                arguments.Add(OrderActionParam, requestTrade.TradeLegs[0].Action.Code);
                // The order type is the fixed value "MLO", alongside fixed view status "N",
                // sequence "1" and SID type "5".
                arguments.Add(OrderTypeParam, "MLO");
                arguments.Add(TradeTypeParam, requestTrade.TradeType.Code);
                arguments.Add(FibsiCusipIdParam, requestTrade.TradeLegs[0].Cusip);
                arguments.Add(SecurityIdTag, requestTrade.TradeLegs[0].Cusip);
                arguments.Add(FibsiSymbolIdParam, requestTrade.TradeLegs[0].Symbol);
                arguments.Add(TradeViewStatusParam, "N");
                arguments.Add(TradeViewSequenceParam, "1");
                arguments.Add(QtyTypeParam, requestTrade.QuantityType);
                arguments.Add(SIDTypeIDParam, "5");
            }
        }
        #endregion
    }
}
