namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents Watchlist column settings
    /// </summary>
    [DataContract]
    public class WatchListColumnPreference
    {
        /// <summary>
        /// Gets or sets ColumnID
        /// </summary>
        [DataMember]
        public string ColumnID { get; set; }

        /// <summary>
        /// Gets or sets ColumnWidth
        /// </summary>
        [DataMember]
        public double ColumnWidth { get; set; }
    }
}
