/*
 * Draws a series as a polyline over the valid bars within the requested range, or hands off to a
 * histogram style when LineStyle is Histogram. ApplyLineStyle turns the Dashed and Dotted styles
 * into stroke dash arrays, and subclasses that build their own paths share it.
 */
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.SeriesStyles
{
    public class LineSeriesStyle : SeriesStyle
    {
        private double _width = 2;

        public double Width
        {
            get { return _width; }
            set
            {
                // Zero or negative widths are ignored, keeping the previous value.
                if (value > 0)
                {
                    _width = value;
                }
            }
        }

        public LineStyleType LineStyle { get; set; }

        /// <summary>
        /// Leaves LineStyle at the enum's default value rather than Solid.
        /// </summary>
        public LineSeriesStyle() { }
        public LineSeriesStyle(DataSeries series, IChartHost host, ChartPane pane, bool hasMarginMaker = true)
            : base(series, host, pane, hasMarginMaker)
        {
            this.LineStyle = LineStyleType.Solid;
        }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            if (LineStyle == LineStyleType.Histogram)
            {
                HistogramRender(startBar, endBar, pane);
                return;
            }
            // The range is clipped to start at FirstValidBar. endBar is capped at LastValidBar, or
            // set to the chart's EndBar when that is earlier. A negative LastValidBar leaves
            // endBar untouched.
            if (startBar < this.Series.FirstValidBar)
            {
                startBar = this.Series.FirstValidBar;
            }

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
            int lastBarDraw = -1;
            Path path = new Path();
            path.Stroke = new System.Windows.Media.SolidColorBrush(this.Color);
            path.StrokeThickness = this.Width;
            path.Fill = null;

            double x = ChartHost.ConvertBarToX(startBar);
            // The figure starts at startBar, so the loop below adds segments from the next bar on.
            double y = pane.ConvertValueToY(this.Series[startBar]);
            PathGeometry pathGeometry = new PathGeometry();
            path.Data = pathGeometry;
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = new System.Windows.Point(x, y);
            pathGeometry.Figures.Add(pathFigure);

            // As in AreaSeriesStyle, this range is inclusive of endBar.
            for (int i = startBar + 1; i <= endBar; i++)
            {
                var i_pixel = i;
                if (i_pixel == lastBarDraw && i != maxBarNum)
                    continue;
                lastBarDraw = i_pixel;
                LineSegment segment = new LineSegment();
                x = ChartHost.ConvertBarToX(i);
                y = pane.ConvertValueToY(this.Series[i]);
                segment.Point = new System.Windows.Point(x, y);
                pathFigure.Segments.Add(segment);
            }

            this.ApplyLineStyle(path);

            // Z-index 2 places the line above pane elements that have a lower z-index.
            System.Windows.Controls.Panel.SetZIndex(path, 2);
            pane.AddElement(path);
        }

        protected virtual void HistogramRender(int startBar, int endBar, ChartPane pane)
        {
            // A new HistogramSeriesStyle renders the same range; only this style's Brush,
            // ChartHost and Series are copied into it.
            HistogramSeriesStyle hss = new HistogramSeriesStyle()
            {
                Brush = Brush,
                ChartHost = ChartHost,
                Series = Series
            };
            hss.Render(startBar, endBar, pane);
        }

        /// <summary>
        /// WPF measures StrokeDashArray in multiples of the stroke thickness, so Dashed draws 5
        /// widths on and 1 off, and Dotted the reverse. Solid and Histogram leave the stroke
        /// continuous, and any other value throws ArgumentException.
        /// </summary>
        protected void ApplyLineStyle(Shape shape)
        {
            switch (this.LineStyle)
            {
            case LineStyleType.Dashed:
                shape.StrokeDashArray = new System.Windows.Media.DoubleCollection() { 5, 1 };
                break;
            case LineStyleType.Dotted:
                shape.StrokeDashArray = new System.Windows.Media.DoubleCollection() { 1, 5 };
                break;
            case LineStyleType.Histogram:
            case LineStyleType.Solid:
                break;
            default:
                throw new System.ArgumentException("Unknown LineStyle: " + this.LineStyle);
            }
        }
    }
}
