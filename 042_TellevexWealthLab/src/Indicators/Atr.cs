namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Average true range (Wilder): the true range, max(high, previous close) - min(low, previous
    /// close), smoothed with Wilder's method over the period. The first bar's true range is its
    /// high - low.
    /// </summary>
    public class Atr : DataSeries
    {
        public Atr(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = IndicatorMath.Wilder(bar => IndicatorMath.TrueRange(bars, bar), bars.Count, 0, period, (bar, value) => this[bar] = value);
        }

        public int Period { get; private set; }

        public static Atr Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "ATR(" + period + ")";
            return IndicatorMath.Cached(bars, description, "Atr," + period, () => new Atr(bars, period, description));
        }
    }
}
