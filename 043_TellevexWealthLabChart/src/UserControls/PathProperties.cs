/*
 * Groups the fill, stroke, stroke thickness and z-order used to draw a path.
 */
using System.Windows.Media;

namespace Tellevex.WealthLab.Chart.UserControls
{
    internal class PathProperties
    {
        internal Brush FillBrush;
        internal Brush StrokeBrush;
        internal double StrokeThickness;
        internal int ZIndex;
    }
}
