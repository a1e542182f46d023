/*
 * Read-only view of the selected watch list: its type, name and unique ID, plus the Account and
 * WatchList objects tied to that selection.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Describes the watch list that is currently selected.
    /// </summary>
    public interface ISelectedWatchList
    {
        WatchListType WatchListType
        {
            get;
        }

        string WatchListName
        {
            get;
        }

        string WatchListUniqueID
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
