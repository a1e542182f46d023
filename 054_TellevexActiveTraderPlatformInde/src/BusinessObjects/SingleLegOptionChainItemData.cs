namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// A chain row of one option per strike and expiration (the calls or puts, premium and delta
    /// views): the base row with a single side.
    /// </summary>
    public class SingleLegOptionChainItemData : BaseOptionChainItemData
    {
        public SingleLegOptionChainItemData(OptionStrategy currentStrategy, Quote underlyingQuote)
            : base(currentStrategy, underlyingQuote)
        {
        }
    }
}
