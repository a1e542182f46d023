/*
 * Exposes the trade-related user preferences as typed properties over the Trade section of a
 * preference store supplied through MEF. Each getter reads this[PreferenceType.Trade, key] and
 * converts the stored object, using SafeCast for value types and a fallback for missing strings.
 * Each setter writes the value back under the same key. The constructor subscribes to the Trade
 * section's PropertyChanged event, and only the two SLO flags are re-raised as change
 * notifications on this object.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Represents the trade preferences
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ITradePreferences))]
    public class TradePreferences : BasePreferenceData, ITradePreferences
    {
        /// <summary>
        /// Constructs an instance of TradePreferences
        /// </summary>
        /// <param name="preferenceDataStore">Service used to store the preferences</param>
        [ImportingConstructor]
        public TradePreferences([Import] IPreferenceDataStore preferenceDataStore,
                                [Import] ILog logger)
            : base(preferenceDataStore, logger, true)

        {
            // Wire up the events so that we can catch preference changes based on the properties
            // of this preference data.
            this[PreferenceType.Trade].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnTradePreferencesChanged);

        }
        #region Private Methods

        /// <summary>
        /// Filters the section's change events down to SkipSLOPreview and SkipSLOConfirmation.
        /// Changes to any other key, such as StockTIF, raise nothing on this object.
        /// </summary>
        private void OnTradePreferencesChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SkipSLOPreview") ||
                e.PropertyName.Equals("SkipSLOConfirmation"))
            {
                // The property name is passed through unchanged, so it must equal the name of a
                // property of this class for listeners bound to that property to update.
                RaisePropertyChanged(e.PropertyName);
            }
        }

        #endregion

        #region Public Properties

        public bool SkipSLOPreview
        {
            // The conversion of the stored object to bool is done by SafeCast in the base class.
            get { return SafeCast<bool>(this[PreferenceType.Trade, "SkipSLOPreview"]); }
            set { this[PreferenceType.Trade, "SkipSLOPreview"] = value; }
        }

        public bool SkipSLOConfirmation
        {
            get { return SafeCast<bool>(this[PreferenceType.Trade, "SkipSLOConfirmation"]); }
            set { this[PreferenceType.Trade, "SkipSLOConfirmation"] = value; }
        }

        public string StockOrderType
        {
            get 
            {
                var value = this[PreferenceType.Trade, "StockOrderType"];
                // A missing entry reads as an empty string. A stored value of another type makes
                // the explicit cast throw InvalidCastException rather than fall back.
                return value != null ? (string)value : string.Empty;
            }
            set { this[PreferenceType.Trade, "StockOrderType"] = value; }
        }


        public string StockTIF
        {
            get
            {
                var value = this[PreferenceType.Trade, "StockTIF"];
                // Unlike the other string preferences, a missing entry here defaults to "D", the
                // same code TradeCondition.TIFList gives its Day entry.
                return value != null ? (string)value : "D";

            }
            set { this[PreferenceType.Trade, "StockTIF"] = value; }
        }

        /// <summary>
        /// Gets/Sets the Stock conditional trade condition
        /// </summary>
        public string StockCondition
        {
            get
            {
                var value = this[PreferenceType.Trade, "StockCondition"];
                return value != null ? (string)value : string.Empty;
            }
            // Stored as an opaque string; this class does not parse or validate it.
            set { this[PreferenceType.Trade, "StockCondition"] = value; }
        }
        
        public long StockQuantity
        {
            // The conversion of the stored object to long is done by SafeCast in the base class.
            get { return SafeCast<long>(this[PreferenceType.Trade, "StockQuantity"]); }
            set { this[PreferenceType.Trade, "StockQuantity"] = value; }
        }

        public string PresetStockBuyLimit
        {
            get 
            {
                var value = this[PreferenceType.Trade, "PresetStockBuyLimit"];
                return value != null ? (string)value : string.Empty;
            }
            set { this[PreferenceType.Trade, "PresetStockBuyLimit"] = value; }
        }

        public double PresetStockBuyLimitValue
        {
            // Each preset limit is stored under two keys, a string one and a numeric one. They are
            // read and written independently, so nothing here keeps the pair in step.
            get { return SafeCast<double>(this[PreferenceType.Trade, "PresetStockBuyLimitValue"]); }
            set { this[PreferenceType.Trade, "PresetStockBuyLimitValue"] = value; }
        }

        public string PresetStockSellLimit
        {
            get 
            {
                var value = this[PreferenceType.Trade, "PresetStockSellLimit"];
                return value != null ? (string)value : string.Empty;
            }
            set { this[PreferenceType.Trade, "PresetStockSellLimit"] = value; }
        }

        public double PresetStockSellLimitValue
        {
            get { return SafeCast<double>(this[PreferenceType.Trade, "PresetStockSellLimitValue"]); }
            set { this[PreferenceType.Trade, "PresetStockSellLimitValue"] = value; }
        }
        public string OptionOrderType
        {
            get
            {
                var value = this[PreferenceType.Trade, "OptionOrderType"];
                return value != null ? (string)value : string.Empty;
            }
            set { this[PreferenceType.Trade, "OptionOrderType"] = value; }
        }
        public string OptionTIF
        {
            get
            {
                var value = this[PreferenceType.Trade, "OptionTIF"];
                // Unlike StockTIF, a missing option time-in-force reads as an empty string rather
                // than "D".
                return value != null ? (string)value : string.Empty;
            }
            set { this[PreferenceType.Trade, "OptionTIF"] = value; }

        }
        public string OptionCondition
        {
            get
            {
                var value = this[PreferenceType.Trade, "OptionCondition"];
                return value != null ? (string)value : string.Empty;
            }
            set { this[PreferenceType.Trade, "OptionCondition"] = value; }

        }
        
        public long OptionQuantity
        {
            get { return SafeCast<long>(this[PreferenceType.Trade, "OptionQuantity"]); }
            set { this[PreferenceType.Trade, "OptionQuantity"] = value; }
        }
        
        public string PresetOptionBuyLimit
        {
            get 
            {
                var value = this[PreferenceType.Trade, "PresetOptionBuyLimit"];
                return value != null ? (string)value : string.Empty;
            }
            set { this[PreferenceType.Trade, "PresetOptionBuyLimit"] = value; }
        }

        public double PresetOptionBuyLimitValue
        {
            get { return SafeCast<double>(this[PreferenceType.Trade, "PresetOptionBuyLimitValue"]); }
            set { this[PreferenceType.Trade, "PresetOptionBuyLimitValue"] = value; }
        }

        public string PresetOptionSellLimit
        {
            get 
            {
                var value = this[PreferenceType.Trade, "PresetOptionSellLimit"];
                return value != null ? (string)value : string.Empty;
            }
            set { this[PreferenceType.Trade, "PresetOptionSellLimit"] = value; }
        }

        public double PresetOptionSellLimitValue
        {
            get { return SafeCast<double>(this[PreferenceType.Trade, "PresetOptionSellLimitValue"]); }
            set { this[PreferenceType.Trade, "PresetOptionSellLimitValue"] = value; }
        }

        public string DefaultTradeTicket
        {
            get
            {
                // The as cast yields null for a missing or non-string entry instead of throwing.
                // IsNullOrWhiteSpace then sends null, empty and blank values all to "S", the same
                // letter TradeCondition.TypeList uses for its Stock entry.
                string value = this[PreferenceType.Trade, "DefaultTradeTicket"] as string;
                return !string.IsNullOrWhiteSpace(value) ? value : "S"; //default to Stock
            }
            set { this[PreferenceType.Trade, "DefaultTradeTicket"] = value; }
        }

        public bool DirectedTradeUserAgreement
        {
            get { return SafeCast<bool>(this[PreferenceType.Trade, "DirectedTradeUserAgreement"]); }
            set { this[PreferenceType.Trade, "DirectedTradeUserAgreement"] = value; }
        }

        public double DefaultCustomTIFCancelDay
        {
            // Held as a double and converted by SafeCast; this class gives it no range check.
            get { return SafeCast<double>(this[PreferenceType.Trade, "DefaultCustomTIFCancelDay"]); }
            set { this[PreferenceType.Trade, "DefaultCustomTIFCancelDay"] = value; }
        }

        public DateTime DefaultCancelCustomTIFTime
        {
            // The stored object is converted to DateTime by SafeCast in the base class.
            get { return SafeCast<DateTime>(this[PreferenceType.Trade, "DefaultCancelCustomTIFTime"]); }
            set { this[PreferenceType.Trade, "DefaultCancelCustomTIFTime"] = value; }
        }
        #endregion
    }
}
