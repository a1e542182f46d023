namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Stochastic RSI in percent: where the RSI of the period lies within its own range over the
    /// same period, 100 * (RSI - lowest RSI) / (highest RSI - lowest RSI); 0 for a flat range.
    /// </summary>
    public class StochRSI : SourceIndicator
    {
        public StochRSI(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            var rsi = new Rsi(source, period, string.Empty);
            var lowest = new Lowest(rsi, period, string.Empty);
            var highest = new Highest(rsi, period, string.Empty);
            FirstValidBar = highest.FirstValidBar;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                this[bar] = IndicatorMath.Divide(100.0 * (rsi[bar] - lowest[bar]), highest[bar] - lowest[bar]);
            }
        }

        public int Period { get; private set; }

        public static StochRSI Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "StochRSI(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "StochRSI" + IndicatorMath.Id(source) + "," + period,
                                        () => new StochRSI(source, period, description));
        }
    }
}
