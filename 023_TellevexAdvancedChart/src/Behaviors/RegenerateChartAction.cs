/*
 * Trigger action that rebuilds its Chart, choosing between a streaming regeneration and a full one
 * based on RegenerateChartEventArgs.
 */
namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows.Interactivity;
    using Tellevex.AdvancedChart.Events;
    using Tellevex.WealthLab.Chart.UserControls;

    /// <summary>
    /// Regenerate chart action.
    /// </summary>
    public class RegenerateChartAction : TriggerAction<Chart>
    {
        /// <summary>
        /// Invokes RegenerateChartAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            var thisChart = this.AssociatedObject;
            var regenerateChartArgs = parameter as RegenerateChartEventArgs;
            if (thisChart != null)
            {
                // Only arguments with StreamingRegenerate set take the streaming path, passing on
                // whether a new bar was added and the last timestamp. A null parameter, or one of
                // another type, falls through to a full Regenerate.
                if (regenerateChartArgs != null && regenerateChartArgs.StreamingRegenerate)
                {
                    thisChart.StreamingRegenerate(regenerateChartArgs.NewBarAdded, regenerateChartArgs.LastTimestamp);
                }
                else
                {
                    thisChart.Regenerate();
                }
            }
        }
    }
}
