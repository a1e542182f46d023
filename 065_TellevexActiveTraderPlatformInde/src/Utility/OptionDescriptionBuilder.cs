/*
 * Turns an option Trade and its Quote into the one-line order description shown in the multitrade
 * grid. Build picks a format template from the order type key and fills it with the action, the
 * quantity, the price or trail settings, and the option part that GetOptionDescription builds from
 * the quote. For every order type except Market it then appends the trade condition. Any field not
 * yet set on the trade appears as a bracketed placeholder such as [Qty] or [Limit Price], so a
 * half-filled ticket still yields readable text. Price and percent text come from the FormatPrice
 * and FormatPercent helpers of the base class.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;
    using System.Text;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

    /// <summary>
    /// Class for options descriptions.
    /// </summary>
    public class OptionDescriptionBuilder : BaseDescriptionBuilder, IDescriptionBuilder
    {
        #region const

        /// <summary>
        /// The templates share one argument order: {0} action, {1} quantity, {2} option part, then
        /// {3} price or trail amount and {4} based-on where a template uses them.
        /// </summary>
        private const string NoOrderTypeSelectedOption = "{0} {1} {2} at [Order Type]";
        private const string AllMarketOrdersOption = "{0} {1} {2} at Market";
        private const string AllLimitOrdersOption = "{0} {1} {2} Limit at {3}";
        private const string AllStopOrdersOption = "{0} {1} {2} Stop at {3}";
        private const string AllStopLimitOrdersOption = "{0} {1} {2} Stop at {3}";
        private const string AllTrailingStopLossOption = "{0} {1} {2} Trailing Stop Loss Trail of {3} {4}";
        private const string AllTrailingLimitOption = "{0} {1} {2} Trailing Stop Limit Trail of {3} {4}";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionDescriptionBuilder"/> class.
        /// </summary>
        public OptionDescriptionBuilder()
            : base()
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the trade description of an option order.
        /// </summary>
        /// <param name="trade">The trade.</param>
        /// <param name="quote">The quote.</param>
        /// <returns>A string of the entire trade description to be shown in the multitrade grid.</returns>
        public string Build(Trade trade, Quote quote)
        {
            // Stays empty when the order type key matches none of the branches below; in that case
            // only the condition part is produced.
            string description = string.Empty;
            // Action and quantity fall back to [Action] and [Qty] when unset, before any template
            // is chosen, so every branch gets the same first two arguments.
            string tradeAction = (null != trade.TradeAction) ? trade.TradeAction.Description : "[Action]";
            string tradeQuantity = trade.Quantity.HasValue ? trade.Quantity.Value.ToString() : "[Qty]";

            // A null order type and the SelectOne key are treated alike and both give the [Order
            // Type] template, which has no price slot.
            if (null == trade.OrderType || trade.OrderType.Key == Trade.OrderTypes.SelectOne)
            {
                description = String.Format(NoOrderTypeSelectedOption, tradeAction, tradeQuantity, GetOptionDescription(trade, quote));
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.Market)
            {
                description = String.Format(AllMarketOrdersOption, tradeAction, tradeQuantity, GetOptionDescription(trade, quote));
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.Limit)
            {
                // Limit, stop and stop-limit orders all read the single LimitStopPrice field;
                // null, empty or whitespace-only text counts as unset and shows a placeholder.
                string limitPrice = string.IsNullOrWhiteSpace(trade.LimitStopPrice) ? "[Limit Price]" : FormatPrice(trade.LimitStopPrice);
                description = string.Format(AllLimitOrdersOption, tradeAction, tradeQuantity, GetOptionDescription(trade, quote), limitPrice);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.StopLoss)
            {
                string stopPrice = string.IsNullOrWhiteSpace(trade.LimitStopPrice) ? "[Stop Price]" : FormatPrice(trade.LimitStopPrice);
                description = string.Format(AllStopOrdersOption, tradeAction, tradeQuantity, GetOptionDescription(trade, quote), stopPrice);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.StopLimit)
            {
                string limitPrice = string.IsNullOrWhiteSpace(trade.LimitStopPrice) ? "[Limit Price]" : FormatPrice(trade.LimitStopPrice);
                description = string.Format(AllStopLimitOrdersOption, tradeAction, tradeQuantity, GetOptionDescription(trade, quote), limitPrice);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.TrailingStopDollar)
            {
                // Trailing orders read Amount instead of LimitStopPrice. Dollar variants format it
                // as a price and percent variants as a percent, and each pair shares its template,
                // so only the amount text differs between them.
                string amount = string.IsNullOrWhiteSpace(trade.Amount) ? "[Trail Amt]" : FormatPrice(trade.Amount);
                string basedOn = (null == trade.BasedOn) ? "[Based On]" : trade.BasedOn.Description;
                description = string.Format(AllTrailingStopLossOption, tradeAction, tradeQuantity, GetOptionDescription(trade, quote), amount, basedOn);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.TrailingStopPercent)
            {
                string amount = string.IsNullOrWhiteSpace(trade.Amount) ? "[Trail Amt]" : FormatPercent(trade.Amount);
                string basedOn = (null == trade.BasedOn) ? "[Based On]" : trade.BasedOn.Description;
                description = string.Format(AllTrailingStopLossOption, tradeAction, tradeQuantity, GetOptionDescription(trade, quote), amount, basedOn);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.TrailingStopLimitDollar)
            {
                string amount = string.IsNullOrWhiteSpace(trade.Amount) ? "[Trail Amt]" : FormatPrice(trade.Amount);
                string basedOn = (null == trade.BasedOn) ? "[Based On]" : trade.BasedOn.Description;
                description = string.Format(AllTrailingLimitOption, tradeAction, tradeQuantity, GetOptionDescription(trade, quote), amount, basedOn);
            }
            else if (trade.OrderType.Key == Trade.OrderTypes.TrailingStopLimitPercent)
            {
                string amount = string.IsNullOrWhiteSpace(trade.Amount) ? "[Trail Amt]" : FormatPercent(trade.Amount);
                string basedOn = (null == trade.BasedOn) ? "[Based On]" : trade.BasedOn.Description;
                description = string.Format(AllTrailingLimitOption, tradeAction, tradeQuantity, GetOptionDescription(trade, quote), amount, basedOn);
            }

            // Market just uses the single format
            if (null == trade.OrderType || trade.OrderType.Key == Trade.OrderTypes.SelectOne || trade.OrderType.Key != Trade.OrderTypes.Market)
            {
                // Reached for every order type except Market. A null condition appends " [Cond]";
                // otherwise a space and the condition description are appended, or only the space
                // when the key is None. Example: Sell, quantity 1, Stop with no price and no
                // condition gives "Sell 1 <option part> Stop at [Stop Price] [Cond]".
                if (null == trade.Condition)
                {
                    description += " [Cond]";
                }
                else
                {
                    string tradeCondition = trade.Condition.Description;
                    if (trade.Condition.Key == Trade.Conditions.None)
                    {
                        tradeCondition = string.Empty;
                    }

                    description = string.Format("{0} {1}", description, tradeCondition);
                }
            }

            return description;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Gets the option part of the description: EXPIRATION DATE, STRIKE PRICE and CALL/PUT.
        /// </summary>
        /// <param name="trade">The trade.</param>
        /// <param name="quote">The quote.</param>
        /// <returns>The options quote description.</returns>
        private string GetOptionDescription(Trade trade, Quote quote)
        {
            // Builds expiration, strike and the call/put word, separated by single spaces.
            StringBuilder optionDescription = new StringBuilder();

            // Without a quote all three parts are placeholders, and the trade's quantity is not
            // consulted.
            if (null == quote)
            {
                optionDescription.Append("[Expiration Date] [StrikePrice] [CallPut]");
            }
            else
            {
                // The month abbreviation follows the current culture because the format string is
                // applied with the default culture.
                optionDescription.Append(quote.ExpirationDate.HasValue ? quote.ExpirationDate.Value.ToString("MMM dd yyyy") : "[Expiration Date]");
                optionDescription.Append(" ");
                optionDescription.Append(ConvertValue(quote.StrikePrice, "24D"));
                optionDescription.Append(" ");

                // Requires quote.Security and its CallPutIndicator to be non-null. Upper-casing
                // makes "c" and "C" match. An indicator that is neither C nor P appends no word,
                // so the text ends with the space after the strike.
                if ("C".Equals(quote.Security.CallPutIndicator.ToUpper()))
                {
                    string optionType = string.Empty;
                    // Quantity above 1 gives the plural, 1 or less the singular, and no quantity
                    // the "(s)" form; for example quantity 3 gives "Calls", quantity 1 gives
                    // "Call", and an unset quantity gives "Call(s)".
                    if (trade.Quantity.HasValue)
                    {
                        if (trade.Quantity.HasValue && trade.Quantity.Value > 1)
                        {
                            optionType = "Calls";
                        }
                        else
                        {
                            optionType = "Call";
                        }
                    }
                    else
                    {
                        optionType = "Call(s)";
                    }

                    optionDescription.Append(optionType);
                }
                else if ("P".Equals(quote.Security.CallPutIndicator.ToUpper()))
                {
                    // Same pluralization rule as the call branch: above 1 gives "Puts", otherwise
                    // "Put", and no quantity gives "Put(s)".
                    string optionType = string.Empty;
                    if (trade.Quantity.HasValue)
                    {
                        if (trade.Quantity.HasValue && trade.Quantity.Value > 1)
                        {
                            optionType = "Puts";
                        }
                        else
                        {
                           optionType = "Put";
                        }
                    }
                    else
                    {
                        optionType = "Put(s)";
                    }

                    optionDescription.Append(optionType);
                }
            }

            if (!string.IsNullOrEmpty(optionDescription.ToString()))
            {
                return optionDescription.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion Private Methods
    }
}
