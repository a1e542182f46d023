namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The state of an order drawn on the price slider.
    /// </summary>
    public enum OrderState
    {
        Entry,
        Pending,
        Placed,
        Clustered
    }
}
