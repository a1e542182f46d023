/*
 * Saves the orders grid's current layout through IOrdersPreferences. The settings hold the
 * existing verified-cancelled flag and the frozen column count. Column preferences cover the
 * visible columns in display order. Sort preferences cover each sort descriptor with its
 * direction. All three are passed to a single Update call.
 */
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    [Export(typeof(ISaveOrderPreferencesCommand))]
    public class SaveOrderPreferencesCommand : BaseCommand, ISaveOrderPreferencesCommand
    {
        private IOrdersPreferences _preferences;

        [ImportingConstructor]
        public SaveOrderPreferencesCommand([Import]IOrdersPreferences ordersPreferences)
        {
            _preferences = ordersPreferences;
        }

        public override bool CanExecute(object parameter)
        {
            return _preferences != null;
        }

        public override void Execute(object parameter)
        {
            var grid = parameter as RadGridView;
            if (grid != null)
                SavePreferences(grid);
        }

        private void SavePreferences(RadGridView grid)
        {
            // The locked column count is never below 1. For example, a FrozenColumnCount of 0 is
            // saved as 1.
            var settings = new OrdersSettingsPreference
            {
                ShowVerifiedCanceledOrders = _preferences.OrderSettings.ShowVerifiedCanceledOrders,
                LockedColumnCount = grid.FrozenColumnCount < 1 ? 1 : grid.FrozenColumnCount
            };
            // Hidden columns are left out, which ShowHideColumnsCommand treats as "hide this
            // column". Auto-width columns are stored with width 0, which that command reads as
            // "keep the current width".
            List<OrdersColumnPreference> columnPreferences = grid.Columns.Cast<GridViewColumn>()
                .Where(c => c.IsVisible)
                .OrderBy(c => c.DisplayIndex)
                .Select(c => new OrdersColumnPreference
                {
                    ColumnID = c.UniqueName,
                    ColumnWidth = c.Width.IsAuto ? 0 : c.ActualWidth
                }).ToList();

            // Cast requires every sort descriptor on the grid to be a ColumnSortDescriptor.
            List<OrdersSortedColumnPreference> sortPreferences = grid.SortDescriptors.Cast<ColumnSortDescriptor>().Select(s =>
                    new OrdersSortedColumnPreference
                    {
                        ColumnID = s.Column.UniqueName,
                        SortOrder = s.SortDirection
                    }).ToList();

            _preferences.Update(settings, columnPreferences, sortPreferences);
        }
    }
}
