using System;

namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// The quote of the underlying symbol. Status is the quote service's error code ("0" when
    /// the quote is valid), ErrorText its message otherwise.
    /// </summary>
    public class Script
    {
        public string Status { get; set; }

        public string ErrorText { get; set; }

        public string Symbol { get; set; }

        public string FullName { get; set; }

        public string SecurityType { get; set; }

        public DateTime QuoteDate { get; set; }

        public double Last { get; set; }

        public double Change { get; set; }

        public double PercentageChange { get; set; }

        public double High { get; set; }

        public double Low { get; set; }

        public double Open { get; set; }

        public int Volume { get; set; }

        public double Bid { get; set; }

        public int BidSize { get; set; }

        public double Ask { get; set; }

        public int AskSize { get; set; }
    }
}
