/*
 * Computes a weighted moving average. At each bar it sums the last period values times linearly
 * falling weights, then divides by a fixed weight total that is worked out once before the loop.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Weighted moving average: the newest value weighs period, the oldest 1, divided by the sum
    /// of the weights, period * (period + 1) / 2.
    /// </summary>
    public class Wma : SourceIndicator
    {
        public Wma(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // For period 3 the weights are 3, 2 and 1, and the divisor is 6.
            double divisor = period * (period + 1) / 2.0;
            FirstValidBar = source.FirstValidBar + period - 1;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                double sum = 0.0;
                for (int n = 0; n < period; n++)
                {
                    // n = 0 is the current bar and carries weight period. Example: values 10, 11,
                    // 12 ending at the current bar give (12 * 3 + 11 * 2 + 10 * 1) / 6 = 68 / 6 =
                    // 11.33.
                    sum += source[bar - n] * (period - n);
                }
                this[bar] = sum / divisor;
            }
        }

        public int Period { get; private set; }

        public static Wma Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "WMA(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "Wma" + IndicatorMath.Id(source) + "," + period,
                                        () => new Wma(source, period, description));
        }
    }
}
