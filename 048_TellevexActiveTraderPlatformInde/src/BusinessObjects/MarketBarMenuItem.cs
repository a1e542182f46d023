/*
 * Bindable model for one entry in the market bar menu: an id, display name, item type, separator
 * flag and checked state. Each setter stores the value and raises PropertyChanged with the
 * property's own name on every assignment, even when the value is unchanged.
 */
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class MarketBarMenuItem : ObservableObject
    {
        /// <summary>
        /// No validation or defaults beyond the CLR ones: null strings, false, and the enum's zero
        /// value.
        /// </summary>
        private string _id;
        private string _name;
        private bool _isChecked;
        private MarketBarMenuItemType _type;
        private bool _isSeparator;
        
        public string Id
        {
            get { return _id; }
            set { 
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public MarketBarMenuItemType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// Kept as its own flag; nothing here ties it to Type, so callers set both as needed.
        /// </summary>
        public bool IsSeparator
        {
            get { return _isSeparator; }
            set
            {
                _isSeparator = value;
                RaisePropertyChanged("IsSeparator");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Notification fires even when the value is unchanged, so re-setting the same
                // state still refreshes any bound check mark.
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
    }
}
