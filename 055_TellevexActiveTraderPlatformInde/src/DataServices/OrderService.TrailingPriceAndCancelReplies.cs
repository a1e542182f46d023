/*
 * Handles the XML replies to trailing-price and cancel-order requests, updates the cached order
 * objects that match them, and reports a true or false result through the request's
 * InvokeComplete. Each reply handler reads the parsed XML from the HTTP context and checks the
 * reply status first. Changes to cached orders are posted through UISync rather than made on the
 * calling thread. The two exception handlers complete the request with ERROR without reading any
 * reply. A small helper also turns short holding-period codes into their full words.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Xml.Linq;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.Kali.Common.Util;


    public partial class OrderService : Tellevex.Kali.Common.Abstractions.BaseHttpService, IOrderService
    {
        /// <summary>
        /// Reads the display limit price from the reply and copies it onto the cached order with
        /// the same order number. If no cached order matches, the request is still completed as a
        /// success.
        /// </summary>
        protected void ProcessOrderTrailingPriceAsync(HttpServiceContext<OrderRequest, ResponseWrapper<bool>> asyncContext)
        {
            ResponseWrapper<bool> responseWrapper = new ResponseWrapper<bool>(this._logger);
            string OrderNumber = asyncContext.Request.RequestParams.OrderNumber;
            try
            {
                var response = asyncContext.Context.XmlData;

                // When the status check reports ERROR, the request completes with false and
                // nothing is read from the reply.
                if (responseWrapper.ParseStatus(response, this.OrderStatusNamespace, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.ERROR)
                {
                    responseWrapper.Response = false;
                    asyncContext.Request.InvokeComplete(responseWrapper);
                    return;
                }

                //Get the trailing price value from the service response
                string limitPrice = (from order in response.Descendants(this.DetailsNamespace + OrderTag)
                              select order.GetElemValue(this.OrderStatusNamespace + DisplayLimitPriceTag)).SingleOrDefault();

                //Get existing order
                OrderStatus cachedOrderStatus = this._ordersList.Where(a => a.OrderNumber.Equals(OrderNumber)).SingleOrDefault();

                // By this point limitPrice is null if no order element was found. More than one
                // matching order element, or more than one cached order with this number, makes
                // SingleOrDefault throw, and the catch below turns that into an ERROR result.
                responseWrapper.Response = true;
                responseWrapper.Status = ResponseStatusCode.SUCCESS;

                if (cachedOrderStatus != null)
                {
                    // Completion is called inside the posted action, so the caller sees the
                    // request finish only after LimitPrice has been set.
                    UISync.Post(() =>
                    {
                        cachedOrderStatus.LimitPrice = limitPrice;
                        asyncContext.Request.InvokeComplete(responseWrapper);
                        return;
                    });
                }
                else
                {
                    asyncContext.Request.InvokeComplete(responseWrapper);
                }
            }
            catch (Exception ex)
            {
                // This catches failures from parsing the reply and from the SingleOrDefault
                // lookups above.
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error processing order details/execution response", ex);
                responseWrapper.Status = ResponseStatusCode.ERROR;
                responseWrapper.Response = false;
                asyncContext.Request.InvokeComplete(responseWrapper);
                return;
            }
        }

        /// <summary>
        /// Logs the failure and completes with ERROR and false. No reply data is used here.
        /// </summary>
        protected void HandleOrderTrailingPriceExceptionAsync(HttpServiceContext<OrderRequest, ResponseWrapper<bool>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error retrieving trailing price");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = ResponseStatusCode.ERROR, Response = false });
        }

        /// <summary>
        /// Parses each cancel record in the reply into its order number, account number, response
        /// indicator, error text and a status code, then applies these values to the matching
        /// cached orders.
        /// </summary>
        protected void ProcessCancelOrderResponseAsync(HttpServiceContext<CancelOrderRequest, ResponseWrapper<bool>> asyncContext)
        {
            ResponseWrapper<bool> responseWrapper = new ResponseWrapper<bool>(_logger);

            try
            {
                var response = asyncContext.Context.XmlData;
                // Only a SUCCESS status goes on to read the records. Any other status completes
                // the request with false.
                if (responseWrapper.ParseMauiStatus(response, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.SUCCESS)
                {
                    //Parse status and update order
                    var cachedOrders = from orderRecord in response.Descendants(CancelDataTag)
                                       select new
                                       {
                                           // A record may have no status element, so the element
                                           // is kept as possibly null and checked before each
                                           // read.
                                           orderRecord,
                                           statusElement = orderRecord.Element(TransStatusTag)
                                       }
                                           into recordWithStatus
                                           select new
                                           {
                                               recordWithStatus.orderRecord,
                                               recordWithStatus.statusElement,
                                               errorSeverity = recordWithStatus.statusElement != null ? recordWithStatus.statusElement.GetElemValue(TransErrorSeverityTag) : string.Empty
                                           }
                                               into recordWithSeverity
                                               select new
                                               {
                                                   // A missing status element or an empty severity
                                                   // gives S, "E" gives F, and any other severity
                                                   // value, such as "W", gives W. DataError is empty
                                                   // when there is no status element.
                                                   OrderNumber = recordWithSeverity.orderRecord.GetElemValue(OrderNumTag),
                                                   AccountNumber = recordWithSeverity.orderRecord.GetElemValue(AccountNumTag),
                                                   ResponseIndicator = recordWithSeverity.orderRecord.GetElemValue(ResponseIndTag),
                                                   DataError = recordWithSeverity.statusElement != null ? recordWithSeverity.statusElement.GetElemValue(TransErrorTextTag) : string.Empty,
                                                   Status = string.IsNullOrEmpty(recordWithSeverity.errorSeverity) ? ResponseStatusCode.S : recordWithSeverity.errorSeverity == "E" ? ResponseStatusCode.F : ResponseStatusCode.W
                                               };
                    // ToList runs the deferred query here, inside the try. Any parsing exception
                    // is therefore caught below rather than being thrown later on the UI thread.
                    var orders = cachedOrders.ToList();
                    if (orders != null && orders.Count > 0)
                    {
                        UISync.Post(() =>
                                        {
                                            // Each record is looked up by account and order
                                            // number. A record with no cached order is skipped.
                                            for (int i = 0; i < orders.Count; i++)
                                            {
                                                var order = GetOrderStatus(orders[i].AccountNumber, orders[i].OrderNumber);
                                                if (order != null)
                                                {
                                                    order.StatusMessage = orders[i].DataError;
                                                    order.CancelOrderStatus = orders[i].Status;
                                                    // A record counts as cancelled only when the
                                                    // response indicator is "A" and its severity was not
                                                    // "E". A warning still lets the cancelled status be
                                                    // applied.
                                                    if (orders[i].ResponseIndicator.Equals("A") && order.CancelOrderStatus != ResponseStatusCode.F)
                                                    {
                                                        UpdateCancelledOrderStatus(order);
                                                    }
                                                }
                                            }
                                        });
                    }
                    // The result is true whenever the reply status succeeded, even if some records
                    // failed. The outcome for each record is kept on that cached order's
                    // CancelOrderStatus.
                    responseWrapper.Response = true;
                }
                else
                {
                    responseWrapper.Response = false;
                }

                // This runs right after the Post call, so the request can complete before the
                // posted updates to the cached orders have been applied.
                asyncContext.Request.InvokeComplete(responseWrapper);
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodInfo.GetCurrentMethod(), "Error processing cancel order request", ex);
                responseWrapper.Status = ResponseStatusCode.ERROR;
                responseWrapper.Response = false;
                asyncContext.Request.InvokeComplete(responseWrapper);
                return;
            }
        }

        /// <summary>
        /// Logs the failure and completes the cancel request with ERROR and false.
        /// </summary>
        protected void HandleCancelOrderExceptionAsync(HttpServiceContext<CancelOrderRequest, ResponseWrapper<bool>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error cancelling orders");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = ResponseStatusCode.ERROR, Response = false });
        }

        /// <summary>
        /// Expands the codes "S", "L", "S/L" and "L/S" into words. For example, "S/L" becomes
        /// "Short/Long". Any other value, such as "X" or null, matches no case and is returned
        /// unchanged.
        /// </summary>
        private string GetFullNotationHoldingPeriod(string HoldingPeriod)
        {
            switch (HoldingPeriod)
            {
                case "S":
                    HoldingPeriod = "Short";
                    break;
                case "L":
                    HoldingPeriod = "Long";
                    break;
                case "S/L":
                    HoldingPeriod = "Short/Long";
                    break;
                case "L/S":
                    HoldingPeriod = "Long/Short";
                    break;
            }

            return HoldingPeriod;
        }
    }
}
