/*
 * Pushes a single incoming quote into option chain rows and into the leg dictionary.
 */
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class QuoteItemExtensions
    {
        public static void UpdateOptionChainQuotes(this QuoteItem quoteItem, IEnumerable<BaseOptionChainItemData> optionChainItems)
        {
            foreach (BaseOptionChainItemData item in optionChainItems)
            {
                // Each row gets its own one-element list, so every row is offered the same quote.
                item.UpdateLegQuotes(new List<Quote>{quoteItem.Quote});
            }
        }

        public static void UpdateOptionLegQuotes(this QuoteItem quoteItem, IDictionary<string, OptionLeg> optionLegs)
        {
            // The exchange code is removed from the symbol before the lookup. A symbol that is not
            // a key in the dictionary changes nothing.
            string symbol = quoteItem.Symbol.RemoveExchangeCode();
            if (optionLegs.ContainsKey(symbol))
                optionLegs[symbol].OptionQuote = quoteItem.Quote;
        }

    }
}
