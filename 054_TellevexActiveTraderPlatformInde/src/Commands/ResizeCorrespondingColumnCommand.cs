/*
 * Mirrors column widths across the two sides of the option grid: when a column's width changes,
 * the column named by its OppositeSideColumnName is given the same width.
 */
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class ResizeCorrespondingColumnCommand : BaseCommand
    {
        
        private IOptionChainViewModel _viewModel;
        
        public ResizeCorrespondingColumnCommand(IOptionChainViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        
        public override bool CanExecute(object parameter)
        {
            ColumnWidthChangedEventArgs args = parameter as ColumnWidthChangedEventArgs;
            return (args != null);
        }
        
        public override void Execute(object parameter)
        {
            ColumnWidthChangedEventArgs eventArgs = parameter as ColumnWidthChangedEventArgs;
            
            IOptionChainGridViewColumn column = eventArgs.Column as IOptionChainGridViewColumn;
            // Plain grid columns, and option-chain columns that name no counterpart, keep their
            // new width with nothing mirrored.
            if(column == null || string.IsNullOrEmpty(column.OppositeSideColumnName))
                return;
            // The counterpart is looked up by unique name in the same grid's column collection as
            // the resized column.
            GridViewColumn correspondingColumn = eventArgs.Column.DataControl.Columns[column.OppositeSideColumnName];

            correspondingColumn.Width = eventArgs.Column.Width;
        }
    }
}
