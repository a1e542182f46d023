// Stand-in for the outside library Telerik RadControls for WPF: the grid's columns and their collection.
namespace Telerik.Windows.Controls
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using Telerik.Windows.Controls.GridView;

    /// <summary>
    /// A column of a grid: its header, width, visibility, place among the columns (DisplayIndex) and
    /// the sort arrow it shows. Changes are passed on to the grid that holds it.
    /// </summary>
    public class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty UniqueNameProperty =
            DependencyProperty.Register("UniqueName", typeof(string), typeof(GridViewColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(GridViewColumn),
                new PropertyMetadata(null, OnColumnLayoutChanged));

        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(GridViewLength), typeof(GridViewColumn),
                new PropertyMetadata(GridViewLength.Auto, OnWidthChanged));

        private static readonly DependencyPropertyKey ActualWidthPropertyKey =
            DependencyProperty.RegisterReadOnly("ActualWidth", typeof(double), typeof(GridViewColumn), new PropertyMetadata(0d));

        public static readonly DependencyProperty ActualWidthProperty = ActualWidthPropertyKey.DependencyProperty;

        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(GridViewColumn),
                new PropertyMetadata(true, OnColumnLayoutChanged));

        public static readonly DependencyProperty DisplayIndexProperty =
            DependencyProperty.Register("DisplayIndex", typeof(int), typeof(GridViewColumn),
                new PropertyMetadata(-1, OnDisplayIndexChanged));

        public static readonly DependencyProperty SortingStateProperty =
            DependencyProperty.Register("SortingState", typeof(SortingState), typeof(GridViewColumn),
                new PropertyMetadata(SortingState.None));

        public static readonly DependencyProperty IsResizableProperty =
            DependencyProperty.Register("IsResizable", typeof(bool), typeof(GridViewColumn), new PropertyMetadata(true));

        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.Register("CellTemplate", typeof(DataTemplate), typeof(GridViewColumn),
                new PropertyMetadata(null, OnColumnLayoutChanged));

        private double _measuredWidth;

        public virtual string UniqueName
        {
            get { return (string)GetValue(UniqueNameProperty); }
            set { SetValue(UniqueNameProperty, value); }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public GridViewLength Width
        {
            get { return (GridViewLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        /// <summary>The width the column takes on screen: the pixels it is set to, else its measured width.</summary>
        public double ActualWidth
        {
            get { return (double)GetValue(ActualWidthProperty); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public int DisplayIndex
        {
            get { return (int)GetValue(DisplayIndexProperty); }
            set { SetValue(DisplayIndexProperty, value); }
        }

        public SortingState SortingState
        {
            get { return (SortingState)GetValue(SortingStateProperty); }
            set { SetValue(SortingStateProperty, value); }
        }

        /// <summary>Whether the user may drag the header's edge to change the width.</summary>
        public bool IsResizable
        {
            get { return (bool)GetValue(IsResizableProperty); }
            set { SetValue(IsResizableProperty, value); }
        }

        public DataTemplate CellTemplate
        {
            get { return (DataTemplate)GetValue(CellTemplateProperty); }
            set { SetValue(CellTemplateProperty, value); }
        }

        /// <summary>The grid the column belongs to, or null.</summary>
        public GridViewDataControl DataControl { get; internal set; }

        /// <summary>The property path the column sorts its grid's items by, or null when it cannot sort.</summary>
        internal virtual string GetSortMemberPath()
        {
            return null;
        }

        /// <summary>The value the column shows for an item (what its cells hold and export writes).</summary>
        internal virtual object GetValueForItem(object item)
        {
            return null;
        }

        /// <summary>
        /// Called by the header cell after layout: a column whose width is not fixed takes the widest
        /// measured header or cell as its actual width.
        /// </summary>
        internal void ReportMeasuredWidth(double width)
        {
            if (width > _measuredWidth)
            {
                _measuredWidth = width;
                UpdateActualWidth();
            }
        }

        internal void UpdateActualWidth()
        {
            GridViewLength width = Width;
            double actual = width.IsAbsolute ? width.Value : _measuredWidth;
            if (DataControl != null)
            {
                actual = System.Math.Max(actual, DataControl.MinColumnWidth);
            }

            SetValue(ActualWidthPropertyKey, actual);
        }

        private static void OnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (GridViewColumn)d;
            column._measuredWidth = 0d;
            column.UpdateActualWidth();

            // Cells hold a fixed width only for a fixed-width column, so a change of kind rebuilds them.
            if (column.DataControl != null && ((GridViewLength)e.OldValue).IsAbsolute != ((GridViewLength)e.NewValue).IsAbsolute)
            {
                column.DataControl.OnColumnsLayoutChanged();
            }
        }

        private static void OnColumnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (GridViewColumn)d;
            if (column.DataControl != null)
            {
                column.DataControl.OnColumnsLayoutChanged();
            }
        }

        private static void OnDisplayIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (GridViewColumn)d;
            if (column.DataControl != null)
            {
                column.DataControl.OnColumnDisplayIndexChanged(column, (int)e.OldValue, (int)e.NewValue);
            }
        }
    }

    /// <summary>A column that shows a property of the items, through DataMemberBinding.</summary>
    public class GridViewBoundColumnBase : GridViewColumn
    {
        public static readonly DependencyProperty CellEditTemplateProperty =
            DependencyProperty.Register("CellEditTemplate", typeof(DataTemplate), typeof(GridViewBoundColumnBase), new PropertyMetadata(null));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GridViewBoundColumnBase), new PropertyMetadata(false));

        private Binding _dataMemberBinding;

        /// <summary>The binding, relative to the row's item, of the value the column shows, sorts by and exports.</summary>
        public Binding DataMemberBinding
        {
            get { return _dataMemberBinding; }
            set
            {
                _dataMemberBinding = value;
                if (DataControl != null)
                {
                    DataControl.OnColumnsLayoutChanged();
                }
            }
        }

        public DataTemplate CellEditTemplate
        {
            get { return (DataTemplate)GetValue(CellEditTemplateProperty); }
            set { SetValue(CellEditTemplateProperty, value); }
        }

        /// <summary>A read-only column's cells do not go into edit mode.</summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>Without a name of its own, a bound column is known by its binding path.</summary>
        public override string UniqueName
        {
            get
            {
                string name = base.UniqueName;
                if (string.IsNullOrEmpty(name) && _dataMemberBinding != null && _dataMemberBinding.Path != null)
                {
                    name = _dataMemberBinding.Path.Path;
                }

                return name;
            }
            set { base.UniqueName = value; }
        }

        internal override string GetSortMemberPath()
        {
            return _dataMemberBinding != null && _dataMemberBinding.Path != null ? _dataMemberBinding.Path.Path : null;
        }

        internal override object GetValueForItem(object item)
        {
            return BindingEvaluator.Evaluate(_dataMemberBinding, item);
        }
    }

    public class GridViewDataColumn : GridViewBoundColumnBase
    {
    }

    /// <summary>The columns of a grid, in the order they were added; also found by UniqueName.</summary>
    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        /// <summary>The column with this UniqueName, or null.</summary>
        public GridViewColumn this[string uniqueName]
        {
            get { return this.FirstOrDefault(column => column.UniqueName == uniqueName); }
        }

        public void AddRange(IEnumerable<GridViewColumn> columns)
        {
            foreach (var column in columns.ToList())
            {
                Add(column);
            }
        }
    }
}
