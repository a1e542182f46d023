/*
 * Fills every bar with IndicatorMath.TypicalPrice and offers a parameterless cached factory. There
 * is no warm-up, so every bar from 0 holds a value.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Typical price: (high + low + close) / 3.
    /// </summary>
    public class AveragePriceC : DataSeries
    {
        public AveragePriceC(Bars bars, string description)
            : base(bars, description)
        {
            for (int bar = 0; bar < bars.Count; bar++)
            {
                // Example: high 12, low 9 and close 10.5 give 31.5 / 3 = 10.5.
                this[bar] = IndicatorMath.TypicalPrice(bars, bar);
            }
        }

        public static AveragePriceC Series(Bars bars)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "AveragePriceC";
            return IndicatorMath.Cached(bars, description, "AveragePriceC",
                                        () => new AveragePriceC(bars, description));
        }
    }
}
