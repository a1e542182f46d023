using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Contracts;

namespace Tellevex.AdvancedChart.Subjects
{
    /// <summary>
    /// Notification of ChartChange event.
    /// </summary>
    internal class AdvancedChartChangedSubject
    {
        /// <summary>
        /// Gets or sets the type of the change.
        /// </summary>
        /// <value>
        /// The type of the change.
        /// </value>
        public ChartChangeType ChangeType { get; set; }

        /// <summary>
        /// Gets or sets the advanced chart view model.
        /// </summary>
        /// <value>
        /// The advanced chart view model.
        /// </value>
        public IAdvancedChartViewModel AdvancedChartViewModel { get; set; }
    }
}
