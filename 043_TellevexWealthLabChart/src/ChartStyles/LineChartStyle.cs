/*
 * Draws a close-price line as one straight segment per drawn bar, from the previous close to the
 * current close. Each segment is coloured by the close-versus-previous-close brush, so rising and
 * falling stretches can differ in colour. Segments go into paths fetched from the pane, which are
 * added at the end with z-index 0.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.ChartStyles
{
    public class LineChartStyle : ChartStyle
    {
        public LineChartStyle()
        {
            StrokeColor = Colors.Transparent;
        }

        public Color StrokeColor { get; set; }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            if (pane == null)
                return;

            var barLength = pane.Chart.Bars.Count -1;

            var paths = new List<Path>();

            var lastBar = -1d;

            // The first point is the close at startBar; when startBar equals endBar the loop never
            // runs and nothing is drawn.
            var yVal = pane.ConvertValueToY(Bars.Close[startBar]);


            if (startBar + 1 <= endBar)
            {
                for (var bar = startBar + 1; bar <= endBar; bar++)
                {
                    var xVal = ChartHost.ConvertBarToX(bar - 1);

                    var xValue = (int)xVal;

                    // Thinning is tested on the segment's start x. When a bar is skipped, yVal is
                    // not updated, so the next drawn segment starts at bar - 1's x but at the y of
                    // the last drawn close.
                    if (xValue != lastBar || bar == barLength)
                    {
                        lastBar = xValue;

                        // The brush follows the segment's end bar, so a segment ending on a close
                        // at or above the one before it uses the up brush.
                        var brush = GetBarBrush(bar);

                        var path = pane.GetPathWithGeometryGroup(new SolidColorBrush(Colors.Transparent), brush, 1, 0);

                        if (!paths.Contains(path))
                            paths.Add(path);

                        var line = new LineGeometry();

                        var yVal1 = yVal;
                        line.StartPoint = new Point(xVal, yVal1);
                        var xVal2 = ChartHost.ConvertBarToX(bar);
                        var yVal2 = pane.ConvertValueToY(Bars.Close[bar]);
                        line.EndPoint = new Point(xVal2, yVal2);

                        //Save last Y Value for next pass
                        yVal = yVal2;

                        var pathData = path.Data as GeometryGroup;

                        if(pathData != null)
                            pathData.Children.Add(line);
                    }
                }
            }

            paths.ForEach(path =>
            {
                Panel.SetZIndex(path, 0);
                pane.AddElement(path);
            });
        }

        private Brush GetBarBrush(int bar)
        {
            return GetVolumeBarBrush(bar);
        }
    }
}
