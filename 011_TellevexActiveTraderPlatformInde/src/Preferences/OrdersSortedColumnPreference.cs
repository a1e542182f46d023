/*
 * Stores an orders column identifier and sort direction, serialized in an empty namespace as
 * ordersSortedColumnPreference with members id and order.
 */
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "", Name = "ordersSortedColumnPreference")]
    public class OrdersSortedColumnPreference
    {
        [System.Runtime.Serialization.DataMemberAttribute(Name = "id")]
        public string ColumnID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "order")]
        public ListSortDirection SortOrder { get; set; }
    }
}
