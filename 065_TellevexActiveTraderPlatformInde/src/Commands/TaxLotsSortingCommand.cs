/*
 * Records each user sort of the tax lots grid into the view model as a SortDescription. The loaded
 * command later reads that description back to rebuild the sort.
 */
using System.ComponentModel;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

    public class TaxLotsSortingCommand : BaseCommand
    {
        private ITaxLotsViewModel _viewModel;

        public TaxLotsSortingCommand(ITaxLotsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
			var eventArgs = parameter as GridViewSortingEventArgs;
			return eventArgs != null && (eventArgs != null);
        }

        public override void Execute(object parameter)
        {
            var eventArgs = (GridViewSortingEventArgs)parameter;
            // A header click that would clear the sort is turned into ascending instead. This way
            // the stored description always carries a direction and a column.
            if (eventArgs.NewSortingState == SortingState.None)
            {
                eventArgs.NewSortingState = SortingState.Ascending; // never allow 'None'
            }
            // UniqueName is stored because the loaded command looks up view.Columns by this name.
            var sortDescription = new SortDescription
                {
                    Direction = eventArgs.NewSortingState == SortingState.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending,
                    PropertyName = eventArgs.Column.UniqueName
                };

            _viewModel.TaxLotsSortDescription = sortDescription;
        }
    }
}
