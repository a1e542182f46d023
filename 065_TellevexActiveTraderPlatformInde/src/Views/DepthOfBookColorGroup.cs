namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// The colour group of a depth-of-book row (DepthOfBookItem.ColorGroup, set by
    /// DepthOfBook.UpdateColorGroup from the row's price level 0-4); the row style selector picks
    /// the level style from it.
    /// </summary>
    public enum DepthOfBookColorGroup
    {
        LastItem = 0,
        SecondLastCancelledOnly = 1,
        SecondLastNewOnly = 2,
        SecondLastTransitioningToNew = 3,
        SecondLastTransitioningToCancelled = 4,
        SecondLastCombination = 5
    }
}
