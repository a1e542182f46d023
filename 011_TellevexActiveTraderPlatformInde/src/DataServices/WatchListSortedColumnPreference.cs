/*
 * Stores a watch list column identifier and its sort direction as a data contract, with both
 * members serialized under their property names.
 */
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class WatchListSortedColumnPreference
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ColumnID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ListSortDirection SortOrder { get; set; }
    }
}
