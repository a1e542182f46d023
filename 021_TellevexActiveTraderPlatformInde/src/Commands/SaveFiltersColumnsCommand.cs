/*
 * Captures the column layout of the RadGridView passed as the parameter and hands it to the shared
 * filters preferences. Ordering by !IsVisible puts visible columns before hidden ones, because
 * false sorts first. Within each group, columns are ordered by display index, and the load command
 * turns this list order back into display indices. Auto-width columns are saved with width 0, so
 * loading leaves their width alone.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ISaveFiltersColumnsCommand))]
    public class SaveFiltersColumnsCommand : BaseCommand, ISaveFiltersColumnsCommand
    {
        private IFiltersPreferences _preferences;

        [ImportingConstructor]
        public SaveFiltersColumnsCommand(IFiltersPreferences filtersPreferences)
        {
            _preferences = filtersPreferences;
        }

        public override bool CanExecute(object parameter)
        {
            return _preferences != null;
        }

        public override void Execute(object parameter)
        {
            var grid = parameter as RadGridView;

            if (grid != null)
            {
                var columnsList = grid.Columns
                    .Cast<GridViewColumn>()
                    .OrderBy(c => !c.IsVisible)
                    .ThenBy(c => c.DisplayIndex)
                    .Select(c => new FiltersColumnPreference
                    {
                        ColumnID = c.UniqueName,
                        ColumnWidth = c.Width.IsAuto ? 0 : c.ActualWidth
                    }).ToList();

                // The list is always new, so Update stores it and raises FiltersColumns. A load
                // command that holds a grid then reapplies the layout.
                _preferences.Update(columnsList);
            }
        }
    }
}
