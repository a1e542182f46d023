/*
 * Draws a point-and-figure chart from PnFBars, one column per bar. Up boxes are drawn as X marks
 * going down from the column high in the up brush, and down boxes as circles stacked up from the
 * column low in the down brush. Value range, hit testing and bar width come from the columns
 * rather than the price bars, so scaling and mouse-over follow what is drawn. Volume colouring is
 * disabled by returning no brush.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Models;

namespace Tellevex.WealthLab.Chart.ChartStyles
{
    public class PnFChartStyle : ChartStyle
    {
        public PnFBars PnFBars { get; set; }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            if (startBar < 0 || endBar < startBar || pane == null)
                return;

            var paths = new List<Path>();

            for (var bar = startBar; bar <= endBar; bar++)
            {
                var pnfBar = PnFBars[bar];
                var numUpBoxes = pnfBar.BoxUpCount;
                // Boxes that are not up boxes are down boxes: BoxCount 5 with BoxUpCount 3 gives
                // three X marks and two circles.
                var numDownBoxes = pnfBar.BoxCount - numUpBoxes;
                var boxSize = PnFBars.BoxSize;
                var high = pnfBar.High;
                var low = pnfBar.Low;

                var x = ChartHost.ConvertBarToX(bar);
                // Half the column width is used both as the X's half-width and as the circle's
                // horizontal radius.
                var barWidth = ChartHost.GetBarWidth(bar) / 2;

                var yHigh = pane.ConvertValueToY(high);
                var yLow = pane.ConvertValueToY(low);

                if (numUpBoxes > 0)
                {
                    Brush brush = ChartHost.UpBarsBrush;

                    var path = pane.GetPathWithGeometryGroup(new SolidColorBrush(Colors.Transparent), brush, 1, zIndex: 0);

                    if (!paths.Contains(path))
                        paths.Add(path);

                    var geometryGroup = path.Data as GeometryGroup;

                    // Box j spans from high - j*boxSize down to high - (j+1)*boxSize and is drawn
                    // as two crossing diagonals; with high 50 and box size 1, box 0 covers 50 to
                    // 49.
                    for (var j = 0; j < numUpBoxes; j++)
                    {
                        var line1 = new LineGeometry();

                        line1.StartPoint = new Point(x - barWidth, pane.ConvertValueToY(high - boxSize * j));
                        line1.EndPoint = new Point(x + barWidth, pane.ConvertValueToY(high - boxSize * (j + 1)));

                        var line2 = new LineGeometry();

                        line2.StartPoint = new Point(x - barWidth, pane.ConvertValueToY(high - boxSize * (j + 1)));
                        line2.EndPoint = new Point(x + barWidth, pane.ConvertValueToY(high - boxSize * j));

                        geometryGroup.Children.Add(line1);
                        geometryGroup.Children.Add(line2);
                    }
                }

                if (numDownBoxes > 0)
                {
                    Brush brush = ChartHost.DownBarsBrush;

                    var path = pane.GetPathWithGeometryGroup(new SolidColorBrush(Colors.Transparent), brush, 1, zIndex: 0);

                    if (!paths.Contains(path))
                        paths.Add(path);

                    var geometryGroup = path.Data as GeometryGroup;

                    
                    var width = barWidth;
                    // The vertical radius is half the pixel height of one box, taken as the y
                    // distance between 0 and boxSize; on a y axis that grows downward this is
                    // positive.
                    var height = (pane.ConvertValueToY(0) - pane.ConvertValueToY(boxSize)) / 2;


                    for (var j = 0; j < numDownBoxes; j++)
                    {
                        var ell = new EllipseGeometry();
                        ell.RadiusX = width;
                        ell.RadiusY = height;
                        // Circles are centred half a box above each box's lower edge: low 40 with
                        // box size 1 gives centres at 40.5, 41.5 and so on.
                        ell.Center = new Point(x, pane.ConvertValueToY(low + boxSize * (j + .5)));
                        
                        geometryGroup.Children.Add(ell);
                    }

                }
            }
            paths.ForEach(path =>
            {
                Panel.SetZIndex(path, 0);
                pane.AddElement(path);
            });
        }

        public override double GetHighestValue(int bar)
        {
            // Gives NaN for bars outside 0..Count-1 instead of reading past the columns.
            if (bar < 0 || bar >= PnFBars.Count)
                return double.NaN;
            return PnFBars[bar].High;
        }

        public override double GetLowestValue(int bar)
        {
            if (bar < 0 || bar >= PnFBars.Count)
                return double.NaN;
            return PnFBars[bar].Low;
        }

        public override ChartToolTip GetToolTip()
        {
            return base.GetToolTip();
        }

        public override bool IsMouseOver(double x, double y, int bar)
        {
            // The same test as the base class, applied to the column's high and low. y is first
            // moved below the menu strip, and it must lie within 4 pixels of the column's span.
            y -= Pane.MenuPaneHeight;
            double yHigh = Pane.ConvertValueToY(PnFBars[bar].High);
            double yLow = Pane.ConvertValueToY(PnFBars[bar].Low);
            return y >= yHigh - 4 && y <= yLow + 4;
        }

        public override Brush GetVolumeBarBrush(int bar)
        {
            return null;
        }

        public override double MeasureBar(int bar)
        {
            // Width comes from the x axis bar width rather than BarSpacing.
            return this.ChartHost.XAxis.BarWidth;
        }
    }
}
