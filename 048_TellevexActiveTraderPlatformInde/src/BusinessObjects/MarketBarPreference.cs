/*
 * Exposes the market-bar settings as properties, each stored in the Market section of the base
 * preference store and shared as one instance by every importer in the container. Each property
 * reads and writes through the base indexer, keyed by PreferenceType.Market and a string name.
 * Bool and enum values go through SafeCast, while the list and the id use "as" casts. The
 * constructor seeds defaults when no custom list is stored, then subscribes to the Market
 * section's PropertyChanged. The handler re-raises matching names on this object and also raises
 * the derived selection flags.
 */
using System;
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using System.ComponentModel.Composition;
using Tellevex.Kali.Common.Abstractions;
using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    [Export(typeof(IMarketBarPreference))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MarketBarPreference : BasePreferenceData, IMarketBarPreference
    {
        [ImportingConstructor]
        public MarketBarPreference([Import]IPreferenceDataStore preferenceDataStore, [Import]ILog logger) : base(preferenceDataStore, logger, true)
        {
            // A null here means no list is stored, or the stored value is not an
            // ObservableCollection<string>. Defaults are seeded only in that case, so a saved
            // empty list is kept as it is.
            if (MarketBarCustomLists == null)
            {
                // The new collection is stored first, and each Add then reads it back through the
                // getter, so the symbols go into whatever instance the store returns for the key.
                MarketBarCustomLists = new ObservableCollection<string>();
                MarketBarCustomLists.Add(".DJI");
                MarketBarCustomLists.Add(".SPX");
                MarketBarCustomLists.Add(".IXIC");
                // Only the NYSE advance flag is turned on as a default, and only on this first-run
                // path; the other advanced flags keep whatever the store yields.
                IsNyseAdvanceIssues = true;
            }

             //Forward changes of the market preferences
             this[PreferenceType.Market].PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(MarketBarPreference_PropertyChanged);
        }

        /// <summary>
        /// Determine if MarketBar is a custom type.
        /// </summary>
        public bool IsCustomSelected
        {
            // These flags have no setter and no backing key, so they are only refreshed when the
            // handler re-raises them after SelectedMarketBarType changes.
            get { return SelectedMarketBarType == MarketBarMenuItemType.CustomList; }
        }
        /// <summary>
        /// Determine if MarketBar is an account type.
        /// </summary>
        public bool IsAccountSelected
        {
            get { return SelectedMarketBarType == MarketBarMenuItemType.Account; }
        }
        /// <summary>
        /// Determine if MarketBar is a watchList type.
        /// </summary>
        public bool IsWatchListSelected
        {
            get { return SelectedMarketBarType == MarketBarMenuItemType.WatchList; }
        }
        /// <summary>
        /// Determine if MarketBar is an AllAccounts type.
        /// </summary>
        public bool IsAllAccountsSelected
        {
            get { return SelectedMarketBarType == MarketBarMenuItemType.AllAccounts; }
        }

        #region Pre-Defined List Preferences

        #region IsMarketBarEnabled

        public bool IsMarketBarEnabled
        {
            // A direct (bool) cast would throw on a null from an unset key, which is why SafeCast
            // is used here.
            get { return SafeCast<bool>(this[PreferenceType.Market, "IsMarketBarEnabled"]); }
            set
            {
                // Nothing is raised here directly; bound views learn of the change only when the
                // Market section raises PropertyChanged for this name and the handler forwards it.
                this[PreferenceType.Market, "IsMarketBarEnabled"] = value;
            }
        }

        #endregion

        #region MarketBarCustomLists

        public ObservableCollection<string> MarketBarCustomLists
        {
            // This yields null when the key is unset or holds another collection type, and the
            // constructor relies on that null.
            get { return this[PreferenceType.Market, "MarketBarCustomLists"] as ObservableCollection<string>; }
            // Replacing the whole collection is forwarded as a change of "MarketBarCustomLists".
            // Add or Remove on the existing instance only raise that collection's own
            // CollectionChanged.
            set { this[PreferenceType.Market, "MarketBarCustomLists"] = value; }
        }

        #endregion

        #region SelectedMarketBarId

        /// <summary>
        /// Gets or sets the selected MarketBarId.
        /// </summary>
        public string SelectedMarketBarId
        {
            // This is null when no id has been stored.
            get { return this[PreferenceType.Market, "SelectedMarketBarId"] as string; }
            set { this[PreferenceType.Market, "SelectedMarketBarId"] = value; }
        }


        #endregion

        #region SelectedMarketBarType

        public MarketBarMenuItemType SelectedMarketBarType
        {
            // The four Is*Selected flags compare against this value, so a stored type that is none
            // of those four leaves all of them false.
            get { return SafeCast<MarketBarMenuItemType>(this[PreferenceType.Market, "SelectedMarketBarType"]); }
            set { this[PreferenceType.Market, "SelectedMarketBarType"] = value; }
        }

        #endregion

        #endregion

        #region Advanced Preferences

        #region AMEX

        /// <summary>
        /// The key strings in these advanced flags must match the names in the handler's list
        /// exactly, or changes to them are stored but never forwarded.
        /// </summary>
        public bool IsAmexAdvanceIssues
        {
            get { return SafeCast<bool>(this[PreferenceType.Market, "IsAmexAdvanceIssues"]); }
            set { this[PreferenceType.Market, "IsAmexAdvanceIssues"] = value; }
        }

        public bool IsAmexNewHighIssues
        {
            get { return SafeCast<bool>(this[PreferenceType.Market, "IsAmexNewHighIssues"]); }
            set { this[PreferenceType.Market, "IsAmexNewHighIssues"] = value; }
        }

        public bool IsAmexVolumeAdvance
        {
            get { return SafeCast<bool>(this[PreferenceType.Market, "IsAmexVolumeAdvance"]); }
            set { this[PreferenceType.Market, "IsAmexVolumeAdvance"] = value; }
        }
        #endregion

        #region NASDAQ

        public bool IsNasdaqAdvanceIssues
        {
            get { return SafeCast<bool>(this[PreferenceType.Market, "IsNasdaqAdvanceIssues"]); }
            set { this[PreferenceType.Market, "IsNasdaqAdvanceIssues"] = value; }

        }
        public bool IsNasdaqNewHighIssues
        {
            get { return SafeCast<bool>(this[PreferenceType.Market, "IsNasdaqNewHighIssues"]); }
            set { this[PreferenceType.Market, "IsNasdaqNewHighIssues"] = value; }
        }
        public bool IsNasdaqVolumeAdvance
        {
            get { return SafeCast<bool>(this[PreferenceType.Market, "IsNasdaqVolumeAdvance"]); }
            set { this[PreferenceType.Market, "IsNasdaqVolumeAdvance"] = value; }
        }
        #endregion

        #region NYSE
        public bool IsNyseAdvanceIssues
        {
            get { return SafeCast<bool>(this[PreferenceType.Market, "IsNyseAdvanceIssues"]); }
            set { this[PreferenceType.Market, "IsNyseAdvanceIssues"] = value; }
        }
        public bool IsNyseNewHighIssues
        {
            get { return SafeCast<bool>(this[PreferenceType.Market, "IsNyseNewHighIssues"]); }
            set { this[PreferenceType.Market, "IsNyseNewHighIssues"] = value; }
        }
        public bool IsNyseVolumeAdvance
        {
            get { return SafeCast<bool>(this[PreferenceType.Market, "IsNyseVolumeAdvance"]); }
            set { this[PreferenceType.Market, "IsNyseVolumeAdvance"] = value; }
        }
        #endregion

        //Re-raise property changed for the market bar preferences
        void MarketBarPreference_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these names are re-raised; a new market preference must be added here or bound
            // views will not update. A change of "SelectedMarketBarType" also re-raises the
            // Is*Selected flags that depend on it.
            if (e.PropertyName.Equals("IsDefaultEnabled") ||
                e.PropertyName.Equals("IsMarketBarEnabled") ||
                e.PropertyName.Equals("SelectedMarketBarId") ||
                e.PropertyName.Equals("SelectedMarketBarType") ||
                e.PropertyName.Equals("MarketBarCustomLists") ||
                e.PropertyName.Equals("CustomMarketBar") ||
                e.PropertyName.Equals("CustomMarketBarType") ||

                e.PropertyName.Equals("IsAmexAdvanceIssues") ||
                e.PropertyName.Equals("IsAmexNewHighIssues") ||
                e.PropertyName.Equals("IsAmexVolumeAdvance") ||

                e.PropertyName.Equals("IsNasdaqAdvanceIssues") ||
                e.PropertyName.Equals("IsNasdaqNewHighIssues") ||
                e.PropertyName.Equals("IsNasdaqVolumeAdvance") ||

                e.PropertyName.Equals("IsNyseAdvanceIssues") ||
                e.PropertyName.Equals("IsNyseNewHighIssues") ||
                e.PropertyName.Equals("IsNyseVolumeAdvance"))
            {
                // The name is forwarded unchanged, so listeners bound to this object see the
                // store's change as their own.
                RaisePropertyChanged(e.PropertyName);
                // The main name is raised first, so the derived flags are re-read only after the
                // new type has been announced.
                if (e.PropertyName.Equals("SelectedMarketBarType"))
                {
                    RaisePropertyChanged("IsCustomSelected");
                    RaisePropertyChanged("IsAccountSelected");
                    RaisePropertyChanged("IsWatchListSelected");
                    RaisePropertyChanged("IsAllAccountsSelected");
                }
            }
        }

        #endregion

    }
}
