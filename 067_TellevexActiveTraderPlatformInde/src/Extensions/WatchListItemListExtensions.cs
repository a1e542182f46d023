/*
 * Extension methods for collections of watch-list rows. They attach quotes from a quote batch by
 * symbol, subscribe and unsubscribe property-changed handlers, and forward cleanup to each row.
 * They also turn WatchListItem entries into CustomWatchListItemData rows and apply a tax-lot
 * service response to the single matching account row, which then reprices its lots through
 * UpdateUnrealizedGainLoss. No state is shared between the methods; every change is made on the
 * rows passed in.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class WatchListItemListExtensions
    {
        /// <summary>
        /// Only quotable rows are touched. Each one takes the first quote whose Symbol equals its
        /// own, so with duplicate symbols in quoteitems the later ones are ignored. If nothing
        /// matches, quoteItem is null and updateItemQuote stays true, so the row's QuoteItem is
        /// cleared to null. The lookup is a linear scan per row.
        /// </summary>
        public static void PopulateQuoteItems(this IEnumerable<BaseWatchListItemData> watchListItems, IEnumerable<QuoteItem> quoteitems)
        {
            foreach ( var item in watchListItems )
            {
                if ( item.IsQuotable )
                {
                    var updateItemQuote = true;
                    var quoteItem = quoteitems.FirstOrDefault(quoteItem => quoteItem.Symbol.Equals(item.Symbol));
                    // The special path runs only when a matching quote exists but is flagged
                    // invalid. An account row whose account type is "5" then has its position's
                    // quote fields defaulted and keeps its previous QuoteItem. Any other row,
                    // including a non-account row, still receives the invalid quote.
                    if ( quoteItem != null && quoteItem.Quote != null && !quoteItem.Quote.IsValidQuote )
                    {
                        var accountItem = item as AccountWatchListItemData;
                        if ( accountItem != null && accountItem.Account.AccountType == "5" )
                        {
                            accountItem.AccountPosition.DefaultQuoteFields(accountItem);
                            updateItemQuote = false;
                        }
                    }
                    if (updateItemQuote)
                        item.QuoteItem = quoteItem; 
                }
            }
        }

        /// <summary>
        /// Event subscription is additive, so calling this twice with the same handler makes it
        /// fire twice per change.
        /// </summary>
        public static void AddPropertyChangedHandler(this IEnumerable<BaseWatchListItemData> watchListItems, PropertyChangedEventHandler handler)
        {
            foreach ( var watchListItem in watchListItems )
            {
                watchListItem.PropertyChanged += handler;
            }
        }

        /// <summary>
        /// Each row first runs its own RemovePropertyChangedEventHandlers, then the given handler
        /// is unsubscribed. Removing a handler that was never added is a no-op for C# events.
        /// </summary>
        public static void RemovePropertyChangedHandler(this IEnumerable<BaseWatchListItemData> watchListItems, PropertyChangedEventHandler handler)
        {
            foreach ( var watchListItem in watchListItems )
            {
                watchListItem.RemovePropertyChangedEventHandlers();
                watchListItem.PropertyChanged -= handler;
            }
        }

        public static void Cleanup(this IEnumerable<BaseWatchListItemData> items)
        {
            foreach ( var baseWatchListItemData in items )
            {
                baseWatchListItemData.Cleanup();
            }
        }

        /// <summary>
        /// Builds one new row per input, in input order. A null handler skips subscription. Any
        /// handler attached here stays until the caller removes it, for example with
        /// RemovePropertyChangedHandler.
        /// </summary>
        public static List<CustomWatchListItemData> ToCustomWatchListItemData(this IEnumerable<WatchListItem> watchListItems, IQuoteService quoteService, PropertyChangedEventHandler handler, Boolean isInternationalEnabled)
        {
            var items = new List<CustomWatchListItemData>();

            foreach ( var item in watchListItems )
            {
                var customWatchlistItem = new CustomWatchListItemData(quoteService, item, isInternationalEnabled);

                if ( handler != null )
                {
                    customWatchlistItem.PropertyChanged += handler;
                }
                items.Add(customWatchlistItem);
            }

            return items;
        }

        public static List<CustomWatchListItemData> ToCustomWatchListItemData(this IEnumerable<WatchListItem> watchListItems, IQuoteService quoteService)
        {
            var items = new List<CustomWatchListItemData>();

            foreach ( var item in watchListItems )
            {
                // This overload attaches no handler and always passes false for
                // isInternationalEnabled.
                var customWatchlistItem = new CustomWatchListItemData(quoteService, item, false);

                items.Add(customWatchlistItem);
            }

            return items;
        }

        /// <summary>
        /// Scans for the account row whose account number, type code (compared as text via
        /// ToString), asset id and symbol all equal the request parameters. A row matching only the
        /// account number lets the scan continue. If no row matches, nothing changes.
        /// </summary>
        public static void UpdateTaxLots(this IEnumerable<BaseWatchListItemData> items, Tellevex.Kali.Common.Abstractions.Response<TaxLotRequest, ResponseWrapper<System.Collections.ObjectModel.ReadOnlyObservableCollection<TaxLot>>> serviceResponse)
        {
            foreach ( var item in items )
            {
                var accountItem = item as AccountWatchListItemData;
                if ( accountItem != null && accountItem.AccountNumber == serviceResponse.Params.AccountNumber )
                {
                    if ( accountItem.AccountPosition.AccountTypeCode.ToString() == serviceResponse.Params.AccountType &&
                        accountItem.AccountPosition.AssetId == serviceResponse.Params.AssetId &&
                        accountItem.Symbol == serviceResponse.Params.Symbol )
                    {
                        // A null response is stored as it is and the flags are still cleared, so
                        // the row leaves the in-progress state even when no lots came back.
                        accountItem.TaxLots = serviceResponse.Result.Response;
                        accountItem.TaxLotsDirty = false;
                        accountItem.TaxLotsInProgress = false;
                        if ( serviceResponse.Result.Response != null && accountItem.QuoteItem != null && accountItem.QuoteItem.Quote != null )
                        {
                            // Gains are priced from the row's current quote, so QuoteItem and its
                            // Quote must already be attached. A row without a quote is not priced
                            // here.
                            accountItem.TaxLots.UpdateUnrealizedGainLoss(accountItem.QuoteItem.Quote.Security.SCCode,
                               accountItem.QuoteItem.Quote.LastPrice, accountItem.QuoteItem.Quote.AskPrice, accountItem.QuoteItem.Quote.BidPrice, accountItem.AccountPosition.ConversionRatio);    
                        }

                        // Only the first fully matching row is updated; duplicate rows later in
                        // the sequence keep their old lots.
                        break;
                    }
                }
            }
        }
    }
}
