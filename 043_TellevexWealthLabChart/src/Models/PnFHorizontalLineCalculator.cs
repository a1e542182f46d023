/*
 * Produces y-axis grid lines spaced by a fixed increment, stopping below Maximum. An infinite
 * range gives an empty list.
 */
using System.Collections.Generic;
using Tellevex.WealthLab.Chart.Contracts;

namespace Tellevex.WealthLab.Chart.Models
{
    public class PnFHorizontalLineCalculator : IYAxisTickCalculator
    {
        private double _increment;
        public PnFHorizontalLineCalculator(double increment)
        {
            _increment = increment;
        }
        public IList<double> CalculateTicks(IYAxis axis)
        {
            List<double> lines = new List<double>();
            if (double.IsInfinity(axis.Maximum - axis.Minimum))
            {
                return lines;
            }
            // Example: Minimum 12 with increment 5 gives 12 − 2 + 5 = 15. Minimum 10 also gives
            // 15, so a line exactly at Minimum is skipped.
            double first = axis.Minimum - (axis.Minimum % _increment) + (_increment);

            double v = first;
            while (v < axis.Maximum)
            {
                lines.Add(v);
                v += _increment;
            }
            return lines;
        }

    }
}
