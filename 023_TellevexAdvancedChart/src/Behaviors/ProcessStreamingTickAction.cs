/*
 * Trigger action that passes one streaming update, a symbol and a bar from
 * ProcessStreamingEventArgs, to its Chart's ProcessStreamingTick.
 */
namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows.Interactivity;
    using Tellevex.AdvancedChart.Events;
    using Tellevex.WealthLab.Chart.UserControls;

    public class ProcessStreamingTickAction : TriggerAction<Chart>
    {
        /// <summary>
        /// Invokes ProcessStreamingTickAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            var thisChart = this.AssociatedObject;
            var plotParameters = parameter as ProcessStreamingEventArgs;
            // A missing chart, a parameter of any other type, or an update with no bar is dropped
            // without effect.
            if (thisChart != null && plotParameters != null && plotParameters.Bar != null)
            {
                thisChart.ProcessStreamingTick(plotParameters.Symbol, plotParameters.Bar);
            }
        }
    }
}
