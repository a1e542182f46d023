/*
 * Produces stochastic %D by building a StochK of the bars and a simple moving average of it over
 * smoothing bars. It then copies the average's values from that average's first valid bar on. Both
 * inner series are made with their constructors and empty descriptions, not through their Series
 * methods.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Stochastic %D: the simple moving average of %K(period) over smoothing bars; the chart's
    /// slow %K.
    /// </summary>
    public class StochD : DataSeries
    {
        public StochD(Bars bars, int period, int smoothing, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            IndicatorMath.CheckPeriod(smoothing, "smoothing");
            // Only the %K period is kept as a property. Smoothing appears only in the description
            // and the cache key.
            this.Period = period;
            var stochK = new StochK(bars, period, string.Empty);
            var average = new Sma(stochK, smoothing, string.Empty);
            FirstValidBar = average.FirstValidBar;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                this[bar] = average[bar];
            }
        }

        public int Period { get; private set; }

        public static StochD Series(Bars bars, int period, int smoothing)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "StochD(" + period + "," + smoothing + ")";
            return IndicatorMath.Cached(bars, description, "StochD," + period + "," + smoothing,
                                        () => new StochD(bars, period, smoothing, description));
        }
    }
}
