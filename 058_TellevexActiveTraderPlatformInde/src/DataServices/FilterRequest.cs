using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Data structure for requesting custom scan filters.
    /// </summary>
    public class FilterRequest
    {
        /// <summary>
        /// Gets or sets the request symbol.
        /// </summary>
        /// <value>
        /// The request symbol.
        /// </value>
        public string RequestSymbol { get; set; }

        /// <summary>
        /// Gets or sets the request blocks.
        /// </summary>
        /// <value>
        /// The request blocks.
        /// </value>
        public int RequestBlocks { get; set; }

        /// <summary>
        /// Gets or sets the custom scan.
        /// </summary>
        /// <value>
        /// The custom scan.
        /// </value>
        public CustomScan CustomScan { get; set; }
    }
}
