#region

using System;
using System.Linq;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    /// <summary>
    /// Shows, orders and sizes the grid columns from the preferences. It re-applies them whenever
    /// the PLCalcColumns preference changes after a grid has been attached.
    /// </summary>
    public class LoadPLCalcColumnsCommand : BaseCommand, IDisposable
    {
        public LoadPLCalcColumnsCommand(IPLCalculatorPreferences plCalculatorPreferences)
        {
            _preferences = plCalculatorPreferences;
            _preferences.PropertyChanged += OnPreferencesPropertyChanged;
        }

        void OnPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_grid != null && e.PropertyName == "PLCalcColumns")
                InitializeColumns();
        }

        /// <summary>
        /// Describes whether or not the command is capable of executing.
        /// </summary>
        /// <param name="parameter">
        /// The command parameter object passed to the command from the Command-View.
        /// </param>
        /// <returns>
        /// <c>True</c> if the command is capable of executing; otherwise <c>False</c>.
        /// </returns>
        public override bool CanExecute(object parameter)
        {
            return (_preferences != null);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="parameter">
        /// The command parameter object passed to the command from the Command-View.
        /// </param>
        public override void Execute(object parameter)
        {
            // Only the first grid is captured. Later executions are ignored, so the command serves
            // a single grid.
            if (_grid == null && parameter is RadGridView)
            {
                _grid = parameter as RadGridView;
                InitializeColumns();
                _initialized = true;
            }
        }

        void InitializeColumns()
        {
            if (_grid != null)
            {
                int displayIndex = 0;
                foreach (GridViewColumn column in _grid.Columns)
                {
                    // Every column is hidden first, so only columns named in the preferences end
                    // up visible, in preference order.
                    column.IsVisible = false;
                }
                foreach (OAPositionsColumnPreference pref in _preferences.PLCalcColumns)
                {
                    GridViewColumn column = _grid.Columns[pref.ColumnID];
                    if (column != null)
                    {
                        // A width of zero or less keeps the grid's current width.
                        if (pref.ColumnWidth > 0)
                            column.Width = pref.ColumnWidth;
                        column.DisplayIndex = displayIndex++;
                        column.IsVisible = true;
                    }
                }
                // The first call only records the grid and does not reset the ItemsSource. The
                // count starts at 0, so the first preference change after that reattaches the
                // grid, and later reattachments happen only when the number of columns changes.
                if (_initialized && _previousColumnsCount != _preferences.PLCalcColumns.Count)
                {
                    // The sort descriptors are copied before the reset, because they are cleared
                    // below and must be restored afterwards.
                    var copyDescriptors = _grid.SortDescriptors.Select(descriptor => new ColumnSortDescriptor
                                                                                          {
                                                                                              Column = ((ColumnSortDescriptor)descriptor).Column,
                                                                                              SortDirection = descriptor.SortDirection
                                                                                          }).ToList();
                    // Detach the ItemsSource before doing any distinct clearing. 
                    // This is necessary so that the grid removes all cell controls that could be bound to 
                    // the Sorted column. Otherwise, you would get a TargetException since a Controls cell would 
                    // be bound to a sorted column that's longer part of the list of columns. 
                    var itemsSource = _grid.ItemsSource;
                    _grid.ItemsSource = null;
                    _grid.ItemsSource = itemsSource;
                    _grid.SortDescriptors.Clear();
                    //now add back our descriptors we took off
                    foreach (var itemToReadd in copyDescriptors)
                    {
                        _grid.SortDescriptors.Add(itemToReadd);
                    }

                    _previousColumnsCount = _preferences.PLCalcColumns.Count;
                }
            }
        }

        /// <summary>
        /// Unsubscribes so the preferences object no longer keeps this command and its grid alive.
        /// </summary>
        public void Dispose()
        {
            if (_preferences != null)
            {
                _preferences.PropertyChanged -= OnPreferencesPropertyChanged;
                _preferences = null;
            }
            _grid = null;
        }

        IPLCalculatorPreferences _preferences;
        RadGridView _grid;
        bool _initialized;
        int _previousColumnsCount = 0;
    }
}
