namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject
{
    /// <summary>
    /// Load data connection source app enum id that define
    /// - Quotes (e.g. Quote Service + Schedule Borrow Service)
    /// - Alerts
    /// - News
    /// </summary>
    public enum ConnectionSource
    {
        /// <summary>
        /// Implicit values start at zero with Quotes; add new sources at the end to keep existing
        /// values.
        /// </summary>
        Quotes,
        Alerts,
        News,
        // The names callers use for the members above: Orchestra, ACTIVTrader, Activ,
        // QuoteServer and Streaming are the Activ quote connection.
        Orchestra = Quotes,
        Streaming = Quotes,
        ACTIVTrader = Quotes,
        Activ = Quotes,
        QuoteServer = Quotes,
        Quote = Quotes,
        Alert = Alerts
    }
}
