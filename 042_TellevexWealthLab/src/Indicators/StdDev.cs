/*
 * Computes a rolling standard deviation over the population (divide by period) or the sample
 * (divide by period - 1). The whole window is recomputed at every bar by the two-pass Calculate,
 * which finds the mean first and then the squared deviations from it. Series puts the calculation
 * type in both the description and the cache key, so population and sample results are kept apart.
 */
using System;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Standard deviation of the source over the last period bars, around their mean.
    /// </summary>
    public class StdDev : SourceIndicator
    {
        public StdDev(DataSeries source, int period, StdDevCalculationType calculationType, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            // A sample deviation divides by period - 1, which would be 0 for a period of 1.
            if (calculationType == StdDevCalculationType.Sample && period < 2)
            {
                throw new ArgumentOutOfRangeException("period", period, "A sample standard deviation needs a period of at least 2.");
            }
            this.Period = period;
            this.CalculationType = calculationType;
            // The window ends at the current bar and spans period bars, so the first full window
            // ends period - 1 bars after the source's first valid bar.
            FirstValidBar = source.FirstValidBar + period - 1;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                this[bar] = Calculate(source, bar, period, calculationType);
            }
        }

        public int Period { get; private set; }

        public StdDevCalculationType CalculationType { get; private set; }

        /// <summary>
        /// Callers must pass a bar with at least period - 1 bars before it. Example: values 2, 4
        /// and 6 have mean 4 and squares 8, giving sqrt(8 / 3) = 1.63 for the population and sqrt(8
        /// / 2) = 2 for the sample.
        /// </summary>
        internal static double Calculate(DataSeries source, int bar, int period, StdDevCalculationType calculationType)
        {
            double mean = 0.0;
            for (int n = bar - period + 1; n <= bar; n++)
            {
                mean += source[n];
            }
            mean /= period;
            double squares = 0.0;
            for (int n = bar - period + 1; n <= bar; n++)
            {
                squares += (source[n] - mean) * (source[n] - mean);
            }
            return Math.Sqrt(squares / (calculationType == StdDevCalculationType.Sample ? period - 1 : period));
        }

        public static StdDev Series(DataSeries source, int period, StdDevCalculationType calculationType)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "StdDev(" + source.Description + "," + period + "," + calculationType + ")";
            return IndicatorMath.Cached(source.Bars, description, "StdDev" + IndicatorMath.Id(source) + "," + period + "," + calculationType,
                                        () => new StdDev(source, period, calculationType, description));
        }
    }
}
