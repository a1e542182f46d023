namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Plus directional indicator (Wilder): 100 * smoothed +DM / smoothed true range over the
    /// period. +DM is the rise of the high when it beats the fall of the low, else 0.
    /// </summary>
    public class DIPlus : DataSeries
    {
        public DIPlus(Bars bars, int period, string description)
            : base(bars, description)
        {
            IndicatorMath.CheckPeriod(period, "period");
            this.Period = period;
            FirstValidBar = Directional.Fill(bars, period, true, (bar, value) => this[bar] = value);
        }

        public int Period { get; private set; }

        public static DIPlus Series(Bars bars, int period)
        {
            IndicatorMath.CheckSource(bars, "bars");
            string description = "DI+(" + period + ")";
            return IndicatorMath.Cached(bars, description, "DIPlus," + period, () => new DIPlus(bars, period, description));
        }
    }

    /// <summary>
    /// Wilder's directional movement: +DM, -DM and the true range from bar 1 on, each summed over
    /// the first period bars and then carried on as sum - sum / period + value.
    /// </summary>
    internal static class Directional
    {
        internal static int Fill(Bars bars, int period, bool plus, System.Action<int, double> set)
        {
            int first = period;
            double movement = 0.0, range = 0.0;
            for (int bar = 1; bar < bars.Count; bar++)
            {
                double up = bars.High[bar] - bars.High[bar - 1];
                double down = bars.Low[bar - 1] - bars.Low[bar];
                double dm = plus ? (up > down && up > 0 ? up : 0.0) : (down > up && down > 0 ? down : 0.0);
                double tr = IndicatorMath.TrueRange(bars, bar);
                if (bar <= period)
                {
                    movement += dm;
                    range += tr;
                }
                else
                {
                    movement = movement - movement / period + dm;
                    range = range - range / period + tr;
                }
                if (bar >= first)
                {
                    set(bar, IndicatorMath.Divide(100.0 * movement, range));
                }
            }
            return first;
        }
    }
}
