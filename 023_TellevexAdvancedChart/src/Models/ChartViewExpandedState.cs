/*
 * View model state with one flag, IsChartMiniature, which starts false and raises no change
 * notification when set.
 */
using Tellevex.Ralrivik.Commons;

namespace Tellevex.AdvancedChart.Models
{
    public class ChartViewExpandedState : ViewModelBase
    {
        public ChartViewExpandedState()
        {
            this.IsChartMiniature = false;
        }

        public bool IsChartMiniature { get; set; }
    }
}
