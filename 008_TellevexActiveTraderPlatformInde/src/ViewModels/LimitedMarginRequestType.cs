namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Values are explicit 0 to 7; keep them fixed, since a number maps to one restriction and call
    /// combination.
    /// </summary>
    public enum LimitedMarginRequestType
    {
        NoRestrictionNoCalls = 0,
        NoRestrictionMinimumEquityCall = 1,
        NoRestrictionDayTradeCall = 2,
        HasRestrictionHasCalls = 3,
        HasRestrictionHasNoCalls = 4,
        NoRestrictionHasMinEquityandDayTradeCall = 5,
        HasRestrictionHasMinEquityandDayTradeCall = 6,
        Unknown = 7
    }
}
