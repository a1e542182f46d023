namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// On-balance volume: the running sum of the volume, added on an up close and subtracted on a
    /// down close, starting from 0 at the first bar.
    /// </summary>
    public class Obv : DataSeries
    {
        public Obv(Bars bars, string description)
            : base(bars, description)
        {
            double sum = 0.0;
            for (int bar = 1; bar < bars.Count; bar++)
            {
                double change = bars.Close[bar] - bars.Close[bar - 1];
                sum += change > 0 ? bars.Volume[bar] : change < 0 ? -bars.Volume[bar] : 0.0;
                this[bar] = sum;
            }
        }

        public static Obv Series(Bars bars)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "OBV";
            return IndicatorMath.Cached(bars, description, "Obv",
                                        () => new Obv(bars, description));
        }
    }
}
