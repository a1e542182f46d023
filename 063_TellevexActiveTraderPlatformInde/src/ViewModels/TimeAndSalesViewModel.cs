/*
 * Drives a Time & Sales tool for one quoted symbol. The user's date and the exchange, price, hour
 * and size filters are checked by ValidateSelectedCriteria before anything is sent.
 * SubscribeTimeAndSales then builds a TimeAndSalesRequest and subscribes it through
 * TimeAndSalesService. Replies reach OnTimeAndSalesReceived, which applies them on the UI thread
 * only when their RequestId matches the latest request. Further pages are asked for by _viewId
 * through CallHistoricDataCommand, guarded by _isRequestInFlight. Applied filters are saved into
 * ToolLayoutProperties.ToolContext and restored from LocalContext[0] on first activation, so
 * TimeAndSalesFiltersData must exist (ActivatePane creates it) before most methods run.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Time and Sales ViewModel
    /// </summary>
    [Export(typeof(ITimeAndSalesViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TimeAndSalesViewModel : BaseQuoteViewModel, ITimeAndSalesViewModel
    {
        #region Fields

        /// <summary>
        /// Error text set on DisplaySymbol when the security kind is refused: funds in
        /// OnQuoteChanged, international symbols and indices in RequestQuote.
        /// </summary>
        private const string MFsNotSupported = "Mutual funds not supported";

        private const string InternationalsNotSupported = "Not international enabled";

        private const string IndicesNotSupported = "Indices not supported";

        /// <summary>
        /// Error text kept on FilterSelectedDate while its value is null; the setter sets and
        /// clears it.
        /// </summary>
        private const string InvalidDateErrMSG = "Enter a date";

        /// <summary>
        /// Change-event args are cached once per type and reused on every raise; each string must
        /// match its property name exactly or bound views will not refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs TimeAndSalesResponseDataChangedEventArgs = new PropertyChangedEventArgs("TimeAndSalesResponseData");

        private static readonly PropertyChangedEventArgs IsDataNotAvailableChangedEventArgs = new PropertyChangedEventArgs("IsDataNotAvailable");

        private static readonly PropertyChangedEventArgs IsWrongDateSelectionChangedEventArgs = new PropertyChangedEventArgs("IsWrongDateSelection");

        private static readonly PropertyChangedEventArgs IsErrorChangedEventArgs = new PropertyChangedEventArgs("IsError");

        private static readonly PropertyChangedEventArgs TrimmedTextPropertyChangedEventArgs = new PropertyChangedEventArgs("TrimmedText");

        private static readonly PropertyChangedEventArgs IsExpandedPropertyChangedEventArgs = new PropertyChangedEventArgs("IsExpanded");

        private static readonly PropertyChangedEventArgs FilterSelectedDateChangedEventArgs = new PropertyChangedEventArgs("FilterSelectedDate");

        private static readonly PropertyChangedEventArgs FilterSelectedDateSummaryChangedEventArgs = new PropertyChangedEventArgs("FilterSelectedDateSummary");

        private static readonly PropertyChangedEventArgs TimeAndSalesFiltersDataChangedEventArgs = new PropertyChangedEventArgs("TimeAndSalesFiltersData");

        private static readonly PropertyChangedEventArgs ScrollPageUpChangedEventArgs = new PropertyChangedEventArgs("ScrollPageUp");

        private static readonly PropertyChangedEventArgs ShowRefreshChangedEventArgs = new PropertyChangedEventArgs("ShowRefresh");

        private static readonly PropertyChangedEventArgs IsValidFilterCriteriaChangedEventArgs = new PropertyChangedEventArgs("IsValidFilterCriteria");

        private string _trimmedText;

        private bool _isExpanded;

        private ICommand _applyFilterCommand;

        private ICommand _clearFilterCommand;

        private ICommand _callHistoricDataCommand;

        private ICommand _exportCommand;

        /// <summary>
        /// Underlying Symbol Ask Bid command
        /// </summary>
        private ICommand _underlyingAskBidCommand;

        /// <summary>
        /// Made once per instance and sent with every request; it is also the only parameter of the
        /// next-page request, so the service can tell this view's data from other views'.
        /// </summary>
        private Guid _viewId;

        /// <summary>
        /// Raised by one before each subscription; OnTimeAndSalesReceived drops any reply whose
        /// RequestId differs from the stored request's, e.g. a late reply for 3 after request 4 was
        /// sent.
        /// </summary>
        private int _requestId;

        /// <summary>
        /// Null means no date is chosen; the setter then flags a validation error and
        /// SubscribeTimeAndSales cannot build a request.
        /// </summary>
        private DateTime? _filterSelectedDate;

        /// <summary>
        /// Copy of the date shown as the applied summary; only SetSummaryInfo sets it, after
        /// validation passes or on first activation.
        /// </summary>
        private DateTime? _filterSelectedDateSummary;

        /// <summary>
        /// The time and sales Request.
        /// </summary>
        private Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>> _timeAndSalesRequest;

        /// <summary>
        /// The is Request in flight.
        /// </summary>
        private bool _isRequestInFlight;

        private TimeAndSalesResponse _timeAndSalesResponseData;

        private bool _isDataNotAvailable;

        private bool _isWrongDateSelection;

        /// <summary>
        /// Created in ActivatePane when missing; ValidateSelectedCriteria, SetFilterData,
        /// ResetFilterData, SetToolContext and Deactivate dereference it without a null check.
        /// </summary>
        private TimeAndSalesFilters _timeAndSalesFilter;

        private bool _isError;

        /// <summary>
        /// The scroll page up.
        /// </summary>
        private bool _scrollPageUp;

        #endregion

        #region Constructor

        /// <summary>
        /// Imported properties are filled in after construction, so the constructor reads none of
        /// them and only sets plain state.
        /// </summary>
        [ImportingConstructor]
        public TimeAndSalesViewModel()
        {
            ToolsInUseName = "Time & Sales";
            // A new id for each instance, since the part is NonShared and each tool window has its
            // own view model.
            _viewId = Guid.NewGuid();
            IsReuseable = true;
        }

        #endregion

        /// <summary>
        /// Gets or sets the User configuration model.
        /// </summary>
        [Import]
        public Lazy<UserConfigurationModel> UserConfigurationModel { get; set; }

        /// <summary>
        /// Gets or sets the Session data.
        /// </summary>
        [Import]
        public Lazy<SessionModel> SessionData { get; set; }

        [Import]
        public Lazy<ILog> Logger { get; set; }

        /// <summary>
        /// Takes Subscribe and Unsubscribe for _timeAndSalesRequest and is passed to Invoke for
        /// next-page requests.
        /// </summary>
        [Import]
        public ITimeAndSalesServices TimeAndSalesService { get; set; }

        #region Properties

        public TimeAndSalesFilters TimeAndSalesFiltersData
        {
            get
            {
                return _timeAndSalesFilter;
            }

            set
            {
                // Assigned and raised with no equality check, so setting the same instance still
                // notifies.
                _timeAndSalesFilter = value;
                RaisePropertyChanged(TimeAndSalesFiltersDataChangedEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the time And Sales Response Data.
        /// </summary>
        public TimeAndSalesResponse TimeAndSalesResponseData
        {
            get
            {
                return _timeAndSalesResponseData;
            }

            set
            {
                _timeAndSalesResponseData = value;
                RaisePropertyChanged(TimeAndSalesResponseDataChangedEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the FilterSelectedDate.
        /// </summary>
        public DateTime? FilterSelectedDate
        {
            get
            {
                return _filterSelectedDate;
            }

            set
            {
                // Acts only on a real change; null sets the date error, any value clears it, and
                // ShowRefresh is raised too because it is computed from this date.
                if (_filterSelectedDate != value)
                {
                    _filterSelectedDate = value;
                    if (value == null)
                    {
                        SetError("FilterSelectedDate", InvalidDateErrMSG);
                    }
                    else
                    {
                        ClearError("FilterSelectedDate");
                    }

                    RaisePropertyChanged(FilterSelectedDateChangedEventArgs);
                    RaisePropertyChanged(ShowRefreshChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets the FilterSelectedDateSummary.
        /// </summary>
        public DateTime? FilterSelectedDateSummary
        {
            get
            {
                return _filterSelectedDateSummary;
            }

            set
            {
                if (_filterSelectedDateSummary != value)
                {
                    _filterSelectedDateSummary = value;
                    RaisePropertyChanged(FilterSelectedDateSummaryChangedEventArgs);
                }
            }
        }

        public bool IsValidFilterCriteria
        {
            get
            {
                // True when there are no filters, the symbol is not an option, or the user has
                // filtered options data; e.g. an option symbol without that entitlement gives
                // false. It has no setter, so RequestQuote raises its change by hand.
                return TimeAndSalesFiltersData == null ||
                       !TimeAndSalesFiltersData.IsOptionSymbolSelected ||
                       UserConfigurationModel.Value.IsFilteredOptionsDataAvailable;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is Data Not Available.
        /// </summary>
        public bool IsDataNotAvailable
        {
            get
            {
                return _isDataNotAvailable;
            }

            set
            {
                if (_isDataNotAvailable != value)
                {
                    _isDataNotAvailable = value;
                    RaisePropertyChanged(IsDataNotAvailableChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is wrong DateSelection.
        /// </summary>
        public bool IsWrongDateSelection
        {
            get
            {
                return _isWrongDateSelection;
            }

            set
            {
                if (_isWrongDateSelection != value)
                {
                    _isWrongDateSelection = value;
                    RaisePropertyChanged(IsWrongDateSelectionChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is IsError.
        /// </summary>
        public bool IsError
        {
            get
            {
                return _isError;
            }

            set
            {
                if (_isError != value)
                {
                    _isError = value;
                    RaisePropertyChanged(IsErrorChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets the TrimmedText.
        /// </summary>
        public string TrimmedText
        {
            get
            {
                return _trimmedText;
            }

            set
            {
                if (_trimmedText != value)
                {
                    _trimmedText = value;
                    RaisePropertyChanged(TrimmedTextPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsExpanded indicates if Time and Sales expander is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropertyChanged(IsExpandedPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets the scroll page up.
        /// </summary>
        public bool ScrollPageUp
        {
            get
            {
                return _scrollPageUp;
            }

            set
            {
                // Raised on every set, even with the same value, so a repeated true still reaches
                // the view; OnHistoricalTimeAndSalesReceived sets it when a page request fails.
                _scrollPageUp = value;
                RaisePropertyChanged(ScrollPageUpChangedEventArgs);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the refresh button should be shown
        /// </summary>
        public bool ShowRefresh
        {
            get
            {
                // Compares calendar days only: a selected date at 00:00 and a DratefenTime at
                // 15:30 on the same day give true; either being null gives false.
                return FilterSelectedDate != null && SessionData.Value.DratefenTime != null &&
                       FilterSelectedDate.Value.Date.Equals(SessionData.Value.DratefenTime.Value.Date);
            }
        }

        /// <summary>
        /// Gets the Apply Filter Command.
        /// </summary>
        public ICommand ApplyFilterCommand
        {
            get
            {
                // Created on first access and cached. Tool context is written only after
                // validation passes, then SubscribeTimeAndSales drops the old subscription and
                // sends the new one.
                return _applyFilterCommand ?? (_applyFilterCommand = new RelayCommand<object>(param =>
                {
                    if (ValidateSelectedCriteria())
                    {
                        SetToolContext();
                        SubscribeTimeAndSales();
                    }
                }));
            }
        }

        /// <summary>
        /// Gets the ClearFilterCommand.
        /// </summary>
        public ICommand ClearFilterCommand
        {
            get
            {
                // Resets every filter to its default and resubscribes if valid; SetToolContext is
                // not called, so the saved tool context keeps the previous filter values.
                return _clearFilterCommand ?? (_clearFilterCommand = new RelayCommand<object>(param =>
                {
                    ResetFilterData();
                    if (ValidateSelectedCriteria())
                    {
                        SubscribeTimeAndSales();
                    }
                }));
            }
        }

        /// <summary>
        /// Gets the CallHistoricDataCommand.
        /// </summary>
        public ICommand CallHistoricDataCommand
        {
            get
            {
                return _callHistoricDataCommand ?? (_callHistoricDataCommand =
                    new RelayCommand<object>(param =>
                        {
                            // Paging is allowed only when no page request is pending, a response
                            // is loaded and its ItemStatus is not Completed (unchanged since the load); _isRequestInFlight is
                            // cleared only in OnHistoricalTimeAndSalesReceived.
                            if (!_isRequestInFlight && TimeAndSalesResponseData != null && TimeAndSalesResponseData.ItemStatus != TimeAndSalesCacheItemStatus.Completed)
                            {
                                // Set before the call, so even a callback that runs inside Invoke
                                // clears the flag after it has been set rather than before.
                                _isRequestInFlight = true;
                                GetNextTimeAndSalesData();
                            }
                        }));
            }
        }

        /// <summary>
        /// Gets the ExportCommand.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                // Only hands the view's action to NeedViewAction; no export work happens in this
                // class.
                return _exportCommand ?? (_exportCommand = new RelayCommand<ViewAction>(action =>
                {
                    NeedViewAction = action;
                }));
            }
        }

        public ICommand UnderlyingAskBidCommand
        {
            get
            {
                // The bool picks the bid or the ask launch command; ContextViewModel.ClearContext
                // runs before either one executes.
                return _underlyingAskBidCommand ?? (_underlyingAskBidCommand = new RelayCommand<bool>(isBid =>
                {
                    ContextViewModel.ClearContext();
                    if (isBid)
                    {
                        LaunchTradeFromBidCommand.Execute(null);
                    }
                    else
                    {
                        LaunchTradeFromAskCommand.Execute(null);
                    }
                }));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Order matters: the old subscription and its data are dropped first, status flags reset,
        /// _requestId raised, then the request is built from the current filters and subscribed.
        /// OnQuoteChanged passes false because it has already unsubscribed.
        /// </summary>
        private void SubscribeTimeAndSales(bool doUnsubscribe = true)
        {
            if (doUnsubscribe)
            {
                UnSubscribeTimeAndSales();
            }

            IsDataNotAvailable = false;
            IsWrongDateSelection = false;
            IsError = false;
            // Raised before the request is built, so the request and the later comparison in
            // OnTimeAndSalesReceived both use the new number.
            _requestId++;
            IsBusy = true;
            try
            {
                // StartTime and EndTime are the selected day at midnight plus the filter's
                // TimeSpans, e.g. SelectedStartTime 09:30 and SelectedEndTime 16:00 give 09:30 to
                // 16:00 on that day.
                var request = new TimeAndSalesRequest
                {
                    Symbol = Quote.Security.Symbol,
                    ViewId = _viewId,
                    RequestId = _requestId,
                    StartTime = FilterSelectedDate.Value.Date.Add(TimeAndSalesFiltersData.SelectedStartTime),
                    EndTime = FilterSelectedDate.Value.Date.Add(TimeAndSalesFiltersData.SelectedEndTime),
                    Exchange = TimeAndSalesFiltersData.FilterExchangeSelectedType.FilterValue,
                    LowPrice = TimeAndSalesFiltersData.LowPrice,
                    HighPrice = TimeAndSalesFiltersData.HighPrice,
                    LowSize = TimeAndSalesFiltersData.LowSize,
                    HighSize = TimeAndSalesFiltersData.HighSize
                };

                // Stored before Subscribe, so the reply check in OnTimeAndSalesReceived and a
                // later Unsubscribe use this same instance.
                _timeAndSalesRequest = new Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>>(
                    request, OnTimeAndSalesReceived);
                TimeAndSalesService.Subscribe(_timeAndSalesRequest);
            }
            catch (Exception ex)
            {
                // Any exception while building or subscribing is logged and not rethrown; the
                // raised _requestId stays used.
                Logger.Value.Error(MethodInfo.GetCurrentMethod(), "Error on Creating Time And Sales Request", ex);
            }
        }

        /// <summary>
        /// Call UnSubscribe service by timeAndSalesRequest.
        /// </summary>
        private void UnSubscribeTimeAndSales()
        {
            // Clears the busy state, empties and drops the shown data, then unsubscribes the
            // stored request; the request field is kept.
            IsBusy = false;
            if (TimeAndSalesResponseData != null)
            {
                // Items is emptied in place before the reference is dropped, so anything still
                // holding that collection sees it empty.
                TimeAndSalesResponseData.Items.Clear();
                TimeAndSalesResponseData = null;
            }

            if (_timeAndSalesRequest != null)
            {
                TimeAndSalesService.Unsubscribe(_timeAndSalesRequest);
            }
        }

        /// <summary>
        /// Gets the next time and sales data.
        /// </summary>
        private void GetNextTimeAndSalesData()
        {
            // Carries only _viewId; its bool reply goes to OnHistoricalTimeAndSalesReceived, which
            // clears _isRequestInFlight.
            var nextPageRequest =
           new Request<Guid, ResponseWrapper<bool>>(_viewId, OnHistoricalTimeAndSalesReceived);
            nextPageRequest.Invoke(TimeAndSalesService);
        }

        /// <summary>
        /// Returns true only when a valid quote and a date exist, the date is in range and the
        /// filters validate. On success it also updates the summary; on an out-of-range date it
        /// sets IsWrongDateSelection, which is only reset by SubscribeTimeAndSales or Deactivate.
        /// </summary>
        public bool ValidateSelectedCriteria()
        {
            var validationPassed = true;
            if (Quote == null || !Quote.IsValidQuote || FilterSelectedDate == null)
            {
                validationPassed = false;
            }

            // The lower bound subtracts 30 days from the full DratefenTime, time included: with
            // DratefenTime at 15:30 on day D, day D-30 at 00:00 is earlier and is rejected, so
            // D-29 is the earliest day accepted. The upper bound is D itself.
            if (SessionData.Value.DratefenTime != null && FilterSelectedDate != null &&
                FilterSelectedDate != null &&
                (FilterSelectedDate.Value.Date < SessionData.Value.DratefenTime.Value.AddDays(-30) ||
                 FilterSelectedDate.Value.Date > SessionData.Value.DratefenTime.Value.Date))
            {
                IsWrongDateSelection = true;
                validationPassed = false;
            }

            // Runs even when the checks above failed, so filter errors are reported along with the
            // date errors.
            var filterValidationPassed = TimeAndSalesFiltersData.ValidateFilter();
            if (filterValidationPassed && validationPassed)
            {
                // The summary changes only when everything passes, so it keeps showing the last
                // criteria that were accepted.
                SetSummaryInfo();
                validationPassed = true;
            }
            else
            {
                validationPassed = false;
            }

            return validationPassed;
        }

        /// <summary>
        /// Restores the filters from the keys SetToolContext writes into LocalContext[0]; a missing
        /// key falls back to the session date or the first item of each list. A saved name with no
        /// match leaves the selection null, and the bounds restored for each operator match the
        /// ones SetToolContext saves.
        /// </summary>
        private void SetFilterData()
        {
            IsExpanded = true;
            if (LocalContext[0]["SelectedFilterDate"] != null)
            {
                // The stored value is the string SetToolContext made with
                // FilterSelectedDate.ToString(), and Convert.ToDateTime parses it back.
                FilterSelectedDate = Convert.ToDateTime(LocalContext[0]["SelectedFilterDate"]);
            }
            else
            {
                FilterSelectedDate = SessionData.Value.DratefenTime.Value.Date;
            }

            if (LocalContext[0]["SelectedFilterExchange"] != null)
            {
                TimeAndSalesFiltersData.FilterExchangeSelectedType =
                   TimeAndSalesFiltersData.FilterExchangeTypeItems.FirstOrDefault(
                       a => a.FilterName.Equals(LocalContext[0]["SelectedFilterExchange"]));
            }
            else
            {
                TimeAndSalesFiltersData.FilterExchangeSelectedType =
                   TimeAndSalesFiltersData.FilterExchangeTypeItems.FirstOrDefault();
            }

            if (LocalContext[0]["SelectedFilterPrice"] != null)
            {
                TimeAndSalesFiltersData.FilterPriceSelectedType =
                  TimeAndSalesFiltersData.FilterPriceTypeItems.FirstOrDefault(
                      a => a.FilterName.Equals(LocalContext[0]["SelectedFilterPrice"]));
                // "Between" restores both price bounds and "Equal" only the lower one; any other
                // value, or a null selection, leaves the price text unchanged.
                switch (TimeAndSalesFiltersData.FilterPriceSelectedType?.FilterValue)
                {
                    case "Between":
                        TimeAndSalesFiltersData.FilterPriceFrom =
                            Convert.ToString(LocalContext[0]["SelectedFromPrice"]);
                        TimeAndSalesFiltersData.FilterPriceTo = Convert.ToString(LocalContext[0]["SelectedToPrice"]);
                        break;
                    case "Equal":
                        TimeAndSalesFiltersData.FilterPriceFrom =
                            Convert.ToString(LocalContext[0]["SelectedFromPrice"]);
                        break;
                }
            }
            else
            {
                TimeAndSalesFiltersData.FilterPriceSelectedType =
                   TimeAndSalesFiltersData.FilterPriceTypeItems.FirstOrDefault();
            }

            if (LocalContext[0]["SelectedFilterHour"] != null)
            {
                TimeAndSalesFiltersData.FilterHourSelectedType =
                    TimeAndSalesFiltersData.HourFiltersList.FirstOrDefault(
                        a => a.FilterName.Equals(LocalContext[0]["SelectedFilterHour"]));
                // "EarlierThan" and "LaterThan" both keep their single time in FilterHourFrom.
                switch (TimeAndSalesFiltersData.FilterHourSelectedType?.FilterValue)
                {
                    case "Between":
                        TimeAndSalesFiltersData.FilterHourFrom = Convert.ToString(LocalContext[0]["SelectedFromHour"]);
                        TimeAndSalesFiltersData.FilterHourTo = Convert.ToString(LocalContext[0]["SelectedToHour"]);
                        break;
                    case "EarlierThan":
                        TimeAndSalesFiltersData.FilterHourFrom = Convert.ToString(LocalContext[0]["SelectedFromHour"]);
                        break;
                    case "LaterThan":
                        TimeAndSalesFiltersData.FilterHourFrom = Convert.ToString(LocalContext[0]["SelectedFromHour"]);
                        break;
                }
            }
            else
            {
                TimeAndSalesFiltersData.FilterHourSelectedType =
                    TimeAndSalesFiltersData.HourFiltersList.FirstOrDefault();
            }

            if (LocalContext[0]["SelectedFilterSize"] != null)
            {
                TimeAndSalesFiltersData.FilterSizeSelectedType =
                   TimeAndSalesFiltersData.FilterSizeTypeItems.FirstOrDefault(
                       a => a.FilterName.Equals(LocalContext[0]["SelectedFilterSize"]));
                // Unlike price and hour, the size selection is null-checked explicitly before its
                // switch.
                if (TimeAndSalesFiltersData.FilterSizeSelectedType != null)
                {
                    switch (TimeAndSalesFiltersData.FilterSizeSelectedType.FilterValue)
                    {
                        case "Between":
                            TimeAndSalesFiltersData.FilterSizeFrom =
                                Convert.ToString(LocalContext[0]["SelectedSizeFrom"]);
                            TimeAndSalesFiltersData.FilterSizeTo = Convert.ToString(LocalContext[0]["SelectedSizeTo"]);
                            break;
                        case "Equal":
                            TimeAndSalesFiltersData.FilterSizeFrom =
                                Convert.ToString(LocalContext[0]["SelectedSizeFrom"]);
                            break;
                        case "Greater":
                            TimeAndSalesFiltersData.FilterSizeFrom =
                                Convert.ToString(LocalContext[0]["SelectedSizeFrom"]);
                            break;
                        // "Lesser" keeps its single bound in FilterSizeTo, not FilterSizeFrom.
                        case "Lesser":
                            TimeAndSalesFiltersData.FilterSizeTo = Convert.ToString(LocalContext[0]["SelectedSizeTo"]);
                            break;
                    }
                }
            }
            else
            {
                TimeAndSalesFiltersData.FilterSizeSelectedType =
                   TimeAndSalesFiltersData.FilterSizeTypeItems.FirstOrDefault();
            }
        }

        /// <summary>
        /// Puts the session date and the first item of every list back; the typed From/To text and
        /// the saved tool context are not touched. ClearFilterCommand calls it, and so does
        /// RequestQuote for option symbols without filtered options data.
        /// </summary>
        private void ResetFilterData()
        {
            IsExpanded = true;
            FilterSelectedDate = SessionData.Value.DratefenTime.Value.Date;
            TimeAndSalesFiltersData.FilterExchangeSelectedType =
                TimeAndSalesFiltersData.FilterExchangeTypeItems.FirstOrDefault();
            TimeAndSalesFiltersData.FilterPriceSelectedType =
                TimeAndSalesFiltersData.FilterPriceTypeItems.FirstOrDefault();
            TimeAndSalesFiltersData.FilterHourSelectedType =
                TimeAndSalesFiltersData.HourFiltersList.FirstOrDefault();
            TimeAndSalesFiltersData.FilterSizeSelectedType =
                TimeAndSalesFiltersData.FilterSizeTypeItems.FirstOrDefault();
        }

        /// <summary>
        /// Copies the date and each selected filter's FilterDescription into the summary fields; a
        /// null selection leaves its previous summary text in place.
        /// </summary>
        private void SetSummaryInfo()
        {
            FilterSelectedDateSummary = FilterSelectedDate;
            if (TimeAndSalesFiltersData.FilterExchangeSelectedType != null)
            {
                TimeAndSalesFiltersData.FilterExchangeSummary =
                    TimeAndSalesFiltersData.FilterExchangeSelectedType.FilterDescription;
            }

            if (TimeAndSalesFiltersData.FilterPriceSelectedType != null)
            {
                TimeAndSalesFiltersData.FilterPriceSummary =
                    TimeAndSalesFiltersData.FilterPriceSelectedType.FilterDescription;
            }

            if (TimeAndSalesFiltersData.FilterHourSelectedType != null)
            {
                TimeAndSalesFiltersData.FilterHourSummary =
                    TimeAndSalesFiltersData.FilterHourSelectedType.FilterDescription;
            }

            if (TimeAndSalesFiltersData.FilterSizeSelectedType != null)
            {
                TimeAndSalesFiltersData.FilterSizeSummary =
                    TimeAndSalesFiltersData.FilterSizeSelectedType.FilterDescription;
            }
        }

        /// <summary>
        /// Mirrors SetFilterData: each filter's name is saved, together with only the bounds its
        /// operator uses, and unused bound keys are removed so stale values are not restored later.
        /// If an exception occurs, keys written before it stay written, and it is logged.
        /// </summary>
        private void SetToolContext()
        {
            try
            {
                // Only reached after ValidateSelectedCriteria passed, so the date has a value
                // here.
                ToolLayoutProperties.ToolContext["SelectedFilterDate"] = FilterSelectedDate.ToString();
                ToolLayoutProperties.ToolContext["SelectedFilterHour"] =
                    TimeAndSalesFiltersData.FilterHourSelectedType.FilterName;
                switch (TimeAndSalesFiltersData.FilterHourSelectedType.FilterValue)
                {
                    case "Between":
                        ToolLayoutProperties.ToolContext["SelectedFromHour"] = TimeAndSalesFiltersData.FilterHourFrom;
                        ToolLayoutProperties.ToolContext["SelectedToHour"] = TimeAndSalesFiltersData.FilterHourTo;
                        break;
                    case "EarlierThan":
                        ToolLayoutProperties.ToolContext["SelectedFromHour"] = TimeAndSalesFiltersData.FilterHourFrom;
                        ToolLayoutProperties.ToolContext.Remove("SelectedToHour");
                        break;
                    case "LaterThan":
                        ToolLayoutProperties.ToolContext["SelectedFromHour"] = TimeAndSalesFiltersData.FilterHourFrom;
                        ToolLayoutProperties.ToolContext.Remove("SelectedToHour");
                        break;
                    default:
                        ToolLayoutProperties.ToolContext.Remove("SelectedFromHour");
                        ToolLayoutProperties.ToolContext.Remove("SelectedToHour");
                        break;
                }

                ToolLayoutProperties.ToolContext["SelectedFilterExchange"] =
                    TimeAndSalesFiltersData.FilterExchangeSelectedType.FilterName;
                ToolLayoutProperties.ToolContext["SelectedFilterPrice"] =
                    TimeAndSalesFiltersData.FilterPriceSelectedType.FilterName;
                switch (TimeAndSalesFiltersData.FilterPriceSelectedType.FilterValue)
                {
                    case "Between":
                        ToolLayoutProperties.ToolContext["SelectedFromPrice"] = TimeAndSalesFiltersData.FilterPriceFrom;
                        ToolLayoutProperties.ToolContext["SelectedToPrice"] = TimeAndSalesFiltersData.FilterPriceTo;
                        break;
                    case "Equal":
                        ToolLayoutProperties.ToolContext["SelectedFromPrice"] = TimeAndSalesFiltersData.FilterPriceFrom;
                        ToolLayoutProperties.ToolContext.Remove("SelectedToPrice");
                        break;
                    default:
                        ToolLayoutProperties.ToolContext.Remove("SelectedFromPrice");
                        ToolLayoutProperties.ToolContext.Remove("SelectedToPrice");
                        break;
                }

                ToolLayoutProperties.ToolContext["SelectedFilterSize"] =
                    TimeAndSalesFiltersData.FilterSizeSelectedType.FilterName;
                switch (TimeAndSalesFiltersData.FilterSizeSelectedType.FilterValue)
                {
                    case "Between":
                        ToolLayoutProperties.ToolContext["SelectedSizeFrom"] = TimeAndSalesFiltersData.FilterSizeFrom;
                        ToolLayoutProperties.ToolContext["SelectedSizeTo"] = TimeAndSalesFiltersData.FilterSizeTo;
                        break;
                    case "Equal":
                        ToolLayoutProperties.ToolContext["SelectedSizeFrom"] = TimeAndSalesFiltersData.FilterSizeFrom;
                        ToolLayoutProperties.ToolContext.Remove("SelectedSizeTo");
                        break;
                    case "Greater":
                        ToolLayoutProperties.ToolContext["SelectedSizeFrom"] = TimeAndSalesFiltersData.FilterSizeFrom;
                        ToolLayoutProperties.ToolContext.Remove("SelectedSizeTo");
                        break;
                    case "Lesser":
                        ToolLayoutProperties.ToolContext["SelectedSizeTo"] = TimeAndSalesFiltersData.FilterSizeTo;
                        ToolLayoutProperties.ToolContext.Remove("SelectedSizeFrom");
                        break;
                    default:
                        ToolLayoutProperties.ToolContext.Remove("SelectedSizeFrom");
                        ToolLayoutProperties.ToolContext.Remove("SelectedSizeTo");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Value.Error(MethodInfo.GetCurrentMethod(), "Error Setting Time and Sales Tool Context", ex);
            }
        }

        #region Callback

        /// <summary>
        /// Called when TimeAndSales data received
        /// </summary>
        /// <param name="response"></param>
        private void OnTimeAndSalesReceived(Response<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>> response)
        {
            // A reply is applied only while a request is stored and its RequestId matches that
            // request's; replies to earlier requests are dropped.
            if (_timeAndSalesRequest != null && response.Params.RequestId == _timeAndSalesRequest.RequestParams.RequestId)
            {
                // Property changes are made on the UI thread: inline when already there, otherwise
                // posted through UISync.
                UISync.SimpleSendOrPostDelegate action = () =>
                {
                    IsBusy = false;
                    // Any status other than InternalServerError counts as data; an empty Items
                    // list sets IsDataNotAvailable but the empty response is still assigned.
                    if (response.Result.Status != ResponseStatusCode.InternalServerError)
                    {
                        if (response.Result.Response.Items.Count == 0)
                        {
                            IsDataNotAvailable = true;
                        }

                        TimeAndSalesResponseData = response.Result.Response;
                    }
                    else if (response.Result.Status == ResponseStatusCode.InternalServerError)
                    {
                        IsError = true;
                    }
                };

                if (UISync.IsUIThread)
                {
                    action();
                }
                else
                {
                    UISync.Post(action);
                }
            }
        }

        /// <summary>
        /// Get's called when data is received for next set of time and sales data.
        /// </summary>
        /// <param name="response"></param>
        private void OnHistoricalTimeAndSalesReceived(
            Response<Guid, ResponseWrapper<bool>> response)
        {
            // Runs on whatever thread the service calls back on, without UISync. The in-flight
            // flag is cleared for every status, so paging can be tried again, and an
            // InternalServerError sets ScrollPageUp.
            _isRequestInFlight = false;
            if (response.Result.Status == ResponseStatusCode.InternalServerError)
            {
                ScrollPageUp = true;
            }
        }

        #endregion

        #region Base overrides

        /// <summary>
        /// Requests the quote.
        /// </summary>
        public override void RequestQuote()
        {
            // When the tool is linked, the symbol is published to GlobalContext before any checks,
            // so it is shared even if it is then refused.
            if (ToolLayoutProperties.IsLinked)
                GlobalContext.Symbol = DisplaySymbol;

            // International symbols without multi-currency entitlement and indices get an error
            // and base.RequestQuote is not called, so no quote is asked for.
            if (IsInternationalSymbol(DisplaySymbol) && !UserConfigurationModel.Value.IsMultiCurrencyEntitled)
            {
                SetError("DisplaySymbol", InternationalsNotSupported);
            }
            else if (IsIndex(DisplaySymbol))
            {
                SetError("DisplaySymbol", IndicesNotSupported);
            }
            else
            {
                // Option status is stored on the filters before IsValidFilterCriteria is raised,
                // because that property reads it.
                TimeAndSalesFiltersData.IsOptionSymbolSelected = IsOption(DisplaySymbol);
                if (TimeAndSalesFiltersData.IsOptionSymbolSelected &&
                        !UserConfigurationModel.Value.IsFilteredOptionsDataAvailable)
                {
                    // An option symbol without filtered options data forces the filters back to
                    // their defaults before the quote is requested.
                    ResetFilterData();
                }

                RaisePropertyChanged(IsValidFilterCriteriaChangedEventArgs);
                base.RequestQuote();
            }
        }

        /// <summary>
        /// Called when the Quote changes.
        /// </summary>
        protected override void OnQuoteChanged()
        {
            // The base runs first. A fund gets an error and streaming stops; anything else drops
            // the old subscription and data, then resubscribes without a second unsubscribe. A
            // null quote also ends up here, but validation fails, so nothing is sent.
            base.OnQuoteChanged();
            if (Quote != null && Quote.IsFund)
            {
                SetError("DisplaySymbol", MFsNotSupported);
                StopStreaming();
            }
            else
            {
                UnSubscribeTimeAndSales();
                if (ValidateSelectedCriteria())
                {
                    SubscribeTimeAndSales(false);
                }
            }
        }

        /// <summary>
        /// The filters object is created if missing. Once activated, only DisplaySymbol is synced
        /// from LocalContext[0].Symbol, and only when it differs ignoring case. On first activation
        /// the saved filters and summary are restored before base.ActivatePane runs.
        /// </summary>
        public override void ActivatePane()
        {
            if (TimeAndSalesFiltersData == null)
            {
                TimeAndSalesFiltersData = new TimeAndSalesFilters();
            }

            if (IsActivated)
            {
                if (!string.IsNullOrWhiteSpace(LocalContext[0].Symbol) && !DisplaySymbol.Equals(LocalContext[0].Symbol, StringComparison.OrdinalIgnoreCase))
                {
                    DisplaySymbol = LocalContext[0].Symbol;
                }
            }
            else
            {
                SetFilterData();
                SetSummaryInfo();
                base.ActivatePane();
            }
        }

        /// <summary>
        /// After the base deactivates, the status flags, subscription and data, symbol and all
        /// errors on this object and its filters are cleared; the filter selections themselves are
        /// kept.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            IsDataNotAvailable = false;
            IsWrongDateSelection = false;
            IsError = false;
            UnSubscribeTimeAndSales();
            DisplaySymbol = string.Empty;
            ClearAllErrors();
            TimeAndSalesFiltersData.ClearAllErrors();
        }

        /// <summary>
        /// Bid/ask seeding is turned off for international symbols and on for all other symbols.
        /// </summary>
        public override bool SeedBidAsk => !IsInternationalSymbol(DisplaySymbol);

        #endregion

        #endregion
    }
}
