/*
 * Exposes directed-trade settings as typed properties over a keyed preference store from the base
 * class, each reading and writing one string key under the DirectedTradeSetting category. String
 * getters substitute a default when the stored value is null. Numeric and boolean getters go
 * through SafeCast. Collection getters use an `as` cast, so a missing or differently typed value
 * comes back as null. Four read-only toggles are computed from the two click-action strings, and
 * the click-action setters raise change notifications so bound views re-read those toggles. MEF
 * exports the class as a part shared within its container, built from an imported preference store
 * and logger.
 */
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;

using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft .BusinessObjects
{
    /// <summary>
    /// Custom preferences of the Directed Trader.
    /// </summary>
    [Export(typeof(IDirectedTradePreferences))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DirectedTradePreferences : BasePreferenceData, IDirectedTradePreferences
    {
        /// <summary>
        /// Hands the imported store and logger to the base class with presetUsage set to true. The
        /// body is empty, so every value these properties read lives in the base preference data,
        /// not in fields here.
        /// </summary>
        [ImportingConstructor]
        public DirectedTradePreferences([Import]
                                        IPreferenceDataStore preferenceDataStore,
                                        [Import]
                                        ILog logger)
            : base(preferenceDataStore, logger, presetUsage: true)
        {
            
        }

        #region IDirectedTradePreferences Members

        /// <summary>
        /// Book display preferences
        /// </summary>
        public string BookColorScheme
        {
            get
            {
                // The indexer is keyed by category plus name, and a null result is taken to mean
                // nothing is stored. A stored value that is not a string makes the cast below
                // throw instead of falling back to the default.
                object pref = this[PreferenceType.DirectedTradeSetting, "BookColorScheme"];
                if (pref == null)
                    // use blue, this is the default color scheme
                    return Trade.BookColorSchemes.Blue.ToString();
                else
                    return (string)pref;
            }
            // Stores the value as given, with no check against the known schemes. If the store
            // later hands back null for this key, the getter reports Blue again.
            set { this[PreferenceType.DirectedTradeSetting, "BookColorScheme"] = value; }
        }

        public string BookSortBy
        {
            get
            {
                // Falls back to the literal "By Price", not an enum name, so callers comparing
                // sort modes must use that exact text.
                object pref = this[PreferenceType.DirectedTradeSetting, "BookSortBy"];
                if (pref == null)
                    return "By Price";
                else
                    return (string)pref;

            }
            set { this[PreferenceType.DirectedTradeSetting, "BookSortBy"] = value; }
        }


        /// <summary>
        /// The maximum book quantity to display in trade widget instance
        /// (similar to option chain and directed trader)
        /// </summary>
        public int StockMaxBookQuantity
        {
            // Conversion of the raw stored object is left to SafeCast in the base class. Unlike
            // the string properties, no explicit default is chosen here.
            get { return SafeCast<int>(this[PreferenceType.DirectedTradeSetting, "StockMaxBookQuantity"]); }
            set { this[PreferenceType.DirectedTradeSetting, "StockMaxBookQuantity"] = value; }
        }
        /// <summary>
        /// The maximum book quantity to display in trade widget instance
        /// (similar to option chain and directed trader)
        /// </summary>
        public int OptionMaxBookQuantity
        {
            // Uses the key "OptionMaxBookQuantity", which is separate from
            // "OptionsMaxBookQuantity" below. The two values are stored and changed independently.
            get { return SafeCast<int>(this[PreferenceType.DirectedTradeSetting, "OptionMaxBookQuantity"]); }
            set { this[PreferenceType.DirectedTradeSetting, "OptionMaxBookQuantity"] = value; }
        }
        /// <summary>
        /// Left Click in Book Action ,a stock preference similar to directed trader
        /// </summary>
        public string StockBookClickAction
        {
            get
            {
                // With nothing stored, the default is SellOrBuy, so IsSellShortToggle reads false
                // until SellShortOrBuyToCover is saved.
                object pref = this[PreferenceType.DirectedTradeSetting, "StockBookClickAction"];
                if (pref == null)
                    return Trade.BookActions.SellOrBuy.ToString();
                else
                    return (string)pref;
            }
            // The value is stored before the notification is raised, so a listener that re-reads
            // IsSellShortToggle already sees the new action. Without this call, bindings on the
            // toggle would keep showing the old state.
            set { this[PreferenceType.DirectedTradeSetting, "StockBookClickAction"] = value;
            RaisePropertyChanged("IsSellShortToggle");
            }
        }
        /// <summary>
        /// Left Click in Book Action ,a option preference similar to directed trader
        /// </summary>
        public string OptionBookClickAction
        {
            get
            {
                // The default is SelltoOpenBuytoOpen, so with nothing stored IsSelltoOpenBuytoOpen
                // reads true and the other two option toggles read false.
                object pref = this[PreferenceType.DirectedTradeSetting, "OptionBookClickAction"];
                if (pref == null)
                    return Trade.BookActions.SelltoOpenBuytoOpen.ToString();
                else
                    return (string)pref;
            }
            set { this[PreferenceType.DirectedTradeSetting, "OptionBookClickAction"] = value;
                        // Passes the static array of the three option-toggle event args, since all
                        // three are derived from this string and any of them may flip on one
                        // change.
                        RaisePropertyChanged(_clickBidAskTo);
            }
        }

        /// <summary>
        /// The maximum book quantity to display in Depth Of Book.
        /// </summary>
        public int OptionsMaxBookQuantity
        {
            // Feeds the depth-of-book view. It is independent of OptionMaxBookQuantity even though
            // the names differ by one letter.
            get { return SafeCast<int>(this[PreferenceType.DirectedTradeSetting, "OptionsMaxBookQuantity"]); }
            set { this[PreferenceType.DirectedTradeSetting, "OptionsMaxBookQuantity"] = value; }
        }

        /// <summary>
        /// Left Click in Book Action , a preference similar to Depth Of Book.
        /// </summary>
        public string OptionsBookClickAction
        {
            get
            {
                // Defaults to SellOrBuy like the stock action, but its setter raises no
                // notification, because no toggle property here is derived from it.
                object pref = this[PreferenceType.DirectedTradeSetting, "OptionsBookClickAction"];
                if (pref == null)
                    return Trade.BookActions.SellOrBuy.ToString();
                else
                    return (string)pref;
            }
            set { this[PreferenceType .DirectedTradeSetting, "OptionsBookClickAction"] = value; }
        }
        /// <summary>
        /// Default routes
        /// </summary>
        public string StockDefaultRoute
        {
            get 
            {
                // An unset general stock route reads as "AUTO", while the exchange-specific routes
                // below read as an empty string when unset.
                object pref = this[PreferenceType.DirectedTradeSetting, "StockDefaultRoute"];
                if (pref == null)
                    return "AUTO";
                else
                    return (string)pref;
            }
            set { this[PreferenceType.DirectedTradeSetting, "StockDefaultRoute"] = value; }
        }
        public string StockNASDAQDefaultRoute
        {
            get 
            {
                // An empty string signals that no route is set for this exchange, so callers can
                // tell an unset exchange route from the "AUTO" general default.
                object pref = this[PreferenceType.DirectedTradeSetting, "StockNASDAQDefaultRoute"];
                if (pref == null)
                    return string.Empty ;
                else
                    return (string)pref;
            }
            set { this[PreferenceType.DirectedTradeSetting, "StockNASDAQDefaultRoute"] = value; }
        }
        public string StockNYSEDefaultRoute
        {
            get 
            {
                object pref = this[PreferenceType.DirectedTradeSetting, "StockNYSEDefaultRoute"];
                if (pref == null)
                    return string.Empty;
                else
                    return (string)pref;
            }
            set { this[PreferenceType.DirectedTradeSetting, "StockNYSEDefaultRoute"] = value; }
        }

        public string StockAmexDefaultRoute
        {
            get 
            {
                object pref = this[PreferenceType.DirectedTradeSetting, "StockAmexDefaultRoute"];
                if (pref == null)
                    return string.Empty;
                else
                    return (string)pref;
            }
            set { this[PreferenceType.DirectedTradeSetting, "StockAmexDefaultRoute"] = value; }
        }

        public string OptionsDefaultRoute
        {
            get 
            {
                // Mirrors StockDefaultRoute: options fall back to "AUTO" when no general route is
                // stored.
                object pref = this[PreferenceType.DirectedTradeSetting, "OptionsDefaultRoute"];
                if (pref == null)
                    return "AUTO";
                else
                    return (string)pref;
            }
            set { this[PreferenceType.DirectedTradeSetting, "OptionsDefaultRoute"] = value; }
        }
        public string OptionsNASDAQDefaultRoute
        {
            get 
            {
                // Like the stock exchange routes, unset options exchange routes read as an empty
                // string.
                object pref = this[PreferenceType.DirectedTradeSetting, "OptionsNASDAQDefaultRoute"];
                if (pref == null)
                    return string.Empty;
                else
                    return (string)pref;
            }
            set { this[PreferenceType.DirectedTradeSetting, "OptionsNASDAQDefaultRoute"] = value; }
        }
        public string OptionsNYSEDefaultRoute
        {
            get 
            {
                object pref = this[PreferenceType.DirectedTradeSetting, "OptionsNYSEDefaultRoute"];
                if (pref == null)
                    return string.Empty;
                else
                    return (string)pref;
            }
            set { this[PreferenceType.DirectedTradeSetting, "OptionsNYSEDefaultRoute"] = value; }
        }

        public string OptionsAmexDefaultRoute
        {
            get 
            {
                object pref = this[PreferenceType.DirectedTradeSetting, "OptionsAmexDefaultRoute"];
                if (pref == null)
                    return string.Empty;
                else
                    return (string)pref;
            }
            set { this[PreferenceType.DirectedTradeSetting, "OptionsAmexDefaultRoute"] = value; }
        }
        /// <summary>
        /// Reserve Order Checkbox
        /// </summary>
        public bool IsReserveEnabled 
        {
            // Each order-type checkbox is a separate key read through SafeCast<bool>. No default
            // is chosen in this class.
            get { return SafeCast<bool>(this[PreferenceType.DirectedTradeSetting, "IsReserveEnabled"]); }
            set { this[PreferenceType.DirectedTradeSetting, "IsReserveEnabled"] = value; }
        }
        /// <summary>
        /// Discretionary Order Checkbox
        /// </summary>
        public bool IsDiscretionaryEnabled
        {
            get { return SafeCast<bool>(this[PreferenceType.DirectedTradeSetting, "IsDiscretionaryEnabled"]); }
            set { this[PreferenceType.DirectedTradeSetting, "IsDiscretionaryEnabled"] = value; }
        }
        /// <summary>
        /// Pegged Order Checkbox
        /// </summary>
        public bool IsPeggedEnabled
        {
            get { return SafeCast<bool>(this[PreferenceType.DirectedTradeSetting, "IsPeggedEnabled"]); }
            set { this[PreferenceType.DirectedTradeSetting, "IsPeggedEnabled"] = value; }
        }
        /// <summary>
        /// Non-Display Order Checkbox
        /// </summary>
        public bool IsNonDisplayEnabled
        {
            get { return SafeCast<bool>(this[PreferenceType.DirectedTradeSetting, "IsNonDisplayEnabled"]); }
            set { this[PreferenceType.DirectedTradeSetting, "IsNonDisplayEnabled"] = value; }
        }

        /// <summary>
        /// The stock preset list
        /// </summary>
        public ObservableCollection<PresetType> DirectedTradePresetList
        {
            // The `as` cast yields null when the key is missing or holds another collection type,
            // so callers must handle null. The setter stores the collection reference passed in.
            get { return this[PreferenceType.DirectedTradeSetting, "DirectedTradePresetList"] as ObservableCollection<PresetType>; }
            set { this[PreferenceType.DirectedTradeSetting, "DirectedTradePresetList"] = value; }
        }
        /// <summary>
        /// The option preset list
        /// </summary>
        public ObservableCollection<PresetType> DirectedTradePresetListForOptions
        {
            // Kept under its own key, so the option presets never mix with the stock list above.
            get { return this[PreferenceType.DirectedTradeSetting, "DirectedTradePresetListForOptions"] as ObservableCollection<PresetType>; }
            set { this[PreferenceType.DirectedTradeSetting, "DirectedTradePresetListForOptions"] = value; }
        }

        /// <summary>
        /// The stock preset counter
        /// </summary>
        public long PresetCounter
        {
            // Stored as a long and read through SafeCast<long>. The stock and option counters are
            // kept under separate keys and advance independently.
            get { return SafeCast<long>(this[PreferenceType.DirectedTradeSetting, "PresetCounter"]); }
            set { this[PreferenceType.DirectedTradeSetting, "PresetCounter"] = value; }
        }
        /// <summary>
        /// The option preset counter
        /// </summary>
        public long PresetCounterForOptions
        {
            get { return SafeCast<long>(this[PreferenceType.DirectedTradeSetting, "PresetCounterForOptions"]); }
            set { this[PreferenceType.DirectedTradeSetting, "PresetCounterForOptions"] = value; }
        }

        /// <summary>
        /// The Buy Visibility for Stocks
        /// </summary>
        public bool IsSellShortToggle
        {

            get
            {
                // StockBookClickAction never returns null because its getter substitutes a
                // default, so Equals here cannot throw on a missing value. The comparison is an
                // exact, case-sensitive match on the enum name. For example, the default
                // "SellOrBuy" gives false.
                return StockBookClickAction.Equals(Trade.BookActions.SellShortOrBuyToCover.ToString());
                
            }

        }
        /// <summary>
        /// The Buy Visibility of buy toggle "Sell to Close/Buy to Open" for options
        /// </summary>
        public bool IsSelltoCloseBuytoOpen
        {
            get
            {
                
                    // Reads the option click action, which defaults to SelltoOpenBuytoOpen, so
                    // this toggle is false until "SelltoCloseBuytoOpen" is stored exactly.
                    return OptionBookClickAction.Equals(Trade.BookActions.SelltoCloseBuytoOpen.ToString());

            }
        }

        /// <summary>
        /// The Buy Visibility of toggle "Sell to Open/Buy to Open" for options
        /// </summary>
        public bool IsSelltoOpenBuytoOpen
        {
            get
            {
                  // This is the one option toggle that is true by default, because its enum name
                  // matches the getter's fallback.
                  return OptionBookClickAction.Equals(Trade.BookActions.SelltoOpenBuytoOpen.ToString());
            }
        }

         /// <summary>
        /// The Buy Visibility of toggle "Sell to Open/Buy to Close" for options
        /// </summary>
        public bool IsSelltoOpenBuytoClose
        {
            get
            {
                 // At most one of the three option toggles can be true at a time, since each
                 // compares the same string against a different enum name.
                 return OptionBookClickAction.Equals(Trade.BookActions.SelltoOpenBuytoClose.ToString());
            }
        }
        /// <summary>
        /// Retains the end-user's ask column settings of the depth of book
        /// </summary>
        public List<ColumnPreference> DepthofBookAskColumns
        {
            // The ask and bid column layouts are stored under separate keys, so one side can be
            // changed without touching the other. Both return null when unset.
            get { return this[PreferenceType.DirectedTradeSetting, "DepthofBookAskColumns"] as List<ColumnPreference>; }
            set { this[PreferenceType.DirectedTradeSetting, "DepthofBookAskColumns"] = value; }
        }
        /// <summary>
        /// Retains the end-user's bid column settings of the depth of book
        /// </summary>
        public List<ColumnPreference> DepthofBookBidColumns
        {
            get { return this[PreferenceType.DirectedTradeSetting, "DepthofBookBidColumns"] as List<ColumnPreference>; }
            set { this[PreferenceType.DirectedTradeSetting, "DepthofBookBidColumns"] = value; }
        }
        /// <summary>
        /// Column settings for the time-and-sales view share the same category and the same
        /// null-on-missing behaviour as the depth-of-book lists.
        /// </summary>
        public List<ColumnPreference> TimeInSalesColumns
        {
            get { return this[PreferenceType.DirectedTradeSetting, "TimeInSalesColumns"] as List<ColumnPreference>; }
            set { this[PreferenceType.DirectedTradeSetting, "TimeInSalesColumns"] = value; }
        }

        #endregion




        /// <summary>
        /// Static, read-only args are built once and reused on every notification instead of being
        /// allocated on each set.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsSelltoCloseBuytoOpenEventArgs = new PropertyChangedEventArgs("IsSelltoCloseBuytoOpen");
        private static readonly PropertyChangedEventArgs IsSelltoOpenBuytoOpenEventArgs = new PropertyChangedEventArgs("IsSelltoOpenBuytoOpen");
        private static readonly PropertyChangedEventArgs IsSelltoOpenBuytoCloseEventArgs = new PropertyChangedEventArgs("IsSelltoOpenBuytoClose");
        /// <summary>
        /// Static initializers run in text order, so this array must stay below the three fields it
        /// holds, or its elements would be null. The OptionBookClickAction setter passes it to
        /// RaisePropertyChanged.
        /// </summary>
        private static readonly PropertyChangedEventArgs [] _clickBidAskTo = new PropertyChangedEventArgs[] { IsSelltoCloseBuytoOpenEventArgs, IsSelltoOpenBuytoOpenEventArgs, IsSelltoOpenBuytoCloseEventArgs };


    }
}
