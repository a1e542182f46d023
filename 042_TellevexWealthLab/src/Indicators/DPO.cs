/*
 * Computes the detrended price oscillator once, at construction, by pairing a shifted source value
 * with a simple moving average of the same period. Series validates the source and builds through
 * IndicatorMath.Cached, keyed on the source's Id and the period.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Detrended price oscillator: the source period / 2 + 1 bars ago minus the simple moving
    /// average of the period at the current bar.
    /// </summary>
    public class DPO : SourceIndicator
    {
        public DPO(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // Half the period plus one, using integer division: period 20 gives a shift of 11, so
            // bar 30 uses source[19].
            int shift = period / 2 + 1;
            var sma = new Sma(source, period, string.Empty);
            // The later of the SMA's first valid bar and the first bar whose shifted index still
            // lands on a valid source value.
            FirstValidBar = System.Math.Max(sma.FirstValidBar, source.FirstValidBar + shift);
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                this[bar] = source[bar - shift] - sma[bar];
            }
        }

        public int Period { get; private set; }

        public static DPO Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "DPO(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "DPO" + IndicatorMath.Id(source) + "," + period,
                                        () => new DPO(source, period, description));
        }
    }
}
