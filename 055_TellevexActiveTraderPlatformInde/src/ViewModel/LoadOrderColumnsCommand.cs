/*
 * Applies the user's order-grid preferences to one RadGridView and keeps the grid in sync with
 * them: which columns are visible, their order and widths, the sort, and the frozen column count.
 * Execute binds the first grid passed in and runs the full layout once. After that,
 * PropertyChanged events from the preferences object re-apply only the part whose property
 * changed. Each importer gets its own instance, which holds its grid until Dispose, and Dispose
 * also unhooks the preferences event.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;

    [Export(typeof(ILoadOrderColumnsCommand))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoadOrderColumnsCommand : BaseCommand, ILoadOrderColumnsCommand
    {
        private IOrdersPreferences _preferences;
        private RadGridView _grid;
        /// <summary>
        /// Column count stored at the last forced rebind; it starts at 0, so the first preference
        /// change after the initial layout is compared against 0.
        /// </summary>
        private int _previousColumnsCount;
        /// <summary>
        /// Set only after the first full layout, so the initial InitializeColumns call never resets
        /// ItemsSource.
        /// </summary>
        private bool _initialized;

        [ImportingConstructor]
        public LoadOrderColumnsCommand([Import]IOrdersPreferences ordersPreferences)
        {
            this._preferences = ordersPreferences;
            this._preferences.PropertyChanged += this.OnPreferences_PropertyChanged;
        }

        private void OnPreferences_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events that arrive before Execute has bound a grid are ignored; the grid picks up
            // the current preferences when it is bound.
            if (this._grid == null)
            {
                return;
            }

            if (e.PropertyName == "OrderColumns")
            {
                this.InitializeColumns(this._grid);
            }
            else if (e.PropertyName == "OrderSettings")
            {
                this.InitializeLockedColumns(this._grid);
            }
            else if (e.PropertyName == "OrderSortedBy")
            {
                this.InitializeSort(this._grid);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return this._preferences != null;
        }

        public override void Execute(object parameter)
        {
            // Only the first RadGridView is kept; later calls, and parameters of any other type,
            // do nothing.
            if (this._grid == null && parameter is RadGridView)
            {
                this._grid = parameter as RadGridView;
                this.RebindColumns(this._grid);
            }
        }

        private void RebindColumns(RadGridView ordersGrid)
        {
            if (ordersGrid == null)
            {
                return;
            }

            this.InitializeColumns(ordersGrid);

            this.InitializeSort(ordersGrid);

            // _initialized is set only after all three steps, so this first layout does not
            // trigger the ItemsSource reset in InitializeColumns.
            this.InitializeLockedColumns(ordersGrid);

            this._initialized = true;
        }

        private void InitializeColumns(RadGridView ordersGrid)
        {
            if (ordersGrid != null)
            {
                int i = 0;
                foreach (GridViewColumn col in ordersGrid.Columns)
                {
                    // Every column is hidden first, so any column not listed in the preferences
                    // stays hidden.
                    col.IsVisible = false;
                }

                foreach (OrdersColumnPreference colPref in this._preferences.OrderColumns)
                {
                    var col = ordersGrid.Columns[colPref.ColumnID];
                    if (col != null)
                    {
                        // A width of zero or less keeps the column's current width.
                        if (colPref.ColumnWidth > 0.0)
                        {
                            col.Width = new GridViewLength(colPref.ColumnWidth);
                        }

                        // i advances only for columns that exist, so display indices stay
                        // contiguous: preferences [A, missing, B] give A index 0 and B index 1.
                        col.DisplayIndex = i++;
                        col.IsVisible = true;
                    }
                }

                //http://www.telerik.com/forums/-raddatagrid-columns-not-rerendering-when-changing-visibility-bug
                if (this._initialized && this._previousColumnsCount != this._preferences.OrderColumns.Count)
                {
                    // Resetting ItemsSource makes the grid re-render after visibility changes. It
                    // runs only when the number of preferred columns differs from the last rebind.
                    // For example, after an initial layout of 5 columns the stored count is still
                    // 0, so the next change to 5 columns rebinds and stores 5, and a later change
                    // that keeps 5 columns does not rebind.
                    var itemsSource = ordersGrid.ItemsSource;
                    ordersGrid.ItemsSource = null;
                    ordersGrid.ItemsSource = itemsSource;
                    this._previousColumnsCount = this._preferences.OrderColumns.Count;
                }
            }
        }

        private void InitializeSort(RadGridView gvOrdersAlerts)
        {
            //Don't call .Clear() if there are no sort descriptors
            if (gvOrdersAlerts.SortDescriptors != null && gvOrdersAlerts.SortDescriptors.Count > 0)
            {
                gvOrdersAlerts.SortDescriptors.Clear();
            }

            // All sort indicators are cleared before the preferences are re-added, so columns
            // dropped from the sort preferences lose their header state.
            foreach (GridViewColumn column in gvOrdersAlerts.Columns)
            {
                column.SortingState = Telerik.Windows.Controls.SortingState.None;
            }

            foreach (OrdersSortedColumnPreference sort in _preferences.OrderSortedBy)
            {
                // Each sort preference is matched to a column by UniqueName; entries with no
                // matching column are skipped.
                ColumnSortDescriptor descriptor = new ColumnSortDescriptor
                {
                    Column = gvOrdersAlerts.Columns.AsEnumerable().Where(column => column.UniqueName.Equals(sort.ColumnID)).FirstOrDefault(),
                    SortDirection = sort.SortOrder
                };

                if (descriptor.Column != null)
                {
                    gvOrdersAlerts.SortDescriptors.Add(descriptor);
                    // The header's SortingState is set explicitly to match the descriptor's
                    // direction.
                    descriptor.Column.SortingState = descriptor.SortDirection == ListSortDirection.Ascending ? Telerik.Windows.Controls.SortingState.Ascending : Telerik.Windows.Controls.SortingState.Descending;
                }
            }
        }

        private void InitializeLockedColumns(RadGridView gvOrdersAlerts)
        {
            // The frozen count is clamped to at least 1: a preference of 0 or -2 freezes one
            // column, and 3 freezes three.
            gvOrdersAlerts.FrozenColumnCount = this._preferences.OrderSettings.LockedColumnCount < 1 ? 1 : this._preferences.OrderSettings.LockedColumnCount;
        }

        public void Dispose()
        {
            if (this._preferences != null)
            {
                // Unhooking the handler stops the preferences object's event from holding a
                // reference to this command, and through it the grid, after disposal.
                this._preferences.PropertyChanged -= this.OnPreferences_PropertyChanged;
                this._preferences = null;
            }

            this._grid = null;
        }
    }
}
