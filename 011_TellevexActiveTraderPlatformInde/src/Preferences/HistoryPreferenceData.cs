namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    using System.ComponentModel;

    /// <summary>
    /// The History tool's stored settings: which transactions it shows and how many columns are
    /// frozen.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "", Name = "historySettings")]
    public class HistorySettingsPreference
    {
        [System.Runtime.Serialization.DataMemberAttribute(Name = "showJournaling")]
        public bool ShowJournalingTransactions { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "showSettlement")]
        public bool ShowSettlementInCoreAccounts { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "lockedColumnCount")]
        public int LockedColumnCount { get; set; }
    }

    /// <summary>
    /// A column of the History grid and its width (0 = automatic).
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "", Name = "historyColumnPreference")]
    public class HistoryColumnPreference
    {
        [System.Runtime.Serialization.DataMemberAttribute(Name = "id")]
        public string ColumnID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "width", IsRequired = false)]
        public double ColumnWidth { get; set; }
    }

    /// <summary>
    /// A sort column of the History grid.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "", Name = "historySortedColumnPreference")]
    public class HistorySortedColumnPreference
    {
        [System.Runtime.Serialization.DataMemberAttribute(Name = "id")]
        public string ColumnID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "order")]
        public ListSortDirection SortOrder { get; set; }
    }

    /// <summary>
    /// A column of the Filters grid and its width (0 = automatic).
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "", Name = "filtersColumnPreference")]
    public class FiltersColumnPreference
    {
        [System.Runtime.Serialization.DataMemberAttribute(Name = "id")]
        public string ColumnID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "width", IsRequired = false)]
        public double ColumnWidth { get; set; }
    }

    /// <summary>
    /// A column of the Multi-trade grid: its width (0 = automatic) and sort state.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "", Name = "multiTradeSortPreferences")]
    public class MultiTradeSortPreferences
    {
        [System.Runtime.Serialization.DataMemberAttribute(Name = "name")]
        public string ColumnName { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "width", IsRequired = false)]
        public double ColumnWidth { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "sort", IsRequired = false)]
        public Telerik.Windows.Controls.SortingState SortDirection { get; set; }
    }
}
