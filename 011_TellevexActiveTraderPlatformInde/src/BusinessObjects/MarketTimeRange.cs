using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Defines an open and close date of Market Time Range.
    /// </summary>
    public class MarketTimeRange
    {
        /// <summary>
        /// Either time may be null when the market has no open or close value.
        /// </summary>
        public DateTime? Open { get; set; }
        public DateTime? Close { get; set; }

        public MarketTimeRange(DateTime? open, DateTime? close)
        {
            Open = open;
            Close = close;
        }
    }
}
