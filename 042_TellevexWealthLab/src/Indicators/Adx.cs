/*
 * Computes ADX by building DI+ and DI- series of the same period and forming each bar's DX from
 * them. IndicatorMath.Wilder smooths the DX values and writes each result back through a callback.
 */
using System;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Average directional index (Wilder): DX = 100 * |DI+ - DI-| / (DI+ + DI-), averaged with
    /// Wilder's smoothing over the period.
    /// </summary>
    public class Adx : DataSeries
    {
        public Adx(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            var plus = new DIPlus(bars, period, string.Empty);
            var minus = new DIMinus(bars, period, string.Empty);
            // Smoothing starts at DI+'s first valid bar, and the bar Wilder returns becomes this
            // series' first valid bar. DX goes through IndicatorMath.Divide, so bars where both
            // DIs are 0 take its result instead of a raw division.
            FirstValidBar = IndicatorMath.Wilder(bar => IndicatorMath.Divide(100.0 * Math.Abs(plus[bar] - minus[bar]), plus[bar] + minus[bar]),
                                                 bars.Count, plus.FirstValidBar, period, (bar, value) => this[bar] = value);
        }

        public int Period { get; private set; }

        public static Adx Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "ADX(" + period + ")";
            // The key holds the class name and period, so each period is cached separately for
            // each Bars.
            return IndicatorMath.Cached(bars, description, "Adx," + period, () => new Adx(bars, period, description));
        }
    }
}
