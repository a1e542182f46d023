namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities
{
    /// <summary>
    /// Members run from highest priority, Realtime at zero, down to Low.
    /// </summary>
    public enum PriorityType
    {
        Realtime,
        High,
        Medium,
        Low,
        // The names callers use for the members above.
        Normal = Medium,
        Direct = Realtime
    }
}
