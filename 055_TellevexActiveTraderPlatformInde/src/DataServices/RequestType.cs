namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// What an order request asks the order service for.
    /// </summary>
    public enum RequestType
    {
        All,
        Full,
        Orders,
        OrderStatus,
        OrderDetails,
        GetOpen,
        TaxLotStatus,
        TrailingPrice,
        STK_GetTrailInfo,
        CurrencyExchange
    }
}
