/*
 * Computes momentum as a percentage ratio in a single pass in the constructor. Series validates
 * the source and builds through IndicatorMath.Cached, keyed on the source's Id and the period.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Momentum in percent: 100 * source[bar] / source[bar - period], so an unchanged price gives 100.
    /// </summary>
    public class MomentumPct : SourceIndicator
    {
        public MomentumPct(DataSeries source, int period, string description)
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
                // 110 against 100 gives 110, and 90 gives 90. A zero earlier value is left to
                // IndicatorMath.Divide instead of the / operator.
                this[bar] = IndicatorMath.Divide(100.0 * value, previous);
            }
        }

        public int Period { get; private set; }

        public static MomentumPct Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "MomentumPct(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "MomentumPct" + IndicatorMath.Id(source) + "," + period,
                                        () => new MomentumPct(source, period, description));
        }
    }
}
