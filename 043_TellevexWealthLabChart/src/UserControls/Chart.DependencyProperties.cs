/*
 * Declares the Chart control's bindable settings as CLR wrappers over WPF dependency properties,
 * together with the static callbacks that react when those values change. Each wrapper reads and
 * writes through GetValue and SetValue, so a value can come from a binding, a style or a default.
 * Most callbacks cast the DependencyObject back to Chart and redraw through Regenerate,
 * GenerateChart or a narrower pane update. Several paths share the _ignoreRegenerateChart flag:
 * they raise it while changing many related values and lower it before one final generation call.
 * New bars flow through UpdateBarsChanged, which resets view state, picks the point-and-figure or
 * regular drawing path and pairs StreamingStarted and StreamingStopped events per symbol.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.WealthLab.Chart.Contracts;
using System.Windows.Automation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Markup;
using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab.Chart.UserControls
{
    /// <summary>
    /// Interaction logic for Chart.xaml
    /// </summary>
    public partial class Chart : UserControl, IChartHost, IComponentConnector
    {
        internal bool ShowingPnFModifyWindow { get; set; }


        #region Dependency Properties
        #region Brush Properties
        /// <summary>
        /// Background brush for the right axis area. Like the other wrappers here, it keeps no
        /// state of its own, and a SetValue call lets WPF run whatever change callback is
        /// registered on the property.
        /// </summary>
        public Brush RightAxisBackground
        {
            get { return (Brush)GetValue(RightAxisBackgroundProperty); }
            set { SetValue(RightAxisBackgroundProperty, value); }
        }

        public Brush BottomAxisBackground
        {
            get { return (Brush)GetValue(BottomAxisBackgroundProperty); }
            set { SetValue(BottomAxisBackgroundProperty, value); }
        }

        public Brush BottomAxisLabelBrush
        {
            get { return (Brush)GetValue(BottomAxisLabelBrushProperty); }
            set { SetValue(BottomAxisLabelBrushProperty, value); }
        }

        public double MarginFontSize
        {
            get { return (double)GetValue(MarginFontSizeProperty); }
            set { SetValue(MarginFontSizeProperty, value); }
        }

        /// <summary>
        /// Width in pixels that OnIsRightAxisMarginVisibleChanged gives each pane's margin column
        /// while the right axis margin is shown.
        /// </summary>
        public double RightMarginWidth
        {
            get { return (double)GetValue(RightMarginWidthProperty); }
            set { SetValue(RightMarginWidthProperty, value); }
        }

        public Brush GridLineStroke
        {
            get { return (Brush)GetValue(GridLineStrokeProperty); }
            set { SetValue(GridLineStrokeProperty, value); }
        }

        public double GridLineOpacity
        {
            get { return (double)GetValue(GridLineOpacityProperty); }
            set { SetValue(GridLineOpacityProperty, value); }
        }

        public Brush WaterMarkForeground
        {
            get { return (Brush)GetValue(WaterMarkForegroundProperty); }
            set { SetValue(WaterMarkForegroundProperty, value); }
        }

        public double WaterMarkFontSize
        {
            get { return (double)GetValue(WaterMarkFontSizeProperty); }
            set { SetValue(WaterMarkFontSizeProperty, value); }
        }

        public FontFamily WaterMarkFontFamily
        {
            get { return (FontFamily)GetValue(WaterMarkFontFamilyProperty); }
            set { SetValue(WaterMarkFontFamilyProperty, value); }
        }

        #endregion

        public FontFamily MarginFontFamily
        {
            get { return (FontFamily)GetValue(MarginFontFamilyProperty); }
            set { SetValue(MarginFontFamilyProperty, value); }
        }

        public Brush IndicatorMenuArrowBrush
        {
            get { return (Brush)GetValue(IndicatorMenuArrowBrushProperty); }
            set { SetValue(IndicatorMenuArrowBrushProperty, value); }
        }

        public Brush ExtendedHoursBackground
        {
            get { return (Brush)GetValue(ExtendedHoursBackgroundProperty); }
            set { SetValue(ExtendedHoursBackgroundProperty, value); }
        }

        public Brush GridSplitterBrush
        {
            get { return (Brush)GetValue(GridSplitterBrushProperty); }
            set { SetValue(GridSplitterBrushProperty, value); }
        }

        public Brush TrackBallFillBrush
        {
            get { return (Brush)GetValue(TrackBallFillBrushProperty); }
            set { SetValue(TrackBallFillBrushProperty, value); }
        }

        public Brush IndicatorLabelBackgroundBrush
        {
            get { return (Brush)GetValue(IndicatorLabelBackgroundBrushProperty); }
            set { SetValue(IndicatorLabelBackgroundBrushProperty, value); }
        }

        public Brush CrossHairStrokeBrush
        {
            get { return (Brush)GetValue(CrossHairStrokeBrushProperty); }
            set { SetValue(CrossHairStrokeBrushProperty, value); }
        }

        public Brush CrossHairForegroundBrush
        {
            get { return (Brush)GetValue(CrossHairForegroundBrushProperty); }
            set { SetValue(CrossHairForegroundBrushProperty, value); }
        }

        public Brush CrossHairBackgroundBrush
        {
            get { return (Brush)GetValue(CrossHairBackgroundBrushProperty); }
            set { SetValue(CrossHairBackgroundBrushProperty, value); }
        }

        public Brush ZoomCursorStrokeBrush
        {
            get { return (Brush)GetValue(ZoomCursorStrokeBrushProperty); }
            set { SetValue(ZoomCursorStrokeBrushProperty, value); }
        }

        public Brush ZoomCursorFillBrush
        {
            get { return (Brush)GetValue(ZoomCursorFillBrushProperty); }
            set { SetValue(ZoomCursorFillBrushProperty, value); }
        }

        public Brush PadSpaceStrokeBrush
        {
            get { return (Brush)GetValue(PadSpaceStrokeBrushProperty); }
            set { SetValue(PadSpaceStrokeBrushProperty, value); }
        }

        public Brush LastPriceBackgroundBrush
        {
            get { return (Brush)GetValue(LastPriceBackgroundBrushProperty); }
            set { SetValue(LastPriceBackgroundBrushProperty, value); }
        }

        public Brush LastCloseStrokeBrush
        {
            get { return (Brush)GetValue(LastCloseStrokeBrushProperty); }
            set { SetValue(LastCloseStrokeBrushProperty, value); }
        }

        public Brush TrackBallStrokeBrush
        {
            get { return (Brush)GetValue(TrackBallStrokeBrushProperty); }
            set { SetValue(TrackBallStrokeBrushProperty, value); }
        }

        public Brush PriceVolumeDistributionBrush
        {
            get { return (Brush)GetValue(PriceVolumeDistributionBrushProperty); }
            set { SetValue(PriceVolumeDistributionBrushProperty, value); }
        }


        /// <summary>
        /// Gets/sets list of panes to be displayed in the chart control
        /// </summary>
        public List<ChartPane> Panes
        {
            // Changing the returned list in place does not go through SetValue, so WPF raises no
            // property change for it. Callbacks in this file treat Panes[0] as the pane that
            // receives the watermark opacity and the price scale mode.
            get { return (List<ChartPane>)GetValue(PanesProperty); }
            set { SetValue(PanesProperty, value); }
        }

        /// <summary>
        /// Gets/sets list of bars to be displayed in the chart control
        /// </summary>
        public Bars Bars
        {
            get { return (Bars)GetValue(BarsProperty); }
            set { SetValue(BarsProperty, value); }
        }

        public PnFBars PnFBars
        {
            // Unlike its neighbours, this returns the private _pnfBars field directly. It has no
            // dependency property, no setter and no change callback.
            get { return _pnfBars; }
        }

        public int TrackBallBar
        {
            get { return (int)GetValue(TrackBallBarProperty); }
            set { SetValue(TrackBallBarProperty, value); }
        }

        public ChartStyle ChartStyle
        {
            get { return (ChartStyle)GetValue(ChartStyleProperty); }
            set { SetValue(ChartStyleProperty, value); }
        }

        public bool UpdateChart
        {
            // OnUpdateChartChanged redraws only when this becomes true, so the flag acts as a
            // trigger rather than a mode.
            get { return (bool)GetValue(UpdateChartProperty); }
            set { SetValue(UpdateChartProperty, value); }
        }

        public ChartMode Mode
        {
            get { return (ChartMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }

        }

        /// <summary>
        /// Gets or sets whether the vertical grid lines are visible
        /// </summary>
        public bool IsVerticalGridVisible
        {
            get { return (bool)GetValue(IsVerticalGridVisibleProperty); }
            set { SetValue(IsVerticalGridVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the scrollbar is visible
        /// </summary>
        public bool IsScrollBarVisible
        {
            get { return (bool)GetValue(IsScrollBarVisibleProperty); }
            set { SetValue(IsScrollBarVisibleProperty, value); }
        }

        public bool IsVolumePaneVisible
        {
            get { return (bool)GetValue(IsVolumePaneVisibleProperty); }
            set { SetValue(IsVolumePaneVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of each bar in chart
        /// </summary>
        public double BarSpacing
        {
            // UpdateOtherChartState overwrites this with _xAxis.BarWidth after fitting the axis to
            // a date range, so on that path the spacing is derived, not chosen.
            get { return (double)GetValue(BarSpacingProperty); }
            set { SetValue(BarSpacingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the bar number corresponds to the end date of chart view. The bar number is based on total contiguous bars (including weekend, exchange holiday).
        /// </summary>
        public int EndBar
        {
            get { return (int)GetValue(EndBarProperty); }
            set { SetValue(EndBarProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the right axis margin is visible
        /// </summary>
        public bool IsRightAxisMarginVisible
        {
            get { return (bool)GetValue(IsRightAxisMarginVisibleProperty); }
            set { SetValue(IsRightAxisMarginVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the bottom axis margin is visible
        /// </summary>
        public bool IsXAxisMarginVisible
        {
            get { return (bool)GetValue(IsXAxisMarginVisibleProperty); }
            set { SetValue(IsXAxisMarginVisibleProperty, value); }
        }

        public bool IsPriceLabelsVisible
        {
            get { return (bool)GetValue(IsPriceLabelsVisibleProperty); }
            set { SetValue(IsPriceLabelsVisibleProperty, value); }
        }

        public bool AllowPaddingSpace
        {
            get { return (bool)GetValue(AllowPaddingSpaceProperty); }
            set { SetValue(AllowPaddingSpaceProperty, value); }
        }

        public bool IsTrackBallVisible
        {
            get { return (bool)GetValue(IsTrackBallVisibleProperty); }
            set { SetValue(IsTrackBallVisibleProperty, value); }
        }

        public bool IsHorizontalGridVisible
        {
            get { return (bool)GetValue(IsHorizontalGridVisibleProperty); }
            set { SetValue(IsHorizontalGridVisibleProperty, value); }
        }

        public bool EnableDataWindow
        {
            get { return (bool)GetValue(EnableDataWindowProperty); }
            set { SetValue(EnableDataWindowProperty, value); }
        }

        public bool FundamentalToolTips
        {
            get { return (bool)GetValue(FundamentalToolTipsProperty); }
            set { SetValue(FundamentalToolTipsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the actual width of chart in pixels
        /// </summary>
        public double ChartActualWidth
        {
            get { return (double)GetValue(ChartActualWidthProperty); }
            set { SetValue(ChartActualWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets the actual height of chart in pixels
        /// </summary>
        public double ChartActualHeight
        {
            get { return (double)GetValue(ChartActualHeightProperty); }
            set { SetValue(ChartActualHeightProperty, value); }
        }

        public int StartBar
        {
            get { return (int)GetValue(StartBarProperty); }
            set { SetValue(StartBarProperty, value); }
        }

        public double WatermarkScale
        {
            get { return (double)GetValue(WatermarkScaleProperty); }
            set { SetValue(WatermarkScaleProperty, value); }
        }

        public double PnFBoxSize
        {
            get { return (double)GetValue(PnFBoxSizeProperty); }
            set { SetValue(PnFBoxSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the price reversal for P&F charts.
        /// </summary>
        public int PnFReversalBoxes
        {
            get { return (int)GetValue(PnFReversalBoxesProperty); }
            set { SetValue(PnFReversalBoxesProperty, value); }
        }


        private static void OnIndicatorToolTipsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnPriceToolTipsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Shows or hdies last close price line
        /// </summary>
        private static void OnIsLastCloseVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            // If _lastPriceLine has not been created yet, the whole callback is skipped,
            // Regenerate included. Otherwise the line is shown only when the flag is true and a
            // non-null first pane exists. With no panes it stays Hidden even when the flag is
            // true, and Hidden keeps the element in layout.
            if (chart._lastPriceLine != null)
            {
                if (chart.IsLastCloseVisible && chart.Panes != null && chart.Panes.Count > 0 && chart.Panes[0] != null)
                {
                    chart._lastPriceLine.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    chart._lastPriceLine.Visibility = System.Windows.Visibility.Hidden;
                }
                chart.Regenerate();
            }
        }

        private static void OnShowAbbreviateLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            // Delegates entirely to ShowHidePriceLabels; no regeneration happens here.
            chart.ShowHidePriceLabels();
        }

        private static void OnGridLineOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            chart.Regenerate();
        }
        #region Brush Properties

        private static void OnLastCloseStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnPriceVolumeDistributionBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnLastPriceBackgroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnPadSpaceStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnZoomCursorFillBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnZoomCursorStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnCrossHairBackgroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnCrossHairForegroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnCrossHairStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnIndicatorLabelBackgroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnTrackBallFillBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnTrackBallStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnGridSplitterBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnExtendedHoursBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnMarginFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnWaterMarkFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnWaterMarkFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnRightMarginWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnBottomAxisLabelBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            chart.Regenerate();
        }

        private static void OnRightAxisLabelBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            // Only the horizontal grid lines and y-axis labels of each pane are replotted, rather
            // than a full Regenerate. With a null Panes list nothing is redrawn.
            if (chart.Panes != null)
            {
                chart.Panes.ForEach(pane =>
                    {
                        pane.PlotHorizontalGridLinesAndYAxisLabels();
                    });
            }
        }

        private static void OnLastPriceLabelBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnUpBarsBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            chart.Regenerate();
        }

        private static void OnDownBarsBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            chart.Regenerate();
        }

        private static void OnWatermarkScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            // The watermark is drawn on _pricePane, so only that pane is refreshed. Before
            // _pricePane exists, the new scale stays in the property and nothing is drawn.
            if (chart._pricePane != null)
            {
                chart._pricePane.AddWaterMark();
            }
        }
        #endregion

        #region Font Size Properties
        private static void OnMarginFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        private static void OnBottomAxisBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnRightAxisBackgroundChabged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnWaterMarkForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }


        private static void OnGridLineStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 
        /// </summary><param name="sender">
        ///     Hosting Chart
        /// </param><param name="e">
        ///     Event Data describing the value of the Offset dependency property
        /// </param>
        private static void OnOffsetPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            // GenerateChart runs before _offsetChangedEvent is raised, so handlers that read the
            // chart see it already redrawn for the new offset.
            chart.GenerateChart();
            if (chart._offsetChangedEvent != null)
            {
                chart._offsetChangedEvent(chart, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Calls OnChartStyleChanged.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnChartStyleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            // The as casts turn a value of any other type into null, so OnChartStyleChanged must
            // accept null for either the old or the new style.
            chart.OnChartStyleChanged(e.OldValue as ChartStyle, e.NewValue as ChartStyle);
        }      

        private static void OnIsExtendedHoursVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            chart.Regenerate();
        }

        private static void OnIndicatorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            if (chart.Indicators != null)
            {
                // Gives the indicator collection a back-reference to this chart. Nothing is
                // attached when the new value is null.
                chart.Indicators.Chart = chart;
            }
        }

        private static void OnDrawingObjectsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            if (chart.DrawingObjects != null)
            {
                // Same back-reference pattern as for Indicators, applied to the drawing objects
                // collection.
                chart.DrawingObjects.Chart = chart;
            }
        }

        private static void OnChartGlyphManagerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;

            // The old manager is detached before the new one is attached, so only the current
            // manager points back to this chart.
            if (e.OldValue != null)
            {
                (e.OldValue as ChartGlyphManager).Chart = null;
            }
            if (e.NewValue != null)
            {
                (e.NewValue as ChartGlyphManager).Chart = chart;
                // Point-and-figure styles rebuild their fundamental glyphs through their own
                // method. Other styles use the overload with no item type, which covers every
                // fundamental type at once.
                if (chart.IsPnFChartStyle)
                {
                    chart.RegenerateFundamentalItemGlyphsForPnFChart();
                }
                else
                {
                    chart.RegenerateFundamentalItemGlyphs();
                }
                
            }
            // Regenerate runs even when the new manager is null, so clearing the manager still
            // triggers a redraw.
            chart.Regenerate();
        }

        private static void OnShowDividendsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            // For point-and-figure styles the whole glyph set is rebuilt whether dividends were
            // switched on or off. Other styles add or remove only the Dividends glyphs, according
            // to the new bool value.
            if (chart.IsPnFChartStyle)
            {
                chart.RegenerateFundamentalItemGlyphsForPnFChart();
            }
            else
            {
            if ((bool)e.NewValue)
            {
                chart.RegenerateFundamentalItemGlyphs(FundamentalItemType.Dividends);
            }
            else
            {
                chart.RemoveFundamentalItemGlyphs(FundamentalItemType.Dividends);
            }
            }
            chart.Regenerate();
        }

        private static void OnShowSplitsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            // Same rule as for dividends: point-and-figure rebuilds everything, while other styles
            // add or remove only the Splits glyphs.
            if (chart.IsPnFChartStyle)
            {
                chart.RegenerateFundamentalItemGlyphsForPnFChart();
            }
            else
            {
            if ((bool)e.NewValue)
            {
                chart.RegenerateFundamentalItemGlyphs(FundamentalItemType.Splits);
            }
            else
            {
                chart.RemoveFundamentalItemGlyphs(FundamentalItemType.Splits);
            }
            }
            chart.Regenerate();
        }

        private static void OnShowEarningsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            // Same rule again, applied to the Earnings glyphs.
            if (chart.IsPnFChartStyle)
            {
                chart.RegenerateFundamentalItemGlyphsForPnFChart();
            }
            else
            {
            if ((bool)e.NewValue)
            {
                chart.RegenerateFundamentalItemGlyphs(FundamentalItemType.Earnings);
            }
            else
            {
                chart.RemoveFundamentalItemGlyphs(FundamentalItemType.Earnings);
            }
            }
            chart.Regenerate();
        }

        private static void OnIsPriceVolumeDistributionVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            // Price-volume distribution glyphs are rebuilt only for styles other than
            // point-and-figure, but the chart is regenerated in both cases.
            if (!chart.IsPnFChartStyle)
            {
                chart.RegeneratePriceVolumeDistributionGlyphs();
            }
            chart.Regenerate();
        }

        public void SetBarSpacingForRange(DateTime start, DateTime end, bool enforceStart = true)
        {
            // The flag stays raised while the helpers below change Offset, BarSpacing and the
            // scroll position, whose change paths can lead to generation. It is lowered just
            // before the single GenerateChart call, so the range change produces one redraw.
            _ignoreRegenerateChart = true;
            UpdateOtherChartState(start, end, enforceStart);
            if (IsPnFChartStyle)
            {
                // Point-and-figure charts still run the regular axis update first, then refit
                // their own axis and PnFBarSpacing for the same range.
                UpdatePnFChartState(start, end);
            }
            
            _ignoreRegenerateChart = false;
            GenerateChart();
        }

        private void UpdatePnFChartState(DateTime start, DateTime end)
        {            
            // The point-and-figure bars are rebuilt before _pnfXAxis is fitted to the range, and
            // PnFBarSpacing is then taken from that axis's BarWidth.
            UpdatePnFBars();

            _pnfXAxis.SetMinMax(start, end);
            // The plot width leaves out the visible right margin and one more pixel. For example,
            // 800 pixels of gridPanes with a 60-pixel margin gives 739.
            PlotAreaWidth = gridPanes.ActualWidth - GetRightMarginActualWidthByVisibility() - 1;
            PnFBarSpacing = _pnfXAxis.BarWidth;

        }

        private void UpdateOtherChartState(DateTime start, DateTime end, bool enforceStart = true)
        {
            // With no bars there is nothing to fit. The caller still lowers the suppression flag
            // and calls GenerateChart.
            if (Bars == null)
            {
                return;
            }

            // Offset is cleared before the axis is refitted and is set again from the end bar
            // further down.
            Offset = 0;
            
            // _enforcedStartBar is recorded only when the caller asks for it, so a call with
            // enforceStart false keeps the earlier value.
            if (enforceStart)
            {
                _enforcedStartBar = Bars.ConvertDateToBar(start, false);
            }
            _xAxis.SetMinMax(start, end);
            // Same plot-width formula as the point-and-figure path: gridPanes width minus the
            // visible right margin minus one pixel.
            PlotAreaWidth = gridPanes.ActualWidth - GetRightMarginActualWidthByVisibility() - 1;
            BarSpacing = _xAxis.BarWidth;

            // The end date is converted to an x position and then back to a bar, so endBar is the
            // bar that sits at that position on the refitted axis.
            int endBar = ConvertXToBarForXAxis(this.ConvertDateToXForXAxis(end));
            // The scroll bar value is the end bar index. This matches UpdateBarsChanged, which
            // sets Value to Maximum to show the latest bar.
            scroll.Value = endBar;
            // Offset counts the bars to the right of the view. With 500 bars and endBar 449 it
            // becomes 500 - 1 - 449 = 50, and an end at the last bar gives 0.
            Offset = Bars.Count - 1 - endBar;
            
            CalculateStartEndBar();
        }



        public static void OnPlottedIndicatorsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnIsWaterMarkVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            // The chart is cleared and then regenerated. The same pair of calls is used when the
            // volume pane is toggled and when new bars are loaded.
            chart.Clear();
            chart.Regenerate();
        }

        private static void OnWatermarkOpacityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            // Only the first pane takes the new opacity; nothing happens when the chart has no
            // panes.
            if (chart != null && chart.Panes != null)
            {
                if (chart.Panes.Count > 0)
                {
                    chart.Panes[0].ChangeWatermarkOpacity();
                }
            }
        }

        private static void OnPricePaneScaleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            if (chart != null && chart.Panes != null)
            {
                if (chart.Panes.Count > 0)
                {
                    // The first pane's ScaleModeType is copied from PricePaneScale. Regenerate
                    // runs only when such a pane exists, so with no panes the new scale has no
                    // effect yet.
                    chart.Panes[0].ScaleModeType = chart.PricePaneScale;
                    chart.Regenerate();
                }
            }
        }

        private static void OnModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            chart.updateMode();
        }

        private static void OnUpdateChartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            // Only a change to true triggers Regenerate; setting the flag back to false redraws
            // nothing.
            if (chart.UpdateChart)
            {
                chart.Regenerate();
            }
        }

        private static void OnTrackBallBarChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            // The old and new values are unboxed to int and handed to the instance overload of the
            // same name, which does the work.
            chart.OnTrackBallBarChanged((int)e.OldValue, (int)e.NewValue);
        }

        private static void OnEndBarChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnStartBarChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnChartPaneChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnChartBackgroundChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnBarsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = o as Chart;
            // UpdateBarsChanged takes the new bars first and the old bars second, the reverse of
            // the order in the event args.
            chart.UpdateBarsChanged(e.NewValue as Bars, e.OldValue as Bars);            
        }

        private static void OnIsPricePaneMenuVisiableChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            if (chart._pricePane != null)
            {
                // Forwards the new bool to the price pane's IsPaneMenuVisiable. Before _pricePane
                // exists the value stays only in this property.
                chart._pricePane.IsPaneMenuVisiable = (bool)e.NewValue;
            }
        }

        #endregion

        /// <summary>
        /// Resets per-symbol state and rebuilds the whole view for a new Bars value. Regeneration
        /// stays suppressed while state is reset. Each drawing branch then raises and lowers the
        /// flag around its own rebuild, so only the final GeneratePnFChart or GenerateOtherCharts
        /// call draws.
        /// </summary>
        private void UpdateBarsChanged(Bars newBars, Bars oldBars)
        {
            _ignoreRegenerateChart = true;
            // -1 means no bar is under the mouse, and DateTime.MinValue clears the last time
            // stamp, so neither value carries over from the previous bars.
            _barMouseIsOver = -1;
            _lastTimeStamp = DateTime.MinValue;

            // A null oldBars leaves isNewSymbol true, so the first bars ever loaded count as a new
            // symbol.
            bool isNewSymbol = true;
            
            if (oldBars != null)
            {
                // Symbols count as equal only when both sides hold bars. Null new bars take the
                // else branch, just like a change of symbol.
                if (newBars != null && oldBars.Symbol == newBars.Symbol)
                {
                    //Same symbol
                    isNewSymbol = false;
                }
                else
                {
                    // StreamingStopped is raised only when a stream was requested for the old
                    // symbol. This holds whether the symbol changed or the new bars are null. The
                    // flag is cleared first so the old symbol is never ended twice.
                    if (_streamingRequested)
                    {
                        //Old symbol
                        _streamingRequested = false;
                        if (StreamingStopped != null)
                        {
                            StreamingStopped(this, new Tellevex.WealthLab.Chart.Events.SymbolEventArgs(oldBars.Symbol, true));
                        }
                    }
                    // The cached daily volume is reset to -1 whenever the symbol changes or the
                    // bars are removed, and kept when the same symbol is reloaded.
                    _totalDailyVolume = -1;
                }
            }

            oldBars = newBars;

            CalculateNextTimeStampBasedOnLastBar();

            // This runs from a WPF change callback after the new value is stored, so Bars here
            // already returns newBars. The scroll range ends at the last bar index and the thumb
            // jumps to it: 250 bars give a Maximum and Value of 249, and no bars give 0.
            scroll.Maximum = (Bars == null) ? 0 : Bars.Count - 1;
            scroll.Value = scroll.Maximum;

            _changingPadding = false;

            // Pad space starts at the last bar counted by CountActual, not Count, and _padSpaceBar
            // starts at that same bar. The pad-space elements are then created and positioned from
            // these values.
            _padSpaceStartBar = (Bars == null) ? 0 : Bars.CountActual - 1;
            _padSpaceBar = _padSpaceStartBar;
            CreatePadSpaceElements();

            PositionPadSpaceElements();

            RegeneratePriceVolumeDistributionGlyphs();
            // The x axis receives the new bars before any generation below, so generation works
            // from the new data.
            _xAxis.Bars = newBars;

            // Clear and Offset 0 return the view to the latest bar. The flag is lowered here so
            // the generation below is allowed to draw.
            Clear();
            Offset = 0;
            _ignoreRegenerateChart = false;
            if (IsPnFChartStyle)
            {
                // Point-and-figure bars are rebuilt and drawn only when CalculateStartEndBar
                // returns true; otherwise this branch draws nothing.
                if (CalculateStartEndBar())
                {
                _ignoreRegenerateChart = true;

                // The flag is raised again so rebuilding the point-and-figure bars does not draw
                // by itself. GeneratePnFChart then draws once after it is lowered.
                UpdatePnFBars();               

                _ignoreRegenerateChart = false;

                GeneratePnFChart();                
            }
            }
            else
            {
                // Fundamental glyphs for all types are regenerated with redraws suppressed, and
                // GenerateOtherCharts then draws once.
                _ignoreRegenerateChart = true;
                RegenerateFundamentalItemGlyphs();
                _ignoreRegenerateChart = false;
                GenerateOtherCharts();
            }
            if (Bars != null)
            {
                // StreamingStarted is raised for a new symbol, or for the same symbol when no
                // stream is outstanding. Reloading the same symbol while _streamingRequested is
                // true raises nothing. The flag is set before the event, so a handler already sees
                // it set.
                if (isNewSymbol || !_streamingRequested)
                {
                    _streamingRequested = true;
                    if (StreamingStarted != null)
                    {
                        StreamingStarted(this, new Tellevex.WealthLab.Chart.Events.SymbolEventArgs(Bars.Symbol, true));
                    }
                }
            }
        }

        //PropertyMetadata Callback methods
        #region OnProperty Change Methods
        private static void OnBarSpacingPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                Chart chart = sender as Chart;
                if (chart != null)
                {
                    // GenerateChart runs before BarSpacingChanged is raised, so handlers see the
                    // chart laid out with the new spacing.
                    chart.GenerateChart();
                    if (chart.BarSpacingChanged != null)
                    {
                        chart.BarSpacingChanged(chart, EventArgs.Empty);
                    }
                }
            }
        }

        private static void OnIsVerticalGridVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }
                
        private static void OnIsScrollBarVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            if (chart != null && chart.scroll != null)
            {
                // Collapsed is used rather than Hidden, so a hidden scroll bar gives up its layout
                // space.
                chart.scroll.Visibility = chart.IsScrollBarVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private static void OnIsVolumePaneVisibleChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {            
            Chart chart = sender as Chart;
            // Listeners are told of the change for every chart style, but point-and-figure charts
            // skip the clear and redraw.
            chart.RaiseChartVolumeDisplayChanged(chart.IsVolumePaneVisible);
            if (!chart.IsPnFChartStyle)
            {
                chart.Clear();
                chart.Regenerate();
            }
            
        }

        private static void OnIsHorizontalGridVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnIsRightAxisMarginVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;

            if (chart.Panes != null)
            {
                foreach (ChartPane pane in chart.Panes)
                {
                    // Each pane's margin column gets the current RightMarginWidth, or 0 when the
                    // margin is hidden. For example, with a width of 60, turning the margin off
                    // sets every column to 0 and turning it on restores 60.
                    pane.cdGridMargin.Width = new GridLength(chart.IsRightAxisMarginVisible ? chart.RightMarginWidth : 0);
                }
            }
        }

        private static void OnIsXAxisMarginVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            chart.SetXAxisMarginRowHeight();
        }
        #endregion
    }    
}
