namespace Solvenor.Commons.Enums
{
    public enum SortType
    {
        /// <summary>
        /// Sort collection in ascending order
        /// </summary>
        SortAscending,
        /// <summary>
        /// Sort collection in descending order
        /// </summary>
        SortDescending,
        /// <summary>
        /// None is 2, not 0, so a default SortType is SortAscending.
        /// </summary>
        None,
        // The names callers use for the members above.
        Ascending = SortAscending,
        Descending = SortDescending
    }
}
