namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// A chain row of the calls-and-puts view: the call and the put of one strike and expiration
    /// side by side, as the multi-side row holds them.
    /// </summary>
    public class PutCallOptionChainItemData : MultiSideOptionChainItemData
    {
        public PutCallOptionChainItemData(OptionStrategy currentStrategy, Quote underlyingQuote)
            : base(currentStrategy, underlyingQuote)
        {
        }
    }
}
