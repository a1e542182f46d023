namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The categories the user's preferences are kept and saved under (one PreferenceData each in
    /// the preference data store), and the server profiles they are loaded from (ATB, ATP,
    /// ATPWEB, OASIMULATEDPOS).
    /// </summary>
    public enum PreferenceType
    {
        All,
        GetUserProfile,
        ATB,
        ATP,
        ATPWEB,
        OASIMULATEDPOS,
        User,
        Instrument,
        Trade,
        DirectedTradeSetting,
        Market,
        Quote,
        QuotePreference,
        CountryRegion,
        PlatformDependent,
        PlatformIndependent,
        UserGeneratedData,
        WatchListPreference,
        WatchLists,
        OptionsCalculatorPreference,
        OptionsPLCalculator,
        OltxForexAccountWatch,
        SavedOrders,
        SavedTickets,
        Application,
        Workspace,
        System,
        Local,
        Global,
        protect,
        base_default,
        Session
    }
}
