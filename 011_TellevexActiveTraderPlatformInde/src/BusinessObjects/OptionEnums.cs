namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Option strategies of the option chain and the trade tickets; EnumExtensions holds their
    /// display names, leg counts and symbol types.
    /// </summary>
    public enum OptionStrategy
    {
        Undefined = 0,
        CallsAndPuts = 1,
        Calls,
        Puts,
        Butterfly,
        BuyWrite,
        Calendar,
        Collar,
        Combo,
        Condor,
        Diagonal,
        IronCondor,
        Ratio,
        Straddle,
        Strangle,
        Vertical,
        Roll,
        Custom,
        Spread
    }

    /// <summary>
    /// Which strikes an option chain shows.
    /// </summary>
    public enum StrikeFilter
    {
        Undefined = 0,
        All,
        AtTheMoney,
        AboveTheMoney,
        BelowTheMoney,
        Five,
        Ten,
        Twenty,
        Custom
    }

    /// <summary>
    /// Option contract types (deliverable size and adjustment).
    /// </summary>
    public enum OptionTypes
    {
        Standard,
        Mini,
        MiniAdj,
        Jumbo,
        JumboAdj,
        Adjusted
    }

    /// <summary>
    /// Expiration cycle of an option expiration date.
    /// </summary>
    public enum ExpirationType
    {
        Regular,
        Weekly,
        Quarterly
    }
}
