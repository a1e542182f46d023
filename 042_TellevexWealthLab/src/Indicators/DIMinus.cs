namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Minus directional indicator (Wilder): 100 * smoothed -DM / smoothed true range over the
    /// period. -DM is the fall of the low when it beats the rise of the high, else 0.
    /// </summary>
    public class DIMinus : DataSeries
    {
        public DIMinus(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = Directional.Fill(bars, period, false, (bar, value) => this[bar] = value);
        }

        public int Period { get; private set; }

        public static DIMinus Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "DI-(" + period + ")";
            return IndicatorMath.Cached(bars, description, "DIMinus," + period, () => new DIMinus(bars, period, description));
        }
    }
}
