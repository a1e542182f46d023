/*
 * Produces evenly spaced tick values for a y axis. GridLineSpacer picks the first value and the
 * increment from the axis range, the desired line count and the rounding options.
 */
using System.Collections.Generic;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;

namespace Tellevex.WealthLab.Chart.Models
{
    public class LinearYAxisTickCalculator : IYAxisTickCalculator
    {
        private readonly bool wholeNumbersOnly;
        private readonly bool keepZero;
        private readonly int linesDesired;
        
        public LinearYAxisTickCalculator(int linesDesired, bool wholeNumbersOnly = false, bool keepZero = false)
        {
            this.linesDesired = linesDesired;
            this.wholeNumbersOnly = wholeNumbersOnly;
            this.keepZero = keepZero;
        }
        
        
        public IList<double> CalculateTicks(IYAxis axis)
        {
            // An infinite span returns null, not an empty list.
            if (double.IsInfinity(axis.Maximum - axis.Minimum))
            {
                return null;
            }
            List<double> lines = new List<double>();
            var gls = new GridLineSpacer(axis.Minimum, axis.Maximum, linesDesired, wholeNumbersOnly, keepZero);

            double v = gls.FirstValue;
            // Ticks start at FirstValue and stop below Maximum, so a tick exactly equal to Maximum
            // is left out.
            while (v < axis.Maximum)
            {
                lines.Add(v);
                v += gls.Increment;
            }
            return lines;
        }
    }
}
