/*
 * Trigger action that points the ChartHistoryScroller it is attached to at the Chart named as its
 * target, so the scroller follows that chart.
 */
namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows;
    using System.Windows.Interactivity;
    using Tellevex.WealthLab.Chart.UserControls;

    /// <summary>
    /// Connect Chart to history scroller.
    /// </summary>
    public class ConnectChartToHistoryAction : TargetedTriggerAction<UIElement>
    {
        /// <summary>
        /// Invokes ConnectChartToHistoryAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            var thisHistory = this.AssociatedObject as ChartHistoryScroller;
            var thisTargetedChart = this.TargetObject as Chart;
            // The chart is assigned only when it differs. A target that is not a Chart gives null,
            // which detaches a scroller that already had a chart.
            if (thisHistory != null && thisHistory.Chart != thisTargetedChart)
            {
                thisHistory.Chart = thisTargetedChart;
            }
        }
    }
}
