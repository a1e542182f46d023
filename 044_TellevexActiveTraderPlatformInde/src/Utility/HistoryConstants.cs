namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Names the History tool compares against: its fixed columns, the history preference
    /// properties, the context view model's account list and the context key of an account group.
    /// </summary>
    public static class HistoryConstants
    {
        public const string Date = "Date";
        public const string Description = "Description";
        public const string HistorySettings = "HistorySettings";
        public const string HistoryColumns = "HistoryColumns";
        public const string PropertyNameAccounts = "Accounts";
        public const string PropertyNameAccountGroupId = "AccountGroupId";
    }

    /// <summary>
    /// Names of the ToolProperties (a tool's place in the layout) that view models listen to.
    /// </summary>
    public static class PropertyConstants
    {
        public const string PropertyNameLocation = "Location";
        public const string PropertyNameToolSize = "ToolSize";
    }
}
