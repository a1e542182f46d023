/*
 * Adds stdDevs population deviations to each bar's mean. It also holds the internal Bands helper
 * that all three Bollinger indicators use for those two numbers. Bands.Fill walks the source from
 * its first full window. It computes the window mean itself and gets the deviation from
 * StdDev.Calculate, then passes both to a setter supplied by the caller.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Upper Bollinger band: the simple moving average plus stdDevs population standard
    /// deviations over the same period.
    /// </summary>
    public class BBandUpper : SourceIndicator
    {
        public BBandUpper(DataSeries source, int period, double stdDevs, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // With stdDevs 2, mean 60 and deviation 1.5, the upper band is 63.
            FirstValidBar = Bands.Fill(source, period, (bar, middle, deviation) => this[bar] = middle + stdDevs * deviation);
        }

        public int Period { get; private set; }

        public static BBandUpper Series(DataSeries source, int period, double stdDevs)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "BBandUpper(" + source.Description + "," + period + "," + stdDevs + ")";
            return IndicatorMath.Cached(source.Bars, description, "BBandUpper" + IndicatorMath.Id(source) + "," + period + "," + stdDevs,
                                        () => new BBandUpper(source, period, stdDevs, description));
        }
    }

    /// <summary>
    /// Mean and population standard deviation per bar, shared by the Bollinger indicators.
    /// </summary>
    internal static class Bands
    {
        internal static int Fill(DataSeries source, int period, System.Action<int, double, double> set)
        {
            // The first full window ends period - 1 bars after the source's first valid bar. For
            // example, a source valid from bar 5 with period 20 gives first bar 24, with window
            // 5..24.
            int first = source.FirstValidBar + period - 1;
            for (int bar = first; bar < source.Count; bar++)
            {
                double mean = 0.0;
                // The mean is recomputed over the whole window for each bar, so the work grows
                // with period times the number of bars.
                for (int n = bar - period + 1; n <= bar; n++)
                {
                    mean += source[n];
                }
                mean /= period;
                set(bar, mean, StdDev.Calculate(source, bar, period, StdDevCalculationType.Population));
            }
            // The value is returned so callers can set FirstValidBar. When the source has fewer
            // bars than this, no bar is written.
            return first;
        }
    }
}
