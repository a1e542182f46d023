using System.Linq;

namespace Solvenor.Commons.Enums
{
    /// <summary>
    /// Zero is BlankBand, so a new or cleared request is blank. Adding members in the middle would
    /// renumber the later ones.
    /// </summary>
    public enum NewsBandType
    {
        /// <summary>
        /// Default value for the enum
        /// </summary>
        BlankBand = 0,

        /// <summary>
        /// represents when an NBS SimpleSearch is initiated
        /// </summary>
        SimpleSearch,

        /// <summary>
        /// represents when an NBS AdvancedSearch is initaited
        /// </summary>
        AdvancedSearch,

        /// <summary>
        /// used when news is retrieved from the watch list
        /// </summary>
        WatchList,

        /// <summary>
        /// used when news is retrieved for account positions
        /// </summary>
        Positions,

        /// <summary>
        /// used when news is retrieved from open orders
        /// </summary>
        OpenOrders,

        /// <summary>
        /// used when news is retrieved from the quicksearch panel
        /// </summary>
        QuickSearch,
    }
}
