using System.Runtime.Serialization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Preference types.
    /// </summary>
    [DataContract]
    public enum WatchListPreferenceTypes
    {
        /// <summary>
        /// Default group.
        /// </summary>
        [EnumMember]
        Default = 0,

        /// <summary>
        /// Explicit numbers are part of the data contract, so existing values must not be
        /// renumbered or reused; new members take the next free number.
        /// </summary>
        [EnumMember]
        DefaultCustom = 1,

        /// <summary>
        /// Values 1 and 2 sit between Default and Custom, so ordering by number does not group
        /// default and non-default kinds.
        /// </summary>
        [EnumMember]
        DefaultPosition = 2,

        /// <summary>
        /// Custom symbol group.
        /// </summary>
        [EnumMember]
        Custom = 3,

        /// <summary>
        /// Position group.
        /// </summary>
        [EnumMember]
        Position = 4,

        /// <summary>
        /// All Positions group.
        /// </summary>
        [EnumMember]
        AllPositions = 5,

        /// <summary>
        /// Predefined group.
        /// </summary>
        [EnumMember]
        Predefined = 6,

        /// <summary>
        /// AccountGroups group.
        /// </summary>
        [EnumMember]
        AccountGroups = 7,

        [EnumMember]
        TaxLot = 8,

        [EnumMember]
        PositionEC = 9,

        [EnumMember]
        Balances = 10,

        [EnumMember]
        ATS = 11,

        // The names callers use for the members above; without [EnumMember] the data contract
        // still writes the declared names.
        BrowserDefault = Default,
        AllAccountsAllWatchlists = Default,
        AllWatchlists = DefaultCustom,
        Account = Position,
        Accounts = Position,
        AccountWatchList = Position,
        AllAccounts = AllPositions,
        AllAccountsWatchList = AllPositions,
        AccountGroup = AccountGroups,
        AccountGroupWatchList = AccountGroups,
        Watchlist = Custom,
        WatchList = Custom,
        CustomWatchList = Custom,
        PredefinedWatchList = Predefined,
        PredefinedWatchlist = Predefined,

    }
}
