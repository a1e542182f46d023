/*
 * Holds one trade ticket's defaults: a quantity, an order type, a time in force, and preset buy
 * and sell limits, each kept as a string with a separate double value. QuickTradePreferences
 * creates one instance for stock tickets and one for option tickets and carries both as data
 * members. Every setter compares the new value with the stored one and assigns it only when they
 * differ. The class declares no constructor, so a new instance starts with zero numbers and null
 * strings.
 */
using System.ComponentModel;

namespace Solvenor.Infrastructure.Preferences
{
    /// <summary>
    /// Represents the stock and option trade ticket preferences class
    /// </summary>
    public class TradeTicketPreferences
    {
        #region Member Variables

        private static readonly PropertyChangedEventArgs DefaultQuantityChangedEventArgs = new PropertyChangedEventArgs("DefaultQuantity");
        private static readonly PropertyChangedEventArgs DefaultOrderTypeChangedEventArgs = new PropertyChangedEventArgs("DefaultOrderType");
        private static readonly PropertyChangedEventArgs DefaultTimeInForceChangedEventArgs = new PropertyChangedEventArgs("DefaultTimeInForce");
        private static readonly PropertyChangedEventArgs PresetBuyLimitChangedEventArgs = new PropertyChangedEventArgs("PresetBuyLimit");
        private static readonly PropertyChangedEventArgs PresetSellLimitChangedEventArgs = new PropertyChangedEventArgs("PresetSellLimit");
        private static readonly PropertyChangedEventArgs PresetBuyLimitValueChangedEventArgs = new PropertyChangedEventArgs("PresetBuyLimitValue");
        private static readonly PropertyChangedEventArgs PresetSellLimitValueChangedEventArgs = new PropertyChangedEventArgs("PresetSellLimitValue");

        /// <summary>
        /// A double, so fractional amounts such as 0.5 are kept; nothing here rejects zero or
        /// negative quantities.
        /// </summary>
        private double _DefaultQuantity;
        private string _DefaultOrderType;
        private string _DefaultTimeInForce;
        /// <summary>
        /// The preset limits come in pairs, a string here and a double in _PresetBuyLimitValue
        /// below, and the setters update the two independently.
        /// </summary>
        private string _PresetBuyLimit;
        private string _PresetSellLimit;
        private double _PresetBuyLimitValue;
        private double _PresetSellLimitValue;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the default quantity
        /// </summary>
        public double DefaultQuantity
        {
            get { return _DefaultQuantity; }
            set
            {
                // 100 replacing 100.0 is no change, while NaN never equals itself and always
                // passes the check.
                if (value != _DefaultQuantity)
                {
                    _DefaultQuantity = value;
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the default order type
        /// </summary>
        public string DefaultOrderType
        {
            get { return _DefaultOrderType; }
            set
            {
                // String != is ordinal and case-sensitive: Limit and limit differ, and so do null
                // and an empty string.
                if (value != _DefaultOrderType)
                {
                    _DefaultOrderType = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the default time in force
        /// </summary>
        public string DefaultTimeInForce
        {
            get { return _DefaultTimeInForce; }
            set
            {
                if (value != _DefaultTimeInForce)
                {
                    _DefaultTimeInForce = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the preset buy limit
        /// </summary>
        public string PresetBuyLimit
        {
            get { return _PresetBuyLimit; }
            set
            {
                if (value != _PresetBuyLimit)
                {
                    _PresetBuyLimit = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the preset sell limit
        /// </summary>
        public string PresetSellLimit
        {
            get { return _PresetSellLimit; }
            set
            {
                if (value != _PresetSellLimit)
                {
                    _PresetSellLimit = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the preset buy limit value
        /// </summary>
        public double PresetBuyLimitValue
        {
            get { return _PresetBuyLimitValue; }
            set
            {
                // A fresh instance holds 0 here, so assigning 0 leaves the field as it is.
                if (value != _PresetBuyLimitValue)
                {
                    _PresetBuyLimitValue = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the preset sell limit value
        /// </summary>
        public double PresetSellLimitValue
        {
            get { return _PresetSellLimitValue; }
            set
            {
                // As with the buy value, no range or sign check is made before storing.
                if (value != _PresetSellLimitValue)
                {
                    _PresetSellLimitValue = value;
                }
            }
        }
        #endregion
    }
}
