using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// PriceSliderBarSnapPoints holds the high and low prices for an item in
    /// the PriceSliderBar.  As the prices are updated, these prices define
    /// the section the item will be displayed in the PriceSliderBar. 
    /// </summary>
    public class PriceSliderBarSnapPoints
    {
        private double _highPrice;
        private double _lowPrice;

        /// <summary>
        /// The default constructor leaves both prices at zero.
        /// </summary>
        public PriceSliderBarSnapPoints()
        {
        }

        public PriceSliderBarSnapPoints(double highPrice, double lowPrice)
        {
            _highPrice = highPrice;
            _lowPrice = lowPrice;
        }

        /// <summary>
        /// Gets or sets the low price.
        /// </summary>
        /// <value>The low price.</value>
        public double LowPrice
        {
            get { return _lowPrice; }
            set
            {
                // Differences no larger than double.Epsilon are ignored, so only an exact or
                // near-exact match is skipped; no change event is raised either way.
                if (Math.Abs(_lowPrice - value) > double.Epsilon)
                {
                    _lowPrice = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the high price.
        /// </summary>
        /// <value>The high price.</value>
        public double HighPrice
        {
            get { return _highPrice; }
            set
            {
                // Same rule as LowPrice; nothing enforces that HighPrice stays at or above
                // LowPrice.
                if (Math.Abs(_highPrice - value) > double.Epsilon)
                {
                    _highPrice = value;
                }
            }
        }
    }
}
