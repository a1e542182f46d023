/*
 * Computes a volume weighted moving average of a source series, reading the volume of the source's
 * bars at the same bar index. The static Series call returns the cached instance for this source
 * and period, building it on first use.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Volume weighted moving average: sum(source * volume) / sum(volume) over the period, with
    /// the volume of the source's bars. A period without volume gives the source value.
    /// </summary>
    public class VMA : SourceIndicator
    {
        public VMA(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            var volume = source.Bars.Volume;
            // First bar with a full window, e.g. a source valid from bar 3 with period 5 starts at
            // 7, averaging bars 3 to 7.
            FirstValidBar = source.FirstValidBar + period - 1;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                double weighted = 0.0, total = 0.0;
                for (int n = bar - period + 1; n <= bar; n++)
                {
                    weighted += source[n] * volume[n];
                    total += volume[n];
                }
                // A window whose total volume is zero yields the source value instead of dividing
                // by zero.
                this[bar] = total == 0.0 ? source[bar] : weighted / total;
            }
        }

        public int Period { get; private set; }

        public static VMA Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "VMA(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "VMA" + IndicatorMath.Id(source) + "," + period,
                                        () => new VMA(source, period, description));
        }
    }
}
