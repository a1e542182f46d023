using System;
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.OptionsCalculator.UI.Controls
{
    /// <summary>
    /// The date axis layer of the probability chart: turns an x position in the plot area into
    /// the date shown there, the counterpart of TargetPriceIndicators.GetPriceForYPositon.
    /// </summary>
    public class DateIndicator : Control
    {
        /// <summary>
        /// Width of the layer outside the plot area; ProbabilityChartView sizes this control to
        /// the plot width plus this margin.
        /// </summary>
        private const double NonChartWidth = 90;

        public static readonly DependencyProperty FromDateProperty = DependencyProperty.Register("FromDate", typeof(DateTime), typeof(DateIndicator), new PropertyMetadata(DateTime.Today));
        public static readonly DependencyProperty ToDateProperty = DependencyProperty.Register("ToDate", typeof(DateTime), typeof(DateIndicator), new PropertyMetadata(DateTime.Today));

        public DateTime FromDate
        {
            get { return (DateTime)GetValue(FromDateProperty); }
            set { SetValue(FromDateProperty, value); }
        }

        public DateTime ToDate
        {
            get { return (DateTime)GetValue(ToDateProperty); }
            set { SetValue(ToDateProperty, value); }
        }

        /// <summary>
        /// Gets the day at an x position of the plot area, from FromDate at 0 to ToDate at its right edge.
        /// </summary>
        public DateTime GetDateForXPositon(double xPosition)
        {
            var chartWidth = (double.IsNaN(Width) ? ActualWidth : Width) - NonChartWidth;
            if (chartWidth <= 0)
            {
                return FromDate.Date;
            }

            var days = ToDate.Subtract(FromDate).TotalDays * xPosition / chartWidth;
            return FromDate.Date.AddDays(Math.Round(days));
        }
    }
}
