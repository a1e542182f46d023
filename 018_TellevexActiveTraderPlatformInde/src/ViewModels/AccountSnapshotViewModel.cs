/*
 * Drives the account summary tool: it loads the tradable accounts, picks one to show, then fetches
 * that account's positions and counts its open orders and today's trades. ActivatePane subscribes
 * to layout focus changes and sends the account and order requests. The replies arrive in the
 * On...Complete callbacks, which install the collections and hook their change events. Orders come
 * back without an account filter and are narrowed to the selected account in UpdateOrderCounts, so
 * switching accounts only reloads positions and recounts. Deactivate must undo the subscriptions,
 * or the service-owned collections keep raising events into this instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// AccountSnapshotViewModel interface
    /// </summary>
    public partial interface IAccountSnapshotViewModel : IViewModel, IActivate
    {
    }

    /// <summary>
    /// AccountSnapshotViewModel class
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IAccountSnapshotViewModel))]
    public class AccountSnapshotViewModel : ValidatingObservableObject, IAccountSnapshotViewModel
    {
        #region Properties 
        #region Property Changed EventArgs
        /// <summary>
        /// These event args are static and reused, so a notification allocates no new
        /// PropertyChangedEventArgs. Each string must match its property name for bindings to
        /// refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs AccountDataPropertyChangedEventArg =
            new PropertyChangedEventArgs("AccountData");

        private static readonly PropertyChangedEventArgs TradableAccountListPropertyChangedEventArg =
            new PropertyChangedEventArgs("TradableAccountList");

        private static readonly PropertyChangedEventArgs PositionDataPropertyChangedEventArg =
            new PropertyChangedEventArgs("PositionData");

        private static readonly PropertyChangedEventArgs PositionsPropertyChangedEventArg =
           new PropertyChangedEventArgs("Positions");

        private static readonly PropertyChangedEventArgs OrdersPropertyChangedEventArg =
            new PropertyChangedEventArgs("Orders");

        /// <summary>
        /// Raised from OnToolLayoutPropertyChanged to pass on the layout's FocusState changes under
        /// the name WindowFocused.
        /// </summary>
        private static readonly PropertyChangedEventArgs WindowFocusedPropertyChangedEventArg =
            new PropertyChangedEventArgs("WindowFocused");

        private static readonly PropertyChangedEventArgs IsBusyPropertyChangedEventArg =
            new PropertyChangedEventArgs("IsBusy");

        private static readonly PropertyChangedEventArgs ToolsInUseNamePropertyChangedEventArg =
            new PropertyChangedEventArgs("ToolsInUseName");

        private static readonly PropertyChangedEventArgs ToolsInUseInfoPropertyChangedEventArg =
            new PropertyChangedEventArgs("ToolsInUseInfo");

        private static readonly PropertyChangedEventArgs NeedViewActionPropertyChangedEventArg =
            new PropertyChangedEventArgs("NeedViewAction");

        private static readonly PropertyChangedEventArgs OpenOrdersCountPropertyChangedEventArg =
            new PropertyChangedEventArgs("OpenOrdersCount");

        private static readonly PropertyChangedEventArgs TodaysTradesCountPropertyChangedEventArg =
            new PropertyChangedEventArgs("TodaysTradesCount");

        #endregion Property Changed EventArgs

        public IConfiguration Configuration { get; set; }
        public ILog Logger { get; set; }
        public IPositionsService PositionService { get; set; }

        /// <summary>
        /// MEF supplies these arguments. The [Import] properties below are filled only after
        /// construction, so nothing here may touch OrderService or OrderPreferences.
        /// </summary>
        [ImportingConstructor]
        public AccountSnapshotViewModel(IAccountService accountservice,
            IGlobalPreferences globalPreferences,
            IConfiguration configuration, IPositionsService positionService, 
            SessionModel sessionModelData, ILog logger)
        {
            Logger = logger;
            Configuration = configuration;

            PositionService = positionService;

            SessionModelData = sessionModelData;

            _globalPreferences = globalPreferences;
            // The AccountData setter writes into ToolLayoutProperties.ToolContext, so this object
            // must exist before an account is selected.
            ToolLayoutProperties = new ToolProperties();
            UseExplicitValidation = true;
            _accountService = accountservice;
            ToolsInUseName = @"Account Summary";
        }

        public SessionModel SessionModelData { get; set; }

        [Import]
        public Lazy<IOrdersPreferences> OrderPreferences { get; set; }

        [Import]
        public Lazy<IOrderService> OrderService { get; set; }

        private string _toolsInUseName = string.Empty;
        private string _toolsInUseInfo = string.Empty;

        private int _todaysTradesCount = 0;
        private int _openOrdersCount = 0;

        private Account _accountData;
        private ReadOnlyObservableCollection<Position> _positions;
        private ReadOnlyObservableCollection<OrderStatus> _orders;

        private ICollectionView _tradableAccountList;
        private Position _positionData;

        private IAccountService _accountService;
        private bool _isBusy;
        private bool _isDeactivating;
        private ViewAction _needViewAction;

        private IGlobalPreferences _globalPreferences;
        

        /// <summary>
        /// Guards UpdateOrderCounts so that overlapping recounts cannot interleave their writes to
        /// the two count properties.
        /// </summary>
        private readonly Object _locker = new Object();

        /// <summary>
        /// Selecting an account starts a position request and recounts the orders already loaded.
        /// Clearing it resets the tool context and the caption, while Positions and the counts keep
        /// their current values.
        /// </summary>
        public Account AccountData
        {
            get { return _accountData; }
            set
            {
                if (_accountData != value)
                {
                    _accountData = value;
                    // Drops any validation error recorded for AccountData once a new value is
                    // assigned.
                    this.ClearError("AccountData");

                    if (_accountData != null)
                    {
                        LoadPositionForSelectedAccount();
                        ToolLayoutProperties.ToolContext.AccountNumber = _accountData.Number;
                        ToolsInUseInfo = _accountData.Name;
                        // Orders already hold the entries for every account returned, so a recount
                        // is enough to show the new account's figures without another order
                        // request.
                        UpdateOrderCounts();
                    }
                    else
                    {
                        ToolLayoutProperties.ToolContext.AccountNumber = string.Empty;
                        ToolsInUseInfo = string.Empty;
                    }
                    // Raised after the dependent state is updated, so listeners see the position
                    // request sent and the counts already recomputed.
                    RaisePropertyChanged(AccountDataPropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Each read copies the current view into a new List, so callers get a snapshot. Null means
        /// no account list has arrived, or it was cleared by Deactivate.
        /// </summary>
        public List<Account> TradableAccountList
        {
            get
            {
                if (_tradableAccountList == null)
                {
                    return null;
                }
                return _tradableAccountList.Cast<Account>().ToList();
            }
        }

        public Position PositionData
        {
            get { return _positionData; }
            set
            {
                if (_positionData != value)
                {
                    _positionData = value;
                    RaisePropertyChanged(PositionDataPropertyChangedEventArg);
                }
            }
        }

        public DateTime CurrentDate
        {
            get { return SessionModelData.DratefenTime.Value; }
        }

        public bool IsActivated
        {
            get;
            protected set;
        }

        public ReadOnlyObservableCollection<Position> Positions
        {
            get { return _positions; }
            set
            {
                if (_positions != value)
                {
                    _positions = value;
                    RaisePropertyChanged(PositionsPropertyChangedEventArg);
                }
            }
        }

        public ReadOnlyObservableCollection<OrderStatus> Orders
        {
            get { return _orders; }
            set
            {
                if (_orders != value)
                {
                    _orders = value;
                    RaisePropertyChanged(OrdersPropertyChangedEventArg);
                }
            }
        }

        public int OpenOrdersCount
        {
            get { return _openOrdersCount; }
            set
            {
                if (_openOrdersCount != value)
                {
                    _openOrdersCount = value;
                    RaisePropertyChanged(OpenOrdersCountPropertyChangedEventArg);
                }
            }
        }

        public int TodaysTradesCount
        {
            get { return _todaysTradesCount; }
            set
            {
                if (_todaysTradesCount != value)
                {
                    _todaysTradesCount = value;
                    RaisePropertyChanged(TodaysTradesCountPropertyChangedEventArg);
                }
            }
        }
        #endregion Properties

        #region IActivateImplementation

        private void OnToolLayoutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignored unless IsActivated is true, and only FocusState changes are passed on, as
            // WindowFocused.
            if (!IsActivated) return;

            if (e.PropertyName.Equals("FocusState"))
            {
                RaisePropertyChanged(WindowFocusedPropertyChangedEventArg);
            }
        }

        /// <summary>
        /// The focus handler is attached first, then accounts and orders are requested. The two
        /// replies arrive independently, and both paths end in UpdateOrderCounts, through the
        /// AccountData setter and OnOrdersRequestComplete. Whichever lands last therefore produces
        /// the real counts, and until then the counts stay zero.
        /// </summary>
        public void ActivatePane()
        {
            if (ToolLayoutProperties != null)
            {
                ToolLayoutProperties.PropertyChanged += OnToolLayoutPropertyChanged;
            }

            RequestAccountList();
            RequestOrders();
        }

        public void Deactivate()
        {
            if (ToolLayoutProperties != null)
            {
                ToolLayoutProperties.PropertyChanged -= OnToolLayoutPropertyChanged;
            }

            // Detaches the account view's change handler and clears the list. AccountData itself
            // is not reset.
            SetAccountListInternal(null);
            // Each order's status handler is unhooked, then the collection handler, and then
            // Orders is dropped, so a later activation can hook a fresh collection without
            // doubling handlers.
            if (Orders != null)
            {
                foreach (OrderStatus order in Orders)
                {
                    order.PropertyChanged -= OnOrderStatusPropertyChanged;
                }
                ((INotifyCollectionChanged)Orders).CollectionChanged -= OnOrdersCollectionChanged;
                Orders = null;
            }
        }

        public List<Context> LocalContext
        {
            get;
            set;
        }

        public ToolProperties ToolLayoutProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Raises a notification on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged(IsBusyPropertyChangedEventArg);
            }
        }

        public string ToolsInUseName
        {
            get
            {
                return _toolsInUseName;
            }
            set
            {
                if (_toolsInUseName != value)
                {
                    _toolsInUseName = value;
                    RaisePropertyChanged(ToolsInUseNamePropertyChangedEventArg);
                }
            }
        }

        public string ToolsInUseInfo
        {
            get
            {
                return _toolsInUseInfo;
            }
            set
            {
                if (_toolsInUseInfo != value)
                {
                    _toolsInUseInfo = value;
                    RaisePropertyChanged(ToolsInUseInfoPropertyChangedEventArg);
                }
            }
        }

        public bool IsDeactivating
        {
            get { return _isDeactivating; }
            set { _isDeactivating = value; }
        }

        /// <summary>
        /// Always allows deactivation. It is virtual so a derived view model can refuse.
        /// </summary>
        public virtual bool CanDeactivate()
        {
            return true;
        }

        /// <summary>
        /// Raises even when the same value is assigned again, so listeners are told about a
        /// repeated request.
        /// </summary>
        public ViewAction NeedViewAction
        {
            get { return _needViewAction; }
            protected set
            {
                _needViewAction = value;
                RaisePropertyChanged(NeedViewActionPropertyChangedEventArg);
            }
        }

        public bool IsReuseable { get; set; }

        #endregion IActivateImplementation

        public virtual void SavingToolInLayout()
        {
        }

        /// <summary>
        /// Asks the account service for tradable accounts, and the reply goes to
        /// OnAccountRequestComplete. With no account service, nothing is requested and the list
        /// stays null.
        /// </summary>
        protected void RequestAccountList()
        {
            if (_accountService != null)
            {
                var request = new Request<AccountFilterRequest, ResponseWrapper<ICollectionView>>(
                    AccountFilterRequest.Tradable, OnAccountRequestComplete);
                request.Invoke(_accountService);
            }
        }

        /// <summary>
        /// Detaches from the old view before attaching to the new one, so a view is never
        /// subscribed twice. It notifies even for null, so bindings drop a stale list.
        /// </summary>
        private void SetAccountListInternal(ICollectionView view)
        {
            if (_tradableAccountList != null)
            {
                _tradableAccountList.CollectionChanged -= OnTradableAccountCollectionViewChanged;
            }
            _tradableAccountList = view;
            if (_tradableAccountList != null)
            {
                _tradableAccountList.CollectionChanged += OnTradableAccountCollectionViewChanged;
            }
            RaisePropertyChanged(TradableAccountListPropertyChangedEventArg);
        }

        /// <summary>
        /// TradableAccountList returns a copy, so bindings only see changes to the view when this
        /// handler raises the property notification again.
        /// </summary>
        private void OnTradableAccountCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(TradableAccountListPropertyChangedEventArg);
        }

        /// <summary>
        /// Acts only while no account is selected, so a reloaded account list keeps the current
        /// choice. The order of precedence is: the account number in the first LocalContext entry;
        /// else the global default account, or the one after it when IsSecondDefault is true; else
        /// the first account in the list.
        /// </summary>
        public void SelectDefaultAccount()
        {
            if (AccountData == null)
            {
                // Only LocalContext[0] is consulted. An account number there that matches nothing
                // leaves AccountData null, and the code falls through to the first-account
                // fallback.
                if (LocalContext != null && !string.IsNullOrEmpty(LocalContext[0].AccountNumber))
                {
                    AccountData =
                        TradableAccountList.FirstOrDefault(acct => acct.Number.Equals(LocalContext[0].AccountNumber));
                }
                else if (_globalPreferences != null)
                {
                    var defAccount = TradableAccountList.FirstOrDefault(acct =>
                        acct.Number.Equals(_globalPreferences.DefaultAccountNumber));

                    // The flag must be stored as a bool and be true. Any other value or type
                    // selects the default account itself.
                    if (LocalContext != null && LocalContext[0].ContainsKey("IsSecondDefault") &&
                        LocalContext[0]["IsSecondDefault"] is bool &&
                        (bool)LocalContext[0]["IsSecondDefault"])
                    {
                        // Picks the account after the default and wraps around. With 3 accounts
                        // and the default at index 2, index equals Count - 1, so index 0 is used;
                        // with the default at index 0, index 1 is taken. An unmatched default
                        // gives IndexOf -1, so index + 1 again selects the first account.
                        var index = TradableAccountList.IndexOf(defAccount);
                        //in case last account is default account. Use first account
                        var secondaryAccountIndex = (index == TradableAccountList.Count - 1) ? 0 : index + 1;
                        AccountData =
                            TradableAccountList[secondaryAccountIndex];
                    }
                    else
                        AccountData = defAccount;
                }

                // if anything out of the above fails, use first Account
                if (AccountData == null && TradableAccountList != null)
                        AccountData = TradableAccountList.FirstOrDefault();

           }
        }

        /// <summary>
        /// Clears the shown position before requesting this account's positions. Positions changes
        /// only when OnPositionRequestComplete receives a usable reply, and callers must ensure
        /// AccountData is non-null.
        /// </summary>
        private void LoadPositionForSelectedAccount()
        {
            PositionData = null;
            var request = new Request<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>>(AccountData.Number, OnPositionRequestComplete);
            request.Invoke(PositionService);
        }

        /// <summary>
        ///  Request for open order & today' trade
        /// </summary>
        private void RequestOrders()
        {
            // No account filter is sent. UpdateOrderCounts keeps only the orders whose
            // AccountNumber matches the selected account.
            var orderArg = new OrderRequest { AccountNumber = string.Empty, OrderRequestType = RequestType.All };
            var orderRequest = new Request<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(orderArg, OnOrdersRequestComplete);
            orderRequest.Invoke(OrderService.Value);
        }

        /// <summary>
        /// Success and Filtered both install the returned view and pick an account. Failure is
        /// logged at debug level, other statuses are ignored, and exceptions are logged instead of
        /// leaving the callback.
        /// </summary>
        private void OnAccountRequestComplete(Response<AccountFilterRequest, ResponseWrapper<ICollectionView>> response)
        {
            try
            {
                if (response.Result.Status == ResponseStatusCode.Success ||
                    response.Result.Status == ResponseStatusCode.Filtered)
                {
                    SetAccountListInternal(response.Result.Response);
                    if (TradableAccountList != null)
                    {
                        SelectDefaultAccount();
                    }
                }
                else if (response.Result.Status == ResponseStatusCode.Failure)
                {
                    Logger.Debug(MethodBase.GetCurrentMethod(), "Account request failed.");
                }
            }
            catch (Exception e)
            {
                Logger.Error(MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Success, Filtered and Cached (the account's positions already loaded) carry a usable
        /// positions collection.
        /// </summary>
        private void OnPositionRequestComplete(Response<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>> response)
        {
            try
            {
                if (response.Result.Status == ResponseStatusCode.Success ||
                    response.Result.Status == ResponseStatusCode.Filtered ||
                    response.Result.Status == ResponseStatusCode.Cached)
                {
                    // Replaces the whole collection. Any other status keeps the previous positions
                    // in place.
                    Positions = response.Result.Response;
                }
                else if (response.Result.Status == ResponseStatusCode.Failure)
                {
                    Logger.Debug(MethodBase.GetCurrentMethod(), "Position Request failed.");
                }
            }
            catch (Exception e)
            {
                Logger.Error(MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Any status other than Failure installs the reply, even a null one. A non-null collection
        /// is hooked at both collection and item level, so additions, removals and status edits all
        /// trigger recounts.
        /// </summary>
        private void OnOrdersRequestComplete(Response<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>> response)
        {
            if (response.Result.Status != ResponseStatusCode.Failure || response.Result.Status == ResponseStatusCode.NotFound)
            {
                Orders = response.Result.Response;
                if (Orders != null)
                {
                    ((INotifyCollectionChanged)Orders).CollectionChanged += OnOrdersCollectionChanged;
                    foreach (OrderStatus order in Orders)
                    {
                        order.PropertyChanged += OnOrderStatusPropertyChanged;
                    }
                    UpdateOrderCounts();
                }
            }
        }

        /// <summary>
        /// Keeps the item subscriptions in step with the collection: new orders are hooked, removed
        /// ones are unhooked, and every change triggers a recount.
        /// </summary>
        private void OnOrdersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (OrderStatus order in e.NewItems)
                {
                    order.PropertyChanged += OnOrderStatusPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (OrderStatus order in e.OldItems)
                {
                    order.PropertyChanged -= OnOrderStatusPropertyChanged;
                }
            }
            UpdateOrderCounts();
        }

        /// <summary>
        /// Recounts only on Status changes. Edits to any other property, AccountNumber included,
        /// leave the counts as they are until the next recount.
        /// </summary>
        private void OnOrderStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
            {
                UpdateOrderCounts();
            }
        }

        /// <summary>
        /// Counts the selected account's orders in one pass and publishes both totals, which are
        /// zero when Orders or AccountData is missing. Status "1" adds to TodaysTradesCount, and
        /// "3", "4" or "84" adds to OpenOrdersCount; any other status is counted in neither. For
        /// example, statuses 1, 3, 84 and 2 for the selected account give 1 trade and 2 open
        /// orders.
        /// </summary>
        private void UpdateOrderCounts()
        {
            lock (_locker)
            {
                int workingOrdersCount = 0, todaysTradesCount = 0;
                if (Orders != null && Orders.Count > 0 && AccountData != null)
                {
                    foreach (var order in Orders)
                    {
                        // Null entries and orders of other accounts are skipped.
                        if (order == null || !order.AccountNumber.Equals(AccountData.Number))
                            continue;
                        if ("1".Equals(order.Status))
                        {
                            todaysTradesCount++;
                            continue;
                        }
                        if ("3".Equals(order.Status) || "4".Equals(order.Status) || "84".Equals(order.Status))
                        {
                            workingOrdersCount++;
                            continue;
                        }

                    }
                }

                // Assigned even when zero. The setters raise notifications only when a total
                // actually changes.
                OpenOrdersCount = workingOrdersCount;
                TodaysTradesCount = todaysTradesCount;

            }
        }

    }
}
