/*
 * Handles pointer movement over the chart, with one handler for time-based bars and a parallel one
 * for the Point & Figure style. Each handler converts the pointer's X position to a bar number,
 * raises MouseMoveBar and moves the custom cursors. It then branches on Mode to drag-scroll, drag
 * a drawing-object handle, track the crosshair or zoom, or, by default, hit-test drawing objects,
 * handles and plotted objects for hover handles, cursors and tooltips. Fields shared with the rest
 * of the partial class, such as HandleMouseOver, _lastCdoMouseOver, _toolTip, _dataWindow,
 * _barAtStartOfDrag and the padding fields, carry over between moves, so each call builds on what
 * the previous call left. Both handlers end by managing the single tooltip and the data window on
 * canvasTooltips. LimitValue and the two tooltip helpers supply value clamping and tooltip
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Events;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;
using Tellevex.WealthLab.Models;
using Point = System.Windows.Point;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace Tellevex.WealthLab.Chart.UserControls
{
    /// <summary>
    /// Interaction logic for Chart.xaml
    /// </summary>
    public partial class Chart
      : UserControl,
        IChartHost
    {
        /// <summary>
        /// Handles mouse movement over the chart.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void MouseMove(
          MouseEventArgs e)
        {
            // While _handlingMouseLeftButtonUp is set, nothing below runs, including the
            // data-window update at the end.
            if (this._handlingMouseLeftButtonUp)
            {
                return;
            }
            // _drawingObjectOver is cleared on every move that reaches this point, and nothing
            // later in this method sets it again.
            this._drawingObjectOver = null;
            // The position is relative to the whole chart control, not to a pane; the pane-local Y
            // used for hit tests is derived later by subtracting the pane's Top.
            Point point = e.GetPosition((IInputElement)this);
            if (this.Panes == null)
                return;
            // If the pointer is over a price pane's menu panel, the move is dropped entirely, so
            // no hover, tooltip, drag or data-window update happens.
            foreach (ChartPane chartPane in this.Panes)
            {
                if (chartPane.IsPricePane && chartPane.pnlPaneMenu.IsMouseOver)
                {
                    return;
                }
            }
            // Negative bar numbers count as off-chart. The range checks below require 0..EndBar,
            // and the mode switch runs only when the result is not -1.
            int mouseBar = this.ConvertXToBar(point.X);
            // Subscribers receive the raw bar number even when it is outside 0..EndBar, including
            // negative values.
            if (this.MouseMoveBar != null)
            {
                this.MouseMoveBar((object)this, new BarNumberEventArgs(mouseBar));
            }
            this.MoveCustomCursors(point.X, point.Y);
            // When the pointer is past either end of the data, the date text and _barMouseIsOver
            // keep their last in-range values.
            if (mouseBar >= 0 && mouseBar <= this.EndBar)
            {
                this.UpdateDateText(mouseBar);
                this._barMouseIsOver = mouseBar;
            }
            // Every pane closes its indicator label popups on every move, but label values are
            // refreshed only for an in-range bar.
            foreach (ChartPane pane in this.Panes)
            {
                pane.CloseIndicatorLabelPopups();
                if (mouseBar >= 0 && mouseBar <= this.EndBar)
                {
                    pane.UpdateIndicatorLabelValues(mouseBar);
                }
            }
            // toolTip stays null unless the default branch finds a plotted object under the
            // pointer. A null here causes any tooltip already shown to be removed after the
            // switch.
            ChartToolTip toolTip = null;
            // The whole mode switch and the tooltip handling run only when the bar is not -1, so
            // an existing tooltip stays in place for that value.
            if (mouseBar != -1)
            {
                switch (this.Mode)
                {
                    case ChartMode.DragScroll:
                        // barDelta is measured from the bar where the drag began. For example, a
                        // drag that started at bar 50 and is now at bar 47 gives -3, and with
                        // Offset 10 this gives newOffset 7.
                        if (mouseBar == this._barAtStartOfDrag)
                            break;
                        int barDelta = mouseBar - this._barAtStartOfDrag;
                        // At StartBar 0 a positive delta is ignored, so scrolling stops at that
                        // end, while a zero or negative delta is still applied.
                        if (this.StartBar != 0 || barDelta <= 0)
                        {
                            int newOffset = this.Offset + barDelta;
                            // A negative offset is not clamped; the move is simply ignored.
                            if (newOffset >= 0)
                            {
                                // The enforced start bar is unlocked before ScrollToOffset, and
                                // Scrolled is raised afterwards with the scroll bar's current
                                // value as a ThumbTrack event.
                                this.UnlockEnforcedStartBar();
                                this.ScrollToOffset(newOffset);
                                if (this.Scrolled != null)
                                {
                                    this.Scrolled((object)this, new ScrollEventArgs(ScrollEventType.ThumbTrack, this.scroll.Value));
                                    break;
                                }
                                break;
                            }
                            break;
                        }
                        break;
                    case ChartMode.DragHandle:
                        // This branch relies on HandleMouseOver having been set by an earlier
                        // default-mode move; it reads it without a null check.
                        ChartPane handlePane = this.HandleMouseOver.Pane;
                        Bars bars = handlePane.Chart.Bars;
                        // Dragging left of the first bar, where newBar is negative, leaves the
                        // handle where it is for this move.
                        int newBar = this.ConvertXToBar(point.X);
                        if (newBar < 0)
                            break;
                        double newValue = handlePane.ConvertYToValue(point.Y, true);
                        int oldBar = this.HandleMouseOver.Bar;
                        double oldValue = this.HandleMouseOver.Value;
                        // The target value is clamped to the pane's MinValue..MaxValue range
                        // through LimitValue.
                        double newHandleValue = this.LimitValue(newValue, handlePane);
                        // This keeps the object's handles shown for the whole drag, even if the
                        // pointer leaves the object's outline.
                        this.HandleMouseOver.DrawingObject.HandlesVisible = true;
                        // A Mover handle shifts the whole object. The bar and value shifts are
                        // taken from the grabbed handle's old position and then limited so that no
                        // handle leaves the pane or the data.
                        if (this.HandleMouseOver.HandleType == HandleType.Mover)
                        {
                            int barShift = newBar - oldBar;
                            double valueShift = newHandleValue - oldValue;
                            double maxHandleValue = this.HandleMouseOver.DrawingObject.Handles.Max<ChartDrawingObjectHandle>((Func<ChartDrawingObjectHandle, double>)(item => item.Value));
                            double minHandleValue = this.HandleMouseOver.DrawingObject.Handles.Min<ChartDrawingObjectHandle>((Func<ChartDrawingObjectHandle, double>)(item => item.Value));
                            int minHandleBar = this.HandleMouseOver.DrawingObject.Handles.Min<ChartDrawingObjectHandle>((Func<ChartDrawingObjectHandle, int>)(item => item.Bar));
                            int maxHandleBar = this.HandleMouseOver.DrawingObject.Handles.Max<ChartDrawingObjectHandle>((Func<ChartDrawingObjectHandle, int>)(item => item.Bar));
                            // Only one value limit is applied per move, with the top checked
                            // first. For example, a highest handle at 98 with valueShift +5 and
                            // MaxValue 100 gives valueShift 2.
                            if (maxHandleValue + valueShift >= handlePane.MaxValue)
                            {
                                valueShift = handlePane.MaxValue - maxHandleValue;
                            }
                            else if (minHandleValue + valueShift <= handlePane.MinValue)
                            {
                                valueShift = handlePane.MinValue - minHandleValue;
                            }
                            // Bar limits work the same way. For example, a lowest handle at bar 3
                            // with barShift -5 gives barShift -3, and the upper limit is the last
                            // index, bars.Count - 1.
                            if (minHandleBar + barShift < 0)
                            {
                                barShift = -minHandleBar;
                            }
                            else if (maxHandleBar + barShift > bars.Count - 1)
                            {
                                barShift = bars.Count - 1 - maxHandleBar;
                            }
                            // Handles are moved by setting their Date from the bar series at the
                            // shifted index rather than setting Bar. The index check skips any
                            // handle whose shifted bar still falls outside the data.
                            foreach (ChartDrawingObjectHandle handle in (IEnumerable<ChartDrawingObjectHandle>)this.HandleMouseOver.DrawingObject.Handles)
                            {
                                int index = handle.Bar + barShift;
                                if (index >= 0 && index < bars.Count)
                                {
                                    handle.Date = bars.Date[index];
                                    handle.Value += valueShift;
                                }
                            }
                        }
                        else
                        {
                            // Any other handle reshapes the object: only this handle moves. Its
                            // date uses newBar capped at the last bar, so dragging past the right
                            // end pins it to the final bar.
                            this.HandleMouseOver.Value = newHandleValue;
                            this.HandleMouseOver.Date = bars.Date[Math.Min(newBar, bars.Count - 1)];
                            // The object's Mover handles are hidden while a single handle is being
                            // dragged.
                            foreach (ChartDrawingObjectHandle handle in (IEnumerable<ChartDrawingObjectHandle>)this.HandleMouseOver.DrawingObject.Handles)
                            {
                                if (handle.HandleType == HandleType.Mover)
                                {
                                    handle.IsVisible = false;
                                }
                            }
                        }
                        // Handles are positioned and the object is redrawn after either kind of
                        // change.
                        this.HandleMouseOver.DrawingObject.PositionHandles();
                        this.HandleMouseOver.DrawingObject.Update();
                        break;
                    case ChartMode.CrossHair:
                        // In crosshair mode the cursor follows the pointer only while a crosshair
                        // drag is active.
                        if (this._draggingCrossHair)
                        {
                            this.UpdateCrossHairCursor(point.X, point.Y);
                            break;
                        }
                        break;
                    case ChartMode.Zoom:
                        // While a zoom drag is active, the bar under the pointer becomes the zoom
                        // end and the zoom cursor is moved to it.
                        if (this._zooming)
                        {
                            this._zoomEndBar = mouseBar;
                            this.PositionZoomCursor(mouseBar);
                            break;
                        }
                        break;
                    default:
                        ChartDrawingObject drawingObject = null;
                        // HandleMouseOver is cleared on each default-mode move, so it reflects
                        // only what is under the pointer now. A later DragHandle move depends on
                        // the value left here.
                        this.HandleMouseOver = null;
                        ChartPane paneAtY = this.GetPaneAtY(point.Y);
                        if (paneAtY != null)
                        {
                            // Drawing objects and handles are hit-tested with pane-local Y, while
                            // X stays relative to the control.
                            double paneY = point.Y - paneAtY.Top;
                            // The first drawing object under the pointer wins; all of its handles
                            // are made visible and repositioned.
                            foreach (ChartDrawingObject chartDrawingObject in paneAtY.DrawingObjects)
                            {
                                if (chartDrawingObject.IsMouseOver(point.X, paneY, mouseBar))
                                {
                                    drawingObject = chartDrawingObject;
                                    foreach (ChartDrawingObjectHandle handle in (IEnumerable<ChartDrawingObjectHandle>)chartDrawingObject.Handles)
                                    {
                                        handle.IsVisible = true;
                                        handle.Reposition();
                                    }
                                    break;
                                }
                            }
                            // A separate pass checks every object's handles, so the handle found
                            // may belong to an object other than the hovered one. The first hit
                            // stops both loops.
                            foreach (ChartDrawingObject chartDrawingObject in paneAtY.DrawingObjects)
                            {
                                foreach (ChartDrawingObjectHandle handle in (IEnumerable<ChartDrawingObjectHandle>)chartDrawingObject.Handles)
                                {
                                    if (handle.IsMouseOver(point.X, paneY))
                                    {
                                        this.HandleMouseOver = handle;
                                        break;
                                    }
                                }
                                if (this.HandleMouseOver != null)
                                    break;
                            }
                            // In Draw mode the cursor is a Hand over a handle and SizeWE during a
                            // padding drag. Otherwise the custom cursors are cleared and the Arrow
                            // is shown.
                            if (this.Mode == ChartMode.Draw)
                            {
                                if (this.HandleMouseOver != null)
                                {
                                    this.Cursor = Cursors.Hand;
                                }
                                else if (this._changingPadding)
                                {
                                    this.Cursor = Cursors.SizeWE;
                                }
                                else
                                {
                                    this.ClearCustomCursors();
                                    this.Cursor = Cursors.Arrow;
                                }
                            }
                            // Plotted-object tooltips are looked up only when the pointer is not
                            // over a handle.
                            if (this.HandleMouseOver == null)
                            {
                                ChartToolTip plottedObjectToolTip = this.GetPlottedObjectToolTip(paneAtY, mouseBar, e);
                                if (plottedObjectToolTip != null)
                                {
                                    toolTip = plottedObjectToolTip;
                                }
                            }
                        }
                        // When the hovered object changes, the previous object's handles are
                        // hidden. Moving off every object stores null, so the next object hovered
                        // triggers this again.
                        if (drawingObject != this._lastCdoMouseOver)
                        {
                            if (this._lastCdoMouseOver != null)
                            {
                                foreach (ChartDrawingObjectHandle handle in (IEnumerable<ChartDrawingObjectHandle>)this._lastCdoMouseOver.Handles)
                                    handle.IsVisible = false;
                            }
                            this._lastCdoMouseOver = drawingObject;
                        }
                        // During a padding drag the pad position follows the pointer.
                        // addedSyntheticBars is the distance from _padSpaceStartBar; for example,
                        // a start of 100 with the pointer at 95 adds 5 synthetic bars.
                        if (this._changingPadding)
                        {
                            this.UnlockEnforcedStartBar();
                            this._padSpaceBar = mouseBar;
                            this.PositionPadSpaceElements();
                            int addedSyntheticBars = this._padSpaceStartBar - this._padSpaceBar;
                            this.Bars.SyntheticBars += addedSyntheticBars;
                            // Each comparison series' first indicator is trimmed from the end, or
                            // extended by repeating its last value, until its length equals
                            // Bars.Count.
                            foreach (IndicatorDescriptor comparison in (IEnumerable<IndicatorDescriptor>)this.Indicators.ComparisonList)
                            {
                                DataSeries comparisonData = comparison.Indicators[0];
                                while (comparisonData.Count > this.Bars.Count)
                                    comparisonData.Delete(comparisonData.Count - 1);
                                while (comparisonData.Count < this.Bars.Count)
                                    comparisonData.DuplicateLast();
                            }
                            // _padSpaceBar is recomputed from the bar count, replacing the mouse
                            // bar assigned above, before the chart is cleared and regenerated.
                            this._padSpaceBar = this.Bars.Count - 1 - this.Bars.SyntheticBars;
                            this.Clear();
                            this.Regenerate();
                            // The padding-changed event is raised only when the synthetic bar
                            // count actually changed on this move.
                            if (addedSyntheticBars != 0 && this._chartPaddingChangedEvent != null)
                                this._chartPaddingChangedEvent((object)this, EventArgs.Empty);
                        }
                        else if (this.AllowPaddingSpace)
                        {
                            // The padding line's hit zone is 4 pixels either side of its
                            // Canvas.Left, or of the start bar's X plus 4 when no line exists. For
                            // example, with the line at 500 a pointer at 503 is inside the zone.
                            double paddingX = this.ConvertBarToX(this._padSpaceStartBar) + 4.0;
                            if (this._paddingLine != null)
                                paddingX = Canvas.GetLeft((UIElement)this._paddingLine);
                            if (Math.Abs(paddingX - point.X) <= 4.0)
                            {
                                if (this._paddingLine != null)
                                    this._paddingLine.Visibility = Visibility.Visible;
                                // In Erase, Zoom and Draw modes the custom cursors are kept while
                                // the SizeWE cursor is shown.
                                if (this.Mode != ChartMode.Erase && this.Mode != ChartMode.Zoom && this.Mode != ChartMode.Draw)
                                    this.ClearCustomCursors();
                                this.Cursor = Cursors.SizeWE;
                            }
                            else
                            {
                                if (this._paddingLine != null)
                                    this._paddingLine.Visibility = Visibility.Collapsed;
                                // Away from the padding line and off any handle, the system cursor
                                // is hidden in Erase, Draw and Zoom modes. In every other mode the
                                // custom cursors are cleared and the Arrow is shown.
                                if (this.HandleMouseOver == null)
                                {
                                    if (this.Mode != ChartMode.Erase && this.Mode != ChartMode.Draw && this.Mode != ChartMode.Zoom)
                                    {
                                        this.ClearCustomCursors();
                                        this.Cursor = Cursors.Arrow;
                                    }
                                    else
                                        this.Cursor = Cursors.None;
                                }
                            }
                        }
                        // The trackball is drawn on every pane for an in-range bar, but never for
                        // the Point & Figure style.
                        if (this.IsTrackBallVisible && !this.IsPnFChartStyle && (mouseBar >= 0 && mouseBar <= this.EndBar))
                        {
                            foreach (ChartPane chartPane in this.Panes)
                            {
                                this.TrackBallBar = mouseBar;
                                chartPane.RenderTrackBall(mouseBar);
                            }
                            break;
                        }
                        break;
                }
                // Only one tooltip lives in canvasTooltips at a time. A different tooltip replaces
                // the old one at z-index 10, and the position and content are refreshed on every
                // move even when the tooltip is unchanged.
                if (toolTip != null)
                {
                    if (this._toolTip != toolTip)
                    {
                        if (this._toolTip != null)
                            this.canvasTooltips.Children.Remove((UIElement)this._toolTip);
                        this._toolTip = toolTip;
                        this.canvasTooltips.Children.Add((UIElement)this._toolTip);
                        Panel.SetZIndex((UIElement)this._toolTip, 10);
                    }
                    this.SetTipPosition(this._toolTip, point);
                    this._toolTip.UpdateToolTip(mouseBar);
                }
                else if (this._toolTip != null)
                {
                    this.canvasTooltips.Children.Remove((UIElement) this._toolTip);
                    this._toolTip = null;
                }
            }
            // The data window is created on first use at (4, 36). It jumps to a fifth of the chart
            // width when the pointer is inside its area; for example, a 150x80 window with the
            // pointer at (100, 50) moves, because 100 < 156 and 50 < 116.
            if (this.EnableDataWindow)
            {
                if (this._dataWindow == null)
                {
                    this._dataWindow = new DataWindow();
                    Canvas.SetLeft((UIElement)this._dataWindow, 4.0);
                    Canvas.SetTop((UIElement)this._dataWindow, 36.0);
                    this.canvasTooltips.Children.Add((UIElement)this._dataWindow);
                }
                if (point.X < this._dataWindow.ActualWidth + 6.0 && point.Y < this._dataWindow.ActualHeight + 36.0)
                    Canvas.SetLeft((UIElement)this._dataWindow, this.ActualWidth / 5.0);
                else
                    Canvas.SetLeft((UIElement)this._dataWindow, 4.0);
                // The data window receives mouseBar as is, even when it is out of range or -1.
                this._dataWindow.Update(this, mouseBar);
            }
            else
            {
                // When the data window is disabled, an existing window is removed and dropped. The
                // return only ends the method early, since nothing follows.
                if (this._dataWindow == null)
                    return;
                this.canvasTooltips.Children.Remove((UIElement)this._dataWindow);
                this._dataWindow = null;
            }
        }

        /// <summary>
        /// Mouse Move event handler for the Point&amp;Figure chart style
        /// </summary>
        /// <param name="e">Event args</param>
        private void PnFMouseMove(
          MouseEventArgs e)
        {
            // The Point & Figure handler follows the same sequence as MouseMove. It has no date
            // text, indicator labels, padding drag or trackball, and it uses the PnF bar list and
            // offset.
            if (this._handlingMouseLeftButtonUp)
            {
                return;
            }
            this._drawingObjectOver = null;
            Point point = e.GetPosition((IInputElement)this);
            if (this.Panes == null)
                return;
            foreach (ChartPane chartPane in this.Panes)
            {
                if (chartPane.IsPricePane && chartPane.pnlPaneMenu.IsMouseOver)
                {
                    return;
                }
            }
            int mouseBar = this.ConvertXToBar(point.X);
            if (this.MouseMoveBar != null)
            {
                this.MouseMoveBar((object)this, new BarNumberEventArgs(mouseBar));
            }
            this.MoveCustomCursors(point.X, point.Y);
            // Bars are range-checked against PnFEndBar rather than EndBar.
            if (mouseBar >= 0 && mouseBar <= this.PnFEndBar)
            {
                this._barMouseIsOver = mouseBar;
            }
            ChartToolTip toolTip = null;
            if (mouseBar != -1)
            {
                switch (this.Mode)
                {
                    case ChartMode.DragScroll:
                        // lastBarRight is the right edge of the last PnF bar. For example, a
                        // centre at X 400 with BarWidth 10 gives 405; at PnFStartBar 0 and with an
                        // axis width of 500, everything fits and there is nothing to scroll.
                        double lastBarRight = this.XAxis.ConvertToX(this.PnFBars.Count - 1) + this.XAxis.BarWidth / 2.0;
                        if (this.PnFStartBar == 0 && lastBarRight <= this.XAxis.Width || mouseBar == this._barAtStartOfDrag)
                            break;
                        int barDelta = mouseBar - this._barAtStartOfDrag;
                        // As in the bar chart handler, a positive delta at the first bar is
                        // ignored and a negative resulting offset drops the move.
                        if (this.PnFStartBar == 0 && barDelta > 0)
                            break;
                        int newOffset = this.PnFOffSet + barDelta;
                        if (newOffset < 0)
                            break;
                        // Unlike the bar chart path, Scrolled is raised before PnFOffSet changes,
                        // and the chart is rebuilt with GenerateChart instead of ScrollToOffset.
                        this.UnlockEnforcedPnFStartBar();
                        if (this.Scrolled != null)
                            this.Scrolled((object)this, new ScrollEventArgs(ScrollEventType.ThumbTrack, this.scroll.Value));
                        this.PnFOffSet = newOffset;
                        this.GenerateChart();
                        break;
                    case ChartMode.DragHandle:
                        ChartPane handlePane = this.HandleMouseOver.Pane;
                        // PnF handles are positioned by each PnF bar's StartDate rather than by a
                        // Bars date series.
                        List<PnFBar> pnFbars = handlePane.Chart.PnFBars;
                        int newBar = this.ConvertXToBar(point.X);
                        if (newBar < 0)
                            break;
                        double newValue = handlePane.ConvertYToValue(point.Y, true);
                        int oldBar = this.HandleMouseOver.Bar;
                        double oldValue = this.HandleMouseOver.Value;
                        double newHandleValue = this.LimitValue(newValue, handlePane);
                        this.HandleMouseOver.DrawingObject.HandlesVisible = true;
                        if (this.HandleMouseOver.HandleType == HandleType.Mover)
                        {
                            int barShift = newBar - oldBar;
                            double valueShift = newHandleValue - oldValue;
                            double maxHandleValue = this.HandleMouseOver.DrawingObject.Handles.Max<ChartDrawingObjectHandle>((Func<ChartDrawingObjectHandle, double>)(item => item.Value));
                            double minHandleValue = this.HandleMouseOver.DrawingObject.Handles.Min<ChartDrawingObjectHandle>((Func<ChartDrawingObjectHandle, double>)(item => item.Value));
                            int minHandleBar = this.HandleMouseOver.DrawingObject.Handles.Min<ChartDrawingObjectHandle>((Func<ChartDrawingObjectHandle, int>)(item => item.Bar));
                            int maxHandleBar = this.HandleMouseOver.DrawingObject.Handles.Max<ChartDrawingObjectHandle>((Func<ChartDrawingObjectHandle, int>)(item => item.Bar));
                            if (maxHandleValue + valueShift >= handlePane.MaxValue)
                            {
                                valueShift = handlePane.MaxValue - maxHandleValue;
                            }
                            else if (minHandleValue + valueShift <= handlePane.MinValue)
                            {
                                valueShift = handlePane.MinValue - minHandleValue;
                            }
                            if (minHandleBar + barShift < 0)
                            {
                                barShift = -minHandleBar;
                            }
                            else if (maxHandleBar + barShift > pnFbars.Count - 1)
                            {
                                barShift = pnFbars.Count - 1 - maxHandleBar;
                            }
                            foreach (ChartDrawingObjectHandle handle in (IEnumerable<ChartDrawingObjectHandle>)this.HandleMouseOver.DrawingObject.Handles)
                            {
                                int index = handle.Bar + barShift;
                                if (index >= 0 && index < pnFbars.Count)
                                {
                                    // The date is reassigned only when the bar shift is non-zero.
                                    // A purely vertical move changes only Value.
                                    if (barShift != 0)
                                    {
                                        handle.Date = pnFbars[index].StartDate;
                                    }
                                    handle.Value += valueShift;
                                }
                            }
                        }
                        else
                        {
                            this.HandleMouseOver.Value = newHandleValue;
                            // A single dragged handle takes the StartDate of newBar, capped at the
                            // last PnF bar.
                            this.HandleMouseOver.Date = pnFbars[Math.Min(newBar, pnFbars.Count - 1)].StartDate;
                            foreach (ChartDrawingObjectHandle handle in (IEnumerable<ChartDrawingObjectHandle>)this.HandleMouseOver.DrawingObject.Handles)
                            {
                                if (handle.HandleType == HandleType.Mover)
                                {
                                    handle.IsVisible = false;
                                }
                            }
                        }
                        this.HandleMouseOver.DrawingObject.PositionHandles();
                        this.HandleMouseOver.DrawingObject.Update();
                        break;
                    // Crosshair and zoom moves have no effect for this chart style.
                    case ChartMode.CrossHair:
                        break;
                    case ChartMode.Zoom:
                        break;
                    default:
                        // Hover detection, cursors and tooltip lookup match the default branch of
                        // MouseMove, without the padding and trackball steps.
                        ChartDrawingObject drawingObject = null;
                        this.HandleMouseOver = null;
                        ChartPane paneAtY = this.GetPaneAtY(point.Y);
                        if (paneAtY != null)
                        {
                            double paneY = point.Y - paneAtY.Top;
                            foreach (ChartDrawingObject chartDrawingObject in paneAtY.DrawingObjects)
                            {
                                if (chartDrawingObject.IsMouseOver(point.X, paneY, mouseBar))
                                {
                                    drawingObject = chartDrawingObject;
                                    foreach (ChartDrawingObjectHandle handle in (IEnumerable<ChartDrawingObjectHandle>)chartDrawingObject.Handles)
                                    {
                                        handle.IsVisible = true;
                                        handle.Reposition();
                                    }
                                    break;
                                }
                            }
                            foreach (ChartDrawingObject chartDrawingObject in paneAtY.DrawingObjects)
                            {
                                foreach (ChartDrawingObjectHandle handle in (IEnumerable<ChartDrawingObjectHandle>)chartDrawingObject.Handles)
                                {
                                    if (handle.IsMouseOver(point.X, paneY))
                                    {
                                        this.HandleMouseOver = handle;
                                        break;
                                    }
                                }
                                if (this.HandleMouseOver != null)
                                    break;
                            }
                            if (this.Mode == ChartMode.Draw)
                            {
                                if (this.HandleMouseOver != null)
                                {
                                    this.Cursor = Cursors.Hand;
                                }
                                else if (this._changingPadding)
                                {
                                    this.Cursor = Cursors.SizeWE;
                                }
                                else
                                {
                                    this.ClearCustomCursors();
                                    this.Cursor = Cursors.Arrow;
                                }
                            }
                            if (this.HandleMouseOver == null)
                            {
                                ChartToolTip plottedObjectToolTip = this.GetPlottedObjectToolTip(paneAtY, mouseBar, e);
                                if (plottedObjectToolTip != null)
                                {
                                    toolTip = plottedObjectToolTip;
                                }
                            }
                        }
                        // The previously hovered object's handles are hidden when the hover target
                        // changes.
                        if (drawingObject != this._lastCdoMouseOver)
                        {
                            if (this._lastCdoMouseOver != null)
                            {
                                foreach (ChartDrawingObjectHandle handle in (IEnumerable<ChartDrawingObjectHandle>)this._lastCdoMouseOver.Handles)
                                    handle.IsVisible = false;
                            }
                            this._lastCdoMouseOver = drawingObject;
                            break;
                        }
                        break;
                }
                // Tooltip replacement and positioning work as in MouseMove.
                if (toolTip != null)
                {
                    if (this._toolTip != toolTip)
                    {
                        if (this._toolTip != null)
                            this.canvasTooltips.Children.Remove((UIElement)this._toolTip);
                        this._toolTip = toolTip;
                        this.canvasTooltips.Children.Add((UIElement)this._toolTip);
                        Panel.SetZIndex((UIElement)this._toolTip, 10);
                    }
                    this.SetTipPosition(this._toolTip, point);
                    this._toolTip.UpdateToolTip(mouseBar);
                }
                else if (this._toolTip != null)
                {
                    this.canvasTooltips.Children.Remove((UIElement) this._toolTip);
                    this._toolTip = null;
                }
            }
            // The data window is handled exactly as in MouseMove, including the jump away from the
            // pointer.
            if (this.EnableDataWindow)
            {
                if (this._dataWindow == null)
                {
                    this._dataWindow = new DataWindow();
                    Canvas.SetLeft((UIElement)this._dataWindow, 4.0);
                    Canvas.SetTop((UIElement)this._dataWindow, 36.0);
                    this.canvasTooltips.Children.Add((UIElement)this._dataWindow);
                }
                if (point.X < this._dataWindow.ActualWidth + 6.0 && point.Y < this._dataWindow.ActualHeight + 36.0)
                    Canvas.SetLeft((UIElement)this._dataWindow, this.ActualWidth / 5.0);
                else
                    Canvas.SetLeft((UIElement)this._dataWindow, 4.0);
                this._dataWindow.Update(this, mouseBar);
            }
            else
            {
                if (this._dataWindow == null)
                    return;
                this.canvasTooltips.Children.Remove((UIElement)this._dataWindow);
                this._dataWindow = null;
            }
        }

        /// <summary>
        /// Limits the value of the handle such that it does not exceed the range of Y-axis of the Pane.
        /// </summary>
        /// <param name="handleValue">The value to be limited.</param>
        /// <param name="pane">The pane.</param>
        /// <returns>The limited value.</returns>
        private double LimitValue(double handleValue, ChartPane pane)
        {
            // For example, with MinValue 10 and MaxValue 20, 25 becomes 20, 5 becomes 10 and 15 is
            // returned unchanged. NaN fails both comparisons and is returned as is.
            if (handleValue > pane.MaxValue)
            {
                return pane.MaxValue;
            }
            if (handleValue < pane.MinValue)
            {
                return pane.MinValue;
            }
            return handleValue;
        }

        /// <summary>
        /// Returns the ChartToolTip (if any) for the PlottedObject in the associated ChartPane that the Mouse is currently over.
        /// </summary>
        private ChartToolTip GetPlottedObjectToolTip(ChartPane pane, int bar, MouseEventArgs e)
        {
            // Coordinates are relative to the chart control, not to the pane, and are passed as is
            // to IsMouseOver.
            var mousePos = e.GetPosition(this);
            // The list is walked in reverse, so objects later in PlottedObjects are checked first
            // and win where objects overlap.
            foreach (PlottedObject plottedObject in pane.PlottedObjects.AsEnumerable().Reverse())
            {
                // The PriceToolTips, IndicatorToolTips and FundamentalToolTips flags filter out
                // chart styles, series styles and fundamental glyphs before any hit test.
                if (!PriceToolTips && plottedObject is ChartStyle) continue;
                if (!IndicatorToolTips && (plottedObject is SeriesStyle || plottedObject is DualSeriesStyle)) continue;
                // A glyph is hit-tested against its own element. A glyph that returns no tooltip
                // lets the search continue to the next object instead of ending it.
                if (plottedObject is ChartGlyph)
                {
                    if (!FundamentalToolTips && plottedObject is FundamentalItemGlyph) continue;
                    if (!IsMouseOverChartGlyph(plottedObject as ChartGlyph, e)) continue;
                    var tt = plottedObject.GetToolTip();
                    if (tt != null)
                        return tt;
                    continue;
                }
                // For a non-glyph object the first hit ends the search, and its GetToolTip result
                // is returned even if it is null.
                if (!plottedObject.HasToolTip || !plottedObject.IsMouseOver(mousePos.X, mousePos.Y, bar)) continue;
                return plottedObject.GetToolTip();
            }
            return null;
        }

        /// <summary>
        /// Determines whether mouse is over the actual glyph. Needed because the size of the background square can be bigger (which is used by Xaml to position control and determine if the mouse is over it)...
        /// </summary>
        /// <param name="glyph">The Chart glyph.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs" /> instance containing the event data.</param>
        /// <returns><c>true</c> if mouse is actually over glyph; <c>false</c> otherwise.</returns>
        private bool IsMouseOverChartGlyph(ChartGlyph glyph, MouseEventArgs e)
        {
            // A glyph that cannot plot or has no tooltip never counts as hovered.
            if (!glyph.CanPlot || !glyph.HasToolTip) return false;
            var glyphElement = glyph.Glyph;
            if (glyphElement == null) return false;
            // The pointer position is taken relative to the glyph element itself, so the hit test
            // uses the element's own coordinates rather than its larger square.
            var mousePos = e.GetPosition(glyphElement);
            return glyphElement.IsMouseOver(mousePos.X, mousePos.Y);
        }

    }
}
