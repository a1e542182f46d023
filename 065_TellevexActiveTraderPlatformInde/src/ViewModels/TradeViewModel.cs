/*
 * A trade-ticket view model that keeps the chosen symbol, account, balances, position and a single
 * Trade object, and derives display text and flags from them. MEF exports it as ITradeViewModel
 * with a non-shared creation policy, so each import receives its own instance. The constructor
 * stores the injected services and subscribes to change notifications from itself, from the trade
 * and from the trade preferences. Changing Symbol or AccountData pushes the new value into the
 * trade and resets tax lots. OwnedShares, CanTradeSpecificLots and EstimatedOrderValue are then
 * recomputed from TradeItem, PositionData and Quote each time they are read.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.Kali.Common;
    using Tellevex.Kali.Common.Abstractions;

    using ICommand = System.Windows.Input.ICommand;
    using MidpointRounding = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions.MidpointRounding;

    [Export(typeof(ITradeViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TradeViewModel : BaseQuoteViewModel, ITradeViewModel, ITaxLotsViewModel
    {
        #region Privatetypes
        private const string ShortValue = "Short";

        private const string LongValue = "Long";

        private const string NAValue = "N/A";

        private const string DayStartTime = "10:00 AM";

        private const string DayEndTime = "4:00 PM";

        private const string EarlyCloseDayEndTime = "1:00 PM";

        private const string DefaultTaxLotsMissingMessage =
            "Tax lot information not available, your default lot relief method will be used. If " +
            "you wish to specify tax lots, you may do so after placing this order by contacting a Contoso representative.";

        private const string DefaultUnspecifiedSharesMessage = "Unspecified shares will be sold based on your default relief method.";

        private const string InvalidDateMessage = "Please enter a valid date";

        private const int GTC_EXPIRY_DAYS = 181;

        /// <summary>
        /// Starting value for PreviewFieldHeight, assigned as the last step of the constructor.
        /// </summary>
        private const int DefaultPreviewFieldHeight = 260;

        private const int GTCFieldHeight = 26;

        private const int WarningHeight = 54;
        #endregion

        #region Private Members

        private string _symbol;

        private string _mfExchangeSymbol;

        private Account _accountData;
        /// <summary>
        /// Collection view whose current items, with its filter and sort applied, are copied out by
        /// TradableAccountList on every read.
        /// </summary>
        private ICollectionView _tradableAccountList;

        private AccountBalances _balances;

        private Position _positionData;

        private ReadOnlyObservableCollection<Position> _positions;

        private string _tradeToolTitle = "TRADE";

        private Trade _tradeItem;

        private bool _isTaxLotIndicatorVisible;

        private ITradePreferences _tradePreference;

        private IGlobalPreferences _globalPreferences;

        private IAccountService _accountService;

        private bool _isSourceTaxLotWindow;

        private ReadOnlyObservableCollection<TaxLot> _taxLots;

        private string _warningMessage;

        private double _longTermGL;

        private double _shortTermGL;

        private double _unrealizedGL;

        private bool _isTaxLotsLoaded;

        private long _specifiedShares;

        private string _taxLotsMissingMessage;

        private SortDescription _defaultTradeLotsSortDescription;

        private bool _showCustomGTC;

        private DateTime? _gtcDate;

        private TimeMenuItem _gtcTime;

        /// <summary>
        /// Seeded expiration date and time stay null until something assigns them.
        /// </summary>
        private DateTime? _seededGTCExpirationDate = null;

        private DateTime? _seededGTCExpirationTime = null;

        private bool _isDefaultCustomTIFSelected;

        private CalendarBlackoutDatesCollection _blackoutDates;

        #region Commands
        private ICommand _tradeOrderCommand;

        private ICommand _prospectusCommand;

        private ICommand _exchangeTradedFundProspectusCommand;

        private ICommand _clearTradeCommand;

        private ICommand _newTradeCommand;

        private ICommand _editTradeCommand;

        private ICommand _symbolGoCommand;

        private ICommand _mfSymbolGoCommand;

        private ICommand _returnToTradeommand;

        private ICommand _taxLotsSortingCommand;

        private ICommand _taxLotsLoadedCommand;

        private ICommand _mutualFundLoadAndFeeCommand;

        private ICommand _loadedCommand;

        private ICommand _openHelpCommand;

        private ICommand _selectItemCommand;

        /// <summary>
        /// Held as the concrete OpenTaxLotsCommand rather than ICommand, and built in the
        /// constructor with this view model as its owner.
        /// </summary>
        private OpenTaxLotsCommand _taxLotsCommand;

        private ICommand _hardToBorrowCommand;

        private ICommand _closeCommand;
        #endregion
        private bool _dialogResult;

        /// <summary>
        /// While false, a Symbol change keeps the trade's current entries instead of clearing them;
        /// see the Symbol setter.
        /// </summary>
        private bool _isSeedingComplete;

        private double _previewFieldHeight;

        /// <summary>
        /// Cached event args for the share-text notifications, so raising them reuses one instance
        /// instead of allocating new args each time.
        /// </summary>
        protected PropertyChangedEventArgs OwnedSharesPropertyChangedEventArg = new PropertyChangedEventArgs("OwnedShares");

        protected PropertyChangedEventArgs OwnedSharesLongDescriptionPropertyChangedEventArg =
            new PropertyChangedEventArgs("OwnedSharesLongDescription");
        #endregion

        #region Constructor
        /// <summary>
        /// MEF calls this constructor and supplies every parameter from the container; the property
        /// imports below are set only after it returns, so they cannot be used here.
        /// </summary>
        [ImportingConstructor]
        public TradeViewModel(
            IAccountService accountservice,
            ITradePreferences tradePreferences,
            IGlobalPreferences globalPreferences,
            IConfiguration configuration,
            IBalancesService balanceService,
            IPositionsService positionService,
            ITradeService tradeService,
            ITaxLotService taxLotService,
            SessionModel sessionModelData,
            IHardToBorrowService hardToBorrowService,
            ILog logger)
        {
            this.Logger = logger;
            this.Configuration = configuration;
            this.BalanceService = balanceService;
            this.PositionService = positionService;
            this.TradeService = tradeService;
            this.TaxLotService = taxLotService;
            this.SessionModelData = sessionModelData;
            this.HardToBorrowService = hardToBorrowService;
            this.UseExplicitValidation = true;
            // The trade must exist before the subscription below, because the handler is attached
            // to this particular instance; it starts in the equity, option and ETF category.
            this.TradeItem = new Trade(Trade.TradeCategoryTypes.EquityOptionETF, false);
            this._tradePreference = tradePreferences;
            this._globalPreferences = globalPreferences;
            this._accountService = accountservice;
            // Subscribed before the remaining setters run, so any notifications they raise already
            // reach this handler.
            this.PropertyChanged += this.OnTradeViewModelPropertyChanged;
            this.TradeItem.PropertyChanged += this.OnTradeItemPropertyChanged;
            ((INotifyPropertyChanged)this._tradePreference).PropertyChanged += this.OnTradePreferencePropertyChanged;
            // Starting in Edit state keeps IsWarningPresent false until the trade leaves editing.
            this.TradeItem.TradeState = Trade.TradeOperationType.Edit;
            this.IsTaxLotsLoaded = true;
            this.TaxLots = null;
            // CanSkipPreview reads _tradePreference, which is only assigned above, so bindings are
            // told to read it again now.
            this.RaisePropertyChanged("CanSkipPreview");

            this.ToolsInUseName = "Trade";
            // Each tax-lot command receives this view model as its target.
            this._taxLotsCommand = new OpenTaxLotsCommand(this);
            this._taxLotsLoadedCommand = new TaxLotsLoadedCommand(this);
            this._taxLotsSortingCommand = new TaxLotsSortingCommand(this);
            this._returnToTradeommand = new CloseTaxLotsCommand(this);

            this.FillGTCTimeList();

            this.PreviewFieldHeight = DefaultPreviewFieldHeight;
        }
        #endregion

        #region Imports
        /// <summary>
        /// Lazy imports are not resolved until Value is first read, so creating the view model does
        /// not instantiate these services.
        /// </summary>
        [Import]
        public Lazy<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences.IOrdersPreferences> OrderPreferences { get; set; }

        [Import]
        public Lazy<ITradingProfileService> TradingProfileService { get; set; }

        public IConfiguration Configuration { get; set; }

        public ILog Logger { get; set; }

        public IBalancesService BalanceService { get; set; }

        public IPositionsService PositionService { get; set; }

        public ITradeService TradeService { get; set; }

        public ITaxLotService TaxLotService { get; set; }

        public SessionModel SessionModelData { get; set; }

        #endregion

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the symbol.
        /// </summary>
        public string Symbol
        {
            get
            {
                return this._symbol;
            }

            set
            {
                // Work runs only on a real change, so assigning the current symbol again leaves
                // the trade and tax lots untouched.
                if (this._symbol != value)
                {
                    // Before seeding has finished, the incoming symbol belongs to the seeded
                    // trade, so clearing here would wipe the seeded values.
                    if (this._isSeedingComplete)
                    {
                        this.TradeItem.Clear(true);
                    }

                    // Any loaded tax lots belong to the previous symbol.
                    this.TaxLots = null;
                    this._symbol = value;

                    // The MFExchangeSymbol setter also writes DisplaySymbol, which here blanks it;
                    // the check just below puts the new symbol back, so these two steps must stay
                    // in this order.
                    if (!string.IsNullOrEmpty(this.MFExchangeSymbol))
                    {
                        this.MFExchangeSymbol = string.Empty;
                    }

                    if (this.DisplaySymbol != value)
                    {
                        this.DisplaySymbol = value;
                    }

                    // Only a linked tool shares its symbol with the other tools through the global
                    // context.
                    if (this.ToolLayoutProperties.IsLinked)
                    {
                        this.GlobalContext.Symbol = this.DisplaySymbol;
                    }


                    // The stored symbol takes whatever DisplaySymbol holds after the assignments
                    // above, so the field, the tool context and the raised notification all agree
                    // with the displayed value.
                    this._symbol = this.DisplaySymbol;
                    this.ToolLayoutProperties.ToolContext["PrimarySymbol"] = this._symbol;
                    this.RaisePropertyChanged("Symbol");
                }
            }
        }

        /// <summary>
        /// Gets or sets the MFExchangeSymbol.
        /// </summary>
        public string MFExchangeSymbol
        {
            get
            {
                return this._mfExchangeSymbol;
            }

            set
            {
                // An exchange target is ignored while no primary symbol is set, and the same guard
                // applies when clearing it.
                if (this._mfExchangeSymbol != value && !string.IsNullOrWhiteSpace(this.Symbol))
                {
                    this._mfExchangeSymbol = value;
                    this.ClearError("MFExchangeSymbol");
                    // The chained assignment runs right to left, so the exchange symbol becomes
                    // the displayed symbol and is also copied into the trade.
                    this._mfExchangeSymbol = this.TradeItem.MFExchangeSymbol = this.DisplaySymbol = value;
                    this.RaisePropertyChanged("MFExchangeSymbol");
                }
            }
        }

        /// <summary>
        /// Gets or sets the account data.
        /// </summary>
        public Account AccountData
        {
            get
            {
                return this._accountData;
            }

            set
            {
                if (this._accountData != value)
                {
                    this._accountData = value;
                    this.ClearError("AccountData");
                    // Margin availability is worked out before the trade receives the new account.
                    this.TradeItem.IsSecurityAvailableAsMarginPosition = this.IsSecurityAvailableAsMarginInPositions(this.TradeItem.IsRestriction81Enabled);
                    this.TradeItem.AccountData = value;

                    if (this._accountData != null)
                    {
                        // The brokerage type is the entry whose Code equals the account's type;
                        // when none matches, FirstOrDefault leaves it null.
                        this.TradeItem.BrokerageAccountType = Trade.AllBrokerageAccountTypeList.FirstOrDefault(t => this._accountData.AccountType.Equals(t.Code));
                        this.LoadBalancesForSelectedAccount();
                        this.LoadPositionForSelectedAccount();
                    }
                    else
                    {
                        // With no account, the type and balances are cleared, but PositionData
                        // keeps its last value.
                        this.TradeItem.BrokerageAccountType = null;
                        this.Balances = null;
                    }

                    // After the account changes, the trade type is selected again and the action
                    // list view is refreshed, so the view applies its filter and sort to the new
                    // account.
                    this.TradeItem.SelectTradeType();
                    this.TradeItem.ActionList.View.Refresh();
                    this.TaxLots = null;
                    this.RaisePropertyChanged("AccountData");
                    // Bindings on the trade's action re-read it, because the choice of actions may
                    // have changed.
                    this.TradeItem.RaiseProperty("TradeAction");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected account.
        /// </summary>
        public Account SelectedAccount
        {
            get
            {
                return this.AccountData;
            }

            // Unlike AccountData, this setter also writes the account number into the tool context
            // and the base context, using an empty string when the account is null; the trading
            // profile is refreshed only for a non-null account.
            set
            {
                this.AccountData = value;
                this.ToolLayoutProperties.ToolContext.AccountNumber = this.AccountData != null ? this.AccountData.Number : string.Empty;

                this.ContextViewModel.BaseContext.AccountNumber = this.AccountData != null ? this.AccountData.Number : string.Empty;

                if (this.AccountData != null)
                {
                    this.UpdateTradingProfileData(this.AccountData.Number);
                }
            }
        }

        /// <summary>
        /// Gets a list of trade accounts based on loaded balances
        /// </summary>
        public List<Account> TradableAccountList
        {
            get
            {
                // Each read builds a new list, and the list is null while no view has been
                // assigned.
                if (this._tradableAccountList != null)
                {
                    return this._tradableAccountList.Cast<Account>().ToList();
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the balances.
        /// </summary>
        public AccountBalances Balances
        {
            get
            {
                return this._balances;
            }

            set
            {
                if (this._balances != value)
                {
                    this._balances = value;
                    this.RaisePropertyChanged("Balances");
                }
            }
        }

        /// <summary>
        /// Gets or sets the position data.
        /// </summary>
        public Position PositionData
        {
            get
            {
                return this._positionData;
            }

            set
            {
                if (this._positionData != value)
                {
                    this._positionData = value;
                    this.RaisePropertyChanged("PositionData");
                }
            }
        }

        /// <summary>
        /// Gets or sets the trade item.
        /// </summary>
        public Trade TradeItem
        {
            get
            {
                return this._tradeItem;
            }

            set
            {
                if (this._tradeItem != value)
                {
                    this._tradeItem = value;
                    this.RaisePropertyChanged("TradeItem");
                    // The notification goes to the newly assigned trade, not to the one it
                    // replaced.
                    this.TradeItem.RaiseProperty("IsTradeTypeVisible");
                }
            }
        }

        /// <summary>
        /// Gets the TaxLot specific trading capability
        /// </summary>
        public bool CanTradeSpecificLots
        {
            get
            {
                // Lots can be chosen only for actions that reduce a position: sell, buy to cover,
                // sell to close and buy to close.
                bool isTradableActions =
                    this.TradeItem.TradeAction != null
                    &&
                    (Trade.Actions.Sell.Equals(this.TradeItem.TradeAction.Key)
                     || Trade.Actions.BuyToCover.Equals(this.TradeItem.TradeAction.Key)
                     || Trade.Actions.SellToClose.Equals(this.TradeItem.TradeAction.Key)
                     || Trade.Actions.BuyToClose.Equals(this.TradeItem.TradeAction.Key));
                // Every trailing-stop order type is excluded; a null OrderType counts as allowed.
                bool isTradableOrderType =
                    !(this.TradeItem.OrderType != null
                    &&
                    (Trade.OrderTypes.TrailingStopDollar.Equals(this.TradeItem.OrderType.Key)
                     || Trade.OrderTypes.TrailingStopLimitDollar.Equals(this.TradeItem.OrderType.Key)
                     || Trade.OrderTypes.TrailingStopLimitPercent.Equals(this.TradeItem.OrderType.Key)
                     || Trade.OrderTypes.TrailingStopPercent.Equals(this.TradeItem.OrderType.Key)));
                bool isTradableSecurityType = this.TradeItem.Security != null
                                              && (SecurityType.Stock.Equals(this.TradeItem.Security.Type)
                                                  || SecurityType.ClosedEndFund.Equals(this.TradeItem.Security.Type));
                // Every condition must hold. Example: selling stock in a non-retirement account
                // whose CostBasis is "X" gives false, while a retirement account passes whatever
                // its CostBasis is. Replace orders, invalid quotes and a hidden tax-lot indicator
                // also give false.
                if (!this.TradeItem.IsReplace && this.Quote != null && this.Quote.IsValidQuote
                    && isTradableSecurityType && this.TradeItem.AccountData != null
                    && !this.TradeItem.AccountData.IsFriagTrustPiIndicator
                    && ((!this.TradeItem.AccountData.Indicators.IsRetirementAccount
                         && !"X".Equals(this.TradeItem.AccountData.CostBasis))
                        || this.TradeItem.AccountData.Indicators.IsRetirementAccount) && this.IsTaxLotIndicatorVisible
                    && isTradableActions && isTradableOrderType)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the Formatted Shares string
        /// </summary>
        public string OwnedShares
        {
            get
            {
                // No action, no position or a zero quantity gives an empty string.
                if (this.TradeItem.TradeAction != null && this.PositionData != null
                    && this.PositionData.Quantity != 0)
                {


                    // Mutual funds show up to three decimal places, so 1234.5 becomes "1,234.5
                    // shares " and exactly 1 becomes "1 share ". Dollar-based actions show "$" and
                    // ShareValue, and any other fund action falls through to the empty string.
                    if (this.IsMutualFund)
                    {
                        switch (this.TradeItem.TradeAction.Key)
                        {
                            case Trade.Actions.MFSellShares:
                            case Trade.Actions.ExchangeShares:
                                return this.PositionData.Quantity.ToString("#,0.###")
                                       + (this.PositionData.Quantity == 1 ? " share " : " shares ");

                            case Trade.Actions.MFSellDollars:
                            case Trade.Actions.ExchangeDollars:
                                return "$" + this.ShareValue.ToString();
                            default:
                                break;
                        }
                    }
                    else
                    {
                        string label = string.Format(" {0} ", this.GetShareLabelByTradeItemSecurityType());

                        // The quantity is rounded with the ToEven mode of the Round extension and
                        // then shown without decimals.
                        decimal quantity = this.PositionData.Quantity.Round(MidpointRounding.ToEven);
                        // Above 999,999 the label is cut to its first four characters. Example:
                        // 1234567 with label " shares " gives "1,234,567 sha...".
                        if (quantity > 999999)
                        {
                            return string.Format("{0}{1}...", quantity.ToString("#,0"), label.Substring(0, 4));
                        }
                        else
                        {
                            return quantity.ToString("#,0") + label;
                        }
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Formatted Shares string
        /// </summary>
        public string OwnedSharesLongDescription
        {
            // Same rules as OwnedShares, except that large quantities are never shortened.
            get
            {
                if (this.TradeItem.TradeAction != null && this.PositionData != null
                    && this.PositionData.Quantity != 0)
                {
                    if (this.IsMutualFund)
                    {
                        switch (this.TradeItem.TradeAction.Key)
                        {
                            case Trade.Actions.MFSellShares:
                            case Trade.Actions.ExchangeShares:
                                return this.PositionData.Quantity.ToString("#,0.###")
                                       + (this.PositionData.Quantity == 1 ? " share " : " shares ");

                            case Trade.Actions.MFSellDollars:
                            case Trade.Actions.ExchangeDollars:
                                return "$" + this.ShareValue.ToString();
                            default:
                                break;
                        }
                    }
                    else
                    {
                        string label = string.Format(" {0} ", this.GetShareLabelByTradeItemSecurityType());

                        return this.PositionData.Quantity.Round(MidpointRounding.ToEven).ToString("#,0") + label;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether tax lot indicator visible
        /// </summary>
        public bool IsTaxLotIndicatorVisible
        {
            get
            {
                return this._isTaxLotIndicatorVisible;
            }

            set
            {
                if (this._isTaxLotIndicatorVisible != value)
                {
                    this._isTaxLotIndicatorVisible = value;
                    this.RaisePropertyChanged("IsTaxLotIndicatorVisible");
                }
            }
        }

        /// <summary>
        /// Gets label for the tax lot column
        /// </summary>
        public string ShareLabelByTradeItemSecurityType
        {
            get
            {
                // Only the first character is upper-cased, so "shares" becomes "Shares".
                var label = this.GetShareLabelByTradeItemSecurityType();
                return label.Substring(0, 1).ToUpper() + label.Substring(1);
            }
        }

        /// <summary>
        /// Gets or sets the warning message.
        /// </summary>
        public string WarningMessage
        {
            get
            {
                return this._warningMessage;
            }

            set
            {
                // The setter always raises its notifications, even when the value is unchanged,
                // and it always recomputes the tool size.
                this._warningMessage = value;

                // A non-empty message switches the title to the replace or trade warning text; an
                // empty message does not restore the previous title.
                if (!string.IsNullOrEmpty(this._warningMessage))
                {
                    this.TradeToolTitle = this.TradeItem.IsReplace ? "CANCEL & REPLACE WARNING" : "TRADE WARNING";
                }

                this.RaisePropertyChanged("WarningMessage");
                this.RaisePropertyChanged("IsWarningPresent");
                this.UpdateTradeToolSize();
            }
        }

        /// <summary>
        /// Gets a value indicating whether warning is present.
        /// </summary>
        public bool IsWarningPresent
        {
            get
            {
                // While the trade is in Edit state, no warning is shown even if a message is set.
                return !string.IsNullOrEmpty(this.WarningMessage) && !Trade.TradeOperationType.Edit.Equals(this.TradeItem.TradeState);
            }
        }
        /// <summary>
        /// Gets the estimated value of the order.
        /// </summary>
        public double EstimatedOrderValue
        {
            get
            {
                double estimatedOrderValue = 0;
                // For mutual funds only MFBuy reports TotalCost; every other fund action, and a
                // null action, reports NetProceeds.
                if (this.IsMutualFund)
                {
                    estimatedOrderValue = this.TradeItem.TradeAction != null
                                          && (Trade.Actions.MFBuy.Equals(this.TradeItem.TradeAction.Key))
                                              ? this.TradeItem.TotalCost : this.TradeItem.NetProceeds;

                }
                else
                {
                    // For other securities the four buy actions report TotalCost; sells, and a
                    // null action, report NetProceeds.
                    estimatedOrderValue = (this.TradeItem.TradeAction != null
                        && (Trade.Actions.Buy.Equals(this.TradeItem.TradeAction.Key)
                            || Trade.Actions.BuyToOpen.Equals(this.TradeItem.TradeAction.Key)
                            || Trade.Actions.BuyToClose.Equals(this.TradeItem.TradeAction.Key)
                            || Trade.Actions.BuyToCover.Equals(this.TradeItem.TradeAction.Key))
                                ? this.TradeItem.TotalCost : this.TradeItem.NetProceeds);
                }
               
                return estimatedOrderValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsMFTransactionFeeVisible.
        /// </summary>
        public bool IsMFTransactionFeeVisible
        {
            get
            {
                // Shown only for a mutual fund whose estimated commission is above zero.
                return this.TradeItem != null
                       && this.TradeItem.EstimatedCommission > 0
                       && this.IsMutualFund;
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsMFRedemptionFeeVisible
        /// </summary>
        public bool IsMFRedemptionFeeVisible
        {
            get
            {
                // Shown only for a mutual fund whose estimated redemption fee is above zero.
                return this.TradeItem != null
                       && this.TradeItem.EstimatedRedemptionFee > 0
                       && this.IsMutualFund;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets a value indicating whether skip preview.
        /// </summary>
        public bool CanSkipPreview
        {
            get
            {
                // Mutual fund orders never skip preview, whatever the preference says.
                return (!this.IsMutualFund) && this._tradePreference.SkipSLOPreview;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets a value indicating whether skip confirmation.
        /// </summary>
        public bool CanSkipConfirm
        {
            get
            {
                // Mutual fund orders never skip confirmation, whatever the preference says.
                return (!this.IsMutualFund) && this._tradePreference.SkipSLOConfirmation;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the ToolTitle
        /// </summary>
        public string TradeToolTitle
        {
            get
            {
                return this._tradeToolTitle;
            }

            set
            {
                // Notifies only on a real change; the title starts as "TRADE".
                if (this._tradeToolTitle != value)
                {
                    this._tradeToolTitle = value;
                    this.RaisePropertyChanged("TradeToolTitle");
                }
            }
        }

    }
}
