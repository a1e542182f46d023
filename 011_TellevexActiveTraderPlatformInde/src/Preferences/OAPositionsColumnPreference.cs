/*
 * Holds one column's identifier and width as an OAPositions preference, serialized in an empty
 * namespace with members named id and width. Both setters raise a change notification only when
 * the value really changes, so assigning the same value again is silent. Width is optional in the
 * data; because the data contract serializer skips constructors, a missing width stays zero.
 */
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "", Name = "OAPositionsColumnPreference")]
    public class OAPositionsColumnPreference : ObservableObject
    {
        private string _columnID;
        [System.Runtime.Serialization.DataMemberAttribute(Name = "id")]
        public string ColumnID
        {
            get
            {
                return _columnID;
            }
            set
            {
                if (_columnID != value)
                {
                    _columnID = value;
                    RaisePropertyChanged("ColumnID");
                }
            }
        }

        private double _columnWidth;
        [System.Runtime.Serialization.DataMemberAttribute(Name = "width", IsRequired = false)]
        public double ColumnWidth
        {
            get
            {
                return _columnWidth;
            }
            set
            {
                if (_columnWidth != value)
                {
                    _columnWidth = value;
                    RaisePropertyChanged("ColumnWidth");
                }
            }
        }
    }
}
