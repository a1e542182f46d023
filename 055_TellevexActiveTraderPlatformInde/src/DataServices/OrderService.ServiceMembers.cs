/*
 * Requests order data from the service and merges fills from order alerts into cached OrderStatus
 * objects. RequestOrder sends a forced detail request and records the order number in
 * _requestsOutOrderNumList while it is in flight. When the reply arrives, it looks the order up
 * locally, first as a plain order and then as an AutoFX order. If neither is found, it falls back
 * to a status request for the whole account. AddExecution and AddAutoFxExecutionsToOrder build an
 * OrderExecution from an Alert, then post the list update to the UI thread under a lock on the
 * service, skipping duplicates. Initialize may send an initial status request, and Subscribe
 * clears _ordersList and _ordersDictionary on logout or close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using Abstractions;

    public partial class OrderService : BaseHttpService, IOrderService,
        IService<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>,
        IService<OrderRequest, ResponseWrapper<bool>>,
        IService<CancelOrderRequest, ResponseWrapper<bool>>,
        IInitializeDataService, IInitialize, IMessagingListener
    {
        #region IOrderService Members

        /// <summary>
        /// Requests the order.
        /// </summary>
        /// <param name="accountNumber">The account number.</param>
        /// <param name="orderNumber">The order number.</param>
        /// <param name="valdezaOrderNumber">The VALDEZA order number.</param>
        /// <param name="requestComplete">The request complete.</param>
        /// <param name="needExecution">if set to <c>true</c> [need execution].</param>
        public void RequestOrder(string accountNumber,
                                 string orderNumber,
                                 string valdezaOrderNumber,
                                 Action<OrderStatus> requestComplete,
                                 bool needExecution = false)
        {
            _logger.Debug("OrderService : RequestOrder accountNumber=" + accountNumber + " orderNumber=" + orderNumber +
                          " valdezaOrderNumber=" + valdezaOrderNumber + " needExecution=" + needExecution);

            var request = new OrderRequest();

            request.OrderRequestType = RequestType.OrderDetails;
            request.AccountNumber = accountNumber;
            request.OrderNumber = orderNumber;
            request.NeedExecution = needExecution;
            request.IsForceUpdate = true;

            // The FBSI number is attached only when one is given and no request for the same order
            // number is still outstanding. For example, a first call with "V1" sends it, but a
            // second call for that order before the first reply arrives goes without it.
            if (!string.IsNullOrEmpty(valdezaOrderNumber) && !_requestsOutOrderNumList.Contains(orderNumber))
            {
                request.FBSIOrderNumber = valdezaOrderNumber;
            }

            // The Contains check keeps at most one entry per order number, however many calls
            // overlap.
            if (!_requestsOutOrderNumList.Contains(orderNumber))
            {
                _requestsOutOrderNumList.Add(orderNumber);
            }

            // The bool-result request type is used here, and the callback ignores its result. It
            // rereads the local cache instead, so the outcome depends on what the response
            // handling stored.
            new Request<OrderRequest, ResponseWrapper<bool>>(request, result =>
                {
                    // The entry is removed on every reply, whatever was found. This lets a later
                    // call for the same order attach the FBSI number again.
                    if (_requestsOutOrderNumList.Contains(orderNumber))
                    {
                        _requestsOutOrderNumList.Remove(orderNumber);
                    }

                    // Both lookups run before either result is checked. If both find something,
                    // the plain order wins.
                    var ordStatus = GetOrderStatus(request.AccountNumber, request.OrderNumber);
                    var ordStatusFX = GetOrderStatusByAutoFXOrder(request.AccountNumber, request.OrderNumber);
                    if (ordStatus != null)
                    {
                        if (requestComplete != null)
                            requestComplete.Invoke(ordStatus);
                    }
                    else if (ordStatusFX != null)
                    {
                        if (requestComplete != null)
                            requestComplete.Invoke(ordStatusFX);
                    }
                    else
                    {
                        // In this branch requestComplete is never invoked. The caller gets no
                        // callback, and only the account-wide refresh is triggered.
                        Logger.Info(MethodBase.GetCurrentMethod(), "In RequestOrder callback, before making summary call");
                        RequestAllOrdersInAccount(request.AccountNumber);
                    }
                }).Invoke(this);
        }

        /// <summary>
        /// Adds the AutoFX execution to order.
        /// </summary>
        /// <param name="orderStatus">The order status.</param>
        /// <param name="alert">The alert.</param>
        private void AddAutoFxExecutionsToOrder(OrderStatus orderStatus, Alert alert)
        {
            // The date comes from the alert's displayed date and the time of day from the
            // execution time, down to milliseconds. For example, a displayed date of 5 March with
            // an execution time of 14:02:07.250 gives 5 March 14:02:07.250.
            var execution = new OrderExecution()
            {
                ExecutionDateTime = new DateTime(alert.DisplayedDateTime.Year,
                                                     alert.DisplayedDateTime.Month,
                                                     alert.DisplayedDateTime.Day,
                                                     alert.OrderAlertData.ExecutionTime.Hour,
                                                     alert.OrderAlertData.ExecutionTime.Minute,
                                                     alert.OrderAlertData.ExecutionTime.Second,
                                                     alert.OrderAlertData.ExecutionTime.Millisecond),
                Symbol = alert.Symbol,
                FromCurrencyCode = alert.OrderAlertData.FromCurrency,
                FromCurrencyUnicode = orderStatus.FromCurrencyUnicode,
                ToCurrencyCode = alert.OrderAlertData.ToCurrency,
                ToCurrencyUnicode = orderStatus.ToCurrencyUnicode,
                ExchangeRate = Convert.ToDouble(alert.OrderAlertData.ExchangeRate),
                ExchangeFrom = Convert.ToDouble(alert.OrderAlertData.FromQuantity),
                ExchangeTo = Convert.ToDouble(alert.OrderAlertData.ToQuantity),
                PriceCurrencyCode = orderStatus.PriceCurrencyCode
            };

            // The quantities are set immediately on the calling thread as strings. The execution
            // list itself is only updated later, when the UI thread runs the posted action.
            orderStatus.FromQuantity = alert.OrderAlertData.FromQuantity.ToString();
            orderStatus.ToQuantity = alert.OrderAlertData.ToQuantity.ToString();

            // Post queues the work and returns, so AutoFXExecutions may not yet contain this
            // execution when the method returns.
            UISync.Post(() =>
            {
                lock (this)
                {
                    var foundExec = false;
                    // foundExec is reset on each pass, but the break leaves on the first match. It
                    // therefore ends true exactly when some existing execution compares equal.
                    foreach (var ex in orderStatus.AutoFXExecutions)
                    {
                        foundExec = false;
                        if (OrderExecution.Compare(ex, execution))
                        {
                            foundExec = true;
                            break;
                        }
                    }
                    if (!foundExec)
                    {
                        orderStatus.AutoFXExecutions.Add(execution);
                    }

                    // The flag becomes true as soon as at least one AutoFX execution is stored.
                    orderStatus.AutoFXExecutionsDownloaded = orderStatus.AutoFXExecutions.Count > 0;
                }
            });
        }

        /// <summary>
        /// Adds the execution.
        /// </summary>
        /// <param name="orderStatus">The order status.</param>
        /// <param name="alert">The alert.</param>
        private void AddExecution(OrderStatus orderStatus, Alert alert)
        {
            _logger.Debug("OrderService : AddExecution accountNumber=" + orderStatus.AccountNumber + " orderNumber=" + orderStatus.OrderNumber);
            var parent = orderStatus;
            // For a complex option, the fill is attributed to the leg whose symbol matches the
            // alert. If no leg matches, the order itself is used.
            if (orderStatus.IsComplexOption)
            {
                parent = orderStatus.MultiLegOptionOrderLegs.Where(mloLeg => mloLeg.Symbol.Equals(alert.Symbol)).FirstOrDefault() ?? orderStatus;
            }

            // ExecutionCount is taken from the alert's sequence number and serves as the duplicate
            // key below. Price, quantity and currency fields use the leg's values when a leg
            // matched.
            var execution = new OrderExecution()
            {
                ExecutionDateTime = new DateTime(alert.DisplayedDateTime.Year,
                                                     alert.DisplayedDateTime.Month,
                                                     alert.DisplayedDateTime.Day,
                                                     alert.OrderAlertData.ExecutionTime.Hour,
                                                     alert.OrderAlertData.ExecutionTime.Minute,
                                                     alert.OrderAlertData.ExecutionTime.Second,
                                                     alert.OrderAlertData.ExecutionTime.Millisecond),
                Price = Convert.ToDouble(alert.OrderAlertData.ExecutionPrice),
                Quantity = Convert.ToDouble(alert.OrderAlertData.ExecutedShares),
                Total = Convert.ToDouble(alert.OrderAlertData.Total),
                Symbol = alert.Symbol,
                FromCurrencyCode = alert.OrderAlertData.FromCurrency,
                FromCurrencyUnicode = parent.FromCurrencyUnicode,
                ToCurrencyCode = alert.OrderAlertData.ToCurrency,
                ToCurrencyUnicode = parent.ToCurrencyUnicode,
                ExchangeRate = Convert.ToDouble(alert.OrderAlertData.ExchangeRate),
                ExchangeFrom = Convert.ToDouble(alert.OrderAlertData.FromQuantity),
                ExchangeTo = Convert.ToDouble(alert.OrderAlertData.ToQuantity),
                PriceCurrencyCode = parent.PriceCurrencyCode,
                ExecutionCount = Convert.ToInt32(alert.OrderAlertData.ExecutionSequenceNumber)
            };

            // The latest sequence number only ever rises. If alerts arrive as 3 then 2, it stays
            // at 3.
            if (alert.OrderAlertData.ExecutionSequenceNumber > parent.LatestExecutionSequenceNumber)
            {
                parent.LatestExecutionSequenceNumber = alert.OrderAlertData.ExecutionSequenceNumber;
            }

            // The exchange quantities are written to the order itself, even when the fill was
            // attributed to a leg.
            if (orderStatus.IsCurrencyExchange)
            {
                orderStatus.FromQuantity = alert.OrderAlertData.FromQuantity.ToString();
                orderStatus.ToQuantity = alert.OrderAlertData.ToQuantity.ToString();
            }

            UISync.Post(() =>
            {
                lock (this)
                {
                    var foundExec = false;
                    // Duplicates are detected by ExecutionCount alone. A second alert with the
                    // same sequence number is dropped even if its price or quantity differ.
                    foreach (var ex in orderStatus.Executions)
                    {
                        foundExec = false;
                        if (ex.ExecutionCount == execution.ExecutionCount)
                        {
                            foundExec = true;
                            break;
                        }
                    }
                    if (!foundExec)
                    {
                        // The execution goes into the order's own Executions list, whether parent
                        // is a leg or the order itself.
                        orderStatus.Executions.Add(execution);
                    }

                    //if we have all the executions then we can stop requesting them
                    if (orderStatus.LatestExecutionSequenceNumber == orderStatus.Executions.Count())
                    {
                        // This compares the order's own latest sequence number with the count of
                        // stored executions. For example, a latest number of 3 with executions 1,
                        // 2 and 3 stored sets the flag. Nothing here clears it afterwards.
                        orderStatus.ExecutionsDownloaded = true;
                    }
                }
            });
        }

        /// <summary>
        /// Requests all orders in account.
        /// </summary>
        /// <param name="accountNumber">The account number.</param>
        public void RequestAllOrdersInAccount(string accountNumber)
        {
            // No callback is passed. The returned collection is handled only by the service's
            // collection-result request handling.
            var request = new OrderRequest() { AccountNumber = accountNumber, OrderRequestType = RequestType.OrderStatus, IsForceUpdate = true };
            new Request<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(request).Invoke(this);
        }

        #endregion

        #region IService Members

        public void FinalizeService()
        {
            // Send runs the clear on the UI thread and waits for it to finish, so the list is
            // empty when this returns.
            if (_ordersList != null)
                UISync.Send(() => _ordersList.Clear());
        }

        public bool Initialize(ConfigurationDictionary properties)
        {
            // The initial status request goes out with an empty account number, and only when the
            // session's holiday list has entries. Otherwise nothing is requested.
            var holidays = SessionModel.Value.HolidayList;

            if (holidays != null && holidays.Count > 0)
            {
                var request = new OrderRequest() { AccountNumber = string.Empty, OrderRequestType = RequestType.OrderStatus };
                new Request<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(request).Invoke(this);
            }
            

            // The method returns true whether or not a request was sent, and the properties
            // argument is not read.
            return true;
        }

        public void Subscribe()
        {
            //Message subscribe
            MessagingService<OrderAlertSubject>.Instance.Subscribe(subject =>
            {
                // Order alerts are only logged here. Merging fills happens through AddExecution
                // and AddAutoFxExecutionsToOrder.
                _logger.Info("OrderService: Order alert received");
            });

            MessagingService<ApplicationStateSubject>.Instance.Subscribe(subject =>
            {
                if (subject.Equals(ApplicationStateSubject.LoggedOut) || subject.Equals(ApplicationStateSubject.Closed))
                {
                    // The list is cleared synchronously on the UI thread first. The dictionary is
                    // then cleared on whichever thread delivers the message.
                    UISync.Send(() => _ordersList.Clear());
                    _ordersDictionary.Clear();
                }

            });
        }

        public void Unsubscribe()
        {


        }

        #endregion
    }
}
