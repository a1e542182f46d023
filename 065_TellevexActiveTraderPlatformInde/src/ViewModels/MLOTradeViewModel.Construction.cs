/*
 * Holds the multi-leg option ticket's state and drives its requests. The constructor wires the
 * services, builds a multi-leg Trade in Edit state, hooks the change events and starts the ticket
 * with two legs. Setting Symbol passes it to every leg and re-subscribes the option chain, whose
 * reply groups strikes by expiration for the legs' lists. Setting CurrentAccount refreshes the
 * allowed strategies and the balances, then revalidates. SubmitOrder works as a two-step state
 * machine: from Edit it validates and sends a verify, and once the order is verified it sends a
 * confirm, with RequestInFlight set while a request is out. Leg quotes stream in as quote items,
 * and each bid or ask change recomputes the net prices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// The multi-leg ticket's state, services and flow that its other parts use: the legs, the
    /// strategy, the option chain of the symbol, the accounts, and verify then confirm through
    /// ITradeService (the MLO verify/confirm endpoints).
    /// </summary>
    [Export(typeof(IMLOTradeViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MLOTradeViewModel
    {
        private const string CallValue = "Call";
        private const string PutValue = "Put";
        private const string CallPutPropertyName = "CallPut";
        private const string ActionPropertyName = "Action";
        private const string QuantityPropertyName = "Quantity";
        private const string SelectedAccountPropertyName = "CurrentAccount";
        private const string CurrentStrategyPropertyName = "CurrentStrategy";
        private const string SelectedOrderTypePropertyName = "OrderType";
        private const string IsOrderTypeEvenPropertyName = "IsOrderTypeEven";
        private const string NetAmountPropertyName = "NetAmount";
        private const string MidPropertyName = "Mid";
        private const string AccountErrorText = "The selected account does not allow this strategy";
        private const string StrategyErrorText = "This strategy is not available for the selected account";

        private readonly ILog _logger;
        private readonly ITradePreferences _tradePreferences;
        private readonly IAccountService _accountService;
        private readonly object _profitLossDataLock = new object();
        private readonly ObservableCollection<MLOTradeLeg> _tradeLegs = new ObservableCollection<MLOTradeLeg>();
        /// <summary>
        /// Keyed by expiration, with that expiration's distinct strikes as invariant-culture
        /// strings in SortStrikePrices order. OnOptionChainReceived fills it, and AddLeg copies the
        /// first leg's entry into each new leg.
        /// </summary>
        private readonly Dictionary<DateTime?, List<string>> _strikesByExpDate = new Dictionary<DateTime?, List<string>>();
        /// <summary>
        /// Raw legs of the last chain received; OnOptionChainReceived treats an empty list as
        /// meaning no chain has arrived yet for restoring seeded strikes.
        /// </summary>
        private readonly List<OptionLeg> _optionChain = new List<OptionLeg>();
        /// <summary>
        /// Quote items already hooked; the Contains check in StreamUnderlyingLeg attaches each
        /// item's handler once even when a reply repeats it.
        /// </summary>
        private List<QuoteItem> _optionLegQuoteItems = new List<QuoteItem>();
        private readonly List<Trade.TradeActionItem> _tradeActionItems;
        private List<OptionStrategy> _availableStrategies;
        private List<int> _buyRatio = new List<int>();
        private PLChartDataRequest _chartRequest;
        private OptionStrategy _currentStrategy = OptionStrategy.NoStrategy;
        private OptionTypes _currentContractType;
        private double _absNetAmount;
        private string _absNetAmountText;
        private string _symbol;
        private string _maxGain, _maxLoss, _firstBreakEven, _secondBreakEven;
        /// <summary>
        /// SeedTicket sets _strategyWasSeeded when the context names a strategy, and keeps
        /// _isSeedingPersistedTicket true only while its leg loop runs; _seedingOptions chooses
        /// which contexts it reads the legs from.
        /// </summary>
        private bool _ignoreMLONotifications, _getPnLDataFlag, _isReplaceSeedStarted, _canAutoUpdateAmount, _calcPNLData = true,
            _strategyWasSeeded, _isSeedingPersistedTicket, _seedingOptions, _callFromQuoteChange;
        private bool _isStreamingQuotesDown, _isProfitLossDataAvailable, _isWarningPresent, _isAmountEnabled = true;
        private Quote _optionQuote;
        private string _errorMessage;
        private IDisposable _connectionStateSubscription;
        private ICollectionView _tradableAccountList;
        private Account _currentAccount;
        private AccountBalances _balances;
        private PLDiagramAndGreeksData _plDiagramAndGreeksData;
        private ICommand _loadedCommand;
        private ICommand _exchangeTradedFundProspectusCommand;
        private ICommand _tradeOrderCommand;
        private ICommand _editOrderCommand;
        /// <summary>
        /// Kept so the next RequestOptionChain can unsubscribe it before subscribing the new
        /// symbol's chain, leaving at most one chain subscription alive.
        /// </summary>
        private Request<OptionChainRequest, List<OptionLeg>> _optionChainRequest;

        [ImportingConstructor]
        public MLOTradeViewModel(IAccountService accountService, ITradePreferences tradePreferences, IBalancesService balanceService,
            ITradeService tradeService, IOptionChainService optionChainService, ILog logger)
        {
            _logger = logger;
            _accountService = accountService;
            _tradePreferences = tradePreferences;
            BalanceService = balanceService;
            TradeService = tradeService;
            OptionChainService = optionChainService;
            UseExplicitValidation = true;
            // The option open/close actions the legs choose from; the equity leg of a buy-write
            // draws from Trade.AllActionList instead.
            _tradeActionItems = Trade.AllActionList.Where(a => a.Code == "BOPEN" || a.Code == "SOPEN" || a.Code == "BCLOSE" || a.Code == "SCLOSE").ToList();
            // The first submit sends a verify because the ticket starts in Edit state, which is
            // set just below.
            TradeItem = new Trade(Trade.TradeCategoryTypes.MultiLegOption, false);
            // The ticket prices by net debit, net credit or even, so only those order types are offered.
            TradeItem.OrderTypeList.Filter += (sender, e) => e.Accepted = new[] { Trade.OrderTypes.NetDebit, Trade.OrderTypes.NetCredit, Trade.OrderTypes.Even }.Contains(((Trade.OrderTypeItem)e.Item).Key);
            TradeItem.TradeState = Trade.TradeOperationType.Edit;
            TradeItem.PropertyChanged += TradeItem_PropertyChanged;
            // Preferences may be absent; CanSkipPreview also checks for null and then returns
            // false.
            if (_tradePreferences != null)
            {
                _tradePreferences.PropertyChanged += OnTradePreferencePropertyChanged;
            }
            PropertyChanged += OnMLOTradeViewModelPropertyChanged;
            // The command's can-execute reads CanAddLegs, so the lambda raises the change after
            // each add to re-enable or disable the button.
            AddLegsCommand = new RelayCommand(() => { AddLeg(); RaisePropertyChanged(CanAddLegsChangedEventArgs); }, () => CanAddLegs);
            RemoveLegsCommand = new RelayCommand<MLOTradeLeg>(RemoveLeg);
            // Two legs to start, which matches RemoveLeg's floor of two.
            AddLeg();
            AddLeg();
        }

        public IBalancesService BalanceService { get; private set; }

        public ITradeService TradeService { get; private set; }

        public IOptionChainService OptionChainService { get; private set; }

        public ObservableCollection<MLOTradeLeg> TradeLegs
        {
            get { return _tradeLegs; }
        }

        public OptionStrategy CurrentStrategy
        {
            get { return _currentStrategy; }
            set
            {
                // The guard keeps a repeat assignment from re-running the leg updates, action
                // lists and P/L request.
                if (_currentStrategy == value)
                {
                    return;
                }
                // The field and TradeItem take the new value before UpdateLegsOnStrategyChange
                // runs, and that method also gets the old value; actions, validation, notification
                // and P/L then follow in that order.
                var previousStrategy = _currentStrategy;
                _currentStrategy = value;
                TradeItem.CurrentStrategy = value;
                UpdateLegsOnStrategyChange(previousStrategy);
                PopulateActionsByStrategy();
                ValidateAccountAndStrategy();
                RaisePropertyChanged(CurrentStrategyPropertiesRaiseEventArgs);
                GetProfitLossData();
            }
        }

        public List<OptionStrategy> AvailableStrategies
        {
            get { return _availableStrategies; }
            set
            {
                // There is no equality guard, so every set re-notifies and revalidates, including
                // a null list from an account-less CurrentAccount.
                _availableStrategies = value;
                RaisePropertyChanged(AvailableStrategiesChangedEventArgs);
                ValidateAccountAndStrategy();
            }
        }

        public OptionTypes CurrentContractType
        {
            get { return _currentContractType; }
            set
            {
                // Only notifies; the chain is not re-requested here, and the new type is used by
                // the next RequestOptionChain, which happens on a symbol change.
                _currentContractType = value;
                RaisePropertyChanged(CurrentContractTypeChangedEventArgs);
            }
        }

        /// <summary>The underlying; a new one clears the ticket and loads its quote and option chain.</summary>
        public string Symbol
        {
            get { return _symbol; }
            set
            {
                // With an ordinal match, assigning the same symbol again does nothing and the
                // chain is not re-requested.
                if (_symbol == value)
                {
                    return;
                }
                _symbol = value;
                foreach (var leg in TradeLegs)
                {
                    leg.Symbol = value;
                }
                // An empty or null symbol leaves DisplaySymbol as it was.
                if (!string.IsNullOrEmpty(value) && DisplaySymbol != value)
                {
                    DisplaySymbol = value;
                }
                RaisePropertyChanged(_symbolPropertyEventArgsArray);
                // After the previous chain subscription is dropped, no new one is made when the
                // symbol is empty.
                RequestOptionChain();
            }
        }

        /// <summary>The net price as typed; its absolute value goes out with the order.</summary>
        public string AbsNetAmount
        {
            get { return _absNetAmountText; }
            set
            {
                _absNetAmountText = value;
                double amount;
                // The text is kept as typed, and the number is parsed with invariant culture and
                // NumberStyles.Any, then made absolute. For example "-1.25" gives 1.25, "(2)"
                // gives 2, and text that does not parse gives 0.
                _absNetAmount = double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out amount) ? Math.Abs(amount) : 0;
                TradeItem.AbsNetAmount = _absNetAmount;
                RaisePropertyChanged("AbsNetAmount");
                GetProfitLossData();
            }
        }

        public double? Mid
        {
            // Null unless both sides are known; for example, a NetBid of 1.10 and a NetAsk of 1.30
            // give 1.20. OnMLOTradeViewModelPropertyChanged raises its change when either side
            // changes.
            get { return NetBid.HasValue && NetAsk.HasValue ? (NetBid + NetAsk) / 2 : null; }
        }

        public bool IsOrderTypeEven
        {
            // False while no order type is selected.
            get { return TradeItem != null && TradeItem.OrderType != null && TradeItem.OrderType.Key == Trade.OrderTypes.Even; }
        }

        public string MaxGain { get { return _maxGain; } set { _maxGain = value; RaisePropertyChanged("MaxGain"); } }

        public string MaxLoss { get { return _maxLoss; } set { _maxLoss = value; RaisePropertyChanged("MaxLoss"); } }

        public string FirstBreakEven { get { return _firstBreakEven; } set { _firstBreakEven = value; RaisePropertyChanged("FirstBreakEven"); } }

        public string SecondBreakEven { get { return _secondBreakEven; } set { _secondBreakEven = value; RaisePropertyChanged("SecondBreakEven"); } }

        public bool IsStreamingQuotesDown { get { return _isStreamingQuotesDown; } set { _isStreamingQuotesDown = value; RaisePropertyChanged("IsStreamingQuotesDown"); } }

        public bool IsProfitLossDataAvailable { get { return _isProfitLossDataAvailable; } set { _isProfitLossDataAvailable = value; RaisePropertyChanged("IsProfitLossDataAvailable"); } }

        public bool IsWarningPresent { get { return _isWarningPresent; } set { _isWarningPresent = value; RaisePropertyChanged("IsWarningPresent"); } }

        public string ErrorMessage { get { return _errorMessage; } set { _errorMessage = value; RaisePropertyChanged("ErrorMessage"); } }

        public bool IsAmountEnabled { get { return _isAmountEnabled; } set { _isAmountEnabled = value; RaisePropertyChanged("IsAmountEnabled"); } }

        public PLDiagramAndGreeksData PLDiagramAndGreeksData
        {
            get { return _plDiagramAndGreeksData; }
            set { _plDiagramAndGreeksData = value; RaisePropertyChanged("PLDiagramAndGreeksData"); }
        }

        public AccountBalances Balances
        {
            get { return _balances; }
            set { _balances = value; RaisePropertyChanged("Balances"); }
        }

        public List<Account> Accounts
        {
            // Builds a new list on every read from the view's current items, in view order; null
            // until the tradable accounts have loaded.
            get { return _tradableAccountList == null ? null : _tradableAccountList.Cast<Account>().ToList(); }
        }

        public Account CurrentAccount
        {
            get { return _currentAccount; }
            set
            {
                // No equality guard. The account goes onto TradeItem before SelectTradeType, which
                // reads it. A null account leaves no available strategies and skips the balance
                // request.
                _currentAccount = value;
                TradeItem.AccountData = value;
                // Cash or margin, and the strategies the account's option level allows.
                TradeItem.SelectTradeType();
                AvailableStrategies = value == null ? null : ContextViewModel.GetStrategiesBasedOnOptionLevel(value.OptionLevel, value.OptionsSpreadEnabled);
                RaisePropertyChanged(CurrentAccountChangedEventArgs);
                RequestBalances();
                ValidateAccountAndStrategy();
            }
        }

        /// <summary>The order has been verified: the button places it.</summary>
        public bool ShowPlace
        {
            // False when there is no TradeItem, which makes ShowPreview true.
            get { return TradeItem != null && TradeItem.TradeState == Trade.TradeOperationType.Verify; }
        }

        public bool ShowPreview
        {
            get { return !ShowPlace; }
        }

        /// <summary>Replace orders may skip the preview when the preferences say so.</summary>
        public bool CanSkipPreview
        {
            get { return _tradePreferences != null && _tradePreferences.SkipSLOPreview; }
        }

        /// <summary>Preview (verify) the order, or place (confirm) it once previewed.</summary>
        public ICommand TradeOrderCommand
        {
            // Created on first use with no can-execute, so SubmitOrder itself guards against
            // double sends and invalid tickets.
            get { return _tradeOrderCommand ?? (_tradeOrderCommand = new RelayCommand(SubmitOrder)); }
        }

        public ICommand EditOrderCommand
        {
            get
            {
                return _editOrderCommand ?? (_editOrderCommand = new RelayCommand(() =>
                {
                    // Going back to Edit means the next submit validates and verifies again before
                    // any confirm.
                    TradeItem.TradeState = Trade.TradeOperationType.Edit;
                    RaisePropertyChanged("ShowPlace");
                    RaisePropertyChanged("ShowPreview");
                }));
            }
        }

        /// <summary>Sends the ticket: Edit → verify, verified → confirm (the order number comes back on TradeItem).</summary>
        public void SubmitOrder()
        {
            // A click while a request is out is ignored.
            if (TradeItem.TradeState == Trade.TradeOperationType.RequestInFlight)
            {
                return;
            }
            // Validation runs only before a verify; a verified ticket goes straight to confirm.
            if (TradeItem.TradeState != Trade.TradeOperationType.Verify && !ValidateTicket())
            {
                return;
            }
            // A snapshot of the legs, with the strategy and the parsed amount, goes onto TradeItem
            // so the request carries the ticket as it is now.
            TradeItem.TradeLegs = TradeLegs.ToList();
            TradeItem.CurrentStrategy = CurrentStrategy;
            TradeItem.AbsNetAmount = _absNetAmount;
            // The operation must be chosen before the state is overwritten with RequestInFlight,
            // because the choice reads the state. Verify leads to Confirm, and any other state
            // leads to Verify.
            TradeItem.TradeOperation = TradeItem.TradeState == Trade.TradeOperationType.Verify
                ? Trade.TradeOperationType.Confirm
                : Trade.TradeOperationType.Verify;
            TradeItem.TradeState = Trade.TradeOperationType.RequestInFlight;
            var request = new Request<Trade, ResponseWrapper<Trade>>(TradeItem, OnVerifyConfirmTradeRequestComplete);
            request.Invoke(TradeService);
        }

        private bool ValidateTicket()
        {
            // Every check runs instead of stopping at the first failure, so all errors show at
            // once.
            var valid = true;
            foreach (var leg in TradeLegs)
            {
                if (!ValidateLegQuantity(leg))
                {
                    valid = false;
                }
            }
            if (CurrentAccount == null)
            {
                SetError(SelectedAccountPropertyName, "Please select an account");
                valid = false;
            }
            if (TradeItem.OrderType == null)
            {
                SetError(SelectedOrderTypePropertyName, "Please select an order type");
                valid = false;
            }
            return valid;
        }

        private void OnVerifyConfirmTradeRequestComplete(Response<Trade, ResponseWrapper<Trade>> response)
        {
            // The previous error is cleared before the new result is applied.
            ErrorMessage = null;
            // A missing response or result, or an error status, returns the ticket to Edit so it
            // can be changed and sent again; the error text is shown only when a result exists. On
            // success this method leaves TradeState unchanged.
            if (response == null || response.Result == null || response.Result.Status == ResponseStatusCode.Error)
            {
                TradeItem.TradeState = Trade.TradeOperationType.Edit;
                if (response != null && response.Result != null)
                {
                    ErrorMessage = response.Result.ErrorMessage;
                }
            }
            // A warning is flagged on success too, whenever the result carries warning text.
            IsWarningPresent = response != null && response.Result != null && !string.IsNullOrEmpty(response.Result.WarningMessage);
            RaisePropertyChanged("TradeItem");
            RaisePropertyChanged("ShowPlace");
            RaisePropertyChanged("ShowPreview");
        }

        /// <summary>Quantity rule of a leg: a whole number of contracts (shares for the equity leg) above zero.</summary>
        private bool ValidateLegQuantity(MLOTradeLeg leg)
        {
            // A null leg fails. AddLeg installs this as each leg's ValidateQuantity, and
            // ValidateTicket calls it for every leg.
            return leg != null && leg.Quantity > 0;
        }

        private void AddLeg()
        {
            // At four legs the call does nothing.
            if (TradeLegs.Count >= MaxLegs)
            {
                return;
            }
            // LegIndex is the count before the add, which is the position the leg takes in the
            // collection.
            var leg = new MLOTradeLeg
            {
                LegIndex = TradeLegs.Count,
                CanChangeCallPut = true,
                Symbol = Symbol,
                TradeActions = _tradeActionItems
            };
            leg.ValidateQuantity = ValidateLegQuantity;
            // Once a chain has loaded, a new leg lists the strikes of the first leg's expiration,
            // provided that leg has one the chain knows; the new leg's own expiration is not set
            // here.
            if (_strikesByExpDate.Count > 0 && TradeLegs.Count > 0 && TradeLegs[0].ExpirationDate.HasValue &&
                _strikesByExpDate.ContainsKey(TradeLegs[0].ExpirationDate))
            {
                foreach (var strike in _strikesByExpDate[TradeLegs[0].ExpirationDate])
                {
                    leg.AvailableStrikes.Add(strike);
                }
            }
            // RemoveLeg removes this handler again.
            leg.PropertyChanged += OnMLOTradeLegPropertyChanged;
            TradeLegs.Add(leg);
            RaisePropertyChanged(CanAddLegsChangedEventArgs);
        }

        private void RemoveLeg(MLOTradeLeg leg)
        {
            // A ticket keeps at least two legs.
            if (leg == null || TradeLegs.Count <= 2)
            {
                return;
            }
            // The handler is detached first so a removed leg no longer triggers ticket updates.
            leg.PropertyChanged -= OnMLOTradeLegPropertyChanged;
            UpdateOptionLegQuoteItem(leg.OptionLeg);
            TradeLegs.Remove(leg);
            // Indexes are renumbered to match positions; removing leg 1 of legs 0 to 3 turns the
            // old legs 2 and 3 into 1 and 2.
            foreach (var remaining in TradeLegs)
            {
                remaining.LegIndex = TradeLegs.IndexOf(remaining);
            }
            RaisePropertyChanged(CanAddLegsChangedEventArgs);
            // The P/L is requested again without the removed leg.
            GetProfitLossData();
        }

        /// <summary>Maps a context action (a strategy name such as "VerticalSpread") to the ticket's strategy.</summary>
        private void GetStrategy(string contextAction)
        {
            OptionStrategy strategy;
            // The match ignores case, and a numeric string also parses. An unknown name leaves the
            // current strategy unchanged.
            if (!string.IsNullOrEmpty(contextAction) && Enum.TryParse(contextAction, true, out strategy))
            {
                CurrentStrategy = strategy;
            }
        }

        /// <summary>
        /// Seeds the ticket from its context: the symbol, the strategy and each leg, from the
        /// contexts that follow the first one when the option chain hands over its legs (C or P),
        /// else from the saved ticket.
        /// </summary>
        private void SeedTicket()
        {
            // Nothing is seeded without a context.
            if (LocalContext == null || LocalContext.Count == 0)
            {
                return;
            }
            var context = LocalContext[0];
            // The strategy is set before the legs are filled, so its setter's leg updates run
            // first and the seeded values below are applied after them.
            if (context.ContainsKey("ContextAction") && context["ContextAction"] != null)
            {
                GetStrategy(context["ContextAction"].ToString());
                _strategyWasSeeded = true;
            }
            if (!string.IsNullOrEmpty(context.Symbol))
            {
                // The Symbol setter also requests the chain, whose reply later restores the seeded
                // strikes.
                Symbol = context.Symbol;
            }
            // With _seedingOptions the contexts after the first are the legs; otherwise the legs
            // come from GetLegsContext.
            var legs = _seedingOptions ? LocalContext.Skip(1).ToList() : GetLegsContext();
            _isSeedingPersistedTicket = legs.Count > 0;
            for (int i = 0; i < legs.Count; i++)
            {
                // The ticket grows to fit the contexts up to four legs; with six contexts, four
                // legs are filled and the last two contexts are dropped by the break.
                while (TradeLegs.Count <= i && TradeLegs.Count < MaxLegs)
                {
                    AddLeg();
                }
                if (i >= TradeLegs.Count)
                {
                    break;
                }
                var legContext = legs[i];
                if (legContext.ContainsKey(CallPutPropertyName) && legContext[CallPutPropertyName] != null)
                {
                    var callPut = legContext[CallPutPropertyName].ToString();
                    // "C" becomes Call and "P" becomes Put; any other text is kept as it is.
                    TradeLegs[i].CallPut = callPut == "C" ? CallValue : callPut == "P" ? PutValue : callPut;
                }
                SeedExpirationStrike(CurrentStrategy, legContext, null, i, TradeLegs[i].CallPut ?? string.Empty, "MLOExpiration", "MLOStrike");
                if (legContext.ContainsKey("MLOAction") && legContext["MLOAction"] != null)
                {
                    var code = legContext["MLOAction"].ToString();
                    // The action is matched by code among the leg's own actions, or the default
                    // four when it has none; an unknown code leaves the action null.
                    TradeLegs[i].Action = (TradeLegs[i].TradeActions ?? _tradeActionItems).FirstOrDefault(a => a.Code == code);
                }
                if (legContext.ContainsKey("MLOQuantity") && legContext["MLOQuantity"] != null)
                {
                    int quantity;
                    // A quantity that is not an integer leaves the leg's quantity unchanged.
                    if (int.TryParse(legContext["MLOQuantity"].ToString(), out quantity))
                    {
                        TradeLegs[i].Quantity = quantity;
                    }
                }
            }
            _isSeedingPersistedTicket = false;
            // The P/L is requested once, after all legs are filled.
            GetProfitLossData();
        }

        private void LoadAccounts()
        {
            // Only tradable accounts are requested, and the reply arrives in
            // OnFilteredAccountsRequestComplete.
            var request = new Request<AccountFilterRequest, ResponseWrapper<ICollectionView>>(AccountFilterRequest.Tradable, OnFilteredAccountsRequestComplete);
            request.Invoke(_accountService);
        }

        private void OnFilteredAccountsRequestComplete(Response<AccountFilterRequest, ResponseWrapper<ICollectionView>> response)
        {
            if (response.Result != null && response.Result.Response != null)
            {
                SetTradableAccountListInternal(response.Result.Response);
                // The first account is chosen only when none is selected, so a reload keeps the
                // current choice.
                if (CurrentAccount == null && Accounts != null)
                {
                    CurrentAccount = Accounts.FirstOrDefault();
                }
            }
        }

        private void SetTradableAccountListInternal(ICollectionView view)
        {
            // The old view's handler is detached so only the current view raises account-list
            // changes.
            if (_tradableAccountList != null) { _tradableAccountList.CollectionChanged -= OnTradableAccountCollectionViewChanged; }
            _tradableAccountList = view;
            if (_tradableAccountList != null) { _tradableAccountList.CollectionChanged += OnTradableAccountCollectionViewChanged; }
            RaisePropertyChanged(AccountListChangedEventArgs);
        }

        private void OnTradableAccountCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(AccountListChangedEventArgs);
        }

        private void RequestBalances()
        {
            if (CurrentAccount == null || BalanceService == null)
            {
                return;
            }
            // Balances are requested as cash balances for the selected account.
            var balanceRequest = new BalanceRequest { Account = CurrentAccount, Operation = BalanceRequestType.Cash };
            var request = new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(balanceRequest, response =>
            {
                // An error or empty result keeps the previous balances.
                if (response != null && response.Result != null && response.Result.Status != ResponseStatusCode.Error)
                {
                    Balances = response.Result.Response;
                }
            });
            request.Invoke(BalanceService);
        }

        /// <summary>Loads the option chain of the underlying; its expirations and strikes fill the legs' lists.</summary>
        private void RequestOptionChain()
        {
            // The old subscription is dropped first, even when the new symbol is empty.
            if (_optionChainRequest != null && QuoteService != null)
            {
                QuoteService.Unsubscribe(_optionChainRequest);
                _optionChainRequest = null;
            }
            if (string.IsNullOrEmpty(Symbol) || QuoteService == null)
            {
                return;
            }
            // The request uses the contract type current at this moment.
            _optionChainRequest = new Request<OptionChainRequest, List<OptionLeg>>(new OptionChainRequest(Symbol, CurrentContractType), OnOptionChainReceived);
            QuoteService.Subscribe(_optionChainRequest);
        }

        private void OnOptionChainReceived(Response<OptionChainRequest, List<OptionLeg>> response)
        {
            if (response == null || response.Result == null)
            {
                return;
            }
            // Legs seeded before the symbol's first chain (see SeedExpirationStrike) keep their
            // strikes: each lists its expiration's strikes again and takes its strike back where the
            // chain has it, which finds its contract. A later chain (a new symbol) leaves them blank.
            var seededStrikes = _optionChain.Count == 0 ? TradeLegs.Select(leg => leg.Strike).ToList() : null;
            ClearOptionChain();
            _optionChain.AddRange(response.Result);
            // Expirations come in ascending order, with a null key first.
            foreach (var group in _optionChain.GroupBy(leg => (DateTime?)leg.ExpirationDate).OrderBy(g => g.Key))
            {
                // Strikes become invariant-culture strings without duplicates; 100, 102.5 and 100
                // give "100" and "102.5".
                var strikes = group.Select(leg => leg.Strike.ToString(CultureInfo.InvariantCulture)).Distinct().ToList();
                strikes.Sort(new SortStrikePrices());
                _strikesByExpDate[group.Key] = strikes;
                ExpirationDates.Add(group.Key);
            }
            // This loop runs only when seededStrikes was captured, which happens on the first
            // chain.
            for (int i = 0; seededStrikes != null && i < TradeLegs.Count; i++)
            {
                var leg = TradeLegs[i];
                if (leg.ExpirationDate.HasValue && _strikesByExpDate.ContainsKey(leg.ExpirationDate))
                {
                    // The expiration's strikes are added to the leg's list, and the old strike is
                    // restored only if that list contains it.
                    _strikesByExpDate[leg.ExpirationDate].ForEach(leg.AvailableStrikes.Add);
                    if (leg.AvailableStrikes.Contains(seededStrikes[i]))
                    {
                        leg.Strike = seededStrikes[i];
                    }
                }
            }
        }

        /// <summary>Streams the quotes of the legs' contracts; their bid and ask make the net prices.</summary>
        private void StreamUnderlyingLeg(List<string> contracts)
        {
            // Nothing is subscribed without a quote service or contracts.
            if (QuoteService == null || contracts == null || contracts.Count == 0)
            {
                return;
            }
            var quoteRequest = new QuoteRequest { SymbolList = contracts };
            var request = new Request<QuoteRequest, List<QuoteItem>>(quoteRequest, response =>
            {
                if (response == null || response.Result == null)
                {
                    return;
                }
                foreach (var item in response.Result)
                {
                    // The field is not readonly, so it is recreated here if it has been cleared to
                    // null.
                    if (_optionLegQuoteItems == null)
                    {
                        _optionLegQuoteItems = new List<QuoteItem>();
                    }
                    if (!_optionLegQuoteItems.Contains(item))
                    {
                        item.PropertyChanged += OnQuoteItemPropertyChanged;
                        _optionLegQuoteItems.Add(item);
                    }
                    // Legs take the quote on every reply, including for items hooked earlier.
                    SetLegQuote(item);
                }
                // The first reply computes a snapshot net; later ticks go through the streaming
                // calculation.
                if (CanCalculateNetBidAsk())
                {
                    CalculateSnapshotNetBidAsk();
                }
            });
            QuoteService.Subscribe(request);
        }

        /// <summary>Order types follow the legs: buying nets a debit, selling a credit.</summary>
        private void SetTradeTypeVisibility()
        {
            RaisePropertyChanged(IsOrderTypeEvenPropertyName);
            RaisePropertyChanged("IsETFProspectusLinkVisible");
        }

        protected override void OnQuoteChanged()
        {
            base.OnQuoteChanged();
            // Defaults are applied only when both the quote and the ticket exist.
            if (Quote != null && TradeItem != null)
            {
                SetDefaultsOnQuoteReceived();
            }
        }

        private void OnUnderlyingQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only bid and ask changes move the net prices.
            if ((e.PropertyName == "Bid" || e.PropertyName == "Ask") && CanCalculateNetBidAsk())
            {
                CalculateStreamingNetBidAsk();
            }
        }

        /// <summary>Each leg of the item's contract takes its quote, whose bid and ask then move the net.</summary>
        private void SetLegQuote(QuoteItem item)
        {
            foreach (var leg in TradeLegs.Where(l => l.OptionLeg != null && l.OptionLeg.Contract == item.Symbol))
            {
                // The old quote's handler is detached before the new quote is attached, so a
                // replaced quote no longer moves the net. Every leg on the same contract gets the
                // same quote.
                if (leg.OptionLeg.OptionQuote != null)
                {
                    leg.OptionLeg.OptionQuote.PropertyChanged -= OnOptionQuotePropertyChanged;
                }
                leg.OptionLeg.OptionQuote = item.Quote;
                if (item.Quote != null)
                {
                    item.Quote.PropertyChanged += OnOptionQuotePropertyChanged;
                }
            }
        }

        /// <summary>A quote that comes in after the subscription answered goes to its legs here.</summary>
        private void OnQuoteItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the item re-applies its quote to the legs, then recomputes
            // the net if possible.
            SetLegQuote((QuoteItem)sender);
            if (CanCalculateNetBidAsk())
            {
                CalculateStreamingNetBidAsk();
            }
        }

        private void OnOptionQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "Bid" || e.PropertyName == "Ask") && CanCalculateNetBidAsk())
            {
                CalculateStreamingNetBidAsk();
            }
        }

        private void TradeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new order type refreshes IsOrderTypeEven and the P/L; a state change refreshes the
            // place and preview buttons.
            if (e.PropertyName == "OrderType")
            {
                RaisePropertyChanged(IsOrderTypeEvenPropertyName);
                GetProfitLossData();
            }
            else if (e.PropertyName == "TradeState")
            {
                RaisePropertyChanged("ShowPlace");
                RaisePropertyChanged("ShowPreview");
            }
        }

        private void OnTradePreferencePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("CanSkipPreview");
        }

        private void OnMLOTradeViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The view model listens to its own notifications: a warning resizes the tool, and Mid
            // is re-raised because it is derived from NetBid and NetAsk.
            if (e.PropertyName == "IsWarningPresent")
            {
                UpdateTradeToolSize();
            }
            else if (e.PropertyName == "NetBid" || e.PropertyName == "NetAsk")
            {
                RaisePropertyChanged(MidPropertyName);
            }
        }
    }
}
