/*
 * Holds the state behind the Trade Armor ticket: three Trade objects (a single order plus an upper
 * and a lower leg), their TradeArmorTradeItem wrappers, GTC expiration, support/resistance values
 * and the orders and price triggers that belong to the current symbol. The class is exported
 * through MEF as a non-shared part, so each import gets its own instance, and it is partial, so
 * its members are spread across several files. The constructor builds the three trades, subscribes
 * a separate change handler to each, hands them to TradeArmorTradeLists and fills the GTC time
 * list. Most setters compare, store and raise PropertyChanged with one of the name constants, so
 * bindings refresh only on a real change. The GTC setters also copy their value onto the single
 * trade item and into ToolLayoutProperties.ToolContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.Ralrivik.Commons.Services.Recognia;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Trade Armor ViewModel responsible for populating trade three-sided slider and
    /// alert states from the ITradeArmorView.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), Export(typeof(ITradeArmorViewModel))]
    public partial class TradeArmorViewModel : BaseQuoteViewModel, ITradeArmorViewModel
    {
        #region Fields

        #region String Constants

        // user interface element names
        private const string LowerBracketOrder = "LowerBracketOrder";
        /// <summary>
        /// The bracket names pair with LowerBracketOrder to tell the two legs of a bracket apart.
        /// </summary>
        private const string UpperBracketOrder = "UpperBracketOrder";
        /// <summary>
        /// Times are kept as display text, so any code that compares them with a clock time has to
        /// parse them first.
        /// </summary>
        private const string DayStartTime = "10:00 AM";
        private const string DayEndTime = "4:00 PM";
        private const string EarlyCloseDayEndTime = "1:00 PM";
        private const string ToolName = "Trade Armor";

        // error messages
        private const string ErrorMsgOptionSymbol = "Options not supported";
        /// <summary>
        /// One message per security kind the tool turns away, shown in place of trade entry.
        /// </summary>
        private const string ErrorMsgIndexSymbol = "Indices not supported";
        private const string ErrorMsgMutualFundSymbol = "Mutual funds not supported";
        private const string ErrorMsgInternationalSymbol = "International symbols not supported";
        private const string ErrorMsgCurrencySymbol = "Currencies not supported";

        // property names
        private const string PropertyNameAccounts = "Accounts";
        /// <summary>
        /// Each value must match the bound property name exactly, because RaisePropertyChanged gets
        /// only this string; renaming a property without its constant stops its binding from
        /// updating, with no error.
        /// </summary>
        private const string PropertyNamePositions = "Positions";
        private const string PropertyNameOrders = "Orders";
        private const string PropertyNamePriceTriggers = "PriceTriggers";
        private const string PropertyNameSymbol = "Symbol";
        private const string PropertyNameChartModel = "ChartModel";
        private const string ProperyNameTradableAccounts = "TradableAccounts";
        private const string PropertyNameSelectedAccount = "SelectedAccount";
        private const string PropertyNameHasQuote = "HasQuote";
        private const string PropertyNameResistance = "Resistance";
        private const string PropertyNameSupport = "Support";
        private const string PropertyNameRecommendedStop = "RecommendedStop";
        private const string PropertyNameSupportResistanceHoldingPeriods = "SupportResistanceHoldingPeriods";
        private const string PropertyNameRecommendedStops = "RecommendedStops";
        private const string PropertyNameTradePreferences = "TradePreferences";
        private const string PropertyNameOrderQuantity = "OrderQuantity";
        private const string PropertyNameOrderAction = "OrderAction";
        private const string PropertyNameOrderTypeTop = "OrderTypeTop";
        private const string PropertyNameOrderTypeBottom = "OrderTypeBottom";
        private const string PropertyNameOrderTIF = "OrderTIF";
        private const string PropertyNameOrderCondition = "OrderCondition";
        private const string PropertyNameOrderPriceTop = "OrderPriceTop";
        private const string PropertyNameOrderPriceBottom = "OrderPriceBottom";
        private const string PropertyNameSnapPoints = "SnapPoints";
        private const string PropertyNameSelectedSupportResistanceHoldingPeriod = "SelectedSupportResistanceHoldingPeriod";
        private const string PropertyNameChartTimeFrequencies = "ChartTimeFrequencies";
        private const string PropertyNameSelectedChartTimeFrequency = "SelectedChartTimeFrequency";
        private const string PropertyNameBlackoutDates = "BlackoutDates";
        private const string PropertyNameGTCTime = "GTCTime";
        private const string PropertyNameGTCDate = "GTCDate";
        private const string PropertyNameShowCustomGTC = "ShowCustomGTC";
        private const string PropertyNamePreviewFieldHeight = "PreviewFieldHeight";
        private const string PropertyNameOwnedShares = "OwnedShares";
        private const string PropertyNameOwnedSharesLongDescription = "OwnedSharesLongDescription";
        private const string PropertyNamePosition = "Position";
        private const string PropertyNameTradeTitle = "TradeTitle";
        private const string PropertyNameBalances = "Balances";
        private const string PropertyNameIsWarningPresent = "IsWarningPresent";
        private const string PropertyNameIsETFProspectusLinkVisible = "IsETFProspectusLinkVisible";
        private const string PropertyNameWarningMessage = "WarningMessage";
        private const string PropertyNameCanSkipPreview = "CanSkipPreview";
        private const string PropertyNameDisplayTrailingDetails = "DisplayTrailingDetails";
        private const string PropertyNameIsTradeContainerVisible = "IsTradeContainerVisible";
        private const string PropertyNameSeedBidAsk = "SeedBidAsk";
        private const string PropertyNameContextualPosition = "ContextualPosition";
        /// <summary>
        /// The TradeItem prefix only groups these constants; their values drop it, so
        /// PropertyNameTradeItemQuantity is just "Quantity".
        /// </summary>
        private const string PropertyNameTradeItemIsTradeTypeVisible = "IsTradeTypeVisible";
        private const string PropertyNameTradeItemTradeAction = "TradeAction";
        private const string PropertyNameTradeItemTradeState = "TradeState";
        private const string PropertyNameTradeItemOrderType = "OrderType";
        private const string PropertyNameTradeItemTradeType = "TradeType";
        private const string PropertyNameTradeItemIsReplace = "IsReplace";
        private const string PropertyNameTradeItemQuantity = "Quantity";
        private const string PropertyNameTradeItemTIF = "TIF";
        private const string PropertyNameTradeItemCondition = "Condition";
        private const string PropertyNameTradeItemLimitStopPrice = "LimitStopPrice";
        private const string PropertyNameTradeItemStopPrice = "StopPrice";
        private const string PropertyNameTradeItemAmount = "Amount";
        private const string PropertyNameTradeItemBasedOn = "BasedOn";
        private const string PropertyNameTradeItemAccountData = "AccountData";
        private const string PropertyNameTradeItemGtcExpirationDate = "GtcExpirationDate";
        private const string PropertyNameTradeItemGtcExpirationTime = "GtcExpirationTime";
        private const string PropertyNameLaunchPrice = "LaunchPrice";
        private const string PropertyNameDetailsControlPrice = "DetailsControlPrice";
        private const string PropertyNameIsLaunchTradeAndAlertControlVisible = "IsLaunchTradeAndAlertControlVisible";
        private const string PropertyNameTradeTicketContainerState = "TradeTicketContainerState";
        private const string PropertyNameTATradeItem = "TATradeItem";
        private const string PropertyNameTATradeItemUpper = "TATradeItemUpper";
        private const string PropertyNameTATradeItemLower = "TATradeItemLower";
        private const string PropertyNameTradeArmorAction = "TradeArmorAction";
        private const string PropertyNameConditionalTradeType = "ConditionalTradeType";

        // PnC ititle text constants
        private const string TradeTitleEdit = "TRADE";
        /// <summary>
        /// Titles come in pairs, a plain one and a Replace one, for each of the edit, verify and
        /// confirm steps.
        /// </summary>
        private const string TradeTitleEditReplace = "CANCEL & REPLACE";
        private const string TradeTitleVerify = "TRADE PREVIEW";
        private const string TradeTitleVerifyReplace = "CANCEL & REPLACE PREVIEW";
        private const string TradeTitleConfirm = "ORDER RECEIVED";
        private const string TradeTitleConfirmReplace = "CANCEL & REPLACE CONFIRMATION";

        // reference tp xaml file names for trade ticket states
        private const string TradeTicketNone = "None";
        /// <summary>
        /// These values go into TradeTicketContainerState; each step has a plain, a Replace, an OCO
        /// and an OCO Replace form, plus None.
        /// </summary>
        private const string TradeTicketEdit = "Edit";
        private const string TradeTicketReplaceEdit = "ReplaceEdit";
        private const string TradeTicketVerify = "Verify";
        private const string TradeTicketReplaceVerify = "ReplaceVerify";
        private const string TradeTicketConfirm = "Confirm";
        private const string TradeTicketReplaceConfirm = "ReplaceConfirm";
        private const string TradeTicketOCOEdit = "OCOEdit";
        private const string TradeTicketOCOReplaceEdit = "OCOReplaceEdit";
        private const string TradeTicketOCOVerify = "OCOVerify";
        private const string TradeTicketOCOReplaceVerify = "OCOReplaceVerify";
        private const string TradeTicketOCOConfirm = "OCOConfirm";
        private const string TradeTicketOCOReplaceConfirm = "OCOReplaceConfirm";
        #endregion

        #region ObservableCollections

        /// <summary>
        /// Readonly so the view stays bound to one instance; contents change in place and reach the
        /// UI through ContextualOrders.
        /// </summary>
        private readonly ObservableCollection<TradeArmorOrderStatus> _contextualOrders =
            new ObservableCollection<TradeArmorOrderStatus>();

        /// <summary>
        /// Exposed unchanged through TradeArmorTradeItems, so callers edit this same instance.
        /// </summary>
        private readonly ObservableCollection<TradeArmorTradeItem> _tradeArmorTradeItems =
            new ObservableCollection<TradeArmorTradeItem>();

        /// <summary>
        /// Exposed through ContextualPriceTriggers on the same single-instance terms as the orders.
        /// </summary>
        private readonly ObservableCollection<TradeArmorPriceTrigger> _contextualPriceTriggers =
            new ObservableCollection<TradeArmorPriceTrigger>();

        #endregion

        #region Readonly Fields

        // snap points placeholder
        private PriceSliderBarSnapPoints _snapPoints = new PriceSliderBarSnapPoints();

        // store the previous order type per trade item so toggle can switch between Limit and Stop orders
        private readonly Dictionary<Trade, Trade.OrderTypes> _previousOrderType =
            new Dictionary<Trade, Trade.OrderTypes>();
        #endregion

        #region ReadOnlyObservableCollections

        /// <summary>
        /// Read-only views over order, account and trigger data; this class can read them but
        /// cannot add or remove items.
        /// </summary>
        private ReadOnlyObservableCollection<OrderStatus> _orders;
        private ReadOnlyObservableCollection<Account> _accounts;
        private ReadOnlyObservableCollection<PriceTrigger> _priceTriggers;
        #endregion

        #region Models and Lists

        // manages access to the preferences file for support/resistance holding periods and chart time frequencies
        private ITradePreferences _tradePreferences;

        /// <summary>
        /// Chart view model whose change is announced with PropertyNameChartModel.
        /// </summary>
        private ITabChartViewModel _chartModel;

        /// <summary>
        /// Single-order trade, created once in the constructor; the GTC setters write its
        /// expiration fields directly.
        /// </summary>
        private readonly Trade _tradeItem;

        /// <summary>
        /// Upper leg, created alongside the single trade and watched by its own handler.
        /// </summary>
        private readonly Trade _tradeItemUpper;

        /// <summary>
        /// Lower leg, set up like the upper one.
        /// </summary>
        private readonly Trade _tradeItemLower;

        /// <summary>
        /// Wrapper published through TATradeItem; replacing it raises a change only when the
        /// reference differs.
        /// </summary>
        private TradeArmorTradeItem _taTradeItem;

        private TradeArmorTradeItem _taTradeItemUpper;

        private TradeArmorTradeItem _taTradeItemLower;

        /// <summary>
        /// Kind of conditional trade, announced under ConditionalTradeType.
        /// </summary>
        private TradeArmorConditionalType _conditonalType;

        /// <summary>
        /// Built in the constructor from the three trades, in the order single, lower, upper.
        /// </summary>
        private readonly TradeArmorTradeLists _tradeLists;

        /// <summary>
        /// Account chosen for the trade; its change is announced as SelectedAccount.
        /// </summary>
        private Account _selectedAccount;

        /// <summary>
        /// Backing field of Position.
        /// </summary>
        private Position _position;

        /// <summary>
        /// Balances of the selected account, announced under Balances.
        /// </summary>
        private AccountBalances _balances;

        // denotes the selected holding period duration for support/resistance data
        private SupportResistanceHoldingPeriod _selectedSupportResistanceHoldingPeriod;

        // denotes the selected chart time frequency for advanced chart
        private TradeArmorChartTimeFrequency _selectedChartTimeFrequency;

        // placeholder for all available calendar blackout dates
        private CalendarBlackoutDatesCollection _blackoutDates;

        // placeholder for trade items containing open/fill orders and price triggers
        private Position _contextualPosition;

        // available support/resistance holding periods
        private List<SupportResistanceHoldingPeriod> _supportResistanceHoldingPeriods;

        // available chart time frequencies for advanced chart
        private List<TradeArmorChartTimeFrequency> _chartTimeFrequencies;

        /// <summary>
        /// Backing field of RecommendedStops.
        /// </summary>
        private List<RecogniaStop> _recommendedStops;

        /// <summary>
        /// Position collections keyed by a string.
        /// </summary>
        private IDictionary<string, ReadOnlyObservableCollection<Position>> _positions;

        #endregion

        #region Commands

        /// <summary>
        /// Backing fields for the commands the view binds to for symbol entry, submission, editing,
        /// cancelling and launching trades or alerts.
        /// </summary>
        private ICommand _setSymbolCommand;

        private ICommand _submitOCOCommand;

        private ICommand _submitTradeCommand;

        private ICommand _exchangeTradedFundProspectusCommand;

        private ICommand _setGTCDateTimeCommand;

        private ICommand _closeTradeCommand;

        private ICommand _editTradeCommand;

        private ICommand _clearTradeCommand;

        private ICommand _newTradeCommand;

        private ICommand _replaceTradeCommand;

        private ICommand _setLaunchPriceCommand;

        private ICommand _launchAlertCommand;

        private ICommand _launchControlCollapsedCommand;

        private ICommand _launchTradeFromBidCommand;

        private ICommand _launchTradeFromAskCommand;

        private ICommand _cancelOrderCommand;

        private ICommand _deletePriceTriggerCommand;

        #endregion

        #region Enums

        /// <summary>
        /// Order settings in Trade enum form; there is a separate order type for the top and the
        /// bottom price.
        /// </summary>
        private Trade.Actions _orderAction;

        private Trade.OrderTypes _orderTypeTop;

        private Trade.OrderTypes _orderTypeBottom;

        private Trade.TIFs _orderTIF;

        private Trade.Conditions _orderCondition;

        #endregion

        #region class values

        /// <summary>
        /// Prices for the top and bottom of the slider, announced as OrderPriceTop and
        /// OrderPriceBottom.
        /// </summary>
        private double _orderPriceTop;

        private double _orderPriceBottom;

        /// <summary>
        /// Backing field for the resistance value, the counterpart of Support.
        /// </summary>
        private double _resistance;

        private double _support;

        /// <summary>
        /// Stop value announced as RecommendedStop.
        /// </summary>
        private double _recommendedStop;

        /// <summary>
        /// Backing field of PreviewFieldHeight.
        /// </summary>
        private double _previewFieldHeight;

        /// <summary>
        /// Price used when a trade or alert is launched, announced as LaunchPrice.
        /// </summary>
        private double _launchPrice;

        private double _detailsControlPrice;

        /// <summary>
        /// Current symbol text, announced as Symbol.
        /// </summary>
        private string _symbol;

        /// <summary>
        /// Text shown when a warning is present, announced as WarningMessage.
        /// </summary>
        private string _warningMessage;

        /// <summary>
        /// Backing field of TradeTicketContainerState; holds one of the TradeTicket constants.
        /// </summary>
        private string _tradeTicketContainerState;

        /// <summary>
        /// Whether a quote is available, announced as HasQuote.
        /// </summary>
        private bool _hasQuote;

        private bool _showCustomGTC;

        private bool _isTradeContainerVisible;

        private bool _isLaunchTradeAndAlertControlVisible;

        /// <summary>
        /// Starts as TradeTitleEdit, so a new ticket shows the plain "TRADE" title until its state
        /// changes.
        /// </summary>
        private string _tradeTitle = TradeTitleEdit;

        /// <summary>
        /// A long, so order sizes are whole numbers.
        /// </summary>
        private long _orderQuantity;

        /// <summary>
        /// Selected GTC time entry; null means no time is chosen.
        /// </summary>
        private TimeMenuItem _gtcTime;

        /// <summary>
        /// Nullable so "no GTC date" can be held separately from a real date.
        /// </summary>
        private DateTime? _gtcDate;
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// MEF creates the instance with this parameterless constructor; imported properties such
        /// as SessionModelData are set only after it returns, so it must not use them.
        /// </summary>
        public TradeArmorViewModel()
        {
            // Sets the name under which this tool is reported as in use.
            ToolsInUseName = ToolName;

            // Each leg is its own Equity Trade, so the three hold prices and settings
            // independently.
            _tradeItem = new Trade(Trade.TradeCategoryTypes.Equity, false);
            // Amounts stay when the order type changes, so a toggle between Limit and Stop keeps
            // the entered prices.
            TradeItem.ClearAmountsOnOrderTypeChange = false;
            // Each trade gets its own handler, so a change can be told apart by the leg it came
            // from.
            TradeItem.PropertyChanged += TradeItem_PropertyChanged;

            _tradeItemUpper = new Trade(Trade.TradeCategoryTypes.Equity, false);
            TradeItemUpper.ClearAmountsOnOrderTypeChange = false;
            TradeItemUpper.PropertyChanged += TradeItemUpper_PropertyChanged;

            _tradeItemLower = new Trade(Trade.TradeCategoryTypes.Equity, false);
            TradeItemLower.ClearAmountsOnOrderTypeChange = false;
            TradeItemLower.PropertyChanged += TradeItemLower_PropertyChanged;

            // The lists object gets references to the same trades this class edits, not copies.
            _tradeLists = new TradeArmorTradeLists(_tradeItem, _tradeItemLower, _tradeItemUpper);
            // Runs last, after the trades exist, to fill GTCTimeList.
            FillGTCTimeList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// name of the current trade ticket state
        /// </summary>
        public string TradeTicketContainerState
        {
            get { return _tradeTicketContainerState; }
            set
            {
                // String comparison is by value, so setting the same state name again raises
                // nothing.
                if (_tradeTicketContainerState != value)
                {
                    _tradeTicketContainerState = value;
                    RaisePropertyChanged(PropertyNameTradeTicketContainerState);
                }
            }
        }

        #region TradeItems/TradeArmorTradeItems properties
        public TradeArmorTradeItem TATradeItem
        {
            get { return _taTradeItem; }
            set
            {
                // Compared by reference: assigning an equal but different instance still raises a
                // change.
                if (!ReferenceEquals(_taTradeItem, value))
                {
                    _taTradeItem = value;
                    RaisePropertyChanged(PropertyNameTATradeItem);
                }
            }
        }

        public TradeArmorTradeItem TATradeItemUpper
        {
            get { return _taTradeItemUpper; }
            set
            {
                if (!ReferenceEquals(_taTradeItemUpper, value))
                {
                    _taTradeItemUpper = value;
                    RaisePropertyChanged(PropertyNameTATradeItemUpper);
                }
            }
        }

        public TradeArmorTradeItem TATradeItemLower
        {
            get { return _taTradeItemLower; }
            set
            {
                if (!ReferenceEquals(_taTradeItemLower, value))
                {
                    _taTradeItemLower = value;
                    RaisePropertyChanged(PropertyNameTATradeItemLower);
                }
            }
        }

        /// <summary>
        /// Expression-bodied getter that always returns the same readonly collection.
        /// </summary>
        public ObservableCollection<TradeArmorTradeItem> TradeArmorTradeItems => _tradeArmorTradeItems;

        public bool IsTradeContainerVisible
        {
            get { return _isTradeContainerVisible; }

            set
            {
                // The change is raised only when the flag actually flips.
                if
                (value != _isTradeContainerVisible)
                {
                    _isTradeContainerVisible = value;
                    RaisePropertyChanged(PropertyNameIsTradeContainerVisible);
                    // SeedBidAsk is raised too, because bindings on it depend on whether the
                    // container is visible.
                    RaisePropertyChanged(PropertyNameSeedBidAsk);
                }
            }
        }
        #endregion

        public Position Position
        {
            get { return _position; }

            set
            {
                // The static object.Equals copes with null on either side, so clearing an already
                // empty position raises nothing.
                if (Equals(_position, value)) return;
                _position = value;
                RaisePropertyChanged(PropertyNamePosition);
            }
        }

        /// <summary>
        /// Lazy import, so the orders preferences are created only on first use of Value.
        /// </summary>
        [Import]
        public Lazy<IOrdersPreferences> OrderPreferences { get; set; }

        /// <summary>
        /// TRADE/REPLACE LABELS
        /// </summary>
        public string TradeTitle
        {
            get { return _tradeTitle; }
            set
            {
                // Same-value assignments are ignored, so switching to the title already shown
                // raises nothing.
                if (_tradeTitle == value)
                    return;

                _tradeTitle = value;
                RaisePropertyChanged(PropertyNameTradeTitle);
            }
        }

        /// <summary>
        /// height value in pixels that is passed in by the view when user switches between edit/verify/confirm tabs (used to determine if scrolling to top of PnC is required)
        /// </summary>
        public double PreviewFieldHeight
        {
            get { return _previewFieldHeight; }

            set
            {
                // object.Equals on boxed doubles counts NaN as equal to NaN, so setting NaN twice
                // raises only once.
                if (Equals(_previewFieldHeight, value))
                    return;
                _previewFieldHeight = value;
                RaisePropertyChanged(PropertyNamePreviewFieldHeight);
            }
        }

        /// <summary>
        /// the IncrementValue to be used for up/down arrow keys on the PriceRangeTrigger
        /// </summary>
        public double IncrementValue
        {
            get
            {
                // The checks run in order, so a missing trade or security falls through to the
                // default step.
                if (TradeItem != null && TradeItem.Security != null &&
                    TradeItem.Security.Type == SecurityType.MutualFund)
                    return 1.0;
                // Mutual funds step by 1.0; anything else, or no security at all, steps by 100.0.
                return 100.0;
            }
        }

        public bool ShowCustomGTC
        {
            get { return _showCustomGTC; }
            set
            {
                if (value == _showCustomGTC)
                    return;

                _showCustomGTC = value;
                RaisePropertyChanged(PropertyNameShowCustomGTC);
            }
        }

        public DateTime CurrentDate
        {
            // When DratefenTime is null this returns default(DateTime), that is 01/01/0001, not
            // today.
            get { return SessionModelData.DratefenTime ?? default(DateTime); }
        }

        public TimeMenuItem GTCTime
        {
            get
            {
                return _gtcTime;
            }
            set
            {
                // Works out the time the trade item should end up holding: null when the item is
                // cleared.
                DateTime? newExpirationTime = value == null ? (DateTime?)null : value.DateTimeItem;
                // Returns early only if both the item and the trade's stored time already match.
                // Reassigning the same item still copies its time onto the trade if the two have
                // drifted apart.
                if (Equals(_gtcTime, value) && newExpirationTime == _tradeItem.GtcExpirationTime)
                {
                    return;
                }
                _gtcTime = value;
                // The trade item and the layout context get the same value, so the saved layout
                // and the order agree.
                _tradeItem.GtcExpirationTime = _gtcTime == null ? (DateTime?)null : _gtcTime.DateTimeItem;
                ToolLayoutProperties.ToolContext[PropertyNameGTCTime] = _gtcTime == null ? (DateTime?)null : _gtcTime.DateTimeItem;
                RaisePropertyChanged(PropertyNameGTCTime);
            }
        }

        public DateTime? GTCDate
        {
            get
            {
                return _gtcDate;
            }
            set
            {
                // As with GTCTime, returns only when both the field and the trade item already
                // hold this date; otherwise it resyncs them.
                if (_gtcDate == value && _tradeItem.GtcExpirationDate == value)
                {
                    return;
                }
                _gtcDate = value;
                _tradeItem.GtcExpirationDate = _gtcDate;
                ToolLayoutProperties.ToolContext[PropertyNameGTCDate] = _gtcDate;
                // SetGTCDateTime(true) runs after the trade and the layout context are updated and
                // before the GTCDate change is raised.
                SetGTCDateTime(true);
                RaisePropertyChanged(PropertyNameGTCDate);
            }
        }

        /// <summary>
        /// Imported by MEF; CurrentDate reads from it, so it must be set before that getter runs.
        /// </summary>
        [Import]
        public SessionModel SessionModelData { get; set; }

        //Global time list
        public ObservableCollection<TimeMenuItem> GTCTimeList { get; set; }

        public CalendarBlackoutDatesCollection BlackoutDates
        {
            get { return _blackoutDates; }
            set
            {
                // Compared by reference, so a new collection with the same dates is still
                // announced.
                if (ReferenceEquals(_blackoutDates, value))
                    return;

                _blackoutDates = value;
                RaisePropertyChanged(PropertyNameBlackoutDates);
            }
        }

        /// <summary>
        /// Auto-property with no change notification, so replacing it does not refresh views bound
        /// to it.
        /// </summary>
        public TradeArmorSupportResistance TradeArmorSupportResistance { get; set; }

        /// <summary>
        /// Returns the readonly field, so bindings see in-place changes through CollectionChanged.
        /// </summary>
        public ObservableCollection<TradeArmorOrderStatus> ContextualOrders
        {
            get { return _contextualOrders; }
        }

        public ObservableCollection<TradeArmorPriceTrigger> ContextualPriceTriggers
        {
            get { return _contextualPriceTriggers; }
        }

        /// <summary>
        /// list of the recommended stops from recognia data
        /// </summary>
        public List<RecogniaStop> RecommendedStops
        {
            // Backing list for the stops; changing its contents in place raises nothing, only
            // assigning a new list does.
            get { return _recommendedStops; }

            set
            {
                // Compared by reference, so a rebuilt list with the same stops still raises a
                // change.
                if (ReferenceEquals(_recommendedStops, value))
                    return;

                _recommendedStops = value;
                RaisePropertyChanged(PropertyNameRecommendedStops);
            }
        }

        /// <summary>
        /// displayable support value for trade summary mouse over
        /// </summary>
        public double Support
        {
            get { return _support; }

            set
            {
                // Double.Epsilon is the smallest positive double, so in practice only an exact
                // match returns: 10.0 to 10.0 gives a difference of 0 and returns. Any comparison
                // with NaN is false, so a NaN value always returns and is never stored.
                if (!(Math.Abs(_support - value) > Double.Epsilon))
                    return;

                _support = value;
                RaisePropertyChanged(PropertyNameSupport);
            }
        }

        #endregion
    }
}
