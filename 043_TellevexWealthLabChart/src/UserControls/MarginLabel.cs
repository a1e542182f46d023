/*
 * Pairs a numeric value with the brush used to draw it.
 */
using System.Windows.Media;

namespace Tellevex.WealthLab.Chart.UserControls
{
    public class MarginLabel
    {
        public double Value { get; set; }
        public Brush ForegroundBrush { get; set; }
    }
}
