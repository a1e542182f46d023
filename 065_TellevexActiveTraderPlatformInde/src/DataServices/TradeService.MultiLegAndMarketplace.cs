/*
 * Turns XML replies from the trade and market HTTP services into ResponseWrapper results and
 * completes the caller's request with them. Each Process method reads the parsed XML from the
 * context, fills in a status and a payload, and calls InvokeComplete; each Handle method only logs
 * and completes with an Error status. The multi-leg handler edits the Trade it was given and
 * returns that same object. For an SOP order it answers a verify reply by sending a confirm
 * request, and that confirm's result completes the caller. The SOP agreement handler also keeps
 * the raw reply in an instance field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class TradeService : BaseHttpService, ITradeService
    {
        /// <summary>
        /// Reads a multi-leg option verify or confirm reply into the Trade that came with the
        /// request. It fills in cost, commission and state from the reply's root name, and for SOP
        /// orders it chains the confirm step.
        /// </summary>
        protected void ProcessMultiLegOptionTradeOrderAsync(HttpServiceContext<Trade, ResponseWrapper<Trade>> asyncContext)
        {
            // This is the caller's own Trade instance, so every assignment below changes the
            // object the caller holds, not a copy.
            Trade tradeOrder = asyncContext.Request.RequestParams;
            // Stays false only when a chained confirm request takes over completion, so the caller
            // is never completed twice.
            bool invokeCallback = false;
            XNamespace currentNamespace = MLOTradeNamespace;
            ResponseWrapper<Trade> responseWrapper = new ResponseWrapper<Trade>(_logger);

            try
            {
                XDocument response = asyncContext.Context.XmlData;
                responseWrapper.ParseStatus(response, currentNamespace, MethodBase.GetCurrentMethod().Name);
                if (responseWrapper.Status == ResponseStatusCode.Error)
                {
                    invokeCallback = true;
                    responseWrapper.Response = null;
                    AssignTradeState(tradeOrder);
                }
                else
                {
                    // The assignments inside the projection write into tradeOrder as the query
                    // runs. FirstOrDefault evaluates only the first order element, so only that
                    // element sets the account, order number, commission and cost. With no order
                    // element, nothing is set and data is null.
                    var data = (from order in response.Descendants(currentNamespace + OrderTag)
                                select new
                                {
                                    order,
                                    orderch = (from orders in order.Descendants(OrderNamespace + OrdersTag).Descendants(OrderNamespace + OrderTag) select orders).FirstOrDefault()
                                })
                               .Select(entry => new
                               {
                                   accountNumber = tradeOrder.AccountData.Number = entry.order.GetElemValue(OrderNamespace + AccountTag),
                                   orderNum = tradeOrder.OrderNumber = entry.order.GetElemValue(OrderNamespace + OrderNumberTag),
                                   etfInd = entry.orderch != null ? entry.orderch.GetElemValue(OrderNamespace + ETFIndTag).Equals("Y") : false,
                                   estCommission = tradeOrder.EstimatedCommission = entry.order.GetElemValue(OrderNamespace + EstimatedCommissionTag, 0.0, Convert.ToDouble),
                                   totalCost = tradeOrder.TotalCost = double.Parse(entry.order.GetElemValue(OrderNamespace + DisplayCostTag).Replace("$", string.Empty))
                               }).FirstOrDefault();

                    responseWrapper.Status = ResponseStatusCode.Success;
                    responseWrapper.Response = tradeOrder;

                    // This tests the state the trade carried in, before this reply has updated it.
                    if (tradeOrder.TradeState == Trade.TradeOperationType.Confirm)
                    {
                        PublishTradeConfirmNotification(tradeOrder);
                    }

                    if (data != null)
                    {
                        // The root element's local name decides the outcome. Either verify name
                        // sets the Verify state and the ETF flag. Either confirm name sets
                        // Confirm. Any other root leaves the state as it was and keeps only the
                        // values written during the query.
                        if (response.Document.Root.Name.LocalName == TradeMultiLegVerify || response.Document.Root.Name.LocalName == TradeMultiLegCancelReplaceVerify)
                        {
                            tradeOrder.EstimatedCommission = data.estCommission;
                            tradeOrder.TotalCost = data.totalCost;
                            tradeOrder.TradeState = Trade.TradeOperationType.Verify;
                            tradeOrder.IsExchangeTradedFund = data.etfInd;
                        }
                        else if (response.Document.Root.Name.LocalName == TradeMultiLegConfirm || response.Document.Root.Name.LocalName == TradeMultiLegReplaceConfirm)
                        {
                            tradeOrder.EstimatedCommission = data.estCommission;
                            tradeOrder.TotalCost = data.totalCost;
                            tradeOrder.TradeState = Trade.TradeOperationType.Confirm;
                        }
                    }
                    else
                    {
                        AssignTradeState(tradeOrder);
                    }

                    // This tests again after the reply may have moved the trade to Confirm.
                    if (tradeOrder.TradeState == Trade.TradeOperationType.Confirm)
                    {
                        PublishTradeConfirmNotification(tradeOrder);
                    }

                    invokeCallback = true;
                    if (tradeOrder.IsSOP)
                    {
                        // An SOP verify reply is not returned to the caller. The trade is switched
                        // to a confirm operation, marked as in flight, and sent again through this
                        // service.
                        if (response.Document.Root.Name.LocalName == TradeMultiLegVerify || response.Document.Root.Name.LocalName == TradeMultiLegCancelReplaceVerify)
                        {
                            invokeCallback = false;
                            tradeOrder.TradeOperation = Trade.TradeOperationType.Confirm;
                            tradeOrder.TradeState = Trade.TradeOperationType.RequestInFlight;
                            // The callback completes the caller with confirmResponse, so the
                            // caller gets exactly one completion, after the automatic confirm finishes.
                            new Request<Trade, ResponseWrapper<Trade>>(tradeOrder, (confirmResponse) => asyncContext.Request.InvokeComplete(confirmResponse.Result)).Invoke(this);
                        }
                    }
                }
                // Reached on an error status, on any non-SOP reply and on an SOP confirm reply;
                // skipped only when the confirm request was chained.
                if (invokeCallback)
                {
                    asyncContext.Request.InvokeComplete(responseWrapper);
                }
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing MultiLegOption Trade order response", e);
                responseWrapper.Status = ResponseStatusCode.Error;
                responseWrapper.Response = null;
                asyncContext.Request.InvokeComplete(responseWrapper);
            }
        }

        /// <summary>
        /// Called when the mutual fund trade request itself fails. It completes with Error and a
        /// null payload, and the wrapper gets no logger.
        /// </summary>
        protected void HandleMutualFundTradeOrderExceptionAsync(HttpServiceContext<Trade, ResponseWrapper<Trade>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving MutualFund Trade order");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<Trade>(null) { Status = ResponseStatusCode.Error, Response = null });
        }

        /// <summary>
        /// Returns the whole agreement reply as an XML string, without checking its status.
        /// </summary>
        protected void ProcessSOPAgreementDataAsync(HttpServiceContext<object, ResponseWrapper<string>> asyncContext)
        {
            ResponseWrapper<string> responseWrapper = new ResponseWrapper<string>(_logger);
            try
            {
                responseWrapper.Status = ResponseStatusCode.Success;
                responseWrapper.Response = asyncContext.Context.XmlData.ToString();
                // The string is stored before completion, so the field already holds it when the
                // caller's callback runs.
                _sopAgreementCache = responseWrapper.Response;
                asyncContext.Request.InvokeComplete(responseWrapper);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing SOP Agreement data response", e);
                responseWrapper.Status = ResponseStatusCode.Error;
                responseWrapper.Response = null;
                asyncContext.Request.InvokeComplete(responseWrapper);
            }
        }

        /// <summary>
        /// Called when the SOP agreement request fails. It completes with Error and a null string.
        /// </summary>
        protected void HandleSOPAgreementDataEdxceptionAsync(HttpServiceContext<object, ResponseWrapper<string>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving SOP Agreement");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<string>(null) { Status = ResponseStatusCode.Error, Response = null });
        }

        /// <summary>
        /// Turns a marketplace reply into a list, choosing the option or non-option binder from the
        /// request flag. A status message in the reply can lower the result to Warning or Error
        /// while the data is still bound.
        /// </summary>
        protected void ProcessMarketplaceDataAsync(HttpServiceContext<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>> asyncContext)
        {
            ResponseWrapper<List<MarketplaceData>> responseWrapper = new ResponseWrapper<List<MarketplaceData>>(_logger);
            try
            {
                XDocument xmlData = asyncContext.Context.XmlData;
                // When this status check reports an error, nothing is bound and the payload stays
                // null.
                if (responseWrapper.ParseMauiStatus(xmlData, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.Error)
                {
                    responseWrapper.Response = null;
                }
                else
                {
                    // check if there's an error that needs to show to the user                    
                    var error = from status in xmlData.Descendants("FBAVMKT_RESPONSE").Descendants(StatusTag)
                                select new
                                {
                                    Message = status.GetElemValue(ErrorTextTag),
                                    IsError = status.GetElemValue(ErrorSeverityTag) == "E" ? true : false
                                };
                    // Throws when more than one status element exists. The catch then completes
                    // with Error.
                    var errorMessage = error.SingleOrDefault();
                    // A status with empty text changes nothing, whatever its severity.
                    if (errorMessage != null && !string.IsNullOrEmpty(errorMessage.Message))
                    {
                        // Only severity "E" counts as an error. Any other severity with text
                        // becomes a Warning, for example a status with severity "W" and text sets
                        // WarningMessage.
                        if (errorMessage.IsError == true)
                        {
                            responseWrapper.Status = ResponseStatusCode.Error;
                            responseWrapper.ErrorMessage = errorMessage.Message;
                        }
                        else
                        {
                            responseWrapper.Status = ResponseStatusCode.Warning;
                            responseWrapper.WarningMessage = errorMessage.Message;
                        }
                    }

                    // Even after an Error status set from the message just above, the list is
                    // still bound and returned alongside it.
                    if (asyncContext.Request.RequestParams.IsOptionRequest)
                    {
                        responseWrapper.Response = BindToMarketDataForOptions(xmlData);
                    }
                    else
                    {
                        responseWrapper.Response = BindToMarketData(xmlData);
                    }
                }
                asyncContext.Request.InvokeComplete(responseWrapper);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing marketplace data response", e);
                responseWrapper.Status = ResponseStatusCode.Error;
                responseWrapper.Response = null;
                asyncContext.Request.InvokeComplete(responseWrapper);
            }
        }

        /// <summary>
        /// Builds one Quote per "O" element of an option montage reply, but only when the reply
        /// reports a zero error code.
        /// </summary>
        protected void ProcessOptionMontageDataAsync(HttpServiceContext<string, ResponseWrapper<List<Quote>>> asyncContext)
        {
            ResponseWrapper<List<Quote>> responseWrapper = new ResponseWrapper<List<Quote>>(_logger);
            try
            {
                XDocument xmlData = asyncContext.Context.XmlData;
                // Starts at -1, so a missing base node or a missing error attribute both count as
                // a failure.
                int errorCode = -1;
                XElement baseNode = xmlData.Root.Element(BaseTag);
                if (baseNode != null)
                {
                    errorCode = baseNode.GetAttrValue(ErrTag, -1, Convert.ToInt32);
                }

                List<Quote> listQuote = new List<Quote>();
                // Any nonzero code, for example 3, leaves the list empty. The status is not set to
                // Error here, and the empty list is returned.
                if (errorCode == 0)
                {
                    listQuote = (from data in xmlData.Descendants("O")
                                 select new Quote()
                                 {
                                     UserSymbol = data.GetAttrValue(SeTag),
                                     ExchangeCode = data.GetAttrValue(EcTag),
                                     ExchangeShortName = data.GetAttrValue(EsTag),
                                     AskPrice = data.GetAttrValue("a", 0.0, Convert.ToDouble),
                                     AskSize = data.GetAttrValue(AsTag, 0, Convert.ToInt64),
                                     BidPrice = data.GetAttrValue("b", 0.0, Convert.ToDouble),
                                     BidSize = data.GetAttrValue(BsTag, 0, Convert.ToInt64)
                                 }).ToList();
                }
                responseWrapper.Response = listQuote;

                asyncContext.Request.InvokeComplete(responseWrapper);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing marketplace data response", e);
                responseWrapper.Status = ResponseStatusCode.Error;
                // This path hands back an empty list rather than null, so callers can enumerate
                // it.
                responseWrapper.Response = new List<Quote>();
                asyncContext.Request.InvokeComplete(responseWrapper);
            }
        }

        /// <summary>
        /// Called when the marketplace request itself fails. It completes with Error and an empty
        /// list rather than null.
        /// </summary>
        protected void HandleMarketplaceDataExceptionAsync(HttpServiceContext<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving marketplace data.");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<List<MarketplaceData>>(null)
            {
                Status = ResponseStatusCode.Error,
                Response = new List<MarketplaceData>()
            });
        }

        /// <summary>
        /// Called when the option montage request fails. It completes with Error and a null list,
        /// unlike the parse-failure path above, which returns an empty one.
        /// </summary>
        protected void HandleOptionMontageDataExceptionAsync(HttpServiceContext<string, ResponseWrapper<List<Quote>>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving option montage data.");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<List<Quote>>(null)
            {
                Status = ResponseStatusCode.Error,
                Response = null
            });
        }
    }
}
