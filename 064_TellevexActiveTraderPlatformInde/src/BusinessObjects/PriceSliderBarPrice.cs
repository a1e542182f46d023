using System.Windows.Media;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// PriceSliderBarPrice holds each price to be displayed in the PriceSliderBar
    /// </summary>
    public class PriceSliderBarPrice : Kali.Common.PAL.ObservableObject
    {
        private const string PropertyNameSectionItemBrush = "SectionItemBrush";

        private string _price = string.Empty;
        private Brush _sectionItemBrush;

        /// <summary>
        /// Gets or sets the price.
        /// </summary>
        /// <value>The price.</value>
        public string Price
        {
            // Price raises no change notification, so a bound view only sees a new value if the
            // item is replaced or re-read.
            get { return _price; }
            set { _price = value; }
        }

        /// <summary>
        /// Gets or sets the section item brush.
        /// </summary>
        /// <value>The section item brush.</value>
        public Brush SectionItemBrush
        {
            get { return _sectionItemBrush; }
            set
            {
                // The equality check means assigning the same brush again raises no event.
                if (!Equals(_sectionItemBrush, value))
                {
                    _sectionItemBrush = value;
                    RaisePropertyChanged(PropertyNameSectionItemBrush);
                }
            }
        }
    }
}
