/*
 * Computes the volume oscillator as the percentage gap between a short and a long simple moving
 * average of the same source. Neither period is kept as a property. Series builds through
 * IndicatorMath.Cached, keyed on the source's Id and both periods.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Volume oscillator: 100 * (SMA(shortPeriod) - SMA(longPeriod)) / SMA(longPeriod) of the
    /// source, normally the volume.
    /// </summary>
    public class OSCV : SourceIndicator
    {
        public OSCV(DataSeries source, int shortPeriod, int longPeriod, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(shortPeriod, "shortPeriod");
            // Nothing requires shortPeriod to be below longPeriod; if they are swapped, the sign
            // of the result flips.
            IndicatorMath.CheckPeriod(longPeriod, "longPeriod");
            var fast = new Sma(source, shortPeriod, string.Empty);
            var slow = new Sma(source, longPeriod, string.Empty);
            // The later of the two first valid bars, so both averages are defined at every bar
            // that is written.
            FirstValidBar = System.Math.Max(fast.FirstValidBar, slow.FirstValidBar);
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                // A fast average of 120 against a slow one of 100 gives 20, and 80 gives -20. A
                // zero slow average is left to IndicatorMath.Divide.
                this[bar] = IndicatorMath.Divide(100.0 * (fast[bar] - slow[bar]), slow[bar]);
            }
        }

        public static OSCV Series(DataSeries source, int shortPeriod, int longPeriod)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "OSCV(" + source.Description + "," + shortPeriod + "," + longPeriod + ")";
            return IndicatorMath.Cached(source.Bars, description, "OSCV" + IndicatorMath.Id(source) + "," + shortPeriod + "," + longPeriod,
                                        () => new OSCV(source, shortPeriod, longPeriod, description));
        }
    }
}
