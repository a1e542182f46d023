namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Whether a price lies above or below the price slider's range.
    /// </summary>
    public enum OutOfRangeState
    {
        None,
        GreaterThanTopPrice,
        LessThanBottomPrice
    }
}
