/*
 * Command for menu-item clicks that takes Telerik routed event args; when the clicked
 * RadMenuItem's DataContext is a MenuItemData, it asks that data whether it can run and passes its
 * OnClick to UISync.Post.
 */
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class MenuItemClickedCommand : BaseCommand
    {

        public MenuItemClickedCommand()
            : base()
        {
        }

        public override bool CanExecute(object parameter)
        {
            Telerik.Windows.RadRoutedEventArgs args = parameter as Telerik.Windows.RadRoutedEventArgs;
            // Anything other than routed event args, or a source that is not a RadMenuItem
            // carrying MenuItemData, counts as executable, so only MenuItemData.CanExecute can
            // return false.
            if (args == null)
            {
                return true;
            }

            var sourceElem = args.OriginalSource as RadMenuItem;
            return !(sourceElem is RadMenuItem && sourceElem.DataContext is MenuItemData) || (sourceElem.DataContext as MenuItemData).CanExecute();
        }

        public override void Execute(object parameter)
        {
            if (!(parameter is Telerik.Windows.RadRoutedEventArgs))
            {
                return;
            }
            Telerik.Windows.RadRoutedEventArgs args = parameter as Telerik.Windows.RadRoutedEventArgs;
            // The source and DataContext are checked again inside the posted delegate, so OnClick
            // runs only if the DataContext is still MenuItemData when that delegate runs.
            UISync.Post(delegate
                {
                    if (args.OriginalSource is RadMenuItem && (args.OriginalSource as RadMenuItem).DataContext is MenuItemData)
                    {
                        ((args.OriginalSource as RadMenuItem).DataContext as MenuItemData).OnClick();
                    }
                }
            );
        }
    }
}
