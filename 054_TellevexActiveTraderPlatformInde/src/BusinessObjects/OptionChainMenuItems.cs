using System.Collections.ObjectModel;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Base class for the Option Chain menu items
    /// </summary>
    public class OptionChainMenuItems
    {
        private MenuItemData _selectedItem;
        private ICommand _menuItemClickCommand;

        /// <summary>
        /// Initializes a new instance of the OptionChainMenuItems class.
        /// </summary>
        public OptionChainMenuItems()
        {
            // The collection holds one header entry. Every selectable option goes under
            // RootItem.Items, not into Items itself.
            Items = new ObservableCollection<MenuItemData> {(RootItem = new MenuItemData {IsHeader = true})};
            _menuItemClickCommand = new MenuItemClickedCommand();
        }

        /// <summary>
        /// Collection of sub items
        /// </summary>
        public ObservableCollection<MenuItemData> Items { get; private set; }

        /// <summary>
        /// Clicking on this item opens the sub items menu
        /// </summary>
        public MenuItemData RootItem { get; private set; }

        /// <summary>
        /// The selected item on the menu
        /// </summary>
        public MenuItemData SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // A null value is ignored, so the selection can never be cleared. Assigning the
                // item that is already selected is also ignored.
                if(value != null && _selectedItem != value)
                {
                    _selectedItem = value;
                    // The header shows the label of the current choice, for example "Next 3
                    // Months".
                    RootItem.Text = _selectedItem.Text;
                }
            }
        }

        /// <summary>
        /// Command that is run when the menu item is clicked
        /// </summary>
        public ICommand MenuItemClickCommand
        {
            get{ return _menuItemClickCommand; }
        }
    }
}
