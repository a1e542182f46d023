/*
 * Hosts one WPF pane of a chart: it holds the objects plotted in the pane, works out the visible
 * value range for a bar window, converts values to pixels through a linear or log y axis, and
 * draws grid lines, right-margin labels and indicator labels. Panes are pooled: CreateInstance
 * takes one from a static queue or builds a new one, and RetainInstance resets it and puts it
 * back. PlotObjects is the main redraw path. It first sets PlotAreaHeight, which both axes are
 * bound to, then estimates the range in two passes and sets the axis. After that it renders every
 * plotted object and draws the horizontal grid lines and margin markers last. Initialize empties
 * the canvases and the cached paths.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.Components;
using Tellevex.Components.Extensions;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.SeriesStyles;

namespace Tellevex.WealthLab.Chart.UserControls
{
    public partial class ChartPane
    {
        #region constructor

        /// <summary>
        /// Series listed here are scanned by GetDualAxisRange to build the second set of axis
        /// labels in Dual scale mode.
        /// </summary>
        private readonly List<DataSeries> _dualAxisSeries = new List<DataSeries>();
        private readonly List<MarginLabel> _marginLabels = new List<MarginLabel>();
        /// <summary>
        /// Caches one Path per fill, stroke, thickness and z-index combination, so
        /// GetPathWithGeometryGroup can hand back a shared path; Initialize empties each cached
        /// geometry group and then this dictionary.
        /// </summary>
        private readonly Dictionary<PathProperties, Path> _paths = new Dictionary<PathProperties, Path>();
        private readonly List<PlottedObject> _plottedObjects = new List<PlottedObject>();
        /// <summary>
        /// Rebuilt on each PlotObjects call from the ChartStyle objects, in the order they render.
        /// </summary>
        private readonly List<ChartStyle> _symbolsPlotted = new List<ChartStyle>();
        /// <summary>
        /// Number of decimals FormatChartValue uses for panes other than the price pane;
        /// ClearInstanceVariables puts it back to 2.
        /// </summary>
        private int _decimals = 2;
      
        /// <summary>
        /// Both constructors are private, so panes are obtained through CreateInstance, which may
        /// hand out a pooled instance.
        /// </summary>
        private ChartPane()
        {
            InitializeComponent();
        }

        private ChartPane(Chart chart)
            : this()
        {
            Chart = chart;
        }

        public Chart Chart
        {
            get { return _chart; }
            // Dereferences the new chart at once, so a null value throws here; it copies the
            // chart's right margin width into grid column 1 as a pixel width.
            internal set
            {
                _chart = value;
                gridPane.ColumnDefinitions[1].Width = new GridLength(_chart.RightMarginWidth);

                // set the left column width to the same as the right
                // as the chart pane and the menu pane both need to match
                this.cdPaneMargin.Width = this.gridPane.ColumnDefinitions[1].Width;
            }
        }

        /// <summary>
        /// Used as the key in Chart.CollapsedPanes, which keeps the row height from before a
        /// collapse so CollapseClick can restore it.
        /// </summary>
        public string Monikor { get; set; }

        public ScaleModeType ScaleModeType
        {
            // Log mode is reported as Linear while the range touches or crosses zero. For example,
            // Min -5 and Max 10 gives Linear, but Min 5 and Max 10 keeps Log. _scaleMode itself is
            // left unchanged, so Log comes back once the range is positive again.
            get
            {
                if (_scaleMode == ScaleModeType.Log)
                {
                    if (MinValue <= 0 && MaxValue > 0)
                        return ScaleModeType.Linear;
                    if (MinValue < 0 && MaxValue >= 0)
                        return ScaleModeType.Linear;
                }
                return _scaleMode;
            }
            set { _scaleMode = value; }
        }

        /// <summary>
        /// Returns a read-only view of the live list; objects are added and removed only through
        /// Plot and RemovePlot.
        /// </summary>
        public IList<PlottedObject> PlottedObjects
        {
            get { return _plottedObjects.AsReadOnly(); }
        }

        /// <summary>
        /// Returns the live list, so callers see objects added by Plot and removed by RemovePlot.
        /// </summary>
        public List<ChartDrawingObject> DrawingObjects
        {
            get { return _drawingObjects; }
        }

        public double MenuPaneHeight
        {
            get { return pnlPaneMenu.ActualHeight; }
        }


        public double PaneWidth
        {
            get { return mainCanvas.ActualWidth; }
        }

        public double PaneHeight
        {
            get { return mainCanvas.ActualHeight; }
        }

        public List<ChartStyle> SymbolsPlotted
        {
            get { return _symbolsPlotted; }
        }

        public double CustomizedMaxPrice { get; set; }
        public double CustomizedMinPrice { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; }

        /// <summary>
        /// A price pane's menu spans both grid columns, reaching over the right margin; other panes
        /// keep it in the first column.
        /// </summary>
        public bool IsPricePane
        {
            get { return _isPricePane; }
            set
            {
                _isPricePane = value;
                Grid.SetColumnSpan(pnlPaneMenu, _isPricePane ? 2 : 1);
            }
        }

        public bool IsPaneNameVisible
        {
            get { return _isPaneNameVisible; }
            set
            {
                _isPaneNameVisible = value;
                ShowHidePaneName();
            }
        }

        public string PaneName
        {
            get { return (string) GetValue(PaneNameProperty); }
            set { SetValue(PaneNameProperty, value); }
        }

        public bool IsPaneMenuVisiable
        {
            get { return (bool) GetValue(IsPaneMenuVisiableProperty); }
            set { SetValue(IsPaneMenuVisiableProperty, value); }
        }

        /// <summary>
        /// Shows or collapses gridPaneMenu from the property's new value.
        /// </summary>
        private static void OnIsPaneMenuVisiableChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pane = d as ChartPane;
            var oldValue = (bool)e.NewValue;
            pane.gridPaneMenu.Visibility = oldValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsVolumePane { get; set; }
        public bool ZeroFixedYAxis { get; set; }

        /// <summary>
        /// Negative values are ignored and the previous value is kept.
        /// </summary>
        public int Decimals
        {
            get { return _decimals; }
            set
            {
                if (value >= 0)
                    _decimals = value;
            }
        }

        

        /// <summary>
        /// The distance of this pane's plot area from the top of the chart's pane grid. It adds up
        /// the ActualHeight of every row above this pane's row and caches the sum in _top, where -1
        /// means not computed. Example: rows of 100 and 80 above a pane in row 2 give _top = 180,
        /// and a 20-pixel menu makes the result 200. Only Initialize and ClearInstanceVariables
        /// reset the cache, so row resizes in between keep the old sum.
        /// </summary>
        public double Top
        {
            get
            {
                if (_top == -1)
                {
                    int row = Grid.GetRow(this);
                    _top = 0;
                    for (int i = 0; i < Chart.gridPanes.RowDefinitions.Count; i++)
                    {
                        if (row == i)
                        {
                            break;
                        }

                        _top += Chart.gridPanes.RowDefinitions[i].ActualHeight;
                    }
                }
                // The menu height is added on every call rather than cached, so changes to the
                // menu height show up at once.
                return _top + pnlPaneMenu.ActualHeight;
            }
        }

        public bool IsCollapsed
        {
            get { return _isCollapsed; }
            // This setter only swaps the expand and collapse buttons; the row height itself is
            // changed by SetCollapsePaneHeight and CollapseClick.
            set
            {
                _isCollapsed = value;
             
                btnExpand.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                btnCollapse.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public List<DataSeries> DualAxisSeries
        {
            get { return _dualAxisSeries; }
        }

        /// <summary>
        /// The series the trackball follows: Close for the price pane, Volume for the volume pane,
        /// otherwise the first indicator of the first descriptor attached to this pane. When none
        /// is found it returns null and RenderTrackBall draws nothing.
        /// </summary>
        public DataSeries TrackBallSeries
        {
            get
            {
                if (IsPricePane)
                {
                    return Chart.Bars.Close;
                }
                if (IsVolumePane)
                {
                    return Chart.Bars.Volume;
                }
                foreach (IndicatorDescriptor desc in Chart.Indicators.Descriptors)
                {
                    if (desc.Pane == this && desc.Indicators.Count > 0)
                    {
                        return desc.Indicators[0];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The grid row whose height is swapped when the pane collapses or expands.
        /// </summary>
        public RowDefinition ParentRowDef { get; set; }

        #endregion

        #region Properties

        public bool NeedRightMarginLabel
        {
            get { return _needRightMarginLabel; }
            set { _needRightMarginLabel = value; }
        }

        public bool IsHorizontalLinesVisible
        {
            get { return _isHorizontalLinesVisible; }
            set { _isHorizontalLinesVisible = value; }
        }

        #endregion

        #region Call from elsewhere

        /// <summary>
        /// Reuses a pooled pane when one is queued: it rebinds the chart, makes the borders, close
        /// and collapse buttons and plot grid visible again, hides the no-data panel with the
        /// default message and clears the customized price range. Otherwise it builds a new pane.
        /// </summary>
        public static ChartPane CreateInstance(Chart chart)
        {
            ChartPane pane = null;
            if (_instances.Count > 0)
            {
                pane = _instances.Dequeue();
                pane.Chart = chart;

                pane.OuterBorder.Visibility = Visibility.Visible;
                pane.InnerBorder.Visibility = Visibility.Visible;
               
                pane.btnClose.Visibility = Visibility.Visible;
                pane.btnCollapse.Visibility = Visibility.Visible;
                pane.btnExpand.Visibility = Visibility.Collapsed;

                pane.Visibility = Visibility.Visible;
                pane.gridPane.Visibility = Visibility.Visible;
                pane.nodatagridPane.Visibility = Visibility.Collapsed;
                pane.NoDataMessage.Text = DefaultMessage;

                pane.CustomizedMaxPrice = 0;
                pane.CustomizedMinPrice = 0;
            }
            else
            {
                pane = new ChartPane(chart);
            }

            // Both paths get new axis objects here, so a reused pane carries no min and max from
            // its last chart.
            InitYAxis(pane);

            return pane;
        }

        public double PlotAreaHeight
        {
            get { return (double)GetValue(PlotAreaHeightProperty); }
            set { SetValue(PlotAreaHeightProperty, value); }
        }

        /// <summary>
        /// Left empty; the bindings set up in InitYAxis carry the value to the axes.
        /// </summary>
        private static void PlotAreaHeightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Both axes bind their Height one way to PlotAreaHeight. Setting PlotAreaHeight at the
        /// start of PlotObjects therefore resizes both axes before any value is converted to
        /// pixels.
        /// </summary>
        private static void InitYAxis(ChartPane pane)
        {
            pane._linearYAxis = new LinearYAxis();
            pane._logYAxis = new LogYAxis();

            var binding = new Binding
            {
                Source = pane,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath(PlotAreaHeightProperty)
            };
            BindingOperations.SetBinding(pane._linearYAxis, LinearYAxis.HeightProperty, binding);
            BindingOperations.SetBinding(pane._logYAxis, LogYAxis.HeightProperty, binding);
        }

        public static void RetainInstance(ChartPane pane)
        {
            // reset the chart pane for later usage
            pane.ClearInstanceVariables();
            // The static queue is shared by all charts; a pane waits here until the next
            // CreateInstance call dequeues it.
            _instances.Enqueue(pane);
        }

        /// <summary>
        /// Sets the back-references to the chart and this pane before storing the object.
        /// Duplicates are not checked, so the same object plotted twice is rendered twice.
        /// </summary>
        public void Plot(PlottedObject po)
        {
            po.ChartHost = Chart;
            po.Pane = this;
            _plottedObjects.Add(po);

            if (po is ChartDrawingObject)
            {
                _drawingObjects.Add(po as ChartDrawingObject);
            }
        }

        /// <summary>
        /// If the menu already holds a label for this descriptor, the existing labels are rebound
        /// in order to the descriptor's current indicators and the method returns. Otherwise one
        /// new label is created for each indicator whose labels are not suppressed.
        /// </summary>
        public void PlotIndicator(PlottedObject po, IndicatorDescriptor indDesc, bool isLabelEnable = true)
        {
            indDesc.Pane = this;
            if (po != null)
                Plot(po);

            IndicatorLabel indLabel;
            foreach (UIElement ele in pnlPaneMenu.Children)
            {
                if (ele is IndicatorLabel)
                {
                    indLabel = ele as IndicatorLabel;
                    if (indLabel != null && (indLabel.Descriptor == indDesc))
                    {
                        // m counts only indicators without suppressed labels, matching the order
                        // the labels were created in. Example: with indicators A (suppressed), B
                        // and C, B goes to label 0 and C to label 1.
                        int m = 0;
                        foreach (DataSeries ind in indDesc.Indicators)
                        {
                            if (ind.SuppressLabels == false)
                            {
                                var iLabel = FindIndicatorLabel(indDesc, m);
                                if (iLabel != null)
                                {
                                    // Called around the Indicator assignment so what the label
                                    // remembers survives the switch to the new series.
                                    iLabel.RememberValues();
                                    iLabel.Indicator = ind;
                                    iLabel.RestoreValues();
                                    iLabel.IsEnabled = isLabelEnable;
                                }
                                m++;
                            }
                        }
                        return;
                    }
                }
            }
            // otherwise create a new label
            bool firstIndicator = true;
            foreach (DataSeries ind in indDesc.Indicators)
            {
                if (ind.SuppressLabels == false)
                {
                    indLabel = IndicatorLabel.CreateInstance(Chart, indDesc);

                    // Override the color with the seriesStyle color which might be different due to uniqueness.
                    if (po is SeriesStyle)
                    {
                        var ss = po as SeriesStyle;
                        // Only the label whose indicator is the style's own series gets the
                        // style's color.
                        if (ss != null && (ss.Series == ind))
                            indLabel.rectColor.Fill = new SolidColorBrush(ss.Color);
                    }
                    indLabel.Descriptor = indDesc;
                    indLabel.Indicator = ind;

                    pnlPaneMenu.Children.Add(indLabel);

                    indLabel.IsEnabled = isLabelEnable;

                    // With DualStyle, the first label created stays visible and each later label
                    // for this descriptor is collapsed.
                    if (indDesc.Helper.DualStyle)
                    {
                        // don't show the first one since it has its own pane
                        if (firstIndicator)
                            firstIndicator = false;
                        else
                            indLabel.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Only the first label showing this indicator is recolored; the loop stops there.
        /// </summary>
        public void OverrideColor(DataSeries indicator, Color color)
        {
            IndicatorLabel indLabel;
            foreach (UIElement ele in pnlPaneMenu.Children)
            {
                if (ele is IndicatorLabel)
                {
                    indLabel = ele as IndicatorLabel;
                    if (indLabel != null && (indLabel.Indicator == indicator))
                    {
                        indLabel.rectColor.Fill = new SolidColorBrush(color);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Given position of the Nth indicator within an indicator indicatorDescriptor find it's label.
        /// This is used when one indicatorDesciptor plots more than one indicator.
        /// </summary>
        private IndicatorLabel FindIndicatorLabel(IndicatorDescriptor indDesc, int n)
        {
            IndicatorLabel indLabel;
            foreach (UIElement ele in pnlPaneMenu.Children)
            {
                if (ele is IndicatorLabel)
                {
                    indLabel = ele as IndicatorLabel;
                    // Because of short-circuiting, n is decremented only on labels of this
                    // descriptor, so it counts down through that descriptor's labels. Example: n =
                    // 1 fails on the first match (1 == 0) and returns the second (0 == 0).
                    if (indLabel != null && (indLabel.Descriptor == indDesc) && n-- == 0)
                        return indLabel;
                }
            }
            return null;
        }

        public void RemovePlot(PlottedObject po)
        {
            // List.Remove deletes only the first occurrence, so an object plotted twice keeps one
            // entry.
            if (_plottedObjects.Contains(po))
                _plottedObjects.Remove(po);

            if (po is ChartDrawingObject)
            {
                var cdobj = po as ChartDrawingObject;
                if (_drawingObjects.Contains(cdobj))
                    _drawingObjects.Remove(cdobj);
            }
        }

        public double ConvertToY(int bar, YCoordinate coord)
        {
            // Absolute coordinates are already pixels and are returned without conversion.
            if (coord.Type == YCoordinateType.Absolute)
                return coord.Y;

            // Bar-based types need a chart with bars and an index in 0..Count-1 and otherwise
            // return -1. Value types skip the check because they never index bars.
            if (coord.Type != YCoordinateType.Value)
                if (Chart == null || Chart.Bars == null || bar < 0 || bar >= Chart.Bars.Count)
                    return -1;

            double val = coord.Value;
            // Types not listed here fall back to coord.Value before it goes through the active
            // axis.
            switch (coord.Type)
            {
                case YCoordinateType.Open:
                    val = Chart.Bars.Open[bar];
                    break;
                case YCoordinateType.High:
                    val = Chart.Bars.High[bar];
                    break;
                case YCoordinateType.Low:
                    val = Chart.Bars.Low[bar];
                    break;
                case YCoordinateType.Close:
                    val = Chart.Bars.Close[bar];
                    break;
            }
            return ConvertValueToY(val);
        }

        public IYAxis YAxis
        {
            get
            {
                // Uses the effective ScaleModeType, so a log pane whose range reaches zero
                // converts linearly.
                var isLog = ScaleModeType == ScaleModeType.Log;
                return isLog ? (IYAxis)_logYAxis : _linearYAxis;
            }
        }

        public double ConvertValueToY(double price)
        {
            // The two exception types the axis may raise become -1; any other exception propagates
            // to the caller.
            try
            {
                return YAxis.ConvertToY(price);
            }
            catch (ArgumentOutOfRangeException)
            {
                return -1;
            }
            catch (InvalidOperationException)
            {
                return -1;
            }
        }

        /// <summary>
        /// convert screen y coordinate to value
        /// </summary>
        /// <param name="y">screen y</param>
        /// <param name="relativeToChart">if true, y is relative to the chart control, otherwise, to the whole chart</param>
        /// <returns>value on the y axis</returns>
        public double ConvertYToValue(double y, bool relativeToChart = false)
        {
            // A chart-level coordinate is shifted by Top into plot-area coordinates before
            // conversion.
            if (relativeToChart)
                y -= Top;

            try
            {
                return YAxis.ConvertToValue((y));
            }
            catch (ArgumentOutOfRangeException)
            {
                return -1;
            }
            catch (InvalidOperationException)
            {
                return -1;
            }
        }

        public void GetDualAxisRange(int startBar, int endBar, ref double rangeMin, ref double rangeMax)
        {
            // Starts from inverted sentinels. With no dual series, or startBar past endBar, the
            // outputs stay at these sentinels and their difference is negative, so the Dual label
            // pass skips them. NaN values fail both comparisons and are ignored.
            rangeMin = Double.MaxValue;
            rangeMax = Double.MinValue;
            for (int i = startBar; i <= endBar; i++)
            {
                foreach (DataSeries ds in DualAxisSeries)
                {
                    if (ds[i] < rangeMin)
                        rangeMin = ds[i];
                    if (ds[i] > rangeMax)
                        rangeMax = ds[i];
                }
            }
        }

        public void AddAnnotation(string annotation)
        {
            // Default z-index of 3.
            AddAnnotation(annotation, 3);
        }

        public void AddAnnotation(string annotation, int zIndex)
        {
            var border = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(255, 255, 255, 224)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(255, 165, 42, 42)), // brown border
                BorderThickness = new Thickness(1)
            };
            var lbl = new TextBlock {Text = annotation, FontSize = 10, Padding = new Thickness(1)};

            border.Child = lbl;
            Canvas.SetLeft(border, 4);
            // Annotations stack 12 pixels apart from (4, 4); the third one lands at top 28.
            // Initialize and ClearInstanceVariables reset the offset.
            Canvas.SetTop(border, 4 + _annotations);
            Panel.SetZIndex(border, zIndex);
            _annotations += 12;

            mainCanvas.Children.Add(border);
        }

        public void AddWaterMark()
        {
            //Place ticker symbol watermark if it is enabled
            if (_tbkWaterMark == null)
            {
                _tbkWaterMark = new TextBlock();
                //add company name
                this._tbkCompanyName = new TextBlock();
            }
            _tbkWaterMark.Opacity = Chart.WatermarkOpacity;
            //add company name opacity
            this._tbkCompanyName.Opacity = Chart.WatermarkOpacity;
            try
            {
                // ReSharper disable once ExceptionNotDocumented
                // ReSharper disable once ExceptionNotDocumentedOptional
                MainCanvasSizeChanged(null, null);
            }
                // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }

            // Both blocks are added only once; their z-index of -20 keeps them behind the other
            // canvas elements.
            if (!mainCanvas.Children.Contains(_tbkWaterMark))
            {
                mainCanvas.Children.Add(_tbkWaterMark);
                //Add company name on water mark
                this.mainCanvas.Children.Add(this._tbkCompanyName);
            }
            Panel.SetZIndex(_tbkWaterMark, -20);
            // add z index for company name
            Panel.SetZIndex(this._tbkCompanyName, -20);

            if (Chart != null)
            {
                if (Chart.Bars != null)
                {
                    _tbkWaterMark.Text = Chart.Bars.Symbol;
                    //Add company name
                    this._tbkCompanyName.Text = Chart.Bars.SecurityName;
                }
                _tbkWaterMark.Foreground = Chart.WaterMarkForeground;
                // Make Sure the font size is set correctly
                double newFontSize = Chart.WaterMarkFontSize * Chart.WatermarkScale;
                // The watermark size is the chart font size times WatermarkScale, with 12 used
                // when the product is zero or negative.
                _tbkWaterMark.FontSize = newFontSize <= 0 ? 12 : newFontSize;
                _tbkWaterMark.FontFamily = Chart.WaterMarkFontFamily;

                //Company name style
                this._tbkCompanyName.Foreground = Chart.WaterMarkForeground;
                // adjust font size for the company name
                newFontSize = 20 * this.Chart.WatermarkScale;
                this._tbkCompanyName.FontSize = newFontSize <= 0 ? 12 : newFontSize;
                this._tbkCompanyName.FontFamily = this.Chart.WaterMarkFontFamily;

                Chart.StyleDate();
            }
        }

        /// <summary>
        /// Does nothing until AddWaterMark has created the text blocks.
        /// </summary>
        internal void ChangeWatermarkOpacity()
        {
            if (_tbkWaterMark != null)
            {
                this._tbkWaterMark.Opacity = this.Chart.WatermarkOpacity;
                //company name opacity
                this._tbkCompanyName.Opacity = this.Chart.WatermarkOpacity;
            }
        }

        /// <summary>
        /// The label is only stored here; it is drawn as a margin marker at its Value on the next
        /// grid-line pass while the right margin is visible, and Initialize discards it.
        /// </summary>
        public MarginLabel AddMarginLabel(double value, Brush foreground)
        {
            var ml = new MarginLabel {Value = value, ForegroundBrush = foreground};
            _marginLabels.Add(ml);
            return ml;
        }

        public void CloseIndicatorLabelPopups()
        {
            IndicatorLabel indLabel;
            foreach (UIElement ele in pnlPaneMenu.Children)
            {
                if (ele is IndicatorLabel)
                {
                    indLabel = ele as IndicatorLabel;
                    if (indLabel != null)
                        indLabel.CloseIndicatorLabelPopups();
                }
            }
        }

        /// <summary>
        /// The second argument tells each label whether bar is a real bar, meaning below
        /// CountActual. Any exception from the labels is swallowed.
        /// </summary>
        public void UpdateIndicatorLabelValues(int bar)
        {
            try
            {
                if (_chart == null || _chart.Bars == null) return;

                foreach (UIElement ele in pnlPaneMenu.Children)
                {
                    var indLabel = ele as IndicatorLabel;

                    if (indLabel != null)
                        indLabel.UpdateLabels(bar,bar < _chart.Bars.CountActual);
                }
            }
                // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                // skip any errors
            }
        }

        /// <summary>
        /// Resets state to the field initializers' defaults so a pooled pane behaves like a new
        /// one. Monikor, ParentRowDef, _isPaneNameVisible, the watermark blocks, the trackball and
        /// the title control are not touched and carry over to the next use.
        /// </summary>
        internal void ClearInstanceVariables()
        {
            _chart = null;
            _plottedObjects.Clear();
            _drawingObjects.Clear();
            _paths.Clear();
            _symbolsPlotted.Clear();
            _marginLabels.Clear();
            _dualAxisSeries.Clear();

            _isPricePane = false;
            _isCollapsed = false;
            _annotations = 0;
            _minValueInVisibleRange = 0;
            _maxValueInVisibleRange = 0;
            // Goes through the dependency property, so the bound axis heights drop to 0 as well.
            PlotAreaHeight = 0;
            _decimals = 2;
            _scaleMode = ScaleModeType.Linear;
            _startBar = 0;
            _endBar = 0;
            _top = -1;
            IsVolumePane = false;
            ZeroFixedYAxis = false;
            MinValue = 0;
            MaxValue = 0;
            CustomizedMaxPrice = 0;
            CustomizedMinPrice = 0;
            _needRightMarginLabel = true;
            _isHorizontalLinesVisible = true;

            // Removes every menu child, including indicator labels and the pane title if present.
            pnlPaneMenu.Children.Clear();
        }

        protected internal void AddElement(UIElement element)
        {
            mainCanvas.Children.Add(element);
        }

        /// <summary>
        /// With checkFirst, an element already in mainCanvas is skipped; WPF throws when an element
        /// that already has a parent is added again.
        /// </summary>
        public void AddElement(UIElement element, bool checkFirst)
        {
            if (checkFirst)
            {
                if (mainCanvas.Children.Contains(element))
                    return;
            }
            mainCanvas.Children.Add(element);
        }

        public void RemoveElement(UIElement element)
        {
            if (mainCanvas.Children.Contains(element))
                mainCanvas.Children.Remove(element);
        }

        public void AddMenu(UIElement element, bool checkFirst = true)
        {
            if (checkFirst)
            {
                if (pnlPaneMenu.Children.Contains(element))
                    return;
            }
            pnlPaneMenu.Children.Add(element);
        }

        /// <summary>
        /// Stores pn's current row height in Chart.CollapsedPanes under pn.Monikor, overwriting any
        /// earlier entry, then shrinks the row to 16 pixels. It works on the pane passed in, not on
        /// this one.
        /// </summary>
        public void SetCollapsePaneHeight(ChartPane pn)
        {
            pn.Chart.CollapsedPanes[pn.Monikor] = pn.ParentRowDef.Height;
            pn.ParentRowDef.Height = _collapsedPaneHeight;
        }

        /// <summary>
        /// Returns false without drawing while collapsed, or in PnF mode when boxes would be under
        /// 8 pixels tall. The order matters: PlotAreaHeight sizes the axes, the range is set on the
        /// axis, objects render against it, and grid lines come last because they read the final
        /// axis and MinValue and MaxValue.
        /// </summary>
        internal bool PlotObjects(int startBar, int endBar)
        {
            if (IsCollapsed)
                return false; // don't bother plotting any objects if this pane is collapsed
            _symbolsPlotted.Clear();
            _startBar = startBar;
            _endBar = endBar;

            PlotAreaHeight = gridPane.ActualHeight;

            // A customized range is used only when min >= 0 and max > min. The reset values of 0
            // and 0 fail this test, so the automatic range applies.
            if (CustomizedMinPrice >= 0 && CustomizedMaxPrice > CustomizedMinPrice)
            {
                MinValue = _minValueInVisibleRange = CustomizedMinPrice;
                MaxValue = _maxValueInVisibleRange = CustomizedMaxPrice;
            }
            else
            {
                // first of all, do an initial rough estimation
                UpdateMinMaxAndInVisibleRange(startBar, endBar);
                if (Chart.IsPnFChartStyle)
                {
                    // In PnF mode the lower bound is lowered by one box size, leaving one extra
                    // box below the lowest value.
                    MinValue = _minValueInVisibleRange -= Chart.PnFBoxSize;
                }
            }
            // Min and Max are passed in order even if the estimate came out inverted.
            YAxis.SetMinMax(Math.Min(_minValueInVisibleRange, _maxValueInVisibleRange),
                            Math.Max(_minValueInVisibleRange, _maxValueInVisibleRange));
            
            // Besides the 8-pixel check, IsHorizontalLinesSpaceAvailable may raise the axis
            // maximum so boxes are no taller than 30 pixels or the bar width.
            if (Chart.IsPnFChartStyle && !IsHorizontalLinesSpaceAvailable())
                return false;

          
            // For other than PnF, rendering stops at the last real bar: endBar 120 with
            // CountActual 100 renders up to 99. The range estimate above still used the unclamped
            // endBar.
            int countToPlot = endBar;
            if (!Chart.IsPnFChartStyle && endBar >= Chart.Bars.CountActual)
            {
                countToPlot = Chart.Bars.CountActual - 1;
            }
            if (Chart.IsPnFChartStyle)
            {
                AdjustChartGlyphLocationForPnFChart();
            }
            else
            {
                AdjustChartGlyphLocationForOtherChart();
            }
            // Enumerates the live list through its read-only wrapper, so Render must not add or
            // remove plotted objects or the enumeration throws.
            foreach (PlottedObject obj in PlottedObjects)
            {
                if (obj is ChartStyle)
                {
                    _symbolsPlotted.Add(obj as ChartStyle);
                }
                obj.Render(startBar, countToPlot, this);
            }

            PlotHorizontalGridLinesAndYAxisLabels();

            return true;
        }

        private void AdjustChartGlyphLocationForPnFChart()
        {
            foreach (PlottedObject obj in PlottedObjects)
            {
                var fundamentalItemGlyph = obj as FundamentalItemGlyph;
                if (fundamentalItemGlyph != null)
                {
                    double barWidth = Chart.XAxis.BarWidth;
                    // the max width is barwidth. So we choose barWidth - 4 as edge.
                    double maxEdge = barWidth - 4;
                    fundamentalItemGlyph.Width = maxEdge;
                    fundamentalItemGlyph.Height = maxEdge;

                    fundamentalItemGlyph.Location.AdjustedXOffset = -maxEdge / 2;
                    fundamentalItemGlyph.Location.AdjustedYOffset = 2;
                }
            }
        }

        private void AdjustChartGlyphLocationForOtherChart()
        {
            foreach (PlottedObject obj in PlottedObjects)
            {
                var fundamentalItemGlyph = obj as FundamentalItemGlyph;
                if (fundamentalItemGlyph != null)
                {
                    // Centers each glyph horizontally on its bar using the glyph's own width.
                    fundamentalItemGlyph.Location.AdjustedXOffset = -fundamentalItemGlyph.Width / 2;
                }
            }
        }

        /// <summary>
        /// Two passes. A rough range from the bars alone is padded and set on the axis. The full
        /// scan over all plotted objects then runs with that axis range in place and is padded
        /// again. Padding adds the height of one margin label at the top and 2 pixels at the
        /// bottom, turned into value units.
        /// </summary>
        private void UpdateMinMaxAndInVisibleRange(int startBar, int endBar)
        {
            FirstInitialMaxMinValue(startBar, endBar);


            if (ScaleModeType == ScaleModeType.Log)
            {
                // plot all objects to determine maximum and minimum. But we need adjust this data first.
                if (_minValueInVisibleRange > 0)
                {
                    _minValueInVisibleRange = Math.Log10(_minValueInVisibleRange);
                }

                if (_maxValueInVisibleRange > 0)
                {
                    _maxValueInVisibleRange = Math.Log10(_maxValueInVisibleRange);
                }
            }
            // Example, linear: range 100-200, PlotAreaHeight 400, label height 16 gives max +=
            // 16/400*100 = 4, so 204. The min padding then uses the new range of 104: 2/400*104 =
            // 0.52, so min becomes 99.48.
            _maxValueInVisibleRange += CalculateValueFromPixels(PlotAreaHeight, GetMarginLabelHeight());
            // We can only make a rough estimation. Just accelerate this process
            _minValueInVisibleRange += -CalculateValueFromPixels(PlotAreaHeight, 2);

            if (ScaleModeType == ScaleModeType.Log)
            {
                // plot all objects to determine maximum and minimum. But we need restore this data.
                _minValueInVisibleRange = Math.Pow(10, _minValueInVisibleRange);
                _maxValueInVisibleRange = Math.Pow(10, _maxValueInVisibleRange);
            }
            // The axis gets the rough range before CalculateMaxMinValue scans the plotted objects.
            YAxis.SetMinMax(Math.Min(_minValueInVisibleRange, _maxValueInVisibleRange),
               Math.Max(_minValueInVisibleRange, _maxValueInVisibleRange));

            // CalculateMaxMinValue starts again from the bars, so the rough padded bounds only
            // serve as the axis range during the scan.
            CalculateMaxMinValue(startBar, endBar);

            if (ScaleModeType == ScaleModeType.Log)
            {
                // plot all objects to determine maximum and minimum. But we need adjust this data first.
                if (_minValueInVisibleRange > 0)
                {
                    _minValueInVisibleRange = Math.Log10(_minValueInVisibleRange);
                }

                if (_maxValueInVisibleRange > 0)
                {
                    _maxValueInVisibleRange = Math.Log10(_maxValueInVisibleRange);
                }
            }
            _maxValueInVisibleRange += CalculateValueFromPixels(PlotAreaHeight, GetMarginLabelHeight());
            // We can only make a rough estimation. Just accelerate this process
            _minValueInVisibleRange += -CalculateValueFromPixels(PlotAreaHeight, 2);

            if (ScaleModeType == ScaleModeType.Log)
            {
                // plot all objects to determine maximum and minimum. But we need restore this data.
                _minValueInVisibleRange = Math.Pow(10, _minValueInVisibleRange);
                _maxValueInVisibleRange = Math.Pow(10, _maxValueInVisibleRange);
            }
        }

        // initial maxmin value is very import, we need a starting point. If we use the wrong value, some
        // stuff will be crazy.
        private void FirstInitialMaxMinValue(int startBar, int endBar)
        {
            // PnF price panes take their first range from the PnF bars, other price panes from the
            // ordinary bars; other panes start from the inverted sentinels.
            if (IsPricePane && Chart.IsPnFChartStyle)
            {
                InitializeMinMaxValueInVisibleRangeForPnF(startBar, endBar);
            }
            else
            {
                InitializeMinMaxValueInVisibleRange(startBar, endBar);
            }

            if (ZeroFixedYAxis)
            {
                // Keeps zero inside the range: 20-50 becomes 0-50, and -30 to -10 becomes -30 to
                // 0.
                if (_minValueInVisibleRange > 0) _minValueInVisibleRange = 0;
                if (_maxValueInVisibleRange < 0) _maxValueInVisibleRange = 0;
            }

            // A flat nonzero range is widened by 1%: 100/100 becomes 99/101. For -100 the bounds
            // come out swapped (-101 and -99), which is why callers pass Math.Min and Math.Max to
            // SetMinMax.
            if (_minValueInVisibleRange == _maxValueInVisibleRange && _minValueInVisibleRange != 0)
            {
                _maxValueInVisibleRange *= 1.01;
                _minValueInVisibleRange *= .99;
            }

            // The price pane's range is stretched to include the last close when that is shown.
            if (IsPricePane && Chart.IsLastCloseVisible)
            {
                _minValueInVisibleRange = Math.Min(_minValueInVisibleRange, Chart.Bars.LastClose);
                _maxValueInVisibleRange = Math.Max(_maxValueInVisibleRange, Chart.Bars.LastClose);
            }


            MinValue = _minValueInVisibleRange;
            MaxValue = _maxValueInVisibleRange;
        }

        /// <summary>
        /// Widens the bar-based range with each plotted object's highest and lowest value per bar.
        /// Bars before FirstValidBar are skipped, SeriesStyle objects also skip bars after
        /// LastValidBar, and NaN results are ignored. The cost grows with objects times bars.
        /// </summary>
        private void CalculateMaxMinValue(int startBar, int endBar)
        {
            if (IsPricePane && Chart.IsPnFChartStyle)
            {
                InitializeMinMaxValueInVisibleRangeForPnF(startBar, endBar);
            }
            else
            {
                InitializeMinMaxValueInVisibleRange(startBar, endBar);
            }

            foreach (PlottedObject plottedObject in PlottedObjects)
            {
                for (int i = startBar; i <= endBar; i++)
                {
                    if (i < plottedObject.FirstValidBar)
                        continue;
                    if ((plottedObject is SeriesStyle) && (i > plottedObject.LastValidBar))
                        continue;
                    double maxValue = plottedObject.GetHighestValue(i);
                    if (!double.IsNaN(maxValue))
                    {
                        if (maxValue > _maxValueInVisibleRange)
                        {
                            _maxValueInVisibleRange = maxValue;
                        }
                    }

                    double minValue = plottedObject.GetLowestValue(i);
                    if (!double.IsNaN(minValue))
                    {
                        if (minValue < _minValueInVisibleRange)
                        {
                            _minValueInVisibleRange = minValue;
                        }
                    }
                }
            }

            if (ZeroFixedYAxis)
            {
                if (_minValueInVisibleRange > 0) _minValueInVisibleRange = 0;
                if (_maxValueInVisibleRange < 0) _maxValueInVisibleRange = 0;
            }

            if (_minValueInVisibleRange == _maxValueInVisibleRange && _minValueInVisibleRange != 0)
            {
                _maxValueInVisibleRange *= 1.01;
                _minValueInVisibleRange *= .99;
            }

            if (IsPricePane && Chart.IsLastCloseVisible)
            {
                _minValueInVisibleRange = Math.Min(_minValueInVisibleRange, Chart.Bars.LastClose);
                _maxValueInVisibleRange = Math.Max(_maxValueInVisibleRange, Chart.Bars.LastClose);
            }

            MinValue = _minValueInVisibleRange;
            MaxValue = _maxValueInVisibleRange;
        }

        // s: available height in the scale we are using.
        // p: available pixels
        // so s/p is a factor if we use unit pixel
        // by multiple the factor, we can convert pixels to value.
        private double CalculateValueFromPixels(double heightWithoutMargins, double pixels)
        {
            // Returns 0 until the pane has a height, so no padding is added before the first
            // layout.
            if (heightWithoutMargins <= 0)
                return 0d;
            double visibleRange = _maxValueInVisibleRange - _minValueInVisibleRange;
            return pixels / heightWithoutMargins * visibleRange;
        }

        private double GetMarginLabelHeight()
        {
            // A throwaway label in the current margin font is measured with no size limit to get
            // its pixel height; the top padding uses it to keep the highest margin label inside
            // the pane.
            UIElement ui = CreateMarginElement("TEST", new SolidColorBrush(Colors.Red));
            ui.Measure(new Size(double.PositiveInfinity,double.PositiveInfinity));
            return ui.DesiredSize.Height;
        }
        private void InitializeMinMaxValueInVisibleRangeForPnF(int startBar, int endBar)
        {
            _minValueInVisibleRange = Double.MaxValue;

            _maxValueInVisibleRange = Double.MinValue;

            if (Chart != null && Chart.PnFBars != null)
            {
                // Takes endBar - startBar + 1 items from startBar, so bars 10..19 give 10 items.
                // With no chart or no PnF bars, the inverted sentinels remain.
                var barRange = Chart.PnFBars.GetRange(startBar, endBar - startBar + 1);
                _maxValueInVisibleRange = barRange.Max(item => item.High);
                _minValueInVisibleRange = barRange.Min(item => item.Low);
            }
        }

        private void InitializeMinMaxValueInVisibleRange(int startBar, int endBar)
        {
            _minValueInVisibleRange = Double.MaxValue;

            _maxValueInVisibleRange = Double.MinValue;

            // Only the price pane reads bars. Indices outside 0..CountActual-1 are skipped and NaN
            // highs or lows are ignored; other panes keep the sentinels and depend on the plotted
            // objects.
            if (IsPricePane && Chart != null && Chart.Bars != null)
            {
                Bars bars = Chart.Bars;
                for (int i = startBar; i <= endBar; i++)
                {
                    if (i < 0 || i >= bars.CountActual)
                        continue;
                    double high = bars.High[i];
                    if (!double.IsNaN(high))
                    {
                        if (high > _maxValueInVisibleRange)
                        {
                            _maxValueInVisibleRange = high;
                        }
                    }

                    double low = bars.Low[i];
                    if (!double.IsNaN(low))
                    {
                        if (low < _minValueInVisibleRange)
                        {
                            _minValueInVisibleRange = low;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the tracked lines and empties the list; ClearHorizontalLines below removes them
        /// too but keeps the list.
        /// </summary>
        private void ClearHorizontalGridLines()
        {
            foreach (Line line in _gridLineHorizontalList)
            {
                if (line != null)
                    mainCanvas.Children.Remove(line);
            }
            _gridLineHorizontalList.Clear();
        }

        internal void PlotHorizontalGridLinesAndYAxisLabels()
        {
            if (Chart.IsPnFChartStyle)
            {
                PlotHorizontalGridLinesAndLabelsForPnF();
            }
            else
            {
                PlotHorizontalGridLinesAndLabels();
            }
        }

        private void PlotHorizontalGridLinesAndLabels()
        {
            if (IsCollapsed)
                return; // don't bother plotting horizontal grid lines if this pane is collapsed
            ClearHorizontalLines();
            // for better readability, we need to make sure that two horizontal line grids do not overlap in screen pixels
            double lastYValue = 0;
            // A price pane gets one step per 15 pixels of height, so 450 pixels gives 30 steps.
            // Other panes use 10, and so does a price pane shorter than 15 pixels.
            int steps = (int)(ActualHeight / 15);
            steps = steps == 0 ? 10 : !IsPricePane ? 10 : steps;

          
            #region ScaleMode.Linear & ScaleMode.Log & ScaleMode.Dual

            if (ScaleModeType == ScaleModeType.Linear || ScaleModeType == ScaleModeType.Log ||
                ScaleModeType == ScaleModeType.Dual)
            {
                var gridSpacer = new GridLineSpacer(MinValue, MaxValue, steps);

                double yvalue = gridSpacer.FirstValue;
                int iterations = 0;
                // Walks from the spacer's first value in its increments up to MaxValue, with at
                // most 100 iterations.
                while (yvalue < MaxValue && iterations < 100)
                {
                    iterations++;
                    double y = ConvertValueToY(yvalue);
                    // Infinite pixel positions are skipped but still advance the value.
                    if (double.IsNegativeInfinity(y) || double.IsInfinity(y))
                    {
                        yvalue += gridSpacer.Increment;
                        continue;
                    }
                    if (IsPricePane || (Math.Abs(y - lastYValue) > 30))
                    {
                        lastYValue = y;
                        if (IsHorizontalLinesVisible)
                            DrawGridLine(y);
                        if (NeedRightMarginLabel && Chart.IsRightAxisMarginVisible)
                            DrawMarginTick(FormatChartValue(yvalue), y);
                    }
                    //increment the YAsix value
                    yvalue += gridSpacer.Increment;
                }

                // Second-axis labels are mapped linearly onto the primary range. Example: second
                // range 0-50 and value 10 give a fraction of 0.2, and a primary range of 100-200
                // places the label at 120.
                if (ScaleModeType == ScaleModeType.Dual && IsHorizontalLinesVisible)
                {
                    double maxAxis2Value = 0;
                    double minAxis2Value = 0;
                    //We need individual gridlines for each yAxis0 gridline
                    GetDualAxisRange(Chart.StartBar, Chart.EndBar, ref minAxis2Value, ref maxAxis2Value);
                    double rangeAxis2 = maxAxis2Value - minAxis2Value;
                    //Find distance between yaxis 2 gridlines
                    if (rangeAxis2 > 0)
                    {
                        var axis2GridSpacer = new GridLineSpacer(minAxis2Value, maxAxis2Value, steps);
                        double yvalue2 = axis2GridSpacer.FirstValue;
                        double originalRange = MaxValue - MinValue;
                        iterations = 0;
                        while (yvalue2 < maxAxis2Value && iterations < 100)
                        {
                            //Iterate axis2 gridlines using temp XShiftFactor variable for size calc and
                            //yvalue2 for adding line at proper position.
                            iterations++;
                            double XShiftFactor = (yvalue2 - minAxis2Value)/ rangeAxis2;
                            double yvalueOfAxis0ForAxis2 = XShiftFactor * originalRange + MinValue;
                            double y = ConvertValueToY(yvalueOfAxis0ForAxis2);
                            if (double.IsNegativeInfinity(y) || double.IsInfinity(y))
                            {
                                // Unlike the primary loop, an infinite position ends the
                                // second-axis loop.
                                break;
                            }

                            if (IsPricePane || (Math.Abs(y - lastYValue) > 30))
                            {
                                var EquivalentAxis0Output = yvalue2;
                                // Second-axis labels use two decimals whatever Decimals holds.
                                var AxisLabel = new TextBlock {FontFamily = Chart.MarginFontFamily, FontSize = Chart.MarginFontSize, Foreground = Chart.RightAxisLabelBrush, Text = EquivalentAxis0Output.ToString("N2")};
                                var ResultElement = new Border();
                                AxisLabel.Padding = new Thickness(2);
                                ResultElement.SetBinding(Border.BackgroundProperty, new Binding("ChartBackground") { Mode = BindingMode.TwoWay, Source = this });
                                ResultElement.Child = AxisLabel;
                                Canvas.SetTop(ResultElement, y - 13);
                                Canvas.SetLeft(ResultElement, 22);
                                Panel.SetZIndex(ResultElement, 999);
                                // These labels go on mainCanvas, not marginCanvas, so
                                // ClearHorizontalLines leaves them; Initialize clears mainCanvas.
                                mainCanvas.Children.Add(ResultElement);
                            }
                            yvalue2 += axis2GridSpacer.Increment;
                        }
                    }
                }
            }

            #endregion
            #region ScaleMode.Percent

            else if (ScaleModeType == ScaleModeType.Percent)
            {
                //the intervall is relativ to the min/max change in percent.
                //calc the min/max change in percent
                if (IsHorizontalLinesVisible)
                {
                    // Grid values are percent changes from the close at _startBar, converted back
                    // to prices. With a base of 50, a 10% line has factor 1.1 and sits at 55.
                    // Lines and labels are both skipped when horizontal lines are hidden or the
                    // base is not positive.
                    double basep = _chart.Bars.Close[_startBar];
                    if (basep > 0)
                    {
                        // Example: a visible max of 60 over a base of 50 gives 20%.
                        double maxPercent = (_maxValueInVisibleRange - basep)*100/basep;
                        double minPercent = (_minValueInVisibleRange - basep)*100/basep;

                        var gridSpacer = new GridLineSpacer(minPercent, maxPercent, steps, false, true);
                        int iterations = 0;
                        double yvalue = gridSpacer.FirstValue;
                        while (yvalue <= (maxPercent) && iterations < 100)
                        {
                            iterations++;
                            double factor = yvalue/100D + 1;
                            double valu = basep*factor;
                            double y = ConvertValueToY(valu);
                            // The 0% line is drawn even when it falls within 30 pixels of the
                            // previous line.
                            if (IsPricePane || (Math.Abs(y - lastYValue) > 30) || yvalue == 0)
                            {
                                lastYValue = y;
                                DrawGridLine(y);
                                if (NeedRightMarginLabel && Chart.IsRightAxisMarginVisible)
                                    DrawMarginTick(yvalue.ToString("N2") + "%", y);
                            }
                            yvalue += gridSpacer.Increment;
                        }
                    }
                }
            }

            #endregion

            // plot margin ticks for margin labels and data series
            if (Chart.IsRightAxisMarginVisible)
            {
                // margin labels
                foreach (MarginLabel ml in _marginLabels)
                {
                    DrawMarginMarker(ml.Value, ml.ForegroundBrush);
                }
               
              
                // data series margins
                int indicatorMarginLabelBar = Chart.EndBar;
                // Clamped to the last real bar so the series markers and the last close read an
                // existing bar.
                if (indicatorMarginLabelBar >= Chart.Bars.CountActual) indicatorMarginLabelBar = Chart.Bars.CountActual - 1;
                foreach (PlottedObject plottedObject in PlottedObjects)
                {
                    // These series supply their own pixel position, so no value-to-pixel
                    // conversion is done.
                    if (plottedObject is AutoScaledPlottedSeries)
                    {
                        var aspo = plottedObject as AutoScaledPlottedSeries;
                        DrawMarginMarker(aspo.LastPlotY, aspo.LastPlotValue, aspo.Brush);
                    }
                    else if (plottedObject is SeriesStyle)
                    {
                        var ss = plottedObject as SeriesStyle;
                        if (ss.HasMarginMaker)
                        {
                            // The marker value comes from the series' last valid bar when it ends
                            // before the chart's end bar.
                            var labelIndex = GetAdjustedLabelBarIndex(indicatorMarginLabelBar, ss.Series);
                            DrawMarginMarker(ss.Series[labelIndex], ss.Brush);
                        }
                    }
                    else if (plottedObject is DualSeriesStyle)
                    {
                        // One marker for each series of the pair, each at its own adjusted bar and
                        // in its own line color.
                        var dss = plottedObject as DualSeriesStyle;
                        int label1BarIndex = GetAdjustedLabelBarIndex(indicatorMarginLabelBar, dss.Series1);
                        DrawMarginMarker(dss.Series1[label1BarIndex],
                            new SolidColorBrush(dss.LineSeriesStyle1.Color));
                        int label2BarIndex = GetAdjustedLabelBarIndex(indicatorMarginLabelBar, dss.Series2);
                        DrawMarginMarker(dss.Series2[label2BarIndex],
                           new SolidColorBrush(dss.LineSeriesStyle2.Color));
                    }
                }

                // last close margin
                if (IsPricePane && Chart.Bars!=null && Chart.Bars.Count > 0)
                {
                    // This indexes Close at indicatorMarginLabelBar, which is clamped to the last
                    // real bar above.
                    var close = Chart.Bars.Close[indicatorMarginLabelBar];
                    DrawMarginMarker(close, Chart.LastPriceBackgroundBrush);
                }
            }
        }
        /// <summary>
        /// Used to collapse pane if there is no space to make pnf bricks
        /// </summary>
        /// <returns>the space in pixels between two horizontal PnF lines</returns>
        public double CalculateHorizontalLinesSpace()
        {
           // The pixel height of one PnF box: the distance between the axis minimum and the
           // minimum plus one box size. On a 0-100 linear axis 400 pixels high with a box of 1,
           // that is 4 pixels.
           double yAxisY = YAxis.ConvertToY(YAxis.Minimum); 
           double pnfBoxSizeY = YAxis.ConvertToY(YAxis.Minimum + Chart.PnFBoxSize);
            double horizontalLineSpaceBetweenPnFLines = Math.Abs(yAxisY - pnfBoxSizeY);
            return horizontalLineSpaceBetweenPnFLines;
        }


        private bool IsHorizontalLinesSpaceAvailable()
        {
            double horizontalLineSpaceBetweenPnFLines = CalculateHorizontalLinesSpace();

            // Boxes under 8 pixels make PlotObjects stop before rendering.
            if (horizontalLineSpaceBetweenPnFLines < 8)
            {
                return false;
            }


            // Boxes taller than 30 pixels make the axis maximum rise so each box is 30 pixels, and
            // the height is measured again for the bar-width check.
            if (horizontalLineSpaceBetweenPnFLines > 30)
            {
                MaxValue = _maxValueInVisibleRange = CalculateMaxPriceOfYAxis(30);
                YAxis.SetMinMax(YAxis.Minimum, _maxValueInVisibleRange);
                horizontalLineSpaceBetweenPnFLines = CalculateHorizontalLinesSpace();
            }
            // Boxes taller than the bar width are shrunk the same way so they are no taller than a
            // bar is wide.
            if (horizontalLineSpaceBetweenPnFLines > Chart.XAxis.BarWidth)
            {
                MaxValue = _maxValueInVisibleRange = CalculateMaxPriceOfYAxis(Chart.XAxis.BarWidth);
                YAxis.SetMinMax(YAxis.Minimum, _maxValueInVisibleRange);
            }
            return true;
        }

        private double CalculateMaxPriceOfYAxis(double boxHeight)
        {
            // The axis range cancels out: max = Height * boxSize / boxHeight + min. Height 400,
            // box 1 and a target of 30 pixels give min + 13.33. It returns 0 when the axis range
            // is not positive.
            double diff = YAxis.Maximum - YAxis.Minimum;
            if (diff > 0)
            {
                double totalBoxes = diff/Chart.PnFBoxSize;
                double heightTotalBoxes = totalBoxes*boxHeight/diff; // Height TotalBoxes will give relation to pane height
                return YAxis.Height/heightTotalBoxes + YAxis.Minimum;
            }
            return 0;
        }

        private void PlotHorizontalGridLinesAndLabelsForPnF()
        {
            if (IsCollapsed)
                return; // don't bother plotting horizontal grid lines if this pane is collapsed
            ClearHorizontalLines();
            double lastYValue = 0;
            
            #region ScaleMode.Linear

            // Grid lines and ticks are drawn only in Linear mode; the ticks come from the axis at
            // PnF box spacing.
            if (ScaleModeType == ScaleModeType.Linear)
            {
                _pnFHorizontalLineCalculator = new PnFHorizontalLineCalculator(Chart.PnFBars.BoxSize);
                int iterations = 0;
                IList<double> grids = YAxis.CalculateTicks(_pnFHorizontalLineCalculator);
                 foreach (double gridValue in grids)
                {
                    double yvalue = gridValue;
                    iterations++;
                    // The count is raised before the check, so at most 99 ticks are drawn.
                    if (iterations >= 100)
                    {
                        break;
                    }
                    double y = ConvertValueToY(yvalue);

                    if (IsPricePane || (Math.Abs(y - lastYValue) > 30))
                    {
                        lastYValue = y;

                        if (IsHorizontalLinesVisible)
                            DrawGridLine(y);

                        if (NeedRightMarginLabel && Chart.IsRightAxisMarginVisible)
                            DrawMarginTick(FormatChartValue(yvalue), y);
                    }
                }
            }
            #endregion


            // plot margin ticks for margin labels and data series
            if (Chart.IsRightAxisMarginVisible)
            {
                // margin labels
                foreach (MarginLabel ml in _marginLabels)
                {
                    DrawMarginMarker(ml.Value, ml.ForegroundBrush);
                }

                // last close margin
                if (IsPricePane && Chart.Bars != null && Chart.Bars.Count > 0)
                {
                    // Reads the close at Chart.EndBar directly.
                    var close = Chart.Bars.Close[Chart.EndBar];
                    DrawMarginMarker(close, Chart.LastPriceBackgroundBrush);
                }
            }
        }

        /// <summary>
        /// Clear both grid lines and y axis labels
        /// </summary>
        private void ClearHorizontalLines()
        {
            // Removes the lines from the canvas but leaves them in the list; only
            // ClearHorizontalGridLines empties it.
            foreach (Line line in _gridLineHorizontalList)
            {
                if (line != null)
                    mainCanvas.Children.Remove(line);
            }
            marginCanvas.Children.Clear();
        }
        /// <summary>
        /// Calculates the Y axis labels maintaining Y axis min max, such that pane takes leftover 
        /// Y axis label space and number of grid lines may be less than 10
        /// Used Only for MultiYAxisScalePane for all cross hair singleton pane values.
        /// We can see 10 grid lines on MultiYaxisPanes , so we min, max Y axis values
        /// and will calcuate the grid line Y axis values.
        /// </summary>
        /// <param name="startBar">
        /// Start Bar index
        /// </param>
        /// <param name="endBar">
        /// End Bar index
        /// </param>
        public double GetGridLineIncrement(int startBar, int endBar, out double startValue)
        {
            // Side effects: this overwrites _startBar, _endBar, MinValue and MaxValue with the
            // unpadded range from CalculateMaxMinValue.
            _startBar = startBar;
            _endBar = endBar;
            startValue = 0;
            #region Calculate max-min

            CalculateMaxMinValue(startBar, endBar);

            #endregion

            int steps = (int) (ActualHeight/15);
            steps = steps == 0 ? 10 : !IsPricePane ? 10:steps;

            #region ScaleMode.Linear & ScaleMode.Log & ScaleMode.Dual

            if (ScaleModeType == ScaleModeType.Linear || ScaleModeType == ScaleModeType.Log ||
                ScaleModeType == ScaleModeType.Dual)
            {
                // Linear, Log and Dual return the spacer's increment in value units, with its
                // first value in startValue.
                var gridSpacer = new GridLineSpacer(MinValue, MaxValue, steps);
                startValue = gridSpacer.FirstValue;
                return gridSpacer.Increment;
            }

            #endregion

            #region ScaleMode.Percent

            if (ScaleModeType == ScaleModeType.Percent)
            {
                //the intervall is relativ to the min/max change in percent.
                //calc the min/max change in percent
                startValue = _chart.Bars.Close[_startBar];
                if (startValue > 0)
                {
                    double maxPercent = (_maxValueInVisibleRange - startValue) * 100 / startValue;
                    double minPercent = (_minValueInVisibleRange - startValue) * 100 / startValue;

                    var gridSpacer = new GridLineSpacer(minPercent, maxPercent, steps, false, true);

                    double firstPer = gridSpacer.FirstValue;
                    double firstFactor = firstPer / 100 + 1;
                    double inc = startValue * gridSpacer.Increment / 100;
                    startValue = startValue * firstFactor;
                    return inc;
                }
            }
            // Reached for a base close that is not positive, leaving startValue at that close, or
            // for any other mode, leaving it at 0.
            return 0;

            #endregion
        }
        /// <summary>
        /// Gets the bar index for drawing last Y axis label. We can't always choose the last available bar.
        /// If endBar is not the same as end bar of all indicators, we have to select a bar index from 
        /// indicator so that label can be drawn on correct indicator point
        /// </summary>
        private int GetAdjustedLabelBarIndex(int indicatorMarginLabelBar, DataSeries ds)
        {
            // A series with no valid bar falls back to the clamped chart bar. Otherwise the lower
            // of EndBar and LastValidBar is used: EndBar 200 with LastValidBar 180 gives 180, and
            // EndBar 150 gives 150.
            if (ds.LastValidBar < 0)
                return indicatorMarginLabelBar;
            if (Chart.EndBar >= ds.LastValidBar)
                return ds.LastValidBar;
            return Chart.EndBar;
        }

        private void DrawSeriesMarker(DataSeries ds, Color color)
        {
            // Labels the series' value at the chart's end bar, placed at that value's pixel height
            // in the given color.
            double lastBarValue = ds[Chart.EndBar];
            DrawMarginTick(FormatChartValue(lastBarValue),
                           ConvertValueToY(lastBarValue),
                           new SolidColorBrush(color));
        }

        internal void AddVerticalGridline(double x)
        {
            var l = new Line();
            // The x is snapped to a whole pixel plus 0.5 so a 1-pixel line covers one pixel
            // column. The line starts at the menu's top and reaches the canvas bottom.
            Canvas.SetLeft(l, (int)x + 0.5);
            Canvas.SetTop(l, -gridPaneMenu.ActualHeight);
            Panel.SetZIndex(l, -1);

            l.X1 = 0;
            l.Y1 = 0;
            l.X2 = 0;
            l.Y2 = mainCanvas.ActualHeight + gridPaneMenu.ActualHeight;
            // The stroke follows the chart's GridLineStroke through the binding; opacity is copied
            // once.
            l.SetBinding(Shape.StrokeProperty,
                         new Binding("GridLineStroke") {Mode = BindingMode.TwoWay, Source = _chart});
            l.Opacity = _chart.GridLineOpacity;
            l.StrokeThickness = 1;

            mainCanvas.Children.Add(l);
        }

        
        internal string FormatChartValue(double value)
        {
            string format;
            if (IsPricePane)
            {
                // Price panes use no decimals from 1000 up and the symbol's decimals below that,
                // with no unit suffix.
                if (value >= 1000)
                    format = "N0";
                else
                    format = "N" + Chart.Bars.SymbolInfo.Decimals;
            }
            else
            {
                format = "N" + Decimals;
            }
            if (IsPricePane) return value.ToString(format);

            // Other panes scale by T, B, M or K using Decimals. With 2 decimals, 2,500,000 gives
            // "2.50M" and 12,345 gives "12.35K", while 9,999 stays "9,999.00" because K starts at
            // 10,000. Separators follow the current culture.
            var absValue = Math.Abs(value);
           
            if (absValue >= 1e12)
            {
                value /= 1e12;
                return value.ToString(format) + "T";
            }
            if (absValue >= 1e9)
            {
                value /= 1e9;
                return value.ToString(format) + "B";
            }
            if (absValue >= 1e6)
            {
                value /= 1e6;
                return value.ToString(format) + "M";
            }
            if (absValue >= 10000)
            {
                value /= 1e3;
                return value.ToString(format) + "K";
            }
                
            return value.ToString(format);
        }

        internal void Initialize()
        {
            // Runs before the full canvas clears so the line list is emptied too. Clearing
            // mainCanvas also removes the watermark and trackball, which AddWaterMark and
            // RenderTrackBall add back when they find them missing.
            ClearHorizontalGridLines();

            mainCanvas.Children.Clear();
            marginCanvas.Children.Clear();
          
            _marginLabels.Clear();

            foreach (Path p in _paths.Values)
            {
                // Each cached path's Data is the GeometryGroup set by GetPathWithGeometryGroup;
                // its children are cleared and it is detached from the path.
                var gg = (GeometryGroup) p.Data;
                gg.Children.Clear();
                p.Data = null;
            }
            _paths.Clear();

            _top = -1;
            _annotations = 0;
        }

        protected internal Path GetPathWithGeometryGroup(Brush fillBrush, Brush strokeBrush, double strokeThickness,
                                                         int zIndex)
        {
            // Reuses a cached path when one matches.
            return GetPathWithGeometryGroup(fillBrush, strokeBrush, strokeThickness, zIndex, false);
        }

        protected internal Path GetPathWithGeometryGroup(Brush fillBrush, Brush strokeBrush, double strokeThickness,
                                                         int zIndex, bool alwaysCreate)
        {
            // Linear scan for a match: fill by IsSameBrush, stroke by reference, thickness and
            // z-index exactly. The z-index is stored only in the key and is not applied to the
            // path.
            if (!alwaysCreate)
            {
                foreach (var kvp in _paths)
                {
                    if (IsSameBrush(kvp.Key.FillBrush, fillBrush) && kvp.Key.StrokeBrush == strokeBrush &&
                        kvp.Key.StrokeThickness == strokeThickness && kvp.Key.ZIndex == zIndex)
                    {
                        return kvp.Value;
                    }
                }
            }
                
                
            var path = new Path {Fill = fillBrush, Stroke = strokeBrush, StrokeThickness = strokeThickness};
            var gg = new GeometryGroup();
            path.Data = gg;
            // Paths made with alwaysCreate are not cached, so Initialize does not clear their
            // geometry.
            if (!alwaysCreate)
            {
                var props = new PathProperties
                                {
                                    FillBrush = fillBrush,
                                    StrokeBrush = strokeBrush,
                                    StrokeThickness = strokeThickness,
                                    ZIndex = zIndex
                                };

                _paths[props] = path;
            }
            return path;
        }

        private bool IsSameBrush(Brush br1, Brush br2)
        {
            // Only solid brushes of equal color match; any other brush type never matches, even
            // the same instance, so such fills get a new path and cache entry on each call. A null
            // brush throws NullReferenceException here.
            if (br1.GetType() != br2.GetType()) return false;
            if (br1 is SolidColorBrush)
            {
                return ((SolidColorBrush)br1).Color == ((SolidColorBrush)br2).Color;
            }
            return false;
        }

        private void ChartPaneLoaded(object sender, RoutedEventArgs e)
        {
           
            if (Chart == null)
            {
                return;
            }
            // Binds the content container to the chart once it is loaded; a pane with no chart is
            // left unbound.
            gridPaneContainer.DataContext = Chart;
        }

        private void DrawGridLine(double y)
        {
            // Nothing is drawn while the chart hides horizontal grid lines.
            if (Chart.IsHorizontalGridVisible == false) return;

            var l = new Line();
            l.SetBinding(Shape.StrokeProperty,
                         new Binding("GridLineStroke") {Mode = BindingMode.TwoWay, Source = _chart});
            l.Opacity = _chart.GridLineOpacity;
            Canvas.SetLeft(l, 0);
            Canvas.SetTop(l, 0);
            Panel.SetZIndex(l, -1);

            l.X1 = 0;
            // Snapped to half a pixel for a crisp 1-pixel line spanning the plot column's width.
            l.Y1 = (int)y + 0.5;
            l.X2 = gridPane.ColumnDefinitions[0].ActualWidth;
            l.Y2 = l.Y1;
            l.HorizontalAlignment = HorizontalAlignment.Stretch;

            // Tracked so ClearHorizontalLines can remove it on the next pass.
            _gridLineHorizontalList.Add(l);
            mainCanvas.Children.Add(l);
        }

        private void DrawMarginMarker(double value, Brush brush)
        {
            DrawMarginMarker(ConvertValueToY(value), value, brush);
        }
        /// <summary>
        /// Draw Single Margin Marker
        /// </summary>
        private void DrawMarginMarker(double top, double value, Brush brush)
        {
            // Markers are skipped for NaN or infinite input or a position below the plot area;
            // positions above the top are not checked.
            if (double.IsNaN(value)   || double.IsInfinity(value)
                || double.IsNaN(top)  || double.IsInfinity(top) || top > gridPane.ActualHeight)
                return;

            Brush borderBrush = new SolidColorBrush(Color.FromArgb(100, 255, 255, 255));
            Brush foreBrush = new SolidColorBrush(Colors.White);
            var sb = brush as SolidColorBrush;
            if (sb != null)
            {
                // Text turns black on bright fills and white otherwise, and the translucent border
                // is kept only for very dark fills.
                borderBrush = (sb.Color.Luminance() > 25) ? new SolidColorBrush(Colors.Transparent) : new SolidColorBrush(Color.FromArgb(100, 255, 255, 255));
                foreBrush = new SolidColorBrush((sb.Color.Luminance() > 128) ? Colors.Black : Colors.White);
            }
          
          
            var todayTimeformat = "'as of' h:mm:ss tt 'ET'";
            
            var fullTimeformat = "'as of' h:mm:ss tt 'ET' MM/dd/yyyy";
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            var lastTimeStamp = Chart.LastTimeStamp.Date == DateTime.Now.Date
                ? Chart.LastTimeStamp.ToString(todayTimeformat)
                : Chart.LastTimeStamp.ToString(fullTimeformat);
           
            var me = new MarginMarker
            {
                Background = brush,
                BorderBrush = borderBrush,
                Foreground = foreBrush,
                Text = FormatChartValue(value),
                TooltipContent = lastTimeStamp
            };
            Panel.SetZIndex(me,99999);
            Canvas.SetLeft(me, 15);
            Canvas.SetTop(me, top - 5.5);

            marginCanvas.Children.Add(me);
        }

        private void DrawMarginTick(string context, double top, Brush foreground)
        {
            // Ticks at NaN positions or below the plot area are skipped.
            if (double.IsNaN(top) || top > gridPane.ActualHeight)
                return;
            UIElement me = CreateMarginElement(context, foreground);
            Canvas.SetTop(me, top - 13);
            Canvas.SetLeft(me, 22);
            marginCanvas.Children.Add(me);
            // Each tick also resizes the menu panel to the pane width minus the filler column.
            pnlPaneMenu.Width = ActualWidth - gridPaneMenuFiller.ActualWidth;
        }

        /// <summary>
        /// Create the margin Element based on Y axis label font and content size 
        /// </summary>
        /// <returns>the text block</returns>
        private UIElement CreateMarginElement(string content, Brush foreground)
        {
            var tb = new TextBlock
            {
                FontFamily = Chart.MarginFontFamily,
                FontSize = Chart.MarginFontSize,
                Foreground = foreground,
                Text = content
            };
            var wrap = new Border();
            tb.Padding = new Thickness(2);
            wrap.Background = new SolidColorBrush(Colors.Transparent);
            wrap.Child = tb;
            return wrap;
        }

        private void DrawMarginTick(string context, double y)
        {
            DrawMarginTick(context, y, Chart.RightAxisLabelBrush);
        }

        private void MainCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Clips mainCanvas to its own size plus 20 pixels on the right.
            var rg = new RectangleGeometry {Rect = new Rect(0, 0, mainCanvas.ActualWidth + 20, mainCanvas.ActualHeight)};
            mainCanvas.Clip = rg;
            if (_tbkWaterMark != null)
            {
                // The watermark is centered horizontally, 20 pixels above the vertical middle,
                // with the company name 28 pixels below that point.
                double w = mainCanvas.ActualWidth / 2;
                double h = mainCanvas.ActualHeight / 2 - 20;

                Canvas.SetLeft(_tbkWaterMark, w - _tbkWaterMark.ActualWidth / 2);
                Canvas.SetTop(_tbkWaterMark, h - _tbkWaterMark.ActualHeight / 2);

                //Company name position
                Canvas.SetLeft(this._tbkCompanyName, w - this._tbkCompanyName.ActualWidth / 2);
                Canvas.SetTop(this._tbkCompanyName, h + 28);
            }

            // The margin canvas clip reaches 10 pixels above and below it, so labels at the edges
            // are not cut.
            rg =
            new RectangleGeometry
              {
                  Rect = new Rect(0, -10, marginCanvas.ActualWidth, marginCanvas.ActualHeight + 20)
              };
            marginCanvas.Clip = rg;
        }

        internal void ClosePane()
        {
            Chart chart = Chart;
            if (chart == null)
            {
                return;
            }

            // Price panes and panes with no chart are not closed.
            if (IsPricePane)
            {
                return;
            }
            var indicatorsRemoved = new List<IndicatorDescriptor>();
            // Walks the descriptors backwards so removing one does not shift those still to be
            // visited.
            for (int index = chart.Indicators.Descriptors.Count - 1; index >= 0; index--)
            {
                IndicatorDescriptor desc = chart.Indicators.Descriptors[index];
                if (desc.Pane == this)
                {
                    var helper = desc.Helper;
                    helper.RemoveIndicator(desc); // remove graphical object generated by plotting indicators
                    chart.Indicators.Descriptors.Remove(desc);
                    indicatorsRemoved.Add(desc);
                }
            }

            // A volume pane is only hidden through the chart flag; removed descriptors raise no
            // event on that path.
            if(IsVolumePane)
            {
                chart.IsVolumePaneVisible = false;
            }
            else
            {
                chart.Clear();
                chart.Regenerate();
                if(indicatorsRemoved.Count>0)
                    chart.RaiseChartPaneIndicatorRemoved(indicatorsRemoved);
            }
        }
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            ClosePane();
        }

        private void CollapseClick(object sender, RoutedEventArgs e)
        {
            Chart chart = Chart;
            // Collapsing saves the current height and sets 16 pixels. Expanding restores the saved
            // height by Monikor and drops the entry.
            if (!IsCollapsed)
            {
                SetCollapsePaneHeight(this);
            }
            else
            {
                ParentRowDef.Height = chart.CollapsedPanes[Monikor];
                chart.CollapsedPanes.Remove(Monikor);
            }
            // PlotObjects and the grid-line methods skip their work while IsCollapsed is true.
            IsCollapsed = !IsCollapsed;

            chart.Clear();
            chart.Regenerate();
        }

        internal void RenderTrackBall(int bar)
        {
            if (_chart.Bars == null)
            {
                return;
            }
            // Bars are checked against Count, not CountActual.
            if (bar < 0 || bar >= _chart.Bars.Count)
            {
                return;
            }

            DataSeries tbs = TrackBallSeries;
            if (tbs == null)
            {
                return;
            }
            // Created once with brushes read from the chart at that time; the -4 margins center
            // the 8-pixel ellipse on the point.
            if (_trackBall == null)
            {
                _trackBall = new Ellipse();
                _trackBall.Width = 8;
                _trackBall.Height = 8;
                _trackBall.Stroke = Chart.TrackBallStrokeBrush;
                _trackBall.StrokeThickness = 1;
                _trackBall.Fill = Chart.TrackBallFillBrush;
                _trackBall.Opacity = .8;
                _trackBall.Margin = new Thickness(-4, -4, 0, 0);
                Panel.SetZIndex(_trackBall, 99999);
            }
            if (!mainCanvas.Children.Contains(_trackBall))
            {
                mainCanvas.Children.Add(_trackBall);
            }

            Canvas.SetLeft(_trackBall, Chart.ConvertBarToX(bar));
            double y = ConvertValueToY(TrackBallSeries[bar]);
            // An invalid y leaves the ball at its previous height while x still moves.
            if (!double.IsNaN(y) && !double.IsInfinity(y))
                Canvas.SetTop(_trackBall, y);
        }

        public void ShowHideMessage(bool isVisiable, string message)
        {
            // true hides both canvases and shows the message panel; a null message shows
            // DefaultMessage.
            mainCanvas.Visibility = isVisiable ? Visibility.Collapsed : Visibility.Visible;
            marginCanvas.Visibility = isVisiable ? Visibility.Collapsed : Visibility.Visible;
            nodatagridPane.Visibility = isVisiable ? Visibility.Visible : Visibility.Collapsed;
            NoDataMessage.Text = message??DefaultMessage;
        }

        private void ShowHidePaneName()
        {
            // The title control is created once and bound two way to PaneName.
            if (_isPaneNameVisible && _chartPaneTitle == null)
            {
                var paneNameBinding = new Binding("PaneName") {Source = this, Mode = BindingMode.TwoWay};
                _chartPaneTitle = new ChartPaneTitle();
                _chartPaneTitle.SetBinding(ChartPaneTitle.TitleProperty, paneNameBinding);
            }
            if (_chartPaneTitle != null)
            {
                if (_isPaneNameVisible)
                {
                    if (!pnlPaneMenu.Children.Contains(_chartPaneTitle))
                    {
                        // Inserted at index 0 so it comes before the indicator labels;
                        // ClearInstanceVariables clears the menu and removes it too.
                        pnlPaneMenu.Children.Insert(0, _chartPaneTitle);
                    }
                }
                else
                {
                    if (pnlPaneMenu.Children.Contains(_chartPaneTitle))
                    {
                        pnlPaneMenu.Children.Remove(_chartPaneTitle);
                    }
                }
            }
        }

        #endregion

        #region Fields
        private readonly List<ChartDrawingObject> _drawingObjects = new List<ChartDrawingObject>();


        private const string DefaultMessage = "Data is currently unavailable";
        private int _annotations;
        /// <summary>
        /// Pool shared by every chart, filled by RetainInstance and drained by CreateInstance.
        /// </summary>
        private static readonly Queue<ChartPane> _instances = new Queue<ChartPane>();
        private Chart _chart;
        private int _endBar;
        private bool _isCollapsed;
        private bool _isPricePane;
        /// <summary>
        /// Held in value units; UpdateMinMaxAndInVisibleRange turns them into log10 units for a
        /// while in Log mode.
        /// </summary>
        private double _maxValueInVisibleRange;
        private double _minValueInVisibleRange;
        private ScaleModeType _scaleMode = ScaleModeType.Linear;
        private int _startBar;
        private TextBlock _tbkCompanyName;
        private TextBlock _tbkWaterMark;
        private Ellipse _trackBall;
      
        private bool _needRightMarginLabel = true;
        private bool _isHorizontalLinesVisible = true;

        #endregion
       
        
        public static readonly DependencyProperty PaneNameProperty = DependencyProperty.Register(
            "PaneName", typeof(string), typeof(ChartPane), new PropertyMetadata(string.Empty));

        private bool _isPaneNameVisible;
        /// <summary>
        /// -1 marks Top as not yet computed.
        /// </summary>
        private double _top = -1;

        /// <summary>
        /// The menu is visible by default; the callback applies each change.
        /// </summary>
        public static readonly DependencyProperty IsPaneMenuVisiableProperty = DependencyProperty.Register(
            "IsPaneMenuVisiable", typeof (bool), typeof (ChartPane), new PropertyMetadata(true,OnIsPaneMenuVisiableChangedCallback));

        /// <summary>
        /// Defaults to 0; both y axes take their Height from it through the bindings in InitYAxis.
        /// </summary>
        public static readonly DependencyProperty PlotAreaHeightProperty = DependencyProperty.Register(
            "PlotAreaHeight", typeof(double), typeof(ChartPane), new PropertyMetadata(0d, PlotAreaHeightPropertyChangedCallback));

        /// <summary>
        /// Horizontal grid lines drawn on mainCanvas.
        /// </summary>
        private List<Line> _gridLineHorizontalList = new List<Line>();
       
        /// <summary>
        /// Row height of a collapsed pane.
        /// </summary>
        private readonly GridLength _collapsedPaneHeight = new GridLength(16);
        private ChartPaneTitle _chartPaneTitle;
        private LinearYAxis _linearYAxis;
        private LogYAxis _logYAxis;
        private PnFHorizontalLineCalculator _pnFHorizontalLineCalculator;
        
    }
}
