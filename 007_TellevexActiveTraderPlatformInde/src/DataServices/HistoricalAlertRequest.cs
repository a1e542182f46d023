namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Holds the elements of a Historical Alerts request.
    /// </summary>
    public class HistoricalAlertRequest
    {
        /// <summary>
        /// Gets or sets the message from.
        /// </summary>
        /// <value>
        /// The message from.
        /// </value>
        public int MessageFrom { get; set; }

        /// <summary>
        /// Gets or sets the message to.
        /// </summary>
        /// <value>
        /// The message to.
        /// </value>
        public int MessageTo { get; set; }
    }
}
