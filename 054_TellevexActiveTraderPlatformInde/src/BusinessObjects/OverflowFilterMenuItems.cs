/*
 * A bindable collection of menu items that exposes one click command, created once in the
 * constructor and shared by every item.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class OverflowFilterMenuItems : ObservableCollection<MenuItemData>
    {
        private ICommand _menuItemClickCommand;

        public OverflowFilterMenuItems()
        {
            _menuItemClickCommand = new MenuItemClickedCommand();
        }

        public ICommand MenuItemClickCommand
        {
            get { return _menuItemClickCommand; }
        }
    }
}
