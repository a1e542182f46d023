/*
 * Upper Keltner band, built on the same Keltner.Fill helper as the lower band, which this file
 * also holds; it adds the averaged range to the middle line. Fill validates both periods and
 * computes the two simple averages into temporary arrays. It then calls the supplied delegate for
 * every bar from the later of their first valid bars, and the band constructors store that bar as
 * FirstValidBar.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Upper Keltner band: SMA(typical price, period1) + SMA(high - low, period2).
    /// </summary>
    public class KeltnerUpper : DataSeries
    {
        public KeltnerUpper(Bars bars, int period1, int period2, string description)
            : base(bars, description)
        {
            FirstValidBar = Keltner.Fill(bars, period1, period2, (bar, middle, range) => this[bar] = middle + range);
        }

        public static KeltnerUpper Series(Bars bars, int period1, int period2)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "KeltnerUpper(" + period1 + "," + period2 + ")";
            return IndicatorMath.Cached(bars, description, "KeltnerUpper," + period1 + "," + period2,
                                        () => new KeltnerUpper(bars, period1, period2, description));
        }
    }

    /// <summary>
    /// Used by both KeltnerUpper and KeltnerLower, so for equal periods both bands are built from
    /// the same middle and range values.
    /// </summary>
    internal static class Keltner
    {
        internal static int Fill(Bars bars, int period1, int period2, System.Action<int, double, double> set)
        {
            IndicatorMath.CheckPeriod(period1, "period1");
            IndicatorMath.CheckPeriod(period2, "period2");
            var middle = new double[bars.Count];
            var range = new double[bars.Count];
            // Both averages start at bar 0 rather than at some series' first valid bar, and each
            // writes into its own array through the callback.
            int firstMiddle = IndicatorMath.Sma(bar => IndicatorMath.TypicalPrice(bars, bar), bars.Count, 0, period1, (bar, value) => middle[bar] = value);
            int firstRange = IndicatorMath.Sma(bar => bars.High[bar] - bars.Low[bar], bars.Count, 0, period2, (bar, value) => range[bar] = value);
            // The callback starts at the later of the two first valid bars, so neither average is
            // read before it is valid.
            int first = System.Math.Max(firstMiddle, firstRange);
            for (int bar = first; bar < bars.Count; bar++)
            {
                set(bar, middle[bar], range[bar]);
            }
            return first;
        }
    }
}
