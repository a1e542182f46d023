/*
 * Turns a dictionary of option legs into option chain rows and refreshes leg quotes. Legs with the
 * same expiration, strike, adjustment flag and adjusted index share one key, so they are collected
 * into one row per key. Each leg is added to that row under its SubType, so a call and a put at
 * the same strike end up in the same row. Quote refreshes match legs to quote items by contract
 * symbol.
 */
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class OptionLegListExtensions
    {
        public static List<BaseOptionChainItemData> ToOptionChainItemDataList(this Dictionary<string, OptionLeg> optionLegs, Quote quote, OptionStrategy strategy)
        {
            // Null or empty input returns null, not an empty list.
            if (optionLegs == null || optionLegs.Count == 0)
                return null;

            //build a dictionary of BaseOptionChainItemData items based on the strategy.
            Dictionary<string, BaseOptionChainItemData> itemDictionary = new Dictionary<string, BaseOptionChainItemData>();
            foreach (OptionLeg leg in optionLegs.Values)
            {
                string symbol = leg.ItemKey();
                BaseOptionChainItemData item = null;
                item = itemDictionary.GetItem(symbol, strategy, leg.OptionQuote);
                item.AddLeg(leg, leg.SubType);
            }

            return itemDictionary.Values.ToList();
        }

        public static void UpdateQuotes(this IEnumerable<OptionLeg> legs, List<QuoteItem> quoteItems)
        {
            QuoteItem quoteItem;
            // Quote items whose Quote is null are dropped first. If two remaining items have the
            // same Symbol, ToDictionary throws. Legs with no matching symbol keep their current
            // quote.
            Dictionary<string, QuoteItem> quoteDictionary = quoteItems.Where(qItem => qItem.Quote != null).ToDictionary(qItem => qItem.Symbol);
            foreach (OptionLeg leg in legs)
            {
                if (quoteDictionary.TryGetValue(leg.Contract, out quoteItem))
                {
                    leg.OptionQuote = quoteItem.Quote;
                }
            }
        }

        public static string ItemKey(this OptionLeg leg)
        {
            return string.Format("{0},{1},{2},{3}", leg.ExpirationDate, leg.Strike, leg.IsAdjustedOption, leg.AdjustedIndex);
        }
        
        public static bool IsCallSide(this OptionLeg leg)
        {
            return leg != null && leg.SubType == "Call";
        }
    }
}
