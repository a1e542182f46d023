using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class TradeService
    {
        #region ProcessResponse handlers

        /// <summary>
        /// Process conditional trade replace response. This is an async method.
        /// </summary>
        /// <param name="asyncContext">Context containing an HTTP response.</param>
        protected void ProcessConditionalTradeReplaceAsync(HttpServiceContext<ConditionalTrade, ResponseWrapper<ConditionalTrade>> asyncContext)
        {
            // The wrapper is created before the try block so that the catch can still complete the
            // request with an error status.
            ResponseWrapper<ConditionalTrade> wrapper = new ResponseWrapper<ConditionalTrade>(_logger);
            try
            {
                ConditionalTrade requestTrade = asyncContext.Request.RequestParams;
                XDocument responseXML = asyncContext.Context.XmlData;

                //make a stab at parsing the status from the response. if bad, no need to go further
                ResponseStatusCode mauiStatusCode = wrapper.ParseMauiStatus(responseXML, MethodBase.GetCurrentMethod().Name);

                // On a broker error the request is completed with a null response, but the leg
                // states are still reset so the ticket can be shown again.
                if (mauiStatusCode == ResponseStatusCode.Error)
                {
                    wrapper.Response = null;

                    //Set the trade state for the conditional Trade Legs.
                    //even if this fails, we will display a trade ticket
                    AssignTradeState(requestTrade.OrderList[0].TradeItem);
                    // Conditional trades here always carry at least two orders; a shorter list
                    // throws and the catch reports an error instead.
                    AssignTradeState(requestTrade.OrderList[1].TradeItem);
                }
                else
                {
                    // One anonymous record is projected per equity order response element; missing
                    // sub-elements give empty strings or zero prices rather than nulls.
                    var result = from equityOrderResponse in responseXML.Descendants(EquityOrderResponseTag)
                                 let baseOrder = equityOrderResponse.Descendants("BASE_ORDER").Select(baseOrder => baseOrder).SingleOrDefault()
                                 let order = equityOrderResponse.Descendants(OrderRequestStatusTag).Select(order => order).SingleOrDefault()
                                 let equityOrder = equityOrderResponse.Descendants(EquityOrderTag).Select(equityOrder => equityOrder).SingleOrDefault()
                                 let errorSeverity = (order != null) ? order.GetElemValue(OrderErrorSeverityTag) : string.Empty
                                 select new
                                 {
                                     OrderNumber = (baseOrder != null) ? baseOrder.GetElemValue("ORDER_NUM") : string.Empty,
                                     TradeState = (baseOrder != null) ? baseOrder.GetElemValue(Response_IndTag) : string.Empty,
                                     TotalCost = equityOrderResponse.GetElemValue<double>("TOTAL_COST", Convert.ToDouble),
                                     NetProceeds = equityOrderResponse.GetElemValue<double>("NET_PROCEEDS", Convert.ToDouble),
                                     EstimatedCommission = equityOrderResponse.GetElemValue<double>("EST_COMMISSIONS", Convert.ToDouble),
                                     ContingentPrice = (equityOrder != null) ? equityOrder.GetElemValue<double>(ContLimitPriceTag, Convert.ToDouble) : 0.0,
                                     MultiContingentPrice = (equityOrder != null) ? equityOrder.GetElemValue<double>(ContLimitPrice2Tag, Convert.ToDouble) : 0.0,
                                     DataError = (order != null) ? order.GetElemValue(OrderErrorTextTag) : string.Empty,
                                     Status = string.IsNullOrEmpty(errorSeverity) ? ResponseStatusCode.Success
                                              : errorSeverity == "E" ? ResponseStatusCode.Error
                                                       : ResponseStatusCode.Warn
                                 };

                    //default to parent orders single valued element , this can be empty
                    var responseData = result.SingleOrDefault();

                    // With no order data in the reply, no leg is updated, yet the request still
                    // completes as a success with the unchanged trade.
                    if (responseData != null)
                    {
                        //one cancles other has one updateable leg when its a replace
                        //so get that single item and set all the properties on the ticket
                        if (requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.OneTriggersOther ||
                            (requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.OneCancelsOther
                            && requestTrade.OrderList[1].TradeItem != null
                            && requestTrade.OrderList[1].TradeItem.IsReplace))
                        {
                            requestTrade.OrderList[1].TradeItem.OrderNumber = responseData.OrderNumber;
                            requestTrade.OrderList[1].TradeItem.TotalCost = responseData.TotalCost;
                            requestTrade.OrderList[1].TradeItem.NetProceeds = responseData.NetProceeds;
                            requestTrade.OrderList[1].TradeItem.EstimatedCommission = responseData.EstimatedCommission;
                            requestTrade.OrderList[1].TradeItem.StatusMessage = responseData.DataError;
                            requestTrade.OrderList[1].TradeItem.TradeRequestStatus = responseData.Status;
                            // "V" moves the leg to Verify and "A" to Confirm; any other value,
                            // including an empty one from a missing BASE_ORDER, falls back to
                            // AssignTradeState.
                            if ("V".Equals(responseData.TradeState))
                            {
                                requestTrade.OrderList[1].TradeItem.TradeState = Trade.TradeOperationType.Verify;
                            }
                            else if ("A".Equals(responseData.TradeState))
                            {
                                requestTrade.OrderList[1].TradeItem.TradeState = Trade.TradeOperationType.Confirm;
                            }
                            else
                            {
                                AssignTradeState(requestTrade.OrderList[1].TradeItem);
                            }
                        }
                        else
                        {
                            requestTrade.OrderList[0].TradeItem.OrderNumber = responseData.OrderNumber;
                            requestTrade.OrderList[0].TradeItem.TotalCost = responseData.TotalCost;
                            requestTrade.OrderList[0].TradeItem.NetProceeds = responseData.NetProceeds;
                            requestTrade.OrderList[0].TradeItem.EstimatedCommission = responseData.EstimatedCommission;
                            requestTrade.OrderList[0].TradeItem.StatusMessage = responseData.DataError;
                            requestTrade.OrderList[0].TradeItem.TradeRequestStatus = responseData.Status;

                            // Only contingent orders carry a condition price in the reply; the
                            // other types leave their conditions unchanged.
                            if (requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.SingleContingent)
                            {
                                requestTrade.ConditionList[0].TradeConditionItem.LimitPrice = responseData.ContingentPrice;
                            }
                            //only slightly more complex as per the response, only one leg modifiable
                            //as far as the create
                            else if (requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.MultiContingent)
                            {
                                // For a multi contingent replace only the second condition's price
                                // is taken from the reply, so ConditionList needs at least two
                                // entries.
                                requestTrade.ConditionList[1].TradeConditionItem.LimitPrice = responseData.MultiContingentPrice;
                            }

                            if ("V".Equals(responseData.TradeState))
                            {
                                requestTrade.OrderList[0].TradeItem.TradeState = Trade.TradeOperationType.Verify;
                            }
                            else if ("A".Equals(responseData.TradeState))
                            {
                                requestTrade.OrderList[0].TradeItem.TradeState = Trade.TradeOperationType.Confirm;
                            }
                            else
                            {
                                AssignTradeState(requestTrade.OrderList[0].TradeItem);
                            }
                        }
                    }

                    // Success here reflects that the reply was processed; the per-leg outcome,
                    // including warnings and errors, is in each leg's TradeRequestStatus and
                    // StatusMessage.
                    wrapper.Status = ResponseStatusCode.Success;
                    wrapper.Response = requestTrade;
                }
                // The request completes exactly once on each path: here after normal processing,
                // or in the catch block after a failure.
                asyncContext.Request.InvokeComplete(wrapper);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing conditional trade replace response", ex);

                // Any failure while reading the reply, including a missing leg, reports Error with
                // a null response so callers never see a half-updated trade.
                wrapper.Status = ResponseStatusCode.Error;
                wrapper.Response = null;
                asyncContext.Request.InvokeComplete(wrapper);
            }
        }

        /// <summary>
        /// Handle a conditional trade replace exception. This is an Async method.
        /// </summary>
        /// <param name="asyncContext">The context containing the conditional trade replace request and the exception</param>
        protected void HandleConditionalTradeReplaceExceptionAsync(HttpServiceContext<ConditionalTrade, ResponseWrapper<ConditionalTrade>> asyncContext)
        {
            // Called when the request itself failed, so there is no reply to parse and the caller
            // only receives an error status.
            _logger.Error(MethodBase.GetCurrentMethod(), "Error in conditional trade replace request");
            // This wrapper is built without a logger, unlike the one in the response handler.
            var responseData = new ResponseWrapper<ConditionalTrade>(null)
            {
                Status = ResponseStatusCode.Error,
                Response = null
            };
            asyncContext.Request.InvokeComplete(responseData);
        }

        #endregion ProcessResponse handlers


        #region Request constructors

        /// <summary>
        /// Get the request template for the Conditional Trade.
        /// </summary>
        private string GetRequestTemplate(ConditionalTrade requestTrade)
        {
            string result = string.Empty;
            try
            {
                // The conjunction code sent to the broker comes from the trade type through this
                // lookup; a type missing from AllConditionalTradeTypes throws here, the catch
                // below logs it and the method returns an empty string instead of a request.
                string conjunctionType = ConditionalTrade.AllConditionalTradeTypes[requestTrade.TradeType];

                string optionIndicator = string.Empty;
                string equityIndicator = string.Empty;

                string[] parms;
                string[] contingentParms;
                string[] otocoParms1;
                string[] otocoParms2;
                string[] otocoParms3;
                string[] optionParms;

                // A new placement describes every leg of the conditional order; a replace
                // describes only the single leg being changed, taken from the branches further
                // down.
                if (!requestTrade.IsReplace)
                {
                    Trade trade1 = requestTrade.OrderList[0].TradeItem;
                    // The equity indicator and option indicator are taken from the first order
                    // only and are reused for every leg in the multi-leg templates below.
                    equityIndicator = GetRequestIndicator(trade1);
                    optionIndicator = string.Empty;
                    if (trade1.Security.Type == SecurityType.Option)
                    {
                        optionIndicator = trade1.Security.CallPutIndicator;
                    }

                    // Single and multi contingent orders share one template; for a single
                    // contingent order the second-condition slots receive nulls from
                    // GetMultiContingentParams, which string.Format writes as empty text.
                    if ((requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.MultiContingent) || (requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.SingleContingent))
                    {
                        // These five values fill slots %25 to %29 in this order: conjunction,
                        // symbol, direction, limit price, trigger type.
                        contingentParms = GetMultiContingentParams(requestTrade);
                        // GetOrderTypeParams and GetTradeConditionParams are indexed up to [4] and
                        // [1] below, so they must return at least five and two entries.
                        optionParms = GetOrderTypeParams(trade1);
                        parms = GetTradeConditionParams(trade1);
                        // The argument order must match the numbered slots in
                        // Contingent_Multi_Place_Template exactly; the trailing comments give the
                        // slot each value lands in, and inserting or removing one shifts every
                        // later slot.
                        result = string.Format(Contingent_Multi_Place_Template
                                        , SessionModelData.Value.MauiProductCode               // .MauiProductCode (%1$s)
                                        , trade1.AccountData.Number                            // account number (%2$s)
                                        , trade1.OrderNumber                                   // order number (%3$s)
                                        , equityIndicator                                      // equity indicator (%4$s)
                                        , conjunctionType                                      // conjunction type (%5$s)
                                        , optionIndicator                                      // option indicator (%6$s)
                                        , trade1.TradeAction.Code                              // trade action (%7$s)
                                        , trade1.AccountData.AccountType                       // account specification (%8$s)
                                        , trade1.Quantity.ToString()                           // quantity (%9$s)
                                        , trade1.Security.Symbol                               // symbol (%10$s)
                                        , trade1.TIF.Code                                      // TIF (%11$s)
                                        , parms[0]                                             // quantity type (%12$s)
                                        , parms[1]                                             // routing info (%13$s)
                                        , trade1.OrderType.Code                                // order type (%14$s)
                                        , optionParms[0]                                       // option order type (pegg trade) (%15$s)
                                        , optionParms[1]                                       // option peg difference (%16$s)
                                        , optionParms[2]                                       // option order price (%17$s)
                                        , optionParms[3]                                       // option stop price (%18$s)
                                        , optionParms[4]                                       // option peg price type (%19$s)
                                        , requestTrade.ConditionList[0].TradeConditionItem.Symbol             // condition symbol (%20$s)
                                        , requestTrade.ConditionList[0].TradeConditionItem.Direction.Code     // condition direction (%21$s)
                                        , requestTrade.ConditionList[0].TradeConditionItem.LimitPrice.ToString() // condition limit price (%22$s)
                                        , requestTrade.ConditionList[0].TradeConditionItem.TriggerType.Code   // condition trigger type (%23$s)
                                        , requestTrade.ConditionList[0].TradeConditionItem.TIF.Code           // condition tif (%24$s)
                                        , contingentParms[0]                                   // second condition conjunction type (%25$s)
                                        , contingentParms[1]                                   // second condition symbol (%26$s)
                                        , contingentParms[2]                                   // second condition direction (%27$s)
                                        , contingentParms[3]                                   // second condition limit price (%28$s)
                                        , contingentParms[4]                                  // second condition trigger type (%29$s)
                                        );
                    }
                    else if (requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.OneTriggersOneCancelsOther)
                    {
                        // One-triggers-one-cancels-other needs three legs, so OrderList must hold
                        // at least three entries with a TradeItem each; a shorter list throws and
                        // yields an empty request.
                        Trade trade2 = requestTrade.OrderList[1].TradeItem;
                        Trade trade3 = requestTrade.OrderList[2].TradeItem;
                        otocoParms1 = GetOrderTypeParams(requestTrade.OrderList[0].TradeItem);
                        otocoParms2 = GetOrderTypeParams(requestTrade.OrderList[1].TradeItem);
                        otocoParms3 = GetOrderTypeParams(requestTrade.OrderList[2].TradeItem);
                        // The local arrays are reused across branches: here contingentParms and
                        // optionParms hold the quantity type and routing info of orders 2 and 3,
                        // not contingent or option values.
                        parms = GetTradeConditionParams(requestTrade.OrderList[0].TradeItem);
                        contingentParms = GetTradeConditionParams(requestTrade.OrderList[1].TradeItem);
                        optionParms = GetTradeConditionParams(requestTrade.OrderList[2].TradeItem);
                        // OTOCO_Place_Template takes 53 values in three groups of 17 after the
                        // product code and account number; each leg's group must stay in the same
                        // internal order.
                        result = string.Format(OTOCO_Place_Template
                                        , SessionModelData.Value.MauiProductCode                      // .MauiProductCode (%1$s)
                                        , trade1.AccountData.Number                                   // account number (order 1) (%2$s)
                                        , trade1.OrderNumber                                          // order 1 number (%3$s)
                                        , equityIndicator                                             // equity indicator (order 1) (%4$s)
                                        , conjunctionType                                             // conjunction type (order 1) (%5$s)
                                        , optionIndicator                                             // option indicator (order 1) (%6$s)
                                        , trade1.TradeAction.Code                                     // trade action (order 1) (%7$s)
                                        , trade1.TradeType.Code                                       // trade type (order 1) (%8$s)
                                        , trade1.Quantity.ToString()                                  // quantity (order 1) (%9$s)
                                        , trade1.Security.Symbol                                      // symbol (order 1) (%10$s)
                                        , trade1.TIF.Code                                             // TIF (order 1) (%11$s)
                                        , parms[0]                                                    // quantity type (order 1) (%12$s)
                                        , parms[1]                                                    // routing info (order 1) (%13$s)
                                        , trade1.OrderType.Code                                       // order type (order 1) (%14$s)
                                        , otocoParms1[0]                                              // option order type (pegged?) (order 1) (%15$s)
                                        , otocoParms1[1]                                              // order peg difference (order 1) (%16$s)
                                        , otocoParms1[2]                                              // order limit price (order 1)(%17$s)
                                        , otocoParms1[3]                                              // order stop price (order 1) (%18$s)
                                        , otocoParms1[4]                                              // peg trigger type (order 1) (%19$s)
                                        , equityIndicator                                             // equity indicator (order 2) (%20$s)
                                        , conjunctionType                                             // conjunction type (order 2) (%21$s)
                                        , trade2.OrderNumber                                          // order 2 number (%22$s)
                                        , (trade2.Security.Type == SecurityType.Option) ? trade2.Security.CallPutIndicator : string.Empty // option indicator (order 2) (%23$s)
                                        , trade2.TradeAction.Code                                     // trade action (order 2) (%24$s)
                                        , trade2.TradeType.Code                                       // trade type (order 2) (%25$s)
                                        , trade2.Quantity.ToString()                                  // quantity (order 2) (%26$s)
                                        , trade2.Security.Symbol                                      // symbol (order 2) (%27$s)
                                        , trade2.TIF.Code                                             // TIF (order 2) (%28$s)
                                        , contingentParms[0]                                          // quantity type (order 2) (%29$s)
                                        , contingentParms[1]                                          // routing info (order 2) (%30$s)
                                        , trade2.OrderType.Code                                       // order type (order 2) (%31$s)
                                        , otocoParms2[0]                                              // option order type (pegged?) (order 2) (%32$s)
                                        , otocoParms2[1]                                              // order peg difference (order 2) (%33$s)
                                        , otocoParms2[2]                                              // order limit price (order 2) (%34$s)
                                        , otocoParms2[3]                                              // order stop price (order 2) (%35$s)
                                        , otocoParms2[4]                                             // peg trigger type (order 2) (%36$s)
                                        , equityIndicator                                             // equity indicator (order 3) (%37$s)
                                        , conjunctionType                                             // conjunction type (order 3) (%38$s)
                                        , trade3.OrderNumber                                          // order 3 number (%39$s)
                                        , (trade3.Security.Type == SecurityType.Option) ? trade3.Security.CallPutIndicator : string.Empty // option indicator (order 3) (%40$s)
                                        , trade3.TradeAction.Code                                     // trade action (order 3) (%41$s)
                                        , trade3.TradeType.Code                                       // trade type (order 3) (%42$s)
                                        , trade3.Quantity.ToString()                                  // quantity (order 3) (%43$s)
                                        , trade3.Security.Symbol                                      // symbol (order 3) (%44$s)
                                        , trade3.TIF.Code                                             // TIF (order 3) (%45$s)
                                        , optionParms[0]                                              // quantity type (order 3) (%46$s)
                                        , optionParms[1]                                              // routing info (order 3) (%47$s)
                                        , trade3.OrderType.Code                                       // order type (order 3) (%48$s)
                                        , otocoParms3[0]                                              // option order type (pegged?) (order 3) (%49$s)
                                        , otocoParms3[1]                                              // order peg difference (order 3) (%50$s)
                                        , otocoParms3[2]                                              // order limit price (order 3) (%51$s)
                                        , otocoParms3[3]                                              // order stop price (order 3) (%52$s)
                                        , otocoParms3[4]                                             // peg trigger type (order 3) (%53$s)
                                        );
                    }
                    else
                    {
                        // Every remaining placement type, including one-cancels-other and
                        // one-triggers-other, is sent as exactly two legs through
                        // OCO_OTO_Place_Template.
                        Trade trade2 = requestTrade.OrderList[1].TradeItem;
                        otocoParms1 = GetOrderTypeParams(requestTrade.OrderList[0].TradeItem);
                        otocoParms2 = GetOrderTypeParams(requestTrade.OrderList[1].TradeItem);
                        parms = GetTradeConditionParams(requestTrade.OrderList[0].TradeItem);
                        contingentParms = GetTradeConditionParams(requestTrade.OrderList[1].TradeItem);
                        // The argument order must match the numbered slots in
                        // OCO_OTO_Place_Template; this list is the first 36 values of the
                        // three-leg form.
                        result = string.Format(OCO_OTO_Place_Template
                                        , SessionModelData.Value.MauiProductCode                      // .MauiProductCode (%1$s)
                                        , trade1.AccountData.Number                                   // account number (order 1) (%2$s)
                                        , trade1.OrderNumber                                          // order 1 number (%3$s)
                                        , equityIndicator                                             // equity indicator (order 1) (%4$s)
                                        , conjunctionType                                             // conjunction type (order 1) (%5$s)
                                        , optionIndicator                                             // option indicator (order 1) (%6$s)
                                        , trade1.TradeAction.Code                                     // trade action (order 1) (%7$s)
                                        , trade1.TradeType.Code                                       // trade type (order 1) (%8$s)
                                        , trade1.Quantity.ToString()                                  // quantity (order 1) (%9$s)
                                        , trade1.Security.Symbol                                      // symbol (order 1) (%10$s)
                                        , trade1.TIF.Code                                             // TIF (order 1) (%11$s)
                                        , parms[0]                                                    // quantity type (order 1) (%12$s)
                                        , parms[1]                                                    // routing info (order 1) (%13$s)
                                        , trade1.OrderType.Code                                       // order type (order 1) (%14$s)
                                        , otocoParms1[0]                                              // option order type (pegged?) (order 1) (%15$s)
                                        , otocoParms1[1]                                              // order peg difference (order 1) (%16$s)
                                        , otocoParms1[2]                                              // order limit price (order 1)(%17$s)
                                        , otocoParms1[3]                                              // order stop price (order 1) (%18$s)
                                        , otocoParms1[4]                                              // peg trigger type (order 1) (%19$s)
                                        , equityIndicator                                             // equity indicator (order 2) (%20$s)
                                        , conjunctionType                                             // conjunction type (order 2) (%21$s)
                                        , trade2.OrderNumber                                          // order 2 number (%22$s)
                                        , (trade2.Security.Type == SecurityType.Option) ? trade2.Security.CallPutIndicator : string.Empty // option indicator (order 2) (%23$s)
                                        , trade2.TradeAction.Code                                     // trade action (order 2) (%24$s)
                                        , trade2.TradeType.Code                                       // trade type (order 2) (%25$s)
                                        , trade2.Quantity.ToString()                                  // quantity (order 2) (%26$s)
                                        , trade2.Security.Symbol                                      // symbol (order 2) (%27$s)
                                        , trade2.TIF.Code                                             // TIF (order 2) (%28$s)
                                        , contingentParms[0]                                          // quantity type (order 2) (%29$s)
                                        , contingentParms[1]                                          // routing info (order 2) (%30$s)
                                        , trade2.OrderType.Code                                       // order type (order 2) (%31$s)
                                        , otocoParms2[0]                                              // option order type (pegged?) (order 2) (%32$s)
                                        , otocoParms2[1]                                              // order peg difference (order 2) (%33$s)
                                        , otocoParms2[2]                                              // order limit price (order 2) (%34$s)
                                        , otocoParms2[3]                                              // order stop price (order 2) (%35$s)
                                        , otocoParms2[4]                                              // peg trigger type (order 2) (%36$s)
                                        );
                    }
                }
                else if ((requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.MultiContingent) || (requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.SingleContingent))
                {
                    otocoParms1 = GetOrderTypeParams(requestTrade.OrderList[0].TradeItem);
                    contingentParms = GetMultiContingentParams(requestTrade);
                    parms = GetTradeConditionParams(requestTrade.OrderList[0].TradeItem);
                    equityIndicator = GetRequestIndicator(requestTrade.OrderList[0].TradeItem);
                    optionIndicator = string.Empty;
                    if (requestTrade.OrderList[0].TradeItem.Security.Type == SecurityType.Option)
                    {
                        optionIndicator = requestTrade.OrderList[0].TradeItem.Security.CallPutIndicator;
                    }
                    // The replace template orders its slots differently from the place template:
                    // the original order number to be cancelled comes second and the conditions
                    // are split, first symbols and directions, then prices and trigger types, with
                    // the second conjunction last.
                    result = string.Format(Contingent_Multi_Replace_Template
                                    , SessionModelData.Value.MauiProductCode                 // .MauiProductCode (%1$s)
                                    , requestTrade.OrderList[0].TradeItem.CancelOrderNumber  // original order number (%2$s)
                                    , equityIndicator                                        // equity indicator (%3$s)
                                    , requestTrade.OrderList[0].TradeItem.OrderNumber        // order number (%4$s)
                                    , requestTrade.OrderList[0].TradeItem.AccountData.Number // account number (%5$s)
                                    , requestTrade.OrderList[0].TradeItem.TradeType.Code     // trade type (%6$s)
                                    , requestTrade.OrderList[0].TradeItem.TradeAction.Code   // trade action (%7$s)
                                    , requestTrade.OrderList[0].TradeItem.Quantity.ToString()    // quantity (%8$s)
                                    , (requestTrade.OrderList[0].TradeItem.Security.Type == SecurityType.Stock) ? requestTrade.OrderList[0].TradeItem.QuantityType.Code : string.Empty
                                    , requestTrade.OrderList[0].TradeItem.Security.Symbol    // symbol (%10$s)
                                    , requestTrade.OrderList[0].TradeItem.TIF.Code           // TIF (%11$s)
                                    , optionIndicator                                        // option indicator (%12$s)
                                    , requestTrade.OrderList[0].TradeItem.RoutingCode        // routing info (order 1) (%13$s)
                                    , requestTrade.OrderList[0].TradeItem.OrderType.Code     // order type (order 1) (%14$s)
                                    , otocoParms1[0]                                         // option order type (pegged?) (order 1) (%15$s)
                                    , otocoParms1[1]                                         // order peg difference (order 1) (%16$s)
                                    , otocoParms1[2]                                         // order limit price (order 1)(%17$s)
                                    , otocoParms1[3]                                         // order stop price (order 1) (%18$s)
                                    , otocoParms1[4]                                         // peg trigger type (order 1) (%19$s)
                                    , parms[0]                                               // quantity type (order 1) (%20$s)
                                    , parms[1]                                               // routing info (order 1) (%21$s)
                                    , conjunctionType                                        // conjunction type (%22$s)
                                    , requestTrade.ConditionList[0].TradeConditionItem.Symbol            // condition symbol (%23$s)
                                    , requestTrade.ConditionList[0].TradeConditionItem.Direction.Code    // condition direction (%24$s)
                                    , contingentParms[1]                                     // second condition symbol (%25$s)
                                    , contingentParms[2]                                     // second condition direction (%26$s)
                                    , requestTrade.ConditionList[0].TradeConditionItem.LimitPrice.ToString() // condition limit price (%27$s)
                                    , requestTrade.ConditionList[0].TradeConditionItem.TriggerType.Code  // condition trigger type (%28$s)
                                    , contingentParms[3]                                     // second condition limit price (%29$s)
                                    , contingentParms[4]                                     // second condition trigger type (%30$s)
                                    , contingentParms[0]                                     // second condition conjunction type (%31$s)
                                    );
                }
                else if (requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.OneCancelsOther && requestTrade.OrderList[0].TradeItem != null && requestTrade.OrderList[0].TradeItem.IsReplace)
                {
                    otocoParms1 = GetOrderTypeParams(requestTrade.OrderList[0].TradeItem);
                    parms = GetTradeConditionParams(requestTrade.OrderList[0].TradeItem);
                    equityIndicator = GetRequestIndicator(requestTrade.OrderList[0].TradeItem);
                    // optionIndicator keeps its empty initial value when the leg is not an option,
                    // since this branch does not reset it.
                    if (requestTrade.OrderList[0].TradeItem.Security.Type == SecurityType.Option)
                    {
                        optionIndicator = requestTrade.OrderList[0].TradeItem.Security.CallPutIndicator;
                    }
                    result = string.Format(OCO_OTO_Replace_Template
                                    , SessionModelData.Value.MauiProductCode                 // .MauiProductCode (%1$s)
                                    , requestTrade.OrderList[0].TradeItem.CancelOrderNumber  // original order number (%2$s)
                                    , equityIndicator                                        // equity indicator (%3$s)
                                    , requestTrade.OrderList[0].TradeItem.OrderNumber        // order number (%4$s)
                                    , requestTrade.OrderList[0].TradeItem.AccountData.Number // account number (%5$s)
                                    , requestTrade.OrderList[0].TradeItem.TradeType.Code     // trade type (%6$s)
                                    , requestTrade.OrderList[0].TradeItem.TradeAction.Code   // trade action (%7$s)
                                    , requestTrade.OrderList[0].TradeItem.Quantity.ToString()    // quantity (%8$s)
                                    , (requestTrade.OrderList[0].TradeItem.Security.Type == SecurityType.Stock) ? requestTrade.OrderList[0].TradeItem.QuantityType.Code : string.Empty
                                    , requestTrade.OrderList[0].TradeItem.Security.Symbol    // symbol (%10$s)
                                    , requestTrade.OrderList[0].TradeItem.TIF.Code           // TIF (%11$s)
                                    , optionIndicator                                        // option indicator (%12$s)
                                    , requestTrade.OrderList[0].TradeItem.RoutingCode        // routing info (order 1) (%13$s)
                                    , requestTrade.OrderList[0].TradeItem.OrderType.Code     // order type (order 1) (%14$s)
                                    , otocoParms1[0]                                         // option order type (pegged?) (order 1) (%15$s)
                                    , otocoParms1[1]                                         // order peg difference (order 1) (%16$s)
                                    , otocoParms1[2]                                         // order limit price (order 1)(%17$s)
                                    , otocoParms1[3]                                         // order stop price (order 1) (%18$s)
                                    , otocoParms1[4]                                         // peg trigger type (order 1) (%19$s)
                                    , parms[0]                                               // quantity type (order 1) (%20$s)
                                    , parms[1]                                               // routing info (order 1) (%21$s)
                                    , conjunctionType                                        // conjunction type (%22$s)
                                    );
                }
                else
                {
                    otocoParms1 = GetOrderTypeParams(requestTrade.OrderList[1].TradeItem);
                    parms = GetTradeConditionParams(requestTrade.OrderList[1].TradeItem);
                    equityIndicator = GetRequestIndicator(requestTrade.OrderList[1].TradeItem);
                    if (requestTrade.OrderList[1].TradeItem.Security.Type == SecurityType.Option)
                    {
                        optionIndicator = requestTrade.OrderList[1].TradeItem.Security.CallPutIndicator;
                    }
                    result = string.Format(OCO_OTO_Replace_Template
                                    , SessionModelData.Value.MauiProductCode                 // .MauiProductCode (%1$s)
                                    , requestTrade.OrderList[1].TradeItem.CancelOrderNumber  // original order number (%2$s)
                                    , equityIndicator                                        // equity indicator (%3$s)
                                    , requestTrade.OrderList[1].TradeItem.OrderNumber        // order number (%4$s)
                                    , requestTrade.OrderList[1].TradeItem.AccountData.Number // account number (%5$s)
                                    , requestTrade.OrderList[1].TradeItem.TradeType.Code     // trade type (%6$s)
                                    , requestTrade.OrderList[1].TradeItem.TradeAction.Code   // trade action (%7$s)
                                    , requestTrade.OrderList[1].TradeItem.Quantity.ToString()    // quantity (%8$s)
                                    , (requestTrade.OrderList[1].TradeItem.Security.Type == SecurityType.Stock) ? requestTrade.OrderList[1].TradeItem.QuantityType.Code : string.Empty
                                    , requestTrade.OrderList[1].TradeItem.Security.Symbol    // symbol (%10$s)
                                    , requestTrade.OrderList[1].TradeItem.TIF.Code           // TIF (%11$s)
                                    , optionIndicator                                        // option indicator (%12$s)
                                    , requestTrade.OrderList[1].TradeItem.RoutingCode        // routing info (order 2) (%13$s)
                                    , requestTrade.OrderList[1].TradeItem.OrderType.Code     // order type (order 2) (%14$s)
                                    , otocoParms1[0]                                         // option order type (pegged?) (order 2) (%15$s)
                                    , otocoParms1[1]                                         // order peg difference (order 2) (%16$s)
                                    , otocoParms1[2]                                         // order limit price (order 2)(%17$s)
                                    , otocoParms1[3]                                         // order stop price (order 2) (%18$s)
                                    , otocoParms1[4]                                         // peg trigger type (order 2) (%19$s)
                                    , parms[0]                                               // quantity type (order 2) (%20$s)
                                    , parms[1]                                               // routing info (order 2) (%21$s)
                                    , conjunctionType                                        // conjunction type (%22$s)
                                    );
                }
            }
            catch (Exception ex)
            {
                // Any failure while building, such as a missing leg, an index outside the
                // parameter arrays or a null code object, ends here; callers receive an empty
                // string and must not send it.
                Logger.Error(MethodBase.GetCurrentMethod(), "Error creating request template", ex);
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// parse the necessary conditional trade multicontigent params
        /// </summary>
        /// <param name="requestTrade"></param>
        /// <returns></returns>
        private string[] GetMultiContingentParams(ConditionalTrade requestTrade)
        {
            string[] result = new string[5];

            if ((requestTrade != null) && (requestTrade.TradeType == ConditionalTrade.ConditionalTradeType.MultiContingent))
            {
                result[0] = requestTrade.ConjunctionType.Code;
                // A MultiContingent trade must carry at least two conditions, or this index
                // throws.
                result[1] = requestTrade.ConditionList[1].TradeConditionItem.Symbol;
                result[2] = requestTrade.ConditionList[1].TradeConditionItem.Direction.Code;
                result[3] = requestTrade.ConditionList[1].TradeConditionItem.LimitPrice.ToString();
                result[4] = requestTrade.ConditionList[1].TradeConditionItem.TriggerType.Code;
            }
            return result;
        }
        #endregion //Request constructors
    }
}
