/*
 * Draws a data series as a histogram of filled rectangles, one per bar, all gathered into one
 * geometry group on a single path added to the pane. Each rectangle runs from the series value to
 * a base level. That base is the boundary series value when one is set, otherwise zero moved to
 * the nearest edge of the pane's value range when zero lies outside it.
 */
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Tellevex.WealthLab.Chart.SeriesStyles
{
    /// <summary>
    /// This class holds the information for drawing a histogram series.
    /// </summary>
    /// 
    public class HistogramSeriesStyle : SeriesStyle
    {
        public HistogramSeriesStyle()
        {
        }

        public HistogramSeriesStyle(DataSeries series, IChartHost host, ChartPane pane)
            : base(series, host, pane, true)
        {
        }

        /// <summary>
        /// When set, its value at each bar replaces the default base level for that bar.
        /// </summary>
        internal DataSeries BoundarySeries
        {
            get;
            set;
        }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            if (Series == null)
                return;

            // Bars before the series' first valid value are skipped.
            if (Series.FirstValidBar > startBar)
                startBar = Series.FirstValidBar;
            int previousX = -1;
            Path path = pane.GetPathWithGeometryGroup(Brush, new SolidColorBrush(Colors.Transparent),
                                                       0, 2, true);

            GeometryGroup geoGrp = path.Data as GeometryGroup;
            geoGrp.FillRule = FillRule.Nonzero;
            for (int bar = startBar; bar <= endBar; bar++)
            {
                RectangleGeometry rg = new RectangleGeometry();
                // Leaves a two-pixel gap between bars, with at least one pixel of width: a bar
                // width of 10 gives 8, and the bar starts 4 pixels left of the bar's center.
                double width = ChartHost.GetBarWidth(bar) - 2;
                if (width < 1)
                    width = 1;
                double barLeft = ChartHost.ConvertBarToX(bar) - width / 2;
                int nbarLeft = (int)barLeft;
                // When bars are narrower than a pixel, consecutive bars truncate to the same left
                // edge, and only the first of them is drawn.
                if (nbarLeft != previousX)
                {
                    previousX = nbarLeft;
                    double top = pane.ConvertValueToY(Series[bar]);
                    double refVal = 0;
                    if (BoundarySeries == null)
                    {
                        if (pane.MaxValue < 0)
                            refVal = pane.MaxValue;
                        if (pane.MinValue > 0)
                            refVal = pane.MinValue;
                    }
                    else
                    {
                        refVal = BoundarySeries[bar];
                    }
                    double bottom = pane.ConvertValueToY(refVal);
                    // Y grows downward, so values below the base give top greater than bottom;
                    // swapping keeps the rectangle height non-negative.
                    if (top > bottom)  //Inverted histogram
                    {
                        double temp = top;
                        top = bottom;
                        bottom = temp;
                    }
                    rg.Rect = new Rect(barLeft, top, width, bottom - top);
                    geoGrp.Children.Add(rg);
                }
            }
            // A z-index of -1 draws the histogram behind pane elements left at the default
            // z-index.
            Panel.SetZIndex(path, -1);
            pane.AddElement(path);
        }
    }
}
