/*
 * Builds the accumulation/distribution line over every bar of the price data and offers a
 * parameterless cached factory. The per-bar money-flow step is internal and static, so other
 * indicators can reuse it directly.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Accumulation/distribution line: the running sum of ((close - low) - (high - close)) / (high
    /// - low) * volume; a bar without range adds nothing.
    /// </summary>
    public class AccumDist : DataSeries
    {
        public AccumDist(Bars bars, string description)
            : base(bars, description)
        {
            double sum = 0.0;
            for (int bar = 0; bar < bars.Count; bar++)
            {
                sum += MoneyFlowVolume(bars, bar);
                // Each bar stores the running total up to and including itself. For example, flows
                // of 10, -4 and 6 give 10, 6 and 12.
                this[bar] = sum;
            }
        }

        internal static double MoneyFlowVolume(Bars bars, int bar)
        {
            double high = bars.High[bar], low = bars.Low[bar], close = bars.Close[bar];
            // Example: high 12, low 10, close 11.5 gives (1.5 - 0.5) / 2 = 0.5 times volume. A
            // close at the high gives 1 and a close at the low gives -1.
            return IndicatorMath.Divide((close - low) - (high - close), high - low) * bars.Volume[bar];
        }

        public static AccumDist Series(Bars bars)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "AccumDist";
            return IndicatorMath.Cached(bars, description, "AccumDist",
                                        () => new AccumDist(bars, description));
        }
    }
}
