namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The server profiles the preferences are loaded from and saved to (ATB, ATP, ATPWEB,
    /// OASIMULATEDPOS, one PreferenceData each in the preference data store), the names only
    /// asked for, and the categories the preference classes keep their values under. A category
    /// stands for the profile it is stored in: PlatformIndependent for ATB, which every product
    /// shares; the simulated positions for OASIMULATEDPOS; every other one for ATP, this
    /// program's own (their keys differ, so they share it). The profiles' names are written by
    /// PreferenceService, as an aliased member has no name of its own.
    /// </summary>
    public enum PreferenceType
    {
        All,
        GetUserProfile,
        ATB,
        ATP,
        ATPWEB,
        OASIMULATEDPOS,
        OltxForexAccountWatch,
        SavedOrders,
        SavedTickets,
        PlatformIndependent = ATB,
        Workspace = OASIMULATEDPOS,
        OptionsCalculatorPreference = OASIMULATEDPOS,
        OptionsPLCalculator = OASIMULATEDPOS,
        PlatformDependent = ATP,
        protect = ATP,
        CountryRegion = ATP,
        User = ATP,
        Instrument = ATP,
        Trade = ATP,
        DirectedTradeSetting = ATP,
        Market = ATP,
        Quote = ATP,
        QuotePreference = ATP,
        UserGeneratedData = ATP,
        WatchListPreference = ATP,
        WatchLists = ATP,
        Application = ATP,
        System = ATP,
        Local = ATP,
        Global = ATP,
        base_default = ATP,
        Session = ATP
    }
}
