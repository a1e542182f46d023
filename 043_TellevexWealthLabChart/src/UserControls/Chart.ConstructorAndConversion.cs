using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Events;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Indicators;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Tellevex.WealthLab.Chart.UserControls
{
	public partial class Chart
	{
		#region private methods
		/// <summary>
		/// CalculatePriceVolumeDistribuion calculates the up and down volume for a certain price range
		/// </summary>
		/// <param name="bars">List of bars to be used</param>
		/// <param name="distributions">List of price volume distribution</param>
		private void CalculatePriceVolumeDistribuion(List<Tellevex.WealthLab.Models.Bar> bars, List<PriceVolumeDistribution> distributions)
		{
			// Tracks the largest single-bucket total (up plus down) so every distribution can be
			// scaled against the same peak when drawn.
			uint maxVolume = 0;
			bars.ForEach(bar =>
			{
				// Buckets are half-open [StartPrice, EndPrice); a close equal to the top bucket's
				// EndPrice, or outside all ranges, matches nothing and its volume is dropped.
				var priceVolumeDistribution = distributions.FirstOrDefault(dist => (dist.StartPrice <= bar.Close) && (bar.Close < dist.EndPrice));
				if (priceVolumeDistribution != null)
				{
					// A bar closing exactly at its open counts as down volume, not up.
					if (bar.Close > bar.Open)
					{
						// Volume is rounded to whole units before being added; the uint sum can
						// wrap on very large totals.
						priceVolumeDistribution.UpVolume += (uint)Math.Round(bar.Volume);
					}
					else
					{
						priceVolumeDistribution.DownVolume += (uint)Math.Round(bar.Volume);
					}

					// Only buckets that received a bar can raise the peak, and it is read after
					// this bar's volume was added.
					maxVolume = Math.Max(maxVolume, priceVolumeDistribution.Volume);
				}
			});
			// Every bucket gets the same peak, including empty ones, so bar lengths are comparable
			// across the whole pane. If no bar landed in any bucket the peak stays 0.
			distributions.ForEach(distribution => distribution.MaxVolume = maxVolume);
		}

		/// <summary>
		/// CalculatePriceRangeLenght calculates the price range of a certain volume distribution
		/// </summary>
		private double CalculatePriceRangeLenght(double minPrice, double maxPrice)
		{
			// Picks a bucket size by the order of magnitude of the visible price spread, e.g. min
			// 42.10 and max 57.90 give a spread of 15.80, which is over 10 and so uses 1.0 per
			// bucket. A spread of 10 exactly falls to the next tier and uses 0.5.
			double totalPriceRange = maxPrice - minPrice;
			double bucketSize;
			if (totalPriceRange > 10000)
				bucketSize = 1000;
			else if (totalPriceRange > 1000)
				bucketSize = 100;
			else if (totalPriceRange > 100)
				bucketSize = 10;
			else if (totalPriceRange > 10)
				bucketSize = 1;
			else if (totalPriceRange > 1)
				bucketSize = 0.5;
			else
				bucketSize = 0.25;

			return bucketSize;
		}
		private void RegeneratePriceVolumeDistributionGlyphs()
		{
			if (this.ChartGlyphs != null)
			{
				// Old distribution glyphs are always removed first, so turning the display off or
				// losing the bars leaves none behind.
				this.ChartGlyphs.Clear<PriceVolumeDistributionGlyph>();
				if (this.IsPriceVolumeDistributionVisible && this.Bars != null)
				{
					// Only the bars between StartBar and EndBar feed the distribution, so it
					// follows scrolling and zooming.
					List<PriceVolumeDistribution> pvDistributionList = this.CreatePriceVolumeDistributionList(this.Bars, this.StartBar, this.EndBar);
					if (pvDistributionList != null)
					{
						var items = new List<ChartGlyph>();
						pvDistributionList.ForEach(dist => items.Add(new PriceVolumeDistributionGlyph(dist)));
						this.ChartGlyphs.AddRange(items);
					}
				}
			}

		}

		private void OnTrackBallBarChanged(int oldValue, int newValue)
		{
			// Don't show a trackball for P&F charts
			if (IsPnFChartStyle)
				return;

			if (Bars != null)
			{
				// Clamps the trackball into [0, Count - 1]; assigning TrackBallBar here can
				// re-enter this handler with the clamped value.
				if (TrackBallBar >= Bars.Count)
					TrackBallBar = Bars.Count - 1;
				if ((TrackBallBar < 0) && (Bars.Count > 0))
					TrackBallBar = 0;
			}
			// With no bars, or an empty series, there is nothing to track.
			if (TrackBallBar < 0)
				return;

			if (Panes != null)
			{
				// Set the trackball for each pane
				foreach (ChartPane pane in Panes)
				{
					// Every pane draws its trackball before the date text and labels are updated
					// for the same bar.
					pane.RenderTrackBall(TrackBallBar);
				}
				// Update the date output
				UpdateDateText(TrackBallBar);
				// Save for future Regens, e.g. if contract changes while mouse is over chart
				_barMouseIsOver = TrackBallBar;
				foreach (ChartPane pane in Panes)
				{
					pane.UpdateIndicatorLabelValues(TrackBallBar);
				}
			}
		}

		/// <summary>
		/// Occurs when [user switches between individual chart styles].
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		private void OnChartStyleChanged(ChartStyle oldValue, ChartStyle newValue)
		{
			if (ChartStyle != null)
			{
				// Remove the plot from the old pane
				if (_pricePane != null)
					_pricePane.RemovePlot(_lastChartStyle);
				// Assign the new pane and create the new plot
				if (_pricePane != null)
				{
					// The style must know its pane before Plot is called on that pane.
					ChartStyle.Pane = _pricePane;
					_pricePane.Plot(ChartStyle);
				}
				// Kept so the next style change can remove this plot from the price pane.
				_lastChartStyle = ChartStyle; 
				// Regenerate chart
				this.Clear();
				if (IsPnFChartStyle)
				{
					// Blocks chart regeneration while the PnF bars are rebuilt, so GenerateChart
					// below runs once with complete data.
					_ignoreRegenerateChart = true;
					UpdatePnFBars();
					_ignoreRegenerateChart = false;
				}
				else
				{
					RegenerateFundamentalItemGlyphs();
				}
				SetXAxisMarginRowHeight();
				// Indicators are not drawn over PnF charts, since PnF columns do not line up with
				// the time-based bars.
				Indicators.SuppressDrawingIndicators = IsPnFChartStyle;
				this.GenerateChart();
			}
		}

		/// <summary>
		/// AddWaterMarkToPricePaneForPnF
		/// </summary>
		private void AddWaterMarkToPricePaneForPnF()
		{
			if (Panes != null && Panes.Count > 0)
			{
				if (this.IsWaterMarkVisible)
					Panes[0].AddWaterMark();
				this.GenerateLastPriceLine();
				// always issue a regen event
				this.GeneratedChart();
			}
		}

		/// <summary>
		/// Raises the GeneratedChart event. Clients can subscribe to this event to generate
		/// additional displays after the chart is generated
		/// </summary>
		private void GeneratedChart()
		{
			if (_chartRegeneratedEvent != null)
				_chartRegeneratedEvent(this, EventArgs.Empty);
			// A change in pane count since the last regeneration is reported as a removal; the
			// count is saved so this fires once per change.
			if (this.Panes.Count != this._paneCount)
			{
				this._paneCount = this.Panes.Count;
				if (_paneCountChangedEvent != null)
					_paneCountChangedEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Performs a fast regenerate of the chart for use during streaming.
		/// Does not save memory manager items and does not update other panels
		/// in the analysis tool. Also, resets the streaming refresh rate timer.
		/// </summary>
		private void StreamingRegenerate()
		{
			//Restore the timer that has been blocked by the regeneration
			if (Bars == null) 
				return;

			// Clearing the request flag and restarting the timer before regenerating lets the next
			// quote schedule a new refresh.
			_streamingRegenerateRequested = false;
			StartStreamingRefreshTimer();

			//Recalculate will only recalculate if the bar count changes.
			Indicators.RecalculateIndicators = true;
			Indicators.GenerateIndicators();
			UpdateScroll();
			GenerateChart();
			// Marks regeneration as finished so later requests are not ignored.
			_regenerating = false;
		}

		/// <summary>
		/// Updates the scroll.
		/// </summary>
		private void UpdateScroll()
		{
			if (scroll.Maximum != this.Bars.Count - 1)
			{
				// Checked before Maximum changes, because a new maximum would otherwise make the
				// view look scrolled away from the end.
				bool atEnd = (scroll.Value == scroll.Maximum);
				scroll.Maximum = Bars.Count - 1;
				// Extend scroll if it was at the end when streaming
				if (atEnd)
					scroll.Value = scroll.Maximum;
			}
		}
		#endregion private methods

		#region events

		#region chart indicators events
		public event EventHandler<IndicatorEventArgs> IndicatorAdded;
		public event EventHandler<IndicatorEventArgs> IndicatorRemoved;
		public event EventHandler<EventArgs> TooManyComparisonsAdded;

		public event EventHandler<ChartPaneIndicatorRemovedEventArgs> ChartPaneIndicatorRemovedEvent;
		#endregion

		#region chart volume events
		public event EventHandler<EventArgs> ChartVolumeDisplayChanged;

		internal void RaiseChartVolumeDisplayChanged(bool visible)
		{
			var handler = ChartVolumeDisplayChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		#endregion

		#endregion

		#region raising events methods
		internal void RaiseIndicatorRemoved(IndicatorDescriptor descriptor)
		{
			// A removed comparison indicator also raises ComparisonRemovedEvent with its symbol,
			// before the general IndicatorRemoved.
			if (descriptor.Helper is ComparisonIndicatorHelperBase)
				if (ComparisonRemovedEvent != null)
					ComparisonRemovedEvent(this, new SymbolEventArgs(ComparisonIndicatorHelperBase.GetSymbol(descriptor), false));

			var handler = IndicatorRemoved;
			if (handler != null)
				handler(this, new IndicatorEventArgs(descriptor, descriptor.Helper));
		}

		internal void RaiseIndicatorAdded(IndicatorDescriptor descriptor)
		{
			var handler = IndicatorAdded;
			if (handler != null)
				handler(this, new IndicatorEventArgs(descriptor, descriptor.Helper));
		}

		internal void OnComparisonAdded(string symbol)
		{
			if (ComparisonAddedEvent != null)
				ComparisonAddedEvent(this, new SymbolEventArgs(symbol, false));
		}

		internal void RaiseTooManyComparisons()
		{
			var handler = TooManyComparisonsAdded;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		
		public void RaiseChartPaneIndicatorRemoved(List<IndicatorDescriptor> removedIndicators)
		{
			var handler = ChartPaneIndicatorRemovedEvent;
			if (handler != null)
				handler(this, new ChartPaneIndicatorRemovedEventArgs(removedIndicators));
		}
		#endregion

		#region IChartHost methods
		public int ConvertXToBarForXAxis(double x)
		{
			// Positions left of the axis or beyond its width return -1 rather than a bar index.
			if (x < 0 || x > _xAxis.Width)
				return -1;
			return _xAxis.ConvertToBar(x);
		}

		public double ConvertDateToXForXAxis(DateTime dt)
		{
			// -1000 means the date cannot be placed: there are no bars, or PnF is active without
			// PnF bars.
			if (Bars == null || (IsPnFChartStyle && PnFBars == null))
				return -1000;
			return _xAxis.ConvertToX(dt);
		}

		public int ConvertXToBar(double x)
		{
			// Uses whichever axis fits the current style, so PnF charts map to PnF columns.
			IXAxis xAxis = XAxis;
			if (x < 0 || x > xAxis.Width)
				return -1;
			return xAxis.ConvertToBar(x);
		}

		public double ConvertBarToX(int bar)
		{
			IXAxis xAxis = XAxis;
			return xAxis.ConvertToX(bar);
		}

		double IChartHost.GetBarWidth(int bar)
		{
			IXAxis xAxis = XAxis;
			// Every bar has the same width here, so the bar index is not used.
			return xAxis.BarWidth;
		}

		Color IChartHost.BackgroundColor
		{
			get
			{
				// Only a solid brush has a single colour; gradient or image backgrounds report
				// Transparent.
				if (ChartBackground is SolidColorBrush)
				{
					var brush = ChartBackground as SolidColorBrush;
					return brush.Color;
				}
				else
					return Colors.Transparent;
			}
		}

		public Bars BaseBars
		{
			get
			{
				return Bars;
			}
		}
		#endregion

		#region coordinate conversion helper methods
        public int PnFStartBar { get; set; }

        public int PnFEndBar { get; set; }

        /// <summary>
        /// ConvertDateToX method
        /// </summary>
        public double ConvertDateToX(DateTime dt)
        {
            if (this.Bars == null || (IsPnFChartStyle && this.PnFBars == null))
                return -1000;

            return this.XAxis.ConvertToX(dt);
        }

        /// <summary>
        /// ConvertToX method
        /// public accessor for an XCoordinate converter
        /// </summary>
        public double ConvertToX(XCoordinate coord)
        {
            // A missing coordinate maps to -1, which is outside the plot area.
            if (coord == null)
                return -1;

            switch (coord.Type)
            {
                case XCoordinateType.Absolute:
                    return coord.X;
                case XCoordinateType.Bar:
                    return this.ConvertBarToX(coord.Bar, false);
                case XCoordinateType.Date:
                    return this.ConvertDateToX(coord.Date);
                default:
                    // An unknown coordinate type is a programming error, so it throws rather than
                    // guessing a position.
                    throw new InvalidOperationException();
            }
        }


		/// <summary>
		/// Convert a bar (index) to an x-coordinate. If the bar is not within the
		/// visible range, an x-coordinate will be extrapolated.
		/// </summary>
		/// <param name="bar">Index.</param>
		/// <param name="inVisibleRange">If true bar is within visible range.</param>
		/// <returns>X-coordinate corresponding to the bar or -1000 if it cannot be determined.</returns>
		/// <remarks>The x-coordinate is the middle of the bar.</remarks>
		private double ConvertBarToX(int bar, bool inVisibleRange)
		{
			// Can't tell, bar is invalid
			if (bar < 0 ||
				this.Bars == null ||
				bar >= this.Bars.Count)
				return -1000;
			// The public overload gives -1 for bars outside the visible range.
			double x = ConvertBarToX(bar);
			// If it's in the visible range, or ConvertBarToX could convert it OK, then just return it
			if (inVisibleRange || x != -1)
				return x;
			// OK, we need to extrapolate it 
			double width = 0;
			// Bars left of the view sit at minus the summed widths of the bars between them and
			// StartBar. E.g. with 8 pixel bars, a bar 3 before StartBar is at -24.
			if (bar < StartBar)
			{
				for (; bar < StartBar; bar++)
					width += ChartStyle.MeasureBar(bar);
				return -width;
			}
			else if (bar > EndBar)
			{
				// Bars right of the view extend past EndBar's x by the summed widths of the bars
				// in between.
				for (; bar > EndBar; bar--)
					width += ChartStyle.MeasureBar(bar);
				return ConvertBarToX(EndBar) + width;
			}
			// Can't tell
			return -1000;
		}

		/// <summary>
		/// Gets the right margin width based upon the right margin's current state.
		/// </summary>
		/// <returns>The current right margin width if it is currently visible and 0 otherwise.</returns>
		private double GetRightMarginActualWidthByVisibility()
		{
			return IsRightAxisMarginVisible ? RightMarginWidth : 0;
		}
		#endregion

		#region other public methods
		public void UpdatePnFBars()
		{
			// Stops on an empty series or an invalid visible range, which would otherwise index
			// out of range below.
			if (Bars == null || Bars.CountActual == 0 ||
				StartBar < 0 || StartBar > EndBar || EndBar >= Bars.Count)
				return;
			// EndBar may reach padding bars past the real data; PnF columns are built only from
			// actual bars.
			int endBarLocal = EndBar <= Bars.CountActual - 1 ? EndBar : Bars.CountActual - 1;

			// Update the PnF XAxis cache
			if (PnFReversalBoxes == 1)
				this._pnfXAxis.PnFBars = this._pnfBars = Tellevex.WealthLab.PnFBars.GenerateOneStepBackPnFBars(Tellevex.WealthLab.PnFBars.GeneratePnFBars(Bars, StartBar, endBarLocal, PnFBoxSize, PnFReversalBoxes, PriceField.Close));
			else
				this._pnfXAxis.PnFBars = this._pnfBars = Tellevex.WealthLab.PnFBars.GeneratePnFBars(Bars, StartBar, endBarLocal, PnFBoxSize, PnFReversalBoxes, PriceField.Close);
			PnFOffSet = 0;
			// Resetting the range to MinValue first makes the next SetMinMax apply even if the
			// dates did not change.
			this._pnfXAxis.SetMinMax(DateTime.MinValue, DateTime.MinValue);
			this._pnfXAxis.SetMinMax(Bars.Date[StartBar], Bars.Date[EndBar]);

			RegenerateFundamentalItemGlyphsForPnFChart();
		}

		private DateTime _throttle = DateTime.Now;
		private DateTime _lastTimeStamp = DateTime.MinValue;
		private readonly Dictionary<string, GridLength> _collapsedPaneMonikors = new Dictionary<string, GridLength>();
		private readonly TextBlock _tbkDummy = new TextBlock();
		private int _barMouseIsOver = -1;
		private int _crossHairBar = -1;
		private int _enforcedStartBar = -1;
		private double _lastLabelRightEdge = -1000;
		private DateTime _nextTimeStamp = DateTime.MinValue;
		/// <summary>
		/// Starts at 2 panes, so a first regeneration with another count raises
		/// _paneCountChangedEvent.
		/// </summary>
		private int _paneCount = 2;
		private double _totalDailyVolume = -1;
		private Tellevex.WealthLab.Chart.Models.XAxis _xAxis = new Tellevex.WealthLab.Chart.Models.XAxis();
		private Tellevex.WealthLab.Chart.Models.XAxisTickCalculator _xAxisTickCalculator = new Tellevex.WealthLab.Chart.Models.XAxisTickCalculator();
		private Tellevex.WealthLab.Chart.Models.PnFXAxis _pnfXAxis = new Tellevex.WealthLab.Chart.Models.PnFXAxis();
		private PnFVerticalLineCalculator _pnfVerticalLineCalculator = new PnFVerticalLineCalculator();
		private PnFXAxisLabelCalculator _pnfXAxisLabelCalculator = new PnFXAxisLabelCalculator();
		private int _enforcedPnFStartBar = -1;

		private void InitializePanes()
		{
			if (Panes != null)
				foreach (ChartPane pane in Panes)
					pane.Initialize();
		}
		#endregion

		#region constructor
		public Chart()
		{
			RoutedEventHandler loadedHandler = null;
			// Named handler so it can unsubscribe itself; this makes its setup run only once even
			// if the control is loaded again.
			loadedHandler = (sender, eventArg) =>
			{
				// remove the loaded event to field mult events if the control is removed and put back onto a document panel
				this.Loaded -= loadedHandler;

				// Setting the ZIndex=10 so that this canvas is always shown above all other layers of canvas
				Panel.SetZIndex(this.canvasTooltips, 10);
				
				// Set the DataContext for the grid to itself so it will show the HorizontalSplitter that is bound
				// to an element in this window. The HorizontalSplitter is in an extended area for which the binding
				// doesn't work.
				this.gridContainer.DataContext = (object)this;

				// Subscribe to event to in turn update mouse locations to tooltips when the Chart window
				// is resized.
				this.SizeChanged += new SizeChangedEventHandler(OnChartSizeChanged);
				// The size handlers are attached on load, after the template parts exist.
				this.gridContainer.SizeChanged += new SizeChangedEventHandler(OnGridContainerSizeChanged);
			};
			this.Loaded += loadedHandler;

			// Bind width of XAxes to chart plot area width so it'll be refreshed automatically upon changes
			// in that area, e.g. sizing & hiding panes with volume hidden, or toggling margin visibility.
			System.Windows.Data.BindingOperations.SetBinding(this._xAxis, Tellevex.WealthLab.Chart.Models.XAxis.WidthProperty,
				new System.Windows.Data.Binding()
				{
					Source = this,
					Mode = System.Windows.Data.BindingMode.OneWay,
					Path = new System.Windows.PropertyPath(PlotAreaWidthProperty)
				});
			// Both axes follow the plot area width, so switching to or from PnF needs no width
			// update.
			System.Windows.Data.BindingOperations.SetBinding(_pnfXAxis, Tellevex.WealthLab.Chart.Models.PnFXAxis.WidthProperty,
				new System.Windows.Data.Binding()
				{
					Source = this,
					Mode = System.Windows.Data.BindingMode.OneWay,
					Path = new System.Windows.PropertyPath(PlotAreaWidthProperty)
				});

			this.ChartGlyphs = new Tellevex.WealthLab.Chart.Models.ChartGlyphManager();
			this.Indicators = new Tellevex.WealthLab.Chart.Models.IndicatorManager(this);
			this.DrawingObjects = new Tellevex.WealthLab.Chart.Models.DrawingObjectManager(this);

			this.ModifyPnFChartSettingsCommand = new DelegateCommand(this.OnModifyPnFChartSettings);

			this.ShowingPnFModifyWindow = false;

			// Runs after the managers and command exist, so XAML bindings to them find values.
			InitializeComponent();
		}
		#endregion constructor

		#region public properties

		public int BarMouseIsOver
		{
			get { return _barMouseIsOver; }
		}
		public DateTime LastTimeStamp
		{
			get
			{
				DateTime dt;
				bool usingStreamedTime = false;
				// When the view reaches the last real bar, the streamed time is used if any.
				// Otherwise the date of the last shown bar is used.
				if (this.EndBar >= this.Bars.CountActual - 1)
				{
					if (this._lastTimeStamp != DateTime.MinValue)
					{
						usingStreamedTime = true;
						dt = _lastTimeStamp;
					}
					else
						dt = this.Bars.Date[this.Bars.CountActual - 1];
				}
				else
					dt = this.Bars.Date[this.EndBar];

				// Daily bar dates are moved to the 4 PM close; streamed times already hold the
				// real time.
				if (!this.Bars.IsIntraday && !usingStreamedTime)
					dt = dt.AddHours(16);		// Move to 4PM

				return dt;
			}
		}
		#endregion

		#region properties for private fields
		internal ChartPane VolumePane
		{
			get { return _volumePane; }
		}

		/// <value>The collapsed panes.</value>
		internal Dictionary<string, GridLength> CollapsedPanes
		{
			get { return _collapsedPaneMonikors; }
		}

		/// <summary>
		/// Gets the passable background brush.
		/// </summary>
		/// <value>The passable background brush.</value>
		public Brush PassableBackgroundBrush
		{
			get { return _labelOpen.SubItemFirstValue.Foreground; }
		}

		private ChartDrawingObjectHandle HandleMouseOver
		{
			get
			{
				return _handleOver;
			}
			set
			{
				// Hides the handles of the object under the mouse before, then shows the new
				// handle.
				if (this._handleOver != null)
					this._handleOver.DrawingObject.HandlesVisible = false;
				this._handleOver = value;
				if (this._handleOver != null)
					this._handleOver.IsVisible = true;
			}
		}

		/// <summary>
		/// Gets the XAxis.
		/// </summary>
		/// <value>The XAxis.</value>
		public IXAxis XAxis
		{
			get
			{
				if (this.IsPnFChartStyle)
					return _pnfXAxis;
				else
					return _xAxis;
			}
		}
		#endregion properties for private fields
		#region eventhandlers
		/// <summary>
		/// Overridden method Arrange.
		/// </summary>
		/// <param name="finalSize">Size containing of containing the dimensions of the chart.</param>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Updates only on a real size change, so dependents are not notified during every
			// arrange.
			if (ChartActualWidth != finalSize.Width || ChartActualHeight != finalSize.Height)
			{
				ChartActualWidth = finalSize.Width;
				ChartActualHeight = finalSize.Height;
			}
			return base.ArrangeOverride(finalSize);
		}

		/// <summary>
		/// Updates the stored chart width and height when the chart is resized.
		/// </summary>
		/// <param name="sender">The Chart whose size has changed.</param>
		/// <param name="e">Argument containing dimension information of the parent container.</param>
		private void OnChartSizeChanged(object sender, SizeChangedEventArgs e)
		{
			ChartActualWidth = e.NewSize.Width;
			ChartActualHeight = e.NewSize.Height;
		}

		internal List<DataSeries> GetPlottedIndicators()
		{
			var list = new List<DataSeries>();
			foreach (IndicatorDescriptor descriptor in Indicators.Descriptors)
				foreach (DataSeries series in descriptor.Indicators)
				{
					// Sets each series' full label from its helper name on every call.
					series.FullDescription = descriptor.Helper.FriendlyName + " - " + series.Description;
					list.Add(series);
				}
			return list;
		}

		#endregion

		#region event handling interface
		public event EventHandler<BarNumberEventArgs> MouseMoveBar;
		public event EventHandler<ScrollEventArgs> Scrolled;
		public event EventHandler<EventArgs> BarSpacingChanged;

		#endregion eventhandling interface
	}
}
