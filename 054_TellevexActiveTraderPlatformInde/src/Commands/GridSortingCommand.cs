/*
 * Turns a grid sorting event into a SortDescription on the view model, using the column's
 * UniqueName and a mapped direction. A request to remove sorting becomes ascending, so the view
 * model always holds a direction.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class GridSortingCommand : BaseCommand
    {
        IOptionChainViewModel _viewModel;

        /// <summary>
        /// Shared by every instance and filled once by the static constructor.
        /// </summary>
        static Dictionary<SortingState, ListSortDirection> _sortMap;

        public GridSortingCommand(IOptionChainViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        static GridSortingCommand()
        {
            _sortMap = new Dictionary<SortingState, ListSortDirection>();
            // None maps to ascending as well, although Execute replaces None before the lookup.
            _sortMap.Add(SortingState.None, ListSortDirection.Ascending);
            _sortMap.Add(SortingState.Ascending, ListSortDirection.Ascending);
            _sortMap.Add(SortingState.Descending, ListSortDirection.Descending);
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is GridViewSortingEventArgs;
        }

        public override void Execute(object parameter)
        {
            GridViewSortingEventArgs args = parameter as GridViewSortingEventArgs;

            if (args.NewSortingState == SortingState.None)
            {
                // The state is written back to the event args, so the grid shows ascending too.
                args.NewSortingState = SortingState.Ascending;
            }

            _viewModel.CurrentSort = new SortDescription(args.Column.UniqueName, _sortMap[args.NewSortingState]);
        }
    }
}
