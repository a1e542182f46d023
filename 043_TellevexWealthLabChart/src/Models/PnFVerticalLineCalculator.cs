/*
 * Computes x positions of vertical grid lines for a point-and-figure axis. It puts one line on the
 * edge between each pair of visible columns, then more lines at column-width steps from the right
 * edge of the last visible column out to the axis width.
 */
using System.Collections.Generic;
using Tellevex.WealthLab.Chart.Contracts;

namespace Tellevex.WealthLab.Chart.Models
{
    public class PnFVerticalLineCalculator : IXAxisTickCalculator
    {
        public IList<double> CalculateTicks(IXAxis axis)
        {
            List<double> lines = new List<double>();
            // The axis is cast to PnFXAxis because the method needs its column data, column width
            // and visible index range.
            var pnfAxis = axis as PnFXAxis;
            if (pnfAxis.PnFBars == null || pnfAxis.Minimum == System.DateTime.MinValue || pnfAxis.Maximum == System.DateTime.MinValue)
            {
                return lines;
            }
            double step = pnfAxis.BarWidth;
            double mid = step / 2;
            var min = pnfAxis.AxisMinBarIndex;
            var max = pnfAxis.AxisMaxBarIndex;
            if (min < 0 || min >= pnfAxis.PnFBars.Count || max < 0 || max >= pnfAxis.PnFBars.Count || min > max)
                return lines;
            for (int barIndex = min + 1; barIndex <= max;barIndex++)
            {
                // Each line sits half a column left of a column's x, on its edge with the previous
                // column. The first visible column gets no left-edge line.
                lines.Add(pnfAxis.ConvertToX(barIndex) - mid);
            }
            // Starting at the right edge of the last visible column, a line is added every
            // BarWidth until the axis Width is reached.
            double v = pnfAxis.ConvertToX(max) + mid;
            var total = pnfAxis.Width;

            while (v < total)
            {
                lines.Add(v);
                v += step;
            }
            return lines;
        }
    }
}
