/*
 * Plots a data series rescaled to follow the chart's base bars, so it can share a price pane.
 * Outside dual scale mode, each value is the series' percent change from the chart's start bar,
 * applied to the base close at that bar. In dual scale mode, the series' range over the visible
 * bars is stretched onto the pane's visible value range. Render clamps the bar range and records
 * the last plotted point, then draws either a line path or histogram rectangles. Each of those,
 * and the highest and lowest value lookups used for pane scaling, goes through ConvertValueAtBar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Contracts;

namespace Tellevex.WealthLab.Chart.SeriesStyles
{
    public class AutoScaledPlottedSeries : LineSeriesStyle
    {
        public AutoScaledPlottedSeries()
        { }

        /// <summary>
        /// Passes hasMarginMaker as true to the base style.
        /// </summary>
        public AutoScaledPlottedSeries(DataSeries series, IChartHost host, ChartPane pane)
            : base(series, host, pane, hasMarginMaker: true)
        { }

        /// <summary>
        /// Pixel Y of the converted value at the clamped end bar; Render sets it on every call.
        /// </summary>
        public double LastPlotY { get; set; }

        /// <summary>
        /// This is the last value that was plotted on the chart for this series.  This is helpful
        /// for working in the upper pane to add markers, etc.
        /// </summary>
        public double LastPlotValue { get; set; }

        /// <summary>
        /// Both drawing branches need the same clamped bar range, so it is fixed before LastPlotY
        /// and LastPlotValue are set.
        /// </summary>
        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            if (startBar < Series.FirstValidBar)
            {
                startBar = Series.FirstValidBar;
            }
            if (Series.LastValidBar >= 0) // -1 is both empty and all NaNs
            {
                if (endBar >= Series.LastValidBar)
                {
                    endBar = Series.LastValidBar;
                }
                else
                {
                    // A requested end bar short of the last valid bar is replaced by the smaller
                    // of the chart's end bar and the last valid bar. For example, endBar 90 with
                    // chart end 95 and last valid bar 100 gives 95.
                    endBar = pane.Chart.EndBar < Series.LastValidBar ? pane.Chart.EndBar : Series.LastValidBar;
                }
            }

            LastPlotY = pane.ConvertValueToY(ConvertValueAtBar(endBar));
            // Holds the raw series value, not the converted one used for LastPlotY.
            LastPlotValue = Series[endBar];

            // The histogram branch returns early, so the line path below is never built for it.
            if (LineStyle == LineStyleType.Histogram)
            {
                ScaleHistogramRender(startBar, endBar, pane);
                return;
            }

            // The last bar of the chart, which always passes the check below.
            int useEndBar = pane.Chart.Bars.Count - 1;
            int lastY = -1;
            Path path = new Path();
            path.Stroke = new SolidColorBrush(Color);
            path.StrokeThickness = Width;
            path.Fill = null;

            double x = ChartHost.ConvertBarToX(startBar);
            double y = pane.ConvertValueToY(ConvertValueAtBar(startBar));

            PathGeometry geometry = new PathGeometry();
            path.Data = geometry;
            PathFigure figure = new PathFigure();
            figure.StartPoint = new Point(x, y);
            geometry.Figures.Add(figure);
            for (int z = startBar + 1; z <= endBar; z++)
            {
                int thisY = z;
                // thisY is the bar index itself, so the check passes for every bar, and each bar
                // from startBar + 1 to endBar adds one segment.
                if (thisY != lastY || z == useEndBar)
                {
                    lastY = thisY;
                    LineSegment segment = new LineSegment();
                    x = ChartHost.ConvertBarToX(z);
                    y = pane.ConvertValueToY(ConvertValueAtBar(z));
                    segment.Point = new Point(x, y);
                    figure.Segments.Add(segment);
                }
            }

            ApplyLineStyle(path);

            // Z-index 2 stacks the line above pane elements with a lower index.
            Panel.SetZIndex(path, 2);
            pane.AddElement(path);
        }

        /// <summary>
        /// Draws one rectangle per bar from the converted value to a baseline. Bars that round to
        /// the same left pixel as the previous drawn bar are skipped.
        /// </summary>
        private void ScaleHistogramRender(int startBar, int endBar, ChartPane pane)
        {
            int lastX = -1;
            Path path = pane.GetPathWithGeometryGroup(Brush, new SolidColorBrush(Colors.Transparent), 0, 2, true);
            GeometryGroup group = path.Data as GeometryGroup;
            group.FillRule = FillRule.Nonzero;

            double x;
            double y;
            RectangleGeometry rect;

            for (int z = startBar; z <= endBar; z++)
            {
                rect = new RectangleGeometry();
                // The bar width less two pixels leaves a gap between columns, with a floor of one
                // pixel.
                double width = ChartHost.GetBarWidth(z) - 2;
                if (width < 1)
                {
                    width = 1;
                }
                x = ChartHost.ConvertBarToX(z) - width / 2;
                int thisX = (int)x;
                if (thisX != lastX)
                {
                    lastX = thisX;
                    y = pane.ConvertValueToY(ConvertValueAtBar(z));

                    // The baseline is zero when the pane spans zero. If the whole pane is
                    // positive, for example 5 to 20, the baseline is the minimum 5. If the whole
                    // pane is negative, it is the maximum.
                    double zeroY = 0;
                    if (pane.MaxValue < 0)
                    {
                        zeroY = pane.MaxValue;
                    }
                    if (pane.MinValue > 0)
                    {
                        zeroY = pane.MinValue;
                    }
                    zeroY = pane.ConvertValueToY(zeroY);

                    // The two values are swapped so y is the top edge and the height is never
                    // negative.
                    if (y > zeroY)
                    {
                        double temp = y;
                        y = zeroY;
                        zeroY = temp;
                    }
                    rect.Rect = new Rect(x, y, width, zeroY - y);
                    group.Children.Add(rect);
                }
            }

            Panel.SetZIndex(path, 2);
            pane.AddElement(path);
        }

        /// <summary>
        /// Returns the highest value using the high value based on a specified bar
        /// </summary>
        /// <param name="bar">Current bar for lookups</param>
        /// <returns>The highest value based on the current bar</returns>
        public override double GetHighestValue(int bar)
        {
            if (bar < 0 || bar >= Series.Count || bar >= ChartHost.BaseBars.Count)
            {
                return double.NaN;
            }
            if (Pane.ScaleModeType == ScaleModeType.Dual)
            {
                return ChartHost.BaseBars.High[bar];
            }
            return ConvertValueAtBar(bar);
        }

        /// <summary>
        /// Returns the lowest value using the low value based on a specified bar
        /// </summary>
        /// <param name="bar">Current bar for lookups</param>
        /// <returns>The lowest value based on the current bar</returns>
        public override double GetLowestValue(int bar)
        {
            if (bar < 0 || bar >= Series.Count || bar >= ChartHost.BaseBars.Count)
            {
                return double.NaN;
            }
            // In dual mode the pane is scaled by the base bars' high, since the series is
            // stretched to fit whatever range the pane shows.
            if (Pane.ScaleModeType == ScaleModeType.Dual)
            { 
                return ChartHost.BaseBars.Low[bar];
            }
            return ConvertValueAtBar(bar);
        }

        /// <summary>
        /// This style never reports a hit, so mouse hover never selects it.
        /// </summary>
        public override bool IsMouseOver(double x, double y, int bar)
        {
            return false;
        }

        private double ConvertValueAtBar(int bar)
        {
            if (Pane.ScaleModeType == ScaleModeType.Dual)
            {
                // shortcut variables
                double minValue = 0;
                double maxValue = 0;                
                // Finds the series range over the visible bars, for example min 10 and max 30.
                Pane.GetDualAxisRange(ChartHost.StartBar, ChartHost.EndBar, ref minValue, ref maxValue);
                double range = maxValue - minValue;
                if (range == 0)
                {
                    return 0;
                }

                // what ratio of the whole range does my value take up?
                double downChange = (Series[bar] - minValue) / range;

                // how many low to high pixels can I use?
                double visableValueRange = Pane.MaxValue - Pane.MinValue;

                // plot the value as my visible ratio (as a percent) of my visableValueRange added to 
                // my pane.MinValue which is the lowest value the pane can show
                double value = visableValueRange * downChange + Pane.MinValue;
                // With that example, a series value of 20 gives a ratio of 0.5, which on a pane
                // from 100 to 200 maps to 150.
                return value;
            }
            if (bar == ChartHost.StartBar)
            {
                return ChartHost.BaseBars.Close[bar];
            }
            else
            {
                // shortcut variables.
                double priorValue = Series[ChartHost.StartBar];
                // A zero start value would divide by zero, so the base close at the bar is used
                // instead.
                if (priorValue == 0)
                {
                    return ChartHost.BaseBars.Close[bar];
                }
                // For example, a start value of 50 and a bar value of 55 give 1.1, and a start
                // close of 200 yields 220.
                double upChange = ((Series[bar] - priorValue) / priorValue) + 1;
                return ChartHost.BaseBars.Close[ChartHost.StartBar] * upChange;
            }
        }
    }
}
