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
        Unknown = 7,
        // The day-trade call cases BalancesViewModel tells apart by day-trade buying power.
        HasNegativeDayTradeBP = 8,
        HasCallsButHasAvailableBP = 9,
        HasCallsButNoAvailableBP = 10,
        HasRestrictionHasCallsButHasAvailableBP = 11,
        HasRestrictionHasCallsButNoAvailableBP = 12,
        // The name BalancesViewModel uses for the member above.
        NoRestrictionHasNoCalls = NoRestrictionNoCalls
    }
}
