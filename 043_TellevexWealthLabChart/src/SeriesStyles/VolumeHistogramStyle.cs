using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.SeriesStyles
{
    /// <summary>
    /// The volume histogram of the volume pane: one bar per price bar from zero to its volume,
    /// coloured like the price bar it belongs to (ChartStyle.GetVolumeBarBrush: up or down
    /// against the previous close). Without a chart style the histogram takes Brush.
    /// </summary>
    public class VolumeHistogramStyle : SeriesStyle
    {
        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            if (Series == null)
                return;
            if (startBar < Series.FirstValidBar)
                startBar = Series.FirstValidBar;
            if (endBar >= Series.Count)
                endBar = Series.Count - 1;

            ChartStyle chartStyle = ChartHost != null ? ChartHost.ChartStyle : null;
            double zeroY = pane.ConvertValueToY(pane.MinValue > 0 ? pane.MinValue : 0);
            // One stroke instance, so the pane hands back one path per fill colour.
            Brush stroke = new SolidColorBrush(Colors.Transparent);
            int previousX = -1;
            for (int bar = startBar; bar <= endBar; bar++)
            {
                // A two-pixel gap between bars, never narrower than one pixel; bars falling on the
                // same pixel column as the previous one are skipped.
                double width = ChartHost.GetBarWidth(bar) - 2;
                if (width < 1)
                    width = 1;
                double left = ChartHost.ConvertBarToX(bar) - width / 2;
                if ((int)left == previousX)
                    continue;
                previousX = (int)left;

                Brush brush = (chartStyle != null && chartStyle.Bars != null && bar < chartStyle.Bars.Count) ? chartStyle.GetVolumeBarBrush(bar) : null;
                Path path = pane.GetPathWithGeometryGroup(brush ?? Brush, stroke, 0, -1);
                double top = pane.ConvertValueToY(Series[bar]);
                double bottom = zeroY;
                if (top > bottom)
                {
                    double temp = top;
                    top = bottom;
                    bottom = temp;
                }
                ((GeometryGroup)path.Data).Children.Add(new RectangleGeometry(new Rect(left, top, width, bottom - top)));
                if (!pane.mainCanvas.Children.Contains(path))
                {
                    Panel.SetZIndex(path, -1);
                    pane.AddElement(path);
                }
            }
        }
    }
}
