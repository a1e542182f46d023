/*
 * Builds a readable sentence for an equity trade. The first step picks a template by order type
 * and fills it with the action, the quantity and the order-type values. The second step appends
 * the trade condition to every order type except Market. Any field not filled in yet appears as a
 * bracketed placeholder such as "[Qty]" or "[Limit Price]", so a partly entered trade still gets a
 * description. Prices go through the base class FormatPrice and percent amounts through
 * FormatPercent.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public class EquityTradeDescriptionBuilder : BaseDescriptionBuilder, IDescriptionBuilder
    {

        #region Constants 

        private const string NoOrderTypeSelectedEquity = "{0} {1} at [Order Type]";
        private const string AllMarketOrdersEquity = "{0} {1} at Market";
        private const string AllLimitOrdersEquity = "{0} {1} Limit at {2}";
        private const string AllStopOrdersEquity = "{0} {1} Stop at {2}";
        private const string AllStopLimitOrdersEquity = "{0} {1} Stop at {2} Limit at {3}";
        private const string AllTrailingStopLossEquity = "{0} {1} Trailing Stop Loss Trail of {2} {3}";
        private const string AllTrailingLimitEquity = "{0} {1} Trailing Stop Limit Trail of {2} {3}";
        #endregion

        #region IDescriptionBuilder Members

        public string Build(Trade trade, Quote quote)
        {
            var description = string.Empty;
            
            // Missing action and quantity become placeholders up front, so every template below
            // always gets both arguments.
            var action = trade.TradeAction == null ? "[Action]" : trade.TradeAction.Description;
            var quantity = trade.Quantity.HasValue ? trade.Quantity.Value.ToString() : "[Qty]";

            // The null check comes first so that reading OrderType.Key never happens on a null
            // order type; a key that matches none of the branches leaves description empty before
            // the condition step.
            if (trade.OrderType == null || trade.OrderType.Key == Trade.OrderTypes.None)
            {
                // No order type selected
                description = string.Format(NoOrderTypeSelectedEquity, action, quantity);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.Market)
            {
                // Market order (simple case)
                description = string.Format(AllMarketOrdersEquity, action, quantity);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.Limit)
            {
                // Limit order (Limit price required)
                var limit = string.IsNullOrWhiteSpace(trade.LimitStopPrice)
                    ? "[Limit Price]"
                    : this.FormatPrice(trade.LimitStopPrice);
                // Limit and Stop Loss orders both read LimitStopPrice; only Stop Limit reads
                // StopPrice, for its separate stop value.
                description = string.Format(AllLimitOrdersEquity, action, quantity, limit);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.StopLoss)
            {
                // Stop Loss order (stop price required)
                var stop = string.IsNullOrWhiteSpace(trade.LimitStopPrice)
                    ? "[Stop Price]"
                    : this.FormatPrice(trade.LimitStopPrice);
                description = string.Format(AllStopOrdersEquity, action, quantity, stop);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.StopLimit)
            {
                //Stop Limit order
                var stop = string.IsNullOrWhiteSpace(trade.StopPrice)
                    ? "[Stop Price]"
                    : this.FormatPrice(trade.StopPrice);
                var limit = string.IsNullOrWhiteSpace(trade.LimitStopPrice)
                    ? "[Limit Price]"
                    : this.FormatPrice(trade.LimitStopPrice);
                description = string.Format(AllStopLimitOrdersEquity, action, quantity, stop, limit);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.TrailingStopDollar)
            {
                // Trailing stop Loss order
                var amount = string.IsNullOrWhiteSpace(trade.Amount) ? "[Trail Amt]" : this.FormatPrice(trade.Amount);
                // A missing based-on value gets its own placeholder, while the trail amount's
                // placeholder comes from a blank Amount string.
                var baseOn = trade.BasedOn == null ? "[Based On]" : trade.BasedOn.Description;
                
                description = string.Format(AllTrailingStopLossEquity, action, quantity, amount, baseOn);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.TrailingStopPercent)
            {
                // Trailing stop Loss order
                var amount = string.IsNullOrWhiteSpace(trade.Amount) ? "[Trail Amt]" : this.FormatPercent(trade.Amount);
                var baseOn = trade.BasedOn == null ? "[Based On]" : trade.BasedOn.Description;
                
                // The percent variant reuses the dollar template; the only difference is that the
                // amount gets a "%" suffix instead of price formatting.
                description = string.Format(AllTrailingStopLossEquity, action, quantity, amount, baseOn);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.TrailingStopLimitDollar)
            {
                // Trailing stop Limit order
                var amount = string.IsNullOrWhiteSpace(trade.Amount) ? "[Trail Amt]" : this.FormatPrice(trade.Amount);
                var baseOn = trade.BasedOn == null ? "[Based On]" : trade.BasedOn.Description;
                
                // The trailing stop limit template has no limit-price slot: {2} is the trail
                // amount and {3} the based-on description, as in the stop-loss case.
                description = string.Format(AllTrailingLimitEquity, action, quantity, amount, baseOn);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.TrailingStopLimitPercent)
            {
                // Trailing stop Limit order
                var amount = string.IsNullOrWhiteSpace(trade.Amount) ? "[Trail Amt]" : this.FormatPercent(trade.Amount);
                var baseOn = trade.BasedOn == null ? "[Based On]" : trade.BasedOn.Description;
                
                description = string.Format(AllTrailingLimitEquity, action, quantity, amount, baseOn);
            }


            // Taken together, these tests append a condition to every order that is not Market,
            // including a trade with no order type. For example, a trade with no action, quantity,
            // order type or condition gives "[Action] [Qty] at [Order Type] [Cond]".
            if (trade.OrderType == null ||
                trade.OrderType.Key == Trade.OrderTypes.None ||
                trade.OrderType.Key != Trade.OrderTypes.Market)
            {
                if (trade.Condition == null)
                {
                    description += " [Cond]";                    
                }
                else
                {
                    // Non-market order, condition
                    var condition = trade.Condition.Description;
                    // A condition keyed None adds nothing visible, but the format below still puts
                    // a space before the empty condition text.
                    if (trade.Condition.Key == Trade.Conditions.None)
                    {
                        condition = string.Empty;
                    }
                    description = string.Format("{0} {1}", description, condition);                    
                }
            }

            return description;
        }

        #endregion
    }
}
