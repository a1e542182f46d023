/*
 * Computes Wilder's RSI in three steps. Each bar-to-bar change is split into a gain and a loss,
 * each is smoothed with IndicatorMath.Wilder into its own array, and the two averages are combined
 * bar by bar. The loss pass also decides the first valid bar.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Relative strength index (Wilder): 100 - 100 / (1 + average gain / average loss), the
    /// averages of the bar-to-bar changes smoothed with Wilder's method over the period. 100 when
    /// there was no loss.
    /// </summary>
    public class Rsi : SourceIndicator
    {
        public Rsi(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // Changes start one bar after the source's first valid bar, because each change reads
            // the bar before it.
            int from = source.FirstValidBar + 1;
            var gains = new double[source.Count];
            var losses = new double[source.Count];
            IndicatorMath.Wilder(bar => System.Math.Max(source[bar] - source[bar - 1], 0.0), source.Count, from, period, (bar, value) => gains[bar] = value);
            // Losses are stored as positive amounts (previous minus current, floored at 0), so the
            // ratio below divides one non-negative average by another.
            FirstValidBar = IndicatorMath.Wilder(bar => System.Math.Max(source[bar - 1] - source[bar], 0.0), source.Count, from, period, (bar, value) => losses[bar] = value);
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                // Example: an average gain of 2 and an average loss of 1 give 100 - 100 / 3 =
                // 66.67. A zero average loss gives 100, even when the average gain is zero too.
                this[bar] = losses[bar] == 0.0 ? 100.0 : 100.0 - 100.0 / (1.0 + gains[bar] / losses[bar]);
            }
        }

        public int Period { get; private set; }

        public static Rsi Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "RSI(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "Rsi" + IndicatorMath.Id(source) + "," + period,
                                        () => new Rsi(source, period, description));
        }
    }
}
