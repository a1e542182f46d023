/*
 * Extension methods that classify an OrderStatus: whether it counts as a Trade Armor order,
 * whether its status and conditional trade type are supported, and which OrderState it maps to for
 * display.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class TradeArmorOrderStatusExtensions
    {
        /// <summary>
        /// Returns false for every input, including null.
        /// </summary>
        public static bool IsTradeArmorOrder(this OrderStatus order)
        {
            return false;
        }

        /// <summary>
        /// Defines the supported OrderStatus'...
        /// </summary>
        /// <param name="order">Trade Armor Order</param>
        public static bool IsOrderStatusSupported(this OrderStatus order)
        {
            // A null order is treated as unsupported rather than throwing.
            if(order == null)
            {
                return false;
            }

            var supported = false;
            // Six statuses count as supported; any other status falls to the default branch and
            // returns false.
            switch (order.Status)
            {
                case OrderStatus.KaliOrderStatus.PartiallyFilled: // 3
                case OrderStatus.KaliOrderStatus.Filled: // 4
                case OrderStatus.KaliOrderStatus.Canceled: // 84
                case OrderStatus.KaliOrderStatus.Replaced: // 2 (using accept instead)
                case OrderStatus.KaliOrderStatus.Accepted: // 6
                case OrderStatus.KaliOrderStatus.New: // 0
                    supported = true;
                    break;
                default:
                    supported = false;
                    break;
            }
            
            return supported;
        }

        public static bool IsOrderTypeSupported(this OrderStatus status)
        {
            // Expects a non-null status. Non-conditional orders always pass; conditional orders
            // pass only as bracket or simple triggers.
            return !status.IsConditionalOrder ||
                (status.ConditionalTradeType == ConditionalTrade.ConditionalTradeType.BracketTrigger) ||
                (status.ConditionalTradeType == ConditionalTrade.ConditionalTradeType.SimpleTrigger);
        }

        public static OrderState GetOrderState(this OrderStatus orderStatus)
        {
            // Null maps to Placed, the same result as any status not listed below.
            if (orderStatus == null)
            {
                return OrderState.Placed;
            }

            switch (orderStatus.Status)
            {
                // Accepted and Replaced are the only statuses reported as Pending.
                case OrderStatus.KaliOrderStatus.Accepted: // 6
                case OrderStatus.KaliOrderStatus.Replaced:// 2
                    return OrderState.Pending;
                default:
                    return OrderState.Placed;
            }
        }
    }
}
