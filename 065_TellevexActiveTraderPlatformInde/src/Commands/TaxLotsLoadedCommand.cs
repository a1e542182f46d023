/*
 * Restores the tax lots grid's sort when the grid has loaded. It takes the RadGridView itself as
 * the parameter and replaces the grid's sort descriptors with one built from the view model's
 * saved TaxLotsSortDescription. When no property name is saved, it uses the default sort instead.
 * The sorting command writes that same view model property, and the column name it stores must
 * match a column key here.
 */
using System.ComponentModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

    public class TaxLotsLoadedCommand : BaseCommand
    {
        private ITaxLotsViewModel _viewModel;

        public TaxLotsLoadedCommand(ITaxLotsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
			var eventArgs = parameter as RadGridView;
			return eventArgs != null && (eventArgs != null);
        }

        public override void Execute(object parameter)
        {
            var view = (RadGridView)parameter;

            var sortDescriptor = new ColumnSortDescriptor();
            // Clearing first leaves exactly one descriptor, so loading the grid again does not
            // stack sorts.
            view.SortDescriptors.Clear();

            // A null PropertyName means nothing has been saved yet.
            if (_viewModel.TaxLotsSortDescription.PropertyName != null)
            {
                sortDescriptor.Column = view.Columns[_viewModel.TaxLotsSortDescription.PropertyName];
                sortDescriptor.SortDirection = _viewModel.TaxLotsSortDescription.Direction;
            }
            else
            {
                sortDescriptor.Column = view.Columns[_viewModel.DefaultTradeLotsSortDescription.PropertyName];
                sortDescriptor.SortDirection = _viewModel.DefaultTradeLotsSortDescription.Direction;
            }

            view.SortDescriptors.Add(sortDescriptor);

            // The column's SortingState is set to match the descriptor so the header shows the
            // sort. Any direction other than Ascending maps to Descending.
            sortDescriptor.Column.SortingState = sortDescriptor.SortDirection == ListSortDirection.Ascending ? SortingState.Ascending : SortingState.Descending;
        }
    }
}
