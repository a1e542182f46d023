/*
 * Builds order-related HTTP requests and turns their XML replies into results for the caller, as
 * one part of OrderService. Each Execute method checks a cached OrderStatus and the OrderRequest
 * flags. From these it either calls Update with a named endpoint from _endpoints, a parameter
 * dictionary, and a success handler and an error handler wrapped by GetShuntedAction, or completes
 * at once with status CACHE. The Process handlers read the reply's status with ParseStatus, then
 * merge data into the shared order list through ProcessOrderXML or into one order's TaxLots. The
 * Handle handlers complete with FAILURE. Some completions are posted through UISync.Post, and a
 * lock on this instance guards the cancel call and the order-details completion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Extensions;
using Tellevex.Kali.Common.Util;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
	/// <summary>
	/// Orders Service
	/// </summary>
    public partial class OrderService : BaseHttpService, IOrderService
    {

        /// <summary>
        /// Cancels an already entered order
        /// </summary>
        public void Execute(Request<CancelOrderRequest, ResponseWrapper<bool>> request)
        {
            // Locking on the service instance stops a cancel from being built and sent while
            // another thread holds the same lock, such as the order-details completion posted
            // below.
            lock (this)
            {
                try
                {

                    Dictionary<string, object> para = new Dictionary<string, object>();

                    // The cancel request body comes from a template built from the request
                    // parameters. A null or empty result means no body could be made, so nothing
                    // is sent.
                    String requestXml = GetRequestTemplate(request.RequestParams);
                    if (!string.IsNullOrEmpty(requestXml))
                    {
                        para.Add("REQUEST_XML", requestXml);
                        // The cancel goes out through the passthrough endpoint, with the XML body
                        // as its only parameter. ProcessCancelOrderResponseAsync handles the reply
                        // and HandleCancelOrderExceptionAsync handles a transport error.
                        Update<CancelOrderRequest, ResponseWrapper<bool>>(_endpoints["MauiPassthroughEndpoint"], request, para, this.GetShuntedAction<CancelOrderRequest, ResponseWrapper<bool>>(ProcessCancelOrderResponseAsync), this.GetShuntedAction<CancelOrderRequest, ResponseWrapper<bool>>(HandleCancelOrderExceptionAsync));
                    }
                    else
                    {
                        // Without a body the caller still gets a completion: FAILURE with Response
                        // false, the same as the exception path below.
                        request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = ResponseStatusCode.FAILURE, ErrorMessage = "Error Processing Request", Response = false });
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while building or sending is logged and turned into a FAILURE
                    // completion, so the caller is never left waiting.
                    _logger.Error(MethodInfo.GetCurrentMethod(), "Error Processing Request", ex);
                    request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = ResponseStatusCode.FAILURE, ErrorMessage = "Error Processing Request", Response = false });
                }
            }
        }

        /// <summary>
        /// Handles the tax lot data request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="orderStatus"></param>
        /// <param name="orderRequest"></param>
        private void ExecuteTaxLotRequest(Request<OrderRequest, ResponseWrapper<bool>> request, OrderStatus orderStatus, OrderRequest orderRequest)
        {
            // Tax lots are fetched only for a known order, and only when the caller forces an
            // update or the order has no lots yet. For example, a cached order with 3 lots and
            // IsForceUpdate false skips the call.
            if ((orderStatus != null && orderRequest.IsForceUpdate) || (orderStatus != null && orderStatus.TaxLots.Count == 0))
            {
                Dictionary<string, object> para = new Dictionary<string, object>();
                para.Add("ACCOUNT", orderRequest.AccountNumber);
                para.Add("ORDER_NUMBER", orderRequest.OrderNumber);
                para.Add("FBSI_ORDER_NUMBER",orderRequest.FBSIOrderNumber);
                para.Add("FBSI_CUSIP_ID", orderRequest.FBSICusipId);
                para.Add("BROKERAGE_ACCT_TYPE", orderRequest.BrokerageAccountType);
                para.Add("SEC_ID", orderRequest.SecId);
                // Each boolean flag is sent as the string "1" or "0".
                para.Add("IS_MUTUAL_FUND", orderRequest.IsMutualFund ? "1" : "0");
                para.Add("IS_EQUITY", orderRequest.IsEquity ? "1" : "0");
                para.Add("IS_OPTION", orderRequest.IsOption ? "1" : "0");
                Update<OrderRequest, ResponseWrapper<bool>>(_endpoints["TaxLotStatusEndPoint"], request, para, this.GetShuntedAction<OrderRequest, ResponseWrapper<bool>>(ProcessTaxLotStatusAsync), this.GetShuntedAction<OrderRequest, ResponseWrapper<bool>>(HandleTaxLotStatusExceptionAsync));
            }
            else
            {
                // An unknown order is answered from cache with Response false, so the caller can
                // tell it apart from a cached order that already has lots.
                if (orderStatus == null)
                {
                    request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = ResponseStatusCode.CACHE, Response = false });
                    return;
                }
                // A known order that already has tax lots, with no forced update, completes with
                // CACHE and Response true, and no request is made.
                request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = ResponseStatusCode.CACHE, Response = true});
            }
        }

        /// <summary>
        /// Handles the currency exchange detail request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="orderStatus"></param>
        /// <param name="orderRequest"></param>
        private void ExecuteCurrencyExchangeRequest(Request<OrderRequest, ResponseWrapper<bool>> request, OrderStatus orderStatus, OrderRequest orderRequest)
        {
            // The AutoFX executions flag counts only when the order is cached. For a null order it
            // is false, so a fetch can still go ahead.
            bool hasAutoFxExecuteInfo = orderStatus != null && orderStatus.AutoFXExecutionsDownloaded;

            // A fetch is considered on a forced update, an unknown order, or a request that needs
            // executions. Even then it is skipped when AutoFX executions are already downloaded.
            // For example, IsForceUpdate true with AutoFXExecutionsDownloaded true ends in the
            // CACHE completion below.
            if (orderRequest.IsForceUpdate || orderStatus == null || (orderStatus != null && orderRequest.NeedExecution))
            {
                if (!hasAutoFxExecuteInfo)
                {
                    Dictionary<string, object> para = new Dictionary<string, object>();
                    para.Add("ACCNUM", orderRequest.AccountNumber);
                    // This uses the linked order number, not the order's own number, so the
                    // details come from the order linked to this one.
                    para.Add("ORDNUM", orderRequest.LinkedOrderNumber);
                    para.Add("NEEDEXEC", orderRequest.NeedExecution ? "Y" : "N");
                    Update<OrderRequest, ResponseWrapper<bool>>(_endpoints["OrdersDetailsEndpoint"], request, para, this.GetShuntedAction<OrderRequest, ResponseWrapper<bool>>(ProcessOrdersDetailAsync), this.GetShuntedAction<OrderRequest, ResponseWrapper<bool>>(HandleOrderDetailExceptionAsync));
                    return;
                }
            }
            // Any case that does not return early ends here, reporting CACHE with Response true.
            request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = ResponseStatusCode.CACHE, Response = true });
        }

        /// <summary>
        /// Handles all orders refresh/order details/execution data request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="orderStatus"></param>
        /// <param name="orderRequest"></param>
        private void ExecuteDefaultRequest(Request<OrderRequest, ResponseWrapper<bool>> request, OrderStatus orderStatus, OrderRequest orderRequest)
        {
            // This works like the currency exchange path, but it is gated on ExecutionsDownloaded
            // instead of the AutoFX flag.
            bool hasOrderDetailsInfo = (orderStatus != null && orderStatus.ExecutionsDownloaded);

            
            // An order with no cached status is always fetched unless the flag above is set. The
            // flag is false for a null order, so a null order always leads to a request.
            if (orderRequest.IsForceUpdate || (orderStatus == null || orderStatus != null && orderRequest.NeedExecution))
            {
                if (!hasOrderDetailsInfo)
                {
                    Dictionary<string, object> para = new Dictionary<string, object>();
                    para.Add("ACCNUM", orderRequest.AccountNumber);
                    para.Add("ORDNUM", orderRequest.OrderNumber);
                    // FBSINUM is added only when an FBSI order number is present. Otherwise the
                    // parameter is left out entirely rather than sent empty.
                    if (!string.IsNullOrEmpty(orderRequest.FBSIOrderNumber))
                    {
                        para.Add("FBSINUM", orderRequest.FBSIOrderNumber);
                    }
                    para.Add("NEEDEXEC", orderRequest.NeedExecution?"Y" : "N");
                    Update<OrderRequest, ResponseWrapper<bool>>(_endpoints["OrdersDetailsEndpoint"], request, para, this.GetShuntedAction<OrderRequest, ResponseWrapper<bool>>(ProcessOrdersDetailAsync), this.GetShuntedAction<OrderRequest, ResponseWrapper<bool>>(HandleOrderDetailExceptionAsync));
                    this.Logger.Info(MethodInfo.GetCurrentMethod(), "Order details request made");
                    return;
                }
            }
            // A cached order that has already downloaded executions, or a request with no force,
            // no need for executions and a known order, completes from cache with Response true.
            request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = ResponseStatusCode.CACHE, Response = true });
        }

        /// <summary>
        /// Handles the trailing price data request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="orderRequest"></param>
        private void ExecuteTrailingPriceRequest(Request<OrderRequest, ResponseWrapper<bool>> request, OrderRequest orderRequest)
        {
            // Trailing price uses the same details endpoint as order details, but sends only the
            // account and order number, with no NEEDEXEC flag. Its reply is routed to the trailing
            // price handlers.
            Dictionary<string, object> para = new Dictionary<string, object>();
            para.Add("ACCNUM", orderRequest.AccountNumber);
            para.Add("ORDNUM", orderRequest.OrderNumber);
            Update<OrderRequest, ResponseWrapper<bool>>(_endpoints["OrdersDetailsEndpoint"], request, para, this.GetShuntedAction<OrderRequest, ResponseWrapper<bool>>(ProcessOrderTrailingPriceAsync), this.GetShuntedAction<OrderRequest, ResponseWrapper<bool>>(HandleOrderTrailingPriceExceptionAsync));
        }
        
        /// <summary>
        /// Handles the orders response
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessOrderStatusAsync(BaseHttpService.HttpServiceContext<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>> asyncContext)
        {
            this.Logger.Info(MethodInfo.GetCurrentMethod(), String.Format("For account= {0}", asyncContext.Request.RequestParams.AccountNumber));
            var response = new ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>(_logger);
              
            try
            {
                var xml = asyncContext.Context.XmlData;

                // On a FAILURE status the caller still gets the current shared read-only list. The
                // response status stays whatever ParseStatus set.
                if (response.ParseStatus(xml, OrderStatusNamespace, MethodInfo.GetCurrentMethod().Name) == ResponseStatusCode.FAILURE)
                {
                    response.Response = _readOnlyOrdersList;
                }
                else
                {
                    // The reply is merged into the shared order list for this account, and then
                    // the read-only view of that same list is returned.
                    ProcessOrderXML(RequestType.OrderStatus, xml, asyncContext.Request.RequestParams.AccountNumber);
                    response.Response = _readOnlyOrdersList;
                    response.Status = ResponseStatusCode.SUCCESS;
                }
                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception e)
            {
                // A parsing exception still completes the request, with FAILURE and the read-only
                // list as it stands.
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error processing Orders list response", e);
                response.Status = ResponseStatusCode.FAILURE;
                response.Response = _readOnlyOrdersList;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Handles the error
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void HandleOrdersStatusExceptionAsync(BaseHttpService.HttpServiceContext<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error retrieving order status list");
            // A transport error also returns the existing read-only list, so callers always
            // receive a collection rather than null.
            asyncContext.Request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>(null) { Status = ResponseStatusCode.FAILURE, Response = _readOnlyOrdersList });
        }

        /// <summary>
        /// Handles the order details response
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessOrdersDetailAsync(BaseHttpService.HttpServiceContext<OrderRequest, ResponseWrapper<bool>> asyncContext)
        {
			this.Logger.Info(MethodInfo.GetCurrentMethod(), String.Format("For account= {0}, ordernumber= {1}", asyncContext.Request.RequestParams.AccountNumber, asyncContext.Request.RequestParams.OrderNumber));
			// isOrderupdated starts false, so the FAILURE status and exception paths report that
			// no order changed.
			bool isOrderupdated = false;

            var response = new ResponseWrapper<bool>(_logger);
            XDocument xml;
            try
            {
                xml = asyncContext.Context.XmlData;
				// With no XML the status parse and the merge are both skipped. The response keeps
				// the state it was created with, and it is still delivered below.
				if (xml != null)
				{
					if (response.ParseStatus(xml, OrderStatusNamespace, MethodInfo.GetCurrentMethod().Name) == ResponseStatusCode.FAILURE)
					{
						response.Response = isOrderupdated;
					}
					else
					{
						// The request's own OrderRequestType is passed, so ProcessOrderXML can
						// handle details, execution or other reply kinds. Its return value says
						// whether an order changed.
						isOrderupdated = ProcessOrderXML(asyncContext.Request.RequestParams.OrderRequestType, xml, asyncContext.Request.RequestParams.AccountNumber);
						response.Response = isOrderupdated;
						response.Status = ResponseStatusCode.SUCCESS;
					}
				}
                // Completion is posted through UISync and runs under the instance lock, so it
                // cannot overlap the locked cancel path above.
                UISync.Post(delegate
                {
                    lock (this)
                    {
						asyncContext.Request.InvokeComplete(response);
					}
				});
			}
            catch (Exception e)
            {
                // A failure before the post completes directly on the calling thread, with FAILURE
                // and the isOrderupdated value reached so far.
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error processing order details/execution response", e);
                response.Status = ResponseStatusCode.FAILURE;
                response.Response = isOrderupdated;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Handles the error
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void HandleOrderDetailExceptionAsync(BaseHttpService.HttpServiceContext<OrderRequest, ResponseWrapper<bool>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error retrieving order details");
            // A transport error for order details, currency exchange or tax lot detail requests
            // routed here reports FAILURE with Response false.
            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = ResponseStatusCode.FAILURE, Response = false});
        }

        /// <summary>
        /// Handles the tax lots status resposnse
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessTaxLotStatusAsync(BaseHttpService.HttpServiceContext<OrderRequest, ResponseWrapper<bool>> asyncContext)
        {
            var response = new ResponseWrapper<bool>(_logger);

            try
            {
                var xml = asyncContext.Context.XmlData;
                // The target order is found in the shared list by both account and order number.
                // It is null when the order is not cached.
                OrderStatus order =
                 _ordersList.Where(
                     a => a.AccountNumber.Equals(asyncContext.Request.RequestParams.AccountNumber) && a.OrderNumber.Equals(asyncContext.Request.RequestParams.OrderNumber))
                 .FirstOrDefault();

                // An unknown order is treated like a FAILURE status, because there is no TaxLots
                // collection to fill.
                if (response.ParseStatus(xml, TaxLotNamespace, MethodInfo.GetCurrentMethod().Name) == ResponseStatusCode.FAILURE || order == null)
                {
                    _logger.Warn(MethodInfo.GetCurrentMethod(), "Error processing tax lot status response");
                    response.Status = ResponseStatusCode.FAILURE;
                    response.Response = false;
                    asyncContext.Request.InvokeComplete(response); 
                }
                else
                {
                    // Each lot element becomes a TaxLot. The currency code comes from the lot's
                    // first local currency element, or is empty when there is none.
                    // IsInternationalPosition is true only for a non-empty code other than "USD":
                    // for example "EUR" gives true, while "USD" or an empty code gives false. The
                    // list is sorted newest acquisition date first.
                    List<TaxLot> lots = xml.Descendants(TaxLotNamespace + TaxLotsResponseTag)
                                        .Select(lot => new { lot, localCurrency = lot.Descendants(TaxLotNamespace + LocalCurrencyResponseTag) != null ? lot.Descendants(TaxLotNamespace + LocalCurrencyResponseTag).FirstOrDefault() : null })
                                        .Select(a => new { a.lot, localCurrencyString = a.localCurrency != null ? a.localCurrency.GetElemValue(TaxLotNamespace + CurrencyCodeResponseTag) : string.Empty })
                                        .Select(a => new TaxLot
                                       {
                                           DateAcquired = a.lot.GetElemValue(TaxLotNamespace + DateAcquiredTag, Convert.ToDateTime),
                                           QuantityAvailable = a.lot.GetElemValue(TaxLotNamespace + QuantityResponseTag, Convert.ToDouble),
                                           HoldingPeriod = GetFullNotationHoldingPeriod(a.lot.GetElemValue(TaxLotNamespace + HoldingPeriodResponseTag)),
                                           UnrealizedGainLoss = a.lot.GetElemValue(TaxLotNamespace + UnrealizedGainLossResponseTag, Convert.ToDouble),
                                           CostBasis = a.lot.GetElemValue(TaxLotNamespace + CostBasisResponseTag, Convert.ToDouble),
                                           CostBasisPerShare = a.lot.GetElemValue(TaxLotNamespace + CostBasisPerShareResponseTag, Convert.ToDouble),
                                           ForeignCostBasis = a.lot.GetElemValue(TaxLotNamespace + ForeignCostBasisResponseTag, Convert.ToDouble),
                                           ForeignCostBasisPerShare = a.lot.GetElemValue(TaxLotNamespace + ForeignCostBasisPerShareResponseTag, Convert.ToDouble),
                                           ForeignUnrealizedGainLoss = a.lot.GetElemValue(TaxLotNamespace + ForeignUnrealizedGainLossResponseTag, Convert.ToDouble),
                                           ForeignCurrency = a.localCurrencyString,
                                           IsInternationalPosition = !string.IsNullOrEmpty(a.localCurrencyString) && !"USD".Equals(a.localCurrencyString),
                                           IsWashSale = a.lot.GetElemValue(TaxLotNamespace + WashSaleTag, Convert.ToBoolean)
                                       })
                                       .OrderByDescending(item => item.DateAcquired)
                                       .ToList();
					// The lot list is fully built off the posted delegate, and only the change to
					// the order's collection and the completion run through UISync.
					UISync.Post(delegate
						{
							// Clearing before adding replaces the old lots, so a forced update
							// does not duplicate lots already present.
							order.TaxLots.Clear();
							foreach (TaxLot tax in lots)
							{
								order.TaxLots.Add(tax);
							}
								
							response.Response = true;
							response.Status = ResponseStatusCode.SUCCESS;
							asyncContext.Request.InvokeComplete(response); 
						});
                }
            }
            catch (Exception e)
            {
                // An exception from parsing, or from converting a lot value such as a date or
                // number, fails the whole reply, and none of its lots are applied.
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error processing tax lot status response", e);
                response.Status = ResponseStatusCode.FAILURE;
                response.Response = false;
                asyncContext.Request.InvokeComplete(response); 
            }
        }

        /// <summary>
        /// Handles the error
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void HandleTaxLotStatusExceptionAsync(BaseHttpService.HttpServiceContext<OrderRequest, ResponseWrapper<bool>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error retrieving tax lots status");
            // A transport error leaves the order's existing tax lots as they were and reports
            // FAILURE with Response false.
            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = ResponseStatusCode.FAILURE, Response = false});
        }

    }

}
