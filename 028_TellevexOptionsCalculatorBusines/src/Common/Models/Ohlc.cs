/*
 * Holds one dated open, high, low and close price record. Every value is set once in the
 * constructor and can only be read after that.
 */
using System;

namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// One day of price history: open, high, low and close.
    /// </summary>
    public class Ohlc
    {
        /// <summary>
        /// No check is made on the order of the prices, so low need not be below open or close.
        /// </summary>
        public Ohlc(DateTime date, double open, double high, double low, double close)
        {
            Date = date;
            Open = open;
            High = high;
            Low = low;
            Close = close;
        }

        public DateTime Date { get; private set; }

        public double Open { get; private set; }

        public double High { get; private set; }

        public double Low { get; private set; }

        public double Close { get; private set; }
    }
}
