using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.AdvancedChart.Common.Models
{
    /// <summary>
    /// This model represents a single entity of chart style
    /// </summary>
    public class ChartStylesModel
    {
        /// <summary>
        /// Gets or sets the Geometry data.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the name of the ChartStyle.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the ChartStyle instance.
        /// </summary>
        public ChartStyle ChartStyle { get; set; }
    }
}
