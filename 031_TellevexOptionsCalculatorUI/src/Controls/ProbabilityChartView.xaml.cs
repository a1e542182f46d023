/*
 * Draws a price-probability chart: the control takes its size from its actual size minus margin
 * resources, scales ChartData into point collections through Scale, and draws grid lines with
 * price and date labels onto CanvasInner. Setting ChartData runs ChartDataUpdated, and a
 * SizeChanged event runs RedrawChart; both lead to UpdateHeightAndWidth, SetRelativeDimensions,
 * DrawGrid and UpdateDateCanvasMargin, in that order. Every element created in code goes into
 * _manuallyAddedVisualControls, so CleanGrid can remove it before the next draw. A double click
 * maps the pointer to a date and a price and writes them into the view model's evaluation date and
 * target prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Tellevex.OptionsCalculator.BusinessLogic.Services;
using Tellevex.OptionsCalculator.BusinessLogic.ViewModels;
using Tellevex.OptionsCalculator.Common.Models;

namespace Tellevex.OptionsCalculator.UI.Controls
{
    public partial class ProbabilityChartView : UserControl
    {   
        #region Constructors
        /// <summary>
        /// Fallback watermark size, used while WaterMark has not been measured and reports an
        /// ActualWidth or ActualHeight of 0.
        /// </summary>
        private const double WM_MIN_HEIGHT = 66;
        private const double WM_MIN_WIDTH = 60;

        /// <summary>
        /// Y-axis labels are moved up by half this value (14 / 2 = 7) so that their text is centred
        /// on the grid line.
        /// </summary>
        private int _labelHeight = 14;    
        /// <summary>
        /// Base number of horizontal grid lines; GetNumberOfHorizontalLines adds more on tall
        /// charts, and the total can be fractional.
        /// </summary>
        private double _noOfHorizontalLines = 6.0;
        /// <summary>
        /// Sums of the margin resources around the plot area. UpdateHeightAndWidth subtracts them
        /// from the control's actual size to get the chart size.
        /// </summary>
        private double _nonChartHorizontalContentWidth;
        private double _nonChartVerticalContentHeight;
        /// <summary>
        /// Months after today through which DrawVerticalGridlines keeps placing date lines; the
        /// loop ends at today plus this value plus one.
        /// </summary>
        private int _futureMonths = 6;
        /// <summary>
        /// Replaced in DrawVerticalGridlines by the view model's selected period. GetMonthSpan
        /// looks it up in _monthSpan, so it has to match one of that table's keys.
        /// </summary>
        private int _historyMonths = 3;      
        private double _chartHeight;
        private double _chartWidth;
        private double _currentPrice;      
        private bool _loaded;
        private double _rowHeight;
        private DateTime _today;
        private double _yAxisLabelPosition;      
        /// <summary>
        /// Added to the canvas height to give _chartHeight. Scale is given the canvas height
        /// without it, so the grid is this much taller than the area the series are scaled into.
        /// </summary>
        private double atpOffset = 10; 

        /// <summary>
        /// Maps a history length in months to the month step between vertical date lines. Only the
        /// keys 0, 1, 3, 6, 9 and 12 exist; any other _historyMonths makes the dictionary indexer
        /// throw KeyNotFoundException.
        /// </summary>
        private Dictionary<int, int> _monthSpan = new Dictionary<int, int>
            {
                {0, 1}, {1, 1}, {3, 2}, {6, 3}, {9, 3}, {12, 4}
            };

        /// <summary>
        /// Grid lines, labels and error text created in code. CleanGrid removes each of them from
        /// CanvasOuter or CanvasInner and then empties the list.
        /// </summary>
        readonly List<UIElement> _manuallyAddedVisualControls = new List<UIElement>();

        /// <summary>
        /// At this point _chartWidth and _chartHeight are still 0, so LayoutRoot is sized to the
        /// margins alone. The real size is applied when SizeChanged calls RedrawChart.
        /// </summary>
        public ProbabilityChartView()
        {
            InitializeComponent();
            // The margin getters read the control's own resources, so InitializeComponent must run
            // first to load them.
            _nonChartHorizontalContentWidth = GridLinesToLeftEndMarginWidthGet() + GridLinesToRightEndMarginWidthGet();
            _nonChartVerticalContentHeight = GridLinesToBottomMarginHeigthGet() + GridLinesToTopMarginHeigthGet();

            _yAxisLabelPosition = _chartWidth + GridLinesToYAxisLableMarginGet();            
            LayoutRoot.Height = _chartHeight + _nonChartVerticalContentHeight;
            LayoutRoot.Width = _chartWidth + _nonChartHorizontalContentWidth;
            Canvas.SetLeft(LablePriceOriginal, _chartWidth);
            this.SizeChanged += SizeUpdated;
            
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Sizes the outer canvas and every overlay layer to the current chart size, centres the
        /// watermark and places the Y-axis labels and the original-price label at the chart's right
        /// edge. It is called after _chartWidth and _chartHeight are updated.
        /// </summary>
        private void SetRelativeDimensions()
        {
            CanvasOuter.Height = _chartHeight + _nonChartVerticalContentHeight;
            CanvasOuter.Width = _chartWidth + _nonChartHorizontalContentWidth;

            HistorySeries.Height = _chartHeight;
            HistorySeries.Width = _chartWidth;
            dummyGridlines.Height = _chartHeight;
            dummyGridlines.Width = _chartWidth;

            AreaBetweenMaxProbabilities.Height = _chartHeight;
            AreaBetweenMaxProbabilities.Width = _chartWidth;

            AreaBetweenMidProbabilities.Height = _chartHeight;
            AreaBetweenMidProbabilities.Width = _chartWidth;

            AreaBetweenMinProbabilities.Height = _chartHeight;
            AreaBetweenMinProbabilities.Width = _chartWidth;

            ProbabilityChartOutline.Height = _chartHeight;
            ProbabilityChartOutline.Width = _chartWidth;
            var wmActualWidth = WaterMark.ActualWidth;
            if (wmActualWidth == 0)
            {
                wmActualWidth = WM_MIN_WIDTH;
            }
            var wmActualHeight = WaterMark.ActualHeight;
            if (wmActualHeight == 0)
            {
                wmActualHeight = WM_MIN_HEIGHT;
            }
            // Centres the watermark in the chart area; for example, a width of 500 with the
            // fallback watermark width of 60 gives a left margin of 250 - 30 = 220.
            var wmLeft = _chartWidth/2 - wmActualWidth/2;
            var wmTop = _chartHeight/2 - wmActualHeight/2;
            WaterMark.Margin = new Thickness(wmLeft, wmTop, 0, 0);
            // Kept in step with _chartWidth because DrawHorizontalGridlines uses this value as the
            // left position of every price label.
            _yAxisLabelPosition = _chartWidth + GridLinesToYAxisLableMarginGet();
            Canvas.SetLeft(LablePriceOriginal, _chartWidth);

        }

        private void SizeUpdated(object sender, EventArgs e)
        {
            RedrawChart();
        }

        /// <summary>
        /// The order matters: the size must be known before the layers are resized, and the grid
        /// and the date overlay both read _chartWidth and _chartHeight.
        /// </summary>
        private void RedrawChart()
        {
            UpdateHeightAndWidth();
            SetRelativeDimensions();
            DrawGrid();
            UpdateDateCanvasMargin();
        }

        /// <summary>
        /// Skips the update while the control has no layout size. It also skips it when the size
        /// has not changed, so identical SizeChanged passes do not rebuild the point series. For
        /// example, an actual height of 400 with 40 of vertical margins gives a canvas height of
        /// 360 and a _chartHeight of 370.
        /// </summary>
        private void UpdateHeightAndWidth()
        {
            if (this.ActualWidth == 0 || this.ActualHeight == 0)
            {
                return;
            }

             canvasChartWidth = this.ActualWidth - _nonChartHorizontalContentWidth;
             canvasChartHeight = this.ActualHeight - _nonChartVerticalContentHeight;

            // The comparison adds atpOffset to the canvas height because that is how _chartHeight
            // was stored; ChartDataUpdated zeroes both fields so that this check cannot
            // short-circuit a new data set.
            if (canvasChartWidth == _chartWidth && canvasChartHeight+atpOffset == _chartHeight)
            {
                return;
            }
            _chartHeight = canvasChartHeight+atpOffset;
            _chartWidth = canvasChartWidth;
            UpdateProbabilityPoints();
        }

        /// <summary>
        /// Plot size before atpOffset is added. The Scale instances are built from these values,
        /// not from _chartWidth and _chartHeight.
        /// </summary>
        private double canvasChartWidth;
        private double canvasChartHeight;    
        /// <summary>
        /// Rescales every series of the current ChartData into screen points for the current canvas
        /// size. Without data it does nothing.
        /// </summary>
        private void UpdateProbabilityPoints()
        {
            if (ChartData == null)
            {
                return;
            }

            var scale = new Scale(ChartData, canvasChartHeight, canvasChartWidth);
            // NumberOfDeviation chooses which bands are filled. With 3, each band has its own
            // series; with 2, the max and mid bands both use the mid series; with 1, all three
            // bands use the min series. Any other value leaves the band collections as they were.
            switch (NumberOfDeviation)
            {
                case 3:
                    this.PointSeriesForMaxProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMaxPositiveProbability,
                            ChartData.DataPointSeriesMaxNegativeProbability);
                    this.PointSeriesForMidProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMidPositiveProbability,
                            ChartData.DataPointSeriesMidNegativeProbability);
                    this.PointSeriesForMinProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMinPositiveProbability,
                            ChartData.DataPointSeriesMinNegativeProbability);
                    break;
                case 2:
                    this.PointSeriesForMaxProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMidPositiveProbability,
                            ChartData.DataPointSeriesMidNegativeProbability);
                    this.PointSeriesForMidProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMidPositiveProbability,
                            ChartData.DataPointSeriesMidNegativeProbability);
                    this.PointSeriesForMinProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMinPositiveProbability,
                            ChartData.DataPointSeriesMinNegativeProbability);
                    break;
                case 1:
                    this.PointSeriesForMaxProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMinPositiveProbability,
                            ChartData.DataPointSeriesMinNegativeProbability);
                    this.PointSeriesForMidProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMinPositiveProbability,
                            ChartData.DataPointSeriesMinNegativeProbability);
                    this.PointSeriesForMinProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMinPositiveProbability,
                            ChartData.DataPointSeriesMinNegativeProbability);
                    break;
                default:
                    break;
            }

            // The history series is rescaled whatever the deviation count.
            this.PointSeriesHistory = scale.GetRelativeHistoryPointSeries(ChartData.DataPointSeriesHistory);
        }

        /// <summary>
        /// Pins the date and target-price overlays at a left margin of 2 and keeps the other
        /// margins. Both overlays are made 90 wider and 54 taller than the chart so that they reach
        /// over the axis label areas.
        /// </summary>
        private void UpdateDateCanvasMargin()
        {
            var currentMargin = DateIndicatorControl.Margin;
            const int widthOffset = 2;

            var newMargin = new Thickness(widthOffset, currentMargin.Top, currentMargin.Right, currentMargin.Bottom);

            DateIndicatorControl.Margin = newMargin;

            DateIndicatorControl.Width = _chartWidth + 90;

            DateIndicatorControl.Height = _chartHeight + 54;

            TargetPriceIndicatorsControl.Width = _chartWidth + 90;
            TargetPriceIndicatorsControl.Height = _chartHeight + 54;
        }

        /// <summary>
        /// Counts whole days from the start of the history window (_today minus _historyMonths
        /// months) to the given day. A day before the window start gives a negative count.
        /// </summary>
        private double GetDaysInForDate(DateTime day)
        {
            var fromDate = _today.AddMonths(-_historyMonths);
            return day.Subtract(fromDate).Days;
        }

        /// <summary>
        /// Ignores the width and returns _loaded, so the caller's redraw depends only on that flag.
        /// </summary>
        private bool SetWidth(double width)
        {
            return _loaded;
        }

        /// <summary>
        /// Ignores the height and returns _loaded, like SetWidth.
        /// </summary>
        private bool SetHeight(double height)
        {
            return _loaded;
        }

        #endregion

        #region Dependency Properties

        public int NumberOfMonth
        {
            get { return (int)GetValue(NumberOfMonthProperty); }
            set { SetValue(NumberOfMonthProperty, value); }
        }

        /// <summary>
        /// Number of probability bands to show; UpdateProbabilityPoints and ChartDataUpdated read
        /// it to choose the series.
        /// </summary>
        public int NumberOfDeviation
        {
            get { return (int)GetValue(NumberOfDeviationProperty); }
            set { SetValue(NumberOfDeviationProperty, value); }
        }

        /// <summary>
        /// History series already scaled to canvas coordinates by
        /// Scale.GetRelativeHistoryPointSeries.
        /// </summary>
        public List<OhlcPoint> PointSeriesHistory
        {
            get { return (List<OhlcPoint>)GetValue(PointSeriesHistoryProperty); }
            set { SetValue(PointSeriesHistoryProperty, value); }
        }

        /// <summary>
        /// Days between ChartData.FromDate and ToDate, set in ChartDataUpdated.
        /// </summary>
        public double TotalXPoints
        {
            get { return (double)GetValue(TotalXPointsProperty); }
            set { SetValue(TotalXPointsProperty, value); }
        }

        /// <summary>
        /// Price range of the data (MaxPrice - MinPrice), set in ChartDataUpdated. A value of 0 or
        /// less stops the redraw.
        /// </summary>
        public double TotalYPoints
        {
            get { return (double)GetValue(TotalYPointsProperty); }
            set { SetValue(TotalYPointsProperty, value); }
        }

        public PointCollection PointSeriesForMaxProbability
        {
            get { return (PointCollection)GetValue(PointSeriesForMaxProbabilityProperty); }
            set { SetValue(PointSeriesForMaxProbabilityProperty, value); }
        }

        public PointCollection PointSeriesForMidProbability
        {
            get { return (PointCollection)GetValue(PointSeriesForMidProbabilityProperty); }
            set { SetValue(PointSeriesForMidProbabilityProperty, value); }
        }

        public PointCollection PointSeriesForMinProbability
        {
            get { return (PointCollection)GetValue(PointSeriesForMinProbabilityProperty); }
            set { SetValue(PointSeriesForMinProbabilityProperty, value); }
        }

        public ProbabilityChartData ChartData
        {
            get { return (ProbabilityChartData)GetValue(ChartDataProperty); }
            set { SetValue(ChartDataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ChartData.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ChartDataProperty =
            DependencyProperty.Register("ChartData", typeof(ProbabilityChartData), typeof(ProbabilityChartView),
            new PropertyMetadata(null, ChartDataPropertyChangedCallback));

        /// <summary>
        /// Only a non-null new value triggers a rebuild, so setting ChartData to null leaves the
        /// last drawing on screen.
        /// </summary>
        private static void ChartDataPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var chartView = d as ProbabilityChartView;
                if (chartView != null)
                {
                    chartView.ChartDataUpdated();
                }
            }
        }

        public DateTime EvaluationDate
        {
            get { return (DateTime)GetValue(EvaluationDateProperty); }
            set { SetValue(EvaluationDateProperty, value); }
        }

        public double Probability
        {
            get { return (double)GetValue(ProbabilityProperty); }
            set { SetValue(ProbabilityProperty, value); }
        }

        public static readonly DependencyProperty NumberOfMonthProperty =
                                  DependencyProperty.Register("NumberOfMonth", typeof(int), typeof(ProbabilityChartView),
                                  new PropertyMetadata(3));

        /// <summary>
        /// With the default of 3, all three probability bands are drawn from their own series.
        /// </summary>
        public static readonly DependencyProperty NumberOfDeviationProperty =
                                  DependencyProperty.Register("NumberOfDeviation", typeof(int), typeof(ProbabilityChartView),
                                  new PropertyMetadata(3));

        // Using a DependencyProperty as the backing store for PointSeriesHistory.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PointSeriesHistoryProperty =
                          DependencyProperty.Register("PointSeriesHistory",
                          typeof(List<OhlcPoint>), typeof(ProbabilityChartView),
                          new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for TotalXPoints.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TotalXPointsProperty =
                          DependencyProperty.Register("TotalXPoints",
                          typeof(double), typeof(ProbabilityChartView),
                          new PropertyMetadata(0.0));

        // Using a DependencyProperty as the backing store for TotalYPoints.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TotalYPointsProperty =
                          DependencyProperty.Register("TotalYPoints",
                          typeof(double), typeof(ProbabilityChartView),
                          new PropertyMetadata(0.0));

        // Using a DependencyProperty as the backing store for PointSeriesForMaxProbability.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PointSeriesForMaxProbabilityProperty =
                          DependencyProperty.Register("PointSeriesForMaxProbability",
                          typeof(PointCollection), typeof(ProbabilityChartView),
                          new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for PointSeriesForMidProbability.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PointSeriesForMidProbabilityProperty =
                          DependencyProperty.Register("PointSeriesForMidProbability",
                          typeof(PointCollection), typeof(ProbabilityChartView),
                          new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for PointSeriesForMinProbability.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PointSeriesForMinProbabilityProperty =
                          DependencyProperty.Register("PointSeriesForMinProbability",
                          typeof(PointCollection), typeof(ProbabilityChartView),
                          new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for EvaluationDate.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EvaluationDateProperty =
                          DependencyProperty.Register("EvaluationDate",
                          typeof(DateTime), typeof(ProbabilityChartView),
                          new PropertyMetadata(EvaluationDatePropertyChangedCallback));

        // Using a DependencyProperty as the backing store for Probability.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProbabilityProperty =
                          DependencyProperty.Register("Probability",
                          typeof(double), typeof(ProbabilityChartView),
                          new PropertyMetadata(ProbabilityPropertyChangedCallback));

        #endregion

        #region Event Handlers

        /// <summary>
        /// Registered as the change callback for EvaluationDate, but does nothing when the value
        /// changes.
        /// </summary>
        private static void EvaluationDatePropertyChangedCallback(DependencyObject d,
                                                                  DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Registered as the change callback for Probability, but does nothing when the value
        /// changes.
        /// </summary>
        private static void ProbabilityPropertyChangedCallback(DependencyObject d,
                                                               DependencyPropertyChangedEventArgs e)
        {    
        }

        /// <summary>
        /// Resizes the layers and redraws the grid only when SetHeight returns true, which means
        /// when _loaded is set.
        /// </summary>
        private static void ChartHeightPropertyChangedCallback(DependencyObject d,
                                                          DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var chartView = d as ProbabilityChartView;
                if (chartView != null && chartView.SetHeight((double)e.NewValue))
                {
                    chartView.SetRelativeDimensions();
                    chartView.DrawGrid();
                }
            }
        }


        /// <summary>
        /// Same as the height callback, gated on SetWidth and so on _loaded.
        /// </summary>
        private static void ChartWidthPropertyChangedCallback(DependencyObject d,
                                                          DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var chartView = d as ProbabilityChartView;
                if (chartView != null && chartView.SetWidth((double)e.NewValue))
                {
                    chartView.SetRelativeDimensions();
                    chartView.DrawGrid();
                }
            }
        }

        /// <summary>
        /// Checks the data range, then forces a full redraw by zeroing the stored chart size, then
        /// rebuilds the point series. A range of 1 day or less, or a price range of 0 or less,
        /// returns before anything is redrawn.
        /// </summary>
        public void ChartDataUpdated()
        {
            if (ChartData == null)
            {
                return;
            }

            try
            {
                TotalXPoints = ChartData.ToDate.Subtract(ChartData.FromDate).Days;
                TotalYPoints = ChartData.MaxPrice - ChartData.MinPrice;

                // For example, a FromDate and ToDate one day apart give TotalXPoints = 1, and the
                // method returns here.
                if (TotalXPoints <= 1 || TotalYPoints <= 0)
                {
                    return;
                }

                _currentPrice = ChartData.Current;
                _today = DateTime.Today;
                // Zeroing these values means the next UpdateHeightAndWidth call sees a change in
                // size and rebuilds the series, even when the control has not been resized.
                _chartHeight = 0;
                _chartWidth = 0;

                RedrawChart();
            }
            catch (Exception)
            {
                // Any exception during the redraw is shown as text at (100, 100) on the outer
                // canvas. The text is tracked so that the next CleanGrid removes it.
                var errorMessage1 = new TextBlock()
                {
                    Text =
                        "Unable draw chart,invalid data. Please contact system administrator."
                };

                errorMessage1.SetValue(Canvas.LeftProperty, 100.0);
                errorMessage1.SetValue(Canvas.TopProperty, 100.0);
                errorMessage1.Name = "ErrorMessage1";

                CanvasOuter.Children.Add(errorMessage1);
                _manuallyAddedVisualControls.Add(errorMessage1);
                return;
            }

            // Uses the canvas size from the last UpdateHeightAndWidth pass. If the control had no
            // size yet, the fields keep their earlier values, which start at 0.
            var scale = new Scale(ChartData, canvasChartHeight, canvasChartWidth);
            switch (NumberOfDeviation)
            {
                case 3:
                    this.PointSeriesForMaxProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMaxPositiveProbability,
                            ChartData.DataPointSeriesMaxNegativeProbability);
                    this.PointSeriesForMidProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMidPositiveProbability,
                            ChartData.DataPointSeriesMidNegativeProbability);
                    this.PointSeriesForMinProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMinPositiveProbability,
                            ChartData.DataPointSeriesMinNegativeProbability);
                    break;
                case 2:
                    this.PointSeriesForMaxProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMidPositiveProbability,
                            ChartData.DataPointSeriesMidNegativeProbability);
                    this.PointSeriesForMidProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMidPositiveProbability,
                            ChartData.DataPointSeriesMidNegativeProbability);
                    this.PointSeriesForMinProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMinPositiveProbability,
                            ChartData.DataPointSeriesMinNegativeProbability);
                    break;
                case 1:
                    this.PointSeriesForMaxProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMinPositiveProbability,
                            ChartData.DataPointSeriesMinNegativeProbability);
                    this.PointSeriesForMidProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMinPositiveProbability,
                            ChartData.DataPointSeriesMinNegativeProbability);
                    this.PointSeriesForMinProbability =
                        scale.GetRelativeProbabilityPointSeries(ChartData.DataPointSeriesMinPositiveProbability,
                            ChartData.DataPointSeriesMinNegativeProbability);
                    break;
                default:
                    break;
            }

            this.PointSeriesHistory = scale.GetRelativeHistoryPointSeries(ChartData.DataPointSeriesHistory);
        }   

        /// <summary>
        /// Maps the double-click point on CanvasInner to a date through the date overlay and to a
        /// price through the target-price overlay. Dates after ChartData.ToDate are ignored.
        /// </summary>
        private void ContentControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var clickPosition = e.GetPosition(CanvasInner);
            var xPosition = clickPosition.X;
            var yPosition = e.GetPosition(CanvasInner).Y;
            var evaluationDate = DateIndicatorControl.GetDateForXPositon(xPosition);
             
            
            var targetPrice = TargetPriceIndicatorsControl.GetPriceForYPositon(yPosition);

            var calcViewModel = this.DataContext as OptionsCalculatorAtpViewModel;

            if (ChartData == null || evaluationDate > ChartData.ToDate)
            {               
                return;
            }

            // The evaluation date is written first. The clicked price then replaces whichever
            // target is nearer: for example, with FirstTarget 100 and SecondTarget 120, a click at
            // 115 is 15 from the first and 5 from the second, so SecondTarget becomes 115. A
            // SecondTarget of 0 or less means only FirstTarget is set.
            if (calcViewModel != null)
            {
                calcViewModel.EvaluationDate = evaluationDate;
                if(calcViewModel.SecondTarget <= 0)
                {
                    calcViewModel.FirstTarget = targetPrice;
                }
                else if(targetPrice > calcViewModel.SecondTarget && targetPrice > calcViewModel.FirstTarget && (targetPrice-calcViewModel.SecondTarget < targetPrice - calcViewModel.FirstTarget))
                {
                    calcViewModel.SecondTarget = targetPrice;
                }
                else if(targetPrice > calcViewModel.SecondTarget && targetPrice > calcViewModel.FirstTarget && (targetPrice - calcViewModel.SecondTarget > targetPrice - calcViewModel.FirstTarget))
                {
                    calcViewModel.FirstTarget = targetPrice;
                }
                else if (targetPrice > calcViewModel.FirstTarget && targetPrice < calcViewModel.SecondTarget && (targetPrice-calcViewModel.FirstTarget > calcViewModel.SecondTarget-targetPrice))
                {
                    calcViewModel.SecondTarget = targetPrice;
                }
                else if (targetPrice > calcViewModel.FirstTarget && targetPrice < calcViewModel.SecondTarget && (targetPrice - calcViewModel.FirstTarget < calcViewModel.SecondTarget - targetPrice))
                {
                    calcViewModel.FirstTarget = targetPrice;
                }
                else if (targetPrice < calcViewModel.FirstTarget && targetPrice > calcViewModel.SecondTarget && (calcViewModel.FirstTarget-targetPrice > targetPrice - calcViewModel.SecondTarget))
                {
                    calcViewModel.SecondTarget = targetPrice;
                }
                else if (targetPrice < calcViewModel.FirstTarget && targetPrice > calcViewModel.SecondTarget && (calcViewModel.FirstTarget-targetPrice < targetPrice - calcViewModel.SecondTarget))
                {
                    calcViewModel.FirstTarget=targetPrice;
                }
                else if (targetPrice < calcViewModel.FirstTarget && targetPrice < calcViewModel.SecondTarget && (calcViewModel.FirstTarget - targetPrice > calcViewModel.SecondTarget - targetPrice))
                {
                    calcViewModel.SecondTarget=targetPrice;
                }
                else if (targetPrice < calcViewModel.FirstTarget && targetPrice < calcViewModel.SecondTarget && (calcViewModel.FirstTarget - targetPrice < calcViewModel.SecondTarget - targetPrice))       
                {
                    calcViewModel.FirstTarget = targetPrice;
                }
                // Runs even when no branch matched, for example when the click is exactly on a
                // target or exactly halfway between the two, in which case only the evaluation
                // date changed.
                calcViewModel.EvaluationDateChangeCommand.Execute();
            }
        }

        #region Draw Grid

        /// <summary>
        /// The old grid is removed before the new lines are added, so repeated resizes do not pile
        /// up elements.
        /// </summary>
        private void DrawGrid()
        {
            CleanGrid();
            DrawHorizontalGridlines();
            DrawVerticalGridlines();
        }

        #region Helper Methods
        
        /// <summary>
        /// Hides the design-time gridlines and removes each tracked element from whichever canvas
        /// holds it. Error text lives on CanvasOuter and grid elements on CanvasInner, so both
        /// canvases are checked.
        /// </summary>
        private void CleanGrid()
        {
            dummyGridlines.Visibility = Visibility.Collapsed;
            if (_manuallyAddedVisualControls != null)
            {
                foreach (var item in _manuallyAddedVisualControls)
                {
                    if (CanvasOuter.Children.Contains(item))
                    {
                        CanvasOuter.Children.Remove(item);
                    }

                    if (CanvasInner.Children.Contains(item))
                    {
                        CanvasInner.Children.Remove(item);
                    }
                }
                _manuallyAddedVisualControls.Clear();
            }
        }

        /// <summary>
        /// Needs both the view model and ChartData; without either, no horizontal lines are drawn.
        /// Lines are spaced evenly between an indent at the top and one at the bottom: a height of
        /// 300, an indent of 10 and 6 lines give a gap of 56 and positions 10, 66, …, 290.
        /// </summary>
        private void DrawHorizontalGridlines()
        {
            var calcViewModel = this.DataContext as OptionsCalculatorAtpViewModel;
            if (calcViewModel == null || ChartData == null)
            {
                return;
            }

            var indentLength = ChartHorizontalGridLineIndentLengthGet();
            var minPrice = ChartData.MinPrice;
            var maxPrice = ChartData.MaxPrice;
            var noOfHorizontalLines = GetNumberOfHorizontalLines();
            var newRowPositionGap = (_chartHeight - (indentLength * 2)) / (noOfHorizontalLines - 1);
            // The line count can be fractional, so the loop can run one step past the spaced
            // range. For example, a height of 400 gives 7.6 lines, a gap of 380 / 6.6 ≈ 57.6 and a
            // last position of about 413, which the height check below stops.
            for (var i = 0; i < noOfHorizontalLines; i++)
            {
                var newRowPosition = newRowPositionGap * i + indentLength;
                if (newRowPosition > _chartHeight)
                {
                    break;
                }

                var gridLine = new GridLine();
                gridLine.Width = _chartWidth;
                gridLine.Height = 1;
                Canvas.SetLeft(gridLine, 0);
                Canvas.SetTop(gridLine, newRowPosition);
                gridLine.UseLayoutRounding = false;

                TextBlock label = new TextBlock();
                if (label != null)
                {
                    var labelVisiblePosition = newRowPosition - _labelHeight / 2;
                    label.SetValue(Canvas.LeftProperty, _yAxisLabelPosition);
                    label.SetValue(Canvas.TopProperty, labelVisiblePosition);
                    label.Style =
                        Application.Current.Resources["PC_ChartYAxisLabelStyle"] as
                        Style;
                    label.SetValue(System.Windows.Controls.Panel.ZIndexProperty, 3);
                    label.SetValue(System.Windows.Controls.Panel.ZIndexProperty, 3);
                    // The label shows the price at this line's height, computed from the data's
                    // price range.
                    label.Text = CalculatePrice(newRowPosition, maxPrice, minPrice);
                }
                CanvasInner.Children.Add(gridLine);
                CanvasInner.Children.Add(label);

                _manuallyAddedVisualControls.Add(gridLine);
                _manuallyAddedVisualControls.Add(label);
            }
        }

        /// <summary>
        /// Places one vertical line per stepped month, at the first weekday of that month. The x
        /// scale comes from the span between today minus the history months and ChartData.ToDate,
        /// while the loop runs until seven months after today.
        /// </summary>
        private void DrawVerticalGridlines()
        {
            var calcViewModel = this.DataContext as OptionsCalculatorAtpViewModel;
            if (calcViewModel == null || ChartData == null)
            {
                return;
            }
            // Reading the period here also updates _historyMonths, which GetDaysInForDate and
            // GetMonthSpan use.
            var selectedDataPeriod = calcViewModel.SelectedHistoricalDataPeriod;
            _historyMonths = selectedDataPeriod.NumberOfMonths;

            var today = DateTime.Today;
            var fromDate = today.AddMonths(-_historyMonths);
            var toDate = GetEndDate();

            var totalDays = (toDate.Subtract(fromDate)).Days;
            // Pixels per day across the history-to-end span. A zero-day span divides by zero.
            var gridSpaceWidth = _chartWidth / totalDays;

            // Replaces the end date only for the loop bound; gridSpaceWidth has already been
            // computed from the data's end date.
            toDate = today.AddMonths(_futureMonths + 1);
           
            var dateLabelWidth = ChartDateLabelWidthGet();

            var rowHeight = _chartHeight;

            var iterationDate = fromDate;

            var tickOfFromDate = fromDate.Ticks;
            while (iterationDate < toDate)
            {
                var nextDate = new DateTime(iterationDate.Year, iterationDate.Month, 1);

                // Weekend month starts are moved to the following Monday.
                while (nextDate.DayOfWeek == DayOfWeek.Saturday || nextDate.DayOfWeek == DayOfWeek.Sunday)
                {
                    nextDate = nextDate.AddDays(1);
                }

                // A month start that falls before the window start is skipped. For example, when
                // the window opens mid-month, the first iteration draws nothing.
                if (nextDate.Ticks >= tickOfFromDate)
                {
                    var daysAfterStart = (nextDate.Subtract(fromDate)).Days;
                    // Rounded to one decimal place so that the line and its label share the same
                    // x.
                    var xPosition = Math.Round(daysAfterStart * gridSpaceWidth, 1);

                    var gridLine = new GridLine();
                    gridLine.Width = 1;
                    gridLine.Height = _chartHeight;
                    Canvas.SetLeft(gridLine, xPosition);
                    Canvas.SetTop(gridLine, 0.0);
                    gridLine.UseLayoutRounding = false;

                    TextBlock label = new TextBlock();
                    var labelIndent = dateLabelWidth / 2;
                    label.SetValue(Canvas.LeftProperty, xPosition - labelIndent);
                    label.SetValue(Canvas.TopProperty, rowHeight);
                    // The label is centred on the line. A label that would stick out past the left
                    // edge gets no text but is still added and styled.
                    if (xPosition > labelIndent)
                    {
                        label.Text = nextDate.ToString("MM/dd/yyyy");
                    }

                    label.Style =
                        Application.Current.Resources[
                            "PC_ChartXAxisLabelStyle"] as Style;
                    label.Width = dateLabelWidth;
                    CanvasInner.Children.Add(gridLine);
                    CanvasInner.Children.Add(label);

                    _manuallyAddedVisualControls.Add(gridLine);
                    _manuallyAddedVisualControls.Add(label);
                }

                // The step is recomputed on each pass and depends only on _historyMonths and
                // _chartWidth.
                var spanMonthCount = GetMonthSpan();

                iterationDate = iterationDate.AddMonths(spanMonthCount);
            }
        }

        /// <summary>
        /// Takes the table step for the history length. For steps above 1, it lowers the step by
        /// the spare room, counted as width / 200 minus 2. For 12 months (step 4): a width of 600
        /// gives a spare room of 1 and a step of 3; 1000 gives 3 and a step of 1; 1400 gives 5 and
        /// a step of 1; 300 gives -1 and a step of 5.
        /// </summary>
        private int GetMonthSpan()
        {
            var monthStep = _monthSpan[_historyMonths];
            if (monthStep > 1)
            {
                var spareSpace = (int)Math.Floor(_chartWidth / 200) - 2;
                if (spareSpace < monthStep)
                {
                    monthStep = monthStep - spareSpace;
                }
                else
                {
                    monthStep = 1;
                }
            }

            return monthStep;
        }

        /// <summary>
        /// Charts taller than 370 get one extra line per 50 pixels above 320. For example, 420
        /// gives 6 + 2 = 8 lines, and 400 gives 6 + 1.6 = 7.6.
        /// </summary>
        private double GetNumberOfHorizontalLines()
        {
            var noOfHorizontalLines = _noOfHorizontalLines;
            if (_chartHeight > 370 )
            {
                var extendedLabels = (_chartHeight - 320) / 50;
                noOfHorizontalLines = noOfHorizontalLines + extendedLabels;
            }

            return noOfHorizontalLines;
        }

        /// <summary>
        /// Falls back to _today when there is no data. _today is set only in ChartDataUpdated.
        /// </summary>
        private DateTime GetEndDate()
        {
            if (ChartData != null)
            {
                return ChartData.ToDate;
            }

            return this._today;
        }

        /// <summary>
        /// Turns a y position into a price by linear interpolation, with the bottom of the chart as
        /// minPrice and the top as maxPrice. For example, a height of 300, position 10, min 90 and
        /// max 110 give 290/300 × 20 + 90 ≈ 109.3333, shown as "109.33".
        /// </summary>
        private string CalculatePrice(double newPosition, double maxPrice, double minPrice)
        {
            var relativePosition = _chartHeight - newPosition; //positionBottom = _chartHeight - position
            var percentageOfChartHeight = relativePosition / _chartHeight;
            var priceForPosition = (percentageOfChartHeight * (maxPrice - minPrice)) + minPrice;
            priceForPosition = Math.Round(priceForPosition, 4);

            // The four-decimal result is clamped just inside the range. A price equal to the
            // minimum becomes min + 0.0001, and a price above the maximum becomes max - 0.0001, so
            // the label at position = height still reads "90.00" in the example.
            if (priceForPosition > maxPrice)
            {
                priceForPosition = Math.Round(maxPrice, 4) - 0.0001;
            }
            else if (priceForPosition <= minPrice)
            {
                priceForPosition = Math.Round(minPrice, 4) + 0.0001;
            }
            return string.Format("{0:N2}", priceForPosition);
        }

        /// <summary>
        /// Reads a double from the control's own Resources and returns it, with 0 as the initial
        /// value. The unboxing cast runs before the type test, so the key has to exist and hold a
        /// double, or the cast throws. The other margin and size getters below follow the same
        /// pattern.
        /// </summary>
        private double GridLinesToTopMarginHeigthGet()
        {
            double gridLinesToTopMargin = 0;
            if
                (((double)(Resources["PC_Y_TopToGridLinesMargin"])).GetType() == typeof(double))
            {
                gridLinesToTopMargin =
                    (double)(Resources["PC_Y_TopToGridLinesMargin"]);
            }

            return gridLinesToTopMargin;
        }

        private double GridLinesToBottomMarginHeigthGet()
        {
            double gridLinesToBottomMargin = 0;
            if
                (((double)(Resources["PC_Y_GridLinesToBottomMargin"])).GetType() == typeof(double))
            {
                gridLinesToBottomMargin =
                    (double)(Resources["PC_Y_GridLinesToBottomMargin"]);
            }

            return gridLinesToBottomMargin;
        }

        private double GridLinesToRightEndMarginWidthGet()
        {
            double gridLinesToRightEndMargin = 0;
            if
                (((double)(Resources["PC_X_GridLinesToRightEndMargin"])).GetType() == typeof(double))
            {
                gridLinesToRightEndMargin = (double)(Resources["PC_X_GridLinesToRightEndMargin"]);
            }

            return gridLinesToRightEndMargin;
        }

        private double GridLinesToLeftEndMarginWidthGet()
        {
            double gridLinesToLeftEndMargin = 0;
            if
                (((double)(Resources["PC_X_LeftStartToGridLinesMargin"])).GetType() == typeof(double))
            {
                gridLinesToLeftEndMargin = (double)(Resources["PC_X_LeftStartToGridLinesMargin"]);
            }

            return gridLinesToLeftEndMargin;
        }

        /// <summary>
        /// Gap between the right edge of the grid and the Y-axis price labels; it is added to
        /// _chartWidth to place them.
        /// </summary>
        private double GridLinesToYAxisLableMarginGet()
        {
            double gridLinesToYAxisLableMargin = 0;

            if
                (((double)(Resources["PC_X_GridLinesToYAxisLableMargin"])).GetType() == typeof(double))
            {
                gridLinesToYAxisLableMargin = (double)(Resources["PC_X_GridLinesToYAxisLableMargin"]);
            }

            return gridLinesToYAxisLableMargin;
        }

        /// <summary>
        /// Space left empty at the top and bottom before the first and last horizontal lines.
        /// </summary>
        private double ChartHorizontalGridLineIndentLengthGet()
        {
            double hHorizontalGridlineIndentLength = 0;

            if
                (((double)(Resources["PC_ChartHorizontalGridLineIndentLength"])).GetType() == typeof(double))
            {
                hHorizontalGridlineIndentLength = (double)(Resources["PC_ChartHorizontalGridLineIndentLength"]);
            }

            return hHorizontalGridlineIndentLength;
        }

        /// <summary>
        /// Fixed width given to each date label; half of it is the offset that centres the label on
        /// its line.
        /// </summary>
        private double ChartDateLabelWidthGet()
        {
            double chartDateLabelWidth = 0;

            if
                (((double)(Resources["PC_ChartDateLabelWidth"])).GetType() == typeof(double))
            {
                chartDateLabelWidth = (double)(Resources["PC_ChartDateLabelWidth"]);
            }

            return chartDateLabelWidth;
        }

        #endregion

        #endregion

        #endregion

    }

}
