namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The Type of taxlot quantities you want to request
    /// </summary>
    public enum TaxLotRequestType
    {
        /// <summary>
        /// If you are requesting the OpenTaxlots quantity
        /// </summary>
        OpenLots = 0,

        /// <summary>
        /// If you are requesting the TradableTaxlots quantity
        /// </summary>
        TradableLots = 1,

        // The names callers use for the members above.
        Taxlots = OpenLots,
        BestPricing = TradableLots,
    }
}
