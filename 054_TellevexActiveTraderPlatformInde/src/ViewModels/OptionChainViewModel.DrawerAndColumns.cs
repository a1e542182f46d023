using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels {

	/// <summary>
	/// OptionChainViewModel class is the viewmodel for Option Chain Module
	/// </summary>
	public partial class OptionChainViewModel : BaseQuoteViewModel, IOptionChainViewModel {
		#region Private Methods

		/// <summary>
		/// Updates the options offset based on if the current strategy supports offsets,
		/// and what offset are currently available.
		/// </summary>
		/// <param name="newOffsets">List of new offsets retrieved from the service request.</param>
		/// <param name="selectedOffset">Selected offset from the service in the service request.</param>
		private void UpdateOffsetFilter(List<double> newOffsets, double selectedOffset) {
			// Strategies without an offset never build or touch the offset menu, so OffsetFilters
			// can stay null for them.
			if (!CurrentStrategy.IsMLOStrategyWithOffset()) {
				return;
			}

			// The set of available offsets does not apply to all symbols therefore it might be different from data to data.
			// The first time around, we need to populate the index with all the offset values in the first set of data.

			if (this.OffsetFilters == null) {
				// The first result creates the menu from whatever offsets that data carries; later
				// results only replace it under the check below.
				this.CreateOffsetFilter(newOffsets, selectedOffset);
			}
			else if (!newOffsets.ContainsSameMembers(this.OffsetFilters.DisplayedOffsets) || (selectedOffset != this.OffsetFilters.SelectedOffset)) {
				this.OffsetFilters.SetOffset(newOffsets, selectedOffset);
			}

			this.RaisePropertyChanged("OverflowMenu");
		}

		/// <summary>
		/// This method will be called on every new Option Chain request result.
		/// Because we are repopulating the list, we need to clean up the latest one (just to reduce memory leak in changing strategies)
		/// </summary>
		/// <param name="selectedOffset">Currently selected offset value</param>
		private void CreateOffsetFilter(List<double> newOffsets, double selectedOffset) {
			// Clearing first drops the old menu before a new one is subscribed, so handlers from
			// an earlier strategy do not pile up.
			this.ClearOffsetFilter(); // performance improvement
			this.OffsetFilters = new OffsetFilterMenuItems(newOffsets, selectedOffset);
			// When undocked the root item is shown as a header.
			this.OffsetFilters.RootItem.IsHeader = !this.IsDocked;
			this.OffsetFilters.OffsetFilterChanged += this.OnOffsetFilterChanged;
			this.RaisePropertyChanged("OffsetFilters");
		}

		#endregion

		#region Initialization

		public void InitializeCommands()
		{
			this._expirationDatesChangedCommand = new RelayCommand<ExpirationData>(ExpirationDatesChanged);
			this._loadOptionChainCommand = new LoadOptionChainCommand(this);
			this._savePreferencesCommand = new SavePreferencesCommand(this);
			this._columnsReorderedCommand = new ColumnsReorderedCommand(this);
			this._columnResizedCommand = new ColumnResizedCommand(this);
			this._columnReorderingCommand = new ValidateColumnReorderingCommand(this);
			this._symbolGotFocusCommand = new TextBoxSelectAllCommand();
			this._symbolRestoreFocusCommand = new TextBoxFocusAndSelectAllCommand();
			this._gridViewSortingCommand = new GridSortingCommand(this);
			this._closeMenuCommand = new CloseMenuCommand(this);
			this._getPLDiagramCommand = new RelayCommand<bool>(this.RequestDrawerData);
			this._shiftFocusToControlCommand = new ShiftFocusToElementCommand();
			this._closeDrawerCommand = new RelayCommand<object>(this.CloseDrawer);
			this._selectItemCommand = new OptionChainSelectItemCommand(this);
			this._viewBidAnalyticsCommand = new RelayCommand<object>(this.ViewBidAnalytics);
			this._viewAskAnalyticsCommand = new RelayCommand<object>(this.ViewAskAnalytics);
			this._goCommand = new RelayCommand<string>((symbol) => this.SelectionSymbol = symbol);
			this._expandCollapseDateCommand = new RelayCommand<DateTime>(this.ExpandCollapseDate);
		}

		#endregion

		#region Private Methods - Display Columns

		/// <summary>
		/// Sets the Columns to be displayed in the grid as per the current strategy
		/// </summary>
		private void SetDisplayColumns() {
			List<String> tempDisplayColumns = new List<String>();

			if (IsDocked) {
				// Docked layouts come from fixed mappings and ignore column preferences; single
				// leg keys by strategy, multi leg by whether it is a single spread.
				this.DisplayColumns = IsSingleLeg ? _dockedSingleLegColumnMappings[_currentStrategy] : _dockedMultiLegColumnMappings[_currentStrategy.IsSingleSpreadOptionStrategy()];
				return;
			}

			// Strategy Independent
			if (_currentStrategy.IsSingleLegOptionStrategy()) {
				// Add the columns based on the Expanded Preference
				tempDisplayColumns.Add(_strikePriceColumnName);

				foreach (OptionChainColumnPreference column in _optionChainPreferences.PreferenceData.Columns) {
					// The strike column starts alone, so for non-spread strategies each primary
					// column is inserted just before strike and each secondary appended after it,
					// mirroring the preferences around the strike price. With columns A, B the
					// order becomes Primary.A, Primary.B, Strike, Secondary.A, Secondary.B.
					int strikePricePrefIndexInDisplayCol = tempDisplayColumns.IndexOf(_strikePriceColumnName);
					int columnIndexToAdd = _currentStrategy.IsSingleSpreadOptionStrategy() ? tempDisplayColumns.Count : strikePricePrefIndexInDisplayCol;

					tempDisplayColumns.Insert(columnIndexToAdd, String.Format("PrimaryOption.{0}", column.ColumnID));

					if (!_currentStrategy.IsSingleSpreadOptionStrategy()) {
						tempDisplayColumns.Add(String.Format("SecondaryOption.{0}", column.ColumnID));
					}
				}

				this.DisplayColumns = tempDisplayColumns;
				return;
			}

			bool onlyOnePrefix = _currentStrategy.IsSingleSpreadOptionStrategy();
			tempDisplayColumns.AddRange(_multiLegColumnMappings[onlyOnePrefix]);

			var prefSymbolColumn = _optionChainPreferences.PreferenceData.Columns.FirstOrDefault(col => col.ColumnID == "Symbol");

			// For multi leg strategies only the Symbol preference adds columns; other preferred
			// columns do not change the fixed mapping.
			if (prefSymbolColumn != null) {
				int strikePricePrefIndexInDisplayCol = tempDisplayColumns.IndexOf(_strikePriceColumnName);

				if (!onlyOnePrefix) {
					tempDisplayColumns.Insert(strikePricePrefIndexInDisplayCol, "PrimaryOption.Symbol");
					tempDisplayColumns.Add("SecondaryOption.Symbol");
				}
				else {
					tempDisplayColumns.Add("PrimaryOption.Symbol");
				}
			}

			this.DisplayColumns = tempDisplayColumns;
		}

		#endregion

		#region Streaming Requests

		/// <summary>
		/// Requests a stream for option leg quotes. Calls the provided callback.
		/// </summary>
		/// <param name="symbolList"> List of option leg symbols to be streamed </param>
		/// <param name="callback"> Callback to process the response </param>
		private void StartOptionLegQuoteStreaming(List<String> symbolList, Action<Response<QuoteRequest, QuoteResponse>> callback) {
			var quoteRequest = new QuoteRequest {
				SymbolList = symbolList,
				IsStreaming = true,
				Conflation = ConflationLevel.Level1,
				IsOptionChainRequest = true
			};

			// Add to streamingSymbolList for tracking
			this._streamingSymbolList.AddRange(symbolList);
			var request = new Request<QuoteRequest, QuoteResponse>(quoteRequest, callback);
			this.QuoteService.Subscribe(request);
		}

		#endregion

		#region PLDiagram

		/// <summary>
		/// Event handler for View Bid Analytics clicked
		/// </summary>
		/// <param name="parameter"></param>
		private void ViewBidAnalytics(object parameter) {
			RequestDrawerData(true);
		}

		/// <summary>
		/// Event handler for View Ask Analytics clicked
		/// </summary>
		/// <param name="parameter"></param>
		private void ViewAskAnalytics(object parameter) {
			RequestDrawerData(false);
		}

		/// <summary>
		/// Export command for exporting the grid feed
		/// </summary>
		public ICommand ExportCommand {
			get {
				return _exportCommand ?? (_exportCommand = new RelayCommand<ViewAction>((ViewAction action) => NeedViewAction = action));
			}
		}

		/// <summary>
		/// Handler to request data from server and display in the drawer
		/// </summary>
		/// <param name="isBid"></param>
		private void RequestDrawerData(bool isBid) {
			_drawerRequestIsBid = isBid;
			_drawerRequestIsCall = this.SelectedSide.IsCallSide;
			_drawerRequestBuyRatio = this.SelectedSide.GetBuyRatio(_drawerRequestIsBid);

			var plDiagramRequest = new PLChartDataRequest() {
				Contracts = this.SelectedSide.Legs.Select(leg => leg.Contract.TrimStart('-')).ToList(),
				BuyRatio = _drawerRequestBuyRatio,
				Strategy = _currentStrategy,
			};

			// A straddle request also carries the underlying symbol as its first contract.
			if (_currentStrategy == OptionStrategy.Straddle) {
				plDiagramRequest.Contracts.Insert(0, this.SelectionSymbol);
			}

			// Drawer title and time decay data are built from local state before the server call,
			// so the drawer can open at once while the chart loads.
			SetDrawerData(_selectedItem, _drawerRequestIsBid, _drawerRequestIsCall);
			CreateTimeDecayData(_selectedItem, _drawerRequestIsBid, _drawerRequestIsCall);
			IsPLDiagramDataLoading = true;
			// Clearing the chart data first keeps a previous selection's chart from showing while
			// the new one loads.
			PLDiagramAndGreeksData = null;

			var request = new Request<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>>(plDiagramRequest, PLChartDataReceived);
			request.Invoke(this.OptionChainService);

			IsDrawerOpen = true;
		}

		/// <summary>
		/// Callback for chart data request response
		/// </summary>
		/// <param name="response"></param>
		private void PLChartDataReceived(Response<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>> response) {
			PLDiagramAndGreeksData plDiagramAndGreeksData = response.Result.Response;
			// An empty response ends loading with no chart rather than leaving the spinner on.
			if (plDiagramAndGreeksData == null) {
				IsPLDiagramDataLoading = false;
				PLDiagramAndGreeksData = null;
				return;
			}

			// Copy over whatever we can
			plDiagramAndGreeksData.BidAskStrategy = this.DrawerData.BidAskStrategy;
			plDiagramAndGreeksData.CurrentStrategy = this._currentStrategy;
			plDiagramAndGreeksData.CallPut = _drawerRequestIsCall ? "Call" : "Put";
			//Copy necessary data to DataPoints before call InitializePlotPoint();
			plDiagramAndGreeksData.InitializePlotPoints();

			PLDiagramAndGreeksData = plDiagramAndGreeksData;

			// Data received, no longer loading
			IsPLDiagramDataLoading = false;
		}

		private void CreateTimeDecayData(BaseOptionChainItemData item, Boolean isBid, Boolean isCall) {
			if (this.IsSingleLeg) {
				CreateSingleLegTimeDecayData(item, isBid, isCall);
			}
			else {
				CreateMultiLegTimeDecayData(item, isBid, isCall);
			}
		}

		/// <summary>
		/// Populate data for time decay diagram for single legs
		/// </summary>
		/// <param name="item"></param>
		/// <param name="isBid"></param>
		/// <param name="isCall"></param>
		private void CreateSingleLegTimeDecayData(BaseOptionChainItemData item, bool isBid, bool isCall) {
			// Only rows at the same strike and not adjusted are compared, newest expiration first,
			// so the chart walks through expirations of one strike.
			List<BaseOptionChainItemData> ordered = _optionChain.Where(optionSpreads => optionSpreads.StrikePrice == item.StrikePrice && !optionSpreads.FirstLeg.IsAdjustedOption).OrderByDescending(p => p.ExpirationDate).ToList();
			DateTime selected = item.ExpirationDate;

			// If item is not in the filtered list (for example an adjusted option), IndexOf
			// returns -1, so end becomes 1 and the window starts at the first, latest-expiring
			// date.
			int currentDateIndex = ordered.IndexOf(item);

			// Let's figure out the take the 5 closest dates in order to display a graph:
			int end =currentDateIndex + 2;

			if (end >= ordered.Count)
				end = ordered.Count-1;

			int start = end - 4;

			if (start < 0)
				start = 0;

			string callPutText;
			string bidAskText;

			if (isBid)
				bidAskText = "Bid";
			else
				bidAskText = "Ask";

			if (isCall)
				callPutText = "Call";
			else
				callPutText = "Put";

			// The window is up to five dates centred on the selection: end is two past it, clamped
			// to the last index, and start is four before end, clamped to zero. With 10 dates and
			// the selection at index 8, end clamps to 9 and start becomes 5.
			if (start + 4 < ordered.Count) {
				// We're not cut off at our 5 range
				this.TimeDecayDiagramData = new TimeDecayDiagramData(ordered.GetRange(start, 5), this.Quote, callPutText, bidAskText, selected);
			}
			else {
				// We're cut off, we need to just take all the values
				this.TimeDecayDiagramData = new TimeDecayDiagramData(ordered.GetRange(start, ordered.Count), this.Quote, callPutText, bidAskText, selected);
			}
		}

		/// <summary>
		/// Populate data for multi legs time decay diagram.
		/// Also choose a timestamp to display as per the timestamp chosen in the row tooltip for multi legs
		/// </summary>
		/// <param name="item"></param>
		/// <param name="isBid"></param>
		/// <param name="isCall"></param>
		private void CreateMultiLegTimeDecayData(BaseOptionChainItemData item, Boolean isBid, Boolean isCall) {
			TimeDecayDiagramData timeDecayDiagramData = new TimeDecayDiagramData();
			List<DateTime> timestamps = new List<DateTime>();
			IEnumerable<OptionLeg> legs = isCall ? item.GetCallSide().Legs : item.GetPutSide().Legs;

			if (isBid) {
				timestamps = legs.Where(leg => leg.OptionQuote != null && leg.OptionQuote.BidTime.HasValue).Select(leg => leg.OptionQuote.BidTime.Value).ToList();
			}
			else {
				timestamps = legs.Where(leg => leg.OptionQuote != null && leg.OptionQuote.AskTime.HasValue).Select(leg => leg.OptionQuote.AskTime.Value).ToList();
			}

			// Max over nullable values returns null when no leg has a quote date, which falls
			// through to no timestamp.
			DateTime? quoteDate = legs.Where(leg => leg.OptionQuote != null && leg.OptionQuote.QuoteDate.HasValue).Max(leg => leg.OptionQuote.QuoteDate);
			timestamps.Sort();
			int legCount = timestamps.Count;

			// The latest bid or ask time among the legs is shown; without any, the drawer falls
			// back to the quote date alone, and with neither no timestamp is set.
			if (legCount > 0) {
				DateTime lastTimestamp = timestamps[legCount - 1];
				string time12Hr = lastTimestamp.ToString("h:mm tt 'ET' MM/dd/yyyy");
				timeDecayDiagramData.DrawerTimestamp = string.Concat("AS OF", " ", time12Hr);
			}
			else if (quoteDate.HasValue) {
				string dateFormat = quoteDate.Value.ToString("MM/dd/yyyy");
				timeDecayDiagramData.DrawerTimestamp = string.Concat("AS OF", " ", dateFormat);
			}

			this.TimeDecayDiagramData = timeDecayDiagramData;
		}

		/// <summary>
		/// Sets the Drawer data for the selected item
		/// </summary>
		/// <param name="currentSelectedItem"></param>
		/// <param name="isBid"></param>
		/// <param name="isCall"></param>
		private void SetDrawerData(BaseOptionChainItemData currentSelectedItem, bool isBid, bool isCall) {
			DrawerData = new global::Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.DrawerData();

			if (isBid) {
				DrawerData.BidAskStrategy = "Bid Profit/Loss Snapshot";
			}
			else {
				DrawerData.BidAskStrategy = "Ask Profit/Loss Snapshot";
			}

			StringBuilder drawerTitleBuilder = new StringBuilder();
			drawerTitleBuilder.Append(SymbolWithNoExchangeCode + " ");
			// The year is shown only for January expirations; dates shared by several legs appear
			// once, joined by a slash.
			IEnumerable<String> expirationDates = currentSelectedItem.OptionSide.Legs.Select(leg => leg.ExpirationDate.ToString(currentSelectedItem.ExpirationDate.Month != 1 ? "MMM dd" : "MMM dd yyyy")).Distinct();
			String expirationDate = string.Join("/", expirationDates);
			drawerTitleBuilder.AppendFormat("{0} ", expirationDate); // Format for Future Expiration Date goes in here
			drawerTitleBuilder.Append(currentSelectedItem.StrikePrice.Replace(" ", "") + " ");

			// Single spread multi leg strategies leave out Call or Put in the title.
			if (IsSingleLeg || !CurrentStrategy.IsSingleSpreadOptionStrategy()) // Single leg or multi leg double spread options
				drawerTitleBuilder.AppendFormat("{0} ", isCall ? "Call" : "Put");

			if (!IsSingleLeg) {
				drawerTitleBuilder.Append(currentSelectedItem.CurrentStrategy.GetStringValue());
			}

			DrawerData.DrawerTitle = drawerTitleBuilder.ToString();
			this.RaisePropertyChanged("DrawerData");

			// The previous chart's points and summary strings are emptied so stale values are not
			// shown under the new title.
			if (PLDiagramAndGreeksData != null) {
				//Reset previous data.
				PLDiagramAndGreeksData.DataPoints.Clear();
				PLDiagramAndGreeksData.MaxLossString = string.Empty;
				PLDiagramAndGreeksData.BreakEvenString = string.Empty;
				PLDiagramAndGreeksData.MaxProfitString = string.Empty;
			}
		}

		#endregion

		#region Strike Filter Menu

		private void SetStrikeFilterMenu(OptionStrategy newStrategy, OptionStrategy oldStrategy) {
			// The strike menu is rebuilt only when switching between single leg and multi leg
			// strategies.
			if (oldStrategy.IsMultiLegOptionStrategy() == newStrategy.IsMultiLegOptionStrategy())
				return;

			StrikeFilterMenuItem item;

			if (newStrategy.IsMultiLegOptionStrategy()) {
				StrikeFilters.DisplayMLOStrikeFilters();
				item = StrikeFilters.SelectedItem as StrikeFilterMenuItem;

				if (item != null) {
					// A missing From or To strike is passed on as zero, and the current selection
					// is reapplied so the grid matches the newly shown filter list.
					OnStrikeFilterChanged(StrikeFilters, new StrikeFilterChangedEventArgs(item.FilterType, item.FromStrike.HasValue ? item.FromStrike.Value : 0, item.ToStrike.HasValue ? item.ToStrike.Value : 0));
				}
			}
			else {
				StrikeFilters.DisplaySLOStrikeFilters();
				item = StrikeFilters.SelectedItem as StrikeFilterMenuItem;

				if (item != null) {
					OnStrikeFilterChanged(StrikeFilters, new StrikeFilterChangedEventArgs(item.FilterType, item.FromStrike.HasValue ? item.FromStrike.Value : 0, item.ToStrike.HasValue ? item.ToStrike.Value : 0));
				}
			}
		}

		#endregion

		#region Column Picker

		private void SetAddColumnList() {
			AddColumnNameList.Clear();
			var optColumns = OptionChainColumnNames.GetAllColumns();

			var prefColumnIds = from c in _optionChainPreferences.PreferenceData.Columns
				select c.ColumnID;
			foreach (var currentColumn in optColumns) {
				// Only columns not already in the preferences are offered for adding.
				if (prefColumnIds.Contains(currentColumn.ColumnID)) {
					continue;
				}
				AddColumnNameList.Add(currentColumn);
			}
		}
		#endregion
	}
}
