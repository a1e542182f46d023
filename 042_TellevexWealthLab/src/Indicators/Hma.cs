/*
 * Builds the Hull moving average from three weighted moving averages. A half-period WMA and a
 * full-period WMA are combined as 2 * half - full, and that difference is smoothed by a WMA over
 * the rounded square root of the period.
 */
using System;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Hull moving average: WMA(2 * WMA(period / 2) - WMA(period), sqrt(period)).
    /// </summary>
    public class Hma : SourceIndicator
    {
        public Hma(DataSeries source, int period, string description)
            : base(source, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            // Math.Max keeps the half period at least 1, because period 1 gives 1 / 2 = 0 in
            // integer division.
            var half = new Wma(source, Math.Max(period / 2, 1), string.Empty);
            var full = new Wma(source, period, string.Empty);
            var raw = 2.0 * half - full;
            // The combined series starts at the full-period WMA's first valid bar, so the outer
            // WMA warms up only over bars where both inputs exist.
            raw.FirstValidBar = full.FirstValidBar;
            // Period 10 gives a square root of 3.16, rounded to 3; period 16 gives 4.
            var hull = new Wma(raw, Math.Max((int)Math.Round(Math.Sqrt(period)), 1), string.Empty);
            for (int bar = hull.FirstValidBar; bar < Count; bar++)
            {
                this[bar] = hull[bar];
            }
            FirstValidBar = hull.FirstValidBar;
        }

        public int Period { get; private set; }

        public static Hma Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "HMA(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "Hma" + IndicatorMath.Id(source) + "," + period,
                                        () => new Hma(source, period, description));
        }
    }
}
