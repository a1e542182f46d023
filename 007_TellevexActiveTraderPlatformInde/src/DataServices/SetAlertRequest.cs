namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using BusinessObjects;

    /// <summary>
    /// Holds the elements of a Set Alert request.
    /// </summary>
    public class SetAlertRequest
    {
        /// <summary>
        /// Gets or sets the symbol
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Gets or sets the price alert types
        /// </summary>
        public SetAlertHelper.PriceAlertTypes AlertType { get; set; }

        /// <summary>
        /// Gets or sets the alert value
        /// </summary>
        public string AlertValue { get; set; }
    }
}
