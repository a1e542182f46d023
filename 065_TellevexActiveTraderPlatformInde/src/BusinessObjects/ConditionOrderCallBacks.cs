namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Called when the quote of a condition order changes.
    /// </summary>
    /// <param name="conditionOrder">The condition order.</param>
    public delegate void QuoteChangedCallBack(ConditionOrder conditionOrder);

    /// <summary>
    /// Called to request a quote for a condition order.
    /// </summary>
    /// <param name="conditionOrder">The condition order.</param>
    public delegate void RequestQuoteCallBack(ConditionOrder conditionOrder);
}
