/*
 * Changes the grid's sort cycle so that a column which would return to unsorted is sorted
 * ascending instead, leaving each column to alternate between ascending and descending.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
    using Telerik.Windows.Controls;

    [Export(typeof(IOrderStatusSortingCommand))]
    public class OrderStatusSortingCommand : BaseCommand, IOrderStatusSortingCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            GridViewSortingEventArgs e = (GridViewSortingEventArgs)parameter;

            // For example, a click on a descending column would move it to None; here it becomes
            // Ascending.
            if (e.NewSortingState == SortingState.None)
            {
                e.NewSortingState = SortingState.Ascending;
            }
        }
    }
}
