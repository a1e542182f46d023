namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The product the session is logged in to (SessionModel.ProductId).
    /// </summary>
    public enum ProductId
    {
        ActiveTrader,
        Solvenor,
        WebBased,
        OLTX
    }

    /// <summary>
    /// The user's options-trading entitlement; None means not entitled.
    /// </summary>
    public enum OTPEntitlementType
    {
        None,
        Entitled
    }

    /// <summary>
    /// The user's WealthLab Pro entitlement; None means not entitled.
    /// </summary>
    public enum WLPEntitlementType
    {
        None,
        Entitled
    }
}
