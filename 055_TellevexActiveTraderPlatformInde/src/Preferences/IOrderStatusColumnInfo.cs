namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// A column of the Orders grid.
    /// </summary>
    public interface IOrderStatusColumnInfo
    {
        string ColumnID { get; set; }

        string Description { get; set; }
    }
}
