namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Which orders the Orders tool shows.
    /// </summary>
    public enum OrderStatusFilter
    {
        None,
        AllOrders,
        NoCancelled,
        OnlyFilled
    }
}
