/*
 * Trigger action that sets a named custom cursor on its Chart, taking the name from
 * CustomCursorEventArgs.
 */
namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows.Interactivity;
    using Tellevex.AdvancedChart.Events;
    using Tellevex.WealthLab.Chart.UserControls;

    /// <summary>
    /// Implements Set Custom Cursor action.
    /// </summary>
    public class SetCustomCursorAction : TriggerAction<Chart>
    {
        /// <summary>
        /// Invokes SetCustomCursorAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            var thisChart = this.AssociatedObject;
            var customCursorArgs = parameter as CustomCursorEventArgs;
            // Nothing happens when no chart is attached or the parameter is not
            // CustomCursorEventArgs.
            if (thisChart != null && customCursorArgs != null)
            {
                thisChart.SetCustomCursor(customCursorArgs.CursorName);
            }
        }
    }
}
