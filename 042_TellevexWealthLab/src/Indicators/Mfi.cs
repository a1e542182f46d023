namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Money flow index: 100 - 100 / (1 + positive flow / negative flow), where a bar's flow is
    /// typical price * volume, positive when the typical price rose and negative when it fell,
    /// summed over the period. 100 without negative flow.
    /// </summary>
    public class Mfi : DataSeries
    {
        public Mfi(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = period;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                double positive = 0.0, negative = 0.0;
                for (int n = bar - period + 1; n <= bar; n++)
                {
                    double price = IndicatorMath.TypicalPrice(bars, n), previous = IndicatorMath.TypicalPrice(bars, n - 1);
                    if (price > previous)
                    {
                        positive += price * bars.Volume[n];
                    }
                    else if (price < previous)
                    {
                        negative += price * bars.Volume[n];
                    }
                }
                this[bar] = negative == 0.0 ? 100.0 : 100.0 - 100.0 / (1.0 + positive / negative);
            }
        }

        public int Period { get; private set; }

        public static Mfi Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "MFI(" + period + ")";
            return IndicatorMath.Cached(bars, description, "Mfi," + period, () => new Mfi(bars, period, description));
        }
    }
}
