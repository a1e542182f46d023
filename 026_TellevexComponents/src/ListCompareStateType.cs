namespace Tellevex.Components
{
    /// <summary>
    /// Unmatch means the walk has ended, not that one pair differs.
    /// </summary>
    public enum ListCompareStateType
    {
        Match = 0,
        Item1 = 1, // item exists only in list 1
        Item2 = 2,  // item exists only in list 2
        Unmatch = 3
    }
}
