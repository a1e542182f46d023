namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public enum AssetCategory
    {
        AssetCategoryCurrency = 11,
        AssetCategoryInternational = 12,

        /// <summary>
        /// Fallback when an asset fits no known category; outside the 11–12 range.
        /// </summary>
        AssetCategoryUnKnown = -1,

        // The names callers use for the members above.
        Currency = AssetCategoryCurrency,
        International = AssetCategoryInternational
    }
}
