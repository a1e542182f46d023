/*
 * Enum naming the sources of tracked user actions, with the Description attribute holding each
 * source's report text. The later members are aliases: each takes an earlier member's value and
 * repeats its description.
 */
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject
{
    /// <summary>
    /// This enum is defined to wrap and encapsulate the sources of tracked user actions. 
    /// </summary>
    public enum OmnitureSource
    {
        /// <summary>
        /// Values are implicit, starting at 0 in declaration order, so inserting a member shifts
        /// the value of every member after it.
        /// </summary>
        [Description("container")]
        Container,

        [Description("navbar")]
        NavigationBar,

        [Description("context_menu")]
        ActionMenu,

        [Description("News")]
        News,

        [Description("trade")]
        Trade,

        [Description("quote")]
        Quote,

        [Description("set_alerts")]
        SetAlerts,

        [Description("message_ctr")]
        MessageCenter,

        [Description("chart")]
        Chart,

        [Description("menu_tabs")]
        MenuTabs,

        [Description("chart_menu_tabs")]
        ChartMenuTabs,

        [Description("manage_menu")]
        ManageMenu,

        [Description("context_menu_grid")]
        ActionMenuFromGrid,

        [Description("context_menu_underlying")]
        ActionMenuFromUndelying,

        [Description("BidAskLink")]
        BidAskLink,

        [Description("PortSummRHS")]
        PortfolioSummaryLink,

        [Description("Transaction_Filter")]
        TransactionFilter,

        [Description("Date_Filter")]
        DateFilter,

        [Description("Symbol_Filter")]
        SymbolFilter,

        /// <summary>
        /// The tab navigation
        /// </summary>
        [Description("tab_navigation")]
        TabNavigation,

        /// <summary>
        /// Members from here on carry no Description attribute, so they declare no report text.
        /// </summary>
        EventList,

        RegBid,

        TELLEVEXTrader,

        Toggle,

        Positions,

        Statement,

        WatchList,

        PLCalcView,

        StandaloneTickets,

        OptionsAnalyticsPage_ou_MLOTradeManagerView_tr_BWrt_linkPage,

        InlineHTMLLink,

        // The names callers use for the members above; each carries its member's description,
        // which is the text reported whichever name ToString gives.
        [Description("News")]
        Text = News,

        /// <summary>
        /// Filter takes TransactionFilter's value, 16, so the two compare equal.
        /// </summary>
        [Description("Transaction_Filter")]
        Filter = TransactionFilter,

        [Description("Date_Filter")]
        DateRangeFilter = DateFilter,

        [Description("Symbol_Filter")]
        Symbol = SymbolFilter,

        /// <summary>
        /// ContextMenu equals ActionMenu, value 2; ActionMenuFromGrid and ActionMenuFromUndelying
        /// keep separate values with their own descriptions.
        /// </summary>
        [Description("context_menu")]
        ContextMenu = ActionMenu,

        [Description("context_menu_grid")]
        Grid = ActionMenuFromGrid
    }
}
