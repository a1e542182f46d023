using System;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Ultimate oscillator: 100 * (4 * A7 + 2 * A14 + A28) / 7, where An is the sum of the buying
    /// pressure (close - min(low, previous close)) over n bars divided by the sum of the true range.
    /// </summary>
    public class UltimateOsc : DataSeries
    {
        public UltimateOsc(Bars bars, string description)
            : base(bars, description)
        {
            FirstValidBar = 28;
            for (int bar = FirstValidBar; bar < bars.Count; bar++)
            {
                this[bar] = 100.0 * (4.0 * Average(bars, bar, 7) + 2.0 * Average(bars, bar, 14) + Average(bars, bar, 28)) / 7.0;
            }
        }

        private static double Average(Bars bars, int bar, int period)
        {
            double pressure = 0.0, range = 0.0;
            for (int n = bar - period + 1; n <= bar; n++)
            {
                pressure += bars.Close[n] - Math.Min(bars.Low[n], bars.Close[n - 1]);
                range += IndicatorMath.TrueRange(bars, n);
            }
            return IndicatorMath.Divide(pressure, range);
        }

        public static UltimateOsc Series(Bars bars)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "UltimateOsc";
            return IndicatorMath.Cached(bars, description, "UltimateOsc", () => new UltimateOsc(bars, description));
        }
    }
}
