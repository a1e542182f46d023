/*
 * Attaches or detaches one PropertyChanged handler across a set of quote items. It also fans quote
 * updates out to the leg dictionary by calling the single-item UpdateOptionLegQuotes for each
 * item.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class QuoteItemListExtensions
    {
        public static void SubscribeToQuoteUpdates(this IEnumerable<QuoteItem> quoteItems, PropertyChangedEventHandler handler)
        {
            foreach (QuoteItem quoteItem in quoteItems)
            {
                // Removing before adding stops a repeated subscribe from attaching the handler
                // twice. Removing a handler that is not attached does nothing on a standard event.
                quoteItem.PropertyChanged -= handler;
                quoteItem.PropertyChanged += handler;
            }
        }

        public static void UnsubscribeFromQuoteUpdates(this IEnumerable<QuoteItem> quoteItems, PropertyChangedEventHandler handler)
        {
            if (quoteItems == null)
                return;

            foreach (QuoteItem quoteItem in quoteItems)
            {
                quoteItem.PropertyChanged -= handler;
            }
        }


        /// <summary>
        /// A null sequence returns without doing anything, as in UnsubscribeFromQuoteUpdates.
        /// </summary>
        public static void UpdateOptionLegQuotes(this IEnumerable<QuoteItem> quoteItems, IDictionary<string, OptionLeg> optionLegs)
        {
            if (quoteItems == null)
                return;

            foreach (QuoteItem quote in quoteItems)
            {
                quote.UpdateOptionLegQuotes(optionLegs);
            }
        }
    }
}
