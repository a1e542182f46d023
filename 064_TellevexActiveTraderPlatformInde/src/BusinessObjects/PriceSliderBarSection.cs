using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// PriceSliderBarSection defines each section divider item in the 
    /// PriceSliderBar.  Each section has a single Price label and a sequence 
    /// of prices.
    /// </summary>
    public class PriceSliderBarSection
    {
        /// <summary>
        /// Starts as an empty list so a new section can take prices without a null check; the
        /// setter accepts any list, including null.
        /// </summary>
        private IList<PriceSliderBarPrice> _prices = new List<PriceSliderBarPrice>();
        private string _priceLabel = string.Empty;

        /// <summary>
        /// Gets or sets the prices.
        /// </summary>
        /// <value>The prices.</value>
        public IList<PriceSliderBarPrice> Prices
        {
            get { return _prices; }
            set { _prices = value; }
        }

        /// <summary>
        /// Gets or sets the price label.
        /// </summary>
        /// <value>The price label.</value>
        public string PriceLabel
        {
            // Each section carries one label, shown once for its whole sequence of prices.
            get { return _priceLabel; }
            set { _priceLabel = value; }
        }
    }
}
