/*
 * Computes the percentage price oscillator from two Modern EMAs of the same source, valid from the
 * later of their first valid bars. Series builds through IndicatorMath.Cached, keyed on the
 * source's Id and both periods.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Percentage price oscillator: 100 * (EMA(period1) - EMA(period2)) / EMA(period2).
    /// </summary>
    public class Ppo : SourceIndicator
    {
        public Ppo(DataSeries source, int period1, int period2, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period1, "period1");
            // Nothing requires period1 to be below period2; if they are swapped, the sign of the
            // result flips.
            IndicatorMath.CheckPeriod(period2, "period2");
            this.Period1 = period1;
            this.Period2 = period2;
            var fast = new EMA(source, period1, EmaCalculationType.Modern, string.Empty);
            var slow = new EMA(source, period2, EmaCalculationType.Modern, string.Empty);
            // The later of the two first valid bars, so both EMAs are defined at every bar that is
            // written.
            FirstValidBar = System.Math.Max(fast.FirstValidBar, slow.FirstValidBar);
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                // A fast EMA of 102 against a slow one of 100 gives 2. A zero slow EMA is left to
                // IndicatorMath.Divide.
                this[bar] = IndicatorMath.Divide(100.0 * (fast[bar] - slow[bar]), slow[bar]);
            }
        }

        public int Period1 { get; private set; }

        public int Period2 { get; private set; }

        public static Ppo Series(DataSeries source, int period1, int period2)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "PPO(" + source.Description + "," + period1 + "," + period2 + ")";
            return IndicatorMath.Cached(source.Bars, description, "Ppo" + IndicatorMath.Id(source) + "," + period1 + "," + period2,
                                        () => new Ppo(source, period1, period2, description));
        }
    }
}
