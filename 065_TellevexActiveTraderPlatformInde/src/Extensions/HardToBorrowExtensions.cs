/*
 * Estimates the daily financing cost of borrowing a hard-to-borrow security for a trade and stores
 * it on the security's HardToBorrow record.
 */
#region

using System.Runtime.CompilerServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Trade = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade;
#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class HardToBorrowExtensions
    {
        /// <summary>
        /// Returns false and writes nothing when data is missing or the order type is not Market,
        /// Limit or StopLimit.
        /// </summary>
        public static bool CalEstDailyFinancingCost(this Trade tradeItem, Quote quote)
        {

            if (tradeItem.Security == null || tradeItem.Security.HardToBorrow == null || tradeItem.OrderType == null || quote == null)
            {
                return false;
            }
            
            double orderPrice = 0.0;
            long quantity = tradeItem.Quantity.HasValue ? (long)tradeItem.Quantity : 0;

            switch (tradeItem.OrderType.Key)
            {
                case Trade.OrderTypes.Market:
                    orderPrice = quote.LastPrice;
                    break;
                case Trade.OrderTypes.Limit:
                    orderPrice = tradeItem.LimitStopPriceAsDouble;
                    break;
                case Trade.OrderTypes.StopLimit:
                    orderPrice = System.Convert.ToDouble(tradeItem.LimitStopPrice);
                    break;
                default:
                    return false;
            }

            // Interest is treated as an annual percent over a 360-day year: price 50, quantity 100
            // and rate 3.6 give 5000 × 3.6 / 36000 = 0.5. A missing quantity counts as 0, giving a
            // cost of 0.
            tradeItem.Security.HardToBorrow.EstDailyFinancingCost = (orderPrice * quantity) * tradeItem.Security.HardToBorrow.PreviewConfirmInterest / (100 * 360);

            return true;
        }
    }
}
