/*
 * Chooses a description builder by the security type of the trade. A static constructor fills a
 * dictionary once, with an equity builder and an option builder. Build looks up that dictionary
 * and falls back to the equity builder when the trade has no security.
 */
#region Namespaces

using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public static class TradeDescriptionBuilder
    {
        #region Data members

        private static readonly IDescriptionBuilder defaultDescBuilder;
        private static readonly IDictionary<SecurityType, IDescriptionBuilder> tradeDescBuilders;

        #endregion

        #region Constructors

        static TradeDescriptionBuilder()
        {
            tradeDescBuilders = new Dictionary<SecurityType, IDescriptionBuilder>();
            tradeDescBuilders.Add(SecurityType.Equity, new EquityTradeDescriptionBuilder());
            tradeDescBuilders.Add(SecurityType.Option, new OptionDescriptionBuilder());

            // The default is the same equity instance already held in the dictionary, not a second
            // builder.
            defaultDescBuilder = tradeDescBuilders[SecurityType.Equity];
        }

        #endregion        

        #region Methods
        
        public static string Build(Trade trade, Quote quote)
        {
            string desc = "Not available.";            
            // A trade with no security yet is described as an equity trade rather than reported as
            // unavailable.
            if (trade.Security == null)
            {
                desc = defaultDescBuilder.Build(trade, quote);
                return desc;
            }

            SecurityType secType = trade.Security.Type;
            IDescriptionBuilder descBuilder = null;
            // A security type with no registered builder leaves the initial "Not available." text
            // as the result.
            if (tradeDescBuilders.ContainsKey(secType))
            {
                descBuilder = tradeDescBuilders[secType];
                desc = descBuilder.Build(trade, quote);
            }

            return desc;
        }

        #endregion
    }
}
