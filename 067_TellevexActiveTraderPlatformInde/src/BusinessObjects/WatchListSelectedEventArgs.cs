/*
 * Describes one watch-list selection and is the payload of the menu's selection events; it also
 * serves as the selected-list and preference-lookup interfaces. Instances come only from the
 * static factories because the constructor is private, and every property setter is private, so a
 * created instance keeps its values. Account and custom selections carry their source object and a
 * preference key. The three aggregate selections share one WatchListType and differ only in
 * PreferenceType.
 */
using System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class WatchListSelectedEventArgs : EventArgs, ISelectedWatchList, DataServices.ISelectedWatchListInfo,
                                              ISelectedWatchListPreference
    {
        #region Construction
        WatchListSelectedEventArgs()
        {

        }
        #endregion

        #region WatchList Creators
        /// <summary>
        /// A null account throws here because account.Number is read for the key. The key is the
        /// account number, the same value WatchListUniqueID returns for accounts.
        /// </summary>
        public static WatchListSelectedEventArgs CreateForAccount(Account account)
        {
            return new WatchListSelectedEventArgs { 
                WatchListType = WatchListType.Account, 
                Account = account,
                 PreferenceType = WatchListPreferenceTypes.Account,
                 PreferenceKey = account.Number
            };
        }
        /// <summary>
        /// Aggregate selections set no Account, WatchList or PreferenceKey, so those stay null, and
        /// WatchListName and WatchListUniqueID return null for them.
        /// </summary>
        public static WatchListSelectedEventArgs CreateForAllWatchList()
        {
            return new WatchListSelectedEventArgs
            {
                WatchListType = WatchListType.AllAccountsAllWatchlists,
                PreferenceType = WatchListPreferenceTypes.AllAccountsAllWatchlists
            };
        }
        /// <summary>
        /// Shares WatchListType.AllAccountsAllWatchlists with the other aggregate factories; the
        /// AllAccounts preference type is the only thing that tells it apart.
        /// </summary>
        public static WatchListSelectedEventArgs CreateForAllAccounts()
        {
            return new WatchListSelectedEventArgs
            {
                WatchListType = WatchListType.AllAccountsAllWatchlists,
                PreferenceType = WatchListPreferenceTypes.AllAccounts
            };
        }
        public static WatchListSelectedEventArgs CreateForAllCustom()
        {
            return new WatchListSelectedEventArgs
            {
                WatchListType = WatchListType.AllAccountsAllWatchlists,
                PreferenceType = WatchListPreferenceTypes.AllWatchlists
            };
        }
        /// <summary>
        /// Keyed by SequenceId rather than by name, so two lists with the same name still get
        /// separate preference entries.
        /// </summary>
        public static WatchListSelectedEventArgs CreateForCustom(WatchList watchlist)
        {
            return new WatchListSelectedEventArgs
            {
                WatchListType = WatchListType.Custom,
                WatchList = watchlist,
                PreferenceType = WatchListPreferenceTypes.Custom,
                PreferenceKey = watchlist.SequenceId
            };
        }
        #endregion

        #region Properties
        #region Public
        public WatchListType WatchListType { get; private set; }
        /// <summary>
        /// For accounts this yields the account number, not Account.Name. For custom lists it
        /// yields the list name, and any other type gives null.
        /// </summary>
        public string WatchListName
        {
            get
            {
                string name = null;
                switch (this.WatchListType)
                {
                    case WatchListType.Account:
                        name = this.Account.Number;
                        break;
                    case WatchListType.Custom:
                        name = this.WatchList.Name;
                        break;
                }
                return name;
            }
        }
        /// <summary>
        /// For account and custom selections this returns the same value that was stored as
        /// PreferenceKey; for the aggregate selections it returns null.
        /// </summary>
        public string WatchListUniqueID
        {
            get
            {
                string uniqueId = null;
                switch (this.WatchListType)
                {
                    case WatchListType.Account:
                        uniqueId = this.Account.Number;
                        break;
                    case WatchListType.Custom:
                        uniqueId = this.WatchList.SequenceId;
                        break;
                }
                return uniqueId;
            }
        }
        public Account Account { get; private set; }
        public WatchList WatchList { get; private set; }
        #endregion

        #region ISelectedWatchListInfo
        public WatchListPreferenceTypes PreferenceType { get; private set; }
        public string PreferenceKey { get; private set; }
        #endregion

        #endregion
    }
}
