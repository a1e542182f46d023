using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Data structure for requesting quote data when polling.
    /// </summary>
    public class PollingRequest
    {
        /// <summary>
        /// Gets or sets the request id.
        /// </summary>
        /// <value>
        /// The request id.
        /// </value>
        public long RequestId { get; set; }
        
        /// <summary>
        /// Gets or sets the symbol list.
        /// </summary>
        /// <value>
        /// The symbol list.
        /// </value>
        public List<string> SymbolList { get; set; }
    }

}
