// Stand-in for the outside library Telerik RadControls for WPF: the event arguments of the grid's events.
namespace Telerik.Windows.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Telerik.Windows.Controls.GridView;

    /// <summary>
    /// Raised before a header click sorts by a column. NewSortingState may be changed; Cancel keeps
    /// the grid from sorting (its handler may then sort through the descriptors itself).
    /// </summary>
    public class GridViewSortingEventArgs : RoutedEventArgs
    {
        public GridViewSortingEventArgs(GridViewColumn column, SortingState oldSortingState, SortingState newSortingState, bool isMultipleColumnSorting)
            : base(GridViewDataControl.SortingEvent)
        {
            Column = column;
            OldSortingState = oldSortingState;
            NewSortingState = newSortingState;
            IsMultipleColumnSorting = isMultipleColumnSorting;
        }

        public GridViewColumn Column { get; private set; }

        public SortingState OldSortingState { get; private set; }

        public SortingState NewSortingState { get; set; }

        /// <summary>True when the click adds a sort level (Shift held) instead of replacing the sort.</summary>
        public bool IsMultipleColumnSorting { get; private set; }

        public bool Cancel { get; set; }
    }

    /// <summary>Raised after a header click has sorted by a column.</summary>
    public class GridViewSortedEventArgs : RoutedEventArgs
    {
        public GridViewSortedEventArgs(GridViewColumn column)
            : base(GridViewDataControl.SortedEvent)
        {
            Column = column;
        }

        public GridViewColumn Column { get; private set; }
    }

    public class ColumnWidthChangedEventArgs : RoutedEventArgs
    {
        public ColumnWidthChangedEventArgs(GridViewColumn column)
            : base(GridViewDataControl.ColumnWidthChangedEvent)
        {
            Column = column;
        }

        public GridViewColumn Column { get; private set; }
    }

    public class GridViewColumnEventArgs : EventArgs
    {
        public GridViewColumnEventArgs(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; private set; }
    }

    /// <summary>The items a selection change added to and removed from the grid's SelectedItems.</summary>
    public class SelectionChangeEventArgs : EventArgs
    {
        public SelectionChangeEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; private set; }

        public IList<object> RemovedItems { get; private set; }
    }

    public class GridViewRowEditEndedEventArgs : RoutedEventArgs
    {
        public GridViewRowEditEndedEventArgs(GridViewEditAction editAction)
            : base(GridViewDataControl.RowEditEndedEvent)
        {
            EditAction = editAction;
        }

        public GridViewEditAction EditAction { get; private set; }
    }

    public class GridViewCellEditEndedEventArgs : RoutedEventArgs
    {
        public GridViewCellEditEndedEventArgs(GridViewCell cell, GridViewEditAction editAction)
            : base(GridViewDataControl.CellEditEndedEvent)
        {
            Cell = cell;
            EditAction = editAction;
        }

        public GridViewCell Cell { get; private set; }

        public GridViewEditAction EditAction { get; private set; }
    }

    /// <summary>What RadGridView.Export writes.</summary>
    public class GridViewExportOptions
    {
        public GridViewExportOptions()
        {
            ShowColumnHeaders = true;
        }

        public ExportFormat Format { get; set; }

        public bool ShowColumnHeaders { get; set; }

        /// <summary>Raise the footer row after the rows (the columns carry no footer cells).</summary>
        public bool ShowColumnFooters { get; set; }

        /// <summary>The grid does not group, so there are no group footers to write.</summary>
        public bool ShowGroupFooters { get; set; }
    }

    /// <summary>
    /// Raised for each part of an export before it is written. For a Cell, Context is the column and
    /// Value the cell's value; for a Row, Value is the row's item. Setting Value changes what is written.
    /// </summary>
    public class GridViewElementExportingEventArgs : EventArgs
    {
        public GridViewElementExportingEventArgs(ExportElement element, ExportFormat format, object context, object value)
        {
            Element = element;
            Format = format;
            Context = context;
            Value = value;
        }

        public ExportElement Element { get; private set; }

        public ExportFormat Format { get; private set; }

        public object Context { get; private set; }

        public object Value { get; set; }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    using System;
    using Telerik.Windows.Controls;

    /// <summary>Raised before a header drag moves a column; Cancel leaves it where it is.</summary>
    public class ColumnReorderingEventArgs : EventArgs
    {
        public ColumnReorderingEventArgs(GridViewColumn column, int newDisplayIndex)
        {
            Column = column;
            NewDisplayIndex = newDisplayIndex;
        }

        public GridViewColumn Column { get; private set; }

        public int NewDisplayIndex { get; private set; }

        public bool Cancel { get; set; }
    }

    public class RowLoadedEventArgs : EventArgs
    {
        public RowLoadedEventArgs(GridViewRowItem row)
        {
            Row = row;
        }

        public GridViewRowItem Row { get; private set; }
    }

    public class RowUnloadedEventArgs : EventArgs
    {
        public RowUnloadedEventArgs(GridViewRowItem row)
        {
            Row = row;
        }

        public GridViewRowItem Row { get; private set; }
    }

    public class GroupRowEventArgs : EventArgs
    {
        public GroupRowEventArgs(GridViewGroupRow row)
        {
            Row = row;
        }

        public GridViewGroupRow Row { get; private set; }
    }

    public class GridViewRowDetailsEventArgs : EventArgs
    {
        public GridViewRowDetailsEventArgs(GridViewRow row)
        {
            Row = row;
        }

        public GridViewRow Row { get; private set; }
    }

    public class CellEventArgs : EventArgs
    {
        public CellEventArgs(GridViewCellBase cell)
        {
            Cell = cell;
        }

        public GridViewCellBase Cell { get; private set; }
    }
}
