/*
 * Records one option chain column and its sort direction; OptionChainPreferencesData keeps these
 * in SortedBy, copying and clearing them there.
 */
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class OptionChainSortedColumnPreference
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ColumnID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ListSortDirection SortOrder { get; set; }
    }
}
