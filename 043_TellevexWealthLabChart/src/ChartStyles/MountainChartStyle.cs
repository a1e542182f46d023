/*
 * Draws a mountain chart as two paths: a 2-pixel line through the closes, and a fill shape through
 * the same points that then drops to the bottom of the pane and returns under the first point.
 * Both figures start at startBar's close and get identical segments, so the line traces the top
 * edge of the fill.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.ChartStyles
{
    public class MountainChartStyle : ChartStyle
    {
        public MountainChartStyle()
        {
            // Sets the default outline colour; Fill has no default, so nothing is filled until it
            // is set.
            Stroke = new SolidColorBrush(Color.FromArgb(255, 15,87,194));
        }

        public Brush Stroke { get; set; }

        public Brush Fill { get; set; }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            var linePath = new Path();
            var fillPath = new Path();

            linePath.Stroke = Stroke;
            linePath.StrokeThickness = 2;
            linePath.Fill = null;

            fillPath.Stroke = null;
            fillPath.Fill = Fill;

            var fillGeometry = new PathGeometry();
            fillPath.Data = fillGeometry;

            var fillFigure = new PathFigure();
            fillGeometry.Figures.Add(fillFigure);


            var lineGeometry = new PathGeometry();
            linePath.Data = lineGeometry;

            var lineFigure = new PathFigure();
            lineGeometry.Figures.Add(lineFigure);

            var x = ChartHost.ConvertBarToX(startBar);

            if (pane == null)
                return;

            var y = pane.ConvertValueToY(Bars.Close[startBar]);

            fillFigure.StartPoint = new Point(x, y);
            lineFigure.StartPoint = fillFigure.StartPoint;

            

            var barLength = pane.Chart.Bars.Count - 1;
            var lastBar = -1;

            if (startBar + 1 <= endBar)
            {
                for (var bar = startBar + 1; bar <= endBar; bar++)
                {
                    x = ChartHost.ConvertBarToX(bar);
                    var xValue = (int) x;
                    
                    // A bar sharing a pixel column with the previous drawn point is skipped,
                    // except the series' final bar.
                    if (xValue != lastBar || bar == barLength)
                    {
                        lastBar = xValue;

                        y = pane.ConvertValueToY(Bars.Close[bar]);

                        var fillSegment = new LineSegment() {Point = new Point(x, y)};
                        fillFigure.Segments.Add(fillSegment);
                        var lineSegment = new LineSegment() { Point = fillSegment.Point};
                        lineFigure.Segments.Add(lineSegment);
                    }
                }
            }

            // x holds the last visited bar's x, even when that bar was skipped, because it is
            // assigned before the thinning test. The figure is left open, and filling closes it
            // back to the start point.
            fillFigure.Segments.Add(new LineSegment() {Point = new Point(x, pane.ActualHeight)});
            fillFigure.Segments.Add(new LineSegment() {Point = new Point(fillFigure.StartPoint.X, pane.ActualHeight) });

            // The fill is added before the line so the line stays on top if the pane draws
            // elements in the order they are added.
            pane.AddElement(fillPath);
            pane.AddElement(linePath);
        }
    }
}
