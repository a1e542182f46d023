using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Enums;

namespace Tellevex.AdvancedChart.Subjects
{
    /// <summary>
    /// Notification of a user action on a tab chart, for the tool that hosts that chart.
    /// </summary>
    public class UserActionSubject
    {
        public ITabChartViewModel TabChartViewModel { get; set; }

        public UserActionType ActionType { get; set; }

        public ChartViewMenuType MenuType { get; set; }

        public ChartMenuItemType MenuItemType { get; set; }
    }
}
