/*
 * Gives every trade-armor order a shared base: change notification, the price-slider item
 * contract, property-name constants and a trailing-stop calculator that moves the stored price.
 * Subclasses supply the price, key, display text and the replace and cancel rules. A caller passes
 * the name of the quote property that changed to SetTrailingStop, which recalculates only when
 * that name matches the trailing value type. CalculateTrailingStop then ratchets _price and
 * announces Price, DisplayText and OrderDescription.
 */
using System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public abstract class TradeArmorOrderBase : Kali.Common.PAL.ObservableObject, IPriceSliderItem
    {
        #region Public Members
        public const string PropertyNamePrice = "Price";
        public const string PropertyNameDisplayText = "DisplayText";
        public const string PropertyNameLastPrice = "LastPrice";
        public const string PropertyNameBidPrice = "BidPrice";
        public const string PropertyNameAskPrice = "AskPrice";
        public const string PropertyNameOrderDescription = "OrderDescription";
        protected const string PriceFormat = "#,0.00";
        protected const string PropertyNameCanReplace = "CanReplace";
        protected const string PropertyNameCanCancel = "CanCancel";

        /// <summary>
        /// Shared backing field for the abstract Price. The trailing-stop code writes this field
        /// directly, so subclass Price setters do not run during that update.
        /// </summary>
        protected double _price;
        protected OrderStatus _orderStatus;

        public abstract double Price { get; set; }
        public abstract string TradeAction { get; }
        public abstract string Key { get; set; }
        public abstract string DisplayText { get; }
        public abstract bool CanReplace { get; }
        public abstract bool CanCancel { get; }
        public abstract string OrderDescription { get; }

        public OrderStatus InternalOrderStatus
        {
            get { return _orderStatus; }
        }

        /// <summary>
        /// Sets the trailing stop.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="applyPercentCalculation">if set to <c>true</c> [apply percent calculation].</param>
        /// <param name="trailingValueType">Type of the trailing value.</param>
        /// <param name="quote">The quote.</param>
        /// <param name="trailingValueAmount">The trailing value amount.</param>
        /// <param name="isSell">if set to <c>true</c> [is sell].</param>
        public void SetTrailingStop(string propertyName, bool applyPercentCalculation, 
            string trailingValueType, Quote quote, double trailingValueAmount, bool isSell, bool isOrder = true)
        {
            // Type A follows the ask, B the bid and T the last price. Any other type, or a quote
            // property name that does not match the type, leaves the price untouched.
            switch (trailingValueType)
            {
                case "A":
                    if (propertyName == PropertyNameAskPrice)
                    {
                        CalculateTrailingStop(quote.AskPrice, applyPercentCalculation, trailingValueAmount, isSell, isOrder);
                    }
                    break;
                case "B":
                    if (propertyName == PropertyNameBidPrice)
                    {
                        CalculateTrailingStop(quote.BidPrice, applyPercentCalculation, trailingValueAmount, isSell, isOrder);
                    }
                    break;
                case "T":
                    if (propertyName == PropertyNameLastPrice)
                    {
                        CalculateTrailingStop(quote.LastPrice, applyPercentCalculation, trailingValueAmount, isSell, isOrder);
                    }
                    break;
            }
        }

        /// <summary>
        /// Calculates the trailing stop.
        /// </summary>
        /// <param name="quotePrice">The quote price.</param>
        /// <param name="applyPercentCalculation">if set to <c>true</c> [apply percent calculation].</param>
        /// <param name="trailingValueAmount">The trailing value amount.</param>
        /// <param name="isSell">if set to <c>true</c> [is sell].</param>
        private void CalculateTrailingStop(double quotePrice, bool applyPercentCalculation, double trailingValueAmount, bool isSell, bool isOrder)
        {
            if (isSell)
            {
                // Both branches give a price in cents. Amount mode: 100*(50.00-0.127) is about
                // 4987.3. Percent mode: 50*(100-2.5) = 4875.
                double trailingStopPrice = !applyPercentCalculation
                                               ? (100 * (quotePrice - trailingValueAmount))
                                               : (quotePrice * (100 - trailingValueAmount));
                // Math.Round goes to the nearest whole cent, with ties to even. If that dropped
                // 0.1 cent or more, one cent is added back, so 4987.3 becomes 4988 (49.88) while
                // 4987.05 stays 4987 (49.87).
                var roundedTrailingStopPrice = Math.Round(trailingStopPrice);
                if (roundedTrailingStopPrice + .1 <= trailingStopPrice)
                {
                    roundedTrailingStopPrice++;
                }

                trailingStopPrice = roundedTrailingStopPrice / 100;
                // && binds before ||, so for orders a sell stop only moves up. When isOrder is
                // false, any change larger than double.Epsilon is taken, up or down.
                if (trailingStopPrice > _price || !isOrder && Math.Abs(_price - trailingStopPrice) > double.Epsilon)
                {
                    _price = trailingStopPrice;
                    RaisePropertyChanged(PriceEventArgs);
                }
            }
            else
            {
                // The buy side adds the trail, for example 50*(100+2) = 5100 cents. It is rounded
                // to the nearest cent without the upward nudge, giving 51.00.
                double trailingStopPrice = !applyPercentCalculation
                                               ? (100 * (quotePrice + trailingValueAmount))
                                               : (quotePrice * (100 + trailingValueAmount));
                trailingStopPrice = Math.Round(trailingStopPrice) / 100;
                // For orders a buy stop only moves down, or is set when the price is still zero;
                // non-orders again take any change.
                if (trailingStopPrice < _price || Math.Abs(_price - 0.00) < double.Epsilon || !isOrder && Math.Abs(_price - trailingStopPrice) > double.Epsilon)
                {
                    _price = trailingStopPrice;
                    RaisePropertyChanged(PriceEventArgs);
                }
            }
        }
        /// <summary>
        /// Static array of three args, shared by all instances and passed as one argument on every
        /// trailing-stop update.
        /// </summary>
        private static readonly System.ComponentModel.PropertyChangedEventArgs[] PriceEventArgs = { new System.ComponentModel.PropertyChangedEventArgs(PropertyNamePrice), new System.ComponentModel.PropertyChangedEventArgs(PropertyNameDisplayText), new System.ComponentModel.PropertyChangedEventArgs(PropertyNameOrderDescription)};
        #endregion
    }
}
