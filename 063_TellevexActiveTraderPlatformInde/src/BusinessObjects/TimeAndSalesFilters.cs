/*
 * Holds the state behind a time-and-sales filter panel for exchange, price, trading hours and
 * trade size: the chosen menu item, the raw text of each From/To box, which boxes are visible, and
 * the bounds produced by validation. Each selected-type setter resets its group when a new item is
 * chosen: it blanks the boxes, clears their errors, sets box visibility (and for hours, pre-fills
 * default times), and raises the selection notice last. Validation is explicit. ValidateFilter
 * runs the price, hours and size validators, and each one parses the box text, calls SetError
 * keyed by property name, writes its bounds and rewrites the chosen item's FilterDescription. The
 * menu items live in static lists, so those descriptions are shared by every instance. Switching
 * IsOptionSymbolSelected swaps the exchange list and resets the exchange choice to that list's
 * first entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Derives from ValidatingObservableObject. Its RaisePropertyChanged, SetError, ClearError and
    /// HasErrors members are the notification and error channels this class uses.
    /// </summary>
    public class TimeAndSalesFilters : ValidatingObservableObject
    {
        /// <summary>
        /// Messages passed to SetError by the price and size validators. The "To" messages are used
        /// when the upper box holds a smaller number than the lower one.
        /// </summary>
        private const string InvalidPriceErrMSG = "Enter a price";
        private const string InvalidFilterPriceToErrMSG = "The higher price should be entered in this field";
        private const string InvalidSizeErrMSG = "Enter a trade size";
        private const string InvalidFilterSizeToErrMSG = "The larger trade size should be entered in this field";

        #region Constants
        /// <summary>
        /// Each switch compares these strings against the FilterValue of the chosen menu item, so
        /// they must match the FilterValue text in the static lists exactly. The hour switches use
        /// Between rather than HoursBetween; both hold the same text.
        /// </summary>
        private const string All = "All";
        private const string Between = "Between";
        private const string Equal = "Equal";
        private const string Greater = "Greater";
        private const string Lesser = "Lesser";
        private const string StrZero = "0";
        private const string MarketHours = "MarketHours";
        private const string AllHours = "AllHours";
        private const string HoursBetween = "Between";
        private const string HoursEarlierThan = "EarlierThan";
        private const string HoursLaterThan = "LaterThan";
        #endregion Constants

        #region Variables

        /// <summary>
        /// Pre-fill values that OnFilterHourChanged writes into the hour boxes. 7:00 is used for
        /// Between's start and for LaterThan, and 20:00 for Between's end and for EarlierThan.
        /// TimeSpan.ToString writes them as 07:00:00 and 20:00:00.
        /// </summary>
        private static readonly TimeSpan _defaultToTime = new TimeSpan(20, 0, 0);
        private static readonly TimeSpan _defaultFromTime = new TimeSpan(7, 0, 0);

        /// <summary>
        /// Fixed bounds that ValidateHoursFilter writes to SelectedStartTime and SelectedEndTime
        /// for MarketHours: 09:30:00 to 16:00:00.
        /// </summary>
        private static readonly TimeSpan _defaultMarketHourFromTime = new TimeSpan(9, 30, 0);
        private static readonly TimeSpan _defaultMarketHourToTime = new TimeSpan(16, 0, 0);
        /// <summary>
        /// AllHours spans 00:00:01 to 23:59:59.
        /// </summary>
        private static readonly TimeSpan _defaultAllHourFromTime = new TimeSpan(0, 0, 1);
        private static readonly TimeSpan _defaultAllHourToTime = new TimeSpan(23, 59, 59);
        /// <summary>
        /// Open ends for the one-box hour modes: EarlierThan starts at 00:00:01 and LaterThan ends
        /// at 23:59:59.
        /// </summary>
        private static readonly TimeSpan _defaultEarlierTime = new TimeSpan(0, 0, 1);
        private static readonly TimeSpan _defaultLaterTime = new TimeSpan(23, 59, 59);

        /// <summary>
        /// Backing fields. The From/To fields keep the raw box text as typed, and nothing is parsed
        /// until a validator runs. Each selected-type field starts null, since the constructor
        /// assigns none of them.
        /// </summary>
        private FiltersMenuItem _filterExchangeSelectedType;
        private string _filterExchangeSummary;
        private FiltersMenuItem _filterPriceSelectedtype;
        private bool _isFilterPriceFromVisible;
        private bool _isFilterPriceToVisible;
        private string _filterPriceFrom;
        private string _filterPriceTo;
        private string _filterPriceSummary;
        private FiltersMenuItem _filterHourSelectedType;
        private bool _isFilterHourFromVisible;
        private bool _isFilterHourToVisible;
        private bool _isOptionSymbolSelected;
        private string _filterHourSummary;
        private string _filterHourFrom;
        private string _filterHourTo;
        private FiltersMenuItem _filterSizeSelectedtype;
        private bool _isFilterSizeFromVisible;
        private bool _isFilterSizeToVisible;
        private string _filterSizeFrom;
        private string _filterSizeTo;
        private string _filterSizeSummary;
        #endregion Variables

        public TimeAndSalesFilters()
        {
            UseExplicitValidation = true;
        }


        /// <summary>
        /// Exchange menu used when IsOptionSymbolSelected is false. Its first entry, with an empty
        /// FilterValue, is the one picked when the flag changes.
        /// </summary>
        private static List<FiltersMenuItem> _exchangeFiltersList = new List<FiltersMenuItem>()
        {
            new FiltersMenuItem{FilterName = "All exchanges", FilterValue = "", FilterDescription = "All"},
            new FiltersMenuItem{FilterName = "ADF", FilterValue = "DF", FilterDescription = "ADF"},
            new FiltersMenuItem{FilterName = "Primary", FilterValue = "PRIMARY", FilterDescription = "Primary"},
            new FiltersMenuItem{FilterName = "Amex", FilterValue = "A", FilterDescription = "Amex"},
            new FiltersMenuItem{FilterName = "NYSE", FilterValue = "N", FilterDescription = "NYSE"},
            new FiltersMenuItem{FilterName = "Boston", FilterValue = "B", FilterDescription = "Boston"},
            new FiltersMenuItem{FilterName = "ARCA", FilterValue = "P", FilterDescription = "ARCA"},
            new FiltersMenuItem{FilterName = "Midwest", FilterValue = "MW", FilterDescription = "Midwest"},
            new FiltersMenuItem{FilterName = "Third", FilterValue = "TH", FilterDescription = "Third"},
            new FiltersMenuItem{FilterName = "Philadelphia", FilterValue = "PH", FilterDescription = "Philadelphia"},
            new FiltersMenuItem{FilterName = "Nasdaq", FilterValue = "Q", FilterDescription = "Nasdaq"},
            new FiltersMenuItem{FilterName = "OTCBB", FilterValue = "OB", FilterDescription = "OTCBB"},
            new FiltersMenuItem{FilterName = "Cincinnati", FilterValue = "C", FilterDescription = "Cincinnati"},
            new FiltersMenuItem{FilterName = "EDGA", FilterValue = "DEA", FilterDescription = "EDGA"},
            new FiltersMenuItem{FilterName = "EDGX", FilterValue = "DEX", FilterDescription = "EDGX"},
            new FiltersMenuItem{FilterName = "BATY", FilterValue = "BYX", FilterDescription = "BATY"},
            new FiltersMenuItem{FilterName = "BATS", FilterValue = "Z", FilterDescription = "BATS"}

        };


        /// <summary>
        /// Exchange menu used while IsOptionSymbolSelected is true. It also starts with the
        /// empty-valued all-exchanges entry, which the flag's setter selects.
        /// </summary>
        private static List<FiltersMenuItem> _optionsExchangeFiltersList = new List<FiltersMenuItem>()
        {
            new FiltersMenuItem{FilterName = "All exchanges", FilterValue = "", FilterDescription = "All"},
            new FiltersMenuItem{FilterName = "Amex", FilterValue = "A", FilterDescription = "Amex"},
            new FiltersMenuItem{FilterName = "ARCA", FilterValue = "P", FilterDescription = "ARCA"},
            new FiltersMenuItem{FilterName = "BATY", FilterValue = "BYX", FilterDescription = "BATY"},
            new FiltersMenuItem{FilterName = "BATS", FilterValue = "Z", FilterDescription = "BATS"},
            new FiltersMenuItem{FilterName = "Boston", FilterValue = "B", FilterDescription = "Boston"},
            new FiltersMenuItem{FilterName = "C2", FilterValue = "C2", FilterDescription = "C2"},
            new FiltersMenuItem{FilterName = "CBOE", FilterValue = "CB", FilterDescription = "CBOE"},
            new FiltersMenuItem{FilterName = "ISE", FilterValue = "IS", FilterDescription = "ISE"},
            new FiltersMenuItem{FilterName = "Nasdaq", FilterValue = "Q", FilterDescription = "Nasdaq"},
            new FiltersMenuItem{FilterName = "Philadelphia", FilterValue = "PH", FilterDescription = "Philadelphia"},
            new FiltersMenuItem{FilterName = "Cincinnati", FilterValue = "C", FilterDescription = "Cincinnati"},
            new FiltersMenuItem{FilterName = "MIAX", FilterValue = "MX", FilterDescription = "MIAX"},
            new FiltersMenuItem{FilterName = "ISE TOPAZ", FilterValue = "IT", FilterDescription = "ISE TOPAZ"}
        };


        /// <summary>
        /// The list is chosen on each read from the current IsOptionSymbolSelected value, so the
        /// flag must be stored before this is read. The IsOptionSymbolSelected setter relies on
        /// that order.
        /// </summary>
        public List<FiltersMenuItem> FilterExchangeTypeItems
        {
            get
            {
                return IsOptionSymbolSelected ? _optionsExchangeFiltersList : _exchangeFiltersList;
            }
        }

        /// <summary>
        /// Price modes. Their FilterValue texts match the All, Between and Equal constants, and
        /// ValidatePriceFilters rewrites FilterDescription into a summary such as "5 to 10".
        /// </summary>
        private static List<FiltersMenuItem> _priceFiltersList = new List<FiltersMenuItem>()
        {
            new FiltersMenuItem{FilterName = "All Prices", FilterValue = "All", FilterDescription = "All"},
            new FiltersMenuItem{FilterName = "Between", FilterValue = "Between", FilterDescription = ""},
            new FiltersMenuItem{FilterName = "Equal to", FilterValue = "Equal", FilterDescription = ""}
        };

        /// <summary>
        /// Hour modes, matched against MarketHours, AllHours, Between, HoursEarlierThan and
        /// HoursLaterThan. ValidateHoursFilter rewrites their FilterDescription.
        /// </summary>
        private static List<FiltersMenuItem> _hourFiltersList = new List<FiltersMenuItem>()
        {
            new FiltersMenuItem{FilterName = "Market Hours", FilterValue = "MarketHours", FilterDescription = "Market"},
            new FiltersMenuItem{FilterName = "All Hours", FilterValue = "AllHours", FilterDescription = ""},
            new FiltersMenuItem{FilterName = "Between", FilterValue = "Between", FilterDescription = ""},
            new FiltersMenuItem{FilterName = "Earlier than", FilterValue = "EarlierThan", FilterDescription = ""},
            new FiltersMenuItem{FilterName = "Later than", FilterValue = "LaterThan", FilterDescription = ""}
        };

        /// <summary>
        /// Size modes. Greater and Lesser each use a single box: Greater reads FilterSizeFrom and
        /// Lesser reads FilterSizeTo.
        /// </summary>
        private static List<FiltersMenuItem> _sizeFiltersList = new List<FiltersMenuItem>()
        {
            new FiltersMenuItem{FilterName = "All trade sizes", FilterValue = "All", FilterDescription = "All"},
            new FiltersMenuItem{FilterName = "Between", FilterValue = "Between", FilterDescription = ""},
            new FiltersMenuItem{FilterName = "Equal to", FilterValue = "Equal", FilterDescription = ""},
            new FiltersMenuItem{FilterName = "Greater than or Equal to", FilterValue = "Greater", FilterDescription = ""},
            new FiltersMenuItem{FilterName = "Less than or Equal to", FilterValue = "Lesser", FilterDescription = ""}
        };

        /// <summary>
        /// Cached notification arguments, one per property, reused on every raise. The literal
        /// names must match the property names exactly, because ClearFilterError also takes
        /// PropertyName from them as the key it passes to ClearError.
        /// </summary>
        private static readonly PropertyChangedEventArgs FilterExchangeTypeItemsChangedEventArgs =
            new PropertyChangedEventArgs("FilterExchangeTypeItems");
        private static readonly PropertyChangedEventArgs FilterExchangeSelectedTypeChangedEventArgs =
            new PropertyChangedEventArgs("FilterExchangeSelectedType");
        private static readonly PropertyChangedEventArgs FilterExchangeSummaryChangedEventArgs =
            new PropertyChangedEventArgs("FilterExchangeSummary");
        private static readonly PropertyChangedEventArgs FilterPriceTypeItemsChangedEventArgs =
            new PropertyChangedEventArgs("FilterPriceTypeItems");
        private static readonly PropertyChangedEventArgs FilterPriceSelectedTypeChangedEventArgs =
            new PropertyChangedEventArgs("FilterPriceSelectedType");
        private static readonly PropertyChangedEventArgs IsFilterPriceToVisibleChangedEventArgs =
            new PropertyChangedEventArgs("IsFilterPriceToVisible");
        private static readonly PropertyChangedEventArgs IsFilterPriceFromVisibleChangedEventArgs =
            new PropertyChangedEventArgs("IsFilterPriceFromVisible");
        private static readonly PropertyChangedEventArgs FilterPriceToChangedEventArgs =
            new PropertyChangedEventArgs("FilterPriceTo");
        private static readonly PropertyChangedEventArgs FilterPriceFromChangedEventArgs =
            new PropertyChangedEventArgs("FilterPriceFrom");
        private static readonly PropertyChangedEventArgs FilterPriceSummaryChangedEventArgs =
            new PropertyChangedEventArgs("FilterPriceSummary");
        private static readonly PropertyChangedEventArgs FilterHourSelectedTypeChangedEventArgs =
            new PropertyChangedEventArgs("FilterHourSelectedType");
        private static readonly PropertyChangedEventArgs IsFilterHourFromVisibleChangedEventArgs =
            new PropertyChangedEventArgs("IsFilterHourFromVisible");
        private static readonly PropertyChangedEventArgs IsFilterHourToVisibleChangedEventArgs =
            new PropertyChangedEventArgs("IsFilterHourToVisible");
        private static readonly PropertyChangedEventArgs FilterHourFromChangedEventArgs =
            new PropertyChangedEventArgs("FilterHourFrom");
        private static readonly PropertyChangedEventArgs FilterHourToChangedEventArgs =
            new PropertyChangedEventArgs("FilterHourTo");
        private static readonly PropertyChangedEventArgs FilterHourSummaryChangedEventArgs =
            new PropertyChangedEventArgs("FilterHourSummary");
        private static readonly PropertyChangedEventArgs FilterSizeSelectedTypeChangedEventArgs =
          new PropertyChangedEventArgs("FilterSizeSelectedType");
        private static readonly PropertyChangedEventArgs IsFilterSizeToVisibleChangedEventArgs =
            new PropertyChangedEventArgs("IsFilterSizeToVisible");
        private static readonly PropertyChangedEventArgs IsFilterSizeFromVisibleChangedEventArgs =
            new PropertyChangedEventArgs("IsFilterSizeFromVisible");
        private static readonly PropertyChangedEventArgs FilterSizeToChangedEventArgs = new PropertyChangedEventArgs("FilterSizeTo");
        private static readonly PropertyChangedEventArgs FilterSizeFromChangedEventArgs =
            new PropertyChangedEventArgs("FilterSizeFrom");
        private static readonly PropertyChangedEventArgs FilterSizeSummaryChangedEventArgs =
            new PropertyChangedEventArgs("FilterSizeSummary");
        private static readonly PropertyChangedEventArgs IsSizeFilterBetweenSelectedChangedEventArgs =
            new PropertyChangedEventArgs("IsSizeFilterBetweenSelected");

        private static readonly PropertyChangedEventArgs ShowSharesLabelChangedEventArgs =
            new PropertyChangedEventArgs("ShowSharesLabel");
        private static readonly PropertyChangedEventArgs SharesContractsLabelChangedEventArgs =
            new PropertyChangedEventArgs("SharesContractsLabel");
        private static readonly PropertyChangedEventArgs IsOptionSymbolSelectedChangedEventArgs =
            new PropertyChangedEventArgs("IsOptionSymbolSelected");

        /// <summary>
        /// Raised together when IsOptionSymbolSelected changes, since both the exchange list and
        /// the shares/contracts label are computed from that flag.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] OptionSymbolSelectedChangedEventArgs =
        {
            FilterExchangeTypeItemsChangedEventArgs,
            IsOptionSymbolSelectedChangedEventArgs,
            SharesContractsLabelChangedEventArgs
        };

        public bool IsOptionSymbolSelected
        {
            get
            {
                return _isOptionSymbolSelected;
            }

            // On a change, the flag is stored first, then the three notices are raised, and then
            // the exchange choice is reset to the first item of the newly selected list. Assigning
            // the current value does nothing, so the existing exchange choice survives.
            set
            {
                if (_isOptionSymbolSelected != value)
                {
                    _isOptionSymbolSelected = value;
                    RaisePropertyChanged(OptionSymbolSelectedChangedEventArgs);
                    FilterExchangeSelectedType = FilterExchangeTypeItems.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// No check on set. A null choice makes ValidateFilter return false without setting any
        /// error message.
        /// </summary>
        public FiltersMenuItem FilterExchangeSelectedType
        {
            get
            {
                return _filterExchangeSelectedType;
            }
            set
            {
                if(_filterExchangeSelectedType != value)
                {
                    _filterExchangeSelectedType = value;
                    RaisePropertyChanged(FilterExchangeSelectedTypeChangedEventArgs);
                }
            }
        }

        public string FilterExchangeSummary
        {
            get
            {
                return _filterExchangeSummary;
            }
            set
            {
                if (_filterExchangeSummary != value)
                {
                    _filterExchangeSummary = value;
                    RaisePropertyChanged(FilterExchangeSummaryChangedEventArgs);
                }
            }
        }

        public List<FiltersMenuItem> FilterPriceTypeItems
        {
            get { return _priceFiltersList; }
        }

        public FiltersMenuItem FilterPriceSelectedType
        {
            get
            {
                return _filterPriceSelectedtype;
            }
            // A change wipes both price boxes to null and clears their errors before the
            // visibility switch, so no old text or error carries over to the new mode.
            // ClearFilterError raises each box's notice again after the box setter's own notice. A
            // null item or an unrecognized FilterValue leaves the visibility flags as they were.
            set
            {
                if (_filterPriceSelectedtype != value)
                {
                    _filterPriceSelectedtype = value;
                    FilterPriceFrom = null;
                    FilterPriceTo = null;
                    ClearFilterError(FilterPriceFromChangedEventArgs);
                    ClearFilterError(FilterPriceToChangedEventArgs);
                    if (_filterPriceSelectedtype != null)
                        switch (_filterPriceSelectedtype.FilterValue)
                        {
                            case All:
                                IsFilterPriceFromVisible = false;
                                IsFilterPriceToVisible = false;
                                break;
                            case Between:
                                IsFilterPriceFromVisible = true;
                                IsFilterPriceToVisible = true;
                                break;
                            // Equal uses only the From box.
                            case Equal:
                                IsFilterPriceFromVisible = true;
                                IsFilterPriceToVisible = false;
                                break;
                        }
                    // Raised last, after the boxes and visibility flags are settled.
                    RaisePropertyChanged(FilterPriceSelectedTypeChangedEventArgs);
                }
            }
        }

        public string FilterPriceFrom
        {
            get { return _filterPriceFrom; }
            // Any change of text clears the box's error, so a message set by validation disappears
            // as soon as the box is edited. Strings compare by value, so assigning the same text
            // again neither clears nor raises.
            set
            {
                if (_filterPriceFrom != value)
                {
                    _filterPriceFrom = value;
                    ClearError("FilterPriceFrom");
                    RaisePropertyChanged(FilterPriceFromChangedEventArgs);
                }
            }
        }

        public string FilterPriceTo
        {
            get { return _filterPriceTo; }
            // Same clear-on-edit rule as FilterPriceFrom, keyed on FilterPriceTo.
            set
            {
                if (_filterPriceTo != value)
                {
                    _filterPriceTo = value;
                    ClearError("FilterPriceTo");
                    RaisePropertyChanged(FilterPriceToChangedEventArgs);
                }
            }
        }

        public string FilterPriceSummary
        {
            get { return _filterPriceSummary; }
            set
            {
                if (_filterPriceSummary != value)
                {
                    _filterPriceSummary = value;
                    RaisePropertyChanged(FilterPriceSummaryChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Within this class, set only by the FilterPriceSelectedType setter.
        /// </summary>
        public bool IsFilterPriceFromVisible
        {
            get
            {
                return _isFilterPriceFromVisible;
            }
            set
            {
                if (_isFilterPriceFromVisible != value)
                {
                    _isFilterPriceFromVisible = value;
                    RaisePropertyChanged(IsFilterPriceFromVisibleChangedEventArgs);
                }
            }
        }

        public bool IsFilterPriceToVisible
        {
            get
            {
                return _isFilterPriceToVisible;
            }
            set
            {
                if (_isFilterPriceToVisible != value)
                {
                    _isFilterPriceToVisible = value;
                    RaisePropertyChanged(IsFilterPriceToVisibleChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Bounds produced by ValidatePriceFilters, holding the unparsed box text. All gives empty
        /// text, Between gives From and To, and Equal puts the From text in both.
        /// </summary>
        public string LowPrice { get; set; }
        public string HighPrice { get; set; }


        public List<FiltersMenuItem> HourFiltersList
        {
            get { return _hourFiltersList; }
        }

        public FiltersMenuItem FilterHourSelectedType
        {
            get { return _filterHourSelectedType; }
            // Unlike the price and size setters, this one does not call ClearFilterError.
            // OnFilterHourChanged blanks and refills the boxes instead, and each box setter clears
            // its own error on change.
            set
            {
                if (_filterHourSelectedType != value)
                {
                    _filterHourSelectedType = value;
                    // OnFilterHourChanged reads FilterValue of the new item directly, so the item
                    // assigned here needs to be non-null.
                    OnFilterHourChanged();
                    RaisePropertyChanged(FilterHourSelectedTypeChangedEventArgs);
                }
            }
        }

        public string FilterHourSummary
        {
            get { return _filterHourSummary; }
            set
            {
                if (_filterHourSummary != value)
                {
                    _filterHourSummary = value;
                    RaisePropertyChanged(FilterHourSummaryChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Within this class, set only by OnFilterHourChanged.
        /// </summary>
        public bool IsFilterHourFromVisible
        {
            get
            {
                return _isFilterHourFromVisible;
            }
            set
            {
                if (_isFilterHourFromVisible != value)
                {
                    _isFilterHourFromVisible = value;
                    RaisePropertyChanged(IsFilterHourFromVisibleChangedEventArgs);
                }
            }
        }

        public bool IsFilterHourToVisible
        {
            get
            {
                return _isFilterHourToVisible;
            }
            set
            {
                if (_isFilterHourToVisible != value)
                {
                    _isFilterHourToVisible = value;
                    RaisePropertyChanged(IsFilterHourToVisibleChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Raw hour text that ValidateTimeStamp checks against h:mm:ss. In EarlierThan and
        /// LaterThan modes this From box carries the single time.
        /// </summary>
        public string FilterHourFrom
        {
            get { return _filterHourFrom; }

            set
            {
                if (_filterHourFrom != value)
                {
                    _filterHourFrom = value;
                    ClearError("FilterHourFrom");
                    RaisePropertyChanged(FilterHourFromChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Read only in Between mode.
        /// </summary>
        public string FilterHourTo
        {
            get { return _filterHourTo; }

            set
            {
                if (_filterHourTo != value)
                {
                    _filterHourTo = value;
                    ClearError("FilterHourTo");
                    RaisePropertyChanged(FilterHourToChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Bounds produced by ValidateHoursFilter. They stay TimeSpan.Zero until its first
        /// successful run.
        /// </summary>
        public TimeSpan SelectedStartTime { get; set; }
        public TimeSpan SelectedEndTime { get; set; }


        public List<FiltersMenuItem> FilterSizeTypeItems
        {
            get { return _sizeFiltersList; }
        }

        public FiltersMenuItem FilterSizeSelectedType
        {
            get
            {
                return _filterSizeSelectedtype;
            }
            // Follows the same reset order as the price setter. OnFilterSizeSelectedTypeChanged
            // wipes the boxes, clears errors, sets visibility and raises the computed properties
            // before the selection notice.
            set
            {
                if (_filterSizeSelectedtype != value)
                {
                    _filterSizeSelectedtype = value;
                    OnFilterSizeSelectedTypeChanged();
                    RaisePropertyChanged(FilterSizeSelectedTypeChangedEventArgs);
                }
            }
        }

        public string FilterSizeFrom
        {
            get { return _filterSizeFrom; }
            // Same clear-on-edit rule as the price boxes.
            set
            {
                if (_filterSizeFrom != value)
                {
                    _filterSizeFrom = value;
                    ClearError("FilterSizeFrom");
                    RaisePropertyChanged(FilterSizeFromChangedEventArgs);
                }
            }
        }

        public string FilterSizeTo
        {
            get { return _filterSizeTo; }
            set
            {
                if (_filterSizeTo != value)
                {
                    _filterSizeTo = value;
                    ClearError("FilterSizeTo");
                    RaisePropertyChanged(FilterSizeToChangedEventArgs);
                }
            }
        }

        public string FilterSizeSummary
        {
            get { return _filterSizeSummary; }
            set
            {
                if (_filterSizeSummary != value)
                {
                    _filterSizeSummary = value;
                    RaisePropertyChanged(FilterSizeSummaryChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Within this class, set only by OnFilterSizeSelectedTypeChanged.
        /// IsSizeFilterBetweenSelected and ShowSharesLabel are computed from this flag and
        /// IsFilterSizeToVisible.
        /// </summary>
        public bool IsFilterSizeFromVisible
        {
            get
            {
                return _isFilterSizeFromVisible;
            }
            set
            {
                if (_isFilterSizeFromVisible != value)
                {
                    _isFilterSizeFromVisible = value;
                    RaisePropertyChanged(IsFilterSizeFromVisibleChangedEventArgs);
                }
            }
        }

        public bool IsFilterSizeToVisible
        {
            get
            {
                return _isFilterSizeToVisible;
            }
            set
            {
                if (_isFilterSizeToVisible != value)
                {
                    _isFilterSizeToVisible = value;
                    RaisePropertyChanged(IsFilterSizeToVisibleChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Bounds from ValidateSizeFilters, kept as text. The one-sided modes fill the missing side
        /// with "0": Greater gives LowSize = From and HighSize = "0", and Lesser gives LowSize =
        /// "0" and HighSize = To.
        /// </summary>
        public string LowSize { get; set; }
        public string HighSize { get; set; }

        /// <summary>
        /// Computed rather than stored, so it raises no notice of its own;
        /// OnFilterSizeSelectedTypeChanged raises it. It is true only when both boxes show, which
        /// that method sets only for Between.
        /// </summary>
        public bool IsSizeFilterBetweenSelected
        {
            get { return IsFilterSizeFromVisible && IsFilterSizeToVisible; }
        }

        /// <summary>
        /// True for every size mode but All. It is false before any mode is chosen, because both
        /// flags start false.
        /// </summary>
        public bool ShowSharesLabel
        {
            get { return IsFilterSizeFromVisible || IsFilterSizeToVisible; }
        }

        /// <summary>
        /// Depends on the option flag, so its notice is raised both when that flag changes and
        /// after a size mode change.
        /// </summary>
        public string SharesContractsLabel
        {
            get { return IsOptionSymbolSelected ? "contracts" : "shares"; }
        }

        /// <summary>
        /// Returns false when no price mode is chosen or the input fails. Example for Between: From
        /// "5" and To "10" pass and set LowPrice "5", HighPrice "10" and the description "5 to 10".
        /// From "10" and To "5" pass the number checks, but InvalidFilterPriceToErrMSG is set on
        /// FilterPriceTo.
        /// </summary>
        public bool ValidatePriceFilters()
        {
            bool isValid = false;
            if (FilterPriceSelectedType != null)
                switch (FilterPriceSelectedType.FilterValue)
                {
                    case All:
                        // All clears both bounds to empty text and resets the item's description
                        // to "All".
                        LowPrice = "";
                        HighPrice = "";
                        FilterPriceSelectedType.FilterDescription = All;
                        isValid = true;
                        break;
                    case Between:
                        // isValid starts true and each failed check drops it, so both boxes are
                        // checked and can both be flagged in one call.
                        isValid = true;
                        if (!IsNumber(FilterPriceFrom))
                        {
                            SetError("FilterPriceFrom", InvalidPriceErrMSG);
                            isValid = false;
                        }
                        if (!IsNumber(FilterPriceTo))
                        {
                            SetError("FilterPriceTo", InvalidPriceErrMSG);
                            isValid = false;
                        }

                        // The order check runs only when both boxes hold numbers. Missing or
                        // non-numeric values have already been flagged above. Double.Parse uses the
                        // current culture.
                        if (isValid &&
                            (Double.Parse(FilterPriceTo) < Double.Parse(FilterPriceFrom)))
                        {
                            SetError("FilterPriceTo", InvalidFilterPriceToErrMSG);
                            isValid = false;
                        }

                        if (isValid)
                        {
                            // Success clears any errors that earlier failed runs left on both
                            // boxes. The description is built from parsed doubles, so "05.50"
                            // shows as "5.5" in a culture that uses '.' as its decimal separator.
                            ClearFilterError(FilterPriceFromChangedEventArgs);
                            ClearFilterError(FilterPriceToChangedEventArgs);
                            LowPrice = FilterPriceFrom;
                            HighPrice = FilterPriceTo;
                            FilterPriceSelectedType.FilterDescription = string.Format("{0} to {1}",
                                                                                      Double.Parse(FilterPriceFrom),
                                                                                      Double.Parse(FilterPriceTo));
                        }
                        break;
                    case Equal:
                        // On a missing or non-numeric price the method breaks with isValid still false. Any
                        // earlier LowPrice and HighPrice values are left as they were.
                        if (!IsNumber(FilterPriceFrom))
                        {
                            SetError("FilterPriceFrom", InvalidPriceErrMSG);
                            break;
                        }
                        // Only the From box is used. LowPrice and HighPrice both get its text, and
                        // "12.5" gives the description "= 12.5".
                        ClearFilterError(FilterPriceFromChangedEventArgs);
                        LowPrice = FilterPriceFrom;
                        HighPrice = FilterPriceFrom;
                        FilterPriceSelectedType.FilterDescription = string.Format("= {0}",
                                                                                  Double.Parse(FilterPriceFrom));
                        isValid = true;
                        break;
                }

            return isValid;
        }




        /// <summary>
        /// Accepts only h:mm:ss in the invariant culture: "9:30:00" passes, while "9:30" fails for
        /// lacking seconds. Null or empty text fails before any parse. On failure the format
        /// message is set on prop.
        /// </summary>
        private bool ValidateTimeStamp(string prop, string value)
        {
            var time = new TimeSpan();
            if (!String.IsNullOrEmpty(value) && TimeSpan.TryParseExact(value, @"h\:mm\:ss", CultureInfo.InvariantCulture, out time))
            {
                return true;
            }
            SetError(prop, "Enter a time using HH:MM:SS format");
            return false;
        }


        /// <summary>
        /// Returns true for MarketHours and AllHours without reading the boxes. It returns false
        /// after setting an error when a box fails or when Between's end is earlier than its start.
        /// FilterHourSelectedType must be set before this runs, since its FilterValue is read
        /// directly.
        /// </summary>
        public bool ValidateHoursFilter()
        {
            // Errors on the two hour boxes are cleared up front whenever any error exists, so only
            // this run decides what they show. Errors on the price or size boxes are left as they
            // are.
            if (HasErrors)
            {
                ClearFilterError(FilterHourFromChangedEventArgs);
                ClearFilterError(FilterHourToChangedEventArgs);
            }
            var timeTo = new TimeSpan();
            var timeFrom = new TimeSpan();
            switch (FilterHourSelectedType.FilterValue)
            {
                case MarketHours:
                    SelectedStartTime = _defaultMarketHourFromTime;
                    SelectedEndTime = _defaultMarketHourToTime;
                    FilterHourSelectedType.FilterDescription = "Market";
                    break;
                case AllHours:
                    SelectedStartTime = _defaultAllHourFromTime;
                    SelectedEndTime = _defaultAllHourToTime;
                    FilterHourSelectedType.FilterDescription = All;
                    break;
                case Between:
                    // The two boxes are checked in separate statements, so each invalid box gets
                    // its own error in the same call.
                    bool isFromValid = ValidateTimeStamp("FilterHourFrom", FilterHourFrom);
                    bool isToValid = ValidateTimeStamp("FilterHourTo", FilterHourTo);
                    if (isFromValid && isToValid)
                    {
                        // ParseExact repeats the format used by ValidateTimeStamp, so it runs only
                        // after both checks have passed.
                        timeTo = TimeSpan.ParseExact(FilterHourTo, @"h\:mm\:ss", CultureInfo.InvariantCulture);
                        timeFrom = TimeSpan.ParseExact(FilterHourFrom, @"h\:mm\:ss", CultureInfo.InvariantCulture);
                        // TimeSpan.Compare returns -1 only when timeTo is earlier, so equal times
                        // are accepted. From 10:00:00 to 10:00:00 passes, while From 10:00:00 to
                        // 09:00:00 sets the error on FilterHourTo. A passing range gives a
                        // description such as "10:00:00 To 12:00:00".
                        if (TimeSpan.Compare(timeTo, timeFrom) != -1)
                        {
                            SelectedStartTime = timeFrom;
                            SelectedEndTime = timeTo;
                            FilterHourSelectedType.FilterDescription = string.Format("{0} To {1}", SelectedStartTime, SelectedEndTime);
                        }
                        else
                        {
                            SetError("FilterHourTo", "The later time should be entered in this field");
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }
                    break;
                // EarlierThan reads its one time from FilterHourFrom, the only box shown for it,
                // and uses it as the end: "14:00:00" gives 00:00:01 to 14:00:00.
                case HoursEarlierThan:
                    if (ValidateTimeStamp("FilterHourFrom", FilterHourFrom))
                    {
                        timeTo = TimeSpan.ParseExact(FilterHourFrom, @"h\:mm\:ss", CultureInfo.InvariantCulture);
                        SelectedStartTime = _defaultEarlierTime;
                        SelectedEndTime = timeTo;
                        FilterHourSelectedType.FilterDescription = string.Format("Earlier than {0}", SelectedEndTime);
                    }
                    else
                    {
                        return false;
                    }
                    break;
                // LaterThan reads the same box but uses it as the start: "14:00:00" gives 14:00:00
                // to 23:59:59.
                case HoursLaterThan:
                    if (ValidateTimeStamp("FilterHourFrom", FilterHourFrom))
                    {
                        timeFrom = TimeSpan.ParseExact(FilterHourFrom, @"h\:mm\:ss", CultureInfo.InvariantCulture);
                        SelectedStartTime = timeFrom;
                        SelectedEndTime = _defaultLaterTime;
                        FilterHourSelectedType.FilterDescription = string.Format("Later than {0}", SelectedStartTime);
                    }
                    else
                    {
                        return false;
                    }
                    break;
            }
            // Also reached when FilterValue matches no case, and the selected times are then left
            // as they were.
            return true;
        }

        /// <summary>
        /// Called from the FilterHourSelectedType setter before its notice. Blanking both boxes
        /// first means each box setter sees a change and clears its error, even when the same
        /// default is written back just after.
        /// </summary>
        private void OnFilterHourChanged()
        {
            FilterHourFrom = string.Empty;
            FilterHourTo = string.Empty;

            switch (FilterHourSelectedType.FilterValue)
            {
                case MarketHours:
                case AllHours:
                    IsFilterHourFromVisible = false;
                    IsFilterHourToVisible = false;
                    break;
                case Between:
                    IsFilterHourFromVisible = true;
                    IsFilterHourToVisible = true;
                    // Between pre-fills 07:00:00 to 20:00:00.
                    FilterHourFrom = _defaultFromTime.ToString();
                    FilterHourTo = _defaultToTime.ToString();
                    break;
                case HoursEarlierThan:
                    IsFilterHourFromVisible = true;
                    IsFilterHourToVisible = false;
                    // EarlierThan pre-fills the later default, 20:00:00, while LaterThan below
                    // pre-fills 07:00:00.
                    FilterHourFrom = _defaultToTime.ToString();
                    break;
                case HoursLaterThan:
                    IsFilterHourFromVisible = true;
                    IsFilterHourToVisible = false;
                    FilterHourFrom = _defaultFromTime.ToString();
                    break;
            }
        }

        /// <summary>
        /// Every validator runs even after an earlier one fails, so each group's errors are set in
        /// a single call. The ternaries only ever turn isValid from true to false: a bad price with
        /// good hours and size still ends false.
        /// </summary>
        public bool ValidateFilter()
        {
            bool isValid = true;

            isValid = ValidatePriceFilters() ? isValid : false;
            isValid = ValidateHoursFilter() ? isValid : false;
            isValid = ValidateSizeFilters() ? isValid : false;
            isValid = FilterExchangeSelectedType == null ? false : isValid;

            return isValid;
        }

        /// <summary>
        /// Follows ValidatePriceFilters and adds two one-sided modes. It returns false with no
        /// error when no size mode is chosen.
        /// </summary>
        public bool ValidateSizeFilters()
        {
            bool isValid = false;
            if (FilterSizeSelectedType == null)
                return isValid;

            switch (FilterSizeSelectedType.FilterValue)
            {
                case All:
                    LowSize = "";
                    HighSize = "";
                    FilterSizeSelectedType.FilterDescription = All;
                    isValid = true;
                    break;

                case Between:
                    // As for price, isValid starts true and each failed check drops it, so both
                    // boxes can be flagged together.
                    isValid = true;
                    if (!IsNumber(FilterSizeFrom))
                    {
                        SetError("FilterSizeFrom", InvalidSizeErrMSG);
                        isValid = false;
                    }
                    if (!IsNumber(FilterSizeTo))
                    {
                        SetError("FilterSizeTo", InvalidSizeErrMSG);
                        isValid = false;
                    }

                    // The order check needs both boxes to hold numbers. Parsing uses the current
                    // culture, so a size such as "1,000" depends on it.
                    if (isValid && (Double.Parse(FilterSizeTo) < Double.Parse(FilterSizeFrom)))
                    {
                        SetError("FilterSizeTo", InvalidFilterSizeToErrMSG);
                        isValid = false;
                    }
                    // On success both box errors are cleared and the bounds keep the raw text,
                    // while the description shows parsed numbers: "100" and "500" give "100 to
                    // 500".
                    if (isValid)
                    {
                        ClearFilterError(FilterSizeFromChangedEventArgs);
                        ClearFilterError(FilterSizeToChangedEventArgs);
                        LowSize = FilterSizeFrom;
                        HighSize = FilterSizeTo;
                        FilterSizeSelectedType.FilterDescription = string.Format("{0} to {1}", Double.Parse(FilterSizeFrom), Double.Parse(FilterSizeTo));
                    }
                    break;
                // Equal reads only FilterSizeFrom and puts its text in both bounds, so "250" gives
                // "= 250".
                case Equal:
                    if (!IsNumber(FilterSizeFrom))
                    {
                        SetError("FilterSizeFrom", InvalidSizeErrMSG);
                        break;
                    }
                    ClearFilterError(FilterSizeFromChangedEventArgs);
                    LowSize = FilterSizeFrom;
                    HighSize = FilterSizeFrom;
                    FilterSizeSelectedType.FilterDescription = string.Format("= {0}", Double.Parse(FilterSizeFrom));
                    isValid = true;
                    break;
                // Greater reads only FilterSizeFrom: "100" gives LowSize "100", HighSize "0" and
                // the description ">= 100".
                case Greater:
                    if (!IsNumber(FilterSizeFrom))
                    {
                        SetError("FilterSizeFrom", InvalidSizeErrMSG);
                        break;
                    }
                    ClearFilterError(FilterSizeFromChangedEventArgs);
                    LowSize = FilterSizeFrom;
                    HighSize = StrZero;
                    FilterSizeSelectedType.FilterDescription = string.Format(">= {0}", Double.Parse(FilterSizeFrom));
                    isValid = true;
                    break;

                // Lesser reads only FilterSizeTo, the one box it shows: "500" gives LowSize "0",
                // HighSize "500" and the description "<= 500".
                case Lesser:
                    if (!IsNumber(FilterSizeTo))
                    {
                        SetError("FilterSizeTo", InvalidSizeErrMSG);
                        break;
                    }
                    ClearFilterError(FilterSizeToChangedEventArgs);
                    LowSize = StrZero;
                    HighSize = FilterSizeTo;
                    FilterSizeSelectedType.FilterDescription = string.Format("<= {0}", Double.Parse(FilterSizeTo));
                    isValid = true;
                    break;
            }


            return isValid;
        }


        /// <summary>
        /// Uses the same reset as the price setter: the boxes go to null and their errors are
        /// cleared before visibility is set. A null or unrecognized mode leaves visibility
        /// unchanged, but the computed notices below are still raised.
        /// </summary>
        private void OnFilterSizeSelectedTypeChanged()
        {
            FilterSizeFrom = null;
            FilterSizeTo = null;
            ClearFilterError(FilterSizeFromChangedEventArgs);
            ClearFilterError(FilterSizeToChangedEventArgs);
            if (_filterSizeSelectedtype != null)
                switch (_filterSizeSelectedtype.FilterValue)
                {
                    case All:
                        IsFilterSizeFromVisible = false;
                        IsFilterSizeToVisible = false;
                        break;
                    case Between:
                        IsFilterSizeFromVisible = true;
                        IsFilterSizeToVisible = true;
                        break;
                    case Equal:
                    case Greater:
                        IsFilterSizeFromVisible = true;
                        IsFilterSizeToVisible = false;
                        break;
                    // Lesser is the only mode that shows the To box alone, which matches
                    // ValidateSizeFilters reading FilterSizeTo for it.
                    case Lesser:
                        IsFilterSizeFromVisible = false;
                        IsFilterSizeToVisible = true;
                        break;
                }
            // Raising the bool IsSizeFilterBetweenSelected property that holds the value if Between option is selected
            RaisePropertyChanged(IsSizeFilterBetweenSelectedChangedEventArgs);
            // ShowSharesLabel and SharesContractsLabel have no backing fields, so their change
            // notices are sent here after the visibility flags change.
            RaisePropertyChanged(ShowSharesLabelChangedEventArgs);
            RaisePropertyChanged(SharesContractsLabelChangedEventArgs);
        }

        /// <summary>
        /// Clears the error keyed by the args' PropertyName and then raises those same args, so a
        /// cleared error is always followed by a change notice for that property.
        /// </summary>
        private void ClearFilterError(PropertyChangedEventArgs eventArgs)
        {
            ClearError(eventArgs.PropertyName);
            RaisePropertyChanged(eventArgs);
        }

        /// <summary>
        /// Uses Double.TryParse with the current culture and its default number styles. Null, empty
        /// text and "abc" fail, while negative values and exponent forms such as "1e3" pass.
        /// </summary>
        private static bool IsNumber(string value)
        {
            double number;
            return Double.TryParse(value, out number);
        }
    }
}
