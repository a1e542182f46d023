using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// Represents one column comlumn in SideBar shuttle box
    /// </summary>
    public class HistoryColumnInfo : Kali.Common.PAL.ObservableObject, IHistoryColumnInfo
    {
        /// <summary>
        /// Backing fields, so the setters below can raise change notification.
        /// </summary>
        private bool _isSelected;
        private bool _isEnabled;
        private ObservableCollection<IShuttleBoxItem> _children;

        /// <summary>
        /// Gets or sets the column ID.
        /// </summary>
        /// <value>
        /// The column ID.
        /// </value>
        public string ColumnID { get; set; }

        /// <summary>
        /// Gets or sets the column width.
        /// </summary>
        /// <value>
        /// The column width.
        /// </value>
        public int ColumnWidth { get; set; }

        /// <summary>
        /// Gets or sets the is selected.
        /// </summary>
        /// <value>
        /// The is selected.
        /// </value>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Notifies only on a real change, so re-applying the same selection does not
                // trigger bound views.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets the is enabled.
        /// </summary>
        /// <value>
        /// The is enabled.
        /// </value>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Unlike IsSelected, this setter always raises IsEnabled, even when the value has
                // not changed.
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text {get; set;}

        /// <summary>
        /// interface memebr
        /// </summary>
        public bool HasChildren
        {
            get
            {
                // A null children collection counts the same as an empty one, so leaf columns can
                // leave Children unset.
                return Children != null && Children.Count > 0;
            }
        }


        /// <summary>
        /// Gets or sets the children.
        /// </summary>
        /// <value>
        /// The children.
        /// </value>
        public ObservableCollection<IShuttleBoxItem> Children
        {
            get
            {
                return _children;
            }
            set
            {
                if (_children != value)
                {
                    _children = value;
                    RaisePropertyChanged("Children");
                }
            }
        }
    }
}
