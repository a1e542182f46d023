/*
 * Builds a private ADX of the same period and averages each of its values with the value period
 * bars earlier. The factory caches one series per period.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Average directional movement rating: the mean of the ADX and the ADX period bars earlier.
    /// </summary>
    public class Adxr : DataSeries
    {
        public Adxr(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            var adx = new Adx(bars, period, string.Empty);
            // Output needs period bars of valid ADX behind it. For example, ADX valid from bar 27
            // with period 14 gives ADXR from bar 41, which averages bars 41 and 27.
            FirstValidBar = adx.FirstValidBar + period;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                this[bar] = (adx[bar] + adx[bar - period]) / 2.0;
            }
        }

        public int Period { get; private set; }

        public static Adxr Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "ADXR(" + period + ")";
            return IndicatorMath.Cached(bars, description, "Adxr," + period, () => new Adxr(bars, period, description));
        }
    }
}
