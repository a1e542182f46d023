namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Volume adjusted moving average: each bar counts as volume / increment "volume periods",
    /// where the increment is 0.67 of the average volume of the actual bars. Walking back from a
    /// bar, prices are weighted by their volume periods until period of them are collected (the
    /// oldest bar only in part), and the weighted sum is divided by period. Bars that cannot
    /// collect enough volume are not valid.
    /// </summary>
    public class Vama : SourceIndicator
    {
        public Vama(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            var bars = source.Bars;
            var volume = bars.Volume;
            int actual = System.Math.Min(bars.CountActual, source.Count);
            double total = 0.0;
            for (int bar = 0; bar < actual; bar++)
            {
                total += volume[bar];
            }
            double increment = actual > 0 ? 0.67 * total / actual : 0.0;
            int first = -1;
            for (int bar = source.FirstValidBar; bar < source.Count && increment > 0.0; bar++)
            {
                double collected = 0.0, sum = 0.0;
                for (int n = bar; n >= source.FirstValidBar && collected < period; n--)
                {
                    double weight = System.Math.Min(volume[n] / increment, period - collected);
                    collected += weight;
                    sum += source[n] * weight;
                }
                if (collected >= period)
                {
                    this[bar] = sum / period;
                    if (first < 0)
                    {
                        first = bar;
                    }
                }
            }
            FirstValidBar = first < 0 ? source.Count : first;
        }

        public int Period { get; private set; }

        public static Vama Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "VAMA(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "Vama" + IndicatorMath.Id(source) + "," + period,
                                        () => new Vama(source, period, description));
        }
    }
}
