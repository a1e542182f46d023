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
            // Default outline colour; Fill has no default, so the area stays unfilled unless it is
            // set.
            Stroke = new SolidColorBrush(Color.FromArgb(255, 15,87,194));
        }

        public Brush Stroke { get; set; }

        public Brush Fill { get; set; }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            var path = new Path();
            var path2 = new Path();

            path.Stroke = Stroke;
            path.StrokeThickness = 2;
            path.Fill = null;

            path2.Stroke = null;
            path2.Fill = Fill;

            var pathchart = new PathGeometry();
            path2.Data = pathchart;

            var figure = new PathFigure();
            pathchart.Figures.Add(figure);


            var pathchart2 = new PathGeometry();
            path.Data = pathchart2;

            var figure2 = new PathFigure();
            pathchart2.Figures.Add(figure2);

            // Evaluated before the null check on pane, so ChartHost must be set even when pane is
            // null.
            var x = ChartHost.ConvertBarToX(startBar);

            if (pane == null)
                return;

            // startBar must be a valid index in Bars.
            var y = pane.ConvertValueToY(Bars.Close[startBar]);

            figure.StartPoint = new Point(x, y);
            // Both figures follow the same price points; only the fill figure is later closed down
            // to the pane bottom.
            figure2.StartPoint = figure.StartPoint;

            

            var barLength = pane.Chart.Bars.Count - 1;
            var lastBar = -1;

            if (startBar + 1 <= endBar)
            {
                for (var bar = startBar + 1; bar <= endBar; bar++)
                {
                    x = ChartHost.ConvertBarToX(bar);
                    var xValue = (int) x;
                    
                    // Only the first bar in each pixel column is plotted, plus the final bar.
                    if (xValue != lastBar || bar == barLength)
                    {
                        lastBar = xValue;

                        y = pane.ConvertValueToY(Bars.Close[bar]);

                        var line = new LineSegment() {Point = new Point(x, y)};
                        figure.Segments.Add(line);
                        var line2 = new LineSegment() { Point = line.Point};
                        figure2.Segments.Add(line2);
                    }
                }
            }

            // These two segments drop to the pane bottom and back to the start x so the fill
            // covers the area under the price line.
            figure.Segments.Add(new LineSegment() {Point = new Point(x, pane.ActualHeight)});
            figure.Segments.Add(new LineSegment() {Point = new Point(figure.StartPoint.X, pane.ActualHeight) });

            // The fill is added before the outline so the line is drawn on top of it.
            pane.AddElement(path2);
            pane.AddElement(path);
        }
    }
}
