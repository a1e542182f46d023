namespace Tellevex.AdvancedChart.Behaviors
{
    using System.Windows.Interactivity;
    using Tellevex.WealthLab.Chart.UserControls;

    /// <summary>
    /// Unlock Enforced Start Bar Action.
    /// </summary>
    public class UnlockEnforcedStartBarAction : TriggerAction<Chart>
    {
        /// <summary>
        /// Invokes UnlockEnforcedStartBarAction.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        protected override void Invoke(object parameter)
        {
            var thisChart = this.AssociatedObject;
            if (thisChart != null)
            {
                // The action needs no parameter and only requires the chart to be attached.
                thisChart.UnlockEnforcedStartBar();
            }
        }
    }
}
