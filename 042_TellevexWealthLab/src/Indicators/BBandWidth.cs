/*
 * Computes band width directly from the mean and deviation given by Bands.Fill. Upper minus lower
 * equals 2 * stdDevs * deviation, so neither band is ever built.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Bollinger band width in percent of the middle band: 100 * (upper - lower) / middle.
    /// </summary>
    public class BBandWidth : SourceIndicator
    {
        public BBandWidth(DataSeries source, int period, double stdDevs, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = Bands.Fill(source, period,
                                       (bar, middle, deviation) => this[bar] = 100.0 * IndicatorMath.Divide(2.0 * stdDevs * deviation, middle));
        }

        public int Period { get; private set; }

        public static BBandWidth Series(DataSeries source, int period, double stdDevs)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "BBandWidth(" + source.Description + "," + period + "," + stdDevs + ")";
            return IndicatorMath.Cached(source.Bars, description, "BBandWidth" + IndicatorMath.Id(source) + "," + period + "," + stdDevs,
                                        () => new BBandWidth(source, period, stdDevs, description));
        }
    }
}
