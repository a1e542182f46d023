/*
 * Trigger action that asks its Chart to set bar spacing for the time range given by the start and
 * end times in SetBarSpacingEventArgs, together with its EnforceStart flag.
 */
namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows.Interactivity;
    using Tellevex.AdvancedChart.Events;
    using Tellevex.WealthLab.Chart.UserControls;

    /// <summary>
    /// Set Bar Spacing For Range Action.
    /// </summary>
    public class SetBarSpacingForRangeAction : TriggerAction<Chart>
    {
        /// <summary>
        /// Invokes SetBarSpacingForRangeAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            var thisChart = this.AssociatedObject;
            var setBarSpacingEventArgs = parameter as SetBarSpacingEventArgs;
            // The call is skipped when no chart is attached or the parameter is of any other type.
            if (thisChart != null && setBarSpacingEventArgs != null)
            {
                thisChart.SetBarSpacingForRange(
                    setBarSpacingEventArgs.StartTime, 
                    setBarSpacingEventArgs.EndTime, 
                    setBarSpacingEventArgs.EnforceStart);
            }
        }
    }
}
