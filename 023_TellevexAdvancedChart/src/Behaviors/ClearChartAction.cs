namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows.Interactivity;
    using Tellevex.WealthLab.Chart.UserControls;

    /// <summary>
    /// Clear Chart Action.
    /// </summary>
    public class ClearChartAction : TriggerAction<Chart>
    {
        /// <summary>
        /// Invokes ClearChartAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            // AssociatedObject is null before the action is attached and after it is detached, so
            // the trigger may fire with no chart.
            var thisChart = this.AssociatedObject;
            if (thisChart != null)
            {
                thisChart.Clear();
            }
        }
    }
}
