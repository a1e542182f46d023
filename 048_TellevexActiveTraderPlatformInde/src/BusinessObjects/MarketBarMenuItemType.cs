namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// What the market bar shows besides the indices: a custom symbol list, an account's or all
    /// accounts' positions, or a watch list (MarketBarPreference.SelectedMarketBarType).
    /// </summary>
    public enum MarketBarMenuItemType
    {
        CustomList = 0,
        Account,
        AllAccounts,
        WatchList
    }
}
