using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    /// <summary>
    /// Extensions to the Position list
    /// </summary>
    public static class PositionListExtensions
    {
        /// <summary>
        /// Converts the positions to watch list items
        /// </summary>
        /// <param name="positions">the positions</param>
        /// <param name="account">the associated account</param>
        /// <param name="handler">the PropertyChanged delegate</param>
        /// <returns>the list of watch list items</returns>
        public static List<AccountWatchListItemData> ToWatchListItemData(
            this IEnumerable<Position> positions, 
            Account account, 
            PropertyChangedEventHandler handler)
        {
            var items = new List<AccountWatchListItemData>();

            // Null positions and zero-quantity positions are skipped, so closed holdings produce
            // no rows; an empty source gives an empty list.
            foreach (var position in from pos in positions where pos != null && pos.Quantity != 0 select pos)
            {
                var item = new AccountWatchListItemData(position, account);
                // Each row subscribes the handler once; callers must detach it themselves, since
                // nothing here removes it.
                item.PropertyChanged += handler;

                //  quotes service only quotes positions with isfdiccoreposition == false, isfixedincome == false, and isquotable == true
                if (        position.IsFDICCorePosition 
                        || (position.IsFixedIncome != null && position.IsFixedIncome.Value) 
                        || !position.IsQuotable)
                    DefaultQuoteFields(position, item);

                // Quotable rows are added without a QuoteItem and rely on the quote service to
                // fill it later.
                items.Add(item);
            }

            return items;
        }


        /// <summary>
        /// Converts the static positions list to watch list items
        /// </summary>
        /// <param name="allPositions">the static positions list</param>
        /// <param name="accounts">the accounts</param>
        /// <param name="handler">the PropertyChanged delegate</param>
        /// <returns>the list of watch list items</returns>
        public static List<AccountWatchListItemData> ToWatchListItemData(
            this IDictionary<string, ReadOnlyObservableCollection<Position>> allPositions,
            IEnumerable<Account> accounts,
            PropertyChangedEventHandler handler)
        {
            var items = new List<AccountWatchListItemData>();
            foreach (var mapping in allPositions)
            {
                // Positions keyed by an account number absent from the accounts list are dropped
                // entirely; if several accounts share a number, the first one wins.
                var account = accounts.FirstOrDefault(a => a.Number == mapping.Key);

                if (account != null)
                {
                    foreach (var position in from pos in mapping.Value where pos != null && pos.Quantity != 0 select pos)
                    {
                        var item = new AccountWatchListItemData(position, account);

                        //
                        //  quotes service only quotes positions with isfdiccoreposition == false, isfixedincome == false, and isquotable == true
                        //
                        if (position.IsFDICCorePosition
                            || (position.IsFixedIncome != null && position.IsFixedIncome.Value)
                            || !position.IsQuotable)
                            DefaultQuoteFields(position, item);

                        // Here the handler is attached after the default quote is set, so that
                        // assignment raises no notification to the handler, unlike the
                        // single-account overload.
                        item.PropertyChanged += handler;
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Subscribes to position collection changes
        /// </summary>
        /// <param name="positionLists">the position lists</param>
        /// <param name="handler">the CollectionChanges deleage</param>
        public static void SubscribeToCollectionChanges(
            this IEnumerable<ReadOnlyObservableCollection<Position>> positionLists,
            NotifyCollectionChangedEventHandler handler)
        {
            // Each call adds the handler again, so subscribing twice without unsubscribing
            // delivers every change twice.
            foreach (var list in positionLists)
            {
                ((INotifyCollectionChanged)list).CollectionChanged += handler;
            }
        }

        /// <summary>
        /// Unsubscribes the position collection changes
        /// </summary>
        /// <param name="positionLists">the position lists</param>
        /// <param name="handler">the CollectionChanges deleage</param>
        public static void UnsubscribeFromCollectionChanges(
            this IEnumerable<ReadOnlyObservableCollection<Position>> positionLists,
            NotifyCollectionChangedEventHandler handler)
        {
            // Removing a handler that was never added does nothing, so this is harmless on lists
            // that were never subscribed.
            foreach (var list in positionLists)
            {
                ((INotifyCollectionChanged)list).CollectionChanged -= handler;
            }
        }

        /// <summary>
        /// Sets the default quote values for the watch list item
        /// </summary>
        /// <param name="currentPosition">the position</param>
        /// <param name="item">the watch list item</param>
        public static void DefaultQuoteFields(this Position currentPosition, AccountWatchListItemData item)
        {
           // The symbol and description come from the position itself because there is no quote
           // service data to take them from.
           var security = new Security
                                  {
                                      Symbol = currentPosition.Symbol, 
                                      Description = currentPosition.InstrumentName
                                  };

            var quote = new Quote
            {
                Security = security,
                LastPrice = currentPosition.MostRecentPrice
            };

            // This replaces any QuoteItem the row already had.
            item.QuoteItem = new QuoteItem { Quote = quote };
        }
    }
}
