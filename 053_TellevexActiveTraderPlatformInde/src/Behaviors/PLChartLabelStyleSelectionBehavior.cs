/*
 * Sets a TextBlock's Style from a numeric Value and a chart type. For P&L charts, the sign of the
 * value picks a gain, loss or zero style, and any other chart type gets DefaultStyle. A change to
 * either dependency property recomputes the style through SetStyle. OnAttached applies it once
 * more, because changes made before attachment find no AssociatedObject.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class PLChartLabelStyleSelectionBehavior : Behavior<TextBlock>
    {

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(PLChartLabelStyleSelectionBehavior), new PropertyMetadata(0.0, OnLabelItemChanged));

        public static readonly DependencyProperty ChartTypeProperty =
            DependencyProperty.Register("ChartType", typeof(OptionAnalyticsChartType), typeof(PLChartLabelStyleSelectionBehavior), new PropertyMetadata(OptionAnalyticsChartType.Pl, OnChartTypeChanged));

 

        /// <summary>
        /// These are plain CLR properties, so setting them after attachment changes nothing until
        /// Value or ChartType next changes.
        /// </summary>
        public Style GainStyle { get; set; }
        public Style LossStyle { get; set; }
        public Style ZeroStyle { get; set; }
        public Style DefaultStyle { get; set; }
        
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnLabelItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PLChartLabelStyleSelectionBehavior behavior = (PLChartLabelStyleSelectionBehavior)d;
            behavior.SetStyle(behavior.ChartType, behavior.Value);
        }

        public OptionAnalyticsChartType ChartType
        {
            get { return (OptionAnalyticsChartType)GetValue(ChartTypeProperty); }
            set { SetValue(ChartTypeProperty, value); }
        }

        private static void OnChartTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OptionAnalyticsChartType chartType = (OptionAnalyticsChartType) e.NewValue;
            PLChartLabelStyleSelectionBehavior behavior = (PLChartLabelStyleSelectionBehavior)d;
            behavior.SetStyle(chartType, behavior.Value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            SetStyle(ChartType, Value);
        }

        /// <summary>
        /// Does nothing while detached, and OnAttached applies the style later.
        /// </summary>
        private void SetStyle(OptionAnalyticsChartType chartType, double value)
        {
            if (AssociatedObject != null)
            {
                Style newStyle = GetStyle(chartType, value);
                this.AssociatedObject.Style = newStyle;
            }
        }

        /// <summary>
        /// For Pl, a Value of -3.5 gives LossStyle and 2 gives GainStyle. A Value of 0 gives
        /// ZeroStyle, or DefaultStyle when ZeroStyle is null. A NaN value fails both comparisons
        /// and also takes the zero branch.
        /// </summary>
        private Style GetStyle(OptionAnalyticsChartType chartType, double value)
        {
            Style newStyle = DefaultStyle;
            if (chartType == OptionAnalyticsChartType.Pl)
            {
                newStyle = ZeroStyle ?? DefaultStyle;
                if (value < 0)
                {
                    newStyle = LossStyle;
                }
                if (value > 0)
                {
                    newStyle = GainStyle;
                }
            }
            return newStyle;
        }

    }

   

}
