/*
 * Computes CCI from the bars' typical prices, recomputing the mean and the mean absolute deviation
 * for each bar's window. The factory caches one series per period.
 */
using System;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Commodity channel index: (typical price - its SMA) / (0.015 * mean absolute deviation from
    /// that SMA), all over the period; 0 when the deviation is 0.
    /// </summary>
    public class Cci : DataSeries
    {
        public Cci(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // Output starts at period - 1, the first bar with a full window of prices, because the
            // bars have no warm-up of their own.
            FirstValidBar = period - 1;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                double mean = 0.0;
                for (int n = bar - period + 1; n <= bar; n++)
                {
                    mean += IndicatorMath.TypicalPrice(bars, n);
                }
                mean /= period;
                double deviation = 0.0;
                // A second pass is needed because the deviation uses the finished mean. This is
                // the mean absolute deviation, not a standard deviation.
                for (int n = bar - period + 1; n <= bar; n++)
                {
                    deviation += Math.Abs(IndicatorMath.TypicalPrice(bars, n) - mean);
                }
                deviation /= period;
                // Example: typical price 103, mean 100 and deviation 2 give 3 / 0.03 = 100.
                this[bar] = IndicatorMath.Divide(IndicatorMath.TypicalPrice(bars, bar) - mean, 0.015 * deviation);
            }
        }

        public int Period { get; private set; }

        public static Cci Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "CCI(" + period + ")";
            return IndicatorMath.Cached(bars, description, "Cci," + period, () => new Cci(bars, period, description));
        }
    }
}
