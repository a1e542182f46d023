/*
 * Holds one option chain column's identifier and width as a data contract entry, so it can be
 * serialized with saved preferences.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class OptionChainColumnPreference
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ColumnID { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public double ColumnWidth { get; set; }
    }
}
