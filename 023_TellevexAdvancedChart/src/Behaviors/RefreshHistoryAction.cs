/*
 * Trigger action that refreshes the ChartHistoryScroller it is attached to; with no scroller
 * attached it does nothing.
 */
using System.Windows.Interactivity;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.AdvancedChart.Behaviors
{
    public class RefreshHistoryAction:TriggerAction<ChartHistoryScroller>
    {
        protected override void Invoke(object parameter)
        {
            var thisScroller = this.AssociatedObject;
            if (thisScroller != null)
            {
                thisScroller.Refresh();
            }
        }
    }
}
