/*
 * Builds option chain rows from spread groups. Each group becomes one row, created by the factory
 * for the strategy, and every spread in that group fills legs into that row from the shared legs
 * dictionary. The returned list always ends with one extra GroupingOptionChainItemData holding an
 * empty Quote and DateTime.MinValue. Its count is therefore the group count plus one, and an empty
 * groups sequence still returns a one-item list.
 */
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class OptionSpreadExtensions
    {
        public static List<BaseOptionChainItemData> ToOptionChainItems(
            this IEnumerable<SpreadGroup> groups, 
            OptionStrategy strategy, 
            string exchangeCode, 
            IDictionary<string, OptionLeg> legs, 
            Quote underlyingQuote)
        {
            List<BaseOptionChainItemData> optionChainItems = new List<BaseOptionChainItemData>();
            foreach (SpreadGroup group in groups)
            {
                optionChainItems.Add(group.ToOptionChainItemData(strategy, exchangeCode, legs, underlyingQuote));
            }

            GroupingOptionChainItemData additionalInfoItem = new GroupingOptionChainItemData(strategy, new Quote(), DateTime.MinValue);
            optionChainItems.Add(additionalInfoItem);
            return optionChainItems;
        }

        public static BaseOptionChainItemData ToOptionChainItemData(
            this SpreadGroup group, 
            OptionStrategy strategy, 
            string exchangeCode, 
            IDictionary<string, OptionLeg> legs, 
            Quote underlyingQuote)
        {
            //Create an optionChainItem based on the strategy
            BaseOptionChainItemData optionChainItemData = OptionChainItemDataFactory.GetItemData(strategy, underlyingQuote);

            //Get the OptionLeg for the spread
            foreach (Spread spread in group.SpreadList)
            {
                // All spreads of a group write into the same row, so a group with two spreads
                // yields one row, not two.
                optionChainItemData.PopulateOptionLegs(spread, exchangeCode, legs);
            }

            return optionChainItemData;
        }
    }
}
