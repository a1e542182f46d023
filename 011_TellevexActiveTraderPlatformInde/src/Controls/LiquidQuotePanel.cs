namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    public class LiquidQuotePanel : Panel
    {
        /// <summary>
        /// Attached to each child to hold the top-left it was last arranged at; the animated
        /// arrange reads it as the starting point and writes back the new point, so a child seen
        /// for the first time starts from the default (0,0).
        /// </summary>
        public static DependencyProperty CurrentPositionProperty = DependencyProperty.RegisterAttached(
            "CurrentPosition", typeof(Point),
            typeof(LiquidQuotePanel), new PropertyMetadata(default(Point)));

        /// <summary>
        /// Cells for the items before the scroll position, rebuilt on each full measure and
        /// arranged far off-screen.
        /// </summary>
        private readonly List<LiquidQuoteCell> _hiddenCells;

        /// <summary>
        /// Cells for the items from the scroll position onward, in item order, each with its
        /// column, row and IsVisible flag; ArrangeOverride stacks them by walking this list column
        /// by column.
        /// </summary>
        private readonly List<LiquidQuoteCell> _visibleCells;

        /// <summary>
        /// Kept so the Unloaded handler can detach the same delegate from the timer.
        /// </summary>
        private EventHandler _animationTick;

        /// <summary>
        /// Time of the previous arrange; used to compute the elapsed seconds passed to
        /// ArrangeChild.
        /// </summary>
        private DateTime _lastArrange = DateTime.MinValue;

        /// <summary>
        /// Mirrors Grid.ResizeBasedOnColumnChange for the current measure; while set, the column
        /// count is held at its previous value instead of being recomputed from the width.
        /// </summary>
        private bool _measureRaisedOnColumnChange;

        /// <summary>
        /// Kept so the Unloaded handler can detach the same delegate.
        /// </summary>
        private System.Windows.DependencyPropertyChangedEventHandler _isVisibleChangedHandler;

        private int _previousScrollTop;

        /// <summary>
        /// Fires at render priority and invalidates arrange on each tick, so every tick moves
        /// animated children another step toward their targets.
        /// </summary>
        private DispatcherTimer _animationTimer;

        /// <summary>
        /// The panel's Clip; ArrangeOverride resizes its Rect to the final size so children outside
        /// the panel bounds, including the ones parked at -10000, are not drawn.
        /// </summary>
        private RectangleGeometry _clipRG;

        /// <summary>
        /// When true, ArrangeOverride places children at their targets at once, and the visibility
        /// handler stops the timer instead of starting it.
        /// </summary>
        private bool _disableAnimation;

        /// <summary>
        /// Horizontal space added after each column: 20 when more than one column is estimated,
        /// otherwise 0.
        /// </summary>
        private double _gutterWidth;

        private LiquidQuoteControl _grid;

        private bool _isScrolling;

        /// <summary>
        /// Zero-based index of the last column laid out, so 0 means one column; it is published to
        /// Grid.NumberOfColumns.
        /// </summary>
        private int _numberOfColumns;

        /// <summary>
        /// Rows that fit in one screen; used as the scroll bar's ViewportSize and LargeChange.
        /// </summary>
        private int _numberOfVisibleRows;

        /// <summary>
        /// Scroll bar maximum computed in measure (total rows minus visible rows) and applied in
        /// UpdateScrollInfo.
        /// </summary>
        private double _overrideVerticalMax;

        private double _previousHeight;

        private double _previousWidth;

        /// <summary>
        /// Row count of the first column plus the rows scrolled past; the basis for the scroll
        /// range.
        /// </summary>
        private int _totalNumberOfRows;

        /// <summary>
        /// Sets up the clip and cell lists before any layout pass, hooks Unloaded, and then wires
        /// the timer and the visibility handler.
        /// </summary>
        public LiquidQuotePanel()
        {
            _clipRG = new RectangleGeometry();
            Clip = _clipRG;
            _visibleCells = new List<LiquidQuoteCell>();
            _hiddenCells = new List<LiquidQuoteCell>();
            Unloaded += LiquidQuotePanel_Unloaded;

            // Subscribes to IsVisibleChanged, so the timer starts on the first transition to
            // visible rather than here.
            InitializeAnimationTimer();
        }

        public bool ArrangeRaisedOnColumnChange { get; set; }

        public LiquidQuoteControl Grid
        {
            get
            {
                return _grid;
            }

            set
            {
                _grid = value;
            }
        }

        /// <summary>
        /// Switches between scroll mode, where animation is off and cells jump to place, and normal
        /// mode, where cells ease. It then forces a new measure.
        /// </summary>
        public void ResetRows(bool isScrolling)
        {
            if (isScrolling)
            {
                _disableAnimation = true;
            }
            else
            {
                _disableAnimation = false;
            }

            // Read by MeasureOverride: while scrolling, a scroll value past the last item is left
            // alone instead of being pulled back.
            _isScrolling = isScrolling;
            InvalidateMeasure();
        }

        /// <summary>
        /// Builds the cell lists and layout state for ArrangeOverride. It returns the full
        /// available size when items exist and (0,0) when there are none.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Without a control there are no items to lay out, so the panel claims the whole
            // space.
            if (Grid == null)
            {
                return availableSize;
            }

            // These two checks make the flag equal Grid.ResizeBasedOnColumnChange for this pass.
            if (_measureRaisedOnColumnChange)
            {
                _measureRaisedOnColumnChange = false;
            }

            if (Grid.ResizeBasedOnColumnChange)
            {
                _measureRaisedOnColumnChange = true;
            }

            if (Grid.InternalItems.Count > 0)
            {
                int currentColumnIndex = 0;

                _previousHeight = availableSize.Height;
                _previousWidth = availableSize.Width;

                // A newly set items source starts at the top; ArrangeOverride clears
                // ItemsSourceInitialized afterwards, so this reset happens once per new source.
                if (Grid.ItemsSourceInitialized && Grid.VerticalScrollBar.Value > 0)
                {
                    Grid.VerticalScrollBar.Value = 0;
                }

                // this handles trying to scroll down beyond the
                // possible number of rows that will fit in the
                // current viewing window.
                var currentVerticalScrollBarValue = (int)Grid.VerticalScrollBar.Value;
                if (currentVerticalScrollBarValue >= Grid.InternalItems.Count)
                {
                    // During a scroll the value is not corrected, and the previous layout stays in
                    // place.
                    if (_isScrolling)
                    {
                        return availableSize;
                    }

                    // The row height is the first height shared by more than one item. If no
                    // height repeats, the tallest item height is used.
                    if (!double.IsInfinity(availableSize.Height) && availableSize.Height > 0)
                    {
                        // get the row height
                        var itemRowHeight =
                            Grid.InternalItems.GroupBy(x => x.DesiredSize.Height).Select(
                                y => new { height = y.Key, count = y.Count() }).Where(x => x.count > 1).Select(x => x.height)
                                .DefaultIfEmpty(Grid.InternalItems.Max(x => x.DesiredSize.Height)).First();
                        // The row height comes from the DesiredSize values the items carry from
                        // their last measure, because the items are re-measured only further down.
                        var availableHeight = availableSize.Height;

                        // figure out the minimum number of rows actually fit into
                        // the available height.
                        var possibleNumberOfRows = (int)Math.Floor(availableHeight / itemRowHeight);

                        // start showing a row less than possible,
                        // so we can scroll down to bring in a
                        // a fully rendered rows
                        if (possibleNumberOfRows > 1)
                        {
                            // Keeps one row free below the shown items. Example: available height
                            // 100 and row height 20 give 5 rows, reduced to 4.
                            possibleNumberOfRows--;
                        }

                        // Pulls the scroll position back by one screen of rows, clamped at 0.
                        // Example: scroll 50 with 4 rows becomes 46.
                        currentVerticalScrollBarValue = Math.Max(0, currentVerticalScrollBarValue - possibleNumberOfRows);
                        Grid.VerticalScrollBar.Value = currentVerticalScrollBarValue;
                    }
                }

                // Re-adds every item as a child on each measure, so the children match
                // Grid.InternalItems in order.
                Children.Clear();

                Grid.InternalItems.ForEach(
                    x =>
                    {
                        Children.Add(x);
                        // An infinite size makes DesiredSize each item's natural size, and all the
                        // height and width matching below compares these values.
                        x.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    });

                double currentHeight = 0;
                var currentWidth = 0d;

                var rowIndex = 0;
                double wrappedItemRowHeight = 0;
                int wrappedItemRowSpan;

                double averageRowHeight;
                // Also returns the common row height, the height of the single wrapped item, and
                // the number of rows that item spans, counted from the current scroll position.
                var numberOfRows = GetNumberOfRows(availableSize.Height, out averageRowHeight, out wrappedItemRowHeight, out wrappedItemRowSpan);

                var averageColumnWidth = 0d;
                var numberOfColumns = 0;
                var totalColumnWidth = 0d;
                var numberOfCells = Grid.InternalItems.Count;
                // The wrapped item fills span slots instead of one. Example: 13 items and a span
                // of 3 give 15 cells.
                if (wrappedItemRowSpan > 0)
                {
                    numberOfCells += wrappedItemRowSpan - 1;
                }

                // Despite its name, this value is an estimated column count: the width divided by
                // the widest resizable item plus a 20 gutter. Example: width 700 and widest 150
                // give floor(700/170) = 4.
                if (Grid.InternalItems.Any(x => x.DataContext != null && x.ResizesToWidth))
                {
                    averageColumnWidth = Math.Floor(
                        availableSize.Width /
                        (Grid.InternalItems.Where(x => x.DataContext != null && x.ResizesToWidth).Max(x => x.DesiredSize.Width) +
                        20));
                }
                else
                {
                    averageColumnWidth = 1;
                }

                // When even one column plus its gutter is too wide, the estimate is retried
                // without the gutter. Example: width 160 and widest 150 give 0 with the gutter and
                // 1 without it.
                if ((int)averageColumnWidth < 1)
                {
                    averageColumnWidth = Math.Floor(
                        availableSize.Width /
                        Grid.InternalItems.Where(x => x.DataContext != null && x.ResizesToWidth)
                        .Max(x => x.DesiredSize.Width));
                }

                // During a column-change resize the count is held at the current number of columns
                // (the zero-based index plus one).
                if (_measureRaisedOnColumnChange)
                {
                    averageColumnWidth = _numberOfColumns + 1;
                }

                // A gutter is only needed between columns, so a single column gets none.
                if (averageColumnWidth > 1)
                {
                    _gutterWidth = 20;
                }
                else
                {
                    _gutterWidth = 0;
                }

                // When the estimated column count differs from the last laid-out count, the view
                // jumps to the top, and rows and columns are recomputed from scroll position 0.
                if (averageColumnWidth > 0 && ((averageColumnWidth - 1) != _numberOfColumns))
                {
                    Grid.VerticalScrollBar.Value = 0;
                    currentVerticalScrollBarValue = 0;
                    wrappedItemRowHeight = 0;
                    wrappedItemRowSpan = 0;
                    averageRowHeight = 0;
                    numberOfRows = GetNumberOfRows(availableSize.Height, out averageRowHeight, out wrappedItemRowHeight, out wrappedItemRowSpan);

                    averageColumnWidth = !Grid.InternalItems.Any(x => x.DataContext != null && x.ResizesToWidth) ? 1 :
                        Math.Floor(
                            availableSize.Width /
                            (Grid.InternalItems.Where(x => x.DataContext != null && x.ResizesToWidth).Max(x => x.DesiredSize.Width) +
                            20));
                }

                _previousScrollTop = currentVerticalScrollBarValue;

                // required for the vertical scroll bar
                _numberOfVisibleRows = numberOfRows;

                // grouped or wrapped row spanning calculation
                var remainderOfSize = 0;
                var remainderOfRows = 0d;
                var wrappedRowsAdded = 0d;

                // Counts the cells that do not fit in rows times columns. Example: 4 rows, 3
                // columns and 14 cells leave 2 over; 2/3 floors to 0 extra full rows, and
                // numberOfColumns becomes 1 to mark a partly filled extra row.
                if (numberOfRows * averageColumnWidth < numberOfCells)
                {
                    remainderOfSize = numberOfCells - (numberOfRows * (int)averageColumnWidth);
                    remainderOfRows = remainderOfSize / averageColumnWidth;

                    if (remainderOfRows % 1 != 0)
                    {
                        remainderOfRows = Math.Floor(remainderOfRows);
                        numberOfColumns = 1;
                    }
                }

                // if we are over the upper limit of cells on the page,
                // then scroll to the last cell minus offset from max rows
                if (currentVerticalScrollBarValue > remainderOfRows + numberOfColumns + numberOfRows)
                {
                    // When the scroll value lies past the last reachable row, it is moved back two
                    // rows below that limit and measure ends early, leaving the cell lists from
                    // the previous pass in place.
                    Grid.VerticalScrollBar.Value = remainderOfRows + numberOfColumns + numberOfRows - 2;
                    return availableSize;
                }

                // hide rows that have previously been hidden due to
                // a scroll position translation of the host panel
                _hiddenCells.Clear();
                // Items scrolled past get a cell at row 0, column 0, since rowIndex and
                // currentColumnIndex are still 0 here; ArrangeOverride parks them off-screen.
                if (currentVerticalScrollBarValue > 0)
                {
                    for (var i = 0; i < currentVerticalScrollBarValue; i++)
                    {
                        var cp = Grid.InternalItems[i];
                        _hiddenCells.Add(new LiquidQuoteCell(rowIndex, currentColumnIndex, cp));
                    }
                }

                // measure the visible rows
                _visibleCells.Clear();
                // Walks the items from the scroll position, filling the current column until its
                // height is used up, then either keeps counting overflow rows as hidden cells or
                // opens a new column.
                for (var i = currentVerticalScrollBarValue; i < Grid.InternalItems.Count; i++)
                {
                    var shouldWrap = false;
                    var cp = Grid.InternalItems[i];
                    // Items without a DataContext get no cell.
                    if (cp.DataContext != null)
                    {
                        // Items whose height matches neither the row height nor the wrapped height
                        // add no height but are still placed below.
                        if (cp.DesiredSize.Height == averageRowHeight)
                        {
                            currentHeight += cp.DesiredSize.Height;
                            if (rowIndex == 0)
                            {
                                // The first row of the first column carries 5 extra pixels, the
                                // same allowance GetNumberOfRows makes.
                                currentHeight += 5;
                            }
                        }
                        else if (cp.DesiredSize.Height == wrappedItemRowHeight)
                        {
                            currentHeight += cp.DesiredSize.Height;
                            if (rowIndex == 0)
                            {
                                currentHeight += 5;
                            }

                            // Only one item can have the wrapped height, because that height is
                            // defined as one no other item shares.
                            shouldWrap = true;
                        }

                        // if the currentheight is greater than the available height, then check if we can finish out the first row
                        if (shouldWrap && currentHeight > availableSize.Height)
                        {
                            // When the wrapped item overflows, as many whole rows as remain are
                            // fitted instead. Example: row height 20, wrapped height 45, 65 used
                            // and 100 available: 110 overflows, 35 remain, 1 row fits, the height
                            // becomes 85, and rowIndex advances by 1 with wrappedRowsAdded set to
                            // 1.
                            var amountToAddBackIn = availableSize.Height - (currentHeight - cp.DesiredSize.Height);

                            // if we are showing at least one line
                            if (amountToAddBackIn >= averageRowHeight)
                            {
                                var amountOfRowsToAddBackIn = Math.Floor(amountToAddBackIn / averageRowHeight);

                                // autofittable number of rows
                                if (amountOfRowsToAddBackIn >= 1)
                                {
                                    if (rowIndex == 0)
                                    {
                                        // subtract the added height
                                        currentHeight -= cp.DesiredSize.Height;

                                        // subtract the first row gutter
                                        currentHeight -= 5;

                                        // add the autofit rows that fit in
                                        currentHeight += (amountOfRowsToAddBackIn * averageRowHeight) + 5;
                                    }
                                    else
                                    {
                                        // subtract the added height
                                        currentHeight -= cp.DesiredSize.Height;

                                        // add the autofit rows that fit in
                                        currentHeight += (amountOfRowsToAddBackIn * averageRowHeight);
                                    }

                                    // The fitted rows count only if the reduced height still fits;
                                    // otherwise the item goes on to the overflow checks below.
                                    if (currentHeight <= availableSize.Height)
                                    {
                                        rowIndex += (int)Math.Round(amountOfRowsToAddBackIn);
                                        wrappedRowsAdded = (int)Math.Round(amountOfRowsToAddBackIn);
                                    }
                                }
                            }
                        }

                        // Fits in the current column: the cell is recorded as visible at the
                        // current row.
                        if (currentHeight <= availableSize.Height)
                        {
                            _visibleCells.Add(new LiquidQuoteCell(rowIndex, currentColumnIndex, cp));

                            // A wrapped item that was not cut down advances the row by its full
                            // span; one that was cut down has already advanced rowIndex.
                            if (shouldWrap && wrappedRowsAdded == 0)
                            {
                                rowIndex = rowIndex +wrappedItemRowSpan;
                                wrappedRowsAdded = wrappedItemRowSpan;
                            }
                            else if (!shouldWrap)
                            {
                                rowIndex++;
                            }
                        }
                        else if (remainderOfSize > 0 && currentColumnIndex == 0 && numberOfColumns > 0 && rowIndex >= numberOfRows - 1 && rowIndex < numberOfRows + remainderOfRows + numberOfColumns)
                        {
                            // Overflow in column 0 while a partly filled extra row exists: the
                            // cell is kept hidden and still takes rows, so the row count covers
                            // it.
                            var lqc = new LiquidQuoteCell(rowIndex, currentColumnIndex, cp);
                            lqc.IsVisible = false;
                            _visibleCells.Add(lqc);

                            if (shouldWrap)
                            {
                                rowIndex = rowIndex + wrappedItemRowSpan;
                            }
                            else
                            {
                                rowIndex++;
                            }
                        }
                        else if (!shouldWrap && remainderOfSize > 0 && rowIndex >= numberOfRows - 1 && rowIndex < numberOfRows + remainderOfRows)
                        {
                            // Overflow of a normal item within the extra full rows: the cell is
                            // kept as a hidden row.
                            var lqc = new LiquidQuoteCell(rowIndex, currentColumnIndex, cp);
                            lqc.IsVisible = false;
                            _visibleCells.Add(lqc);

                            rowIndex++;
                        }
                        else if (shouldWrap && wrappedRowsAdded == 0 && remainderOfSize > 0 && (rowIndex + (wrappedItemRowSpan - 1) >= numberOfRows - 1) && ((rowIndex + (wrappedItemRowSpan - 1) < numberOfRows + remainderOfRows)))
                        {
                            // Overflow of the wrapped item whose last spanned row still falls
                            // within the extra rows: the cell is kept hidden and takes its full
                            // span.
                            var lqc = new LiquidQuoteCell(rowIndex, currentColumnIndex, cp);
                            lqc.IsVisible = false;
                            _visibleCells.Add(lqc);

                            rowIndex = rowIndex + wrappedItemRowSpan;
                        }
                        else
                        {
                            // Opening a new column: the x position grows by the widest resizable
                            // cell in the column just filled, plus the gutter.
                            var cellsInColumn =
                                _visibleCells.Where(x => x.ColumnIndex == currentColumnIndex)
                                    .Where(x => x.Value.DataContext != null && x.Value.ResizesToWidth);
                            if (cellsInColumn.Count() > 0)
                            {
                                currentWidth += cellsInColumn.Where(x => x.ColumnIndex == currentColumnIndex).Max(x => x.Value.DesiredSize.Width) + _gutterWidth;
                            }

                            // The strict comparison needs room for the new item and one more
                            // gutter before a column is added.
                            if (currentWidth + cp.DesiredSize.Width + _gutterWidth < availableSize.Width)
                            {
                                // The new column starts with this item's height and no 5-pixel
                                // allowance.
                                currentHeight = 0;
                                currentHeight += cp.DesiredSize.Height;
                                if (currentColumnIndex == 0)
                                {
                                    // Records the rows of the first column as soon as a second
                                    // column opens.
                                    _totalNumberOfRows = rowIndex;
                                }

                                currentColumnIndex++;
                                rowIndex = 0;

                                if (shouldWrap)
                                {
                                    if (currentHeight > availableSize.Height)
                                    {
                                        var amountToAddBackIn = availableSize.Height - (currentHeight - cp.DesiredSize.Height);

                                        // if we are showing at least one line
                                        if (amountToAddBackIn >= averageRowHeight)
                                        {
                                            var amountOfRowsToAddBackIn = Math.Floor(amountToAddBackIn / averageRowHeight);

                                            // autofittable number of rows
                                            if (amountOfRowsToAddBackIn >= 1)
                                            {
                                                if (rowIndex == 0)
                                                {
                                                    // subtract the added height
                                                    currentHeight -= cp.DesiredSize.Height;

                                                    // add the autofit rows that fit in
                                                    currentHeight += (amountOfRowsToAddBackIn * averageRowHeight);
                                                }
                                                else
                                                {
                                                    // subtract the added height
                                                    currentHeight -= cp.DesiredSize.Height;

                                                    // add the autofit rows that fit in
                                                    currentHeight += (amountOfRowsToAddBackIn * averageRowHeight);
                                                }

                                                if (currentHeight <= availableSize.Height)
                                                {
                                                    rowIndex += (int)Math.Round(amountOfRowsToAddBackIn);
                                                    wrappedRowsAdded = (int)Math.Round(amountOfRowsToAddBackIn);
                                                }
                                            }
                                        }
                                    }

                                    // row count can't be 0; always autofit the horizontal space if we need to wrap
                                    if (wrappedRowsAdded == 0)
                                    {
                                        // increment the rowIndex -1 because we're starting a new column
                                        rowIndex += wrappedItemRowSpan - 1;
                                        wrappedRowsAdded = wrappedItemRowSpan;
                                    }
                                }

                                // The item that opened the column is recorded as its first visible
                                // cell.
                                var lqc = new LiquidQuoteCell(rowIndex, currentColumnIndex, cp);
                                _visibleCells.Add(lqc);
                            }
                            else
                            {
                                // The item fits neither below nor beside, so it becomes the last
                                // hidden cell, and the remaining items get no cell on this pass.
                                var lqc = new LiquidQuoteCell(rowIndex, currentColumnIndex, cp);
                                lqc.IsVisible = false;
                                _visibleCells.Add(lqc);
                                rowIndex++;

                                // we've exceeded the height and the width of the view port, so break out.
                                break;
                            }
                        }
                    }
                }

                // For a single column the total counts the scrolled-past items plus the column's
                // rows, minus the rows fitted for a cut-down wrapped item. The span is added when
                // the wrapped item is neither scrolled past nor kept as a hidden overflow cell.
                if (currentColumnIndex == 0)
                {
                    _totalNumberOfRows = rowIndex + _hiddenCells.Count;
                    if (wrappedRowsAdded > 0)
                    {
                        _totalNumberOfRows = _totalNumberOfRows - (int)wrappedRowsAdded;
                    }

                    if (wrappedItemRowSpan > 0)
                    {
                        if (!_hiddenCells.Any(x => x.Value.DesiredSize.Height == wrappedItemRowHeight))
                        {
                            if (!_visibleCells.Any(x => x.Value.DesiredSize.Height == wrappedItemRowHeight && !x.IsVisible))
                            {
                                _totalNumberOfRows += wrappedItemRowSpan;
                            }
                        }
                    }
                }

                // With a real height the column count comes from the layout just built, unless a
                // column-change resize is holding it; with zero height the width-based estimate is
                // used.
                if (availableSize.Height > 0)
                {
                    if (!_measureRaisedOnColumnChange)
                    {
                        _numberOfColumns = currentColumnIndex;
                        Grid.NumberOfColumns = _numberOfColumns;
                    }
                }
                else
                {
                    _numberOfColumns = (int)averageColumnWidth - 1;
                    Grid.NumberOfColumns = _numberOfColumns;
                }

                if (_visibleCells.Count > 0)
                {
                    // Gives every cell in a column the width of its widest resizable cell, so each
                    // column lines up; ArrangeOverride then advances x by the first cell's width.
                    for (var columnIndex = 0; columnIndex <= _numberOfColumns; columnIndex++)
                    {
                        var cellsInColumn = _visibleCells
                            .Where(x => x.ColumnIndex == columnIndex)
                            .Where(x => x.Value.DataContext != null && x.Value.ResizesToWidth);
                        if (cellsInColumn.Count() > 0)
                        {
                            var columnWidth = cellsInColumn.Where(x => x.ColumnIndex == columnIndex).Max(y => y.Value.DesiredSize.Width);

                            _visibleCells.Where(x => x.ColumnIndex == columnIndex).ToList().ForEach(
                                x => { x.Value.Width = columnWidth; });

                            totalColumnWidth += columnWidth + _gutterWidth;
                        }
                    }

                    // Scroll range in rows. Example: 30 total rows with 8 on screen allow values 0
                    // to 22.
                    _overrideVerticalMax = _totalNumberOfRows - _numberOfVisibleRows;
                }
                else
                {
                    _overrideVerticalMax = _totalNumberOfRows;
                }

                return availableSize;
            }

            // No items: the panel asks for no space.
            return new Size(0, 0);
        }

        /// <summary>
        /// Works out how many rows fit in the given height, starting at the current scroll
        /// position. It also picks the row height and the wrapped-item height and span.
        /// </summary>
        private int GetNumberOfRows(
            double availableHeight,
            out double averageRowHeight,
            out double wrappedItemRowHeight,
            out int wrappedItemRowSpan)
        {
            double currentHeight = 0;

            var numberOfRows = 0;
            var startPosition = (int)Grid.VerticalScrollBar.Value;

            wrappedItemRowHeight = 0;
            wrappedItemRowSpan = 0;
            averageRowHeight = 0;

            // A zero height fits nothing and leaves all outputs at 0.
            if (availableHeight == 0)
            {
                return 0;
            }

            // Distinct keeps first-seen order, so when several heights repeat, the last one in
            // item order becomes the row height, and when several are unique, the last unique one
            // becomes the wrapped height.
            var distinctRowHeights = Grid.InternalItems.Select(x => x.DesiredSize.Height).Distinct();
            if (distinctRowHeights.Count() > 0)
            {
                foreach (var rowHeight in distinctRowHeights)
                {
                    var rowCountForHeight = Grid.InternalItems.Where(x => x.DesiredSize.Height == rowHeight).Count();
                    if (rowCountForHeight > 1)
                    {
                        // we've got the average row height
                        averageRowHeight = rowHeight;
                    }
                    else if (rowCountForHeight == 1)
                    {
                        // we've got the wrapped row height
                        wrappedItemRowHeight = rowHeight;
                    }
                }

                if (wrappedItemRowHeight > 0 && averageRowHeight > 0)
                {
                    // Span is the wrapped height in whole rows, rounded up. Example: 45 over a row
                    // height of 20 gives 3.
                    wrappedItemRowSpan = (int)Math.Ceiling(wrappedItemRowHeight / averageRowHeight);
                }
            }

            currentHeight = 0;

            // Adds row heights until the height is exceeded. Example: height 100 and rows of 20
            // give 25, 45, 65, 85, then 105 breaks, so there are 4 rows.
            for (var i = startPosition; i < Grid.InternalItems.Count; i++)
            {
                var cp = Grid.InternalItems[i];
                if (cp.DesiredSize.Height == averageRowHeight)
                {
                    currentHeight += cp.DesiredSize.Height;
                    if (numberOfRows == 0)
                    {
                        currentHeight += 5;
                    }

                    if (currentHeight > availableHeight)
                    {
                        break;
                    }

                    numberOfRows++;
                }
                else if (cp.DesiredSize.Height == wrappedItemRowHeight)
                {
                    // For the wrapped item, the rows that still fit are counted at the row height,
                    // while the added height uses the wrapped height's per-row share.
                    var amountToAddBackIn = availableHeight - currentHeight;
                    // if we are showing at least one line
                    if (amountToAddBackIn >= (wrappedItemRowHeight/wrappedItemRowSpan))
                    {
                        var amountOfRowsToAddBackIn = Math.Floor(amountToAddBackIn / averageRowHeight);
                        currentHeight += (amountOfRowsToAddBackIn * (wrappedItemRowHeight / wrappedItemRowSpan));
                        numberOfRows += (int)amountOfRowsToAddBackIn;
                        if (currentHeight > availableHeight)
                        {
                            break;
                        }
                    }
                }
            }

            // After the loop, one more row is counted when the accumulated height overshoots by at
            // least a full row; in the example the 5-pixel overshoot adds none.
            if (numberOfRows < 0)
            {
                numberOfRows = 0;
            }
            else if (currentHeight - availableHeight >= averageRowHeight)
            {
                numberOfRows++;
            }

            return numberOfRows;
        }

        /// <summary>
        /// Copies the layout from the last measure into the scroll bar: range, page size and
        /// visibility.
        /// </summary>
        private void UpdateScrollInfo()
        {
            if (Grid == null || Grid.InternalItems.Count <= 0)
            {
                return;
            }

            var data = Grid.VerticalScrollBar;
            var origVerticalScrollbarValue = data.Value;

            // Setting Maximum may move Value; the original value is restored if it changed and
            // still lies below the new Maximum.
            data.Maximum = _overrideVerticalMax;
            if (data.Value != origVerticalScrollbarValue && origVerticalScrollbarValue < data.Maximum)
            {
                data.Value = origVerticalScrollbarValue;
            }

            // One page equals one screen of rows, and one small step moves by a single item.
            data.ViewportSize = _numberOfVisibleRows;
            data.LargeChange = _numberOfVisibleRows;
            data.SmallChange = 1;

            // The scroll bar is collapsed when there is nothing to scroll.
            if (_overrideVerticalMax == 0)
            {
                Grid.VerticalScrollBar.Visibility = Visibility.Collapsed;
            }
            else
            {
                Grid.VerticalScrollBar.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns the rectangle one easing step toward the target: each of position and size moves
        /// a quarter of the remaining gap.
        /// </summary>
        private Rect ArrangeChild(
            double elapsedTime,
            Point desiredPosition,
            Size desiredSize,
            Point currentPosition,
            Size currentSize)
        {
            // Example: current X 0 and target 100 give 25, then 43.75 on the next tick; after n
            // ticks the gap is 0.75^n of the start, about 6% after 10 ticks (0.5 s at 50 ms).
            var leftSlope = (desiredPosition.X - currentPosition.X) * .25;
            var topSlope = (desiredPosition.Y - currentPosition.Y) * .25;
            var widthSlope = (desiredSize.Width - currentSize.Width) * .25;
            var heightSlope = (desiredSize.Height - currentSize.Height) * .25;

            return new Rect(
                currentPosition.X + leftSlope,
                currentPosition.Y + topSlope,
                currentSize.Width + widthSlope,
                currentSize.Height + heightSlope);
        }

        /// <summary>
        /// Positions the cells built by the last measure. Columns are stacked left to right and
        /// cells top to bottom in list order, and hidden ones are moved off-screen.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var elapsedTime = Math.Max(0, (DateTime.Now - _lastArrange).TotalSeconds);

            double currentHeight = 0;
            double totalWidth = 0;

            _lastArrange = DateTime.Now;

            // Keeps the clip the same size as the panel so off-screen and partly arranged children
            // are cut off.
            _clipRG.Rect = new Rect(0, 0, finalSize.Width, finalSize.Height);

            // hide the lesser known brethren
            if (_hiddenCells.Count > 0)
            {
                for (var i = 0; i < _hiddenCells.Count; i++)
                {
                    var lqc = _hiddenCells[i];
                    // The -10000 offset places scrolled-past items outside the clip, while their
                    // natural size is kept.
                    lqc.Value.Arrange(new Rect(-10000, -10000, lqc.Value.DesiredSize.Width, lqc.Value.DesiredSize.Height));
                }
            }

            // Runs here so the scroll bar reflects the values the preceding measure just computed.
            UpdateScrollInfo();

            // show the visible rows
            if (_visibleCells.Count > 0)
            {
                double currentWidth = 0;
                double startingWidth = 0;
                var rowIndex = 0;

                // Walks columns 0 to _numberOfColumns; y restarts at 0 for each column, and only
                // visible cells advance it.
                for (var columnIndex = 0; columnIndex <= _numberOfColumns; columnIndex++)
                {
                    var columnCells = _visibleCells.Where(x => x.ColumnIndex == columnIndex);
                    foreach (var cp in columnCells)
                    {
                        // Animated path: each child moves a quarter of the way toward its slot on
                        // each arrange, and the timer's repeated invalidations complete the
                        // motion.
                        if (!_disableAnimation)
                        {
                            if (cp.IsVisible)
                            {
                                cp.Value.Opacity = 1;
                                var desiredPosition = new Point(currentWidth, currentHeight);
                                var desiredSize = cp.Value.DesiredSize;
                                // The stored point from the previous arrange is the starting
                                // point; passing DesiredSize as the current size makes the size
                                // reach its target at once.
                                var currentPosition =
                                    (Point)cp.Value.GetValue(CurrentPositionProperty);
                                var currentSize =
                                    cp.Value.DesiredSize;
                                var arrangeChildRect = ArrangeChild(
                                    elapsedTime,
                                    desiredPosition,
                                    desiredSize,
                                    currentPosition,
                                    currentSize);
                                Point topLeft = arrangeChildRect.TopLeft;
                                // Stored before arranging so the next tick continues from this
                                // point.
                                cp.Value.SetValue(CurrentPositionProperty, topLeft);
                                cp.Value.Arrange(arrangeChildRect);
                                currentHeight += cp.Value.DesiredSize.Height;
                            }
                            else
                            {
                                var desiredPosition = new Point(
                                    currentWidth, currentHeight);
                                var desiredSize = cp.Value.DesiredSize;
                                var currentPosition =
                                    (Point)cp.Value.GetValue(CurrentPositionProperty);
                                var currentSize =
                                    cp.Value.DesiredSize;
                                // Hidden overflow cells are parked off-screen and made
                                // transparent, but their stored point still moves toward their
                                // slot, so when they become visible they ease in from near it.
                                var originalArrangeChildRect = new Rect(-10000, -10000, cp.Value.DesiredSize.Width, cp.Value.DesiredSize.Height);

                                var arrangeChildRect = ArrangeChild(
                                    elapsedTime,
                                    desiredPosition,
                                    desiredSize,
                                    currentPosition,
                                    currentSize);
                                Point topLeft = arrangeChildRect.TopLeft;
                                cp.Value.SetValue(CurrentPositionProperty, topLeft);
                                cp.Value.Arrange(originalArrangeChildRect);
                                cp.Value.Opacity = 0;
                            }
                        }
                        else
                        {
                            // Non-animated path, used while scrolling: children go straight to
                            // their slots, and the stored point is set to that slot so a later
                            // animation starts from there.
                            if (cp.IsVisible)
                            {
                                cp.Value.Opacity = 1;
                                var desiredPosition = new Point(currentWidth, currentHeight);
                                var desiredSize = cp.Value.DesiredSize;
                                var currentPosition = (Point)cp.Value.GetValue(CurrentPositionProperty);
                                var currentSize = cp.Value.DesiredSize;

                                var value = new Rect(desiredPosition, desiredSize);
                                Point topLeft = value.TopLeft;
                                cp.Value.SetValue(CurrentPositionProperty, topLeft);
                                cp.Value.Arrange(value);
                                currentHeight += cp.Value.DesiredSize.Height;
                            }
                            else
                            {
                                var desiredPosition = new Point(currentWidth, currentHeight);
                                var desiredSize = cp.Value.DesiredSize;
                                var currentPosition = (Point)cp.Value.GetValue(CurrentPositionProperty);
                                var currentSize = cp.Value.DesiredSize;

                                var oldValue = new Rect(desiredPosition, desiredSize);
                                // Hidden cells are parked off-screen, and their stored point is
                                // set to their slot.
                                var value = new Rect(-10000, -10000, cp.Value.DesiredSize.Width, cp.Value.DesiredSize.Height);

                                Point topLeft = oldValue.TopLeft;
                                cp.Value.SetValue(CurrentPositionProperty, topLeft);
                                cp.Value.Arrange(value);
                                cp.Value.Opacity = 0;
                            }
                        }

                        rowIndex++;
                    }

                    rowIndex = 0;
                    if (columnCells.Count() > 0)
                    {
                        // The next column starts after this column's first cell width plus the
                        // gutter; measure gave the resizable cells in a column a common width.
                        currentWidth += columnCells.FirstOrDefault().Value.DesiredSize.Width + _gutterWidth;
                        startingWidth += columnCells.Sum(x => x.Value.DesiredSize.Height);
                        totalWidth += columnCells.Sum(x => x.Value.DesiredSize.Width) + _gutterWidth;
                        currentHeight = 0;
                    }
                }
            }

            // Signals to the control that an arrange has run for a column-change resize.
            if (Grid != null && Grid.ResizeBasedOnColumnChange)
            {
                ArrangeRaisedOnColumnChange = true;
            }

            // Clears the new-source flag so the scroll reset in MeasureOverride happens only once
            // per new source.
            if (Grid != null && Grid.ItemsSourceInitialized)
            {
                Grid.ItemsSourceInitialized = false;
            }

            return finalSize;
        }

        /// <summary>
        /// Sets up a 50 ms render-priority timer that invalidates arrange, and starts or stops it
        /// as the panel's visibility changes.
        /// </summary>
        private void InitializeAnimationTimer()
        {
            // Bound to this panel's Dispatcher, so ticks run on the UI thread that owns the panel.
            _animationTimer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher);
            _animationTimer.Interval = TimeSpan.FromSeconds(.05);
            _animationTick = (s, e) => InvalidateArrange();
            _animationTimer.Tick += _animationTick;

            // The timer runs only while the panel is visible and animation is enabled;
            // _disableAnimation is read only when visibility changes.
            _isVisibleChangedHandler =
                (s, e) =>
                {
                    if (!_disableAnimation)
                    {
                        if ((bool)e.NewValue)
                        {
                            _animationTimer.Start();
                        }
                        else
                        {
                            _animationTimer.Stop();
                        }
                    }
                    else
                    {
                        _animationTimer.Stop();
                    }
                };
            IsVisibleChanged += _isVisibleChangedHandler;
        }

        /// <summary>
        /// Detaches the timer tick and visibility handlers added during construction, so neither
        /// reaches this panel after it is unloaded.
        /// </summary>
        private void LiquidQuotePanel_Unloaded(object sender, RoutedEventArgs e)
        {
            _animationTimer.Tick -= _animationTick;
            IsVisibleChanged -= _isVisibleChangedHandler;
        }
    }
}
