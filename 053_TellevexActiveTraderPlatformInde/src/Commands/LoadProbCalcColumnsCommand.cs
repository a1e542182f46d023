/*
 * Lays out the columns of a Telerik grid from the probability-calculator column preferences: it
 * hides every column, then shows, sizes and orders only those the preferences name. Execute
 * captures the grid the first time it receives a RadGridView and applies the layout; after that,
 * each PropertyChanged for "ProbCalcColumns" on the preferences applies it again. Dispose
 * unsubscribes and drops both references.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class LoadProbCalcColumnsCommand : BaseCommand, IDisposable
    {
        private IProbCalculatorPreferences _preferences;
        private RadGridView _grid;
        private bool _initialized = false;
        private int _previousColumnsCount;

        public LoadProbCalcColumnsCommand(IProbCalculatorPreferences probCalculatorPreferences)
        {
            _preferences = probCalculatorPreferences;
            _preferences.PropertyChanged += OnPreferencesPropertyChanged;
        }

        private void OnPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_grid != null && e.PropertyName == "ProbCalcColumns")
            {
                InitializeColumns();
            }
        }

        public override bool CanExecute(object parameter)
        {
            return _preferences != null;
        }

        public override void Execute(object parameter)
        {
            if (_grid == null && parameter is RadGridView)
            {
                _grid = parameter as RadGridView;
                InitializeColumns();
                // Set only after the first layout, so that pass never rebinds ItemsSource and
                // leaves _previousColumnsCount at 0.
                _initialized = true;
            }
        }

        private void InitializeColumns()
        {
            if (_grid != null)
            {
                // Hide all column
                foreach (GridViewColumn column in _grid.Columns)
                {
                    column.IsVisible = false;
                }

                int count = 0;
                foreach (OAPositionsColumnPreference column in _preferences.ProbCalcColumns)
                {
                    // Preference IDs are looked up by column unique name; an ID with no matching
                    // column is skipped and takes no display slot.
                    GridViewColumn columnFromGrid = _grid.Columns[column.ColumnID];
                    if (columnFromGrid != null)
                    {
                        // A width of 0 or less keeps the grid's current width; the save commands
                        // store 0 for auto-sized columns.
                        if (column.ColumnWidth > 0) columnFromGrid.Width = column.ColumnWidth;

                        columnFromGrid.DisplayIndex = count++;
                        columnFromGrid.IsVisible = true;
                    }
                }

                // Rebinds only on later passes when the column count changed; e.g. after the first
                // load the stored count is still 0, so the first change to 5 columns rebinds and
                // stores 5, while a later change that keeps 5 columns does not.
                if (_initialized && (_previousColumnsCount != _preferences.ProbCalcColumns.Count))
                {
                    // Forcing grid refresh
                    var itemsSource = _grid.ItemsSource;
                    _grid.ItemsSource = null;
                    _grid.ItemsSource = itemsSource;
                    _previousColumnsCount = _preferences.ProbCalcColumns.Count;
                }
            }
        }

        public void Dispose()
        {
            if (_preferences != null)
            {
                _preferences.PropertyChanged -= OnPreferencesPropertyChanged;
                _preferences = null;
            }
            _grid = null;
        }
    }
}
