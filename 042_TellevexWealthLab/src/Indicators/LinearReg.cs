/*
 * Fits a least-squares line through each rolling window and reports the line's value at the newest
 * bar. The constructor walks the bars and calls Fit, which derives slope and intercept from
 * running sums. Fit is internal and takes any bar and period, so it can be called without building
 * this series.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Linear regression value: the end point, at the current bar, of the least-squares line
    /// through the last period values.
    /// </summary>
    public class LinearReg : SourceIndicator
    {
        public LinearReg(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = source.FirstValidBar + period - 1;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                double slope, intercept;
                Fit(source, bar, period, out slope, out intercept);
                // Here x = period - 1 is the current bar. For values 1, 2, 4 and period 3, Fit
                // gives slope 1.5 and intercept 0.833, so the end point is 0.833 + 3 = 3.833.
                this[bar] = intercept + slope * (period - 1);
            }
        }

        public int Period { get; private set; }

        /// <summary>
        /// Least squares over x = 0 (oldest) .. period - 1 (the bar itself).
        /// </summary>
        internal static void Fit(DataSeries source, int bar, int period, out double slope, out double intercept)
        {
            double sumX = 0.0, sumY = 0.0, sumXY = 0.0, sumXX = 0.0;
            for (int x = 0; x < period; x++)
            {
                double y = source[bar - period + 1 + x];
                sumX += x;
                sumY += y;
                sumXY += x * y;
                sumXX += x * x;
            }
            // For period 3, sumX = 3 and sumXX = 5, so divisor = 15 - 9 = 6. The divisor is zero
            // only when period is 1; then the slope is 0 and the intercept is the single value.
            double divisor = period * sumXX - sumX * sumX;
            slope = divisor == 0.0 ? 0.0 : (period * sumXY - sumX * sumY) / divisor;
            intercept = (sumY - slope * sumX) / period;
        }

        public static LinearReg Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "LinearReg(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "LinearReg" + IndicatorMath.Id(source) + "," + period,
                                        () => new LinearReg(source, period, description));
        }
    }
}
