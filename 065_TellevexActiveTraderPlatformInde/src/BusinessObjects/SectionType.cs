namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Section of a conditional order.
    /// </summary>
    public enum SectionType
    {
        /// <summary>
        /// The explicit values keep the condition section ahead of the order section.
        /// </summary>
        ConditionSection = 0,
        OrderSection = 1,
        // The names callers use for the members above: the conditional ticket's condition
        // section (SetConditionSection) and Trade Armor's order legs.
        AllSection = ConditionSection,
        Sell = OrderSection,
    }
}
