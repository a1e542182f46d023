using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class OrderService
    {
        /// <summary>
        /// Merges a parsed reply into the order cache (runs on the UI thread, posted by
        /// ProcessOrderXML): a full orders reply first drops the account's ghost orders; a known order
        /// takes the new values (a currency-exchange reply only its exchange fields); a new order
        /// is added to the list and the lookup together.
        /// </summary>
        private void Callback(RequestType requestType, IEnumerable<OrderStatus> orders, string accountNumber)
        {
            var orderList = orders.ToList();
            RemoveGhostOrders(requestType, orderList, accountNumber);
            lock (this)
            {
                foreach (var order in orderList.Where(o => !string.IsNullOrEmpty(o.OrderNumber)))
                {
                    OrderStatus cachedOrder;
                    if (_ordersDictionary.TryGetValue(GetOrderStatusKey(order.AccountNumber, order.OrderNumber), out cachedOrder) && _ordersList.Contains(cachedOrder))
                    {
                        if (requestType == RequestType.CurrencyExchange)
                        {
                            cachedOrder.UpdateCurrencyExchangeFields(order);
                        }
                        else
                        {
                            cachedOrder.UpdateOrderDetails(order);
                        }
                    }
                    else if (requestType != RequestType.CurrencyExchange)
                    {
                        _ordersDictionary[GetOrderStatusKey(order.AccountNumber, order.OrderNumber)] = order;
                        _ordersList.Add(order);
                    }
                }
            }
        }
    }
}
