/*
 * Builds the double smoothed stochastic from bar data. The close's distance above the lowest low
 * and the full high-low range are each smoothed twice with Modern EMAs, and their ratio is scaled
 * to percent. All work happens in the constructor. Series checks the bars and builds through
 * IndicatorMath.Cached, keyed on the three periods.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Double smoothed stochastic: 100 * EMA(EMA(close - lowest low, period1), period2) /
    /// EMA(EMA(highest high - lowest low, period1), period2), the range taken over
    /// stochasticPeriod bars.
    /// </summary>
    public class DSS : DataSeries
    {
        public DSS(Bars bars, int period1, int period2, int stochasticPeriod, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period1, "period1");
            IndicatorMath.CheckPeriod(period2, "period2");
            IndicatorMath.CheckPeriod(stochasticPeriod, "stochasticPeriod");
            // Highest and lowest are taken over the same stochasticPeriod window, so position and
            // range refer to the same span of bars.
            var highest = new Highest(bars.High, stochasticPeriod, string.Empty);
            var lowest = new Lowest(bars.Low, stochasticPeriod, string.Empty);
            var position = bars.Close - lowest;
            var range = highest - lowest;
            // The inner EMA uses period1 and the outer uses period2. Numerator and denominator are
            // smoothed identically, so the ratio compares like with like.
            var numerator = new EMA(new EMA(position, period1, EmaCalculationType.Modern, string.Empty), period2, EmaCalculationType.Modern, string.Empty);
            var denominator = new EMA(new EMA(range, period1, EmaCalculationType.Modern, string.Empty), period2, EmaCalculationType.Modern, string.Empty);
            // The first valid bar comes from the numerator chain alone; the denominator chain is
            // built with the same two periods.
            FirstValidBar = numerator.FirstValidBar;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                // The division goes through IndicatorMath.Divide rather than the / operator, so
                // what a zero smoothed range yields is decided there.
                this[bar] = IndicatorMath.Divide(100.0 * numerator[bar], denominator[bar]);
            }
        }

        public static DSS Series(Bars bars, int period1, int period2, int stochasticPeriod)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "DSS(" + period1 + "," + period2 + "," + stochasticPeriod + ")";
            return IndicatorMath.Cached(bars, description, "DSS," + period1 + "," + period2 + "," + stochasticPeriod,
                                        () => new DSS(bars, period1, period2, stochasticPeriod, description));
        }
    }
}
