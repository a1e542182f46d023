/*
 * Adjusts a grid sorting event so that a column leaving its sorted state cycles back to ascending
 * instead of becoming unsorted.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Command
{
    public class HistorySortingCommand : BaseCommand, IHistorySortingCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            // The direct cast throws if the parameter is not the grid's sorting event args.
            var args = (GridViewSortingEventArgs)parameter;

            if (args.NewSortingState == SortingState.None)
            {
                args.NewSortingState = SortingState.Ascending;
            }
        }
    }
}
