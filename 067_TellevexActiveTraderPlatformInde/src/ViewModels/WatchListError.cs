namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Errors that can occur while saving a watch list.
    /// </summary>
    public enum WatchListError
    {
        /// <summary>
        /// The numeric values are explicit so that stored or compared codes keep their meaning if
        /// members are reordered.
        /// </summary>
        None = 0,
        NoWatchListNameEntered = 1,
        WatchListNameExists = 2,
        NoSymbolEntered = 3,
        UnknownSymbolEntered = 4,
        WatchListCannotBeSaved = 5,
        InvalidWatchListName = 6,
        UnknownError = 7,
    }
}
