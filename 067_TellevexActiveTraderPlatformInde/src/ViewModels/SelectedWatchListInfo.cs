using System;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Provides the information required to determine what the selected WatchList is, that is,
    /// the WatchList that is currently active or visible on the watch list panel of the 
    /// Profit/Loss monitor (PPL). This information can be a specific watch list, identified
    /// by its sequence id, an account, identified by the account's number, or a predefined watch list.
    /// (e.g., "Open Positions" or "Staff Accounts").
    /// </summary>
    /// <remarks>
    /// This is a simple wrapper around a few properties that identify a particular watch list.
    /// Its purpose is to simply encapsulate the different ways that we can identify watch lists, namely,
    /// using a watch list sequence ID, or an account number, or a pre-defined string. Pre-defined watch lists are
    /// static (or somehow always different), in other words, they are not user-defined and they are not associated
    /// with particular account. Examples of such watch lists are, "Open Positions" and "Staff Accounts"
    /// </remarks>
    public class SelectedWatchListInfo : ISelectedWatchListInfo
    {
        /// <summary>
        /// No constructor sets PreferenceType. Callers must set it to match the identifier they
        /// supplied, because PreferenceKey reads only the member that PreferenceType selects.
        /// </summary>
        public SelectedWatchListInfo()
        { }

        /// <summary>
        /// A null watch list leaves WatchList null. PreferenceKey then throws if PreferenceType is
        /// WatchList.
        /// </summary>
        public SelectedWatchListInfo(WatchList watchlist)
        {
            if (watchlist != null)
            {
                WatchList = watchlist;
            }
        }
        public SelectedWatchListInfo(Account account)
        {
            if (account != null)
            {
                Account = account;
            }
        }
        /// <summary>
        /// This constructor also carries account group names, since the AccountGroup case reads
        /// PredefinedWatchListName too.
        /// </summary>
        public SelectedWatchListInfo(string predefinedWatchListName)
        {
            PredefinedWatchListName = predefinedWatchListName;
        }

        /// <summary>
        /// Gets the WatchList that is selected or active, if any.
        /// </summary>
        public WatchList WatchList
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets/sets the watch list preference type. Used to distinguish between watch lists 
        /// and accounts when storing user preferences for watch list.
        /// </summary>
        public WatchListPreferenceTypes PreferenceType
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets the Account that is selected or active, if any.
        /// </summary>
        public Account Account
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the predefined WatchList that is selected or active, if any
        /// </summary>
        public string PredefinedWatchListName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the preference key to use to identify this object when persisting sort descriptors for the watchlist(s).
        /// </summary>
        public string PreferenceKey
        {
            get
            {
                // The key is recomputed on every read, so it follows later changes to
                // PreferenceType.
                return GetWatchListPreferenceKey();
            }
        }

        /// <summary>
        /// Gets the preference key to use to identify this object when persisting sort descriptors for the watchlist(s).
        /// </summary>
        /// <returns></returns>
        private string GetWatchListPreferenceKey()
        {
            string preferenceKey;

            // Each case requires its own identifier and throws when it is absent. An empty
            // predefined or group name counts as absent.
            switch (PreferenceType)
            {
                case WatchListPreferenceTypes.WatchList:
                    if (WatchList == null)
                    {
                        throw new ArgumentNullException("Watch list information may not be null.");
                    }

                    preferenceKey = WatchList.SequenceId;
                    break;

                case WatchListPreferenceTypes.Account:
                    if(Account == null)
                    {
                        throw new ArgumentNullException("Account information may not be null.");
                    }

                    preferenceKey = Account.Number;
                    break;

                case WatchListPreferenceTypes.PredefinedWatchlist:
                    if (string.IsNullOrEmpty(PredefinedWatchListName))
                    {
                        throw new ArgumentNullException("Predefined layout information may not be null.");
                    }

                    preferenceKey = PredefinedWatchListName;
                    break;

                case WatchListPreferenceTypes.AccountGroup:
                    if (string.IsNullOrEmpty(PredefinedWatchListName))
                    {
                        throw new ArgumentNullException("Account Group information may not be null.");
                    }

                    // An account group and a predefined list with the same name produce the same
                    // key.
                    preferenceKey = PredefinedWatchListName;
                    break;
                // Any other preference type yields an empty key instead of throwing.
                default:
                    preferenceKey = string.Empty;
                    break;
            }

            return preferenceKey;
        }
    }
}
