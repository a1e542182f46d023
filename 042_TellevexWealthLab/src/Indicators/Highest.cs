/*
 * Produces the rolling maximum of a source by scanning each window directly, which costs period
 * reads per bar. Series validates the source and builds through IndicatorMath.Cached, keyed on the
 * source's Id and the period.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Highest value of the source over the last period bars.
    /// </summary>
    public class Highest : SourceIndicator
    {
        public Highest(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // A full window needs period valid values, so with period 5 and a source valid from
            // bar 0, the first output is bar 4.
            FirstValidBar = source.FirstValidBar + period - 1;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                // Starts from the current bar and scans only the period - 1 older bars; period 3
                // at bar 7 compares bars 5, 6 and 7.
                double value = source[bar];
                for (int n = bar - period + 1; n < bar; n++)
                {
                    // A strict comparison; on ties the value already held is kept, which gives the
                    // same maximum.
                    if (source[n] > value)
                    {
                        value = source[n];
                    }
                }
                this[bar] = value;
            }
        }

        public int Period { get; private set; }

        public static Highest Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "Highest(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "Highest" + IndicatorMath.Id(source) + "," + period,
                                        () => new Highest(source, period, description));
        }
    }
}
