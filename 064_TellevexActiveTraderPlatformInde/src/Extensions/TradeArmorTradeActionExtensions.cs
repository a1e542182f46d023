/*
 * Maps a trade action to the short code used for Trade Armor.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class TradeArmorTradeActionExtensions
    {
        /// <summary>
        /// These four codes are the only non-empty values ToTradeArmorAbbreviation returns.
        /// </summary>
        public const string TradeActionAbbrBuy = "B";
        public const string TradeActionAbbrSell = "S";
        public const string TradeActionAbbrSellShort = "SS";
        public const string TradeActionBuyToCover = "BC";
        
        /// <summary>
        /// Buy, Sell, SellShort and BuyCover map to B, S, SS and BC; any other action leaves
        /// string.Empty, so an empty result means no mapping exists.
        /// </summary>
        public static string ToTradeArmorAbbreviation(this Trade.Actions action)
        {
            var abbreviation = string.Empty;
            switch(action)
            {
                case Trade.Actions.Buy:
                   abbreviation = TradeActionAbbrBuy;
                   break;
                case Trade.Actions.Sell:
                   abbreviation = TradeActionAbbrSell;
                   break; 
                case Trade.Actions.SellShort:
                   abbreviation = TradeActionAbbrSellShort;
                   break; 
                case Trade.Actions.BuyCover:
                   abbreviation = TradeActionBuyToCover;
                  break; 
            }

            return abbreviation;
        }
    }
}
