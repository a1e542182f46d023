using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.Extensions;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Extensions;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.WealthLab.Chart.UserControls
{
	public partial class Chart : UserControl, IChartHost
	{
		#region Non-Bindable Dependency Properties
		private void SetXAxisMarginRowHeight()
		{
			// The 24-pixel margin row is shown only when the margin is enabled and the style is
			// not point-and-figure.
			if (IsXAxisMarginVisible && !IsPnFChartStyle)
			{
				rdXAxisMargin.Height = new GridLength(24);
			}
			else
			{
				rdXAxisMargin.Height = new GridLength(0);
			}
		}


        private static void OnIsPriceLabelsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Chart chart = d as Chart;
            chart.ShowHidePriceLabels();
        }
		
		private static void OnEnableDataWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}
		private static void OnFundamentalToolTipsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		#endregion Non-Bindable Dependency Properties
		
		/// <summary>
		/// Records the latest timestamp and shifts the padding for an added bar. While the refresh
		/// timer runs, the redraw is left to the timer tick, which checks
		/// _streamingRegenerateRequested.
		/// </summary>
		public void StreamingRegenerate(bool newBarAdded, DateTime lastTimestamp)
		{
			_lastTimeStamp = lastTimestamp;
			_streamingRegenerateRequested = true;
			if(newBarAdded){
				_padSpaceBar ++;
				_padSpaceStartBar ++;
			}
			if( null != _streamingRefreshTimer && _streamingRefreshTimer.IsEnabled )
			{
				return;
			}
			StreamingRegenerate();
		}

		private void StartStreamingRefreshTimer()
		{
			if( null == _streamingRefreshTimer )
			{
				_streamingRefreshTimer = new DispatcherTimer();
			}
			
			// Sets the minimum gap between timer-driven streaming redraws.
			_streamingRefreshTimer.Interval = TimeSpan.FromMilliseconds(500);
			_streamingRefreshTimer.Tick += StopStreamingRefreshTimer;
			_streamingRefreshTimer.Start();
		}

		private void StopStreamingRefreshTimer(object sender, EventArgs e)
		{
			_streamingRefreshTimer.Stop();
			if(_streamingRegenerateRequested)
			{
				StreamingRegenerate();
			}
		}
		
		/// <summary>
		/// Comparison and external series get the tick before the staleness and symbol checks, so
		/// ticks for other symbols still reach them.
		/// </summary>
		public void ProcessStreamingTick(string symbol, Tellevex.WealthLab.Models.Bar bar)
		{

			if(null==this.Bars)
			{
				return;
			}
			
			DateTime tickTS = bar.TimeStamp;
				
			//Ignore ticks dated before the last row of the existing Bars object
			if(this.Bars.CountActual>0)
			{
				// Only the calendar date is compared, so an older tick on the same day as the last
				// bar still gets through.
				if( tickTS.Date < this.Bars.Date[this.Bars.CountActual-1].Date)
				{
					return;
				}
			}
			

											
			//Perform extended-hours processing
			if(!IsExtendedHoursVisible || !this.Bars.IsIntraday)
			{
				//Ignore capital market ticks included by non-capital market streaming sources
				//ie another capital markets data source
				if( tickTS.Hour >= 16) {
					return;
				}
				
				//Ignore pre-market ticks included by non-premarket streaming sources
				if( tickTS.Hour<9 ) {
					return;
				}
				if( tickTS.Hour == 9 && tickTS.Minute<30 ){
					return;
				}
			}
				
			ProcessStreamingTickForComparision( symbol, bar.Close);
			ProcessStreamingTickForExternal( symbol, bar.Close);
			
			
			//Ignore ticks that are older than the last data point recorded for the symbol
			if(tickTS < _lastTimeStamp) {
				return;
			}

			double volume = bar.Volume;
			
			if(this.Bars.SymbolInfo.SecurityType==SecurityType.FuturesContract)
			{
				// Futures volume is scaled down by 100 before any delta is computed.
				volume = volume/100;
			}
				
			//Tick does not belong to the streaming symbol.  May be an external/indicator symbol
			if(symbol != this.Bars.Symbol){
				return;
			}
			
			_lastTimeStamp = tickTS;
			
			// -1 marks that no tick has been seen yet. The first tick only sets the daily volume
			// baseline, so it adds no volume of its own.
			if( _totalDailyVolume == -1){
				_totalDailyVolume = volume;
			}
			
			bool createNewBar = false;

			// An empty series always starts a new bar. A set series with no _nextTimeStamp yet
			// only seeds it from this tick.
			if(this.Bars.Count == 0)
			{
				createNewBar = true;
				_nextTimeStamp = tickTS;
			}
			else if(_nextTimeStamp==DateTime.MinValue)
			{
				_nextTimeStamp = tickTS;
			}
			else if(this.Bars.IsIntraday)
			{
				// An intraday bar closes once a tick passes the end timestamp of the current bar.
				createNewBar = tickTS>_nextTimeStamp;
			}
			else 
			{
				//If the bars.Scale is daily, then add a bar if the tick occurs on a different day than the last bar
				if( this.Bars.Scale == BarScaleType.Daily )
				{
					DateTime lastTimestamp = this.Bars.Date[this.Bars.CountActual-1];
					createNewBar = tickTS.Date != lastTimestamp.Date;
					// For daily bars the end time is 16:00 on the tick's day.
					_nextTimeStamp = new DateTime( tickTS.Year, tickTS.Month, tickTS.Day, 16, 0,0);
				}
				else
				{
					createNewBar = tickTS.Date > _nextTimeStamp.Date;
				}
			}
			
			//Add a new bar
			if(createNewBar){
				
				// Read before Add so it still refers to the previous last bar.
				DateTime lastTimeStamp = this.Bars.Date.Count > 0 ? this.Bars.Date[this.Bars.Date.Count-1] : DateTime.MinValue;
				int prevCount = this.Bars.Count;
				this.Bars.SyntheticBars = 0;
				double rollingDailyVolume ;
				
				switch( this.Bars.Scale)
				{
					case BarScaleType.Daily:
						_nextTimeStamp= tickTS.Date;
						break;
					case BarScaleType.Weekly:
						_nextTimeStamp= tickTS.Date;
						// Weekly bars are stamped with the following Friday. For example, a
						// Wednesday tick gets a timestamp two days later.
						while( _nextTimeStamp.DayOfWeek != DayOfWeek.Friday )
						{
							_nextTimeStamp = _nextTimeStamp.AddDays(1.0);
						}
						break;
					case BarScaleType.Monthly:
						// Monthly bars are stamped with the first of the next month. For example,
						// 15 March becomes 1 April.
						_nextTimeStamp = new DateTime( _nextTimeStamp.Year, _nextTimeStamp.Month, 1);
						_nextTimeStamp = _nextTimeStamp.AddMonths(1);
						break;
					case BarScaleType.Intraday:
						// Steps by BarInterval until the end covers the tick. With end 10:05,
						// interval 5 and a tick at 10:12, the end goes to 10:10 and then to 10:15.
						while( tickTS>_nextTimeStamp )
						{
							_nextTimeStamp = _nextTimeStamp.AddMinutes(this.Bars.BarInterval);
						}
						break;
						
					default:
						_nextTimeStamp = _nextTimeStamp.AddYears(1);
						break;
				}

				// Tick volume is treated as a running daily total, so the new bar gets only the
				// difference from the last total. A drop in the total is clamped to 0 and becomes
				// the new baseline.
				rollingDailyVolume = volume - _totalDailyVolume;
				if(rollingDailyVolume<0)
				{
					rollingDailyVolume = 0;
				}
				_totalDailyVolume = volume;

				bool lockTaken = false;
				Bars lockedBars = null;

				try
				{
					
					//Obtain a lock prior to updating the indicators
					Monitor.Enter(lockedBars = this.Bars, ref lockTaken);

					//Add a new bar
					this.Bars.Add(_nextTimeStamp, bar.Open, bar.High, bar.Low, bar.Close, rollingDailyVolume);
				
					//Add synthetic bars, if required, to fill in the intervening time stamps between 
					//the last recorded bar and the one that was just added
					//for daily, weekly, monthly, quarterly and yearly they will not be created
					if( this.Bars.Scale == BarScaleType.Intraday)
					{
						while( (lastTimeStamp - this.Bars.Date[this.Bars.Date.Count-1].AddSeconds(-this.Bars.Date[this.Bars.Date.Count-1].Second)).TotalMinutes > 0)
						{
							this.Bars.SyntheticBars ++;
						}
					}
					else
					{
						this.Bars.SyntheticBars = this.Bars.Count - prevCount - 1;
					}
					
					// Comparison and external series are extended inside the same lock, so they
					// match the length of Bars before anything reads them.
					AddBarForComparision();
					AddBarForExternal();
					
				}
				finally
				{

					// Release lock if we took it
					if (lockTaken) Monitor.Exit(lockedBars);
					
				}
				
				
				_padSpaceBar ++;
				_padSpaceStartBar ++;

				// _regenerating keeps more than one dispatcher call from being queued while a
				// redraw is pending.
				if( !_regenerating)
				{
					_regenerating = true;
					Application.Current.Dispatcher.BeginInvoke( new Action( StreamingAddBar ));
				}
			}
			else
			{
				bool lockTaken = false;
				Bars lockedBars = null;

				try
				{
					
					Monitor.Enter(lockedBars = this.Bars, ref lockTaken);
					
					//Update the last bar
					int lastRealBar = this.Bars.Count-1-this.Bars.SyntheticBars;
					
					if(bar.Low < this.Bars.Low[lastRealBar])
					{
						this.Bars.Low[lastRealBar] = bar.Low;
					}
					
					if(bar.High > this.Bars.High[lastRealBar])
					{
						this.Bars.High[lastRealBar] = bar.High;
					}
					
					this.Bars.Close[lastRealBar] = bar.Close;
					
					DateTime lastBarDate = this.Bars.Date[lastRealBar];
					// Only the date part is moved to the tick's day; the bar keeps its hour,
					// minute and second.
					if( lastBarDate.Date != tickTS.Date)
					{
						DateTime barTs = this.Bars.Date[lastRealBar];
						this.Bars.Date[lastRealBar] = new DateTime( tickTS.Year, tickTS.Month, tickTS.Day, barTs.Hour, barTs.Minute, barTs.Second);
					}
					
					//Update any synthetic bars following lastRealBar
					for(int syntheticBar=this.Bars.Count-this.Bars.SyntheticBars; syntheticBar<this.Bars.Count; syntheticBar++)
					{
						this.Bars.Close[syntheticBar] = this.Bars.Close[lastRealBar];
						this.Bars.High[syntheticBar] = this.Bars.High[lastRealBar];
						this.Bars.Low[syntheticBar] = this.Bars.Low[lastRealBar];
					}
									

					//Update volume
					double delta = volume - _totalDailyVolume;
					if(delta > 0)
					{
						this.Bars.Volume[lastRealBar] = this.Bars.Volume[lastRealBar] + delta;
						_totalDailyVolume = volume;
					}
					
				}
				finally
				{

					// Release lock if we took it
					if (lockTaken) Monitor.Exit(lockedBars);
					
				}
				
				// Redraws happen at most once per 500 ms, and only if none is pending. Ticks in
				// between still update the data but do not redraw.
				if( DateTime.Now > _throttle && !_regenerating){
					_regenerating = true;
		    		_throttle = DateTime.Now.AddMilliseconds(500);
					Application.Current.Dispatcher.BeginInvoke( new Action( StreamingRegenerate ));
				}
				
			}

		}
		
		
		private void AddBarForExternal()
		{
			//Synchronize Data series with Bars, the external ones 
			var extIndicators = from item in Indicators.Descriptors
					where item.Helper is ExternalSymbolIndicatorHelperBase
						select item;
			foreach(var item in extIndicators)
			{
				DataSeries ds = item.Indicators[0];
				if(ds.Count < this.Bars.Count)
				{
					ds.DuplicateLast();
				}
			}
	
		}

		private void AddBarForComparision()
		{
			//Synchronize comparison to ensure they are the same length as the Bars
			foreach(var item in Indicators.ComparisonList)
			{
				DataSeries ds = item.Indicators[0];
				if(ds.Count < this.Bars.Count)
				{
					ds.DuplicateLast();
				}
			}
		}

		private void ProcessStreamingTickForExternal(string symbol, double tickValue)
		{
			try
			{
	
				var extIndicators = from item in Indicators.Descriptors
						where item.Helper is ExternalSymbolIndicatorHelperBase
							select item;
				
				foreach(var item in extIndicators)
				{
					DataSeries ds = item.Indicators[0];
					if( (item.Helper as ExternalSymbolIndicatorHelperBase).Symbol == symbol)
					{
						//Streaming Symbol Matches with External Indicator Symbol
						UpdateIndicatorValueForStreaming( symbol, tickValue, ds);
					}
				}
			}
			catch
			{}

		}

		private void ProcessStreamingTickForComparision(string symbol, double tickValue)
		{
			try
			{
				foreach(var item in Indicators.ComparisonList)
				{
					DataSeries ds = item.Indicators[0];
					if(ComparisonIndicatorHelperBase.GetSymbol(item) == symbol)
					{
						//Streaming Symbol Matches with Comparisoin Indicators
						UpdateIndicatorValueForStreaming( symbol, tickValue, ds );
					}
				}
			}
			catch{}
		}

		//Given a DataSeries, copy the ticker value to all slots forward of last bar
		private void UpdateIndicatorValueForStreaming(string symbol, double tickValue, DataSeries ds)
		{
			// An empty series is left as is. Otherwise the last slot and the synthetic slots after
			// it get the tick value.
			if(ds.Count > 0)
			{
				//Update the last bar and any synthetic bars following that bar
				for(int bar=ds.Count-1-this.Bars.SyntheticBars; bar<ds.Count; bar++)
				{
						ds[bar] = tickValue;
				}
			}			
		}


		//Regenerates all bar values and re-draws the chart.
		private void StreamingAddBar()
		{
			StreamingRegenerate();
			
			if(_streamingBarAdded!=null)
			{
				_streamingBarAdded(this, EventArgs.Empty);
			}
		}
		
		#region Dividend, Earning Split Glyphs
		private void RemoveFundamentalItemGlyphs(FundamentalItemType type)
		{
			if(ChartGlyphs != null) {
				var divGlyphs = ChartGlyphs.ChartGlyphs.Where(
					glyph => (glyph is FundamentalItemGlyph) && (((FundamentalItemGlyph)glyph).Data.Type == type)
				).ToList();
				ChartGlyphs.Remove(divGlyphs);
			}
		}
		private void RegenerateFundamentalItemGlyphs(FundamentalItemType type)
		{
			if(ChartGlyphs != null) {
				//remove existing
				RemoveFundamentalItemGlyphs(type);
				//generate new glyphs
				ChartGlyphs.AddRange(GenerateFundamentalItemGlyphs(type));
			}
		}
	
		private void RegenerateFundamentalItemGlyphs()
		{
			if(ChartGlyphs != null) {
				//remove existing
				ChartGlyphs.Clear<FundamentalItemGlyph>();
				//generate new glyphs
				if(ShowDividends){
					RegenerateFundamentalItemGlyphs(FundamentalItemType.Dividend);
				}
				if(ShowEarnings){
					RegenerateFundamentalItemGlyphs(FundamentalItemType.EarningRelease);
				}
				if(ShowSplits){
					RegenerateFundamentalItemGlyphs(FundamentalItemType.Split);
				}
			}
		}
		
		private List<ChartGlyph> GenerateFundamentalItemGlyphs(FundamentalItemType type)
		{
			var glyphs = new List<ChartGlyph>();
				
			if(this.Bars!=null)
			{
				var items = Bars.FundamentalItems.Where(item => item.Type == type).ToList();
				items.ForEach(
					item => glyphs.Add(new FundamentalItemGlyph(item){
						Location = new GlyphLocation(item.ExecutedDate, YCoordinateType.High){
							PreferredYOffset = -20
						}
					})
				);
			}
			return glyphs;
		}
		
		//Regenerate glyphs for divident, split, earnigs for PnF chart
		//Using a dictionary to collect a list of dividend items (DI) indexed by their box number and price.   
		//Only a DI that is unique to its box number and price is regenerated.
		private void RegenerateFundamentalItemGlyphsForPnFChart()
		{
			if(ChartGlyphs != null) {
				//remove existing
				ChartGlyphs.Clear<FundamentalItemGlyph>();
				
				//BoxPosition (index of pnfbar, Beginning price) keys are the same.  Values is a list of FundamentalItems
				Dictionary<BoxPosition, List<FundamentalItem>> dictionary = new Dictionary<BoxPosition, List<FundamentalItem>>(new BoxPosition.EqualityComparer());
				if(ShowDividends){
					BuildBoxPositionDictionaryForFundamentalItem(dictionary, FundamentalItemType.Dividend);
				}
				if(ShowEarnings){
					BuildBoxPositionDictionaryForFundamentalItem(dictionary, FundamentalItemType.EarningRelease);
				}
				if(ShowSplits){
					BuildBoxPositionDictionaryForFundamentalItem(dictionary, FundamentalItemType.Split);
				}
				
				//Iterate thru box position collection
				foreach(KeyValuePair<BoxPosition, List<FundamentalItem>> item in dictionary)
				{
					// A box that holds more than one fundamental item gets no glyph, so only items
					// alone in their box are drawn.
					if(item.Value.Count<=1){
						var fundamentalItem = item.Value[0];
						ChartGlyphs.Add(new FundamentalItemGlyph(fundamentalItem){
							Location = new GlyphLocation(item.Key.BoxIndex, item.Key.BoxPrice)
						});
					}
				}
			}	 
		}
		
		//Create a dictionary object that maps a generic list of FundamentalItems to a BoxPosition
		private void BuildBoxPositionDictionaryForFundamentalItem(Dictionary<BoxPosition, List<FundamentalItem>> dictionary, FundamentalItemType type)
		{
			//Gets a list of dividends from the Bars object
			List<FundamentalItem> list = GetFundamentalItemList(type);
			if(list==null){
				return;
			}
			
			//Populate dictionary
			foreach(var item in list)
			{
				// Items whose date maps to no PnF bar are skipped.
				int barIndex = this.PnFBars.IndexOf(item.ExecutedDate, false, true);
				if(barIndex >=0)
				{
					var pnfBar = PnFBars[barIndex];
					double boxPrice = GetBoxPrice(pnfBar, item);
						
					BoxPosition pos = new BoxPosition(){BoxIndex = barIndex, BoxPrice = boxPrice};
					if(dictionary.ContainsKey( pos))
					{
						dictionary[pos].Add(item);
					}
					else
					{
						var items = new List<FundamentalItem>();
						items.Add(item);
						dictionary.Add(pos, items);
					}
				}
			}
		}
		
		//Picks a Y price value within the boxes of the PnFBar for a fundamental item.
		//For each price bar, there could be one or more boxes where T occurs.
		private double GetBoxPrice(Tellevex.WealthLab.Models.PnFBar pnfBar, FundamentalItem fundamentalItem)
		{
			// Box count spanned by the bar. For example, high 110, low 100 and box size 2 give 5
			// boxes. Next(0, 5) then yields 0 to 4, placing the glyph from 110 down to 102. With 0
			// boxes the glyph sits at High.
			int boxes = Convert.ToInt32((pnfBar.High - pnfBar.Low) / _pnfBars.BoxSize);
			
			//We only need to generate a random integer
			var generator = new Random();
			
			//Start from the High and move the price down by boxsize * random number between 0 and boxes
			double boxPrice = pnfBar.High - (_pnfBars.BoxSize * generator.Next(0, boxes));
			
			return boxPrice;
		}
		
		//Gets a list of FundamentalItem given a type
		private List<FundamentalItem> GetFundamentalItemList(FundamentalItemType type)
		{
			if(this.Bars == null || this.Bars.FundamentalItems == null){
				return null;
			}
			
			return (from item in this.Bars.FundamentalItems
			        where item.Type == type
					select item).ToList();
		}
		#endregion Dividend, Earning Split Glyphs
		
		private void updateMode()
		{
			switch(Mode)
			{
			case ChartMode.Normal:
				Cursor = System.Windows.Input.Cursors.Arrow;
				break;
			case ChartMode.DragScroll:
				Cursor = System.Windows.Input.Cursors.SizeWE;
				break;
			case ChartMode.CrossHair:
				Cursor = System.Windows.Input.Cursors.Pen;
	
				// -1 means no crosshair is placed yet, so it starts at the centre of the control.
				if(_crossHairBar == -1)
				{
					UpdateCrossHairCursor(this.ActualWidth/2, this.ActualHeight/2);
					CreateCrossHairCursorElements();
				}
				RenderCrossHairCursor();
				
				break;
			case ChartMode.Zoom:
				_zooming = false;
				Cursor = System.Windows.Input.Cursors.None;
				cursorZoom.Visibility = Visibility.Visible;
				break;
			case ChartMode.Erase:
				cursorEraser.Visibility = Visibility.Visible;
				break;
			case ChartMode.DragHandle:
			case ChartMode.Draw:
				break;
			default:
				// Any mode added to ChartMode must be handled here, or switching to it throws.
				throw new ArgumentException("Unknown Mode: " + Mode);
			}

			//Hide/Show Cursors
			if(Mode != ChartMode.CrossHair)
			{
				HideCrossHairCursor();
			}

			if(Mode != ChartMode.Zoom)
			{
				HideZoomCursor();
				cursorZoom.Visibility = Visibility.Collapsed;
			}

			if(Mode != ChartMode.Erase)
			{
				cursorEraser.Visibility = Visibility.Collapsed;
			}

			// While padding is being changed, the resize cursor overrides the mode cursor, except
			// in Erase mode.
			if(_changingPadding && Mode != ChartMode.Erase){
				Cursor = System.Windows.Input.Cursors.SizeWE;
			}
			
			if (_modeChangedEvent != null)
				_modeChangedEvent(this, EventArgs.Empty);
		}
		

		private void StackChartGlyphs()
		{
			if(ChartGlyphs != null && Bars != null) {
				
				var glyphs = new List<ChartGlyph>(	
					this.ChartGlyphs.ChartGlyphs.Where(
						glyph => glyph.Location != null && (glyph.Location.X.Type == XCoordinateType.Bar ||
					       glyph.Location.X.Type == XCoordinateType.Date)));

				// Offsets are cleared first so glyphs that are no longer stacked return to their
				// preferred offset.
				glyphs.ForEach(glyph => glyph.Location.AdjustedYOffset = null);
				
				var groups = glyphs.GroupBy(glyph => ConvertToBar(glyph.Location.X)).Select(groupedGlyphs => groupedGlyphs).ToList();
				groups.ForEach(group => {
					// -1 means the glyph's date or type could not be mapped to a bar, so it is not
					// stacked.
					if(group.Key != -1) {
						List<ChartGlyph> sortedGlyphs = group.ToList();
						sortedGlyphs.Sort();
						
						List<ChartGlyph> sortedHighGlyphs = sortedGlyphs.Where(glyph => glyph.Location.Y.Type == YCoordinateType.High).ToList();
						List<ChartGlyph> sortedLowGlyphs = sortedGlyphs.Where(glyph => glyph.Location.Y.Type == YCoordinateType.Low).ToList();
						
						// Glyphs above the high stack upward, each shifted by the previous height
						// plus 2. With preferred offset -20 and heights of 16, the offsets are
						// -20, -38 and -56.
						if(sortedHighGlyphs.Count>1) {
							bool isFirst = true;
							double firstOffset = 0;
							
							foreach(var glyph in sortedHighGlyphs)
							{
								if(isFirst)
								{
									firstOffset = glyph.Location.PreferredYOffset;
									isFirst = false;
								}
								
								var size = glyph.DesiredSize;
								glyph.Location.AdjustedYOffset = firstOffset;
								firstOffset -= size.Height + 2;
							}
						}
						
						// Glyphs below the low stack downward from the first glyph's preferred
						// offset.
						if(sortedLowGlyphs.Count > 1) {
							bool isFirst = true;
							double firstOffset = 0;
							
							foreach(var glyph in sortedLowGlyphs)
							{
								if(isFirst)
								{
									firstOffset = glyph.Location.PreferredYOffset;
									isFirst = false;
								}
								
								var size = glyph.DesiredSize;
								glyph.Location.AdjustedYOffset = firstOffset;
								firstOffset += size.Height + 2;
							}
						}
					}
				});
			}
		}

		private int ConvertToBar(XCoordinate coord)
		{
			if(coord.Type == XCoordinateType.Bar) {
				return coord.Bar;
			}
			if(coord.Type == XCoordinateType.Date)
				return Bars.ConvertDateToBar(coord.Date);
			
			return -1;
		}

		List<WealthLab.Chart.Models.PriceVolumeDistribution> CreatePriceVolumeDistributionList( Bars bars, int startBar = 0, int endBar = -1 )
		{
			// endBar -1 means up to the last real bar. Any endBar at or past CountActual is
			// clamped to that bar as well.
			if(null == bars || startBar<0 || endBar<-1 || startBar >= bars.CountActual || endBar >= bars.Count)
			{
				return null;
			}
			if(null==_pricePane)
			{
				return null;
			}
			if(endBar==-1 || endBar >= bars.CountActual)
			{
				endBar = bars.CountActual-1;
			}
			if(endBar < startBar)
			{
				return null;
			}
			var barList = new List<WealthLab.Models.Bar>();
			for(int kk = startBar; kk <= endBar; kk++)
			{
				barList.Add(new WealthLab.Models.Bar(bars.Date[kk], bars.Open[kk], bars.Close[kk], bars.High[kk], bars.Low[kk], bars.Volume[kk]));
			}
			var pvdList = CreatePriceVolumeDistributionList(barList);
			CalculatePriceVolumeDistribuion(barList, pvdList);
			return pvdList;
		}

		List<WealthLab.Chart.Models.PriceVolumeDistribution> CreatePriceVolumeDistributionList( List<WealthLab.Models.Bar> bars )
		{
			var closeSeries = bars.Select( bar => bar.Close);
			double minClose = closeSeries.Min();
			double maxClose = closeSeries.Max();
			
			double nearestStartGridLine=0;
			double gridGap = _pricePane.GetGridLineIncrement(StartBar, EndBar, out nearestStartGridLine);
			// A zero grid increment falls back to a gap computed from the close range.
			if(gridGap == 0)
			{
				 gridGap = CalculatePriceRangeLenght(minClose, maxClose);
			}
			
			var rangeList = new List<WealthLab.Chart.Models.PriceVolumeDistribution>();
			// Ranges are centred on grid lines, half a gap either side. With grid line 100, gap
			// 10, min close 93 and max close 118, start moves to 85. The ranges are then 85-95,
			// 95-105, 105-115 and 115-125.
			double start = nearestStartGridLine - gridGap/2;
			while(start > minClose)
			{
				start -= gridGap;
			}
			while(start <= maxClose)
			{
				if(start+gridGap >= minClose){
					rangeList.Add( new WealthLab.Chart.Models.PriceVolumeDistribution(start, start + gridGap));
				}
				start += gridGap;
			}
			return rangeList;
		}
	}
}
