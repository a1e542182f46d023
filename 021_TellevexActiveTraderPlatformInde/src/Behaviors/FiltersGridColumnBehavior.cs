/*
 * Sets the width, visibility and order of the columns in a Telerik RadGridView of filter results,
 * driven by the view model in the grid's DataContext. When attached, it hooks the grid's Loaded
 * and Unloaded events. On Loaded it captures an IFiltersItemViewModel and, for the "Options" tab,
 * shows either the default columns of the selected secondary filter or the fields of the selected
 * custom scan. It then listens for SelectedSecondaryFilter changes to redo that choice. A second
 * Loaded handler applies fixed widths from a static table, with fallbacks. The field map and width
 * table are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    /// <summary>
    /// Attached to one RadGridView at a time; everything it does runs from the grid's Loaded and
    /// Unloaded events and from the view model's PropertyChanged event, so nothing happens until
    /// the grid loads.
    /// </summary>
    public class FiltersGridColumnBehavior:Behavior<RadGridView>
    {
        #region ----Private Variables----
        /// <summary>
        /// Holds AssociatedObject from OnAttached until OnDetaching. Handlers check it for null
        /// because it is cleared on detach.
        /// </summary>
        private RadGridView _filtersGrid;
        /// <summary>
        /// Read from the grid's DataContext in the Loaded handler only, so a DataContext swapped in
        /// after load is not seen until the next Loaded. It stays null when the DataContext does
        /// not implement IFiltersItemViewModel, and every handler that reads it first checks it for
        /// null, except OnViewModelPropertyChanged.
        /// </summary>
        private IFiltersItemViewModel _filterViewModel;
        /// <summary>
        /// Maps a custom-scan field ID (the FieldID of each ScanFieldList entry) to a ColumnInfo.
        /// From each ColumnInfo the code reads UniqueName to find a grid column, BindingProperty as
        /// a fallback match on the column's binding path, and Width for the Options tab. Static, so
        /// all instances share the one dictionary.
        /// </summary>
        private static Dictionary<string, ColumnInfo> _map;

        /// <summary>
        /// Fixed pixel widths keyed by column UniqueName. Lookups use the default case-sensitive
        /// string comparer, so a column named "symbol" would not get the 84 listed for "Symbol".
        /// Columns missing here are sized to their header, or on the Options tab may take a width
        /// from _map.
        /// </summary>
        private static Dictionary<string, double> _columnWidths = new Dictionary<string, double>()
        {
            {"Symbol",84},
            {"Option",154},
            {"Last",68},
            {"Chg",68},
            {"PercentChg",68},
            {"Bid",58},
            {"Ask",58},
            {"Volume",85},
            {"SortField",89},
            {"OptVolume",58},
            {"AvgOptVolume",78},
            {"PerAvgVolume",71},
            {"CallVolume",58},
            {"PutVolume",58},
            {"OpenInt",88},
            {"OptIntPerChg",103},
            {"AvgOpenInt",87},
            {"PerOpenInt",66},
            {"OTMCOnAsk",110},
            {"OTMCallPer",77},
            {"OTMPOnAsk",108},
            {"OTMPutPer",75},
            {"IVPerChg",66},
            {"NetDelta",74},
            {"IV30",53},
            {"IV30Chg",64},
            {"IV305dClose",91},
            {"IV30Inc",91},
            {"IV30Dec",94},
            {"IV301dClose",91},
            {"HV30",42},
            {"Spread",52},
            {"Month1",59},
            {"Month2",59},
            {"Earnings",78},
            {"Month3",59},
            {"Timestamp",135}            
        };

        #endregion

        #region Ctor
        /// <summary>
        /// Each construction calls PopulateFieldMap, which replaces the shared static map with a
        /// freshly built one of the same content. Instances already attached therefore read the new
        /// dictionary from then on.
        /// </summary>
        public FiltersGridColumnBehavior()
        {
            PopulateFieldMap();
        }
        #endregion

        #region ----Methods----
        /// <summary>
        /// Hooks are attached only when there is an associated grid. No column work is done here,
        /// because the grid's columns and DataContext are used only once Loaded fires.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Cached so that the event handlers and OnDetaching can still reach the grid and
            // unhook from it.
            _filtersGrid = AssociatedObject;
            
            if (_filtersGrid != null)
            {
                _filtersGrid.Unloaded += OnOptionFiltersGridUnLoaded;
                // The two Loaded handlers are added in this order, and a multicast event calls its
                // handlers in the order they were added. OnOptionFiltersGridLoaded therefore sets
                // _filterViewModel before ResetColumnWidths reads it for the "Options" check.
                // Swapping these two lines would make the first load size unlisted Options columns
                // only to their headers.
                _filtersGrid.Loaded += OnOptionFiltersGridLoaded;
                _filtersGrid.Loaded += ResetColumnWidths;
            }
        }

        /// <summary>
        /// Undoes OnAttached in reverse: it removes both Loaded handlers and the Unloaded handler,
        /// then the view-model subscription, and finally drops both references so the behavior no
        /// longer holds the grid or view model.
        /// </summary>
        protected override void OnDetaching()
        {
            if (_filtersGrid != null)
            {
                _filtersGrid.Loaded -= OnOptionFiltersGridLoaded;
                _filtersGrid.Loaded -= ResetColumnWidths;
                _filtersGrid.Unloaded -= OnOptionFiltersGridUnLoaded;
            }
            // Mirrors the condition under which OnOptionFiltersGridLoaded subscribes, namely a
            // view model whose Header is "Options". A view model on any other tab never had the
            // handler added.
            if (_filterViewModel != null && "Options".Equals(_filterViewModel.Header))
            {
                INotifyPropertyChanged viewModelWithPropertyChanged = _filterViewModel as INotifyPropertyChanged;
                if (viewModelWithPropertyChanged != null)
                {
                    viewModelWithPropertyChanged.PropertyChanged -= OnViewModelPropertyChanged;
                }
            }
            // Cleared after unsubscribing, because the unsubscribe above needs the reference.
            _filterViewModel = null;
            _filtersGrid = null;
            // Called last, so the base behavior still considers itself attached while the cleanup
            // above runs.
            base.OnDetaching();
        }

        /// <summary>
        /// Runs on every Loaded, after OnOptionFiltersGridLoaded. It reassigns every column's
        /// width, so a width the user dragged by hand is replaced each time the grid reloads.
        /// </summary>
        private void ResetColumnWidths(object sender, RoutedEventArgs e)
        {
            if (_filtersGrid != null)
            {
                GridViewColumnCollection columns = _filtersGrid.Columns;

                foreach (GridViewColumn column in columns)
                {
                    // A column whose UniqueName is in _columnWidths gets that fixed width. For
                    // example, "Timestamp" gets GridViewLength(135). Every other column is first
                    // set to fit its header.
                    column.Width = _columnWidths.ContainsKey(column.UniqueName)
                                       ? new GridViewLength(_columnWidths[column.UniqueName])
                                       : GridViewLength.SizeToHeader;
                    // Only on the Options tab, and only for columns with no fixed width, the
                    // header sizing just applied may be replaced by the width stored in the shared
                    // map.
                    if (_filterViewModel != null && "Options".Equals(_filterViewModel.Header) && !_columnWidths.ContainsKey(column.UniqueName))
                    {
                        // The map is keyed by field ID, not by UniqueName, so this scans every
                        // value in order and compares UniqueName exactly. The first match wins.
                        // When nothing matches, the column keeps the header sizing set above.
                        var newlyAddedColumn = _map.Values.FirstOrDefault(c => c.UniqueName == column.UniqueName);
                        
                        if (newlyAddedColumn != null)
                        {
                            column.Width = newlyAddedColumn.Width;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the field-ID to ColumnInfo table that UpdateCustomScansGridColumnsVisibility and
        /// ResetColumnWidths read. Dictionary.Add throws ArgumentException on a key already
        /// present, so a new entry needs a key not used elsewhere in this list, or the constructor
        /// will fail.
        /// </summary>
        private void PopulateFieldMap()
        {
            // A new dictionary is assigned before it is filled, replacing any earlier map as a
            // whole rather than adding to it.
            _map = new Dictionary<string, ColumnInfo>();
            _map.Add("52_week_high", new ColumnInfo("52WeekHigh", "52wk High", "DisplayQuoteData.Quote.YearHigh", 80, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("52_week_low", new ColumnInfo("52WeekLow", "52wk Low", "DisplayQuoteData.Quote.YearLow", 78, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("52_week_percentile", new ColumnInfo("52WeekPercentile", "52wk Percentile", "UnderlyingPricePercentile", 109, true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("average_call_oi",new ColumnInfo("averagecalloi","Avg Call Open Int","AverageCallOpenInterest",110,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("average_call_volume",new ColumnInfo("averagecallvolume","Avg Call Vol","AverageCallVolume",78,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("average_open_interest",new ColumnInfo("averageopeninterest","Avg Open Int","AverageOpenInterest",87,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("average_option_volume",new ColumnInfo("averageoptionvolume","Avg Option Vol","AverageOptionVolume",103,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("average_put_oi",new ColumnInfo("averageputoi","Avg Put Open Int","AveragePutOpenInterest",118,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("average_put_volume",new ColumnInfo("averageputvolume","Avg Put Vol","AverageOptionVolume",85,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("average_volume",new ColumnInfo("averagevolume","Avg Vol","AverageVolume",82,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("call_delta",new ColumnInfo("calldelta","Cumulative Call Delta","CumulativeCallDelta",141,true, FilterColumnFormatStyles.CommaAnd2DecimalPlaces));
            _map.Add("call_gamma",new ColumnInfo("callgamma","Cumulative Call Gamma","CumulativeCallGamma",155,true, FilterColumnFormatStyles.CommaAnd2DecimalPlaces));
            _map.Add("call_oi",new ColumnInfo("calloi","Call Open Int","CallOpenInterest",96,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("call_oi_1d_ago",new ColumnInfo("calloi1dago","Call Open Int 1d Ago","CallOpenInterestOneDayAgo",138,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("call_oi_1d_change_percent",new ColumnInfo("calloi1dchangepercent","Call Open Int 1d Chg %","CallOpenInterestOneDayChangePercent",154,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("call_premium",new ColumnInfo("callpremium","Call Premium","CallPremium",96,true, FilterColumnFormatStyles.CommaAnd2DecimalPlaces));
            _map.Add("call_put_ratio",new ColumnInfo("callputratio","Call Put Ratio","CallPutRatio",96,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("call_trade_count",new ColumnInfo("calltradecount","Call Trade Count","CallTradeCount",113,true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("call_vega",new ColumnInfo("callvega","Cumulative Call Vega","CumulativeCallVega",139,true, FilterColumnFormatStyles.CommaAnd2DecimalPlaces));
            _map.Add("call_volume",new ColumnInfo("callvolume","Call Vol","CallVolume",68,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("calls_between_bid_ask",new ColumnInfo("callsbetweenbidask","Calls Between Bid and Ask","CallsBetweenBidAndAskPrices",169,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("calls_on_ask",new ColumnInfo("callsonask","Calls on Ask","CallsOnAskPrice",90,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("calls_on_ask_percent",new ColumnInfo("callsonaskpercent","% Calls on Ask","PercentageOfCallsOnAskPrice",105,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("calls_on_bid",new ColumnInfo("callsonbid","Calls on Bid","CallsOnBidPrice",87,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("calls_on_bid_percent",new ColumnInfo("callsonbidpercent","% Calls on Bid","PercentageOfCallsBidPrice",102,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("close", new ColumnInfo("Close", "Close", "UnderlyingClosePrice", 68, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("company_name",new ColumnInfo("companyname","Company Name","CompanyName",160,false, FilterColumnFormatStyles.None));
            _map.Add("high", new ColumnInfo("High", "High", "DisplayQuoteData.Quote.DayHigh", 68, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv10",new ColumnInfo("Hv10","HV10","HV10Volatity",52,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv180", new ColumnInfo("Hv180", "HV180", "HV180Volatity", 60, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv180_vs_iv30", new ColumnInfo("hv180vsiv30", "HV180 vs. IV30", "HV180VsIV30VolumeDifference", 108, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv180_vs_iv60",new ColumnInfo("hv180vsiv60","HV180 vs. IV60","HV180VsIV60VolumeDifference",108,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv20", new ColumnInfo("Hv20", "HV20", "HV20Volatity", 52, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv30", new ColumnInfo("Hv30", "HV30", "HV30", 52, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv30_1d_close", new ColumnInfo("Hv301dClose", "HV30 1d Close", "HV30OneDayCloseVolatity", 103, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv30_3d_close", new ColumnInfo("Hv303dClose", "HV30 3d Close", "HV30ThreeDayCloseVolatity", 103, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv30_5d_close",new ColumnInfo("Hv305dclose","HV30 5d Close","HV30FiveDayCloseVolatity",103,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv30_percentile", new ColumnInfo("Hv30percentile", "HV30 Percentile", "HV30PercentileVolatity", 110, true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("hv360", new ColumnInfo("Hv360", "HV360", "HV360Volatity", 60, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv60", new ColumnInfo("hv60", "HV60", "HV60Volatity", 52, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv60_1d_close",new ColumnInfo("hv601dclose","HV60 1d Close","HV60OneDayCloseVolatity",103,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv60_3d_close", new ColumnInfo("hv603dclose", "HV60 3d Close", "HV60ThreeDayCloseVolatity", 103, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv60_5d_close", new ColumnInfo("hv605dclose", "HV60 5d Close", "HV60FiveDayCloseVolatity", 103, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv90", new ColumnInfo("hv90", "HV90", "HV90Volatity", 52, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv90_1d_close", new ColumnInfo("hv901dclose", "HV90 1d Close", "HV90OneDayCloseVolatity", 103, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv90_3d_close", new ColumnInfo("hv903dclose", "HV90 3d Close", "HV90ThreeDayCloseVolatity", 103, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("hv90_5d_close",new ColumnInfo("hv905dclose","HV90 5d Close","HV90FiveDayCloseVolatity",103,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("industry",new ColumnInfo("industry","Industry","DisplayQuoteData.Quote.Industry",160,false, FilterColumnFormatStyles.None));
            _map.Add("iv30", new ColumnInfo("iv30", "IV30", "IV30", 51, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_1d_close",new ColumnInfo("iv301dclose","IV30 1d Close","IV30OneDayClose",99,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_3d_close", new ColumnInfo("iv303dclose", "IV30 3d Close", "IV30ThreeDayCloseVolatity", 99, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_52_week_high",new ColumnInfo("iv3052weekhigh","IV30 52wk High","IV30FiftyTwoWeekHighVolatity",110,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_52_week_low",new ColumnInfo("iv3052weeklow","IV30 52wk Low","IV30FiftyTwoWeekLowVolatity",108,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_5d_change",new ColumnInfo("iv305dchange","IV30 5d Chg","IV30FiveDayChangeVolatity",91,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_5d_close", new ColumnInfo("iv305dclose", "IV30 5d Close", "IV30FiveDayClose", 100, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_change",new ColumnInfo("iv30change","IV30 Chg","IV30Change",73,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_open",new ColumnInfo("iv30open","IV30 Open","IV30OpenVolatity",81,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_percent_change", new ColumnInfo("iv30percentchange", "IV30 % Chg", "IV30PercentageChangeVolatity", 90, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_percentile", new ColumnInfo("iv30percentile", "IV30 Percentile", "IV30PercentileVolatity", 106, true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("iv30_vs_hv10",new ColumnInfo("iv30vshv10","IV30 vs. HV10","IV30VsHV10VolumeDifference", 101,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_vs_hv20", new ColumnInfo("iv30vshv20", "IV30 vs. HV20", "IV30VsHV20VolumeDifference", 101, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_vs_hv30", new ColumnInfo("iv30vshv30", "IV30 vs. HV30", "IV30VsHV30VolumeDifference", 101, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_vs_iv60", new ColumnInfo("iv30vsiv60", "IV30 vs. IV60", "IV30VsIV60VolumeDifference", 97, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv30_vs_iv90",new ColumnInfo("iv30vsiv90","IV30 vs. IV90","IV30VsIV90VolumeDifference", 97,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv360", new ColumnInfo("iv360", "IV360", "IV360Volatity", 55, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv360_vs_hv360",new ColumnInfo("iv360vshv360","IV360 vs. HV360","IV360VsHV60VolumeDifference",115,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv60", new ColumnInfo("iv60", "IV60", "IV60Volatity", 51, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv60_1d_close",new ColumnInfo("iv601dclose","IV60 1d Close","IV60OneDayCloseVolatity",100,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv60_5d_change",new ColumnInfo("iv605dchange","IV60 5d Chg","IV60FiveDayChangeVolatity",91,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv60_5d_close", new ColumnInfo("iv605dclose", "IV60 5d Close", "IV60FiveDayCloseVolatity", 100, true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("iv60_change", new ColumnInfo("iv60change", "IV60 Chg", "IV60ChangeVolatity", 73, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv60_percent_change",new ColumnInfo("iv60percentchange","IV60 % Chg","IV60PercentageChangeVolatity",90,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv60_percentile",new ColumnInfo("iv60percentile","IV60 Percentile","IV60PercentileVolatity",106,true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("iv60_vs_hv10",new ColumnInfo("iv60vshv10","IV60 vs. HV10","IV60VsHV10VolumeDifference",101,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv60_vs_hv20",new ColumnInfo("iv60vshv20","IV60 vs. HV20","IV60VsHV20VolumeDifference",101,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv60_vs_hv30",new ColumnInfo("iv60vshv30","IV60 vs. HV30","IV60VsHV30VolumeDifference",101,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv60_vs_hv60",new ColumnInfo("iv60vshv60","IV60 vs. HV60","IV60VsHV60VolumeDifference",101,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv60_vs_iv90",new ColumnInfo("iv60vsiv90","IV60 vs. IV90","IV60VsIV90VolumeDifference",97,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90", new ColumnInfo("iv90", "IV90", "IV90Volatity", 51, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90_1d_close",new ColumnInfo("iv901dclose","IV90 1d Close","IV90OneDayCloseVolatity",100,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90_3d_close",new ColumnInfo("iv903dclose","IV90 3d Close","IV90ThreeDayCloseVolatity",100,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90_5d_change",new ColumnInfo("iv905dchange","IV90 5d Chg","IV90FiveDayChangeVolatity",91,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90_5d_close", new ColumnInfo("iv905dclose", "IV90 5d Close", "IV90FiveDayCloseVolatity", 100, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90_change", new ColumnInfo("iv90change", "IV90 Chg", "IV90ChangeVolatity", 73, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90_percent_change", new ColumnInfo("iv90percentchange", "IV90 % Chg", "IV90PercentageChangeVolatity", 90, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90_percentile", new ColumnInfo("iv90percentile", "IV90 Percentile", "IV90PercentileVolatity", 106, true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("iv90_vs_hv10",new ColumnInfo("iv90vshv10","IV90 vs. HV10","IV90VsHV10VolumeDifference",101,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90_vs_hv20", new ColumnInfo("iv90vshv20", "IV90 vs. HV20", "IV90VsHV20VolumeDifference", 101, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90_vs_hv90", new ColumnInfo("iv90vshv90", "IV90 vs. HV90", "IV90VsHV30VolumeDifference", 101, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("last", new ColumnInfo("Last", "Last", "LastPrice", 68, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("last_change",new ColumnInfo("LastChange","Last Chg +/-","Change",93,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("low", new ColumnInfo("Low", "Low", "DisplayQuoteData.Quote.DayLow", 68, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("market_cap", new ColumnInfo("marketcap", "Market Capitalization", "MarketCapitalization", 138, true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("open", new ColumnInfo("Open", "Open", "UnderlyingOpenPrice", 68, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("option_volume", new ColumnInfo("optionvolume", "Option Vol", "OptionVolume", 79, true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("otm_calls_on_ask",new ColumnInfo("otmcallsonask","OTM Calls on Ask","OTMCallsTheAskPrice",118,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("otm_calls_on_bid",new ColumnInfo("otmcallsonbid","OTM Calls on Bid","OTMCallsTheBidPrice",115,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("otm_calls_on_bid_percent",new ColumnInfo("otmcallsonbidpercent","OTM Calls on Bid %","OTMCallsonBidPricePercent",131,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("otm_puts_on_ask",new ColumnInfo("otmputsonask","OTM Puts on Ask","OTMPutsOnTheAskPrice",115,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("otm_puts_on_ask_percent",new ColumnInfo("otmputsonaskpercent","OTM Puts on Ask %","OTMPutsontheAskPricePercent",131,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("otm_puts_on_bid_percent",new ColumnInfo("otmputsonbidpercent","OTM Puts on Bid %","OTMPutsonBidPricePercent",128,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("percent_average_volume",new ColumnInfo("percentaveragevolume","% Avg Vol","PercentAverageVolume",79,true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("percent_avg_call_volume",new ColumnInfo("percentavgcallvolume","% Avg Call Vol","PercentAverageVolume",103,true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("percent_avg_put_volume",new ColumnInfo("percentavgputvolume","% Avg Put Vol","PercentAverageVolume",101,true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("percent_change_from_close",new ColumnInfo("PercentChangeFromClose","% Chg from Close","DisplayQuoteData.Quote.ChangePercent",122,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("percent_change_from_open",new ColumnInfo("PercentChangeFromOpen","% Chg from Open","UnderlyingChangeFromOpenPercentage",122,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("price_gain_from_open",new ColumnInfo("PriceGainFromOpen","Price Gain from Open","UnderlyingPriceGainFromOpen",139,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("put_delta",new ColumnInfo("putdelta","Cumulative Put Delta","CumulativePutDelta",139,true, FilterColumnFormatStyles.CommaAnd2DecimalPlaces));
            _map.Add("put_oi",new ColumnInfo("putoi","Put Open Int","PutOpenInterest",93,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("put_oi_1d_ago",new ColumnInfo("putoi1dago","Put Open Int 1d Ago","PutOpenInterestOneDayAgo",135,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("put_oi_1d_change_percent",new ColumnInfo("putoi1dchangepercent","Put Open Int 1d Chg %","PutOpenInterestOneDayChangePercent",151,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("put_premium", new ColumnInfo("putpremium", "Put Premium", "PutPremium", 93, true, FilterColumnFormatStyles.CommaAnd2DecimalPlaces));
            _map.Add("put_trade_count",new ColumnInfo("puttradecount","Put Trade Count","PutTradeCount",111,true, FilterColumnFormatStyles.NoCommaNoDecimalPlaces));
            _map.Add("put_vega",new ColumnInfo("putvega","Cumulative Put Vega","CumulativePutVega",136,true, FilterColumnFormatStyles.CommaAnd2DecimalPlaces));
            _map.Add("put_volume_1d_ago",new ColumnInfo("putvolume1dago","Put Vol 1d Ago","PutVolumeOneDayAgo",103,true, FilterColumnFormatStyles.CommaAnd2DecimalPlaces));
            _map.Add("puts_between_bid_ask",new ColumnInfo("putsbetweenbidask","Puts Between Bid and Ask","PutsBetweentheBidandAskPrices",167,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("puts_on_ask",new ColumnInfo("putsonask","Puts at Ask","PutsAtTheAskPrice",84,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("puts_on_ask_percent",new ColumnInfo("putsonaskpercent","% Puts at Ask","PercentageofPutsAtTheAskPrice",100,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("puts_on_bid",new ColumnInfo("putsonbid","Puts at Bid","PutsAtTheBidPrice",82,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("puts_on_bid_percent",new ColumnInfo("putsonbidpercent","% Puts at Bid","PercentageofPutsAtTheBidPrice",97,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sector",new ColumnInfo("sector","Sector","DisplayQuoteData.Quote.Sector",100,false, FilterColumnFormatStyles.None));
            _map.Add("sigma1",new ColumnInfo("sigma1","Sigma 1","SigmaOneVolatity",68,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma1_change", new ColumnInfo("sigma1change", "Sigma 1 Chg", "SigmaOneChangeVolatity", 93, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma1_percent_change",new ColumnInfo("sigma1percentchange","Sigma 1 % Chg","SigmaOnePercentageChangeVolatity",108,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma1_sigma2_ratio",new ColumnInfo("sigma1sigma2ratio","Sigma 1 Sigma 2 Ratio","SigmaOneSigmaTwoRatioVolumeDifference",148,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma1_sigma3_ratio",new ColumnInfo("sigma1sigma3ratio","Sigma 1 Sigma 3 Ratio","SigmaOneSigmaThreeRatioVolumeDifference",148,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma1_vs_sigma2",new ColumnInfo("sigma1vssigma2","Sigma 1 vs. Sigma 2","SigmaOneVsSigmaTwoVolumeDifference",136,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma1_vs_sigma3", new ColumnInfo("sigma1vssigma3", "Sigma 1 vs. Sigma 3", "SigmaOneVsSigmaThreeVolumeDifference", 136, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma1_vs_sigma4", new ColumnInfo("sigma1vssigma4", "Sigma 1 vs. Sigma 4", "SigmaOneVsSigmaFourVolumeDifference", 136, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma2",new ColumnInfo("sigma2","Sigma 2","SigmaTwoVolatity",68,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma2_change", new ColumnInfo("sigma2change", "Sigma 2 Chg", "SigmaTwoChangeVolatity", 93, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma2_percent_change", new ColumnInfo("sigma2percentchange", "Sigma 2 % Chg", "SigmaTwoPercentageChangeVolatity", 108, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma2_sigma3_ratio", new ColumnInfo("sigma2sigma3ratio", "Sigma 2 Sigma 3 Ratio", "SigmaTwoSigmaThreeRatioVolumeDifference", 148, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma2_vs_sigma3", new ColumnInfo("sigma2vssigma3", "Sigma 2 vs. Sigma 3", "SigmaTwoVsSigmaThreeVolumeDifference", 136, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma2_vs_sigma4", new ColumnInfo("sigma2vssigma4", "Sigma 2 vs. Sigma 4", "SigmaTwoVsSigmaFourVolumeDifference", 136, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma3_change", new ColumnInfo("sigma3change", "Sigma 3 Chg", "SigmaThreeChangeVolatity", 93, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma5", new ColumnInfo("sigma5", "Sigma 5", "SigmaFiveVolatity", 68, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma6", new ColumnInfo("sigma6", "Sigma 6", "SigmaSixVolatity", 68, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma7", new ColumnInfo("sigma7", "Sigma 7", "SigmaSevenVolatity", 68, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma8", new ColumnInfo("sigma8", "Sigma 8", "SigmaEightVolatity", 68, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sum_call_volume_3d", new ColumnInfo("sumcallvolume3d", "Sum Call Vol 3d", "SumCallVolumeThreeDay", 109, true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("sum_put_volume_3d", new ColumnInfo("sumputvolume3d", "Sum Put Vol 3d", "SumPutVolumeThreeDay", 109, true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("sum_call_volume_5d", new ColumnInfo("sumcallvolume5d", "Sum Call Vol 5d", "SumCallVolumeFiveDay", 109, true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("sum_put_volume_5d", new ColumnInfo("sumputvolume5d", "Sum Put Vol 5d", "SumPutVolumeFiveDay", 109, true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("SumCallVolumeFiveDay", new ColumnInfo("SumCallVolumeFiveDay", "Sum Call Vol 5d", "SumPutVolumeThreeDay", 109, true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("total_oi",new ColumnInfo("totaloi","Total Open Int","TotalOpenInterest",101,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("total_oi_1d_ago",new ColumnInfo("totaloi1dago","Total Open Int 1d Ago","TotalOpenInterestOneDayAgo",143,true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("total_oi_1d_change_percent",new ColumnInfo("totaloi1dchangepercent","Total Open Int 1d Chg %","TotalOpenInterestOneDayChangePercent",159,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("underlying_symbol",new ColumnInfo("UnderlyingSymbol","Underlying Symbol","UnderlyingSymbol",126,false, FilterColumnFormatStyles.None));
            _map.Add("volume", new ColumnInfo("volume", "Volume", "Volume", 82, true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("vwap", new ColumnInfo("vwap", "VWAP", "DisplayQuoteData.Quote.VWAP", 61, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma3_percent_change",new ColumnInfo("sigma3percentchange","Sigma 3 % Chg","SigmaThreePercentageChangeVolatity",108,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("call_volume_1d_ago",new ColumnInfo("callvolume1dago","Call Vol 1d Ago","CallVolumeOneDayAgo",105,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("otm_puts_on_bid",new ColumnInfo("otmputsonbid","OTM Puts on Bid","OTMPutsontheBidPrices",113,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("put_gamma",new ColumnInfo("putgamma","Cumulative Put Gamma","CumulativePutGamma",153,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("iv90_vs_hv30",new ColumnInfo("iv90vshv30","IV90 vs. HV30","IV90VsHV30VolumeDifference", 101,true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("sigma4", new ColumnInfo("sigma4", "Sigma 4", "SigmaFourVolatity", 68, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("put_volume", new ColumnInfo("PutVolume", "Put Vol", "PutVolume", 68, true, FilterColumnFormatStyles.CommaAndNoDecimalPlaces));
            _map.Add("iv60_3d_close", new ColumnInfo("IV603DayClose", "IV60 3d Close", "IV60ThreeDayCloseVolatity", 100, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
            _map.Add("otm_calls_on_ask_percent", new ColumnInfo("OTMCallsontheAskPricePercent", "OTM Calls on Ask %", "OTMCallsTheAskPricePercent", 133, true, FilterColumnFormatStyles.NoComma2DecimalPlaces));
        }

        /// <summary>
        /// Entry point for the column choice. It runs only when the DataContext is an
        /// IFiltersItemViewModel whose Header is "Options" and that has a selected primary filter.
        /// Any other grid is left untouched here, apart from the widths set by ResetColumnWidths.
        /// </summary>
        private void OnOptionFiltersGridLoaded(object sender, RoutedEventArgs e)
        {
            // Stored in the field because OnViewModelPropertyChanged, the Unloaded handler,
            // OnDetaching and ResetColumnWidths all work with this same instance later.
            _filterViewModel = _filtersGrid.DataContext as IFiltersItemViewModel;
            if (_filterViewModel != null && _filterViewModel.SelectedPrimaryFilter != null && "Options".Equals(_filterViewModel.Header))
            {
                // A primary filter named "Custom" means the visible columns come from the user's
                // selected custom scan. Any other name means they come from the default list for
                // the selected secondary filter.
                if (!"Custom".Equals(_filterViewModel.SelectedPrimaryFilter.FilterName))
                {
                    UpdateGridColumnsVisibility();
                }
                else
                {
                    UpdateCustomScansGridColumnsVisibility();
                }
                // The subscription is made only after the initial column update and only on the
                // Options tab. Later SelectedSecondaryFilter changes then repeat the same choice
                // between the two update methods.
                INotifyPropertyChanged viewModelWithPropertyChanged = _filterViewModel as INotifyPropertyChanged;
                if (viewModelWithPropertyChanged != null)
                {
                    viewModelWithPropertyChanged.PropertyChanged += OnViewModelPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Removes the subscription made on Loaded, so each Loaded/Unloaded pair adds and removes
        /// one handler. Without this, a grid that unloads and reloads would react to each property
        /// change once per load.
        /// </summary>
        private void OnOptionFiltersGridUnLoaded(object sender, RoutedEventArgs e)
        {
            if (_filterViewModel != null)
            {
                INotifyPropertyChanged viewModelWithPropertyChanged = _filterViewModel as INotifyPropertyChanged;
                if (viewModelWithPropertyChanged != null)
                {
                    viewModelWithPropertyChanged.PropertyChanged -= OnViewModelPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Reacts only to the SelectedSecondaryFilter property. It rechecks the primary filter's
        /// name each time, so switching between Custom and non-Custom selections is picked up when
        /// the secondary filter changes.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("SelectedSecondaryFilter".Equals(e.PropertyName))
            {
                if (!"Custom".Equals(_filterViewModel.SelectedPrimaryFilter.FilterName))
                {
                    UpdateGridColumnsVisibility();
                }
                else
                {
                    UpdateCustomScansGridColumnsVisibility();
                }
            }
        }

        /// <summary>
        /// Shows exactly the fields of the selected custom scan. It first hides every column, then
        /// reveals one column per field it can match, placing it at the field's Order. If any of
        /// the secondary filter, custom scan or grid is missing, nothing changes. If ScanFieldList
        /// is null, every column stays hidden.
        /// </summary>
        private void UpdateCustomScansGridColumnsVisibility()
        {
            if (_filterViewModel != null && _filterViewModel.SelectedSecondaryFilter != null && _filterViewModel.SelectedCustomScan != null)
            {
                // Hiding everything first means a column belonging to a previously selected scan
                // does not stay visible when the new scan lacks it.
                foreach (var column in _filtersGrid.Columns)
                {
                    column.IsVisible = false;
                }
                // Shared across loop iterations, but TryParse overwrites it on every field. An
                // earlier field's order never carries over.
                int displayIndex = 0;
                if (_filterViewModel.SelectedCustomScan.ScanFieldList != null)
                {
                    foreach (var field in _filterViewModel.SelectedCustomScan.ScanFieldList)
                    {
                        // TryParse sets displayIndex to 0 when Order is null or not an integer.
                        // For example, "4" gives DisplayIndex 4, while "" or "x" gives 0, which
                        // moves that column to the front.
                        int.TryParse(field.Order, out displayIndex);
                        ColumnInfo columnInfo;
                        // Field IDs with no map entry are skipped silently, so the scan still
                        // shows its other known fields. The lookup is case-sensitive: "iv30" finds
                        // an entry but "IV30" does not.
                        if (_map.TryGetValue(field.FieldID, out columnInfo))
                        {
                            // The code treats a null from the name indexer as "no column with this
                            // UniqueName". In that case it falls back to matching on the column's
                            // binding path.
                            if (_filtersGrid.Columns[columnInfo.UniqueName] == null)
                            {
                                // Cast<GridViewDataColumn> throws InvalidCastException if the grid
                                // holds any column of another type. This path therefore requires
                                // every column to be a data column with a DataMemberBinding.
                                if (_filtersGrid.Columns.Cast<GridViewDataColumn>().Any(x => x.DataMemberBinding.Path.Path == columnInfo.BindingProperty))
                                {
                                    // Takes the first data column whose binding path equals the
                                    // entry's BindingProperty exactly. For example, an entry bound
                                    // to "IV30" finds a column bound to "IV30" even when that
                                    // column's UniqueName differs from the map's.
                                    GridViewDataColumn column =
                                        _filtersGrid.Columns.Cast<GridViewDataColumn>().FirstOrDefault(
                                            x => x.DataMemberBinding.Path.Path == columnInfo.BindingProperty);
                                    if (column != null)
                                    {
                                        var uniqueName = column.UniqueName;
                                        // The column is re-indexed by the found column's own
                                        // UniqueName rather than the map's, because the map's name
                                        // matched nothing in this grid.
                                        _filtersGrid.Columns[uniqueName].DisplayIndex = displayIndex;
                                        _filtersGrid.Columns[uniqueName].IsVisible = true;
                                    }
                                }
                            }
                            else
                            {
                                // Fields are applied in ScanFieldList order, so if two fields
                                // resolve to the same column, the later field's DisplayIndex is
                                // the one that stays.
                                _filtersGrid.Columns[columnInfo.UniqueName].DisplayIndex = displayIndex;
                                _filtersGrid.Columns[columnInfo.UniqueName].IsVisible = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the default columns for the selected secondary filter. It hides every column, then
        /// reveals each name that FilterHelper returns for the filter's FilterValue. Unlike the
        /// custom-scan path, it leaves DisplayIndex unchanged, so columns keep their existing
        /// order.
        /// </summary>
        private void UpdateGridColumnsVisibility()
        {
            // Does nothing on a grid with no columns yet, so visibility set before columns exist
            // is never half applied.
            if (_filtersGrid != null && _filtersGrid.Columns != null && _filtersGrid.Columns.Count > 0)
            {
                foreach (var column in _filtersGrid.Columns)
                {
                    column.IsVisible = false;
                }
                // A missing secondary filter, or a FilterValue that is empty or only whitespace,
                // leaves every column hidden.
                if (_filterViewModel.SelectedSecondaryFilter != null && !string.IsNullOrWhiteSpace(_filterViewModel.SelectedSecondaryFilter.FilterValue))
                {
                    // The returned names are matched against column UniqueName. Names with no such
                    // column come back null and are skipped, so the list may name columns this
                    // grid does not have.
                    foreach (var colName in FilterHelper.GetDefaultOptionFilterColumns(_filterViewModel.SelectedSecondaryFilter.FilterValue))
                    {
                        GridViewColumn column = _filtersGrid.Columns[colName];
                        if (column != null)
                            column.IsVisible = true;
                    }
                }
            }
        }

        #endregion
    }
}
