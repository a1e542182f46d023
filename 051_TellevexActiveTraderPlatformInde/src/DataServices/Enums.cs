using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Provider has no code list of its own and is treated as a sector lookup by the service.
    /// </summary>
    public enum TopicLookUpType : int
    {
        NewsTopic = 0,
        SectorTopic = 1,
        Provider = 2,
        // The names callers use for the members above.
        NewsType = NewsTopic,
        PredefinedTopics = NewsTopic,
        Sector = SectorTopic,
        Sectors = SectorTopic
    }

    public enum  NewsBandType : int
    {
        BlankBand = 0,        
        SimpleSearch = 1,
        AdvancedSearch = 2,
        WatchList = 3,
        Positions = 4,
        OpenOrders = 5,
        QuickSearch = 6,
        AccountGroup = 7,
        Web = 8,
        GeneralKeyWord = 9,
        // The names callers use for the members above.
        None = BlankBand,
        All = AdvancedSearch,
        Search = AdvancedSearch,
        NewSearch = AdvancedSearch,
        Position = Positions,
        OpenOrder = OpenOrders,
        Watchlist = WatchList,
        Symbol = WatchList,
        Predefined = QuickSearch,
        Headline = SimpleSearch



    }
    /// <summary>
    /// Connection phases reported by the adapter.
    /// </summary>
    public enum StreamingState : int
    {
        NotInitialized = 0,
        Connecting,
        Connected,
        Disconnected
    }

    /// <summary>
    /// Whether a subscription takes live headlines, past headlines, or both.
    /// </summary>
    public enum SubscribeType : int
    {
        Streaming = 0,
        StreamingAndHistoric,
        Historic,
        // The names callers use for the member above.
        OnceWithDelta = StreamingAndHistoric,
        NewsOnly = StreamingAndHistoric,
        DataAndNotification = StreamingAndHistoric
    }
    

    public enum HeadLineCountSource : int
    {
        /// <summary>
        /// User has defined a headline count in user manage preferences.
        /// </summary>
        UserDefined = 0,
        Default,
        Single,
        // The names callers use for the members above.
        PreferenceFile = UserDefined,
        Cfg = Default
    }
}
