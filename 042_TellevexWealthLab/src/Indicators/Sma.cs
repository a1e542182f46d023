namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Simple moving average: the mean of the last period values of the source.
    /// </summary>
    public class Sma : SourceIndicator
    {
        public Sma(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = IndicatorMath.Sma(bar => source[bar], source.Count, source.FirstValidBar, period, (bar, value) => this[bar] = value);
        }

        public int Period { get; private set; }

        public static Sma Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            return Series(source, period, "SMA(" + source.Description + "," + period + ")");
        }

        /// <summary>
        /// The same average under a description of the caller's choosing, e.g. "AV" for average
        /// volume.
        /// </summary>
        public static Sma Series(DataSeries source, int period, string description)
        {
            IndicatorMath.CheckSource(source, "source");
            return IndicatorMath.Cached(source.Bars, description, "Sma" + IndicatorMath.Id(source) + "," + period,
                                        () => new Sma(source, period, description));
        }
    }
}
