namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Pivot highs and lows as a step line: a bar whose high is the highest of the period bars on
    /// each side is a pivot high and sets the line to that high; a bar whose low is the lowest of
    /// its neighbours is a pivot low and sets it to that low. Between pivots the line keeps its
    /// value, so each change marks a pivot; 0 before the first.
    /// </summary>
    public class PivotPoints : DataSeries
    {
        public PivotPoints(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            double value = 0.0;
            int count = bars.CountActual;
            for (int bar = 0; bar < bars.Count; bar++)
            {
                if (bar >= period && bar + period < count)
                {
                    if (IsExtreme(bars.High, bar, period, true))
                    {
                        value = bars.High[bar];
                    }
                    else if (IsExtreme(bars.Low, bar, period, false))
                    {
                        value = bars.Low[bar];
                    }
                }
                this[bar] = value;
            }
        }

        public int Period { get; private set; }

        /// <summary>
        /// Strictly beyond every neighbour on the left, at least equal on the right, so a flat top
        /// counts once, at its first bar.
        /// </summary>
        private static bool IsExtreme(DataSeries series, int bar, int period, bool high)
        {
            for (int n = 1; n <= period; n++)
            {
                double left = series[bar - n], right = series[bar + n];
                if (high ? (left >= series[bar] || right > series[bar]) : (left <= series[bar] || right < series[bar]))
                {
                    return false;
                }
            }
            return true;
        }

        public static PivotPoints Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "PivotPoints(" + period + ")";
            return IndicatorMath.Cached(bars, description, "PivotPoints," + period, () => new PivotPoints(bars, period, description));
        }
    }
}
