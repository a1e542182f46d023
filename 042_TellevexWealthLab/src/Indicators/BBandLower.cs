/*
 * Gets each bar's mean and population standard deviation from Bands.Fill and stores the mean minus
 * stdDevs deviations. The return value of Bands.Fill sets the first valid bar.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Lower Bollinger band: the simple moving average minus stdDevs population standard
    /// deviations over the same period.
    /// </summary>
    public class BBandLower : SourceIndicator
    {
        public BBandLower(DataSeries source, int period, double stdDevs, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // stdDevs is not validated, so a negative multiplier puts this band above the mean.
            FirstValidBar = Bands.Fill(source, period, (bar, middle, deviation) => this[bar] = middle - stdDevs * deviation);
        }

        public int Period { get; private set; }

        public static BBandLower Series(DataSeries source, int period, double stdDevs)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "BBandLower(" + source.Description + "," + period + "," + stdDevs + ")";
            // stdDevs is part of the cache key, so different multipliers on the same source and
            // period are cached separately.
            return IndicatorMath.Cached(source.Bars, description, "BBandLower" + IndicatorMath.Id(source) + "," + period + "," + stdDevs,
                                        () => new BBandLower(source, period, stdDevs, description));
        }
    }
}
