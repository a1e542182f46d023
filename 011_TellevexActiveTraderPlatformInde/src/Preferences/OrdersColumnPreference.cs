/*
 * Carries an orders column's identifier and width, serialized in an empty namespace as an element
 * named column with members id and width. Width may be absent from the data, and it then stays
 * zero because the data contract serializer does not run constructors.
 */
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "", Name = "column")]
    public class OrdersColumnPreference : ObservableObject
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
                // Compares before storing, so listeners hear only real changes; the width setter
                // follows the same rule.
                if (_columnID != value)
                {
                    _columnID = value;
                    RaisePropertyChanged("ColumnID");
                }
            }
        }

        private double _columnWidth;
        [System.Runtime.Serialization.DataMemberAttribute(Name = "width", IsRequired=false )]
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
