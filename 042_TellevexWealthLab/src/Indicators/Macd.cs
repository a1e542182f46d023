/*
 * Computes the MACD line as the difference of two Modern EMAs of the same source. Series includes
 * the signal period in the description and cache key, so calls that differ only in signal period
 * produce separate series with identical values.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// MACD line: EMA(period1) - EMA(period2) of the source. The signal period only names the
    /// line; the chart computes the signal line as an EMA of this series.
    /// </summary>
    public class Macd : SourceIndicator
    {
        public Macd(DataSeries source, int period1, int period2, int signalPeriod, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period1, "period1");
            IndicatorMath.CheckPeriod(period2, "period2");
            // The signal period is validated like the other two, even though no arithmetic here
            // reads it.
            IndicatorMath.CheckPeriod(signalPeriod, "signalPeriod");
            this.Period1 = period1;
            this.Period2 = period2;
            this.SignalPeriod = signalPeriod;
            // Nothing requires period1 to be smaller than period2; if the periods are swapped, the
            // line simply changes sign.
            var fast = new EMA(source, period1, EmaCalculationType.Modern, string.Empty);
            var slow = new EMA(source, period2, EmaCalculationType.Modern, string.Empty);
            // The later of the two first valid bars, so both EMAs are defined at every bar that is
            // written.
            FirstValidBar = System.Math.Max(fast.FirstValidBar, slow.FirstValidBar);
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                this[bar] = fast[bar] - slow[bar];
            }
        }

        public int Period1 { get; private set; }

        public int Period2 { get; private set; }

        public int SignalPeriod { get; private set; }

        public static Macd Series(DataSeries source, int period1, int period2, int signalPeriod)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "MACD(" + source.Description + "," + period1 + "," + period2 + "," + signalPeriod + ")";
            return IndicatorMath.Cached(source.Bars, description, "Macd" + IndicatorMath.Id(source) + "," + period1 + "," + period2 + "," + signalPeriod,
                                        () => new Macd(source, period1, period2, signalPeriod, description));
        }
    }
}
