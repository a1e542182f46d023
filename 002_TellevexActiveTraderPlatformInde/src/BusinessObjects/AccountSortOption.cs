namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Account sort option
    /// </summary>
    public enum AccountSortOption
    {
        /// <summary>
        /// Sort the accounts by the account numbers
        /// </summary>
        Number,
        /// <summary>
        /// Sort the accounts by the account names
        /// </summary>
        Name
    }
    
    /// <summary>
    /// Options for narrowing an account list; only the names are defined here.
    /// </summary>
    public enum AccountFilterRequest
	{
        All,
        NonHidden,
        Tradable,
        OptionTradable, 
        MarginAgree,
        /// <summary>
        /// Placed last, so adding values before it would shift the underlying numbers.
        /// </summary>
        ExcludeNB,
        // The names callers use for the members above: the option-enabled accounts, and the
        // tradable accounts of a ticket.
        Options = OptionTradable,
        ActiveTrader = Tradable,
        GetAccountList = Tradable,
        Equity = Tradable,
        Conditional = Tradable
	}
}
