namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Aroon up: 100 * (period - bars since the highest source value) / period, looking at the
    /// last period + 1 bars; 100 on a new high, 0 when the high is period bars old.
    /// </summary>
    public class AroonUp : SourceIndicator
    {
        public AroonUp(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = Aroon.Fill(source, period, true, (bar, value) => this[bar] = value);
        }

        public int Period { get; private set; }

        public static AroonUp Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "AroonUp(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "AroonUp" + IndicatorMath.Id(source) + "," + period,
                                        () => new AroonUp(source, period, description));
        }
    }

    internal static class Aroon
    {
        /// <summary>
        /// The most recent extreme wins a tie, as a repeated high is a new high.
        /// </summary>
        internal static int Fill(DataSeries source, int period, bool high, System.Action<int, double> set)
        {
            int first = source.FirstValidBar + period;
            for (int bar = first; bar < source.Count; bar++)
            {
                int extreme = bar;
                for (int n = bar - 1; n >= bar - period; n--)
                {
                    if (high ? source[n] > source[extreme] : source[n] < source[extreme])
                    {
                        extreme = n;
                    }
                }
                set(bar, 100.0 * (period - (bar - extreme)) / period);
            }
            return first;
        }
    }
}
