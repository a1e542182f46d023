namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The symbol and holding period whose support and resistance levels are asked for.
    /// </summary>
    public class SupportResistanceRequest
    {
        public string Symbol { get; set; }

        /// <summary>The market of the symbol ("US").</summary>
        public string Exchange { get; set; }

        /// <summary>The holding period in days.</summary>
        public int Term { get; set; }
    }
}
