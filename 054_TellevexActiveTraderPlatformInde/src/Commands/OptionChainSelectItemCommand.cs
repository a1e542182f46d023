/*
 * Records which option-chain row and side the user clicked to open a context menu. Execute first
 * clears the view model's SelectedItem. It then reads the context menu attached to the routed
 * event's source element and finds the grid cell that opened it. From that cell's data context and
 * column it sets SelectedItem and SelectedSide on the shared view model. For two-sided rows the
 * column's Side picks which option side is selected, and the menu is collapsed when that side is
 * not valid.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class OptionChainSelectItemCommand : BaseCommand
    {
        private IOptionChainViewModel _viewModel;

        public OptionChainSelectItemCommand(IOptionChainViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            RadRoutedEventArgs args = parameter as RadRoutedEventArgs;
            return args != null && args.Source is FrameworkElement;
        }

        public override void Execute(object parameter)
        {
            // Cleared up front so that every early return below leaves no selection from an
            // earlier menu opening behind.
            _viewModel.SelectedItem = null;    

            RadRoutedEventArgs routedEventArgs = parameter as RadRoutedEventArgs;
            if (routedEventArgs == null)
            {
                return;
            }

            // Get the clicked item, which is attached to the contextmenu via a property set in the optionchain.xaml.  This contextmenu was created from a row or cell click
             RadContextMenu menu = null;
             FrameworkElement sourceElement = (FrameworkElement)routedEventArgs.Source;
             // The menu is read from the attached ContextMenu property of the element that raised
             // the event; elements without one end the command here.
             menu = (RadContextMenu)sourceElement.GetValue(RadContextMenu.ContextMenuProperty);
            if (menu == null)
                return;
            // Made visible before the cell lookup. Only the two-sided path at the end can collapse
            // it again, so early returns and single-sided rows leave it visible.
            menu.Visibility = Visibility.Visible;


            GridViewCell gridViewCell = (GridViewCell)menu.GetClickedElement<GridViewCell>();
            if (gridViewCell == null)
                return;
            IOptionChainGridViewColumn column = gridViewCell.Column as IOptionChainGridViewColumn;
            if (column == null)
                return;


            MultiSideOptionChainItemData multiSideOptionChainItemData =
                ((FrameworkElement)gridViewCell).DataContext as MultiSideOptionChainItemData;
            if (multiSideOptionChainItemData == null)
            {
                // Single-sided rows carry their own OptionSide, so the column's side is not
                // consulted; a data context of neither type leaves SelectedItem null and
                // SelectedSide unchanged.
                BaseOptionChainItemData baseOptionChainItemData = ((FrameworkElement)gridViewCell).DataContext as BaseOptionChainItemData;
                _viewModel.SelectedItem = baseOptionChainItemData;
                if (baseOptionChainItemData != null)
                    _viewModel.SelectedSide = baseOptionChainItemData.OptionSide;
                return;
            }
            _viewModel.SelectedItem = multiSideOptionChainItemData;
            // A cell in a column whose Side is Secondary selects OptionSecondSide; a cell in any
            // other column selects OptionSide.
            _viewModel.SelectedSide = column.Side == OptionSide.Secondary ? multiSideOptionChainItemData.OptionSecondSide : multiSideOptionChainItemData.OptionSide;
            menu.Visibility = _viewModel.SelectedSide.IsValid ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
