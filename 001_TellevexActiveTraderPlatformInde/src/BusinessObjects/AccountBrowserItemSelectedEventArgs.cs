/*
 * Carries one selection from the account browser. Each static factory sets the item type, the
 * matching payload and a preference type. The two computed properties then read the name and ID
 * from that payload according to the item type. Only the payload that matches
 * AccountBrowserItemType is ever set, and the others stay null. CanExecute is the one public
 * setter, used to carry an answer back from event handlers.
 */
using System;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class AccountBrowserItemSelectedEventArgs : EventArgs, ISelectedAccountBrowserMenuItem, ISelectedWatchListPreference
    {
        /// <summary>
        /// Private so that instances come only from the Create methods, which keep the item type
        /// and its payload consistent.
        /// </summary>
        private AccountBrowserItemSelectedEventArgs()
        { }

        public static AccountBrowserItemSelectedEventArgs CreateForAccount(Account account)
        {
            return new AccountBrowserItemSelectedEventArgs 
            { 
                AccountBrowserItemType = WatchListType.Account,
                Account = account,
                PreferenceType = WatchListPreferenceTypes.Accounts
            };
        }

        public static AccountBrowserItemSelectedEventArgs CreateForAccountGroup(AccountGroup accountGroup)
        {
            return new AccountBrowserItemSelectedEventArgs
            {
                AccountBrowserItemType = WatchListType.AccountGroup,
                AccountGroup = accountGroup,
                PreferenceType = WatchListPreferenceTypes.AccountGroup
            };
        }

        public static AccountBrowserItemSelectedEventArgs CreateForAllAccounts()
        {
            return new AccountBrowserItemSelectedEventArgs 
            { 
                AccountBrowserItemType = WatchListType.AllAccounts,
                PreferenceType = WatchListPreferenceTypes.AllAccounts
            };
        }

        public static AccountBrowserItemSelectedEventArgs CreateForCustom(WatchList watchlist)
        {
            return new AccountBrowserItemSelectedEventArgs 
            { 
                AccountBrowserItemType = WatchListType.CustomWatchlist,
                WatchList = watchlist,
                PreferenceType = WatchListPreferenceTypes.Watchlist
            };
        }

        /// <summary>
        /// PreferenceType is not set here, so it keeps the enum's default value. The given name is
        /// stored as both the list's name and its ID.
        /// </summary>
        public static AccountBrowserItemSelectedEventArgs CreateForPredefined(string watchListName)
        {
            return new AccountBrowserItemSelectedEventArgs 
            {
                AccountBrowserItemType = WatchListType.PredefinedWatchlist,
                PredefinedListName = watchListName
            };
        }

        public WatchListType AccountBrowserItemType { get; private set; }
        /// <summary>
        /// Display name chosen by item type: the account Number for accounts, Name for custom
        /// lists, the stored name for predefined lists and GroupName for groups. AllAccounts
        /// matches no case and yields null.
        /// </summary>
        public string WatchListName 
        { 
            get
            {
                string name = null;
                switch (AccountBrowserItemType)
                {
                    case WatchListType.Account:
                        name = Account.Number;
                        break;

                    case WatchListType.CustomWatchlist:
                        name = WatchList.Name;
                        break;

                    case WatchListType.PredefinedWatchlist:
                        name = PredefinedListName;
                        break;

                    case WatchListType.AccountGroup:
                        name = AccountGroup.GroupName;
                        break;
                }

                return name;
            }
        }
        /// <summary>
        /// Identifier used to find the item again. Unlike WatchListName, a custom list yields its
        /// SequenceId and a group its GroupId. Accounts and predefined lists return the same value
        /// as their name, and AllAccounts returns null. SelectAccountBrowserItem in
        /// AccountBrowserMenuItems matches on these same values.
        /// </summary>
        public string WatchListUniqueID
        {
            get
            {
                string uniqueId = null;
                switch (AccountBrowserItemType)
                {
                    case WatchListType.Account:
                        uniqueId = Account.Number;
                        break;

                    case WatchListType.CustomWatchlist:
                        uniqueId = WatchList.SequenceId;
                        break;

                    case WatchListType.PredefinedWatchlist:
                        uniqueId = PredefinedListName;
                        break;

                    case WatchListType.AccountGroup:
                        uniqueId = AccountGroup.GroupId;
                        break;
                }

                return uniqueId;
            }
        }
        public Account Account { get; private set; }
        public AccountGroup AccountGroup { get; private set; }
        public WatchList WatchList { get; private set; }
        public string PredefinedListName { get; private set; }
        public WatchListPreferenceTypes PreferenceType { get; private set; }
        /// <summary>
        /// Subscribers of AccountBrowserSelectionCanExecute write their answer here, and the raiser
        /// reads it back after invoking them.
        /// </summary>
        public bool CanExecute { get; set; }
    }
}
