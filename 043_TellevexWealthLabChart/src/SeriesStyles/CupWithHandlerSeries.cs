/*
 * Draws a series as line pieces that treat a zero value as a gap. Render clips the bar range to
 * the series' valid bars, starts a new path figure after each run of zeros, and applies the
 * inherited dash style. GetLowestValue falls back to the base bars' low for gap bars.
 */
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.SeriesStyles
{
    /// <summary>
    /// cup with handle formation
    /// </summary>
    public class CupWithHandlerSeries : LineSeriesStyle
    {
        /// <summary>
        /// This class has its own width field, separate from the inherited one. The setter ignores
        /// values of zero or less.
        /// </summary>
        private double _width = 2;

        public double Width
        {
            get { return _width; }
            set
            {
                if (value > 0)
                {
                    _width = value;
                }
            }
        }

        public CupWithHandlerSeries(DataSeries series,
            IChartHost host, ChartPane pane, bool hasMarginMaker = false) : base(series, host, pane, hasMarginMaker)
        {

        }

        public override double GetLowestValue(int bar)
        {
            double value = 0;
            // A zero value is a gap, so the base bars' low at that index is reported instead.
            if (Series[bar] == 0)
            {
                value = ChartHost.BaseBars.Low[bar];
            }
            else
            {
                value = Series[bar];
            }
            return value;
        }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            if (startBar < this.Series.FirstValidBar)
            {
                startBar = this.Series.FirstValidBar;
            }

            // A negative LastValidBar leaves endBar as passed. Otherwise endBar is capped at
            // LastValidBar, or set to the chart's EndBar when that is earlier; for example, endBar
            // 50, LastValidBar 90 and chart EndBar 70 give 70.
            if (this.Series.LastValidBar >= 0)
            {
                if (endBar >= this.Series.LastValidBar)
                {
                    endBar = this.Series.LastValidBar;
                }
                else
                {
                    endBar = pane.Chart.EndBar < this.Series.LastValidBar ? pane.Chart.EndBar : this.Series.LastValidBar;
                }
            }

            var maxBarNum = pane.Chart.Bars.Count - 1;
            int barDrawed = -1;
            Path path = new Path();
            path.Stroke = new System.Windows.Media.SolidColorBrush(this.Color);
            path.StrokeThickness = this.Width;
            path.Fill = null;

            PathGeometry pathGeometry = new PathGeometry();
            path.Data = pathGeometry;
            PathFigure pathFigure = new PathFigure();

            bool isFirstPoint = false;

            for (int i = startBar; i <= endBar; i++)
            {
                var i_pixel = i;
                if (i_pixel == barDrawed && i != maxBarNum)
                {
                    continue;
                }
                if (this.Series[i] == 0)
                {
                    // Clearing the flag makes the next nonzero value open a new figure, so no line
                    // bridges the gap.
                    isFirstPoint = false;
                    continue;
                }
                var x = ChartHost.ConvertBarToX(i);
                // Points are offset by 4 in y from the value's converted position.
                var y = pane.ConvertValueToY(this.Series[i]) + 4;

                if (this.Series[i] != 0 && !isFirstPoint)
                {
                    pathFigure = new PathFigure();
                    pathFigure.StartPoint = new System.Windows.Point(x, y);
                    pathGeometry.Figures.Add(pathFigure);
                    isFirstPoint = true;
                }
                barDrawed = i_pixel;
                LineSegment segment = new LineSegment();
                segment.Point = new System.Windows.Point(x, y);
                pathFigure.Segments.Add(segment);
            }

            // LineStyle is applied as in LineSeriesStyle. A Histogram style is drawn as a solid
            // line here, because this Render has no histogram branch.
            this.ApplyLineStyle(path);

            System.Windows.Controls.Panel.SetZIndex(path, 2);
            pane.AddElement(path);
        }
    }
}
