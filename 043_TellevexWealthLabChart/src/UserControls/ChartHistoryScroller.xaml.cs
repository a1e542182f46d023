/*
 * Draws a miniature of the linked Chart's whole bar history: a filled polygon of closing prices, a
 * gridline with a year label at each year change, and a Viewport range selector over the chart's
 * visible bars. Assigning Chart copies its start and end bars, computes pixel scales, redraws, and
 * subscribes to ChartRegenerated so the viewport follows the chart. Dragging the viewport goes the
 * other way: pixel positions become bar indices through GetBarIndex, and UpdateChart pushes them
 * into the Chart. _startBar, _endBar and the two scales are shared by every drawing and conversion
 * step. Size changes recompute the scales and redraw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Tellevex.WealthLab.Chart.UserControls
{
    /// <summary>
    /// Displays a graphic of the entire available history of the main chart.
    /// </summary>
    public partial class ChartHistoryScroller
    {
        #region Dependency Properties

        /// <summary>
        /// Defines the <see cref="ChartFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChartFillProperty =
            DependencyProperty.Register("ChartFill", typeof(Brush), typeof(ChartHistoryScroller),
                new PropertyMetadata(new SolidColorBrush(Colors.White), new PropertyChangedCallback(OnChartFillChanged)));

        /// <summary>
        /// Defines the <see cref="Chart"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChartProperty =
            DependencyProperty.Register("Chart", typeof(Chart), typeof(ChartHistoryScroller),
                new PropertyMetadata(null, new PropertyChangedCallback(OnChartChanged)));

        /// <summary>
        /// Defines the <see cref="ChartStroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChartStrokeProperty =
            DependencyProperty.Register("ChartStroke", typeof(Brush), typeof(ChartHistoryScroller),
                new PropertyMetadata(null, new PropertyChangedCallback(OnChartStrokeChanged)));

        /// <summary>
        /// Defines the <see cref="GridLineStroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GridLineStrokeProperty =
            DependencyProperty.Register("GridLineStroke", typeof(Brush), typeof(ChartHistoryScroller),
                new PropertyMetadata(new SolidColorBrush(Colors.LightGray), new PropertyChangedCallback(OnGridLineStrokeChanged)));

        /// <summary>
        /// Defines the <see cref="AxisFontColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AxisFontColorProperty =
            DependencyProperty.Register("AxisFontColor", typeof(Brush), typeof(ChartHistoryScroller),
                new PropertyMetadata(new SolidColorBrush(Colors.Black), new PropertyChangedCallback(OnAxisFontColorChanged)));

        /// <summary>
        /// Defines the <see cref="ViewportFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewportFillProperty =
            DependencyProperty.Register("ViewportFill", typeof(Brush), typeof(ChartHistoryScroller),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(32, 0, 0, 128)), new PropertyChangedCallback(OnViewportFillChanged)));

        /// <summary>
        /// Defines the <see cref="ViewportStroke"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewportStrokeProperty =
            DependencyProperty.Register("ViewportStroke", typeof(Brush), typeof(ChartHistoryScroller),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 0, 0, 128)), new PropertyChangedCallback(OnViewportStrokeChanged)));

        /// <summary>
        /// Defines the <see cref="HandleFill"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HandleFillProperty =
            DependencyProperty.Register("HandleFill", typeof(Brush), typeof(ChartHistoryScroller),
                new PropertyMetadata(new SolidColorBrush(Colors.Gray), new PropertyChangedCallback(OnHandleFillChanged)));

        #endregion

        #region Private Members

        /// <summary>
        /// Last bar range sent to or read from the Chart; UpdateChart compares a new selection
        /// against it to tell a pan from a zoom.
        /// </summary>
        private int _startBar;
        private int _endBar;
        /// <summary>
        /// _scaleX is pixels per bar (ActualWidth / Bars.Count) and _scaleY is pixels per price
        /// unit; both stay 0 until UpdateAxisScales runs with at least two bars.
        /// </summary>
        private double _scaleX;
        private double _scaleY;
        /// <summary>
        /// Also sets the label's top offset, so labels sit just above the bottom edge.
        /// </summary>
        private double _labelFontSize = 10;

        #endregion

        public ChartHistoryScroller()
        {
            InitializeComponent();

            // User drags on the Viewport arrive here and are converted into chart bar ranges.
            Viewport.SelectedRangeChanged += OnSelectedRangeChanged;
        }

        /// <summary>
        /// The current chart linked to this object.
        /// </summary>
        public Chart Chart
        {
            get { return (Chart) GetValue(ChartProperty); }
            set
            {
                // Detach from the outgoing chart first so a replaced chart no longer moves this
                // viewport.
                if (Chart != null)
                {
                    Chart.ChartRegenerated -= OnChartGenerated;
                }

                // When the value changes, SetValue raises OnChartChanged, which calls this setter
                // again with the same value; that inner SetValue raises nothing, so the recursion
                // stops after one level.
                SetValue(ChartProperty, value);
                if (Chart != null)
                {
                    _startBar = value.StartBar;
                    _endBar = value.EndBar;

                    UpdateAxisScales();
                    GenerateVisuals();

                    // The body runs twice because of that re-entry; removing the handler before
                    // adding it keeps exactly one subscription.
                    Chart.ChartRegenerated -= OnChartGenerated;
                    Chart.ChartRegenerated += OnChartGenerated;
                }
            }
        }

        private static void OnChartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                ChartHistoryScroller historyScroller = d as ChartHistoryScroller;
                if (historyScroller != null)
                {
                    Chart oldChart = e.OldValue as Chart;
                    if (oldChart != null)
                    {
                        oldChart.ChartRegenerated -= historyScroller.OnChartGenerated;
                    }

                    // Bindings and XAML call SetValue directly and skip the CLR setter, so the
                    // change is routed back through the setter to run the scale, redraw and
                    // subscription steps in either case.
                    historyScroller.Chart = (Chart) e.NewValue;
                }
            }
        }

        /// <summary>
        /// The fill brush of the chart.
        /// </summary>
        public Brush ChartFill
        {
            // The polygon drawn by DrawHistoricalMountain binds its Fill to this property, so a
            // new brush recolours it without a redraw.
            get { return (Brush) GetValue(ChartFillProperty); }
            set { SetValue(ChartFillProperty, value); }
        }

        private static void OnChartFillChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                ChartHistoryScroller historyScroller = sender as ChartHistoryScroller;
                if (historyScroller != null)
                {
                    historyScroller.ChartFill = (Brush) e.NewValue;
                }
            }
        }

        /// <summary>
        /// The border brush of the chart.
        /// </summary>
        public Brush ChartStroke
        {
            get { return (Brush) GetValue(ChartStrokeProperty); }
            set { SetValue(ChartStrokeProperty, value); }
        }

        private static void OnChartStrokeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                ChartHistoryScroller historyScroller = sender as ChartHistoryScroller;
                if (historyScroller != null)
                {
                    historyScroller.ChartStroke = (Brush) e.NewValue;
                }
            }
        }

        /// <summary>
        /// The brush of the gridlines.
        /// </summary>
        public Brush GridLineStroke
        {
            // Each gridline binds its Stroke here, so existing lines pick up a change.
            get { return (Brush) GetValue(GridLineStrokeProperty); }
            set { SetValue(GridLineStrokeProperty, value); }
        }

        private static void OnGridLineStrokeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                ChartHistoryScroller historyScroller = sender as ChartHistoryScroller;
                if (historyScroller != null)
                {
                    historyScroller.GridLineStroke = (Brush) e.NewValue;
                }
            }
        }

        /// <summary>
        /// The brush of font used in the axis.
        /// </summary>
        public Brush AxisFontColor
        {
            // Year labels bind their Foreground here.
            get { return (Brush) GetValue(AxisFontColorProperty); }
            set { SetValue(AxisFontColorProperty, value); }
        }

        private static void OnAxisFontColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                ChartHistoryScroller historyScroller = sender as ChartHistoryScroller;
                if (historyScroller != null)
                {
                    historyScroller.AxisFontColor = (Brush) e.NewValue;
                }
            }
        }

        /// <summary>
        /// The fill brush of the current view display.
        /// </summary>
        public Brush ViewportFill
        {
            get { return (Brush) GetValue(ViewportFillProperty); }
            set { SetValue(ViewportFillProperty, value); }
        }

        private static void OnViewportFillChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                ChartHistoryScroller historyScroller = sender as ChartHistoryScroller;
                if (historyScroller != null)
                {
                    historyScroller.ViewportFill = (Brush) e.NewValue;
                }
            }
        }

        /// <summary>
        /// The border brush of the current view display.
        /// </summary>
        public Brush ViewportStroke
        {
            get { return (Brush) GetValue(ViewportStrokeProperty); }
            set { SetValue(ViewportStrokeProperty, value); }
        }

        private static void OnViewportStrokeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                ChartHistoryScroller historyScroller = sender as ChartHistoryScroller;
                if (historyScroller != null)
                {
                    historyScroller.ViewportStroke = (Brush) e.NewValue;
                }
            }
        }

        /// <summary>
        /// The fill brush of the handles of the current view display.
        /// </summary>
        public Brush HandleFill
        {
            get { return (Brush) GetValue(HandleFillProperty); }
            set { SetValue(HandleFillProperty, value); }
        }

        private static void OnHandleFillChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                ChartHistoryScroller historyScroller = sender as ChartHistoryScroller;
                if (historyScroller != null)
                {
                    historyScroller.HandleFill = (Brush) e.NewValue;
                }
            }
        }

        /// <summary>
        /// The setter only rebuilds on a real change, so clearing Chart first makes the
        /// reassignment rebuild scales and visuals from the current bars.
        /// </summary>
        public void Refresh()
        {
            Chart currentChart = Chart;
            Chart = null;
            Chart = currentChart;
        }

        /// <summary>
        /// The start is rounded down and the end rounded up, so the range covers every bar the
        /// viewport touches; with _scaleX 2, a selection from 5 to 9 pixels gives bars 2 to 5.
        /// </summary>
        private void OnSelectedRangeChanged(object sender, RangeChangedEventArgs<double> e)
        {
            int newStartBar = GetBarIndex(e.SelectedStart, false);
            int newEndBar = GetBarIndex(e.SelectedEnd, true);

            // _startBar and _endBar are updated only after UpdateChart, because it must compare
            // the new range with the previous one.
            Chart.UnlockEnforcedStartBar();
            UpdateChart(newStartBar, newEndBar);
            Chart.HistoryScrollerchanged();

            _startBar = newStartBar;
            _endBar = newEndBar;
        }

        /// <summary>
        /// The X axis is first fitted to the dates of the two bars. An unchanged width is a pan, so
        /// the chart scrolls with offset Bars.Count - newEndBar; with 1000 bars and newEndBar 899
        /// that is 101. A changed width is a zoom: bar spacing is taken from the refitted axis, and
        /// the chart scrolls if the end moved or is regenerated in place if only the start moved.
        /// </summary>
        private void UpdateChart(int newStartBar, int newEndBar)
        {
            Chart.XAxis.SetMinMax(Chart.Bars.Date[newStartBar], Chart.Bars.Date[newEndBar]);

            int oldRange = _endBar - _startBar;
            int newRange = newEndBar - newStartBar;
            if (oldRange == newRange)
            {
                Chart.ScrollToOffset(Chart.Bars.Count - newEndBar);
            }
            else
            {
                Chart.BarSpacing = Chart.XAxis.BarWidth;
                if (_endBar != newEndBar)
                {
                    Chart.ScrollToOffset(Chart.Bars.Count - newEndBar);
                }
                else
                {
                    Chart.GenerateChart();
                }
            }
        }

        /// <summary>
        /// Bar indices become pixels by multiplying by _scaleX; with 500 bars on a 1000-pixel
        /// width, bar 100 maps to 200.
        /// </summary>
        private void UpdateViewport(int startBar, int endBar)
        {
            Viewport.UpdateViewportPosition((startBar * _scaleX), (endBar * _scaleX));
        }

        private void GenerateVisuals()
        {
            // Clearing first keeps repeated redraws from stacking shapes on the canvas.
            mainCanvas.Children.Clear();

            if (Chart == null || Chart.Bars == null || Chart.Bars.Count < 2)
            {
                // With fewer than two bars nothing is drawn and the viewport is hidden; only
                // OnChartGenerated sets its opacity back to 1.
                Viewport.Opacity = 0;
                return;
            }

            // The polygon is added before the gridlines and labels so they paint on top of it. The
            // starting edge of -100 lets the first year change at any x ≥ 0 get a label.
            DrawHistoricalMountain(Chart.Bars);
            DrawGridlines(Chart.Bars, -100) ;
            UpdateViewport(_startBar, _endBar);
        }

        private void DrawHistoricalMountain(Bars bars)
        {
            Polygon mountain = new Polygon();

            double y;
            double x = 0;
            // A flat series, where Low.MinValue equals High.MaxValue, uses 0 as the baseline;
            // otherwise High.MinValue is the baseline. UpdateAxisScales uses the same rule, so the
            // polygon and the scale agree.
            double low = bars.Low.MinValue == bars.High.MaxValue ? 0 : bars.High.MinValue;
            for (int i = 0; i < bars.Count; ++i)
            {
                x = i * _scaleX;
                // Y grows downward, so prices are measured up from the bottom edge; with height
                // 100, baseline 10, _scaleY 2 and close 30, y = 100 - 40 = 60.
                y = ActualHeight - (bars.Close[i] - low) * _scaleY;

                mountain.Points.Add(new Point(x, y));
            }

            // These two points drop from the last close to the bottom edge and back to x = 0,
            // closing the shape so it fills down to the bottom.
            mountain.Points.Add(new Point(x, ActualHeight));
            mountain.Points.Add(new Point(0, ActualHeight));

            // Bound to this control rather than assigned, so later ChartStroke and ChartFill
            // changes reach the existing polygon.
            Binding strokeBinding = new Binding("ChartStroke")
                                        {
                                            Mode = BindingMode.TwoWay,
                                            Source = this
                                        };
            mountain.SetBinding(Shape.StrokeProperty, strokeBinding);

            Binding fillBinding = new Binding("ChartFill")
                                      {
                                          Mode = BindingMode.TwoWay,
                                          Source = this
                                      };
            mountain.SetBinding(Shape.FillProperty, fillBinding);

            mainCanvas.Children.Add(mountain);
        }

        private void DrawGridlines(Bars bars, double lastLabelRightEdge)
        {
            // Never added to the canvas; it only measures label text to find where each label
            // ends.
            TextBlock label = new TextBlock();

            // Starts at 1 because each bar's year is compared with the bar before it.
            for (int i = 1; i < bars.Count; ++i)
            {
                if (bars.Date[i].Year != bars.Date[i - 1].Year)
                {
                    double x = i*_scaleX;
                    // A year change whose x falls inside the previous label is skipped entirely,
                    // line and label, so labels do not overlap.
                    if (x >= lastLabelRightEdge)
                    {
                        Line gridline = new Line();
                        Canvas.SetLeft(gridline, x);
                        gridline.Y1 = 0;
                        gridline.Y2 = ActualHeight;

                        Binding strokeBinding = new Binding("GridLineStroke")
                        {
                            Mode = BindingMode.TwoWay,
                            Source = this
                        };
                        gridline.SetBinding(Shape.StrokeProperty, strokeBinding);

                        mainCanvas.Children.Add(gridline);

                        TextBlock text = new TextBlock
                                             {
                                                 FontSize = _labelFontSize,
                                                 Text = bars.Date[i].Year.ToString()
                                             };
                        Binding foregroundBinding = new Binding("AxisFontColor")
                        {
                            Mode = BindingMode.TwoWay,
                            Source = this
                        };
                        text.SetBinding(TextBlock.ForegroundProperty, foregroundBinding);
                        Canvas.SetLeft(text, x + 4);
                        // Places the label's top one font height plus 4 pixels above the bottom
                        // edge.
                        Canvas.SetTop(text, ActualHeight - _labelFontSize - 4);
                        mainCanvas.Children.Add(text);

                        label.Text = text.Text;  //compensate for displaying part of the next label
                        label.Arrange(new Rect());
                        // The next year line must start at or after this edge; a line at x 150
                        // with a 24-pixel label pushes the next allowed x to 178.
                        lastLabelRightEdge = x + 4 + label.ActualWidth;
                    }
                }
            }
        }

        private void OnScrollerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAxisScales();
            // The viewport's range is set to the control width, so its positions share the pixel
            // space that _scaleX converts to and from bars.
            Viewport.Maximum = ActualWidth;

            GenerateVisuals();
        }

        private void UpdateAxisScales()
        {
            // With fewer than two bars the previous scales are left unchanged.
            if (Chart == null || Chart.Bars == null || Chart.Bars.Count < 2)
            {
                return;
            }

            // With width 600 and 300 bars, _scaleX is 2. With High.MaxValue 120, baseline 20 and
            // height 100, _scaleY is 1 pixel per price unit.
            _scaleX = ActualWidth/Chart.Bars.Count;
            double low = Chart.Bars.Low.MinValue == Chart.Bars.High.MaxValue ? 0 : Chart.Bars.High.MinValue;
            _scaleY = ActualHeight/(Chart.Bars.High.MaxValue - low);
        }

        private void OnChartGenerated(object sender, EventArgs e)
        {
            // A regeneration with StartBar not below EndBar leaves the viewport and stored range
            // as they were. Otherwise the viewport is shown again and moved to the chart's new
            // range.
            if (Chart.StartBar < Chart.EndBar)
            {
                Viewport.Opacity = 1;
                _startBar = Chart.StartBar;
                _endBar = Chart.EndBar;
                UpdateViewport(Chart.StartBar, Chart.EndBar);
            }
        }

        /// <summary>
        /// Converts a viewport pixel position to a bar index using _scaleX. Positions left of the
        /// control give bar 0, and positions beyond its width give the last bar.
        /// </summary>
        private int GetBarIndex(double x, bool ceiling)
        {
            if (x < 0)
            {
                return 0;
            }

            if (x > ActualWidth)
            {
                return Chart.Bars.Count - 1;
            }

            double result;
            if (ceiling)
            {
                // Rounding up can reach Bars.Count at the right edge; with width 600 and 300 bars,
                // x 600 gives 300, which is clamped to 299.
                result = Math.Min(Chart.Bars.Count - 1, Math.Ceiling(x/_scaleX));
            }
            else
            {
                result = Math.Floor(x/_scaleX);
            }

            return Convert.ToInt32(result);
        }
    }
}
