using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Describes the preference of the watch list that is currently selected.
    /// </summary>
    public interface ISelectedWatchListPreference
    {
        /// <summary>
        /// This preference type applies to the account and the watch list below.
        /// </summary>
        WatchListPreferenceTypes PreferenceType
        {
            get;
        }

        Account Account
        {
            get;
        }

        WatchList WatchList
        {
            get;
        }
    }
}
