namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The direction of a price alert on the price slider.
    /// </summary>
    public enum AlertPriceTriggerOperator
    {
        None,
        GreaterThan,
        LessThan,
        RisesAbove,
        FallsBelow
    }
}
