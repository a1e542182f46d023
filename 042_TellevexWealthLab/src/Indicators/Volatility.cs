/*
 * Chains two indicators. An EMA of the high - low range, computed with EmaCalculationType.Modern,
 * feeds a Roc over rocPeriod bars, and the result copies the Roc's values from its first valid
 * bar.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Chaikin volatility: the rate of change, over rocPeriod bars, of the EMA(emaPeriod) of the
    /// high - low range, in percent.
    /// </summary>
    public class Volatility : DataSeries
    {
        public Volatility(Bars bars, int emaPeriod, int rocPeriod, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(emaPeriod, "emaPeriod");
            IndicatorMath.CheckPeriod(rocPeriod, "rocPeriod");
            var range = new EMA(bars.High - bars.Low, emaPeriod, EmaCalculationType.Modern, string.Empty);
            // Example: an average range of 10 now against 8 rocPeriod bars ago gives 100 * (10 -
            // 8) / 8 = 25.
            var roc = new Roc(range, rocPeriod, string.Empty);
            FirstValidBar = roc.FirstValidBar;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                this[bar] = roc[bar];
            }
        }

        /// <summary>
        /// Both periods go into the description and the cache key, so each pair of periods is a
        /// separate series.
        /// </summary>
        public static Volatility Series(Bars bars, int emaPeriod, int rocPeriod)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "Volatility(" + emaPeriod + "," + rocPeriod + ")";
            return IndicatorMath.Cached(bars, description, "Volatility," + emaPeriod + "," + rocPeriod,
                                        () => new Volatility(bars, emaPeriod, rocPeriod, description));
        }
    }
}
