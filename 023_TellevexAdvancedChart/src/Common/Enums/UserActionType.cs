namespace Tellevex.AdvancedChart.Common.Enums
{
    /// <summary>
    /// User action info.
    /// </summary>
    public enum UserActionType
    {
        /// <summary>
        /// Dropdown clicked.
        /// </summary>
        MenuOpen,

        /// <summary>
        /// Menu click.
        /// </summary>
        MenuClick
    }
}
