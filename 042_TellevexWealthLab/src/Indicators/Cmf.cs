namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Chaikin money flow: the sum of the money flow volume over the period divided by the sum of
    /// the volume; from -1 to 1.
    /// </summary>
    public class Cmf : DataSeries
    {
        public Cmf(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = period - 1;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                double flow = 0.0, volume = 0.0;
                for (int n = bar - period + 1; n <= bar; n++)
                {
                    flow += AccumDist.MoneyFlowVolume(bars, n);
                    volume += bars.Volume[n];
                }
                this[bar] = IndicatorMath.Divide(flow, volume);
            }
        }

        public int Period { get; private set; }

        public static Cmf Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "CMF(" + period + ")";
            return IndicatorMath.Cached(bars, description, "Cmf," + period, () => new Cmf(bars, period, description));
        }
    }
}
