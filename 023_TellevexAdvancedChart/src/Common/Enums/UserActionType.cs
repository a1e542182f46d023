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
        MenuClick,

        // The names callers use for the members above: opening the draw or indicators menu, and
        // clicking a menu item.
        Draw = MenuOpen,
        MenuItem = MenuClick
    }
}
