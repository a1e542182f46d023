/*
 * Computes an exponential moving average in one of two modes. Legacy seeds with the first valid
 * source value and runs the recurrence inline. Every other calculation type hands the work to
 * IndicatorMath.Ema, which writes each value through a callback and returns the first valid bar.
 * Series puts the calculation type in both the description and the key, so cached series of the
 * two modes stay apart.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Exponential moving average: each value moves toward the source by k = 2 / (period + 1) of
    /// the difference, e.g. period 3 gives k = 0.5.
    /// </summary>
    public class EMA : SourceIndicator
    {
        public EMA(DataSeries source, int period, EmaCalculationType calculationType, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            this.CalculationType = calculationType;
            int from = source.FirstValidBar;
            // Only Legacy is tested explicitly; any other enum value, Modern included, takes the
            // else branch.
            if (calculationType == EmaCalculationType.Legacy)
            {
                // Starts at the first source value and counts as valid once period values went in.
                if (from < source.Count)
                {
                    double k = 2.0 / (period + 1);
                    double average = source[from];
                    // Warm-up values before FirstValidBar are stored too, so they can be read even
                    // though they are not counted as valid.
                    this[from] = average;
                    for (int bar = from + 1; bar < source.Count; bar++)
                    {
                        average += k * (source[bar] - average);
                        this[bar] = average;
                    }
                }
                // This is set even when no value was written. With period 10 and from 0, bars 0 to
                // 8 hold values but only bar 9 onward is valid.
                FirstValidBar = from + period - 1;
            }
            else
            {
                // The lambdas read the source and write into this series, and the bar returned by
                // IndicatorMath.Ema becomes FirstValidBar.
                FirstValidBar = IndicatorMath.Ema(bar => source[bar], source.Count, from, period, (bar, value) => this[bar] = value);
            }
        }

        public int Period { get; private set; }

        public EmaCalculationType CalculationType { get; private set; }

        public static EMA Series(DataSeries source, int period, EmaCalculationType calculationType)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "EMA(" + source.Description + "," + period + "," + calculationType + ")";
            return IndicatorMath.Cached(source.Bars, description, "EMA" + IndicatorMath.Id(source) + "," + period + "," + calculationType,
                                        () => new EMA(source, period, calculationType, description));
        }
    }
}
