/*
 * Keeps a WPF filtered view of order rows in step with a read-only collection of orders supplied
 * by a derived class, pairing each order with an account looked up by account number. Derived
 * classes pass collections in through SetOrderStatusCollection and SetAccountCollection. The order
 * collection's Add, Remove and Reset notifications then create, dispose and drop
 * OrderStatusItemData rows in _orderStatusItemDataColl. That collection is the Source of a
 * CollectionViewSource whose Filter hides rows by status string according to StatusFilter. Changes
 * to an order's executions or to its ConditionalOrderType refresh the whole view, and activating
 * or deactivating the pane starts or stops streaming on the current rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Specialized;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;



using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Performance;
using Tellevex.Kali.CommonUI.Services;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    public abstract class BaseOrderStatusViewModel : ObservableObject, IOrderStatusViewModel, IViewModel, IActivate
    {
        // Keep these property names
        public const string OrderStatusPropertyName = "OrderStatusItems";
        public const string ShowCancelledPropertyName = "ShowCancelled";

        static PropertyChangedEventArgs _orderStatusPropertyChangedEventArgs = new PropertyChangedEventArgs(OrderStatusPropertyName);
        static PropertyChangedEventArgs _showCancelledPropertyChangedEventArgs = new PropertyChangedEventArgs(ShowCancelledPropertyName);
        
        /// <summary>
        /// Supplied by the derived class and never null after construction, because the constructor
        /// installs an empty collection; InitializeOrderStatusItemData relies on this when it reads
        /// Count.
        /// </summary>
        protected ReadOnlyObservableCollection<OrderStatus> _orderStatusColl = null;
        protected ReadOnlyObservableCollection<Account> _accountColl = null;
        /// <summary>
        /// Lookup keyed by Account.Number and rebuilt in full by SetAccountCollection; row creation
        /// reads accounts only from here, not from _accountColl.
        /// </summary>
        protected Dictionary<string, Account> _accountDictionary = null;
        /// <summary>
        /// One row per order, in arrival order, and the Source of the view, so every Add or Remove
        /// here raises a change the view reacts to; rows are disposed when they are removed.
        /// </summary>
        protected ObservableCollection<OrderStatusItemData> _orderStatusItemDataColl = null;
        protected CollectionViewSource _orderStatusCollectionViewSource = null;

        protected bool _isBusyLoadingOrders;

        /// <summary>
        /// With this default, rows whose status string is "7" are hidden from the first load.
        /// </summary>
        protected OrderStatusFilter _statusFilter = OrderStatusFilter.NoCancelled;
        protected OrderStatusItemData _currentOrderStatusItemData = null;
        private ViewAction _needViewAction;
        public BaseOrderStatusViewModel()
        {
            ToolLayoutProperties = new ToolProperties();

            IsReuseable = true;

            PerformanceTimerScope<TimeThisOrdersViewModelInitialize>.TimeSinceLast();

            _accountDictionary = new Dictionary<string, BusinessObjects.Account>();
            _orderStatusItemDataColl = new ObservableCollection<OrderStatusItemData>();
            _orderStatusCollectionViewSource = new CollectionViewSource();

            // The Filter handler is attached before Source is set, so the view's first population
            // already applies StatusFilter.
            _orderStatusCollectionViewSource.Filter += new FilterEventHandler(_orderStatusCollectionViewSource_Filter);
            _orderStatusCollectionViewSource.Source = _orderStatusItemDataColl;
            _orderStatusCollectionViewSource.View.Refresh();

            // Empty collections are installed so later code can read _orderStatusColl and
            // _accountColl without null checks; derived classes replace them with live
            // collections.
            SetOrderStatusCollection(new ReadOnlyObservableCollection<OrderStatus>(new ObservableCollection<OrderStatus>()));
            SetAccountCollection(new ReadOnlyObservableCollection<Account>(new ObservableCollection<Account>()));
        }

        /// <summary>
        /// Runs once per row on every Refresh. Rows start out accepted, so a null item passes,
        /// AllOrders passes everything, and any filter value other than NoCancelled or OnlyFilled
        /// also shows every row. Example: under OnlyFilled a row with status "1" stays and a row
        /// with status "7" is hidden; under NoCancelled that same "7" row is hidden and the "1" row
        /// stays.
        /// </summary>
        void _orderStatusCollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            e.Accepted = true;
            if (e.Item == null)
            {
                return;
            }
            if (StatusFilter != OrderStatusFilter.AllOrders)
            {
                // Non-null items are expected to be OrderStatusItemData; an item of any other type
                // throws InvalidCastException here.
                OrderStatusItemData item = (OrderStatusItemData)e.Item;
                if (StatusFilter == OrderStatusFilter.NoCancelled)
                {
                    if ("7".Equals(item.OrderStatusData.Status))
                    {
                        e.Accepted = false;
                    }
                }
                else if (StatusFilter == OrderStatusFilter.OnlyFilled)
                {
                    if (!"1".Equals(item.OrderStatusData.Status))
                    {
                        e.Accepted = false;
                    }
                }
            }

        }

        /// <summary>
        /// Pairs the order with its account; the account is null when the number is not in
        /// _accountDictionary, so a row can carry no account. The new row is appended to the
        /// source, and the view places it according to its current filter and sort.
        /// </summary>
        protected virtual void AddOrderStatus(OrderStatus orderStatus)
        {
            OrderStatusItemData orderStatusItemData = null;            
            Account account = FindAccount(orderStatus.AccountNumber);

            orderStatusItemData = new OrderStatusItemData(orderStatus, account);
            _orderStatusItemDataColl.Add(orderStatusItemData);
        }

        /// <summary>
        /// Removes and disposes only the first matching row; if no row matches, nothing happens.
        /// </summary>
        protected virtual void RemoveOrderStatus(OrderStatus orderStatus)
        {
            OrderStatusItemData orderStatusItemData = null;
            Account account = FindAccount(orderStatus.AccountNumber);
            // Matching is by order instance only, so the item is still found after the account
            // dictionary has been rebuilt since the item was added.
            orderStatusItemData = _orderStatusItemDataColl.Where(ositem=>ositem.OrderStatusData == orderStatus).FirstOrDefault();
            if (orderStatusItemData != null)
            {
                _orderStatusItemDataColl.Remove(orderStatusItemData);
                orderStatusItemData.Dispose();
            }
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one. Passing the
        /// current instance does nothing, which keeps the handler from being attached twice. Rows
        /// already built are not rebuilt here; InitializeOrderStatusItemData does that from the new
        /// collection.
        /// </summary>
        protected void SetOrderStatusCollection(ReadOnlyObservableCollection<OrderStatus> orderStatusColl)
        {
            if (_orderStatusColl != orderStatusColl)
            {
                if (_orderStatusColl != null)
                {
                    ((System.Collections.Specialized.INotifyCollectionChanged)_orderStatusColl).CollectionChanged -= OnOrderStatusViewModelCollectionChanged;
                }
                _orderStatusColl = orderStatusColl;
                if (_orderStatusColl != null)
                {
                    ((System.Collections.Specialized.INotifyCollectionChanged)_orderStatusColl).CollectionChanged += OnOrderStatusViewModelCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Mirrors the order collection into rows. Each added order gets handlers for its
        /// executions and its property changes before its row is created. Each removed order loses
        /// those handlers and is disposed before its row is dropped. Replace and Move notifications
        /// fall through the switch with no change.
        /// </summary>
        private void OnOrderStatusViewModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OrderStatus orderStatus = null;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object item in e.NewItems)
                    {
                        orderStatus = item as OrderStatus;
                        if (orderStatus != null)
                        {
                            orderStatus.Executions.CollectionChanged += OnExecutionsCollectionChanged;
                            orderStatus.PropertyChanged += OnOrderStatusPropertyChanged;
                            AddOrderStatus(orderStatus);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object item in e.OldItems)
                    {
                        orderStatus = item as OrderStatus;
                        if (orderStatus != null)
                        {
                            //Remove the executionitem list change handler
                            //This way for each execution in the "orderstatus" that is removed from the orderstatus data
                            //we are handling the collection changed event and can update the additional columns like filled quantity and remaium
                            //withput adding to _orderStatusItemDataColl and then removing.
                            //As a result the performance is better.
                            orderStatus.Executions.CollectionChanged -= OnExecutionsCollectionChanged;
                            orderStatus.PropertyChanged -= OnOrderStatusPropertyChanged;
                            orderStatus.Dispose();
                            RemoveOrderStatus(orderStatus);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset notification carries no old items, so the loop drains the rows
                    // themselves, always taking index 0. Each pass removes that row either through
                    // RemoveOrderStatus or directly, so Count drops on every pass and the loop
                    // ends.
                    while (_orderStatusItemDataColl.Count > 0)
                    {
                        orderStatus = _orderStatusItemDataColl[0].OrderStatusData;
                        if (orderStatus != null)
                        {
                            orderStatus.Executions.CollectionChanged -= OnExecutionsCollectionChanged;
                            orderStatus.PropertyChanged -= OnOrderStatusPropertyChanged;
                            orderStatus.Dispose();
                            RemoveOrderStatus(orderStatus);
                        }
                        else
                        {
                            // RemoveOrderStatus cannot find a row whose order is null, so that row
                            // is removed directly to keep the loop moving.
                            _orderStatusItemDataColl.Remove(_orderStatusItemDataColl[0]);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only a ConditionalOrderType change triggers a Refresh, which reruns the filter and
        /// sorting over every row; other property changes leave the view untouched.
        /// </summary>
        private void OnOrderStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is OrderStatus)
            {
                if ("ConditionalOrderType".Equals(e.PropertyName))
                {
                    if (_orderStatusCollectionViewSource != null && _orderStatusCollectionViewSource.View != null)
                    {
                        _orderStatusCollectionViewSource.View.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Any added, removed or replaced execution refreshes the whole view so every row
        /// re-evaluates filter and sort; Reset and Move on the executions are ignored.
        /// </summary>
        private void OnExecutionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    {
                        if (_orderStatusCollectionViewSource != null && _orderStatusCollectionViewSource.View != null)
                        {
                            _orderStatusCollectionViewSource.View.Refresh();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the dictionary from scratch, but only when a different collection instance is
        /// passed. accountColl must not be null. Dictionary.Add throws ArgumentException when two
        /// accounts share a Number, and ArgumentNullException on a null Number, either of which
        /// stops the rebuild partway. Existing rows keep the Account they were created with.
        /// </summary>
        protected void SetAccountCollection(ReadOnlyObservableCollection<Account> accountColl)
        {
            if (_accountColl != accountColl)
            {
                //Reinitialize a new accountdictionary if there is existing data
                _accountDictionary = new Dictionary<string, BusinessObjects.Account>();
                _accountColl = accountColl;
                for (int i = 0; i < _accountColl.Count; i++)
                {
                    Account account = _accountColl[i];
                    _accountDictionary.Add(account.Number, account);
                }
            }
        }

        /// <summary>
        /// Drops and disposes every current row, then creates one row per order in _orderStatusColl
        /// in index order and clears the busy flag. Rows made here get no execution or property
        /// handlers; those are attached only in the Add case of the collection notification.
        /// </summary>
        protected virtual void InitializeOrderStatusItemData()
        {
            foreach (OrderStatusItemData orderStatusItemData in _orderStatusItemDataColl.ToList()) //ToList forces the evaluation right away.
            {
                _orderStatusItemDataColl.Remove(orderStatusItemData);
                orderStatusItemData.Dispose();
            }
            
            for (int i = 0; i < _orderStatusColl.Count; i++)
            {
                OrderStatus orderStatus = _orderStatusColl[i];
                AddOrderStatus(orderStatus);
            }
            
            IsBusyLoadingOrders = false;
        }

        /// <summary>
        /// Starts streaming only on rows present at the time of the call; rows added afterward are
        /// not started by this loop. The state argument is not read.
        /// </summary>
        private void StartStreaming(Object state)
        {
            for (int i = 0; i < _orderStatusItemDataColl.Count; i++)
            {
                _orderStatusItemDataColl[i].StartStreaming();
            }
        }

        /// <summary>
        /// Stops streaming on the same rows StartStreaming walks; Deactivate calls it.
        /// </summary>
        private void StopStreaming()
        {
            for (int i = 0; i < _orderStatusItemDataColl.Count; i++)
            {
                _orderStatusItemDataColl[i].StopStreaming();
            }
        }

        /// <summary>
        /// Retrieving the account from the dictionary which is synchronized with _accountColl
        /// </summary>
        protected Account FindAccount(string accountNumber)
        {
            Account account = null;
            // Leaves account null for an unknown number; a null accountNumber makes TryGetValue
            // throw ArgumentNullException.
            _accountDictionary.TryGetValue(accountNumber, out account);
            return account;
        }

        #region IOrderStatusViewModel Members

        /// <summary>
        /// The filtered and sorted rows are reached through this object's View, and the property
        /// name matches OrderStatusPropertyName.
        /// </summary>
        public CollectionViewSource OrderStatusItems
        {
            get
            {
                return _orderStatusCollectionViewSource;
            }
            private set
            {
                _orderStatusCollectionViewSource = value;
            }
        }

        public ICommand RowDetailsVisibilityChangedCommand { get; protected set; }
        public ICommand LoadColumnsCommand { get; protected set; }
        public ICommand LoadDetailsCommand { get; protected set; }
        public ICommand ShowHideColumnsCommand { get; protected set; }
        public ICommand SavePreferencesCommand { get; protected set; }
        public ICommand OrderStatusSortingCommand { get; protected set; }
        public ICommand ReplaceOrderCommand { get; protected set; }
        
        public bool IsBusyLoadingOrders 
        {
            get { return _isBusyLoadingOrders; }
            // Raises the change notice on every set, even when the value is unchanged;
            // InitializeOrderStatusItemData sets it to false once the rows are rebuilt.
            protected set
            {
                _isBusyLoadingOrders = value;
                RaisePropertyChanged("IsBusyLoadingOrders");
            }    
        }

        public OrderStatusFilter StatusFilter
        {
            get
            {
                return _statusFilter;
            }
            // Also raises a change for ShowHideVerfiedCanceledOrders, which is computed from this
            // value. It then refreshes the view so the filter reruns over every row, even when the
            // value is unchanged.
            set
            {
                _statusFilter = value;
                RaisePropertyChanged("ShowHideVerfiedCanceledOrders");
                RaisePropertyChanged("StatusFilter");
                _orderStatusCollectionViewSource.View.Refresh();
            }
        }

        /// <summary>
        /// Whether verified cancelled orders are shown: every filter but NoCancelled shows them;
        /// showing them sets AllOrders, hiding them NoCancelled.
        /// </summary>
        public bool ShowHideVerfiedCanceledOrders
        {
            get { return StatusFilter != OrderStatusFilter.NoCancelled; }
            set { StatusFilter = value ? OrderStatusFilter.AllOrders : OrderStatusFilter.NoCancelled; }
        }

        public OrderStatusItemData CurrentOrderStatusItemData
        {
            get
            {
                return _currentOrderStatusItemData;
            }
            // Raises the change notice without comparing against the old value.
            set
            {
                _currentOrderStatusItemData = value;
                RaisePropertyChanged("CurrentOrderStatusItemData");
            }
        }

        public ToolProperties ToolLayoutProperties { get; set; }

        #endregion

 
        #region IViewModel

        /// <summary>
        /// Overrides that skip the base call leave the rows not streaming.
        /// </summary>
        public virtual void ActivatePane()
        {
            //Request for "on demand" loading for immediate display data
            StartStreaming(null);
        }

        public virtual void Deactivate()
        {
            //Turn off the streaming to save bandwidth
            StopStreaming();
        }

        /// <summary>
        /// This is required when process to collect all contexted viewmodel 
        /// in the process of commmand publish.
        /// </summary>
        public List<Context> LocalContext
        {
            get;
            set;
        }

        public bool IsBusy
        {
            get;
            set;
        }

        /// <summary>
        /// A fixed value that does not depend on any state.
        /// </summary>
        public string ToolsInUseName
        {
            get
            {
                return "Orders";
            }
        }
        #endregion

        #region IActivate
        public virtual bool CanDeactivate()
        {
            //Default to allow deactivation
            return true;
        }
        #endregion

        #region IOrderStatusViewModel
        public ViewAction NeedViewAction
        {
            get { return this._needViewAction; }
            // Only derived classes can set this, and each set notifies listeners even when the
            // value is unchanged.
            protected set
            { 
                this._needViewAction = value;
                RaisePropertyChanged("NeedViewAction");
            }
        }
        #endregion

        /// <summary>
        /// The constructor sets this to true.
        /// </summary>
        public bool IsReuseable { get; set; }

        public void SavingToolInLayout()
        {

        }
    }
}
