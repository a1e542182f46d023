/*
 * Keeps a RadGridView's column visibility, order, widths, frozen columns and sorting in line with
 * a WatchListPreferenceItem bound through the GridPreferences dependency property. Setting the
 * property applies the column layout at once on the UI thread and subscribes a one-shot DataLoaded
 * handler that applies the sort after the grid next loads data. The grid reference is captured in
 * OnAttached, so preferences must arrive after attachment. _initialized, _previousPrefKey and
 * _previousColumnsCount carry state between successive preference loads to decide when the grid's
 * ItemsSource is rebound.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class WatchListColumnBehavior : Behavior<RadGridView>
    {
        /// <summary>
        /// A new value lays out the columns immediately and applies the sort on the next
        /// DataLoaded, both through OnGridPreferencesChanged.
        /// </summary>
        public static readonly DependencyProperty GridPreferencesProperty =
            DependencyProperty.Register("GridPreferences", typeof(WatchListPreferenceItem), typeof(WatchListColumnBehavior), new PropertyMetadata(OnGridPreferencesChanged));
        
        private RadGridView _watchListGrid;
        /// <summary>
        /// Column count stored when InitializeColumns last rebound ItemsSource; it is updated only
        /// there.
        /// </summary>
        private int _previousColumnsCount;
        /// <summary>
        /// Becomes true after the first full column load and gates the same-key rebind check in
        /// InitializeColumns.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Preference key from the previous InitializeColumns call, compared with the next one to
        /// tell a column change within the same list from a switch to another list.
        /// </summary>
        private string _previousPrefKey;

        public WatchListColumnBehavior()
        {
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            _watchListGrid = AssociatedObject;
            // The first DataLoaded after attachment applies sorting if preferences are present by
            // then.
            _watchListGrid.DataLoaded += OnWatchListGridDataLoaded;
        }

        /// <summary>
        /// Removes itself before anything else, so each subscription yields at most one sort pass;
        /// InitializeSort is queued through UISync.Post rather than run inside the DataLoaded
        /// notification.
        /// </summary>
        void OnWatchListGridDataLoaded(object sender, EventArgs e)
        {
            _watchListGrid.DataLoaded -= OnWatchListGridDataLoaded;
            if (GridPreferences != null)
            {
                UISync.Post(() => InitializeSort(GridPreferences));
            }
        }

        public WatchListPreferenceItem GridPreferences
        {
            get { return (WatchListPreferenceItem) GetValue(GridPreferencesProperty); }
            set { SetValue(GridPreferencesProperty, value); }
        }

        private static void OnGridPreferencesChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Only non-null WatchListPreferenceItem values are applied, and _watchListGrid is
            // dereferenced, so the behavior must already be attached. Each accepted change
            // re-subscribes DataLoaded so the new sort follows the next data load, while columns
            // are laid out right away.
            if (sender is WatchListColumnBehavior && (eventArgs.NewValue is WatchListPreferenceItem))
            {
                var behavior = (sender as WatchListColumnBehavior);
                behavior._watchListGrid.DataLoaded += behavior.OnWatchListGridDataLoaded;
                (sender as WatchListColumnBehavior).LoadColumns(eventArgs.NewValue as WatchListPreferenceItem);
            }
        }

        private static bool ArePreferencesEquivalent(WatchListPreferenceItem oldPref, WatchListPreferenceItem newPref)
        {
            if (oldPref == null && newPref == null)
            {
                return true;
            }

            if (oldPref == null || newPref == null)
            {
                return false;
            }
            
            //Check LockedColumnCount
            if (oldPref.LockedColumnCount != newPref.LockedColumnCount)
            {
                return false;
            }

            //Check Columns
            if ((oldPref.Columns == null && newPref.Columns != null) || (oldPref.Columns != null && newPref.Columns == null))
            {
                return false;
            }
            
            if (oldPref.Columns != null && newPref.Columns != null)
            {
                if (oldPref.Columns.Count != newPref.Columns.Count)
                {
                    return false;
                }

                for (var i = 0; i < oldPref.Columns.Count; ++i)
                {
                    if (oldPref.Columns[i].ColumnID != newPref.Columns[i].ColumnID || oldPref.Columns[i].ColumnWidth != newPref.Columns[i].ColumnWidth)
                    {
                        return false;
                    }
                }
            }
            
            //Check SortedBy 
            if ((oldPref.SortedBy == null && newPref.SortedBy != null) || (oldPref.SortedBy != null && newPref.SortedBy == null))
            {
                return false;
            }

            if (oldPref.SortedBy != null && newPref.SortedBy != null)
            {
                if (oldPref.SortedBy.Count != newPref.SortedBy.Count)
                {
                    return false;
                }
                
                for (var i = 0; i < oldPref.SortedBy.Count; ++i)
                {
                    if (
                          oldPref.SortedBy[i].ColumnID != newPref.SortedBy[i].ColumnID || 
                          oldPref.SortedBy[i].SortOrder != newPref.SortedBy[i].SortOrder)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void LoadColumns(WatchListPreferenceItem prefItem)
        {
            // Columns are laid out before the frozen count, and _initialized is set last, so the
            // rebind check in InitializeColumns sees false only during the first load.
            Action initAction = () =>
            {
                InitializeColumns(prefItem);
                InitializeLockedColumns(prefItem);

                _initialized = true;
            };

            if (_watchListGrid != null && prefItem != null)
            {
                // Grid columns are UI objects, so off the UI thread the work is posted to it
                // instead of run inline.
                if (UISync.IsUIThread)
                {
                    initAction();
                }
                else
                {
                    UISync.Post(new UISync.SimpleSendOrPostDelegate(initAction));
                }
            }
        }

        private void InitializeColumns(WatchListPreferenceItem prefItem)
        {
            // Counts only matched columns, so display indexes stay contiguous: prefs [A, missing,
            // B] give A index 0 and B index 1.
            var displayIndex = 0;

            //NOTE: Turn invisible the columns whose names aren't in the pref list
            foreach (var watchListColumn in _watchListGrid.Columns)
            {
                watchListColumn.IsVisible = false;
            }

            // Preference order becomes column order; each column is looked up by its ID through
            // the grid's column indexer, and IDs the grid lacks are skipped by the null check.
            foreach (var colpref in prefItem.Columns)
            {
                var watchListColumn = _watchListGrid.Columns[colpref.ColumnID];
                if (watchListColumn != null)
                {
                    // A width of zero or less keeps the column's current width.
                    if (colpref.ColumnWidth > 0.0)
                    {
                        watchListColumn.Width = colpref.ColumnWidth;
                    }

                    watchListColumn.DisplayIndex = displayIndex++;
                    watchListColumn.IsVisible = true;
                }
            }

            // Rebinds when, after the first load, the same list's column count differs from the
            // count stored at the last rebind, and on every load for the "Futures" and "Indices"
            // keys. Setting null and then the old source makes the grid reload its rows for the
            // new column set.
            if ((_initialized && _previousPrefKey == prefItem.PreferenceKey && _previousColumnsCount != prefItem.Columns.Count) ||
                ("Futures".Equals(prefItem.PreferenceKey) || "Indices".Equals(prefItem.PreferenceKey)))
            {
                var items = _watchListGrid.ItemsSource;
                _watchListGrid.ItemsSource = null;
                _watchListGrid.ItemsSource = items;
                _previousColumnsCount = prefItem.Columns.Count;
            }

            _previousPrefKey = prefItem.PreferenceKey;
        }
        
        private void InitializeSort(WatchListPreferenceItem prefItem)
        {
            // Any existing sort descriptors are dropped and every column's sort indicator reset,
            // so the previous preferences' sort does not carry over.
            if(_watchListGrid.SortDescriptors != null && _watchListGrid.SortDescriptors.Count > 0)
            {
                _watchListGrid.SortDescriptors.Clear();
                foreach(var col in _watchListGrid.Columns)
                {
                    col.SortingState = SortingState.None;
                }
            }

            if (prefItem.SortedBy != null && prefItem.SortedBy.Count > 0)
            {
                // Entries keep their order, so the first becomes the primary sort; entries naming
                // an unknown or hidden column are skipped.
                foreach(var sort in prefItem.SortedBy)
                {
                    var toSort = new ColumnSortDescriptor
                                    {
                                        Column = _watchListGrid.Columns.AsEnumerable()
                                                        .Where(column => column.UniqueName.Equals(sort.ColumnID))
                                                        .FirstOrDefault(),
                                        SortDirection = sort.SortOrder
                                    };
                    if(toSort.Column != null && toSort.Column.IsVisible)
                    {
                        _watchListGrid.SortDescriptors.Add(toSort);
                        toSort.Column.SortingState = toSort.SortDirection == ListSortDirection.Ascending
                                                        ? SortingState.Ascending
                                                        : SortingState.Descending;
                    }
                }
            }
            else if (prefItem.PreferenceType == WatchListPreferenceTypes.Position || prefItem.PreferenceType == WatchListPreferenceTypes.TaxLot || prefItem.PreferenceType == WatchListPreferenceTypes.PositionEC)
            {
                // No saved sort on a position, tax-lot or PositionEC list: sort by Symbol, then by
                // AccountName and AccountType when those columns are visible, all ascending, with
                // each column's SortingState set to match.
                _watchListGrid.SortDescriptors.Add(new ColumnSortDescriptor
                {
                    Column = _watchListGrid.Columns["Symbol"],
                    SortDirection = ListSortDirection.Ascending
                });
                _watchListGrid.Columns["Symbol"].SortingState = SortingState.Ascending;
                if (_watchListGrid.Columns["AccountName"].IsVisible)
                {
                    _watchListGrid.SortDescriptors.Add(new ColumnSortDescriptor
                    {
                        Column = _watchListGrid.Columns["AccountName"],
                        SortDirection = ListSortDirection.Ascending
                    });
                    _watchListGrid.Columns["AccountName"].SortingState = SortingState.Ascending;
                }
                if (_watchListGrid.Columns["AccountType"].IsVisible)
                {
                    _watchListGrid.SortDescriptors.Add(new ColumnSortDescriptor
                    {
                        Column = _watchListGrid.Columns["AccountType"],
                        SortDirection = ListSortDirection.Ascending
                    });
                    _watchListGrid.Columns["AccountType"].SortingState = SortingState.Ascending;
                }
            }
            else if (prefItem.PreferenceType == WatchListPreferenceTypes.Balances)
            {
                // No saved sort on a balances list: Symbol ascending only; other preference types
                // stay unsorted.
                _watchListGrid.SortDescriptors.Add(new ColumnSortDescriptor
                {
                    Column = _watchListGrid.Columns["Symbol"],
                    SortDirection = ListSortDirection.Ascending
                });
                _watchListGrid.Columns["Symbol"].SortingState = SortingState.Ascending;
            }
        }

        private void InitializeLockedColumns(WatchListPreferenceItem prefItem)
        {
            // At least one column is always frozen: a count of 0 or less gives 1, while 3 gives 3.
            _watchListGrid.FrozenColumnCount = prefItem.LockedColumnCount < 1 ? 1 : prefItem.LockedColumnCount;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Clearing the property raises its change callback with a null new value, which
            // OnGridPreferencesChanged ignores.
            ClearValue(GridPreferencesProperty);
        }
    }
}
