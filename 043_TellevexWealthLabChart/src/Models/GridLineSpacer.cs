using System;

namespace Tellevex.WealthLab.Chart.Models
{
    /// <summary>
    /// Spacing of the horizontal grid lines of a value range: a "round" increment (1, 2, 2.5 or 5
    /// times a power of ten) that gives about linesDesired lines, and the first line at or above
    /// the minimum. Lines fall on multiples of the increment, so a range that spans zero always
    /// has a line at zero (keepZero asks for that, e.g. the 0% line of a percent axis).
    /// With wholeNumbersOnly the increment is at least 1 and a whole number (volume, counts).
    /// </summary>
    public class GridLineSpacer
    {
        private static readonly double[] Steps = { 1, 2, 2.5, 5, 10 };

        public GridLineSpacer(double minValue, double maxValue, int linesDesired, bool wholeNumbersOnly = false, bool keepZero = false)
        {
            if (linesDesired < 1)
                linesDesired = 1;
            double range = maxValue - minValue;
            if (double.IsNaN(range) || double.IsInfinity(range) || range <= 0)
                range = Math.Abs(minValue) > 0 ? Math.Abs(minValue) / 10 : 1;

            double rough = range / linesDesired;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double increment = magnitude * 10;
            foreach (double step in Steps)
            {
                if (step * magnitude >= rough)
                {
                    increment = step * magnitude;
                    break;
                }
            }
            if (wholeNumbersOnly)
                increment = Math.Max(1, Math.Ceiling(increment));

            Increment = increment;
            KeepZero = keepZero;
            FirstValue = Math.Ceiling(minValue / increment) * increment;
            if (double.IsNaN(FirstValue) || double.IsInfinity(FirstValue))
                FirstValue = 0;
        }

        /// <summary>
        /// The lowest grid line at or above the minimum.
        /// </summary>
        public double FirstValue { get; private set; }

        /// <summary>
        /// The distance between two grid lines, always above zero.
        /// </summary>
        public double Increment { get; private set; }

        public bool KeepZero { get; private set; }
    }
}
