/*
 * Draws a series as small filled circles, at most one per whole-pixel x column. Render collects
 * EllipseGeometry children into one grouped path obtained from the pane, then adds that path to
 * the pane at z-index 2.
 */
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using System.Windows.Media;

namespace Tellevex.WealthLab.Chart.SeriesStyles
{
    public class DotsSeriesStyle : SeriesStyle
    {
        private double _radius = 2;
        public double Radius
        {
            get { return this._radius; }
            set { this._radius = value; }
        }

        public DotsSeriesStyle() { }
        public DotsSeriesStyle(DataSeries series, IChartHost host, ChartPane pane)
            : base(series, host, pane, true)
        {

        }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            int barDrawed = -1;

            var path = pane.GetPathWithGeometryGroup(this.Brush,
                new SolidColorBrush(Colors.Transparent), 0, 2, true);

            var group = path.Data as GeometryGroup;
            // Nonzero fill keeps overlapping circles fully filled instead of cancelling where they
            // overlap.
            group.FillRule = FillRule.Nonzero;

            for (int i = startBar; i <= endBar; i++)
            {
                double x = ChartHost.ConvertBarToX(i);
                // When several bars map to the same whole pixel x, only the first gets a dot; for
                // example, bars at x 10.2 and 10.8 both truncate to 10.
                var i_pixel = (int)x;
                if (i_pixel == barDrawed)
                {
                    continue;
                }
                barDrawed = i_pixel;

                EllipseGeometry ellipseGeometry = new EllipseGeometry();
                ellipseGeometry.RadiusX = this.Radius;
                ellipseGeometry.RadiusY = this.Radius;
                var y = pane.ConvertValueToY(this.Series[i]);
                ellipseGeometry.Center = new System.Windows.Point(x, y);

                group.Children.Add(ellipseGeometry);
            }
            System.Windows.Controls.Panel.SetZIndex(path, 2);
            pane.AddElement(path);
        }
    }
}
