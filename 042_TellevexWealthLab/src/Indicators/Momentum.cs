/*
 * Computes the change of a source over period bars in a single pass in the constructor. Series
 * validates the source and builds through IndicatorMath.Cached, keyed on the source's Id and the
 * period.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Momentum: the change of the source over period bars, source[bar] - source[bar - period].
    /// </summary>
    public class Momentum : SourceIndicator
    {
        public Momentum(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // bar - period must itself be a valid source bar, so period 10 on a source valid from
            // bar 0 starts at bar 10.
            FirstValidBar = source.FirstValidBar + period;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                double value = source[bar], previous = source[bar - period];
                // A value of 105 now against 100 ten bars ago gives 5; a fall to 95 gives -5.
                this[bar] = value - previous;
            }
        }

        public int Period { get; private set; }

        public static Momentum Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "Momentum(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "Momentum" + IndicatorMath.Id(source) + "," + period,
                                        () => new Momentum(source, period, description));
        }
    }
}
