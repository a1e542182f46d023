using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    /// <summary>
    /// Extensions to the watchlist edit item list
    /// </summary>
    public static class WatchListEditItemListExtensions
    {
        /// <summary>
        /// Unsubscribes the services (called when the display is not needed)
        /// </summary>
        /// <param name="items">the watchlist edit items</param>
        public static void UnsubscribeFromServices(this IEnumerable<CustomWatchListItemData> items)
        {
            foreach (var item in items)
            {
                // Every item is unsubscribed, and an empty sequence does nothing.
                item.UnsubscribeFromQuoteService();
            }
        }
        ///<summary>
        /// Cancels any updates that are in progress.
        ///</summary>
        ///<param name="items">The watchlist edit items.</param>
        public static void CancelUpdates(this IEnumerable<CustomWatchListItemData> items)
        {
            foreach (var item in items)
            {
                // Each item's update is cancelled on its own; an exception from one item stops the
                // loop before the remaining items.
                item.CancelUpdate();
            }
        }
    }
}
