/*
 * Applies saved history preferences to a grid: which columns show, in what order and width, how
 * rows are sorted, and how many columns are frozen. The first Execute with a RadGridView captures
 * that grid and applies all three in turn. Afterwards each preference change reapplies only the
 * matching part. Preferences come from ClassFactory in the constructor, and Dispose removes the
 * change handler.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Command
{
    public class LoadHistoryColumnsCommand : BaseCommand, ILoadHistoryColumnsCommand, IDisposable
    {
        #region Fields

        private IHistoryPreferences _preferences;
        private RadGridView _grid;

        #endregion

        #region Constructor

        public LoadHistoryColumnsCommand()
        {
            // The subscription made here lasts until Dispose, so an undisposed command keeps
            // reacting to preference changes.
            _preferences = ClassFactory.CreateInstance<IHistoryPreferences>();
            _preferences.PropertyChanged += OnPreferencesPropertyChanged;
        }

        /// <summary>
        /// Property names are compared as literal strings; other names are ignored, and so is every
        /// change made before a grid has been captured.
        /// </summary>
        private void OnPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_grid != null)
            {
                if (e.PropertyName == "HistoryColumns")
                {
                    InitializeColumns(_grid);
                }
                else if (e.PropertyName == "HistorySettings")
                {
                    InitializeLockedColumns(_grid);
                }
                else if (e.PropertyName == "HistorySortedBy")
                {
                    InitializeSort(_grid);
                }
            }
        }

        #endregion

        public override bool CanExecute(object parameter)
        {
            return _preferences != null;
        }

        public override void Execute(object parameter)
        {
            // Only the first grid is kept; later calls, even with another grid, do nothing.
            if (_grid == null && parameter is RadGridView)
            {
                _grid = parameter as RadGridView;
                RebindColumns(_grid);
            }
        }

        private void RebindColumns(RadGridView historyGrid)
        {
            if (historyGrid == null)
            {
                return;
            }

            InitializeColumns(historyGrid);
            InitializeSort(historyGrid);
            InitializeLockedColumns(historyGrid);
        }

        #region Private Methods

        /// <summary>
        /// All columns are hidden first, then the preferred ones are shown in list order, so any
        /// column absent from the preferences stays hidden; for preferences [C, A], C gets display
        /// index 0 and A gets 1.
        /// </summary>
        private void InitializeColumns(RadGridView historyGrid)
        {
            if (historyGrid != null)
            {
                var displayIndex = 0;

                //Reset all columns to they are not visible
                foreach (var column in historyGrid.Columns)
                {
                    column.IsVisible = false;
                }

                GridViewColumn gridViewColumn;

                //Reset the display index, visibility and width of all columns to those specified in the preferences
                foreach (var columnIDPreference in _preferences.HistoryColumns)
                {
                    gridViewColumn = historyGrid.Columns[columnIDPreference.ColumnID];

                    // An ID with no column is skipped without using up a display index, so the
                    // remaining columns stay contiguous.
                    if (gridViewColumn != null)
                    {
                        // A width of zero or less keeps the column's current width.
                        if (columnIDPreference.ColumnWidth > 0)
                        {
                            gridViewColumn.Width = columnIDPreference.ColumnWidth;
                        }
                        gridViewColumn.DisplayIndex = displayIndex++;
                        gridViewColumn.IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Existing descriptors and every column's SortingState are cleared first, so leftover
        /// sorts or header arrows don't linger beside the preferred ones.
        /// </summary>
        private void InitializeSort(RadGridView historyGrid)
        {
            // Clear Sorting
            if (historyGrid.SortDescriptors != null && historyGrid.SortDescriptors.Count > 0)
            {
                historyGrid.SortDescriptors.Clear();
            }

            // Clear Sorting State
            foreach (var column in historyGrid.Columns)
            {
                column.SortingState = SortingState.None;
            }

            // Set the Sorting based on the preferences
            foreach (var sort in _preferences.HistorySortedBy)
            {
                // A saved ColumnID with no matching UniqueName gives a null Column, and that
                // entry is skipped.
                var sortDescriptor = new ColumnSortDescriptor
                {
                    Column = historyGrid.Columns.AsEnumerable<GridViewColumn>().Where(column => column.UniqueName.Equals(sort.ColumnID)).FirstOrDefault(),
                    SortDirection = sort.SortOrder
                };
                
                if (sortDescriptor.Column == null)
                {
                    continue;
                }
                // Descriptors are added in preference order, which makes the first entry the
                // primary sort.
                historyGrid.SortDescriptors.Add(sortDescriptor);
                // Any direction other than Ascending is shown as Descending.
                sortDescriptor.Column.SortingState = sortDescriptor.SortDirection == System.ComponentModel.ListSortDirection.Ascending ? SortingState.Ascending : SortingState.Descending;
            }
        }

        private void InitializeLockedColumns(RadGridView historyGrid)
        {
            // The count is taken from the preferences as is.
            historyGrid.FrozenColumnCount = _preferences.HistorySettings.LockedColumnCount;
        }

        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            // Unsubscribing before dropping the reference stops further callbacks; with
            // _preferences null, CanExecute then returns false.
            if (_preferences != null)
            {
                _preferences.PropertyChanged -= OnPreferencesPropertyChanged;
                _preferences = null;
            }

            _grid = null;
        }

        #endregion
    }
}
