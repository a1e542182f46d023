/*
 * Computes the relative vigor index from bar data. Weighted applies the 1-2-2-1 weighting to a
 * pair of series at one bar. IndicatorMath.Sma averages that over the period into two temporary
 * arrays, and the result is their ratio. Series builds through IndicatorMath.Cached, keyed on the
 * period.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Relative vigor index: SMA(vigor, period) / SMA(range, period), where vigor is the
    /// symmetric weighting (1, 2, 2, 1) / 6 of close - open over the last four bars and range the
    /// same weighting of high - low.
    /// </summary>
    public class RVI : DataSeries
    {
        public RVI(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            var vigor = new double[bars.Count];
            var range = new double[bars.Count];
            // Both averages start at bar 3 because Weighted reads back to bar - 3.
            IndicatorMath.Sma(bar => Weighted(bars.Close, bars.Open, bar), bars.Count, 3, period, (bar, value) => vigor[bar] = value);
            // Only the range call's first valid bar is kept; the vigor call passes the same start
            // and period.
            FirstValidBar = IndicatorMath.Sma(bar => Weighted(bars.High, bars.Low, bar), bars.Count, 3, period, (bar, value) => range[bar] = value);
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                // A zero averaged range is left to IndicatorMath.Divide instead of the / operator.
                this[bar] = IndicatorMath.Divide(vigor[bar], range[bar]);
            }
        }

        public int Period { get; private set; }

        private static double Weighted(DataSeries first, DataSeries second, int bar)
        {
            // The weights 1, 2, 2 and 1 sum to 6, so a constant difference of 1 on all four bars
            // gives 1.
            return ((first[bar] - second[bar]) + 2.0 * (first[bar - 1] - second[bar - 1]) +
                    2.0 * (first[bar - 2] - second[bar - 2]) + (first[bar - 3] - second[bar - 3])) / 6.0;
        }

        public static RVI Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "RVI(" + period + ")";
            return IndicatorMath.Cached(bars, description, "RVI," + period, () => new RVI(bars, period, description));
        }
    }
}
