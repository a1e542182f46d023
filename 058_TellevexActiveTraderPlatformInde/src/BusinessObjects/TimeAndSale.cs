using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// One time-and-sales entry of a quote: the trade's price, size and time, whether it came in
    /// extended hours or as an option sales condition, and its tick against the quote.
    /// </summary>
    public class TimeAndSale
    {
        /// <summary>
        /// Tick of a trade at or above the ask.
        /// </summary>
        public const string UpTick = "U";

        /// <summary>
        /// Tick of a trade at or below the bid.
        /// </summary>
        public const string DownTick = "D";

        public TimeAndSale(bool isExtendedHours, bool isOptionSalesCondition)
        {
            IsExtendedHours = isExtendedHours;
            IsOptionSalesCondition = isOptionSalesCondition;
            Tick = string.Empty;
        }

        public bool IsExtendedHours { get; private set; }

        public bool IsOptionSalesCondition { get; private set; }

        /// <summary>
        /// A print that corrects an earlier trade rather than a new trade.
        /// </summary>
        public bool IsTradeCorrectionTick { get; set; }

        /// <summary>
        /// The trade's price; no value for a print that carried none.
        /// </summary>
        public double? Price { get; set; }

        public long Size { get; set; }

        public DateTime? Date { get; set; }

        public string Tick { get; set; }

        /// <summary>
        /// The tick of this trade against the quote's ask and bid: up at or above the ask, down at
        /// or below the bid, none between them or when the quote has no bid and ask.
        /// </summary>
        public string GetTickTrend(double askPrice, double bidPrice)
        {
            if (askPrice > 0 && Price >= askPrice)
            {
                return UpTick;
            }
            if (bidPrice > 0 && Price <= bidPrice)
            {
                return DownTick;
            }
            return string.Empty;
        }
    }
}
