// Stand-in for the outside library Telerik RadControls for WPF: the grid's cells (data, header) and the
// presenter of a cell's editor.
namespace Telerik.Windows.Controls.GridView
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Telerik.Windows.Controls;
    using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
    using GridViewColumnCollection = Telerik.Windows.Controls.GridViewColumnCollection;

    /// <summary>A cell: the meeting of a row and a column. It is at least as wide as its column.</summary>
    public abstract class GridViewCellBase : ContentControl
    {
        public GridViewColumn Column { get; private set; }

        public GridViewRowItem ParentRow { get; private set; }

        internal virtual void Attach(GridViewRowItem row, GridViewColumn column)
        {
            ParentRow = row;
            Column = column;
            SetBinding(MinWidthProperty, new Binding("ActualWidth") { Source = column });
            if (column.Width.IsAbsolute)
            {
                SetBinding(WidthProperty, new Binding("ActualWidth") { Source = column });
            }
        }

        /// <summary>Whether the cell's measured width widens its column (a column of fixed width is not widened).</summary>
        internal virtual bool ReportsWidth
        {
            get { return Column != null && !Column.Width.IsAbsolute && !Column.Width.IsSizeToHeader; }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            if (ReportsWidth)
            {
                Column.ReportMeasuredWidth(size.Width);
            }

            return size;
        }
    }

    /// <summary>
    /// A data cell. It shows the column's CellTemplate for the row's item, else the value of the column's
    /// DataMemberBinding. In edit mode its content is a GridViewEditorPresenter holding the editor: the
    /// column's CellEditTemplate, or a text box on the bound property. Enter commits, Escape cancels.
    /// </summary>
    public partial class GridViewCell : GridViewCellBase
    {
        private FrameworkElement _editor;

        /// <summary>The cell's column when it is a data column, else null.</summary>
        public GridViewDataColumn DataColumn
        {
            get { return Column as GridViewDataColumn; }
        }

        public bool IsInEditMode
        {
            get { return _editor != null; }
        }

        internal override void Attach(GridViewRowItem row, GridViewColumn column)
        {
            base.Attach(row, column);
            ShowValue();
        }

        private void ShowValue()
        {
            BindingOperations.ClearBinding(this, ContentProperty);
            if (Column.CellTemplate != null)
            {
                ContentTemplate = Column.CellTemplate;
                Content = ParentRow.Item;
                return;
            }

            ContentTemplate = null;
            var bound = Column as GridViewBoundColumnBase;
            if (bound != null && bound.DataMemberBinding != null)
            {
                // The binding has no source of its own: it reads the row's item, the cell's data context.
                SetBinding(ContentProperty, bound.DataMemberBinding);
            }
            else
            {
                Content = null;
            }
        }

        internal bool BeginEdit()
        {
            if (IsInEditMode)
            {
                return true;
            }

            // No BeginningEdit event is raised here, so nothing can stop the edit from starting.
            // In RadGridView, a BeginningEdit handler can cancel it.
            var bound = Column as GridViewBoundColumnBase;
            if (bound == null || bound.IsReadOnly)
            {
                return false;
            }

            FrameworkElement editor = null;
            if (bound.CellEditTemplate != null)
            {
                editor = bound.CellEditTemplate.LoadContent() as FrameworkElement;
            }
            else if (bound.DataMemberBinding != null && bound.DataMemberBinding.Path != null && !string.IsNullOrEmpty(bound.DataMemberBinding.Path.Path))
            {
                var textBox = new TextBox();
                textBox.SetBinding(TextBox.TextProperty, new Binding(bound.DataMemberBinding.Path.Path)
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                    Converter = bound.DataMemberBinding.Converter,
                    ConverterParameter = bound.DataMemberBinding.ConverterParameter
                });
                editor = textBox;
            }

            if (editor == null)
            {
                return false;
            }

            _editor = editor;
            BindingOperations.ClearBinding(this, ContentProperty);
            ContentTemplate = null;
            Content = new GridViewEditorPresenter { Content = editor };
            editor.PreviewKeyDown += OnEditorPreviewKeyDown;
            editor.LostKeyboardFocus += OnEditorLostKeyboardFocus;
            if (ParentRow != null && ParentRow.GridViewDataControl != null)
            {
                ParentRow.GridViewDataControl.OnCellEditBegun(this);
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                var focusTarget = (editor as TextBox) ?? editor.ChildrenOfType<TextBox>().FirstOrDefault() ?? (FrameworkElement)editor;
                focusTarget.Focus();
                var text = focusTarget as TextBox;
                if (text != null)
                {
                    text.SelectAll();
                }
            }));
            return true;
        }

        /// <summary>Leaves edit mode; Commit writes the editor's text boxes back to the item first.</summary>
        internal bool EndEdit(GridViewEditAction action)
        {
            FrameworkElement editor = _editor;
            if (editor == null)
            {
                return false;
            }

            _editor = null;
            editor.PreviewKeyDown -= OnEditorPreviewKeyDown;
            editor.LostKeyboardFocus -= OnEditorLostKeyboardFocus;
            // The value is written straight to the item with no CellValidating event. RadGridView
            // raises CellValidating, which can reject the value and keep the cell in edit mode.
            if (action == GridViewEditAction.Commit)
            {
                foreach (var textBox in new[] { editor as TextBox }.Concat(editor.ChildrenOfType<TextBox>()).Where(t => t != null))
                {
                    BindingExpression expression = textBox.GetBindingExpression(TextBox.TextProperty);
                    if (expression != null)
                    {
                        expression.UpdateSource();
                    }
                }
            }

            ShowValue();
            if (ParentRow != null && ParentRow.GridViewDataControl != null)
            {
                ParentRow.GridViewDataControl.OnCellEditEnded(this, action);
            }

            return true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (ParentRow != null && ParentRow.GridViewDataControl != null)
            {
                ParentRow.GridViewDataControl.OnCellClicked(this);
            }
        }

        private void OnEditorPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = EndEdit(GridViewEditAction.Commit);
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = EndEdit(GridViewEditAction.Cancel);
            }
        }

        private void OnEditorLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var newFocus = e.NewFocus as DependencyObject;
            if (!(newFocus is Visual) || !IsAncestorOf(newFocus))
            {
                EndEdit(GridViewEditAction.Commit);
            }
        }
    }

    /// <summary>
    /// A column header. A click sorts by the column, a drag onto another header moves the column there
    /// and a drag of its right edge sets the column's width.
    /// </summary>
    public class GridViewHeaderCell : GridViewCellBase
    {
        private const double ResizeGripWidth = 4d;
        private Point _pressPoint;
        private double _pressWidth;
        private bool _isPressed;
        private bool _isResizing;
        private bool _isDragging;
        private bool _hasResized;

        internal override void Attach(GridViewRowItem row, GridViewColumn column)
        {
            base.Attach(row, column);
            SetBinding(ContentProperty, new Binding("Header") { Source = column });
        }

        internal override bool ReportsWidth
        {
            get { return Column != null && !Column.Width.IsAbsolute; }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _pressPoint = e.GetPosition(this);
            _pressWidth = ActualWidth;
            _isPressed = CaptureMouse();
            _isResizing = _isPressed && Column.IsResizable && _pressPoint.X >= ActualWidth - ResizeGripWidth;
            _isDragging = false;
            _hasResized = false;
            e.Handled = _isPressed;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_isPressed)
            {
                return;
            }

            Point position = e.GetPosition(this);
            if (_isResizing)
            {
                double minimum = ParentRow != null && ParentRow.GridViewDataControl != null ? ParentRow.GridViewDataControl.MinColumnWidth : 0d;
                Column.Width = new GridViewLength(Math.Max(minimum, _pressWidth + position.X - _pressPoint.X));
                _hasResized = true;
            }
            else if (Math.Abs(position.X - _pressPoint.X) >= SystemParameters.MinimumHorizontalDragDistance)
            {
                _isDragging = true;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!_isPressed)
            {
                return;
            }

            _isPressed = false;
            ReleaseMouseCapture();
            e.Handled = true;
            GridViewDataControl grid = ParentRow != null ? ParentRow.GridViewDataControl : null;
            if (grid == null)
            {
                return;
            }

            if (_isResizing)
            {
                if (_hasResized)
                {
                    grid.OnColumnWidthChanged(Column);
                }

                return;
            }

            if (_isDragging)
            {
                // Any column can be moved here, because the column's IsReorderable is never
                // checked. In RadGridView, a column that is not reorderable cannot be dragged.
                GridViewHeaderCell target = FindHeaderCellAt(e.GetPosition(ParentRow));
                if (target != null && target != this)
                {
                    grid.ReorderColumn(Column, target.Column.DisplayIndex);
                }
            }
            else
            {
                // Every click sorts, because the column's IsSortable is not checked here. In
                // RadGridView, a column that is not sortable ignores the click.
                grid.SortByColumn(Column);
            }
        }

        private GridViewHeaderCell FindHeaderCellAt(Point point)
        {
            var hit = ParentRow.InputHitTest(point) as DependencyObject;
            while (hit != null && !(hit is GridViewHeaderCell))
            {
                hit = hit is Visual ? VisualTreeHelper.GetParent(hit) : LogicalTreeHelper.GetParent(hit);
            }

            return hit as GridViewHeaderCell;
        }
    }

    /// <summary>Holds the editor of a cell in edit mode.</summary>
    public class GridViewEditorPresenter : ContentControl
    {
    }
}
