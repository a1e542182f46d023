/*
 * Computes fast %K from the bars' highs, lows and closes. Highest of the highs and Lowest of the
 * lows over the period give the range, and each close is placed within that range as a percentage.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Fast stochastic %K: 100 * (close - lowest low) / (highest high - lowest low) over the
    /// period; 50 when the range is flat.
    /// </summary>
    public class StochK : DataSeries
    {
        public StochK(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            var highest = new Highest(bars.High, period, string.Empty);
            var lowest = new Lowest(bars.Low, period, string.Empty);
            // The first valid bar is taken from the Highest series alone.
            FirstValidBar = highest.FirstValidBar;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                double range = highest[bar] - lowest[bar];
                // Example: highest 110, lowest 100 and close 108 give 100 * 8 / 10 = 80. A range
                // of 0 would divide by zero, so it gives 50.
                this[bar] = range == 0.0 ? 50.0 : 100.0 * (bars.Close[bar] - lowest[bar]) / range;
            }
        }

        public int Period { get; private set; }

        public static StochK Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "StochK(" + period + ")";
            return IndicatorMath.Cached(bars, description, "StochK," + period, () => new StochK(bars, period, description));
        }
    }
}
