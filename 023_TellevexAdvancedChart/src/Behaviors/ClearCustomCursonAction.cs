namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows.Interactivity;
    using Tellevex.WealthLab.Chart.UserControls;

    /// <summary>
    /// Clear Custom Cursor Action.
    /// </summary>
    public class ClearCustomCursonAction : TriggerAction<Chart>
    {
        /// <summary>
        /// Invokes ClearCustomCursonAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            // AssociatedObject is null when the action is not attached, so the call is skipped
            // then.
            var thisChart = this.AssociatedObject;
            if (thisChart != null)
            {
                thisChart.ClearCustomCursors();
            }
        }
    }
}
