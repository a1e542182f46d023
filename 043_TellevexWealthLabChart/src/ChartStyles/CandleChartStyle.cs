/*
 * Draws candlesticks. Each drawn bar gets a body rectangle, or flat ticks when open and close fall
 * on the same pixel row, in a path whose fill depends on the candle style. Its upper and lower
 * wicks go into a separate path with a transparent fill. Below one pixel of spacing a single
 * high-to-low line is drawn instead. Paths gathered in the loop are added to the pane at the end
 * with z-index 0.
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
    public class CandleChartStyle : ChartStyle
    {

        public CandleChartStyle() { }

        public CandleChartStyle(CandleStyleType candleStyle)
        {
            CandleStyle = candleStyle;
        }

        /// <summary>
        /// Solid fills every body with the bar brush and Hollow fills every body with the
        /// background; any other value fills a body only when close is below open.
        /// </summary>
        public CandleStyleType CandleStyle { get; set; }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            if (pane == null)
                return;

            var barLength = pane.Chart.Bars.Count - 1;
            var lastBar = -1d;

            var paths = new List<Path>();

            for (var bar = startBar; bar <= endBar; bar++)
            {
                var x = ChartHost.ConvertBarToX(bar);
                var xValue = (int)x;

                // A bar that truncates to the same pixel column as the last drawn one is skipped,
                // unless it is the series' final bar.
                if (xValue != lastBar || bar == barLength)
                {
                    lastBar = xValue;

                    var brush = GetBarBrush(bar);
                    // The body half-width is half the spacing minus an eighth of it: spacing 16
                    // gives 8 - 2 = 6, so the body is 12 pixels wide.
                    var length = (ChartHost.BarSpacing / 2);
                    length -= ChartHost.BarSpacing/8;
                    var open = Bars.Open[bar];
                    // A zero open is replaced by the close, which makes the body flat, so the tick
                    // branch below is taken.
                    if (open == 0)
                        open = Bars.Close[bar];

                    var yOpen = (int)pane.ConvertValueToY(open) - 0.5;
                    var yHigh = (int)pane.ConvertValueToY(Bars.High[bar]) - 0.5;
                    var yLow = (int)pane.ConvertValueToY(Bars.Low[bar]) - 0.5;
                    var yClose = (int)pane.ConvertValueToY(Bars.Close[bar]) - 0.5;

                    var y1 = yOpen < yClose ? yOpen : yClose;
                    var y2 = yOpen < yClose ? yClose : yOpen;
                    var tempX = (int)x + .5;

                    var hollowCandle = Bars.Close[bar] < open;

                    // When split is true the body is filled with the bar brush; when false it is
                    // filled with the chart background, so only the outline shows the bar colour.
                    var split = hollowCandle;

                    if (CandleStyle == CandleStyleType.Solid)
                        split = true;
                    else if (CandleStyle == CandleStyleType.Hollow)
                        split = false;

                    Path path = null;

                    //This is for the body
                    if (split)
                        path = pane.GetPathWithGeometryGroup(brush, brush, 1, zIndex: 0);
                    else
                        path = pane.GetPathWithGeometryGroup(new SolidColorBrush(ChartHost.BackgroundColor), brush, 1, zIndex: 0);

                    if (!paths.Contains(path))
                        paths.Add(path);
               
                    var geometryGroup = path.Data as GeometryGroup;

                    if (pane.Chart.BarSpacing >= 1)
                    {
                        // Equal open and close rows would give a zero-height rectangle, so
                        // horizontal ticks are drawn instead; a bar whose stored open is zero gets
                        // only the close tick.
                        if (yOpen == yClose)
                        {
                            if (Bars.Open[bar] != 0)
                            {
                                var openTick = new LineGeometry();
                                openTick.StartPoint = new Point(tempX - length - 1, yOpen);
                                openTick.EndPoint = new Point(tempX, yOpen);
                                geometryGroup.Children.Add(openTick);
                            }

                            var closeTick = new LineGeometry();
                            closeTick.StartPoint = new Point(tempX, yClose);
                            closeTick.EndPoint = new Point(tempX + length, yClose);
                            geometryGroup.Children.Add(closeTick);
                        }
                        else
                        {
                            var rect = new RectangleGeometry();

                            // Example: x 100.3 and half-width 6 give tempX 100.5, rectX (int)94.5
                            // - 0.5 = 93.5 and width 12, so the body spans 93.5 to 105.5 with its
                            // centre at 99.5.
                            var rectX = ((int)(tempX - length)) - 0.5;

                            if (yOpen == yClose)
                                rectX += 1;

                            var rectY = y1;

                            rect.Rect = new Rect(rectX, rectY, (int)(length * 2), y2 - y1);
                            geometryGroup.Children.Add(rect);
                        }


                        //Line
                        // We only draw top and bottom stem lines if barlength/barwidth is large

                        tempX = ((int)tempX) - 0.5;

                        // tempX has just become (int)x - 0.5, which is 99.5 in the example above,
                        // the body centre. Wicks get their own transparent-filled path so the
                        // body's fill is not applied to them.
                        var newPath = pane.GetPathWithGeometryGroup(new SolidColorBrush(Colors.Transparent), brush, 1, zIndex: 0);
                        var newGeometryGroup = newPath.Data as GeometryGroup;

                        // The upper wick ends at y1, the top of the body, and the lower one starts
                        // at y2, its bottom, so neither wick crosses the body.
                        var upperWick = new LineGeometry();
                        upperWick.StartPoint = new Point(tempX, yHigh);
                        upperWick.EndPoint = new Point(tempX, y1);
                        newGeometryGroup.Children.Add(upperWick);

                        var lowerWick = new LineGeometry();
                        lowerWick.StartPoint = new Point(tempX, y2);
                        lowerWick.EndPoint = new Point(tempX, yLow);
                        newGeometryGroup.Children.Add(lowerWick);

                        if (!paths.Contains(newPath))
                            paths.Add(newPath);
                    }
                    else
                    {
                        // With spacing under one pixel there is no room for a body, so only the
                        // high-low line is added.
                        var line = new LineGeometry();
                        line.StartPoint = new Point(tempX, yHigh);
                        line.EndPoint = new Point(tempX, yLow);
                        geometryGroup.Children.Add(line);
                    }
                }
            }
            paths.ForEach(path=> 
            {
                Panel.SetZIndex(path, 0);
                pane.AddElement(path);
            });
        }

        /// <summary>
        /// Returns up when close is above open and down when it is below. On a tie, close is
        /// compared with the previous close: open 10, close 10 and previous close 9.5 give up. The
        /// first bar has no previous close, so a tie there counts as up. Returns null for a
        /// negative bar, empty bars or no host.
        /// </summary>
        private Brush GetBarBrush(int bar)
        {
            if (bar < 0 || Bars.Count == 0 || ChartHost == null)
                return null;
            if (bar == 0)
            {
                if (Bars.Close[bar] >= Bars.Open[bar])
                    return ChartHost.UpBarsBrush;
                else
                    return ChartHost.DownBarsBrush;
            }
            if (Bars.Close[bar] > Bars.Open[bar])
                return ChartHost.UpBarsBrush;
            if (Bars.Close[bar] < Bars.Open[bar])
                return ChartHost.DownBarsBrush;
            if (Bars.Close[bar] >= Bars.Close[bar - 1])
                return ChartHost.UpBarsBrush;
            return ChartHost.DownBarsBrush;
        }
    }
}
