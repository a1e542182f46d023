namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The parameters of a tax-lot request. TaxLotService sends them as the endpoint's query
    /// parameters and caches the answer under LotsKey.
    /// </summary>
    public class TaxLotRequest
    {
        public string AccountNumber { get; set; }
        public string AccountType { get; set; }
        public string Symbol { get; set; }
        public string Cusip { get; set; }
        public string AssetId { get; set; }
        public string PositionType { get; set; }
        public string QuoteRequestId { get; set; }
        public string ForeignPositionIndex { get; set; }
        public TaxLotRequestType RequestType { get; set; }
        public bool IsForceUpdate { get; set; }

        /// <summary>
        /// The cache key of the lots: one entry per account, account type, position and symbol.
        /// </summary>
        public string LotsKey
        {
            get { return string.Join("|", AccountNumber, AccountType, Symbol, Cusip, AssetId, PositionType); }
        }
    }
}
