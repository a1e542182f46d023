/*
 * One news wire shown as a selectable item, which NewsService builds from a provider's code and
 * description and sorts by Text.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.Kali.Common.PAL;
using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class NewsWireInfo : ObservableObject, IShuttleBoxItem
    {
        private bool _isSelected;
        /// <summary>
        /// Raises a change notice only when the value actually changes.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Always true: the backing field starts true and nothing in this class writes it.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
        }
        private bool _isEnabled = true;

        private string _text;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        /// <summary>
        /// True whenever Children is set, even to an empty collection.
        /// </summary>
        public bool HasChildren
        {
            get { return this.Children != null; }
        }
        public ObservableCollection<IShuttleBoxItem> Children { get; set; }

        public string Code { get; set; }
      
    }    
}
