/*
 * Computes the percent change of a source series against its value period bars earlier. Series
 * checks the source and hands construction to IndicatorMath.Cached, under a key built from the
 * type name, the source id and the period.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Rate of change in percent: 100 * (source[bar] - source[bar - period]) / source[bar - period].
    /// </summary>
    public class Roc : SourceIndicator
    {
        public Roc(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // Both ends of the comparison must be valid. With a source valid from bar 5 and period
            // 10, the first value is at bar 15, which compares bar 15 with bar 5.
            FirstValidBar = source.FirstValidBar + period;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                double value = source[bar], previous = source[bar - period];
                // The division goes through IndicatorMath.Divide rather than the plain operator,
                // so a zero earlier value is left to that helper.
                this[bar] = IndicatorMath.Divide(100.0 * (value - previous), previous);
            }
        }

        public int Period { get; private set; }

        public static Roc Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "ROC(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "Roc" + IndicatorMath.Id(source) + "," + period,
                                        () => new Roc(source, period, description));
        }
    }
}
