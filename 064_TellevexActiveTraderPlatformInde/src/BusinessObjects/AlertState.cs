namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The state of a price alert on Trade Armor's price slider: being entered, placed, or drawn in a cluster.
    /// </summary>
    public enum AlertState
    {
        Entry,
        Placed,
        Active,
        Inactive,
        Streaming,
        Clustered
    }
}
