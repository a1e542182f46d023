using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// One of the day's biggest option trades of the LiveVol reply (OptionStatisticsParser).
    /// </summary>
    public class OptionTrade
    {
        public string UnderlyingSymbol { get; set; }

        public string OptionSymbol { get; set; }

        public DateTime TradeTime { get; set; }

        public string VendorDisplay { get; set; }

        public int Quantity { get; set; }

        public double Price { get; set; }

        public string Exchange { get; set; }

        public string TradeCondition { get; set; }

        public double Bid { get; set; }

        public double Ask { get; set; }

        public double IV30 { get; set; }

        public double UnderlyingPrice { get; set; }

        /// <summary>
        /// "C" or "P", read from the option symbol; empty when the symbol is not an option symbol.
        /// </summary>
        public string CallPutIndicator
        {
            get { var m = ParseSymbol(); return m.Success ? m.Groups["cp"].Value : string.Empty; }
        }

        /// <summary>
        /// The expiration date the option symbol holds (yyMMdd after the root).
        /// </summary>
        public DateTime OptionExpirationDate
        {
            get
            {
                var m = ParseSymbol();
                DateTime date;
                return m.Success && DateTime.TryParseExact(m.Groups["date"].Value, "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                    ? date : DateTime.MinValue;
            }
        }

        /// <summary>
        /// The strike the option symbol holds: as written ("-IBM161216C152.5"), or in thousandths
        /// when it has the eight digits of an OCC symbol ("IBM   161216C00152500").
        /// </summary>
        public double OptionStrikePrice
        {
            get
            {
                var m = ParseSymbol();
                if (!m.Success)
                {
                    return 0;
                }
                var strike = m.Groups["strike"].Value;
                var value = double.Parse(strike, CultureInfo.InvariantCulture);
                return strike.Length == 8 && strike.IndexOf('.') < 0 ? value / 1000 : value;
            }
        }

        private static readonly Regex OptionSymbolPattern = new Regex(@"^-?[A-Z0-9.]+?\s*(?<date>\d{6})(?<cp>[CP])(?<strike>\d+(\.\d+)?)$");

        private Match ParseSymbol()
        {
            return OptionSymbolPattern.Match((OptionSymbol ?? string.Empty).Trim().ToUpperInvariant());
        }
    }
}
