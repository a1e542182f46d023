using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class WatchListSelectItemCommand:BaseCommand
    {
      
        /// <summary>
        /// Creates the watchlist selectitem command
        /// </summary>
        /// <param name="viewModel">the view model</param>
        public WatchListSelectItemCommand(IWatchListViewModel viewModel)
        {
            _viewModel = viewModel;
        }

      
        ///<summary>
        /// Selects the row based on the ContextRow attached property
        /// (this is used for right-clicking on unselected rows)
        ///</summary>
      
      
      
        
        /// <summary>
        /// Whether or not this command can execute
        /// </summary>
        /// <param name="parameter">the command parameter</param>
        /// <returns>true if the source is a RadGridView</returns>
        public override bool CanExecute(object parameter)
        {
            var ea = parameter as RadRoutedEventArgs;
            return (ea != null && ea.Source is RadGridView);
        }

        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="parameter">the command parameter</param>
        public override void Execute(object parameter)
        {
            var ea = parameter as RadRoutedEventArgs;
            if (ea == null)
                return;
            
            var watchListGrid = (RadGridView)ea.Source;
            // The context menu is read from the grid's attached RadContextMenu property; a grid
            // without one is ignored.
            var menu = (RadContextMenu)watchListGrid.GetValue(RadContextMenu.ContextMenuProperty);
            if (menu == null)
                return;

            // GetClickedElement finds the row under the right click, which may differ from the
            // current selection; a click outside any row returns null and nothing changes.
            var row = menu.GetClickedElement<GridViewRow>();
            if (row == null)
                return;

            // A row whose DataContext is not a BaseWatchListItemData sets SelectedItem to null,
            // clearing the selection.
            var clickedItem = row.DataContext as BaseWatchListItemData;
            _viewModel.SelectedItem = clickedItem;
        }

        private IWatchListViewModel _viewModel;
    }
}
