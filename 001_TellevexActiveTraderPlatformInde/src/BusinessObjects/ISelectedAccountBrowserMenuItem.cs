namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Interface for Selected Menu items in the Account Browser.
    /// </summary>
    public interface ISelectedAccountBrowserMenuItem
    {
        /// <summary>
        /// Gets Account Browser Item Type.
        /// </summary>
        WatchListType AccountBrowserItemType 
        {
            // Kind of the selected entry.
            get; 
        }

        /// <summary>
        /// Gets WatchList Name.
        /// </summary>
        string WatchListName 
        { 
            get; 
        }

        /// <summary>
        /// Gets WatchList Unique ID.
        /// </summary>
        string WatchListUniqueID
        {
            get;
        }

        /// <summary>
        /// Gets Account.
        /// </summary>
        Account Account
        {
            // Both an account and a watch list are exposed. This interface does not say which one
            // is set for a given item type.
            get;
        }

        /// <summary>
        /// Gets WatchList.
        /// </summary>
        WatchList WatchList 
        { 
            get; 
        }
    }
}
