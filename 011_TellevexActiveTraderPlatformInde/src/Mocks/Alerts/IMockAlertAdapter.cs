namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    /// <summary>
    /// Mock for Alerts.
    /// </summary>
    public interface IMockAlertAdapter
    {
        /// <summary>
        /// Sends the alert.
        /// </summary>
        /// <param name="xmlText">The XML text.</param>
        void SendAlert(string xmlText);
    }
}
