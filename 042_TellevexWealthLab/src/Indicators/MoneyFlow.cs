namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Money flow: the running sum of typical price * volume, added when the typical price rose and
    /// subtracted when it fell, starting from 0.
    /// </summary>
    public class MoneyFlow : DataSeries
    {
        public MoneyFlow(Bars bars, string description)
            : base(bars, description)
        {
            double sum = 0.0;
            for (int bar = 1; bar < bars.Count; bar++)
            {
                double price = IndicatorMath.TypicalPrice(bars, bar), previous = IndicatorMath.TypicalPrice(bars, bar - 1);
                sum += price > previous ? price * bars.Volume[bar] : price < previous ? -price * bars.Volume[bar] : 0.0;
                this[bar] = sum;
            }
        }

        public static MoneyFlow Series(Bars bars)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "MoneyFlow";
            return IndicatorMath.Cached(bars, description, "MoneyFlow",
                                        () => new MoneyFlow(bars, description));
        }
    }
}
