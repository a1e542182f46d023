/*
 * Draws two data series as one plotted object by handing almost everything to the two
 * LineSeriesStyle instances made in the constructor. Color and width setters pass their values to
 * both lines, and pane changes reach both as well. The valid bar range is where the two lines
 * overlap, highest and lowest values are the extremes of the two, and mouse hits and tooltips come
 * from whichever line is under the mouse. Render first paints the optional filled band, then lets
 * each line render itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.Models
{
    /// <summary>
    /// Two series drawn as a band (Bollinger, Keltner, envelope, Ichimoku cloud): a line for each,
    /// and the area between them filled with FillBrush when one is set. Color and Width apply to
    /// both lines; each line's own style can then be changed through LineSeriesStyle1 and 2.
    /// </summary>
    public class DualSeriesStyle : PlottedObject
    {
        /// <summary>
        /// Holds the last value set through Color. A line recolored later through its own style
        /// will differ from it.
        /// </summary>
        private Color _color;
        /// <summary>
        /// The lines keep their own width until Width is assigned. This 2 is only what the getter
        /// reports before then.
        /// </summary>
        private double _width = 2;

        public DualSeriesStyle(DataSeries series1, DataSeries series2, IChartHost host, ChartPane pane)
        {
            ChartHost = host;
            // Pane is assigned before the line styles exist, so its setter only stores the pane
            // here. Each line then gets the pane through its own constructor.
            Pane = pane;
            LineSeriesStyle1 = new LineSeriesStyle(series1, host, pane);
            LineSeriesStyle2 = new LineSeriesStyle(series2, host, pane);
        }

        public DataSeries Series1
        {
            get { return LineSeriesStyle1.Series; }
        }

        public DataSeries Series2
        {
            get { return LineSeriesStyle2.Series; }
        }

        public LineSeriesStyle LineSeriesStyle1 { get; private set; }

        public LineSeriesStyle LineSeriesStyle2 { get; private set; }

        public Color Color
        {
            get { return _color; }
            set
            {
                _color = value;
                LineSeriesStyle1.Color = value;
                LineSeriesStyle2.Color = value;
            }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                LineSeriesStyle1.Width = value;
                LineSeriesStyle2.Width = value;
            }
        }

        /// <summary>
        /// Fill of the band between the two series; null leaves it unfilled.
        /// </summary>
        public Brush FillBrush { get; set; }

        public override ChartPane Pane
        {
            get { return base.Pane; }
            internal set
            {
                base.Pane = value;
                // The null check covers the assignment made in the constructor, which runs before
                // the lines are created.
                if (LineSeriesStyle1 != null)
                {
                    LineSeriesStyle1.Pane = value;
                    LineSeriesStyle2.Pane = value;
                }
            }
        }

        public override int FirstValidBar
        {
            // The band exists only where both series are valid. Lines valid from bars 20 and 25
            // give 25 here, and LastValidBar takes the smaller end in the same way.
            get { return Math.Max(LineSeriesStyle1.FirstValidBar, LineSeriesStyle2.FirstValidBar); }
        }

        public override int LastValidBar
        {
            get { return Math.Min(LineSeriesStyle1.LastValidBar, LineSeriesStyle2.LastValidBar); }
        }

        public override bool HasToolTip
        {
            get { return true; }
        }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            // The host is given to both lines on every render, so they convert bars with the same
            // host as the fill even if ChartHost was replaced after construction.
            LineSeriesStyle1.ChartHost = LineSeriesStyle2.ChartHost = ChartHost;
            // The fill is added to the pane before either line renders.
            if (FillBrush != null)
                RenderFill(startBar, endBar, pane);
            LineSeriesStyle1.Render(startBar, endBar, pane);
            LineSeriesStyle2.Render(startBar, endBar, pane);
        }

        /// <summary>
        /// One closed figure: along the first series from left to right, then back along the
        /// second.
        /// </summary>
        private void RenderFill(int startBar, int endBar, ChartPane pane)
        {
            // Clipping to both valid ranges keeps every index read below valid. Fewer than two
            // bars leave nothing to fill.
            startBar = Math.Max(startBar, FirstValidBar);
            endBar = Math.Min(endBar, LastValidBar);
            if (startBar >= endBar)
                return;
            var figure = new PathFigure { IsClosed = true, IsFilled = true };
            // Example for bars 10 to 12: the figure starts at Series1[10] and runs to Series1[11]
            // and Series1[12]. It then goes to Series2[12], Series2[11] and Series2[10], and
            // IsClosed joins that last point back to the start.
            figure.StartPoint = new Point(ChartHost.ConvertBarToX(startBar), pane.ConvertValueToY(Series1[startBar]));
            for (int bar = startBar + 1; bar <= endBar; bar++)
                figure.Segments.Add(new LineSegment(new Point(ChartHost.ConvertBarToX(bar), pane.ConvertValueToY(Series1[bar])), false));
            for (int bar = endBar; bar >= startBar; bar--)
                figure.Segments.Add(new LineSegment(new Point(ChartHost.ConvertBarToX(bar), pane.ConvertValueToY(Series2[bar])), false));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            // The fill is not hit-testable, so the mouse reaches the lines beneath it.
            var path = new Path { Fill = FillBrush, Data = geometry, IsHitTestVisible = false };
            Panel.SetZIndex(path, 1);
            pane.AddElement(path);
        }

        public override double GetHighestValue(int bar)
        {
            return Math.Max(LineSeriesStyle1.GetHighestValue(bar), LineSeriesStyle2.GetHighestValue(bar));
        }

        public override double GetLowestValue(int bar)
        {
            return Math.Min(LineSeriesStyle1.GetLowestValue(bar), LineSeriesStyle2.GetLowestValue(bar));
        }

        public override bool IsMouseOver(double x, double y, int bar)
        {
            // The first line is tested first and wins where both are under the mouse. The result
            // is stored for GetToolTip.
            _lineOver = LineSeriesStyle1.IsMouseOver(x, y, bar) ? LineSeriesStyle1 :
                        LineSeriesStyle2.IsMouseOver(x, y, bar) ? LineSeriesStyle2 : null;
            return _lineOver != null;
        }

        /// <summary>
        /// The tooltip of the line the mouse was last found over.
        /// </summary>
        public override ChartToolTip GetToolTip()
        {
            // When no line has been found yet, the first line's tooltip is used.
            return (_lineOver ?? LineSeriesStyle1).GetToolTip();
        }

        private LineSeriesStyle _lineOver;
    }
}
