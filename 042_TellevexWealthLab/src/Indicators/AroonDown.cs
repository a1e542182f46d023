/*
 * Fills the series through the shared Aroon.Fill helper, passing false and a callback that stores
 * each bar's value. The helper's return value becomes the first valid bar.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Aroon down: 100 * (period - bars since the lowest source value) / period, looking at the
    /// last period + 1 bars.
    /// </summary>
    public class AroonDown : SourceIndicator
    {
        public AroonDown(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = Aroon.Fill(source, period, false, (bar, value) => this[bar] = value);
        }

        public int Period { get; private set; }

        public static AroonDown Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "AroonDown(" + source.Description + "," + period + ")";
            // The key holds the source's Id and the period, so each source and period pair is
            // cached once for each Bars.
            return IndicatorMath.Cached(source.Bars, description, "AroonDown" + IndicatorMath.Id(source) + "," + period,
                                        () => new AroonDown(source, period, description));
        }
    }
}
