/*
 * Keeps the two halves of a two-sided option grid mirrored. When a column is moved, the column
 * named as its opposite-side counterpart is moved to the matching position on the other side of
 * the StrikePrice column. Single-side strategies and columns without a named counterpart are left
 * alone.
 */
using System.Linq.Expressions;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class ReorderCorrespondingColumnCommand : BaseCommand
    {
        
        private IOptionChainViewModel _viewModel;
        
        public ReorderCorrespondingColumnCommand(IOptionChainViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        
        public override bool CanExecute(object parameter)
        {
            GridViewColumnEventArgs args = parameter as GridViewColumnEventArgs;
            return (args != null);
        }
        
        public override void Execute(object parameter)
        {
            GridViewColumnEventArgs eventArgs = parameter as GridViewColumnEventArgs;
            if (_viewModel.CurrentStrategy.IsSingleSide())
            { return;}

            GridViewDataControl dataControl = eventArgs.Column.DataControl;
            string reorderedColumnName = eventArgs.Column.UniqueName;
            // The grid must contain a column whose unique name is StrikePrice; its display index
            // is the dividing line between the two sides.
            int strikePriceIndex = dataControl.Columns["StrikePrice"].DisplayIndex;
            int reorderedColumnIndex = dataControl.Columns[reorderedColumnName].DisplayIndex;
            
            IOptionChainGridViewColumn column = eventArgs.Column as IOptionChainGridViewColumn;
            if(column == null || string.IsNullOrEmpty(column.OppositeSideColumnName))
                return;

            // With StrikePrice at index 5, a column placed at index 2 puts its counterpart at 2 +
            // 5 + 1 = 8, and a column placed at index 8 puts its counterpart at 8 - 5 - 1 = 2.
            int correspondingColumnIndex = reorderedColumnIndex < strikePriceIndex ? eventArgs.Column.DisplayIndex + strikePriceIndex + 1 : 
                eventArgs.Column.DisplayIndex - strikePriceIndex - 1;
            dataControl.Columns[column.OppositeSideColumnName].DisplayIndex = correspondingColumnIndex;
        }
    }
}
