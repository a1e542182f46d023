namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The kind of list an account browser item or a watch list tool shows. The account browser
    /// hands it to the hosted list under the context key "AccountBrowserItemType"; the browser and
    /// the list tool name the same kinds differently, so those names are aliases of one value.
    /// </summary>
    public enum WatchListType
    {
        Account,
        AllAccounts,
        AccountGroup,
        Custom,
        Predefined,
        AllAccountsAllWatchlists,

        CurrentAccount = Account,
        CustomWatchlist = Custom,
        CustomList = Custom,
        PredefinedWatchlist = Predefined,
    }
}
