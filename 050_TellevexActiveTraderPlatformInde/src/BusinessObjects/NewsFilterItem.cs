/*
 * Holds one selectable filter entry for a shuttle-box control, which may carry nested entries.
 * IsSelected raises a change notification only when the value really changes, so assigning the
 * same value again stays silent.
 */
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class NewsFilterItem : ObservableObject, IShuttleBoxItem
    {
        private bool _isSelected = false;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        private bool _isEnabled = true;
        /// <summary>
        /// This is read-only, and nothing in this class writes _isEnabled, so it stays true.
        /// </summary>
        public bool IsEnabled { get { return _isEnabled; } }
        public string Text { get; set; }
        /// <summary>
        /// This is true whenever Children is non-null, even when the collection is empty.
        /// </summary>
        public bool HasChildren { get { return Children == null ? false : true; } }
        public ObservableCollection<IShuttleBoxItem> Children { get; set; }
        public TopicLookUpType FilterItemType { get; set; }
        public string Code { get; set; }
    }
}
