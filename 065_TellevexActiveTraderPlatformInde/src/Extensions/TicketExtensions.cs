namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

    /// <summary>
    /// The small text, number and reply helpers the tickets and Trade Armor call in extension form.
    /// </summary>
    public static class TicketExtensions
    {
        /// <summary>Cuts (does not round) to the given number of decimals: 2.34567 → 2.345.</summary>
        public static double TruncateDouble(this double value, int digits)
        {
            double factor = Math.Pow(10, digits);
            return Math.Truncate(value * factor) / factor;
        }

        /// <summary>Rounds up (away from zero) to the given number of decimals: 8.5 → 9.</summary>
        public static decimal RoundUp(this decimal value, int digits)
        {
            decimal factor = (decimal)Math.Pow(10, digits);
            return value >= 0 ? Math.Ceiling(value * factor) / factor : Math.Floor(value * factor) / factor;
        }

        /// <summary>The text without its HTML tags (the servers' messages carry markup).</summary>
        public static string RemoveTags(this string source)
        {
            return HTMLParser.RemoveTags(source);
        }

        /// <summary>
        /// Whether the passthrough reply succeeded: no PSL_STATUS, or PSL_STATUS 1 or 3 (the rule of
        /// ResponseWrapper.ParseMauiStatus).
        /// </summary>
        public static bool IsMauiSuccessNode(this XDocument xml)
        {
            if (xml == null || xml.Root == null)
            {
                return false;
            }
            var status = xml.Descendants().FirstOrDefault(e => e.Name.LocalName == "PSL_STATUS");
            return status == null || status.Value == "1" || status.Value == "3";
        }

        /// <summary>The reply's order state (RESPONSE_IND: "V" verified, "A" accepted).</summary>
        public static string GetTradeState(this XDocument xml)
        {
            var indicator = xml.Descendants().FirstOrDefault(e => e.Name.LocalName == "RESPONSE_IND");
            return indicator == null ? string.Empty : indicator.Value;
        }
    }
}
