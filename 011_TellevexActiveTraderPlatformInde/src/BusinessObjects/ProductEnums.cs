namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The product the session is logged in to (SessionModel.ProductId). OLTX, which the login
    /// sets, is this program: the ATP product, whose entitlement and preferences are its own.
    /// </summary>
    public enum ProductId
    {
        ActiveTrader,
        Solvenor,
        WebBased,
        OLTX = ActiveTrader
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
