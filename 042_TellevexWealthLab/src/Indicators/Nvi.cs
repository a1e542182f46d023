/*
 * Computes the negative volume index from bar volume and close in one forward pass, carrying the
 * running index from bar to bar. Every bar is written and FirstValidBar is not assigned here.
 * Series uses the fixed key "Nvi", since there are no parameters.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Negative volume index: starts at 1000 and follows the close's percentage change only on bars
    /// whose volume fell.
    /// </summary>
    public class Nvi : DataSeries
    {
        public Nvi(Bars bars, string description)
            : base(bars, description)
        {
            double index = 1000.0;
            if (bars.Count > 0)
            {
                this[0] = index;
            }
            for (int bar = 1; bar < bars.Count; bar++)
            {
                // Equal or rising volume leaves the index unchanged, and so does a zero previous
                // close, which avoids dividing by zero.
                if (bars.Volume[bar] < bars.Volume[bar - 1] && bars.Close[bar - 1] != 0.0)
                {
                    // When volume falls and the close moves from 100 to 102, the index goes from
                    // 1000 to 1020.
                    index *= bars.Close[bar] / bars.Close[bar - 1];
                }
                this[bar] = index;
            }
        }

        public static Nvi Series(Bars bars)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "NVI";
            return IndicatorMath.Cached(bars, description, "Nvi",
                                        () => new Nvi(bars, description));
        }
    }
}
