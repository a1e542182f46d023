/*
 * Trigger action that plots a bar series from PanePlotEventArgs on one pane of its Chart. The bars
 * are synchronized to the chart's own bars, their closes are drawn as a blue line two wide in the
 * pane chosen by Index, and the synchronized bars are passed to an optional callback.
 */
namespace Tellevex.AdvancedChart.Behaviors
{
    using System;
    using System.Windows.Interactivity;
    using System.Windows.Media;
    using Tellevex.AdvancedChart.Events;
    using Tellevex.WealthLab;
    using Tellevex.WealthLab.Chart.Models;
    using Tellevex.WealthLab.Chart.SeriesStyles;
    using Tellevex.WealthLab.Chart.UserControls;

    /// <summary>
    /// Implements Plot History HistorySeries action.
    /// </summary>
    public class PlotAction : TriggerAction<Chart>
    {
        /// <summary>
        /// Invokes PlotAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            var thisChart = this.AssociatedObject;
            var plotParameters = parameter as PanePlotEventArgs;
            if (thisChart == null || plotParameters == null)
            {
                return;
            }

            // The synchronized bars feed both the plotted series (their Close values) and the callback.
            var synchronizedBars = BarScaleConverter.Synchronize(plotParameters.Bars, thisChart.Bars);
            // The series is scaled against the first pane, even when it is plotted in another.
            var plottedSeries = new AutoScaledPlottedSeries(synchronizedBars.Close, thisChart, thisChart.Panes[0])
            {
                Color = Colors.Blue,
                Width = 2
            };

            thisChart.Panes[plotParameters.Index].Plot(plottedSeries);
            // The pane's scale mode is set after plotting, taken from the same event arguments.
            thisChart.Panes[plotParameters.Index].ScaleModeType = plotParameters.ScaleMode;

            if (plotParameters.Callback != null)
            {
                plotParameters.Callback(synchronizedBars);
            }
        }
    }
}
