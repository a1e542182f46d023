using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;

namespace Tellevex.AdvancedChart.Subjects
{
    /// <summary>
    /// Notification of ChartChange event.
    /// </summary>
    public class ChartChangedSubject
    {
        /// <summary>
        /// Gets or sets the type of the change.
        /// </summary>
        /// <value>
        /// The type of the change.
        /// </value>
        public ChartChangeType ChangeType { get; set; }

        /// <summary>
        /// Gets or sets the tab chart view model.
        /// </summary>
        /// <value>
        /// The tab chart view model.
        /// </value>
        public ITabChartViewModel TabChartViewModel { get; set; }

        /// <summary>
        /// Gets or sets the advanced chart view model.
        /// </summary>
        /// <value>
        /// The advanced chart view model.
		/// </value>
        public IAdvancedChartViewModel AdvancedChartViewModel { get; set; }
    }
}
