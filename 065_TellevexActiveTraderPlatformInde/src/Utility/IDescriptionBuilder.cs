namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

    /// <summary>
    /// Builds the trade description shown in the multitrade grid.
    /// </summary>
    public interface IDescriptionBuilder
    {
        /// <summary>
        /// Builds the trade description.
        /// </summary>
        /// <param name="trade">The trade.</param>
        /// <param name="quote">The quote.</param>
        /// <returns>The trade description.</returns>
        string Build(Trade trade, Quote quote);
    }
}
