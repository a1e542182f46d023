namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The time frame a news band's filter asks for (FilterControl's "Time Frame" tab).
    /// </summary>
    public enum TimeFrame
    {
        AllAvailable = 0,
        LastWeek,
        LastMonth,
        Custom
    }
}
