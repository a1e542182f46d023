// Stand-in for the outside library Telerik RadControls for WPF: the grid's rows and the panels that hold
// their cells.
namespace Telerik.Windows.Controls.GridView
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Telerik.Windows.Data;

    /// <summary>
    /// A row of a grid: one cell per visible column, in display order, shown by the DataCellsPresenter
    /// of its template (PART_DataCellsPresenter).
    /// </summary>
    public abstract class GridViewRowItem : Control
    {
        private readonly ObservableCollection<GridViewCellBase> _cells = new ObservableCollection<GridViewCellBase>();

        static GridViewRowItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GridViewRowItem), new FrameworkPropertyMetadata(typeof(GridViewRowItem)));
        }

        /// <summary>The cells of the row, first visible column first.</summary>
        public ObservableCollection<GridViewCellBase> Cells
        {
            get { return _cells; }
        }

        /// <summary>The grid the row belongs to.</summary>
        public GridViewDataControl GridViewDataControl { get; private set; }

        /// <summary>The item the row shows.</summary>
        public object Item { get; private set; }

        internal void Attach(GridViewDataControl grid, object item)
        {
            GridViewDataControl = grid;
            Item = item;
            BuildCells();
        }

        /// <summary>Makes the cells again for the grid's visible columns.</summary>
        internal void BuildCells()
        {
            _cells.Clear();
            if (GridViewDataControl == null)
            {
                return;
            }

            foreach (var column in GridViewDataControl.VisibleColumns)
            {
                GridViewCellBase cell = CreateCell();
                cell.Attach(this, column);
                _cells.Add(cell);
            }
        }

        internal abstract GridViewCellBase CreateCell();

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var presenter = GetTemplateChild("PART_DataCellsPresenter") as DataCellsPresenter;
            if (presenter != null)
            {
                presenter.ItemsSource = _cells;
            }
        }

        internal static ControlTemplate CreateRowTemplate(System.Type rowType)
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(DataCellsPresenter), "PART_DataCellsPresenter"));
            var template = new ControlTemplate(rowType) { VisualTree = border };
            template.Seal();
            return template;
        }
    }

    /// <summary>
    /// A data row. IsSelected follows the grid's SelectedItems both ways; a click selects through the
    /// grid (Control and Shift as usual).
    /// </summary>
    public class GridViewRow : GridViewRowItem
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(GridViewRow),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSelectedChanged));

        public static readonly DependencyProperty DetailsVisibilityProperty =
            DependencyProperty.Register("DetailsVisibility", typeof(Visibility), typeof(GridViewRow), new PropertyMetadata(Visibility.Collapsed));

        private bool _isSettingFromGrid;

        static GridViewRow()
        {
            TemplateProperty.OverrideMetadata(typeof(GridViewRow), new FrameworkPropertyMetadata(CreateRowTemplate(typeof(GridViewRow))));
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public Visibility DetailsVisibility
        {
            get { return (Visibility)GetValue(DetailsVisibilityProperty); }
            set { SetValue(DetailsVisibilityProperty, value); }
        }

        internal override GridViewCellBase CreateCell()
        {
            return new GridViewCell();
        }

        internal void SetIsSelectedFromGrid(bool isSelected)
        {
            _isSettingFromGrid = true;
            try
            {
                SetCurrentValue(IsSelectedProperty, isSelected);
            }
            finally
            {
                _isSettingFromGrid = false;
            }
        }

        /// <summary>Seen on the way down, so that a click on a control inside a cell selects the row too.</summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var source = e.OriginalSource as DependencyObject;
            GridViewRow clickedRow = source as GridViewRow ?? (source == null ? null : source.ParentOfType<GridViewRow>());
            if (GridViewDataControl != null && clickedRow == this)
            {
                GridViewDataControl.OnRowClicked(this);
            }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var row = (GridViewRow)d;
            if (!row._isSettingFromGrid && row.GridViewDataControl != null)
            {
                row.GridViewDataControl.OnRowIsSelectedChanged(row, (bool)e.NewValue);
            }
        }
    }

    /// <summary>The row of a group of a grouped grid.</summary>
    public class GridViewGroupRow : GridViewRowItem
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(GridViewGroupRow), new PropertyMetadata(true));

        static GridViewGroupRow()
        {
            TemplateProperty.OverrideMetadata(typeof(GridViewGroupRow), new FrameworkPropertyMetadata(CreateRowTemplate(typeof(GridViewGroupRow))));
        }

        /// <summary>The group the row stands for (its item).</summary>
        public IGroup Group
        {
            get { return Item as IGroup; }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        internal override GridViewCellBase CreateCell()
        {
            return new GridViewCell();
        }
    }

    /// <summary>The header row: one header cell per visible column.</summary>
    public class GridViewHeaderRow : GridViewRowItem
    {
        static GridViewHeaderRow()
        {
            TemplateProperty.OverrideMetadata(typeof(GridViewHeaderRow), new FrameworkPropertyMetadata(CreateRowTemplate(typeof(GridViewHeaderRow))));
        }

        internal override GridViewCellBase CreateCell()
        {
            return new GridViewHeaderCell();
        }
    }

    /// <summary>Lays the cells of a row out side by side.</summary>
    public class DataCellsPresenter : ItemsControl
    {
        static DataCellsPresenter()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var template = new ItemsPanelTemplate(panel);
            template.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(DataCellsPresenter), new FrameworkPropertyMetadata(template));
            FocusableProperty.OverrideMetadata(typeof(DataCellsPresenter), new FrameworkPropertyMetadata(false));
        }
    }

    /// <summary>The scroll viewer of the grid's rows.</summary>
    public class GridViewScrollViewer : ScrollViewer
    {
    }
}
