/*
 * Computes %B through the shared Bands.Fill helper, which supplies each bar's middle line and
 * deviation. This class builds the lower and upper bands with the stdDevs multiplier and places
 * the source between them. Series puts stdDevs in the key as well as the period.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// %B: where the source lies between the Bollinger bands, in percent: 0 on the lower band,
    /// 100 on the upper band, 50 on the average.
    /// </summary>
    public class PercentB : SourceIndicator
    {
        public PercentB(DataSeries source, int period, double stdDevs, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = Bands.Fill(source, period, (bar, middle, deviation) =>
            {
                double lower = middle - stdDevs * deviation, upper = middle + stdDevs * deviation;
                // Middle 50, deviation 2 and stdDevs 2 give bands at 46 and 54, and a source of 52
                // yields 75. Equal bands give 50 instead of dividing by zero. Values outside the
                // bands fall below 0 or above 100.
                this[bar] = upper == lower ? 50.0 : 100.0 * (source[bar] - lower) / (upper - lower);
            });
        }

        public int Period { get; private set; }

        public static PercentB Series(DataSeries source, int period, double stdDevs)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "%B(" + source.Description + "," + period + "," + stdDevs + ")";
            return IndicatorMath.Cached(source.Bars, description, "PercentB" + IndicatorMath.Id(source) + "," + period + "," + stdDevs,
                                        () => new PercentB(source, period, stdDevs, description));
        }
    }
}
