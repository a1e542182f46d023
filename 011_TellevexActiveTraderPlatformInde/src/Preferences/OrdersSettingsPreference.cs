/*
 * Holds the orders view settings, serialized in an empty namespace under the names
 * showVerifiedCanceled and lockedColumns.
 */
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "", Name = "ordersSettingsPreference")]
    public class OrdersSettingsPreference : ObservableObject
    {
        /// <summary>
        /// These defaults apply only when code constructs the object; the data contract serializer
        /// skips constructors, so a member missing from the data reads as false or 0.
        /// </summary>
        public OrdersSettingsPreference()
        {
            ShowVerifiedCanceledOrders = true;
            LockedColumnCount = 1;
        }

        private bool _showVerifiedCanceledOrders;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "showVerifiedCanceled")]
        public bool ShowVerifiedCanceledOrders
        {
            get
            {
                return _showVerifiedCanceledOrders;
            }
            set
            {
                // Notifies on every assignment, while LockedColumnCount never notifies.
                _showVerifiedCanceledOrders = value;
                RaisePropertyChanged("ShowVerifiedCanceledOrders");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "lockedColumns")]
        public int LockedColumnCount { get; set; }
    }
}
