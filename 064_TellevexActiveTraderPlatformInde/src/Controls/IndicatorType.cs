namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The level that a price slider indicator marks.
    /// </summary>
    public enum IndicatorType
    {
        None,
        Support,
        Resistance,
        YearHigh,
        YearLow,
        AveragePrice
    }
}
