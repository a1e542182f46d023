/*
 * Fills the area between a data series and a fixed level, on one side of that level only. Render
 * builds one path that starts at the level at startBar, runs through each bar's value and ends at
 * the level at endBar. Values on the excluded side are flattened onto the level. Extra points are
 * inserted where the series crosses the level between two bars, so the fill edge meets the level
 * exactly at the crossing.
 */
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Tellevex.WealthLab.Chart.SeriesStyles
{
    public class AreaSeriesStyle : SeriesStyle
    {
        private AreaSeriesStyleSetting _setting;

        public AreaSeriesStyleSetting Setting
        {
            get { return this._setting; }
            set { this._setting = value; }
        }

        public AreaSeriesStyle(DataSeries series, IChartHost host, ChartPane pane, AreaSeriesStyleSetting setting, bool hasMarginMaker = false)
            : base(series, host, pane, hasMarginMaker)
        {
            this._setting = setting;
        }
        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            System.Windows.Shapes.Path path = new Path();

            Color color = this._setting.Color;
            // Opacity is scaled into the alpha byte, so 0.5 gives 128 (Convert.ToByte rounds 127.5
            // to even). Values outside 0..1 make Convert.ToByte throw.
            color.A = Convert.ToByte(this._setting.Opacity * 255);
            path.Fill = new SolidColorBrush() { Color = color };

            PathGeometry pathGeometry = new PathGeometry();
            path.Data = pathGeometry;

            PathFigure pathFigure = new PathFigure();
            pathGeometry.Figures.Add(pathFigure);

            Point start = new Point(ChartHost.ConvertBarToX(startBar), pane.ConvertValueToY(this._setting.Level));
            pathFigure.StartPoint = start;

            double oldY = this._setting.Level;
            for (int i = startBar; i <= endBar; i++)
            {
                double currentY = this.Series[i];
                if (i > startBar && this.NeedAddAdjustPoint(oldY, currentY))
                {
                    double y = pane.ConvertValueToY(this._setting.Level);

                    double x = CaculatorX(ChartHost.ConvertBarToX(i - 1), pane.ConvertValueToY(oldY), ChartHost.ConvertBarToX(i), pane.ConvertValueToY(currentY), y);

                    LineSegment jumpPoint = new LineSegment();
                    jumpPoint.Point = new Point(x, y);
                    pathFigure.Segments.Add(jumpPoint);
                }

                // With Up set, values below Level are drawn at Level; with Up cleared, values
                // above Level are.
                if ((this._setting.Up && currentY < this._setting.Level) ||
                   (!this._setting.Up && currentY > this._setting.Level))
                {
                    currentY = this._setting.Level;
                }

                LineSegment lineSegment = new LineSegment();
                lineSegment.Point = new Point(ChartHost.ConvertBarToX(i), pane.ConvertValueToY(currentY));

                pathFigure.Segments.Add(lineSegment);

                // oldY keeps the raw, unclamped value, so the next crossing test sees which side
                // of the level the series was really on.
                oldY = this.Series[i];
            }

            LineSegment end = new LineSegment();

            end.Point = new Point(ChartHost.ConvertBarToX(endBar), pane.ConvertValueToY(this._setting.Level));
            pathFigure.Segments.Add(end);

            pane.AddElement(path);
        }

        /// <summary>
        /// True only when the two values lie strictly on opposite sides of Level. A value exactly
        /// on the level gives a zero product and adds no point.
        /// </summary>
        private bool NeedAddAdjustPoint(double oldY, double currentY)
        {
            return (oldY - this._setting.Level) * (currentY - this._setting.Level) < 0;
        }

        /// <summary>
        /// Linearly interpolates x at pixel height y between (x0,y0) and (x1,y1); for (0,100),
        /// (10,50) and y = 80 it gives (-20*10 + -30*0) / -50 = 4.
        /// </summary>
        private static double CaculatorX(double x0, double y0, double x1, double y1, double y)
        {
            return ((y - y0) * x1 + (y1 - y) * x0) / (y1 - y0);
        }
    }
}
