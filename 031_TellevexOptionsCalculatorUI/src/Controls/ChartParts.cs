using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tellevex.OptionsCalculator.Common.Models;

namespace Tellevex.OptionsCalculator.UI.Controls
{
    /// <summary>
    /// One line of the chart grid; ProbabilityChartView sizes and places it.
    /// </summary>
    public class GridLine : Border
    {
        public GridLine()
        {
            SetResourceReference(BackgroundProperty, "PC_ChartGridLineBrush");
        }
    }

    /// <summary>
    /// The placeholder grid layer of the chart, hidden once the real grid lines are drawn.
    /// </summary>
    public class Gridlines : Canvas
    {
    }

    /// <summary>
    /// The price label at the right edge of the plot area.
    /// </summary>
    public class YAxisLabel : ContentControl
    {
    }

    /// <summary>
    /// The price history of the chart: one <see cref="Bar"/> per point of <see cref="Points"/>
    /// (ProbabilityChartView.PointSeriesHistory, already scaled to the plot area).
    /// </summary>
    public class OHLCSeries : Canvas
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(List<OhlcPoint>), typeof(OHLCSeries), new PropertyMetadata(null, OnPointsChanged));

        public List<OhlcPoint> Points
        {
            get { return (List<OhlcPoint>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        private static void OnPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (OHLCSeries)d;
            series.Children.Clear();
            var points = e.NewValue as List<OhlcPoint>;
            if (points == null || points.Count == 0)
            {
                return;
            }

            var barWidth = System.Math.Max(1.0, (double.IsNaN(series.Width) ? series.ActualWidth : series.Width) / points.Count * 0.6);
            foreach (var point in points)
            {
                var color = point.Close <= point.Open ? Colors.Green : Colors.Red;
                var bar = new Bar(point.Low - point.High, barWidth, point.Close - point.High, point.Open - point.High, color, point.Tooltip);
                SetLeft(bar, point.X - barWidth / 2.0);
                SetTop(bar, point.High);
                series.Children.Add(bar);
            }
        }
    }
}
