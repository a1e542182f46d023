using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Enums;

namespace Tellevex.AdvancedChart.Subjects
{
    /// <summary>
    /// Notification of AdvancedChart user action events.
    /// </summary>
    internal class AdvancedChartUserActionSubject
    {
        /// <summary>
        /// Gets or sets the advanced chart view model.
        /// </summary>
        /// <value>
        /// The advanced chart view model.
        /// </value>
        public IAdvancedChartViewModel AdvancedChartViewModel { get; set; }
        
        /// <summary>
        /// Gets or sets the type of the action.
        /// </summary>
        /// <value>
        /// The type of the action.
        /// </value>
        public UserActionType ActionType { get; set; }

        /// <summary>
        /// Gets or sets the type of the menu.
        /// </summary>
        /// <value>
        /// The type of the menu.
        /// </value>
        public ChartViewMenuType MenuType { get; set; }

        /// <summary>
        /// Gets or sets the type of the menu item.
        /// </summary>
        /// <value>
        /// The type of the menu item.
        /// </value>
        public ChartMenuItemType MenuItemType { get; set; }

        /// <summary>
        /// Gets or sets the type of the drawing object.
        /// </summary>
        /// <value>
        /// The type of the drawing object.
        /// </value>
        public DrawingToolType DrawingObjectType { get; set; }
    }
}
