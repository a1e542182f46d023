namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// A grid column's stored id and width.
    /// </summary>
    public class ColumnPreference
    {
        public string ColumnID { get; set; }

        /// <summary>The width in pixels; 0 for a column sized automatically.</summary>
        public double ColumnWidth { get; set; }
    }
}
