namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Quick filter items that provides an easy way to get a subset of
    /// the expiration dates available.
    /// </summary>
    public enum ExpirationDateFilter
    {
        /// <summary>
        /// Default value, used when no quick filter has been chosen.
        /// </summary>
        Undefined,
        Next3Months,
        Next9Months,
        After9Months,
        All,
        NoExpirations
    }
}
