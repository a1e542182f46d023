/*
 * Represents one price level on a side of the book: market, price, share count and a color group.
 * Each notifying setter raises PropertyChanged only when the new value differs, so repeated
 * updates with the same data stay silent. Equality and hashing use market, shares and price alone,
 * so items compare by their quoted content.
 */
using System.ComponentModel;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class DepthOfBookItem : ObservableObject
    {
        private string _market = string.Empty;
        private double _price = 0;
        /// <summary>
        /// Shared event args, built once per property name and reused on every change.
        /// </summary>
        private static readonly PropertyChangedEventArgs MarketChangedEventArgs = new PropertyChangedEventArgs("Market");
        private static readonly PropertyChangedEventArgs PriceChangedEventArgs = new PropertyChangedEventArgs("Price");
        private static readonly PropertyChangedEventArgs SharesChangedEventArgs = new PropertyChangedEventArgs("Shares");
        private static readonly PropertyChangedEventArgs ColorGroupChangedEventArgs = new PropertyChangedEventArgs("ColorGroup");

        /// <summary>
        /// Symbol is a plain property and raises no change notification.
        /// </summary>
        public string Symbol { get; set; }

        public string Market
        {
            get
            {
                return _market;
            }
            set
            {
                if (_market != value)
                {
                    _market = value;
                    RaisePropertyChanged(MarketChangedEventArgs);
                }
            }
        }

        public double Price
        {
            get
            {
                return _price;
            }
            set
            {
                if (_price != value)
                {
                    _price = value;
                    RaisePropertyChanged(PriceChangedEventArgs);
                }
            }
        }

        private int _shares;
        public int Shares
        {
            get
            {
                return _shares;
            }
            set
            {
                if (_shares != value)
                {
                    _shares = value;
                    RaisePropertyChanged(SharesChangedEventArgs);
                }
            }
        }

        private int _colorGroup;
        public int ColorGroup
        {
            get
            {
                return _colorGroup;
            }
            set
            {
                if (_colorGroup != value)
                {
                    _colorGroup = value;
                    RaisePropertyChanged(ColorGroupChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Two items are equal when their market, shares and price match.
        /// </summary>
        /// <returns></returns>
        public override bool Equals(object depthOfBookItem)
        {
            DepthOfBookItem other = depthOfBookItem as DepthOfBookItem;

            // The cast to object makes this a plain reference check against null.
            if ((object) other == null) return false;

            // Symbol and ColorGroup are left out, so recoloring an item does not change whether it
            // equals another.
            return this.Market == other.Market && this.Shares == other.Shares && this.Price == other.Price;
        }

        /// <summary>
        /// XOR combines the same three fields that Equals uses, so equal items always get equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Market.GetHashCode() ^ this.Shares.GetHashCode() ^ this.Price.GetHashCode();
        }
    }
}
