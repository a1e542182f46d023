namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The kind of bracket (OCO) order Trade Armor builds.
    /// </summary>
    public enum TradeArmorConditionalType
    {
        None,
        BuyOCO,
        SellOCO
    }
}
