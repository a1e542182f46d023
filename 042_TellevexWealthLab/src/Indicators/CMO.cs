/*
 * Sums the up-moves and down-moves in a window of bar-to-bar changes of the source and stores
 * their normalized difference. The factory caches the result by source and period.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Chande momentum oscillator: 100 * (sum of gains - sum of losses) / (sum of gains + sum of
    /// losses) over the last period bar-to-bar changes; from -100 to 100.
    /// </summary>
    public class CMO : SourceIndicator
    {
        public CMO(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // Each window needs period changes, and so period + 1 values. For example, a source
            // valid from bar 0 with period 14 gives first bar 14, whose changes span bars 0..14.
            FirstValidBar = source.FirstValidBar + period;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                double up = 0.0, down = 0.0;
                for (int n = bar - period + 1; n <= bar; n++)
                {
                    double change = source[n] - source[n - 1];
                    // A zero change falls to the else branch, where subtracting 0 leaves down
                    // unchanged.
                    if (change > 0)
                    {
                        up += change;
                    }
                    else
                    {
                        // Subtracting a negative change adds its size, so down holds a positive
                        // total.
                        down -= change;
                    }
                }
                // Example: up 6 and down 2 give 100 * 4 / 8 = 50. A flat window, where both are 0,
                // goes through IndicatorMath.Divide.
                this[bar] = IndicatorMath.Divide(100.0 * (up - down), up + down);
            }
        }

        public int Period { get; private set; }

        public static CMO Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "CMO(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "CMO" + IndicatorMath.Id(source) + "," + period,
                                        () => new CMO(source, period, description));
        }
    }
}
