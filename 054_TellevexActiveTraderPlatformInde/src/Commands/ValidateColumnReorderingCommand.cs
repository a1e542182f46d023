/*
 * Cancels column drags that would carry a column across the StrikePrice column, so each column
 * stays on its own side of the grid.
 */
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class ValidateColumnReorderingCommand : BaseCommand
    {
        
        private IOptionChainViewModel _viewModel;
        
        public ValidateColumnReorderingCommand(IOptionChainViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        
        public override bool CanExecute(object parameter)
        {
            ColumnReorderingEventArgs args = parameter as ColumnReorderingEventArgs;
            return (args != null);
        }
        
        public override void Execute(object parameter)
        {
            ColumnReorderingEventArgs eventArgs = parameter as ColumnReorderingEventArgs;

            GridViewDataControl dataControl = eventArgs.Column.DataControl;
            int strikePriceIndex = dataControl.Columns["StrikePrice"].DisplayIndex;
            int newColumnIndex = eventArgs.NewDisplayIndex;
            // Index strikePriceIndex + 1 still counts as the left side. With StrikePrice at 5, a
            // column at index 3 dropped at 8 is cancelled, because one check is false and the
            // other is true. A column at index 8 dropped at 7 is allowed, because both checks are
            // true.
            bool cancelDrag = newColumnIndex > strikePriceIndex + 1;
            bool colDisplayIndex = eventArgs.Column.DisplayIndex > strikePriceIndex + 1;
            eventArgs.Cancel = cancelDrag != colDisplayIndex;
        }
    }
}
