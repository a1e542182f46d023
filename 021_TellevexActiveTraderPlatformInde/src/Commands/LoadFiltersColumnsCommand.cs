/*
 * Applies saved column preferences to a RadGridView. Execute remembers the grid passed as its
 * parameter, then resizes and reorders that grid's columns from the shared preferences list. A
 * later FiltersColumns change notification applies the list again to the remembered grid. Columns
 * are looked up by their ID, and settings whose lookup gives null are skipped. CleanUp detaches
 * the handler and drops the preferences, after which CanExecute returns false.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(ILoadFiltersColumnsCommand))]
    public class LoadFiltersColumnsCommand : BaseCommand, ILoadFiltersColumnsCommand
    {
        private IFiltersPreferences _preferences;
        private RadGridView _grid;

        [ImportingConstructor]
        public LoadFiltersColumnsCommand([Import] IFiltersPreferences filtersPreferences)
        {
            _preferences = filtersPreferences;
            _preferences.PropertyChanged += OnPreferencesPropertyChanged;
        }

        void OnPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("FiltersColumns".Equals(e.PropertyName))
            {
                // _grid stays null until Execute has run; in that case InitializeColumns does
                // nothing.
                InitializeColumns(_grid);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return _preferences != null;
        }

        public override void Execute(object parameter)
        {
            _grid = parameter as RadGridView;
            InitializeColumns(_grid);
        }

        private void InitializeColumns(RadGridView filtersGrid)
        {
            if (filtersGrid != null && _preferences.FiltersColumns != null && _preferences.FiltersColumns.Count > 0)
            {
                var columnDisplayIndex = 0;

                foreach (var columnSetting in _preferences.FiltersColumns)
                {
                    var column = filtersGrid.Columns[columnSetting.ColumnID];

                    if (column != null)
                    {
                        // A width of 0 or less keeps the column's current width; the save command
                        // stores 0 for auto-sized columns.
                        if (columnSetting.ColumnWidth > 0)
                        {
                            column.Width = columnSetting.ColumnWidth;
                        }

                        // Indices are handed out only to columns that were found. Example:
                        // settings [A, X, B] where X has no column give A index 0 and B index 1.
                        column.DisplayIndex = columnDisplayIndex++;
                    }
                }
            }
        }

        public void CleanUp()
        {
            if (_preferences != null)
            {
                _preferences.PropertyChanged -= OnPreferencesPropertyChanged;
                _preferences = null;
            }
        }
    }
}
