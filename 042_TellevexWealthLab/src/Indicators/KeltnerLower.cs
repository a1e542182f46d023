/*
 * Lower Keltner band. The shared Keltner.Fill helper computes the middle line and the averaged
 * range and calls back once per valid bar; this class stores middle minus range. Series builds
 * through IndicatorMath.Cached, keyed on both periods.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Lower Keltner band: SMA(typical price, period1) - SMA(high - low, period2).
    /// </summary>
    public class KeltnerLower : DataSeries
    {
        public KeltnerLower(Bars bars, int period1, int period2, string description)
            : base(bars, description)
        {
            // Fill returns the first bar where both averages exist, and that bar becomes this
            // series' first valid bar.
            FirstValidBar = Keltner.Fill(bars, period1, period2, (bar, middle, range) => this[bar] = middle - range);
        }

        public static KeltnerLower Series(Bars bars, int period1, int period2)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "KeltnerLower(" + period1 + "," + period2 + ")";
            return IndicatorMath.Cached(bars, description, "KeltnerLower," + period1 + "," + period2,
                                        () => new KeltnerLower(bars, period1, period2, description));
        }
    }
}
