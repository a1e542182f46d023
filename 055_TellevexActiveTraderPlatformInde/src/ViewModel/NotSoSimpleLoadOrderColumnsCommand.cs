/*
 * Resets an orders RadGridView to a default layout: every column is made visible, all sort
 * descriptors and per-column sort states are cleared, and the first column is frozen. Execute
 * brackets this work with two timing calls. It does only the timing when the parameter is not a
 * RadGridView.
 */
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Performance;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    public class NotSoSimpleLoadOrderColumnsCommand : BaseCommand, ILoadOrderColumnsCommand
    {
        [ImportingConstructor]
        public NotSoSimpleLoadOrderColumnsCommand()
        {
        }

        public override bool CanExecute(object parameter)
        {
            // Always executable; a wrong parameter type is handled inside Execute.
            return true;
        }

        public override void Execute(object parameter)
        {
            PerformanceTimerScope<TimeThisOrdersLoadOrderColumns>.TimeSinceLast();
            // The as cast yields null for any non-grid parameter, and RebindColumns then returns
            // early.
            RadGridView ordersGrid = parameter as RadGridView;

            RebindColumns(ordersGrid);

            PerformanceTimerScope<TimeThisOrdersLoadOrderColumns>.TimeSinceLast();
        }

        private void RebindColumns(RadGridView ordersGrid)
        {
            if (ordersGrid == null)
            {
                return;
            }
            InitializeColumns(ordersGrid);
            InitializeSort(ordersGrid);
            InitializeLockedColumns(ordersGrid);
        }

        private void InitializeColumns(RadGridView ordersGrid)
        {
            foreach (GridViewColumn column in ordersGrid.Columns)
            {
                column.IsVisible = true;
            }
        }

        private void InitializeSort(RadGridView gvOrdersAlerts)
        {
            // Both the descriptors and each column's SortingState are reset, so the data order and
            // the header state agree.
            if (gvOrdersAlerts.SortDescriptors != null && gvOrdersAlerts.SortDescriptors.Count > 0)
            {
                gvOrdersAlerts.SortDescriptors.Clear();
            }

            foreach (GridViewColumn column in gvOrdersAlerts.Columns)
            {
                column.SortingState = SortingState.None;
            }
        }

        private void InitializeLockedColumns(RadGridView gvOrdersAlerts)
        {
            // Set to one whatever the previous count was.
            gvOrdersAlerts.FrozenColumnCount = 1;
        }

        public void Dispose()
        {
        }
    }
}
