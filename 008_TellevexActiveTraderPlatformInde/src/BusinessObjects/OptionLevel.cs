namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The option trading level of an account, from the first letter of Account.OptionLevel
    /// (A to E); None when the account has no option level.
    /// </summary>
    public enum OptionLevel
    {
        None,
        Coverage,
        Spreads,
        Straddles,
        Uncovered,
        Margin
    }
}
