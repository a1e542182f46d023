/*
 * Part of the chart control that turns left-button presses into mode-specific actions, builds the
 * price and volume panes with their header labels, and draws x-axis labels, vertical gridlines,
 * the dashed last-close line, extended-hours shading and scroll-bar sync. The price pane and its
 * header text blocks are stored in fields that later methods such as StyleDate and
 * UpdatePnFSettings read. Pane building runs only when gridPanes is empty, and a one-shot
 * size-changed handler then calls Regenerate once. Point-and-figure charts take separate paths for
 * panes, year labels and gridlines. Axis labelling resets _lastLabelRightEdge so RenderXAxisLabel
 * can drop overlapping labels.
 */
using System.Reactive.Subjects;
using System.Windows;

namespace Tellevex.WealthLab.Chart.UserControls
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using Contracts;
    using Enums;
    using Tellevex.WealthLab.Enums;
    using Models;
    using SeriesStyles;
    using WealthLab;
    using Color = System.Windows.Media.Color;
    using MouseEventArgs = System.Windows.Input.MouseEventArgs;
    using Cursors = System.Windows.Input.Cursors;
    using Orientation = System.Windows.Controls.Orientation;

    #endregion

    /// <summary>
    /// Provides a user control to display price charts and indicators.
    /// </summary>
    public partial class Chart : IChartHost
    {
        /// <summary>
        /// Chooses what a press does from Mode, checked in order Draw, CrossHair, Zoom, Erase, then
        /// padding resize, then the default drag handling; the states set here are consumed by the
        /// mouse-move and button-up handlers.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Capturing keeps move and release events coming to this control while the pointer is
            // dragged outside it.
            this.CaptureMouse();
            Point point = e.GetPosition(this);
            // Recorded before the pane check, so the start bar is set even when the press misses
            // every pane.
            _barAtStartOfDrag = ConvertXToBar(point.X);
            ChartPane pane = GetPaneAtY(point.Y);
            // A press outside any pane does nothing beyond the capture and the recorded start bar.
            if (pane == null)
                return;

            if (this.Mode == ChartMode.Draw)
            {
                // Drawing objects are created in pane-relative coordinates, so the pane's top
                // offset is removed from the control-relative Y.
                point.Y -= pane.Top;
                this.DrawingObjects.CreateCDO(pane, point.X, point.Y);
            }
            else if (this.Mode == ChartMode.CrossHair)
            {
                _draggingCrossHair = true;
            }
            else if (this.Mode == ChartMode.Zoom)
            {
                _zooming = true;
                _zoomStartBar = ConvertXToBar(point.X);
                // ConvertXToBar gives -1 when the X has no bar; the zoom then anchors at EndBar
                // instead.
                if (_zoomStartBar == -1)
                    _zoomStartBar = EndBar;

                // -1 marks that no end bar has been chosen yet; the drag sets it later.
                _zoomEndBar = -1;

                CreateZoomCursor();

                PositionZoomCursor(_zoomStartBar);
            }
            else if (Mode == ChartMode.Erase)
            {
                int foundBar = ConvertXToBar(point.X);

                ChartDrawingObject found = null;
                // Removes the first drawing object in this pane whose hover effect is showing,
                // which is the one under the pointer, then clears and regenerates the chart; the
                // break limits each click to one removal.
                foreach (PlottedObject plottedObject in pane.PlottedObjects)
                {
                    if (plottedObject is ChartDrawingObject)
                    {
                        found = plottedObject as ChartDrawingObject;
                        if (found.HoverEffectVisible)
                        {
                            this.DrawingObjects.RemoveCDO(found);
                            Clear();
                            Regenerate();
                            break;
                        }
                    }
                }
            }
            else if (_paddingLine.Visibility == Visibility.Visible)
            {
                // A padding drag starts only when the padding line is visible, the cursor was
                // already switched to SizeWE, and padding space is allowed.
                if ((this.Cursor == Cursors.SizeWE) && this.AllowPaddingSpace)
                {
                    _changingPadding = true;
                }
            }
            else
            {
                // A hovered handle takes priority; otherwise a press left of the first pane's
                // right grid margin starts scroll dragging, while a press inside that margin strip
                // leaves Mode unchanged.
                if (HandleMouseOver != null)
                {
                    Mode = ChartMode.DragHandle;
                }
                else if (Panes != null && point.X <= ActualWidth - Panes[0].cdGridMargin.ActualWidth)
                {
                    Mode = ChartMode.DragScroll;
                }

                // Remembers the drawing object under the press, tested with pane-relative Y and
                // the bar at the press, so later handlers know which object the drag targets; null
                // if none matches.
                _drawingObjectOver = null;
                foreach (ChartDrawingObject cdo in pane.DrawingObjects)
                {
                    if (cdo.IsMouseOver(point.X, point.Y - pane.Top, _barAtStartOfDrag))
                    {
                        _drawingObjectOver = cdo;
                        break;
                    }
                }
            }
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Point-and-figure charts use their own move handling because their x-axis maps to
            // columns, not bars.
            if (IsPnFChartStyle) PnFMouseMove(e);
            else MouseMove(e);
        }

        /// <summary>
        /// Creates the data elements in the labels at the top of the chart
        /// </summary>
        private void AddPanes()
        {
            // Panes are built only on the first call, when the grid holds no children; later calls
            // skip to InitializePanes.
            if (gridPanes.Children.Count == 0)
            {
                _pricePane = CreatePane(75, "Price", -1);
                if (_pricePane != null)
                {
                    // The custom price range is applied only when MinPrice is non-negative and
                    // MaxPrice is strictly larger; for example Min 10 and Max 10 leave the pane
                    // auto-scaled.
                    if (MinPrice >= 0 && MaxPrice > MinPrice)
                    {
                        _pricePane.CustomizedMaxPrice = MaxPrice;
                        _pricePane.CustomizedMinPrice = MinPrice;
                    }

                    // The price pane is transparent and has its borders and close, collapse and
                    // expand buttons hidden, so it cannot be closed or collapsed.
                    _pricePane.Background = new SolidColorBrush(Colors.Transparent);
                    _pricePane.ScaleModeType = PricePaneScale;
                    _pricePane.IsPricePane = true;
                    _pricePane.OuterBorder.Visibility = Visibility.Hidden;
                    _pricePane.InnerBorder.Visibility = Visibility.Hidden;
                    _pricePane.btnClose.Visibility = Visibility.Hidden;
                    _pricePane.btnCollapse.Visibility = Visibility.Hidden;
                    _pricePane.btnExpand.Visibility = Visibility.Hidden;
                    _pricePane.IsPaneMenuVisiable = this.IsPricePaneMenuVisiable;
                    _pricePane.Plot(ChartStyle);
                }

                // Declared as null first so the lambda can refer to itself and unsubscribe; it
                // runs once, on the first size change, then calls Regenerate after the pane has a
                // real size.
                SizeChangedEventHandler sceh = null;
                sceh = (s, e) =>
                {
                    if (_pricePane != null)
                        _pricePane.SizeChanged -= sceh;

                    Regenerate();
                };

                if (_pricePane != null)
                {
                    _pricePane.SizeChanged += sceh;
                    // Each glyph gets this chart as its host before it is plotted on the price
                    // pane.
                    if (this.ChartGlyphs != null)
                        Enumerable.ToList(this.ChartGlyphs.ChartGlyphs)
                            .ForEach(glyph =>
                                     {
                                         glyph.ChartHost = this;
                                         _pricePane.Plot(glyph);
                                     });
                }

                // Create date label as first item in pointer label stack on the main pane
                _tbkDate = new TextBlock { FontSize = 11, Margin = new Thickness(1, 5, 0, 0), Padding = new Thickness(2, 0, 0, 0), Text = "Date" };
                if (_pricePane != null)
                {
                    _pricePane.pnlPaneMenu.Children.Add(_tbkDate);
                    _pricePane.pnlPaneMenu.Margin = new Thickness(0, 2, 0, 0);
                }

                _tbkDateValue = new TextBlock { FontSize = 11, Margin = new Thickness(3, 5, 0, 0), Padding = new Thickness(0, 0, 2, 0) };
                // With bars loaded, the date value starts out showing the last bar's date.
                if (this.Bars.Count > 0)
                    UpdateDateText(this.Bars.Count - 1);
                _pricePane.pnlPaneMenu.Children.Add(_tbkDateValue);

                // Open, high, low and close labels follow the date text in the price pane header
                // in this order; the open label is later used by StyleDate for colours.
                _labelOpen = this.CreateIndicatorLabel(_pricePane, this.Bars.Open);
                _labelHigh = this.CreateIndicatorLabel(_pricePane, this.Bars.High);
                _labelLow = this.CreateIndicatorLabel(_pricePane, this.Bars.Low);
                _labelClose = this.CreateIndicatorLabel(_pricePane, this.Bars.Close);

                // The volume pane is created after the price pane and its labels, and indicators
                // are generated only once both exist.
                CreateVolumePane();

                this.Indicators.GenerateIndicators();
            }

            // Runs on every call, including when the panes already exist.
            this.InitializePanes();
        }

        /// <summary>
        /// Creates the data elements in the labels at the top of the chart, chart style = PnF
        /// </summary>
        private void AddPanesForPnF()
        {
            // The flag is true only from the moment this call creates the price pane until its
            // first size change, where the handler clears it before regenerating.
            _isCreatingPricePane = false;

            if (gridPanes.Children.Count == 0)
            {
                _pricePane = CreatePane(75, "Price", -1);
                _isCreatingPricePane = true;
                if (_pricePane != null)
                {
                    if (MinPrice >= 0 && MaxPrice > MinPrice)
                    {
                        _pricePane.CustomizedMaxPrice = MaxPrice;
                        _pricePane.CustomizedMinPrice = MinPrice;
                    }

                    _pricePane.Background = new SolidColorBrush(Colors.Transparent);
                    _pricePane.ScaleModeType = PricePaneScale;
                    _pricePane.IsPricePane = true;
                    _pricePane.OuterBorder.Visibility = Visibility.Hidden;
                    _pricePane.InnerBorder.Visibility = Visibility.Hidden;
                    _pricePane.btnClose.Visibility = Visibility.Hidden;
                    _pricePane.btnCollapse.Visibility = Visibility.Hidden;
                    _pricePane.btnExpand.Visibility = Visibility.Hidden;
                    _pricePane.Plot(ChartStyle);
                }

                SizeChangedEventHandler sceh = null;
                sceh = (s, e) =>
                {
                    if (_pricePane != null)
                        _pricePane.SizeChanged -= sceh;

                    _isCreatingPricePane = false;
                    Regenerate();
                };

                if (_pricePane != null)
                {
                    _pricePane.SizeChanged += sceh;
                    if (this.ChartGlyphs != null)
                        Enumerable.ToList(this.ChartGlyphs.ChartGlyphs).
                            ForEach(glyph =>
                                        {
                                            glyph.ChartHost = this;
                                            _pricePane.Plot(glyph);
                                        });

                    // Point-and-figure charts get the scale, box size and reversal settings in the
                    // header instead of date and OHLC labels; no volume pane or indicators are
                    // created on this path.
                    AddPnFSettingsToPricePane();
                }
            }

            this.InitializePanes();
        }

        /// <summary>
        /// Adds three label/value pairs and a Modify button to the price pane header; the value
        /// text blocks created here must exist before UpdatePnFSettings is called.
        /// </summary>
        private void AddPnFSettingsToPricePane()
        {
            _tbkPnfScaleLabel = new TextBlock { FontSize = 11, Margin = new Thickness(3, 3, 0, 3), Padding = new Thickness(0, 10, 0, 15), Text = PnFScaleLabel};
            _pricePane.pnlPaneMenu.Children.Add(_tbkPnfScaleLabel);

            _tbkPnfScaleValue = new TextBlock { FontSize = 11, Margin = new Thickness(3, 3, 0, 3), Padding = new Thickness(0, 10, 0, 15) };
            _pricePane.pnlPaneMenu.Children.Add(_tbkPnfScaleValue);

            _tbkPnFBoxSizeLabel = new TextBlock { FontSize = 11, Margin = new Thickness(1, 3, 0, 3), Padding = new Thickness(0, 10, 0, 15), Text = PnFBoxSizeLabel};
            _pricePane.pnlPaneMenu.Children.Add(_tbkPnFBoxSizeLabel);

            _tbkPnFBoxSizeValue = new TextBlock { FontSize = 11, Margin = new Thickness(3, 3, 0, 3), Padding = new Thickness(0, 10, 0, 15) };
            _pricePane.pnlPaneMenu.Children.Add(_tbkPnFBoxSizeValue);

            _tbkPnFReversalBoxesLabel = new TextBlock { FontSize = 11, Margin = new Thickness(1, 3, 0, 3), Padding = new Thickness(0, 10, 0, 15), Text = PnFReversalBoxesLabel };
            _pricePane.pnlPaneMenu.Children.Add(_tbkPnFReversalBoxesLabel);

            _tbkPnFReversalBoxesValue = new TextBlock { FontSize = 11, Margin = new Thickness(3, 3, 0, 3), Padding = new Thickness(0, 10, 0, 15) };
            _pricePane.pnlPaneMenu.Children.Add(_tbkPnFReversalBoxesValue);

            // The button runs ModifyPnFChartSettingsCommand; its style comes from application
            // resources and is null if that key is missing or not a Style.
            var modifyButton = new Button
             {
                 Margin = new Thickness(12, 3, 0, 3),
                 Padding = new Thickness(0, 10, 0, 15),
                 Content = "Modify",
                 Command = ModifyPnFChartSettingsCommand,
                 Style = Application.Current.Resources["TellevexChartHyperlinkButtonStyle"] as Style
             };
            _pricePane.pnlPaneMenu.Children.Add(modifyButton);

            UpdatePnFSettings();
        }

        private void OnModifyPnFChartSettings()
        {
            // Show opens the settings window modeless, so the chart stays usable while it is open;
            // the window receives this chart.
            var settingsWindow = new PnFChartSettingsView(this);
            settingsWindow.Show();
        }

        /// <summary>
        /// Refreshes the header values from the current settings; the scale text is always Manual,
        /// the box size shows one decimal (3 becomes 3.0) and the reversal count shows no decimals.
        /// </summary>
        public void UpdatePnFSettings()
        {
            _tbkPnfScaleValue.Text = "Manual";
            _tbkPnFBoxSizeValue.Text = this.PnFBoxSize.ToString("0.0");
            _tbkPnFReversalBoxesValue.Text = this.PnFReversalBoxes.ToString("0");
        }

        /// <summary>
        /// Determines how many labels and vertical lines to add, calling a method to create these and add them to the correct <see cref="ChartPane" />.
        /// </summary>
        private void AddVerticalGridLinesAndXAxisLabels()
        {
            // Previous labels are cleared, and the right edge starts far left so the first tick
            // label always passes the overlap test in RenderXAxisLabel.
            canvasXAxisMargin.Children.Clear();
            _tbkDummy.FontSize = 10;
            _lastLabelRightEdge = -1000.0;
            // Tick positions are x pixel positions; each is converted back to a date to build its
            // label.
            IList<double> positions = _xAxis.CalculateTicks(_xAxisTickCalculator);
            string dateString = string.Empty;
            // Each scale has its own label format: daily full month/day/year, weekly abbreviated
            // month with two-digit year, monthly and longer just the year; a scale with no case
            // gets no labels or gridlines.
            switch (this.Bars.Scale)
            {
                case BarScaleType.Daily:
                    foreach (var position in positions)
                    {
                        DateTime date = _xAxis.ConvertToDateTime(position);
                        dateString = date.ToString("MM/dd/yyyy");
                        AddVerticalGridLines(position);
                        RenderXAxisLabel(position, dateString);
                    }
                    break;
                case BarScaleType.Weekly:
                    foreach (var position in positions)
                    {
                        DateTime date = _xAxis.ConvertToDateTime(position);
                        dateString = date.ToString("MMM-yy");
                        AddVerticalGridLines(position);
                        RenderXAxisLabel(position, dateString);
                    }
                    break;
                case BarScaleType.Monthly:
                case BarScaleType.Quarterly:
                case BarScaleType.Yearly:
                    foreach (var position in positions)
                    {
                        DateTime date = _xAxis.ConvertToDateTime(position);
                        dateString = date.Year.ToString();
                        AddVerticalGridLines(position);
                        RenderXAxisLabel(position, dateString);
                    }
                    break;
                case BarScaleType.Intraday:
                    DateTime lastDate = DateTime.MinValue;
                    foreach (var position in positions)
                    {
                        DateTime date = _xAxis.ConvertToDateTime(position);
                        lastDate = date;
                        dateString = date.ToString("MM/dd/yyyy");
                        // For intraday intervals below 10, ticks falling exactly on the hour show
                        // the time instead of the date; every other tick shows the date.
                        if (this.Bars.BarInterval < 10 && date.Minute == 0)
                        {
                            dateString = date.ToString("h:mm tt");
                        }
                        AddVerticalGridLines(position);
                        RenderXAxisLabel(position, dateString);
                    }
                    break;
            }
        }

        /// <summary>
        /// Year labels are used for PnF axis labels shown beneath the year's first px column box.
        /// </summary>
        private void AddYearLabelsForPnF()
        {
            // Year labels are read after CalculateTicks and paired with positions by index, so the
            // list must hold at least as many entries as there are positions.
            var positions = _pnfXAxis.CalculateTicks(_pnfXAxisLabelCalculator);
            var yearLabels = _pnfXAxisLabelCalculator.YearLabels;
            var count = positions.Count;
            for (int i = 0; i < count; i++)
            {
                AddYearLabelForPnF(positions[i], yearLabels[i]);
            }
        }

        private void AddYearLabelForPnF(double x, string year)
        {
            var border = new Border();
            border.Background = new SolidColorBrush(Colors.Transparent);
            TextBlock textBlock = new TextBlock();
            textBlock.Padding = new Thickness(12, 2, 12, 2);
            border.Child = textBlock;
            textBlock.FontSize = 10;
            textBlock.Foreground = BottomAxisLabelBrush;
            textBlock.Text = year;

            // The label is raised from the bottom of the price canvas by half the box size or 15,
            // whichever is larger; a box size of 40 gives 20, a box size of 10 gives 15.
            var lastDataLabelHeight = 15;
            var bottomMargin = (this.PnFBars.BoxSize/2) > lastDataLabelHeight
                                   ? (this.PnFBars.BoxSize / 2)
                                   : lastDataLabelHeight;
            Canvas.SetTop(border, _pricePane.mainCanvas.ActualHeight - bottomMargin);
            _pricePane.AddElement(border);

            // Measuring before layout gives the width needed to centre the label on x; that width
            // includes the 24 pixels of horizontal padding.
            textBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            Canvas.SetLeft(border, x - (textBlock.DesiredSize.Width / 2));
        }
        /// <summary>
        /// The x-position of vertical lines is determined by the position provided.
        /// </summary>
        private void AddVerticalGridLinesForPnF()
        {
            // Gridlines use their own tick calculator, separate from the year-label calculator, so
            // lines and labels can fall on different columns.
            IList<double> positions = _pnfXAxis.CalculateTicks(_pnfVerticalLineCalculator);
            foreach (var position in positions)
            {
                AddVerticalGridLines(position);
            }
        }


        private void CreateVolumePane()
        {
            // No volume pane is created for point-and-figure charts or when volume is hidden;
            // _volumePane is not reset in those cases.
            if (this.IsVolumePaneVisible && !IsPnFChartStyle)
            {
                _volumePane = CreatePane(25, "Volume", -1);
                _volumePane.ZeroFixedYAxis = true;
                VolumeHistogramStyle header = new VolumeHistogramStyle();
                header.ChartHost = this;
                header.Series = this.Bars.Volume;
                header.Brush = LastPriceLabelBrush;
                _volumePane.Plot(header);
                _volumePane.IsVolumePane = true;

                // The returned label is not kept, unlike the price pane's OHLC labels.
                this.CreateIndicatorLabel(_volumePane, this.Bars.Volume);
            }
        }

        private void GenerateLastPriceLine()
        {
            // The line is created once with a 2-on, 2-off dash and reused on later calls.
            if (_lastPriceLine == null)
            {
                _lastPriceLine = new Line();
                DoubleCollection dashArray = new DoubleCollection();
                dashArray.Add(2);
                dashArray.Add(2);
                _lastPriceLine.StrokeDashArray = dashArray;
            }

            // Added only when missing, because the same element cannot be added to the canvas
            // twice.
            if (!canvasTooltips.Children.Contains(_lastPriceLine))
                canvasTooltips.Children.Add(_lastPriceLine);

            _lastPriceLine.Stroke = LastCloseStrokeBrush;
            // Y comes from the last close in the first pane; a NaN or infinite result leaves the
            // line's previous top in place, and the top is shifted down by the pane's menu canvas
            // height.
            double y = Panes[0].ConvertValueToY(this.Bars.LastClose);
            if (!(Double.IsNaN(y) || Double.IsInfinity(y)))
            {
                Canvas.SetTop(_lastPriceLine, y + Panes[0].menuCanvas.ActualHeight);
            }
            _lastPriceLine.X1 = 0;
            // The line spans the first pane's main canvas width less 4 pixels.
            _lastPriceLine.X2 = Panes[0].mainCanvas.ActualWidth - 4;

            if (IsLastCloseVisible)
            {
                // Even when last close display is on, the line shows only while its Y lies inside
                // the pane's plotting area.
                if (IsLastPriceLineInRangeOfChartPane(y))
                {
                    _lastPriceLine.Visibility = Visibility.Visible;
                }
                else
                {
                    _lastPriceLine.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                _lastPriceLine.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Checks if the last price line is in the range of the chart pane.
        /// </summary>
        /// <param name="lastPriceLine">The last price line.</param>
        private bool IsLastPriceLineInRangeOfChartPane(double lastPriceLine)
        {
            // Also returns false when there are no panes, so a missing first pane hides the line.
            if (Panes == null || Panes.Count <= 0 || Panes[0] == null)
                return false;

            if (Double.IsNaN(lastPriceLine) || Double.IsInfinity(lastPriceLine))
                return false;

            // In range means strictly between 0 and the pane height less its header panel; with
            // height 400 and a 30-pixel header, Y must be above 0 and below 370.
            return lastPriceLine > 0 && lastPriceLine < Panes[0].ActualHeight - Panes[0].pnlPaneMenu.ActualHeight;
        }

        internal void StyleDate()
        {
            // The date text and its value bind their colours to the open label's name and first
            // value, so they follow its styling; _labelOpen must already exist from AddPanes.
            Binding dateColorBinding = new Binding("Foreground");
            dateColorBinding.Source = _labelOpen.txtIndicator;
            _tbkDate.SetBinding(TextBlock.ForegroundProperty, dateColorBinding);

            Binding dateValueColorBinding = new Binding("Foreground");
            dateValueColorBinding.Source = _labelOpen.SubItemFirstValue;
            _tbkDateValue.SetBinding(TextBlock.ForegroundProperty, dateValueColorBinding);
        }

        /// <summary>
        /// Adds a line to the pane.
        /// </summary>
        /// <param name="xPos">The x pos.</param>
        private void AddVerticalGridLines(double xPos)
        {
            // Every pane gets a gridline at the same x, so lines align across panes; nothing is
            // added while the vertical grid is hidden.
            if (this.IsVerticalGridVisible && Panes != null)
            {
                foreach (ChartPane pane in Panes)
                    pane.AddVerticalGridline(xPos);
            }
        }

        /// <summary>
        /// Renders the x-axis label.
        /// </summary>
        /// <param name="xPos">The x pos.</param>
        /// <param name="dateString">The date string.</param>
        private void RenderXAxisLabel(double xPos, String dateString)
        {
            // Labels that would crowd the previous one are skipped: a tick must lie more than 8
            // pixels right of the stored right edge.
            if (xPos > (_lastLabelRightEdge + 8))
            {
                var border = new Border();
                border.Background = new SolidColorBrush(Colors.Transparent);
                TextBlock textBlock = new TextBlock();
                textBlock.Padding = new Thickness(12, 2, 12, 2);
                border.Child = textBlock;
                textBlock.FontSize = 10;
                textBlock.Foreground = BottomAxisLabelBrush;
                textBlock.Text = dateString;
                Canvas.SetTop(border, 4);
                canvasXAxisMargin.Children.Add(border);

                // Measured after adding to get the width used to centre the border on xPos.
                textBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                Canvas.SetLeft(border, xPos - (textBlock.DesiredSize.Width / 2));
                // The stored edge is xPos plus the text width without padding: text 50 wide gives
                // a desired width of 74, a left of xPos minus 37 and an edge of xPos plus 50, so
                // the next tick must be beyond xPos plus 58.
                _lastLabelRightEdge = xPos + textBlock.DesiredSize.Width - textBlock.Padding.Left - textBlock.Padding.Right;
            }
        }

        /// <summary>
        /// Creates the indicator label.
        /// </summary>
        /// <param name="pane">The pane.</param>
        /// <param name="series">The series.</param>
        private IndicatorLabel CreateIndicatorLabel(ChartPane pane, DataSeries series)
        {
            // The label mode follows the pane flags, with the volume flag checked before the price
            // flag; other panes get Simple mode.
            IndicatorLabel lbl = IndicatorLabel.CreateInstance(this, null);
            if (pane.IsVolumePane)
                lbl.Mode = IndicatorLabelMode.Volume;
            else if (pane.IsPricePane)
                lbl.Mode = IndicatorLabelMode.PricePane;
            else
                lbl.Mode = IndicatorLabelMode.Simple;
            lbl.Indicator = series;
            pane.pnlPaneMenu.Children.Add(lbl);
            return lbl;
        }

        private void CreateExtendedHoursZone(int startBar, int endBar)
        {
            if (Panes != null)
            {
                foreach (ChartPane pane in Panes)
                {
                    // Add to main panel
                    Rectangle rect = new Rectangle();
                    rect.Stroke = null;
                    rect.Fill = ExtendedHoursBackground;
                    // The zone spans from the start bar's x to the end bar's x and fills the main
                    // canvas height in each pane.
                    double xStart = ConvertBarToX(startBar);
                    double xEnd = ConvertBarToX(endBar);
                    rect.Width = xEnd - xStart;

                    rect.Height = pane.mainCanvas.ActualHeight + 0;
                    Canvas.SetLeft(rect, xStart);
                    // A Z-index of -2 places the shading behind the plotted series.
                    Panel.SetZIndex(rect, -2);
                    pane.mainCanvas.Children.Add(rect);

                    rect = new Rectangle();
                    rect.Stroke = null;
                    rect.Fill = ExtendedHoursBackground;
                    rect.Width = xEnd - xStart;
                    rect.Margin = new Thickness(3, 0, 0, -1);
                    rect.Height = pane.menuCanvas.ActualHeight + 0;
                    Canvas.SetLeft(rect, xStart + 0);
                    Panel.SetZIndex(rect, -2);
                }
            }
        }

        #region Scroll bar stuff
        /// <summary>
        /// Handles the Scroll event of the scroll control.
        /// </summary>
        private void scroll_Scroll(object sender, ScrollEventArgs e)
        {
            // Every scroll event, whatever its type, goes through the same update.
            ScrollBarUpdated();
        }

        /// <summary>
        /// Sets the offset property based on the scroll value.
        /// </summary>
        private void ScrollBarUpdated()
        {
            // The scroll value counts bars from the start while Offset counts bars back from the
            // end: with 500 bars, a value of 499 gives offset 0 and 400 gives 99.
            int offset = (int)(Bars.Count - 1 - scroll.Value);
            // Offset is assigned only when it changes, so repeated scroll events at the same
            // position do not re-set it.
            if (offset != this.Offset)
                this.Offset = offset;
            // Listeners always receive a ThumbTrack event with the current value, whatever the
            // original scroll type was.
            if (Scrolled != null)
                Scrolled(this, new ScrollEventArgs(ScrollEventType.ThumbTrack, scroll.Value));
        }
#endregion
    }
}
