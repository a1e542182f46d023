/*
 * Manages overlay elements on canvasTooltips in create, position and hide steps. Each element is
 * built once on first use, gets its brushes again on later creates, and is placed from
 * ConvertBarToX, BarSpacing and the gridPanes size as they are at the time of the call. Z-indexes
 * 4, 5 and 20 stack the zoom rectangle, the cross-hair and the tool name. The left-button-up
 * handler ends zoom selections, handle and scroll drags and padding moves, and raises the chart's
 * zoom, drawing and padding notifications. Pane splitter releases are acted on only after layout,
 * so the panes are redrawn at their final heights.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.ChartStyles;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Events;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.UserControls
{
    /// <summary>
    /// Members of the chart that its other files (and the chart's hosts) use but that none of
    /// them declares: the wrappers of dependency properties registered in Chart.cs, the events
    /// raised in the other files, and the cursors (cross-hair, zoom, padding, custom) drawn on
    /// the tooltip canvas.
    /// </summary>
    public partial class Chart
    {
        #region Dependency property wrappers

        /// <summary>
        /// Each wrapper casts GetValue to the registered type and writes through SetValue. Code
        /// that uses these properties therefore goes through the same dependency property system as
        /// bindings and styles, change callbacks included.
        /// </summary>
        public Brush UpBarsBrush
        {
            get { return (Brush)GetValue(UpBarsBrushProperty); }
            set { SetValue(UpBarsBrushProperty, value); }
        }

        public Brush DownBarsBrush
        {
            get { return (Brush)GetValue(DownBarsBrushProperty); }
            set { SetValue(DownBarsBrushProperty, value); }
        }

        public Brush RightAxisLabelBrush
        {
            get { return (Brush)GetValue(RightAxisLabelBrushProperty); }
            set { SetValue(RightAxisLabelBrushProperty, value); }
        }

        public Brush LastPriceLabelBrush
        {
            get { return (Brush)GetValue(LastPriceLabelBrushProperty); }
            set { SetValue(LastPriceLabelBrushProperty, value); }
        }

        public Brush ChartBackground
        {
            get { return (Brush)GetValue(ChartBackgroundProperty); }
            set { SetValue(ChartBackgroundProperty, value); }
        }

        /// <summary>
        /// Number of bars between the newest bar and the last bar shown (0 shows the newest).
        /// </summary>
        public int Offset
        {
            get { return (int)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        /// <summary>
        /// Width of the plot area in pixels, without the right margin; the x axes follow it.
        /// </summary>
        public double PlotAreaWidth
        {
            get { return (double)GetValue(PlotAreaWidthProperty); }
            set { SetValue(PlotAreaWidthProperty, value); }
        }

        /// <summary>
        /// A price range chosen by the user for the price pane; used when MinPrice is 0 or more
        /// and MaxPrice is above it.
        /// </summary>
        public double MaxPrice
        {
            get { return (double)GetValue(MaxPriceProperty); }
            set { SetValue(MaxPriceProperty, value); }
        }

        /// <summary>
        /// MinPrice pairs with MaxPrice above. The user's range applies only when the two together
        /// meet the condition stated there.
        /// </summary>
        public double MinPrice
        {
            get { return (double)GetValue(MinPriceProperty); }
            set { SetValue(MinPriceProperty, value); }
        }

        public ScaleModeType PricePaneScale
        {
            get { return (ScaleModeType)GetValue(PricePaneScaleProperty); }
            set { SetValue(PricePaneScaleProperty, value); }
        }

        public double WatermarkOpacity
        {
            get { return (double)GetValue(WatermarkOpacityProperty); }
            set { SetValue(WatermarkOpacityProperty, value); }
        }

        public bool IsWaterMarkVisible
        {
            get { return (bool)GetValue(IsWaterMarkVisibleProperty); }
            set { SetValue(IsWaterMarkVisibleProperty, value); }
        }

        public bool IsLastCloseVisible
        {
            get { return (bool)GetValue(IsLastCloseVisibleProperty); }
            set { SetValue(IsLastCloseVisibleProperty, value); }
        }

        public bool IsPricePaneMenuVisiable
        {
            get { return (bool)GetValue(IsPricePaneMenuVisiableProperty); }
            set { SetValue(IsPricePaneMenuVisiableProperty, value); }
        }

        public bool IsExtendedHoursVisible
        {
            get { return (bool)GetValue(IsExtendedHoursVisibleProperty); }
            set { SetValue(IsExtendedHoursVisibleProperty, value); }
        }

        public bool IsPriceVolumeDistributionVisible
        {
            get { return (bool)GetValue(IsPriceVolumeDistributionVisibleProperty); }
            set { SetValue(IsPriceVolumeDistributionVisibleProperty, value); }
        }

        public bool ShowDividends
        {
            get { return (bool)GetValue(ShowDividendsProperty); }
            set { SetValue(ShowDividendsProperty, value); }
        }

        public bool ShowSplits
        {
            get { return (bool)GetValue(ShowSplitsProperty); }
            set { SetValue(ShowSplitsProperty, value); }
        }

        public bool ShowEarnings
        {
            get { return (bool)GetValue(ShowEarningsProperty); }
            set { SetValue(ShowEarningsProperty, value); }
        }

        public bool PriceToolTips
        {
            get { return (bool)GetValue(PriceToolTipsProperty); }
            set { SetValue(PriceToolTipsProperty, value); }
        }

        public bool IndicatorToolTips
        {
            get { return (bool)GetValue(IndicatorToolTipsProperty); }
            set { SetValue(IndicatorToolTipsProperty, value); }
        }

        public bool ShowAbbreviateLabels
        {
            get { return (bool)GetValue(ShowAbbreviateLabelsProperty); }
            set { SetValue(ShowAbbreviateLabelsProperty, value); }
        }

        /// <summary>
        /// The indicator series plotted, refreshed by the indicator manager when indicators are
        /// added or deleted.
        /// </summary>
        public List<DataSeries> PlottedIndicators
        {
            get { return (List<DataSeries>)GetValue(PlottedIndicatorsProperty); }
            set { SetValue(PlottedIndicatorsProperty, value); }
        }

        public ChartGlyphManager ChartGlyphs
        {
            get { return (ChartGlyphManager)GetValue(ChartGlyphManagerProperty); }
            set { SetValue(ChartGlyphManagerProperty, value); }
        }

        public IndicatorManager Indicators
        {
            get { return (IndicatorManager)GetValue(IndicatorsProperty); }
            set { SetValue(IndicatorsProperty, value); }
        }

        public DrawingObjectManager DrawingObjects
        {
            get { return (DrawingObjectManager)GetValue(DrawingObjectsProperty); }
            set { SetValue(DrawingObjectsProperty, value); }
        }

        #endregion

        #region Point-and-figure state

        /// <summary>
        /// Worked out from the type of the current ChartStyle on each read rather than stored, so
        /// it changes as soon as ChartStyle does.
        /// </summary>
        public bool IsPnFChartStyle
        {
            get { return ChartStyle is PnFChartStyle; }
        }

        /// <summary>
        /// Number of point-and-figure columns between the newest column and the last one shown.
        /// </summary>
        public int PnFOffSet { get; set; }

        /// <summary>
        /// Width of a point-and-figure column in pixels.
        /// </summary>
        public double PnFBarSpacing { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// A comparison symbol was added to or removed from the chart.
        /// </summary>
        public event EventHandler<SymbolEventArgs> ComparisonAddedEvent;
        public event EventHandler<SymbolEventArgs> ComparisonRemovedEvent;

        #endregion

        #region Mouse

        /// <summary>
        /// Ends what the left button started: a zoom selection is applied (between BeforeZoom and
        /// AfterZoom), a dragged handle or scroll ends, a moved padding is reported, and the mouse
        /// is released.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // _handlingMouseLeftButtonUp stays true while this handler runs, including while it
            // raises the zoom and padding events. The finally block clears it even if one of those
            // handlers throws.
            _handlingMouseLeftButtonUp = true;
            try
            {
                // Capture is released in every mode, which ends any drag that had captured the
                // mouse.
                ReleaseMouseCapture();
                _draggingCrossHair = false;
                if (Mode == ChartMode.Zoom && _zooming)
                {
                    _zooming = false;
                    HideZoomCursor();
                    // A zoom needs an end bar of 0 or more that differs from the start bar.
                    // Otherwise the selection is only hidden.
                    if (Bars != null && _zoomEndBar >= 0 && _zoomEndBar != _zoomStartBar)
                    {
                        // The bars are ordered and clamped, so dragging right to left also works.
                        // Start 50 and end 20 give the range 20 to 50, and an end past the last
                        // bar is cut to Bars.Count - 1.
                        int startBar = Math.Max(0, Math.Min(_zoomStartBar, _zoomEndBar));
                        int endBar = Math.Min(Bars.Count - 1, Math.Max(_zoomStartBar, _zoomEndBar));
                        if (_beforeZoomEvent != null)
                            _beforeZoomEvent(this, EventArgs.Empty);
                        // The zoom is applied by date, using the dates of the first and last
                        // selected bars.
                        SetBarSpacingForRange(Bars.Date[startBar], Bars.Date[endBar]);
                        if (_afterZoomEvent != null)
                            _afterZoomEvent(this, EventArgs.Empty);
                    }
                }
                else if (Mode == ChartMode.DragHandle)
                {
                    // After a handle drag the mode returns to Normal, and the drawing object
                    // manager is told that its objects changed.
                    Mode = ChartMode.Normal;
                    if (DrawingObjects != null)
                        DrawingObjects.RaiseDrawingObjectsChanged();
                }
                else if (Mode == ChartMode.DragScroll)
                {
                    Mode = ChartMode.Normal;
                }
                // Padding is checked separately from the mode, so a padding move is ended and
                // reported whatever the mode was.
                if (_changingPadding)
                {
                    _changingPadding = false;
                    if (_chartPaddingChangedEvent != null)
                        _chartPaddingChangedEvent(this, EventArgs.Empty);
                }
            }
            finally
            {
                _handlingMouseLeftButtonUp = false;
            }
        }

        /// <summary>
        /// Places a tooltip below and right of the mouse, or on the other side where it would leave
        /// the chart.
        /// </summary>
        private void SetTipPosition(ChartToolTip tip, Point point)
        {
            // Example: with the chart 800 wide, the mouse at x 700 and a tip 150 wide, 712 + 150
            // passes 800, so the tip moves left to 700 - 12 - 150 = 538. Math.Max keeps it from
            // going past the left or top edge.
            double left = point.X + 12;
            double top = point.Y + 12;
            if (left + tip.ActualWidth > ActualWidth)
                left = Math.Max(0, point.X - 12 - tip.ActualWidth);
            if (top + tip.ActualHeight > ActualHeight)
                top = Math.Max(0, point.Y - 12 - tip.ActualHeight);
            Canvas.SetLeft(tip, left);
            Canvas.SetTop(tip, top);
        }

        #endregion

        #region Custom cursors

        /// <summary>
        /// Created on first use, then only re-texted, shown and hidden.
        /// </summary>
        private TextBlock _customCursor;

        /// <summary>
        /// Shows the name of the drawing tool chosen next to the mouse until ClearCustomCursors.
        /// </summary>
        public void SetCustomCursor(string name)
        {
            if (_customCursor == null)
            {
                _customCursor = new TextBlock { FontSize = 10, IsHitTestVisible = false };
                // Z-index 20 puts the tool name above the cross-hair (5) and the zoom rectangle
                // (4) on the same canvas.
                Panel.SetZIndex(_customCursor, 20);
                canvasTooltips.Children.Add(_customCursor);
            }
            _customCursor.Text = name;
            // A null or empty name hides the label, but the mouse cursor is still set to the
            // cross.
            _customCursor.Visibility = string.IsNullOrEmpty(name) ? Visibility.Collapsed : Visibility.Visible;
            Cursor = Cursors.Cross;
        }

        public void ClearCustomCursors()
        {
            // Only hides the label, which stays on the canvas for the next SetCustomCursor.
            if (_customCursor != null)
                _customCursor.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The zoom, eraser and drawing-tool cursors follow the mouse.
        /// </summary>
        private void MoveCustomCursors(double x, double y)
        {
            // Cursors not yet created or currently hidden are skipped. Each visible one is placed
            // 2 pixels right of and below the mouse.
            foreach (FrameworkElement cursor in new FrameworkElement[] { cursorZoom, cursorEraser, _customCursor })
            {
                if (cursor != null && cursor.Visibility == Visibility.Visible)
                {
                    Canvas.SetLeft(cursor, x + 2);
                    Canvas.SetTop(cursor, y + 2);
                }
            }
        }

        #endregion

        #region Cross-hair

        private void CreateCrossHairCursorElements()
        {
            // All four elements are created together, so checking the vertical line alone tells
            // whether they exist.
            if (_crossHairVertical != null)
                return;
            _crossHairVertical = new Line { IsHitTestVisible = false };
            _crossHairHorizontal = new Line { IsHitTestVisible = false };
            _crossHairLabelDate = new TextBlock { FontSize = 10, Padding = new Thickness(3, 1, 3, 1) };
            _crossHairLabelValue = new TextBlock { FontSize = 10, Padding = new Thickness(3, 1, 3, 1) };
            _borderCrossHairLabelDate = new Border { Child = _crossHairLabelDate, IsHitTestVisible = false };
            _borderCrossHairLabelValue = new Border { Child = _crossHairLabelValue, IsHitTestVisible = false };
            foreach (UIElement element in new UIElement[] { _crossHairVertical, _crossHairHorizontal, _borderCrossHairLabelDate, _borderCrossHairLabelValue })
            {
                // Z-index 5 puts the cross-hair above the zoom rectangle (4) and below the custom
                // cursor (20).
                Panel.SetZIndex(element, 5);
                canvasTooltips.Children.Add(element);
            }
        }

        /// <summary>
        /// Moves the cross-hair to the bar and value under the point (chart coordinates) and tells
        /// CrossHairMoved.
        /// </summary>
        private void UpdateCrossHairCursor(double x, double y)
        {
            _crossHairBar = ConvertXToBar(x);
            // When no pane lies at y, the previous value is kept, and RenderCrossHairCursor then
            // hides the cross-hair because the pane is null.
            _crossHairPane = GetPaneAtY(y);
            if (_crossHairPane != null)
                _crossHairValue = _crossHairPane.ConvertYToValue(y, true);
            RenderCrossHairCursor();
            if (CrossHairMoved != null)
                CrossHairMoved(this, EventArgs.Empty);
        }

        private void RenderCrossHairCursor()
        {
            // The elements are created here if needed, so a render can be the first call.
            CreateCrossHairCursorElements();
            // Without bars, without a pane, or with a bar outside the series, the cross-hair is
            // hidden instead of drawn.
            if (Bars == null || _crossHairPane == null || _crossHairBar < 0 || _crossHairBar >= Bars.Count)
            {
                HideCrossHairCursor();
                return;
            }
            double x = ConvertBarToX(_crossHairBar);
            // The pane converts the value to a y inside itself, and adding the pane's Top places
            // that point on the canvas that spans all panes.
            double y = _crossHairPane.ConvertValueToY(_crossHairValue) + _crossHairPane.Top;
            // The horizontal line stops at the right margin, which is where the value label is
            // placed.
            double width = gridPanes.ActualWidth - GetRightMarginActualWidthByVisibility();

            foreach (Line line in new[] { _crossHairVertical, _crossHairHorizontal })
            {
                // Brushes are set again on every render, so a changed cross-hair brush shows on
                // the next mouse move.
                line.Stroke = CrossHairStrokeBrush;
                line.StrokeThickness = 1;
                line.Visibility = Visibility.Visible;
            }
            _crossHairVertical.X1 = _crossHairVertical.X2 = x;
            _crossHairVertical.Y1 = 0;
            _crossHairVertical.Y2 = gridPanes.ActualHeight;
            _crossHairHorizontal.X1 = 0;
            _crossHairHorizontal.X2 = width;
            _crossHairHorizontal.Y1 = _crossHairHorizontal.Y2 = y;

            // Intraday bars show the time as well as the date.
            _crossHairLabelDate.Text = Bars.IsIntraday ? Bars.Date[_crossHairBar].ToString("MM/dd/yyyy h:mm tt") : Bars.Date[_crossHairBar].ToString("MM/dd/yyyy");
            _crossHairLabelValue.Text = _crossHairPane.FormatChartValue(_crossHairValue);
            foreach (Border border in new[] { _borderCrossHairLabelDate, _borderCrossHairLabelValue })
            {
                border.Background = CrossHairBackgroundBrush;
                ((TextBlock)border.Child).Foreground = CrossHairForegroundBrush;
                border.Visibility = Visibility.Visible;
                // Measuring with unlimited space fills in DesiredSize now, before the next layout
                // pass, so the labels below can be centered on their current text.
                border.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            // The date label is centered on the bar, just below the bottom edge of the panes. The
            // value label sits at the right margin, centered on the horizontal line.
            Canvas.SetLeft(_borderCrossHairLabelDate, x - _borderCrossHairLabelDate.DesiredSize.Width / 2);
            Canvas.SetTop(_borderCrossHairLabelDate, gridPanes.ActualHeight);
            Canvas.SetLeft(_borderCrossHairLabelValue, width);
            Canvas.SetTop(_borderCrossHairLabelValue, y - _borderCrossHairLabelValue.DesiredSize.Height / 2);
        }

        private void HideCrossHairCursor()
        {
            foreach (UIElement element in new UIElement[] { _crossHairVertical, _crossHairHorizontal, _borderCrossHairLabelDate, _borderCrossHairLabelValue })
            {
                // Elements may not exist yet when this is called, so each one is checked for null.
                if (element != null)
                    element.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Zoom selection

        private void CreateZoomCursor()
        {
            // The rectangle is made only once. HideZoomCursor removes it from the canvas, so each
            // new selection adds it back here and refreshes its brushes.
            if (_zoomRect == null)
            {
                _zoomRect = new Rectangle { IsHitTestVisible = false, Opacity = 0.5 };
                // Z-index 4 keeps the selection under the cross-hair.
                Panel.SetZIndex(_zoomRect, 4);
            }
            _zoomRect.Fill = ZoomCursorFillBrush;
            _zoomRect.Stroke = ZoomCursorStrokeBrush;
            if (!canvasTooltips.Children.Contains(_zoomRect))
                canvasTooltips.Children.Add(_zoomRect);
            _zoomRect.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shades the bars from the zoom start bar to the given bar.
        /// </summary>
        private void PositionZoomCursor(int bar)
        {
            // Nothing is drawn before CreateZoomCursor has run, or for a negative bar.
            if (_zoomRect == null || bar < 0)
                return;
            // Example: with BarSpacing 10, a start bar at x 100 and the current bar at x 150, the
            // rectangle starts at 95 and is 60 wide, reaching half a bar spacing past each end
            // bar. Dragging left works because Min and Max swap the ends.
            double x1 = ConvertBarToX(Math.Min(_zoomStartBar, bar));
            double x2 = ConvertBarToX(Math.Max(_zoomStartBar, bar));
            Canvas.SetLeft(_zoomRect, x1 - BarSpacing / 2);
            Canvas.SetTop(_zoomRect, 0);
            _zoomRect.Width = Math.Max(0, x2 - x1 + BarSpacing);
            _zoomRect.Height = gridPanes.ActualHeight;
        }

        private void HideZoomCursor()
        {
            if (_zoomRect != null)
                canvasTooltips.Children.Remove(_zoomRect);
        }

        #endregion

        #region Padding space

        /// <summary>
        /// The padding line marks where the actual bars end and the padding (synthetic bars)
        /// begins; the arrows show it can be dragged.
        /// </summary>
        private void CreatePadSpaceElements()
        {
            // The line and both arrows are created together on the first call. Later calls only
            // refresh the brush.
            if (_paddingLine == null)
            {
                _paddingLine = new Line { StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 2, 2 }, Visibility = Visibility.Collapsed, IsHitTestVisible = false };
                // The up arrow has its tip at its origin and its base 6 pixels below, so placed at
                // top 0 it points up from the top edge. The down arrow mirrors it and sits at the
                // bottom edge.
                _paddingArrowUp = new Polygon { Points = new PointCollection { new Point(-4, 6), new Point(4, 6), new Point(0, 0) }, IsHitTestVisible = false };
                _paddingArrowDown = new Polygon { Points = new PointCollection { new Point(-4, -6), new Point(4, -6), new Point(0, 0) }, IsHitTestVisible = false };
                canvasTooltips.Children.Add(_paddingLine);
                canvasTooltips.Children.Add(_paddingArrowUp);
                canvasTooltips.Children.Add(_paddingArrowDown);
            }
            _paddingLine.Stroke = PadSpaceStrokeBrush;
            _paddingArrowUp.Fill = _paddingArrowDown.Fill = PadSpaceStrokeBrush;
        }

        private void PositionPadSpaceElements()
        {
            if (_paddingLine == null)
                return;
            // The marker is shown only when padding is allowed, bars exist, the style is not
            // point-and-figure, and the padding bar is among the visible bars from StartBar to
            // EndBar.
            bool visible = AllowPaddingSpace && Bars != null && !IsPnFChartStyle && _padSpaceBar >= StartBar && _padSpaceBar <= EndBar;
            _paddingArrowUp.Visibility = _paddingArrowDown.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (!visible)
            {
                _paddingLine.Visibility = Visibility.Collapsed;
                return;
            }
            // Half a bar spacing right of the padding bar's center is the boundary between that
            // bar and the next.
            double x = ConvertBarToX(_padSpaceBar) + BarSpacing / 2;
            double height = gridPanes.ActualHeight;
            Canvas.SetLeft(_paddingLine, x);
            // The line keeps x 0 in its own coordinates and is moved as a whole with
            // Canvas.SetLeft, spanning from the top of the panes to their bottom.
            _paddingLine.X1 = _paddingLine.X2 = 0;
            _paddingLine.Y1 = 0;
            _paddingLine.Y2 = height;
            Canvas.SetLeft(_paddingArrowUp, x);
            Canvas.SetTop(_paddingArrowUp, 0);
            Canvas.SetLeft(_paddingArrowDown, x);
            Canvas.SetTop(_paddingArrowDown, height);
        }

        #endregion

        #region Labels and layout

        /// <summary>
        /// The date label of the price pane shows the bar's date (and time for intraday bars).
        /// </summary>
        private void UpdateDateText(int bar)
        {
            // A bar outside the series, or a label not yet created, leaves the text unchanged.
            if (_tbkDateValue == null || Bars == null || bar < 0 || bar >= Bars.Count)
                return;
            _tbkDateValue.Text = Bars.IsIntraday ? Bars.Date[bar].ToString("MM/dd/yyyy h:mm tt") : Bars.Date[bar].ToString("MM/dd/yyyy");
        }

        /// <summary>
        /// The open, high, low and close labels of the price pane follow IsPriceLabelsVisible; the
        /// point-and-figure captions switch to their short form with ShowAbbreviateLabels.
        /// </summary>
        private void ShowHidePriceLabels()
        {
            var visibility = IsPriceLabelsVisible ? Visibility.Visible : Visibility.Collapsed;
            foreach (IndicatorLabel label in new[] { _labelOpen, _labelHigh, _labelLow, _labelClose })
            {
                if (label != null)
                    label.Visibility = visibility;
            }
            // Whether the scale caption exists decides the update for all three point-and-figure
            // captions.
            if (_tbkPnfScaleLabel != null)
            {
                _tbkPnfScaleLabel.Text = ShowAbbreviateLabels ? PnFScaleAbbreviatedLabel : PnFScaleLabel;
                _tbkPnFBoxSizeLabel.Text = ShowAbbreviateLabels ? PnFBoxSizeAbbreviatedLabel : PnFBoxSizeLabel;
                _tbkPnFReversalBoxesLabel.Text = ShowAbbreviateLabels ? PnFReversalBoxesAbbreviatedLabel : PnFReversalBoxesLabel;
            }
        }

        /// <summary>
        /// Streaming ticks after the time stamp of the last actual bar start a new bar.
        /// </summary>
        private void CalculateNextTimeStampBasedOnLastBar()
        {
            // CountActual is used rather than Count, so padding bars do not move the time stamp.
            // With no actual bars, DateTime.MinValue lets the first tick start a new bar.
            _nextTimeStamp = (Bars == null || Bars.CountActual == 0) ? DateTime.MinValue : Bars.Date[Bars.CountActual - 1];
        }

        private void OnGridContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Any size change of the grid container rebuilds the chart through Regenerate.
            Regenerate();
        }

        /// <summary>
        /// A pane splitter was released: the panes are replotted at their new heights once the
        /// layout has them, and PaneResized is raised.
        /// </summary>
        private void OnSplitterMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a flag is set here, because the panes' new heights have not been laid out yet
            // when the button comes up.
            _paneResized = true;
        }

        private void OnSplitterLayoutUpdated(object sender, EventArgs e)
        {
            if (!_paneResized)
                return;
            // The flag is cleared before GenerateChart, so the layout passes caused by the
            // regeneration itself do not trigger another one.
            _paneResized = false;
            GenerateChart();
            if (_paneResizedEvent != null)
                _paneResizedEvent(this, EventArgs.Empty);
        }

        #endregion
    }
}
