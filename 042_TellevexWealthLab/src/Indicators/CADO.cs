/*
 * Builds a private accumulation/distribution line, takes its 3-bar and 10-bar Modern EMAs, and
 * stores their difference. It offers a parameterless cached factory.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Chaikin accumulation/distribution oscillator: EMA(3) - EMA(10) of the accumulation/
    /// distribution line.
    /// </summary>
    public class CADO : DataSeries
    {
        public CADO(Bars bars, string description)
            : base(bars, description)
        {
            var line = new AccumDist(bars, string.Empty);
            var fast = new EMA(line, 3, EmaCalculationType.Modern, string.Empty);
            var slow = new EMA(line, 10, EmaCalculationType.Modern, string.Empty);
            // Output starts where the 10-bar EMA becomes valid, and the 3-bar EMA is read at the
            // same bars.
            FirstValidBar = slow.FirstValidBar;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                this[bar] = fast[bar] - slow[bar];
            }
        }

        public static CADO Series(Bars bars)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "CADO";
            return IndicatorMath.Cached(bars, description, "CADO", () => new CADO(bars, description));
        }
    }
}
