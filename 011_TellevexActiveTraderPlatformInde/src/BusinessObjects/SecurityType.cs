namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The kind of security a context row or an alert is about (the context's "SecurityType"
    /// value, an alert's SecType). None means the row named none.
    /// </summary>
    public enum SecurityType
    {
        None = 0,
        Unknown,
        Eqty,
        OptionLeg,
        IntlEqty,
        Mutual,
        MutualMoney,
        Mutualfund,
        Etf,
        Index,
        Bond,
        Futures,
        TREASURY_ISSUE
    }
}
