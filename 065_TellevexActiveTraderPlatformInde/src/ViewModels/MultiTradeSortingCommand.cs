/*
 * Handles a grid sorting event so that a column cannot go back to the unsorted state. A click that
 * would clear the sort becomes an ascending sort instead.
 */
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	[Export(typeof(IMultiTradeSortingCommand))]
	public class MultiTradeSortingCommand : BaseCommand, IMultiTradeSortingCommand {

		public override bool CanExecute(object parameter) {
			return true;
		}

		public override void Execute(object parameter) {
            // The parameter must be the grid's sorting event args. Any other object makes this
            // cast throw.
            GridViewSortingEventArgs args = (GridViewSortingEventArgs)parameter;
            if (args.NewSortingState == SortingState.None) {
                args.NewSortingState = SortingState.Ascending;
            }
		}
    }
}
