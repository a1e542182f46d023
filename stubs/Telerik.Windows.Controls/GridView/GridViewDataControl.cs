// Stand-in for the outside library Telerik RadControls for WPF: the data grid. It shows its items as rows
// of cells under a header row, sorts the items by its sort descriptors, keeps the selection and the
// current cell, edits cells, moves with the keyboard commands and exports its rows (Export.cs).
namespace Telerik.Windows.Controls
{
    using System.Windows.Controls;

    /// <summary>Base of the data-bound controls.</summary>
    public class DataControl : ItemsControl
    {
    }
}

namespace Telerik.Windows.Controls.GridView
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Telerik.Windows.Controls;
    using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
    using GridViewColumnCollection = Telerik.Windows.Controls.GridViewColumnCollection;
    using Telerik.Windows.Data;

    public partial class GridViewDataControl : DataControl
    {
        public static readonly DependencyProperty AutoGenerateColumnsProperty =
            DependencyProperty.Register("AutoGenerateColumns", typeof(bool), typeof(GridViewDataControl),
                new PropertyMetadata(true, OnAutoGenerateColumnsChanged));

        public static readonly DependencyProperty ShowColumnHeadersProperty =
            DependencyProperty.Register("ShowColumnHeaders", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));

        /// <summary>
        /// Nothing in this stub reads the value, so no column stays in place while scrolling.
        /// RadGridView keeps that many leading columns fixed.
        /// </summary>
        public static readonly DependencyProperty FrozenColumnCountProperty =
            DependencyProperty.Register("FrozenColumnCount", typeof(int), typeof(GridViewDataControl), new PropertyMetadata(0));

        public static readonly DependencyProperty MinColumnWidthProperty =
            DependencyProperty.Register("MinColumnWidth", typeof(double), typeof(GridViewDataControl),
                new PropertyMetadata(20d, OnMinColumnWidthChanged));

        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(GridViewDataControl),
                new PropertyMetadata(SelectionMode.Single, OnSelectionModeChanged));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(GridViewDataControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static readonly DependencyProperty RowStyleSelectorProperty =
            DependencyProperty.Register("RowStyleSelector", typeof(StyleSelector), typeof(GridViewDataControl),
                new PropertyMetadata(null, OnRowStyleSelectorChanged));

        private readonly GridViewColumnCollection _columns = new GridViewColumnCollection();
        private readonly List<GridViewColumn> _displayOrder = new List<GridViewColumn>();
        private readonly HashSet<GridViewColumn> _generatedColumns = new HashSet<GridViewColumn>();
        private readonly SortDescriptorCollection _sortDescriptors = new SortDescriptorCollection();
        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();
        private readonly HashSet<ISortDescriptor> _observedDescriptors = new HashSet<ISortDescriptor>();
        private int _deferSortLevel;
        private bool _isOrderingColumns;
        private bool _isSyncingSelection;
        private bool _dataLoadedPending;
        private object _selectionAnchor;
        private object _currentItem;
        private GridViewColumn _currentColumn;
        private GridViewCell _editingCell;
        private DefaultKeyboardCommandProvider _keyboardCommandProvider;

        static GridViewDataControl()
        {
            // Keyed by its own type, the grid takes no theme style of ItemsControl and keeps its template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewDataControl), new FrameworkPropertyMetadata(typeof(GridViewDataControl)));
            TemplateProperty.OverrideMetadata(typeof(GridViewDataControl), new FrameworkPropertyMetadata(CreateDefaultTemplate()));
            FocusableProperty.OverrideMetadata(typeof(GridViewDataControl), new FrameworkPropertyMetadata(true));
        }

        public GridViewDataControl()
        {
            _columns.CollectionChanged += OnColumnsCollectionChanged;
            _sortDescriptors.CollectionChanged += OnSortDescriptorsCollectionChanged;
            _selectedItems.CollectionChanged += OnSelectedItemsCollectionChanged;
            ((INotifyCollectionChanged)Items).CollectionChanged += OnItemsCollectionChanged;
            AddCommandBindings();
        }

        #region Events

        public static readonly RoutedEvent SortingEvent = RegisterEvent<GridViewSortingEventArgs>("Sorting");

        public static readonly RoutedEvent SortedEvent = RegisterEvent<GridViewSortedEventArgs>("Sorted");

        public static readonly RoutedEvent ColumnWidthChangedEvent = RegisterEvent<ColumnWidthChangedEventArgs>("ColumnWidthChanged");

        public static readonly RoutedEvent CellEditEndedEvent = RegisterEvent<GridViewCellEditEndedEventArgs>("CellEditEnded");

        public static readonly RoutedEvent RowEditEndedEvent = RegisterEvent<GridViewRowEditEndedEventArgs>("RowEditEnded");

        public event EventHandler<GridViewSortingEventArgs> Sorting
        {
            add { AddHandler(SortingEvent, value); }
            remove { RemoveHandler(SortingEvent, value); }
        }

        public event EventHandler<GridViewSortedEventArgs> Sorted
        {
            add { AddHandler(SortedEvent, value); }
            remove { RemoveHandler(SortedEvent, value); }
        }

        public event EventHandler<ColumnWidthChangedEventArgs> ColumnWidthChanged
        {
            add { AddHandler(ColumnWidthChangedEvent, value); }
            remove { RemoveHandler(ColumnWidthChangedEvent, value); }
        }

        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded
        {
            add { AddHandler(CellEditEndedEvent, value); }
            remove { RemoveHandler(CellEditEndedEvent, value); }
        }

        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded
        {
            add { AddHandler(RowEditEndedEvent, value); }
            remove { RemoveHandler(RowEditEndedEvent, value); }
        }

        public event EventHandler<ColumnReorderingEventArgs> ColumnReordering;

        /// <summary>Raised once the grid has taken in a new items source or a reset of its items.</summary>
        public event EventHandler<EventArgs> DataLoaded;

        public event EventHandler<GridViewElementExportingEventArgs> ElementExporting;

        public event EventHandler<RowLoadedEventArgs> RowLoaded;

        public event EventHandler<RowUnloadedEventArgs> RowUnloaded;

        public event EventHandler<SelectionChangeEventArgs> SelectionChanged;

        private static RoutedEvent RegisterEvent<TArgs>(string name) where TArgs : RoutedEventArgs
        {
            // Direct: a grid inside a row of another grid does not pass its events on to the outer grid.
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Direct, typeof(EventHandler<TArgs>), typeof(GridViewDataControl));
        }

        #endregion

        #region Properties

        public GridViewColumnCollection Columns
        {
            get { return _columns; }
        }

        /// <summary>The sort levels of the items, first level first; the items are re-sorted on each change.</summary>
        public SortDescriptorCollection SortDescriptors
        {
            get { return _sortDescriptors; }
        }

        public ObservableCollection<object> SelectedItems
        {
            get { return _selectedItems; }
        }

        public bool AutoGenerateColumns
        {
            get { return (bool)GetValue(AutoGenerateColumnsProperty); }
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }

        public bool ShowColumnHeaders
        {
            get { return (bool)GetValue(ShowColumnHeadersProperty); }
            set { SetValue(ShowColumnHeadersProperty, value); }
        }

        /// <summary>The number of leading columns kept in place while scrolling sideways.</summary>
        public int FrozenColumnCount
        {
            get { return (int)GetValue(FrozenColumnCountProperty); }
            set { SetValue(FrozenColumnCountProperty, value); }
        }

        public double MinColumnWidth
        {
            get { return (double)GetValue(MinColumnWidthProperty); }
            set { SetValue(MinColumnWidthProperty, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public StyleSelector RowStyleSelector
        {
            get { return (StyleSelector)GetValue(RowStyleSelectorProperty); }
            set { SetValue(RowStyleSelectorProperty, value); }
        }

        /// <summary>Gives the commands a key runs; the grid's default provider when none is set.</summary>
        public DefaultKeyboardCommandProvider KeyboardCommandProvider
        {
            get { return _keyboardCommandProvider ?? (_keyboardCommandProvider = new DefaultKeyboardCommandProvider(this)); }
            set { _keyboardCommandProvider = value; }
        }

        /// <summary>The cell of the current item in the current column, while its row is shown; else null.</summary>
        public GridViewCell CurrentCell
        {
            get
            {
                GridViewRow row = GetRowForItem(_currentItem);
                return row == null ? null : row.Cells.OfType<GridViewCell>().FirstOrDefault(cell => cell.Column == _currentColumn);
            }
        }

        /// <summary>The visible columns in display order.</summary>
        internal IList<GridViewColumn> VisibleColumns
        {
            get { return _displayOrder.Where(column => column.IsVisible).ToList(); }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                IEnumerator baseChildren = base.LogicalChildren;
                while (baseChildren != null && baseChildren.MoveNext())
                {
                    children.Add(baseChildren.Current);
                }

                children.AddRange(_columns);
                return children.GetEnumerator();
            }
        }

        #endregion

        #region Public methods

        public GridViewColumn ColumnFromDisplayIndex(int displayIndex)
        {
            return displayIndex >= 0 && displayIndex < _displayOrder.Count ? _displayOrder[displayIndex] : null;
        }

        /// <summary>Holds the re-sorting back until the returned object is disposed, then sorts once.</summary>
        public IDisposable DeferRefresh()
        {
            _deferSortLevel++;
            return new DeferHelper(this);
        }

        /// <summary>Reads the items again and rebuilds the rows.</summary>
        public void Rebind()
        {
            ApplySort();
            Items.Refresh();
            ScheduleDataLoaded();
        }

        public void UnselectAll()
        {
            _selectedItems.Clear();
        }

        /// <summary>Puts the current cell (or the first cell of the selected item) into edit mode.</summary>
        public bool BeginEdit()
        {
            if (_currentItem == null)
            {
                _currentItem = SelectedItem ?? (Items.Count > 0 ? Items[0] : null);
            }

            if (_currentColumn == null)
            {
                _currentColumn = VisibleColumns.FirstOrDefault();
            }

            GridViewCell cell = CurrentCell;
            return cell != null && cell.BeginEdit();
        }

        /// <summary>Leaves edit mode without writing the edited value.</summary>
        public bool CancelEdit()
        {
            return _editingCell != null && _editingCell.EndEdit(GridViewEditAction.Cancel);
        }

        public void ScrollIntoView(object item)
        {
            FrameworkElement row = GetRowForItem(item);
            if (row != null)
            {
                row.BringIntoView();
            }
        }

        public void ScrollIndexIntoView(int index)
        {
            if (index >= 0 && index < Items.Count)
            {
                ScrollIntoView(Items[index]);
            }
        }

        /// <summary>
        /// Scrolls the item's row (and the column's cell) into view after the pending layout and then
        /// hands the row to the callback; the callback gets null when the item has no row.
        /// </summary>
        public void ScrollIntoViewAsync(object item, GridViewColumn column, Action<FrameworkElement> scrollFinishedCallback)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                GridViewRow row = GetRowForItem(item);
                if (row != null)
                {
                    GridViewCellBase cell = row.Cells.FirstOrDefault(c => c.Column == column);
                    ((FrameworkElement)cell ?? row).BringIntoView();
                }

                if (scrollFinishedCallback != null)
                {
                    scrollFinishedCallback(row);
                }
            }));
        }

        #endregion

        #region Rows

        /// <summary>Makes the row of an item; the grid asks CreateItem unless a subclass decides by item.</summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return GetContainerForItemOverride(null);
        }

        protected virtual DependencyObject GetContainerForItemOverride(object item)
        {
            return CreateItem();
        }

        protected virtual DependencyObject CreateItem()
        {
            return new GridViewRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is GridViewRowItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var row = element as GridViewRowItem;
            if (row == null)
            {
                return;
            }

            row.Attach(this, item);
            var dataRow = row as GridViewRow;
            if (dataRow != null)
            {
                StyleSelector selector = RowStyleSelector;
                if (selector != null)
                {
                    Style style = selector.SelectStyle(item, dataRow);
                    if (style != null)
                    {
                        dataRow.Style = style;
                    }
                }

                dataRow.SetIsSelectedFromGrid(_selectedItems.Contains(item));
            }

            var handler = RowLoaded;
            if (handler != null)
            {
                handler(this, new RowLoadedEventArgs(row));
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var row = element as GridViewRowItem;
            if (row != null)
            {
                var handler = RowUnloaded;
                if (handler != null)
                {
                    handler(this, new RowUnloadedEventArgs(row));
                }
            }

            base.ClearContainerForItemOverride(element, item);
        }

        internal GridViewRow GetRowForItem(object item)
        {
            if (item == null)
            {
                return null;
            }

            return (item as GridViewRow) ?? ItemContainerGenerator.ContainerFromItem(item) as GridViewRow;
        }

        internal IEnumerable<GridViewRowItem> RealizedRows
        {
            get
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    var row = ItemContainerGenerator.ContainerFromIndex(i) as GridViewRowItem;
                    if (row != null)
                    {
                        yield return row;
                    }
                }
            }
        }

        private static ControlTemplate CreateDefaultTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));

            var scrollViewer = new FrameworkElementFactory(typeof(GridViewScrollViewer), "PART_ItemsScrollViewer");
            scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);

            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.SetValue(DockPanel.LastChildFillProperty, true);

            var headerRow = new FrameworkElementFactory(typeof(GridViewHeaderRow), "PART_HeaderRow");
            headerRow.SetValue(DockPanel.DockProperty, Dock.Top);
            headerRow.SetBinding(VisibilityProperty, new Binding("ShowColumnHeaders")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });

            panel.AppendChild(headerRow);
            panel.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            scrollViewer.AppendChild(panel);
            border.AppendChild(scrollViewer);

            var template = new ControlTemplate(typeof(GridViewDataControl)) { VisualTree = border };
            template.Seal();
            return template;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var headerRow = GetTemplateChild("PART_HeaderRow") as GridViewHeaderRow;
            if (headerRow != null)
            {
                headerRow.Attach(this, null);
            }
        }

        #endregion

        #region Columns

        private void OnColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _isOrderingColumns = true;
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    foreach (var column in _displayOrder.Where(column => !_columns.Contains(column)).ToList())
                    {
                        DetachColumn(column);
                    }
                }

                if (e.OldItems != null)
                {
                    foreach (GridViewColumn column in e.OldItems)
                    {
                        if (!_columns.Contains(column))
                        {
                            DetachColumn(column);
                        }
                    }
                }

                var added = e.Action == NotifyCollectionChangedAction.Reset
                    ? _columns.Where(column => !_displayOrder.Contains(column)).ToList()
                    : (e.NewItems ?? new List<GridViewColumn>()).Cast<GridViewColumn>().ToList();
                foreach (GridViewColumn column in added)
                {
                    if (_displayOrder.Contains(column))
                    {
                        continue;
                    }

                    column.DataControl = this;
                    AddLogicalChild(column);
                    int index = column.DisplayIndex;
                    _displayOrder.Insert(index >= 0 && index <= _displayOrder.Count ? index : _displayOrder.Count, column);
                    column.UpdateActualWidth();
                }

                RenumberColumns();
            }
            finally
            {
                _isOrderingColumns = false;
            }

            OnColumnsLayoutChanged();
        }

        private void DetachColumn(GridViewColumn column)
        {
            _displayOrder.Remove(column);
            _generatedColumns.Remove(column);
            RemoveLogicalChild(column);
            column.DataControl = null;
            column.DisplayIndex = -1;
        }

        private void RenumberColumns()
        {
            for (int i = 0; i < _displayOrder.Count; i++)
            {
                _displayOrder[i].DisplayIndex = i;
            }
        }

        /// <summary>A column's DisplayIndex set from outside moves it there; the columns between shift over.</summary>
        internal void OnColumnDisplayIndexChanged(GridViewColumn column, int oldIndex, int newIndex)
        {
            if (_isOrderingColumns || !_displayOrder.Contains(column))
            {
                return;
            }

            _isOrderingColumns = true;
            try
            {
                _displayOrder.Remove(column);
                _displayOrder.Insert(Math.Max(0, Math.Min(newIndex, _displayOrder.Count)), column);
                RenumberColumns();
            }
            finally
            {
                _isOrderingColumns = false;
            }

            OnColumnsLayoutChanged();
        }

        /// <summary>A header dragged onto another: ColumnReordering may cancel the move.</summary>
        internal void ReorderColumn(GridViewColumn column, int newDisplayIndex)
        {
            var args = new ColumnReorderingEventArgs(column, newDisplayIndex);
            var handler = ColumnReordering;
            if (handler != null)
            {
                handler(this, args);
            }

            if (!args.Cancel)
            {
                column.DisplayIndex = newDisplayIndex;
            }
        }

        /// <summary>The user has dragged a header's edge to a new width.</summary>
        internal void OnColumnWidthChanged(GridViewColumn column)
        {
            RaiseEvent(new ColumnWidthChangedEventArgs(column));
        }

        /// <summary>Columns added, removed, moved, shown, hidden or rebound: the header and the rows rebuild their cells.</summary>
        internal void OnColumnsLayoutChanged()
        {
            var headerRow = GetTemplateChild("PART_HeaderRow") as GridViewHeaderRow;
            if (headerRow != null)
            {
                headerRow.BuildCells();
            }

            foreach (var row in RealizedRows)
            {
                row.BuildCells();
            }
        }

        private static void OnMinColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            foreach (var column in ((GridViewDataControl)d)._columns)
            {
                column.UpdateActualWidth();
            }
        }

        private static void OnAutoGenerateColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridViewDataControl)d).GenerateColumns();
        }

        /// <summary>With AutoGenerateColumns, one bound column per property of the items replaces the generated ones.</summary>
        private void GenerateColumns()
        {
            foreach (var column in _generatedColumns.ToList())
            {
                _columns.Remove(column);
            }

            _generatedColumns.Clear();
            var properties = ((IItemProperties)Items).ItemProperties;
            if (!AutoGenerateColumns || ItemsSource == null || properties == null)
            {
                return;
            }

            foreach (ItemPropertyInfo property in properties)
            {
                if (_columns[property.Name] != null)
                {
                    continue;
                }

                var column = new GridViewDataColumn
                {
                    UniqueName = property.Name,
                    Header = property.Name,
                    DataMemberBinding = new Binding(property.Name)
                };
                _generatedColumns.Add(column);
                _columns.Add(column);
            }
        }

        #endregion

        #region Sorting

        /// <summary>
        /// A header click: the column's next sorting state (None, Ascending, Descending, None) goes to
        /// Sorting; unless cancelled the column becomes the only sort level, or with Shift one more, and
        /// Sorted follows.
        /// </summary>
        internal void SortByColumn(GridViewColumn column)
        {
            SortingState oldState = column.SortingState;
            SortingState newState = oldState == SortingState.None
                ? SortingState.Ascending
                : oldState == SortingState.Ascending ? SortingState.Descending : SortingState.None;
            bool multiple = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            var args = new GridViewSortingEventArgs(column, oldState, newState, multiple);
            RaiseEvent(args);

            if (args.Cancel)
            {
                return;
            }

            using (DeferRefresh())
            {
                if (!multiple)
                {
                    foreach (var other in _columns.Where(other => other != column))
                    {
                        other.SortingState = SortingState.None;
                    }

                    _sortDescriptors.Clear();
                }
                else
                {
                    foreach (var existing in _sortDescriptors.OfType<ColumnSortDescriptor>().Where(d => d.Column == column).ToList())
                    {
                        _sortDescriptors.Remove(existing);
                    }
                }

                column.SortingState = args.NewSortingState;
                if (args.NewSortingState != SortingState.None)
                {
                    _sortDescriptors.Add(new ColumnSortDescriptor
                    {
                        Column = column,
                        SortDirection = args.NewSortingState == SortingState.Ascending
                            ? ListSortDirection.Ascending
                            : ListSortDirection.Descending
                    });
                }
            }

            RaiseEvent(new GridViewSortedEventArgs(column));
        }

        private void OnSortDescriptorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Descriptors are watched so that a change of direction re-sorts too.
            foreach (var descriptor in _observedDescriptors.Where(d => !_sortDescriptors.Contains(d)).ToList())
            {
                descriptor.PropertyChanged -= OnSortDescriptorPropertyChanged;
                _observedDescriptors.Remove(descriptor);
            }

            foreach (var descriptor in _sortDescriptors.Where(d => d != null && !_observedDescriptors.Contains(d)))
            {
                descriptor.PropertyChanged += OnSortDescriptorPropertyChanged;
                _observedDescriptors.Add(descriptor);
            }

            ApplySort();
        }

        private void OnSortDescriptorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplySort();
        }

        /// <summary>Sorts the items by the descriptors, level by level; a descriptor with no member path is passed over.</summary>
        private void ApplySort()
        {
            if (_deferSortLevel > 0)
            {
                return;
            }

            var descriptions = new List<SortDescription>();
            foreach (var descriptor in _sortDescriptors)
            {
                string path = null;
                var columnDescriptor = descriptor as ColumnSortDescriptor;
                if (columnDescriptor != null && columnDescriptor.Column != null)
                {
                    path = columnDescriptor.Column.GetSortMemberPath();
                }

                var memberDescriptor = descriptor as SortDescriptor;
                if (memberDescriptor != null)
                {
                    path = memberDescriptor.Member;
                }

                if (!string.IsNullOrEmpty(path))
                {
                    descriptions.Add(new SortDescription(path, descriptor.SortDirection));
                }
            }

            if (!Items.CanSort || (Items.SortDescriptions.Count == 0 && descriptions.Count == 0))
            {
                return;
            }

            using (Items.DeferRefresh())
            {
                Items.SortDescriptions.Clear();
                foreach (var description in descriptions)
                {
                    Items.SortDescriptions.Add(description);
                }
            }
        }

        private sealed class DeferHelper : IDisposable
        {
            private GridViewDataControl _grid;

            public DeferHelper(GridViewDataControl grid)
            {
                _grid = grid;
            }

            public void Dispose()
            {
                if (_grid != null)
                {
                    _grid._deferSortLevel--;
                    _grid.ApplySort();
                    _grid = null;
                }
            }
        }

        #endregion

        #region Items

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            _selectedItems.Clear();
            _currentItem = null;
            GenerateColumns();
            ApplySort();
            ScheduleDataLoaded();
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var item in _selectedItems.Where(item => !Items.Contains(item)).ToList())
                {
                    _selectedItems.Remove(item);
                }

                ScheduleDataLoaded();
            }
            else if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.Cast<object>().Where(item => !Items.Contains(item)))
                {
                    _selectedItems.Remove(item);
                }
            }
        }

        private void ScheduleDataLoaded()
        {
            if (_dataLoadedPending)
            {
                return;
            }

            _dataLoadedPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                _dataLoadedPending = false;
                var handler = DataLoaded;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }));
        }

        private static void OnRowStyleSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridViewDataControl)d).Items.Refresh();
        }

        #endregion

        #region Selection

        private void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IList<object> added = e.NewItems != null ? e.NewItems.Cast<object>().ToList() : new List<object>();
            IList<object> removed = e.OldItems != null ? e.OldItems.Cast<object>().ToList() : new List<object>();

            _isSyncingSelection = true;
            try
            {
                foreach (var row in RealizedRows.OfType<GridViewRow>())
                {
                    row.SetIsSelectedFromGrid(_selectedItems.Contains(row.Item));
                }

                SetCurrentValue(SelectedItemProperty, _selectedItems.Count > 0 ? _selectedItems[0] : null);
            }
            finally
            {
                _isSyncingSelection = false;
            }

            var handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, new SelectionChangeEventArgs(added, removed));
            }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridViewDataControl)d;
            if (grid._isSyncingSelection)
            {
                return;
            }

            if (e.NewValue == null)
            {
                grid._selectedItems.Clear();
            }
            else if (!grid._selectedItems.Contains(e.NewValue))
            {
                grid.SelectOnly(e.NewValue);
            }

            grid._selectionAnchor = e.NewValue;
        }

        private static void OnSelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridViewDataControl)d;
            if ((SelectionMode)e.NewValue == SelectionMode.Single && grid._selectedItems.Count > 1)
            {
                grid.SelectOnly(grid._selectedItems[0]);
            }
        }

        private void SelectOnly(object item)
        {
            foreach (var other in _selectedItems.Where(other => !Equals(other, item)).ToList())
            {
                _selectedItems.Remove(other);
            }

            if (!_selectedItems.Contains(item))
            {
                _selectedItems.Add(item);
            }
        }

        /// <summary>A row's IsSelected set from outside (code or binding) selects or unselects its item.</summary>
        internal void OnRowIsSelectedChanged(GridViewRow row, bool isSelected)
        {
            if (_isSyncingSelection || row.Item == null)
            {
                return;
            }

            if (isSelected)
            {
                if (SelectionMode == SelectionMode.Single)
                {
                    SelectOnly(row.Item);
                }
                else if (!_selectedItems.Contains(row.Item))
                {
                    _selectedItems.Add(row.Item);
                }
            }
            else
            {
                _selectedItems.Remove(row.Item);
            }
        }

        /// <summary>A click on a row: Control toggles it, Shift selects the range from the last click, else it alone is selected.</summary>
        internal void OnRowClicked(GridViewRow row)
        {
            object item = row.Item;
            ModifierKeys modifiers = Keyboard.Modifiers;
            if (SelectionMode != SelectionMode.Single && (modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (_selectedItems.Contains(item))
                {
                    _selectedItems.Remove(item);
                }
                else
                {
                    _selectedItems.Add(item);
                }

                _selectionAnchor = item;
            }
            else if (SelectionMode != SelectionMode.Single && (modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && _selectionAnchor != null)
            {
                int from = Items.IndexOf(_selectionAnchor);
                int to = Items.IndexOf(item);
                if (from < 0)
                {
                    from = to;
                }

                var range = new List<object>();
                for (int i = Math.Min(from, to); i <= Math.Max(from, to); i++)
                {
                    range.Add(Items[i]);
                }

                foreach (var other in _selectedItems.Where(other => !range.Contains(other)).ToList())
                {
                    _selectedItems.Remove(other);
                }

                foreach (var rangeItem in range.Where(rangeItem => !_selectedItems.Contains(rangeItem)))
                {
                    _selectedItems.Add(rangeItem);
                }
            }
            else
            {
                SelectOnly(item);
                _selectionAnchor = item;
            }

            _currentItem = item;
        }

        /// <summary>A click on a cell makes it the current cell; a click on another cell commits an edit in progress.</summary>
        internal void OnCellClicked(GridViewCell cell)
        {
            if (_editingCell != null && _editingCell != cell)
            {
                _editingCell.EndEdit(GridViewEditAction.Commit);
            }

            _currentColumn = cell.Column;
        }

        #endregion

        #region Editing

        internal void OnCellEditBegun(GridViewCell cell)
        {
            if (_editingCell != null && _editingCell != cell)
            {
                _editingCell.EndEdit(GridViewEditAction.Commit);
            }

            _editingCell = cell;
            _currentColumn = cell.Column;
            _currentItem = cell.ParentRow != null ? cell.ParentRow.Item : _currentItem;
        }

        internal void OnCellEditEnded(GridViewCell cell, GridViewEditAction action)
        {
            if (_editingCell == cell)
            {
                _editingCell = null;
            }

            RaiseEvent(new GridViewCellEditEndedEventArgs(cell, action));
            // This stub raises RowEditEnded after every single cell edit. RadGridView raises it
            // only when the row's edit ends, which can span several cell edits.
            RaiseEvent(new GridViewRowEditEndedEventArgs(action));
        }

        #endregion

        #region Keyboard

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }

            var commands = KeyboardCommandProvider.ProvideCommandsForKey(e.Key == Key.System ? e.SystemKey : e.Key).ToList();
            foreach (var command in commands)
            {
                var routedCommand = command as RoutedCommand;
                if (routedCommand != null)
                {
                    routedCommand.Execute(null, this);
                }
                else if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }

            e.Handled = commands.Count > 0;
        }

        private void AddCommandBindings()
        {
            AddMove(RadGridViewCommands.MoveUp, 0, -1);
            AddMove(RadGridViewCommands.MoveDown, 0, 1);
            AddMove(RadGridViewCommands.MoveLeft, -1, 0);
            AddMove(RadGridViewCommands.MoveRight, 1, 0);
            AddMove(RadGridViewCommands.MoveTop, 0, int.MinValue);
            AddMove(RadGridViewCommands.MoveBottom, 0, int.MaxValue);
            AddMove(RadGridViewCommands.MoveHome, int.MinValue, 0);
            AddMove(RadGridViewCommands.MoveEnd, int.MaxValue, 0);
            CommandBindings.Add(new CommandBinding(RadGridViewCommands.MoveNext, (s, e) => MoveNextCell(1)));
            CommandBindings.Add(new CommandBinding(RadGridViewCommands.MovePrevious, (s, e) => MoveNextCell(-1)));
            CommandBindings.Add(new CommandBinding(RadGridViewCommands.SelectCurrentUnit, (s, e) =>
            {
                if (_currentItem != null)
                {
                    SelectOnly(_currentItem);
                    _selectionAnchor = _currentItem;
                }
            }));
            CommandBindings.Add(new CommandBinding(RadGridViewCommands.BeginEdit, (s, e) => BeginEdit()));
        }

        private void AddMove(ICommand command, int columnStep, int rowStep)
        {
            CommandBindings.Add(new CommandBinding(command, (s, e) => MoveCurrent(columnStep, rowStep)));
        }

        /// <summary>
        /// Moves the current cell by columns and rows (int.MinValue/MaxValue: to the first/last), commits
        /// an edit in progress and brings the new cell into view and focus.
        /// </summary>
        private void MoveCurrent(int columnStep, int rowStep)
        {
            if (_editingCell != null)
            {
                _editingCell.EndEdit(GridViewEditAction.Commit);
            }

            IList<GridViewColumn> columns = VisibleColumns;
            if (Items.Count == 0 || columns.Count == 0)
            {
                return;
            }

            int row = _currentItem == null ? 0 : Math.Max(0, Items.IndexOf(_currentItem));
            int column = _currentColumn == null ? 0 : Math.Max(0, columns.IndexOf(_currentColumn));
            row = Step(row, rowStep, Items.Count);
            column = Step(column, columnStep, columns.Count);
            SetCurrent(Items[row], columns[column]);
        }

        private void MoveNextCell(int step)
        {
            IList<GridViewColumn> columns = VisibleColumns;
            if (Items.Count == 0 || columns.Count == 0)
            {
                return;
            }

            int row = _currentItem == null ? 0 : Math.Max(0, Items.IndexOf(_currentItem));
            int column = _currentColumn == null ? 0 : Math.Max(0, columns.IndexOf(_currentColumn));
            int position = row * columns.Count + column + step;
            position = Math.Max(0, Math.Min(position, Items.Count * columns.Count - 1));
            if (_editingCell != null)
            {
                _editingCell.EndEdit(GridViewEditAction.Commit);
            }

            SetCurrent(Items[position / columns.Count], columns[position % columns.Count]);
        }

        private static int Step(int index, int step, int count)
        {
            if (step == int.MinValue)
            {
                return 0;
            }

            if (step == int.MaxValue)
            {
                return count - 1;
            }

            return Math.Max(0, Math.Min(count - 1, index + step));
        }

        private void SetCurrent(object item, GridViewColumn column)
        {
            _currentItem = item;
            _currentColumn = column;
            ScrollIntoView(item);
            GridViewCell cell = CurrentCell;
            if (cell != null)
            {
                cell.Focus();
            }
        }

        #endregion
    }
}
