/*
 * Expresses a private ATR of the given period as a percentage of each bar's close. It starts at
 * the ATR's first valid bar and caches one series per period.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Average true range in percent of the close: 100 * ATR / close.
    /// </summary>
    public class Atrp : DataSeries
    {
        public Atrp(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            var atr = new Atr(bars, period, string.Empty);
            FirstValidBar = atr.FirstValidBar;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                // Example: ATR 2.5 with close 50 gives 5. A zero close goes through
                // IndicatorMath.Divide instead of a direct division.
                this[bar] = IndicatorMath.Divide(100.0 * atr[bar], bars.Close[bar]);
            }
        }

        public int Period { get; private set; }

        public static Atrp Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "ATRP(" + period + ")";
            return IndicatorMath.Cached(bars, description, "Atrp," + period, () => new Atrp(bars, period, description));
        }
    }
}
