/*
 * Draws open-high-low-close bars. Each drawn bar gets a vertical high-to-low line and, when bar
 * spacing exceeds one pixel, a left tick at the open and a right tick at the close. The lines go
 * into geometry groups of paths fetched from the pane, and the collected paths are added to the
 * pane together at the end with z-index 0. Colour comes from the inherited rule that compares each
 * close with the previous close.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.ChartStyles
{
    public class BarChartStyle : ChartStyle
    {
        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            if (pane == null)
                return;

            var barWidth = pane.Chart.BarSpacing;

            var barLength = pane.Chart.Bars.Count-1;
            // Holds the integer x of the last drawn bar. A bar whose truncated x equals it is
            // skipped unless it is the series' final bar, so each pixel column gets one bar; bars
            // at x 100.2 and 100.7 both truncate to 100, so the second is skipped.
            var lastBar = -1;

            var paths = new List<Path>();

            for (var bar = startBar; bar <= endBar; bar++)
            {
                double high = Bars.High[bar];
                double low = Bars.Low[bar];
                
                var x = ChartHost.ConvertBarToX(bar);
                // Each y is truncated and shifted half a pixel so 1-pixel strokes sit on a pixel
                // centre instead of spreading across two rows.
                var yOpen = (int)pane.ConvertValueToY(Bars.Open[bar]) - 0.5;
                var yHigh = (int)pane.ConvertValueToY(Bars.High[bar]) - 0.5;
                var yLow = (int)pane.ConvertValueToY(Bars.Low[bar]) - 0.5;
                var yClose = (int)pane.ConvertValueToY(Bars.Close[bar]) - 0.5;

                var xValue = (int)x;

                if (xValue != lastBar || bar == barLength)
                {
                    lastBar = xValue;

                    // Tick length is half the spacing minus one, clamped to 1..8 pixels: spacing 6
                    // gives 2, and spacing 30 gives 14, which is cut to 8.
                    var length = (barWidth / 2) - 1;

                    if (length < 1)
                        length = 1;

                    if (length > 8)
                        length = 8;

                    var brush = GetBarBrush(bar);

                    var path = pane.GetPathWithGeometryGroup(new SolidColorBrush(Colors.Transparent), brush, 1, zIndex: 0);

                    // The same path can come back for several bars, so it is listed only once.
                    if (!paths.Contains(path))
                        paths.Add(path);

                    var geometryGroup = path.Data as GeometryGroup;

                    var highLowLine = new LineGeometry();
                    var tempX = (int)x + .5;

                    highLowLine.StartPoint = new Point(tempX, yHigh);
                    highLowLine.EndPoint = new Point(tempX, yLow);
                    geometryGroup.Children.Add(highLowLine);
                    
                    if (barWidth > 1) // Only when there is room
                    {
                        // A bar whose open is zero gets no open tick; its close tick is still
                        // drawn.
                        if (Bars.Open[bar] != 0)
                        {
                            var openTick = new LineGeometry();
                            openTick.StartPoint = new Point(tempX - length, yOpen);
                            openTick.EndPoint = new Point(tempX, yOpen);
                            geometryGroup.Children.Add(openTick);
                        }

                        var closeTick = new LineGeometry();
                        closeTick.StartPoint = new Point(tempX, yClose);
                        closeTick.EndPoint = new Point(tempX + length, yClose);
                        geometryGroup.Children.Add(closeTick);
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
