namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Williams %R: -100 * (highest high - close) / (highest high - lowest low) over the period;
    /// from -100 (close at the low) to 0 (close at the high).
    /// </summary>
    public class WilliamsR : DataSeries
    {
        public WilliamsR(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            var highest = new Highest(bars.High, period, string.Empty);
            var lowest = new Lowest(bars.Low, period, string.Empty);
            FirstValidBar = highest.FirstValidBar;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                this[bar] = IndicatorMath.Divide(-100.0 * (highest[bar] - bars.Close[bar]), highest[bar] - lowest[bar]);
            }
        }

        public int Period { get; private set; }

        public static WilliamsR Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "WilliamsR(" + period + ")";
            return IndicatorMath.Cached(bars, description, "WilliamsR," + period, () => new WilliamsR(bars, period, description));
        }
    }
}
