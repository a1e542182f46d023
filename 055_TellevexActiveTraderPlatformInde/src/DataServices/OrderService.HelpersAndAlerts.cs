/*
 * Keeps a cached set of order statuses in line with the order list responses and the streaming
 * order and trade alerts for each account, and builds the bodies of cancel requests. Orders are
 * looked up by an account and order number key in _ordersDictionary, or by a scan of _ordersList
 * for orders linked to the alerted number. When no cached copy exists or an alert cannot be
 * applied from its own data, RequestOrder is called to fetch full order details. Other helpers map
 * server flags to conditional trade and security types, and work out cancel times from the
 * session's market close times.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using static Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.ConditionalTrade;
using TradeOperationType = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade.TradeOperationType;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Extensions;
using Tellevex.Kali.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class OrderService : BaseHttpService, IOrderService
    {
        /// <summary>
        /// True when any of the one-cancels-other, one-triggers-other or
        /// one-triggers-one-cancels-other flags is set; plain contingent orders give false.
        /// </summary>
        private bool IsConditionalTradeTypeOrder(OrderStatus order)
        {
            bool isConditionalTradeTypeOrder = false;

            if (order.IsOneCancelsTheOther ||
                order.IsOneTriggersTheOther ||
                order.IsOneTriggersOneCancelsTheOther)
            {
                isConditionalTradeTypeOrder = true;
            }

            return isConditionalTradeTypeOrder;
        }
        /// <summary>
        /// Only full order list responses drive removal, since a cached order missing from a
        /// single-order response does not mean it is gone.
        /// </summary>
        private void RemoveGhostOrders(RequestType requestType, IEnumerable<OrderStatus> orderList, string accountNumber)
        {
            if (requestType == RequestType.Orders && orderList != null && _ordersList != null)
            {
                // The candidates come from a snapshot of _ordersList, so the posted removals below
                // never change the sequence being enumerated here.
                var itemsToRemove = GetItemsToRemove(orderList, accountNumber);
                if (itemsToRemove != null && itemsToRemove.Any())
                {
                    foreach (var item in itemsToRemove)
                    {
                        var cachedItem = item;
                        // Removal is posted to the UI context rather than run inline, because
                        // _ordersList is bound there; each closure captures its own cachedItem.
                        UISync.Post(() =>
                        {
                            lock (this)
                            {
                                _ordersList.Remove(cachedItem);
                            }
                        });
                    }
                    var orderNumbers = itemsToRemove.Select(o => o.OrderNumber);
                    Logger.Info(string.Format("Orders removed from cache for Account= {0}, OrderNumber= {1}", accountNumber, String.Join(",", orderNumbers.ToArray())));
                }
            }
        }

        /// <summary>
        /// Picks cached orders for this account whose order number is absent from the fresh list,
        /// then keeps back any that a fresh order still names as its linked order. For example,
        /// with cached orders 10 and 11 and a response holding only order 12 linked to 11, only 10
        /// is returned.
        /// </summary>
        private IEnumerable<OrderStatus> GetItemsToRemove(IEnumerable<OrderStatus> orderList, string accountNumber)
        {
            // Copying into a List fixes the candidate set, so the deferred filter below runs over
            // this copy and not over the live cache.
            List<OrderStatus> mybeItemsToRemove = new List<OrderStatus>(_ordersList.Where(item => string.Equals(accountNumber, item.AccountNumber)
                         && !orderList.Any(orderNumber => orderNumber.OrderNumber == item.OrderNumber)));

            IEnumerable<OrderStatus> itemsToRemove = mybeItemsToRemove.Where(t => !orderList.Any(order => order.HasLinkedOrder && string.Equals(order.LinkedOrderNumber, t.OrderNumber)));

            return itemsToRemove;
        }

        /// <summary>
        /// Flags are tested in a fixed order (OCO, then OTOCO, OTO, multi-contingent, contingent)
        /// and the first true one wins. If both isOTO and isOTOCO are true, the result is
        /// OneTriggersOneCancelsOther. With all flags false the result is still Contingent.
        /// </summary>
        private ConditionalTradeType GetConditionalTradeType(bool isContingent, bool isMultiContingent, bool isOCO, bool isOTO, bool isOTOCO)
        {
            ConditionalTradeType conditionalTradeType = ConditionalTradeType.Contingent;
            if (isOCO)
            {
                conditionalTradeType = ConditionalTradeType.OneCancelsTheOther;
            }
            else
                if (isOTOCO)
                {
                    conditionalTradeType = ConditionalTradeType.OneTriggersOneCancelsOther;
                }
                else
                    if (isOTO)
                    {
                        conditionalTradeType = ConditionalTradeType.OneTriggersTheOther;
                    }
                    else
                        if (isMultiContingent)
                        {
                            conditionalTradeType = ConditionalTradeType.MultiContingent;
                        }
                        else
                            if (isContingent)
                            {
                                conditionalTradeType = ConditionalTradeType.Contingent;
                            }
            return conditionalTradeType;
        }

        /// <summary>
        /// The first true flag wins in the order mutual fund, option, currency exchange, fixed
        /// income, international. Fixed income is tested before international, unlike the parameter
        /// order. When no flag is set the order is treated as Equity.
        /// </summary>
        private SecurityType GetSecurityType(bool isMFOrder, bool isOptionOrder, bool isCurrencyExchange, bool isInternationalOrder, bool isFixedIncome)
        {
            SecurityType securityType = SecurityType.Equity;
            if (isMFOrder)
            {
                securityType = SecurityType.MutualFund;
            }
            else
                if (isOptionOrder)
                {
                    securityType = SecurityType.Option;
                }
                else
                    if (isCurrencyExchange)
                    {
                        securityType = SecurityType.ForeignExchange;
                    }
                    else
                        if (isFixedIncome)
                        {
                            securityType = SecurityType.Bond;
                        }
                        else
                            if (isInternationalOrder)
                            {
                                securityType = SecurityType.InternationalEquity;
                            }
            return securityType;
        }

        /// <summary>
        /// Returns null for a blank string or for text that does not match the pattern. A parse
        /// failure is logged and swallowed, so callers must treat null as unknown.
        /// </summary>
        private DateTime? GetDateTime(string timeStamp, string dateTimePattern)
        {
            DateTime? dateTime = null;
            if (!string.IsNullOrWhiteSpace(timeStamp))
            {
                try
                {
                    // A null format provider makes ParseExact use the current culture.
                    dateTime = DateTime.ParseExact(timeStamp, dateTimePattern, null);
                }
                catch (Exception ex)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), "Error processing order details response - getOptionExpirationDate", ex);
                }
            }
            return dateTime;
        }

        /// <summary>
        /// Gives the time an order will be cancelled. When an expiration time is present, its time
        /// of day is put on a chosen date. Otherwise only a "Day" time in force is adjusted, to a
        /// market close time. Any other case returns cancelDateTime unchanged, and so does an
        /// expiration time that fails to parse.
        /// </summary>
        private DateTime GetCancelDateTime(DateTime cancelDateTime, DateTime mostRecentDate, string expTime, string tif)
        {
            if (!string.IsNullOrWhiteSpace(expTime))
            {
                try
                {
                    // Only the time of day of the parsed value is used below; its date part is
                    // discarded.
                    DateTime? expirationDate = DateTime.ParseExact(expTime, DateTimePattern, null);
                    if (expirationDate != null)
                    {
                        var expirationDateTime = expirationDate.Value;
                        // A known most recent date overrides the passed cancel date, so that
                        // date's day gets the expiration time.
                        if (mostRecentDate != System.DateTime.MinValue)
                        {
                            cancelDateTime = mostRecentDate;
                        }

                        // With no date to build on, the expiration time is put on today's market
                        // close day if that close is still ahead, else on the next trading day.
                        // For example, an expTime of 16:00:00 after today's close yields the next
                        // trading day at 16:00:00.
                        if (cancelDateTime == System.DateTime.MinValue)
                        {
                            var marketCloseDate = SessionModel.Value.GetMarketCloseDateTime();
                            if (marketCloseDate != null && marketCloseDate.Value > CurrentDate)
                            {
                                var date = marketCloseDate.Value;
                                cancelDateTime = new DateTime(date.Year, date.Month, date.Day, expirationDateTime.Hour, expirationDateTime.Minute,
                                    expirationDateTime.Second);
                            }
                            else
                            {
                                var date = GetNextTradingDay().Date;
                                cancelDateTime = new DateTime(date.Year, date.Month, date.Day, expirationDateTime.Hour, expirationDateTime.Minute,
                                    expirationDateTime.Second);                           
                            }              
                        }
                        else
                        {
                            // A known cancel date keeps its day and takes the expiration hour,
                            // minute and second; milliseconds become zero.
                            cancelDateTime = new DateTime(cancelDateTime.Year, cancelDateTime.Month, cancelDateTime.Day, expirationDateTime.Hour, expirationDateTime.Minute,
                                expirationDateTime.Second);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), "Error processing order details response - getOptionExpirationDate", ex);
                }
            }
            else if ("Day".Equals(tif))
            {
                var cachedMarketCloseDate = SessionModel.Value.GetMarketCloseDateTime();
                // When the session has no close time cached for today, the next trading day's
                // close is used instead.
                DateTime marketCloseDate = cachedMarketCloseDate != null ? cachedMarketCloseDate.Value : GetNextTradingDay();

                if (cancelDateTime == System.DateTime.MinValue)
                {
                    cancelDateTime = marketCloseDate;
                    // A close that has already passed is moved forward to the next trading day's
                    // close.
                    if (cancelDateTime < CurrentDate)
                    {
                        cancelDateTime = GetNextTradingDay();
                    }
                }
                else
                {
                    // An existing cancel date is snapped to the market close of its own day; a day
                    // with no session close leaves it unchanged.
                    var tradingDay = SessionModel.Value.GetMarketCloseDateTime(cancelDateTime);

                    if (tradingDay != null)
                    {
                        cancelDateTime = tradingDay.Value;
                    }
                }
            }

            return cancelDateTime;
        }

        /// <summary>
        /// Walks forward one calendar day at a time from the day after CurrentDate, until the
        /// session reports a market close for that day. The result is that close time, not
        /// midnight. For example, if the next two days have no close, the third day's close is
        /// returned. The loop has no upper bound and relies on the session eventually returning a
        /// close.
        /// </summary>
        private DateTime GetNextTradingDay()
        {
            DateTime? marketCloseDate;
            DateTime? startingDate = CurrentDate.AddDays(1);
            do
            {
                marketCloseDate = SessionModel.Value.GetMarketCloseDateTime(startingDate);
                startingDate = startingDate.Value.AddDays(1);
            }
            while (marketCloseDate == null);

            return marketCloseDate.Value;
        }

        /// <summary>
        /// A null or empty account number counts the orders of all accounts.
        /// </summary>
        private int GetAccountOrderCount(string accountNumber)
        {
            if (string.IsNullOrEmpty(accountNumber))
            {
                return _readOnlyOrdersList.Count;
            }
            else
            {
                return _readOnlyOrdersList.Where(order => order.AccountNumber.Equals(accountNumber)).ToList().Count;
            }
        }

        /// <summary>
        /// Builds the _ordersDictionary key by joining with an underscore: account "A1" and order
        /// "77" give "A1_77".
        /// </summary>
        private string GetOrderStatusKey(string accountNumber, string orderNumber)
        {
            return accountNumber + "_" + orderNumber;
        }

        /// <summary>
        /// Returns null when the key is absent, since TryGetValue leaves the out value at its
        /// default on a miss.
        /// </summary>
        private OrderStatus GetOrderStatus(string accountNumber, string orderNumber)
        {
            OrderStatus retVal = null;
            string key = GetOrderStatusKey(accountNumber, orderNumber);
            _ordersDictionary.TryGetValue(key, out retVal);
            return retVal;
        }

        /// <summary>
        /// Finds the first cached order in the account whose LinkedOrderNumber is the given number.
        /// It is used to route executions reported under a linked order number to the order that
        /// owns them.
        /// </summary>
        private OrderStatus GetOrderStatusByAutoFXOrder(string accountNumber, string orderNumber)
        {
            return _ordersList.Where(order => order.AccountNumber.Equals(accountNumber) && !string.IsNullOrEmpty(order.LinkedOrderNumber) && order.LinkedOrderNumber.Equals(orderNumber)).FirstOrDefault();
        }

        /// <summary>
        /// CancelOrderRequestPart is filled once per order with its zero-based index, order number
        /// and account number. The joined parts then go into CancelOrderRequestTemplate with the
        /// product code, request indicator and order count. For two orders the parts are indexed
        /// "0" and "1" and the count is 2. The result is an empty string when there are no orders
        /// or formatting throws.
        /// </summary>
        private string GetRequestTemplate(CancelOrderRequest cancelOrderRequest)
        {
            StringBuilder stringBuilder = null;
            string requestBody = string.Empty;
            try
            {
                if (cancelOrderRequest.Orders != null && cancelOrderRequest.Orders.Count > 0)
                {
                    stringBuilder = new StringBuilder();
                    for (int i = 0; i < cancelOrderRequest.Orders.Count; i++)
                    {
                        stringBuilder.Append(string.Format(CancelOrderRequestPart, i.ToString(), cancelOrderRequest.Orders[i].OrderNumber, cancelOrderRequest.Orders[i].AccountNumber));
                    }
                    requestBody = string.Format(CancelOrderRequestTemplate, SessionModel.Value.MauiProductCode, GetRequestIndicator(cancelOrderRequest), cancelOrderRequest.Orders.Count, stringBuilder.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.Error(MethodBase.GetCurrentMethod(), "Error creating request template", ex);
                requestBody = string.Empty;
            }
            return requestBody;
        }

        /// <summary>
        /// Sell cancels give "1" when IsSOP is set without IsSOC, "S" when both are set, and "N"
        /// otherwise. Buy cancels give "C" when IsSOC is set and "P" otherwise. Any other operation
        /// keeps "N".
        /// </summary>
        private string GetRequestIndicator(CancelOrderRequest cancelOrderRequest)
        {
            string requestIndicator = "N";
            switch (cancelOrderRequest.CancelOperation)
            {
                case TradeOperationType.Sell:
                    requestIndicator = ((cancelOrderRequest.IsSOP && !cancelOrderRequest.IsSOC) ? "1" : ((cancelOrderRequest.IsSOP && cancelOrderRequest.IsSOC) ? "S" : "N"));
                    break;
                case TradeOperationType.Buy:
                    requestIndicator = (cancelOrderRequest.IsSOC ? "C" : "P");
                    break;
            }
            return requestIndicator;
        }

        /// <summary>
        /// Sets the local status of an order after a cancel and, for some conditional orders, of
        /// its secondary order too. A trailing stop order that ends on "6", whether just set or
        /// already there, is moved on to "7". For example, a trailing stop with status "2" goes to
        /// "6" and then to "7".
        /// </summary>
        private void UpdateCancelledOrderStatus(OrderStatus orderStatus)
        {
            if (orderStatus != null)
            {
                OrderStatus secondaryOrderStatus = null;
                // A secondary order is only looked up for a primary conditional order that is not
                // one-triggers-one-cancels-other. A blank secondary number leaves it null.
                if (orderStatus.IsPrimaryConditionalOrder && !orderStatus.IsOneTriggersOneCancelsTheOther)
                {
                    string secondaryOrderNumber = orderStatus.SecondaryConditionalOrderNumber;
                    if (!string.IsNullOrEmpty(secondaryOrderNumber))
                    {
                        secondaryOrderStatus = GetOrderStatus(orderStatus.AccountNumber, secondaryOrderNumber);
                    }
                }

                if ("3".Equals(orderStatus.Status) || "2".Equals(orderStatus.Status))
                {
                    orderStatus.Status = "6";
                    // For one-cancels-other orders the secondary order's status is left alone.
                    if (secondaryOrderStatus != null && !orderStatus.IsOneCancelsTheOther)
                    {
                        secondaryOrderStatus.Status = "7";
                    }
                }
                else
                    if ("4".Equals(orderStatus.Status))
                    {
                        orderStatus.Status = "0";
                        if (secondaryOrderStatus != null && !orderStatus.IsOneCancelsTheOther)
                        {
                            secondaryOrderStatus.Status = "7";
                        }
                    }


                if (orderStatus.IsTrailingStopOrderType && "6".Equals(orderStatus.Status))
                {
                    orderStatus.Status = "7";
                }
            }
        }

        /// <summary>
        /// Fetches details only for trades whose order is not cached yet; known orders are left to
        /// the alert handlers.
        /// </summary>
        public void OnTradeComplete(Trade trade)
        {
            if (GetOrderStatus(trade.AccountData.Number, trade.OrderNumber) == null)
            {
                RequestOrder(trade.AccountData.Number, trade.OrderNumber, string.Empty, null, false);
            }
        }

        /// <summary>
        /// Reacts only to present order alerts that carry an account item. An uncached order is
        /// fetched by number. A cached conditional order with status "6" or "2" is fetched again to
        /// refresh it. An order found only through its linked number causes no request.
        /// </summary>
        private void OnProcessOrderAlert(Alert alert)
        {
            Logger.Info(MethodBase.GetCurrentMethod(), string.Format("Account= {0}, OrderNumber= {1}", alert.AccountNumber, alert.OrderAlertData.OrderNumber));
            // check alert type
            if (alert.AlertType != AlertTypes.PresentOrder)
            {
                return;
            }
            if (alert.AccountItem != null)
            {
                // Without an order number the alert cannot be matched, so the whole account's
                // orders are requested instead.
                if (string.IsNullOrWhiteSpace(alert.OrderAlertData.OrderNumber))
                {
                    // wrong alert
                    RequestAllOrdersInAccount(alert.AccountNumber);
                    return;
                }
                OrderStatus orderStatus = GetOrderStatus(alert.AccountNumber, alert.OrderAlertData.OrderNumber);
                OrderStatus orderStatusByAutofx = GetOrderStatusByAutoFXOrder(alert.AccountNumber, alert.OrderAlertData.OrderNumber);
                if (orderStatus == null && orderStatusByAutofx == null)
                {
                    Logger.Info(MethodBase.GetCurrentMethod(), "Calling RequestOrder to make order details call");
                    // The second identifier from the alert is passed along here. The conditional
                    // refresh below passes an empty string in its place.
                    RequestOrder(alert.AccountNumber, alert.OrderAlertData.OrderNumber, alert.OrderAlertData.FBSIOrderNumber, null, false);
                    return;
                }
                else
                    if (orderStatus != null)
                    {
                        if (orderStatus.IsConditionalOrder)
                        {
                            if ("6".Equals(orderStatus.Status) || "2".Equals(orderStatus.Status))
                            {
                                RequestOrder(alert.AccountNumber, alert.OrderAlertData.OrderNumber, string.Empty, null, false);
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Applies a trade alert to the matching local order. The order is found by its own key
        /// first, then by its linked order number, then by a scan of _ordersList. If all three
        /// fail, details are fetched and the alert is applied in the callback once the order
        /// arrives.
        /// </summary>
        private void OnProcessTradeAlert(Alert alert)
        {
            // check alert type
            if (alert.AlertType != AlertTypes.Trade)
            {
                return;
            }

            // "EXFI" messages are not applied to a single order; the whole account is reloaded.
            if ("EXFI".Equals(alert.MessageType))
            {
                RequestAllOrdersInAccount(alert.AccountNumber);
                return;
            }

            OrderStatus orderStatus = GetOrderStatus(alert.AccountNumber, alert.OrderAlertData.OrderNumber);
            OrderStatus orderStatusByAutofx = GetOrderStatusByAutoFXOrder(alert.AccountNumber, alert.OrderAlertData.OrderNumber);

            // Find our local copy of order status (based on Account number and order number)
            if (orderStatus != null)
            {
                ProcessTradeAlert(alert, orderStatus);
            }
            else if (orderStatusByAutofx != null)
            {
                // The alerted number matched another order's linked order number, so the
                // executions are added to that owning order.
                AddAutoFxExecutionsToOrder(orderStatusByAutofx, alert);
            }
            else
            {
                //if we don't have a local copy, look it up in the order list by account and order number
                OrderStatus orderByLinkedOrder = null;
                if (_ordersList != null)
                {
                    // A scan of the list by account and order number, for an order present in
                    // _ordersList but missing from the dictionary.
                    orderByLinkedOrder = _ordersList.Where(order => order.AccountNumber.Equals(alert.AccountNumber) && order.OrderNumber.Equals(alert.OrderAlertData.OrderNumber)).FirstOrDefault();
                }
                if (orderByLinkedOrder == null)
                {
                    // we don't have even a parent one - do order details request
                    RequestOrder(alert.AccountNumber, alert.OrderAlertData.OrderNumber, alert.OrderAlertData.FBSIOrderNumber, new Action<OrderStatus>(order =>
                    {
                        // The fetched order is checked again, because the alerted number may turn
                        // out to be this order's linked order rather than its own.
                        if (order.HasLinkedOrder && order.LinkedOrderNumber.Equals(alert.OrderAlertData.OrderNumber))
                        {
                            AddAutoFxExecutionsToOrder(order, alert);
                        }
                        else
                        {
                            ProcessTradeAlert(alert, order);
                        }
                    }), false);
                }
                else
                {
                    if (orderByLinkedOrder.HasLinkedOrder && orderByLinkedOrder.LinkedOrderNumber.Equals(alert.OrderAlertData.OrderNumber))
                    {
                        AddAutoFxExecutionsToOrder(orderStatusByAutofx, alert);
                    }
                    else
                    {
                        ProcessTradeAlert(alert, orderByLinkedOrder);
                    }
                }
            }

        }

        /// <summary>
        /// Applies the alert's data directly when the alert says no full request is needed, and
        /// otherwise fetches order details again. Within the "MFCEX" path, quantity, status and
        /// average price are only changed when the alert's execution sequence number equals the
        /// order's latest. A mismatch changes nothing further.
        /// </summary>
        private void ProcessTradeAlert(Alert alert, OrderStatus orderStatus)
        {
            _logger.Debug("OrderService : ProcessTradeAlert alert.AlertType=" + alert.AlertType);
            OrderStatus orderToProcess = orderStatus;
            if (alert.OrderAlertData.IsFullRequestRequired == false)
            {
                if ("MFCEX".Equals(alert.MessageType))
                {
                    #region executions request

                    // An "EF" action only carries quantity and status, so they are copied and no
                    // sequence check is done.
                    if ("EF".Equals(alert.OrderAlertData.OrderAction))
                    {
                        orderToProcess.ExecutedQuantity = Convert.ToDouble(alert.OrderAlertData.ExecutedQuantity);
                        orderToProcess.Status = alert.OrderAlertData.OrderStatusRaw;
                        return;
                    }
                    else
                        if (OrderConstants.OrdersWithExecutions.Contains(alert.OrderAlertData.OrderStatusRaw))
                        {
                            // may be executions is valid status
                            AddExecution(orderToProcess, alert);
                            // for multi leg orders we should store status on leg level
                            if (orderStatus.IsComplexOption)
                            {
                                // Multi-leg orders keep status on the leg matching the alert
                                // symbol; if no leg matches, the alert is not applied further.
                                orderToProcess = orderStatus.MultiLegOptionOrderLegs.Where(mloLeg => mloLeg.Symbol.Equals(alert.Symbol)).FirstOrDefault();
                                // For a complex option order, the later updates apply to the leg
                                // whose symbol matches the alert. With no matching leg the alert
                                // is dropped after the execution is added.
                                if (orderToProcess == null)
                                {
                                    return;
                                }
                            }
                        }
                    #endregion

                    // make determination about necessity of order details call
                    var latestExecutionSequenceNumber = orderToProcess.LatestExecutionSequenceNumber;

                    if (alert.OrderAlertData.ExecutionSequenceNumber == latestExecutionSequenceNumber)
                    {
                        if ("1".Equals(alert.OrderAlertData.OrderStatusRaw))
                        {
                            // A positive average price from the alert is taken as is, together
                            // with quantity and status.
                            if (alert.OrderAlertData.AveragePrice > 0)
                            {
                                orderToProcess.AveragePrice = Convert.ToDouble(alert.OrderAlertData.AveragePrice);
                                orderToProcess.ExecutedQuantity = Convert.ToDouble(alert.OrderAlertData.ExecutedQuantity);
                                orderToProcess.Status = alert.OrderAlertData.OrderStatusRaw;
                            }
                            else
                            {
                                // With no average price, a first execution's price stands in as
                                // the average. For example, sequence 1 at price 10.5 sets
                                // AveragePrice to 10.5. Later sequences cannot be averaged
                                // locally, so full details are requested.
                                if (alert.OrderAlertData.ExecutionSequenceNumber == 1)
                                {
                                    orderToProcess.AveragePrice = Convert.ToDouble(alert.OrderAlertData.ExecutionPrice);
                                    orderToProcess.ExecutedQuantity = Convert.ToDouble(alert.OrderAlertData.ExecutedQuantity);
                                    orderToProcess.Status = alert.OrderAlertData.OrderStatusRaw;
                                }
                                else
                                {
                                    // call order details
                                    RequestOrder(alert.AccountNumber, alert.OrderAlertData.OrderNumber, alert.OrderAlertData.FBSIOrderNumber, null, false);
                                }
                            }
                        }
                        else
                        {
                            // For statuses other than "1", only quantity and status are taken from
                            // the alert; the average price is left as it was.
                            orderToProcess.ExecutedQuantity = Convert.ToDouble(alert.OrderAlertData.ExecutedQuantity);
                            orderToProcess.Status = alert.OrderAlertData.OrderStatusRaw;
                        }
                    }
                }
                else if ("CXL01".Equals(alert.MessageType))
                {
                    // A "CXL01" message copies the raw status and cancel date onto the order.
                    // Other message types are ignored on this path.
                    orderToProcess.Status = alert.OrderAlertData.OrderStatusRaw;
                    orderToProcess.CancelDate = alert.OrderAlertData.CancelDate;
                }
            }
            else
            {
                // call for order details
                var isComplexOption = orderStatus != null && orderStatus.IsComplexOption;
                // Clearing ExecutionsDownloaded marks the order's executions as needing to be
                // loaded again with the fresh details. The complex option flag is passed to
                // RequestOrder.
                orderStatus.ExecutionsDownloaded = false;
                RequestOrder(alert.AccountNumber, alert.OrderAlertData.OrderNumber, alert.OrderAlertData.FBSIOrderNumber, null, isComplexOption);
            }
        }
    }
}
