#pragma warning disable 1591
// ReSharper disable CheckNamespace
#define CODE_ANALYSIS

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using static Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences.WatchListColumnNames;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Extensions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using Tellevex.Kali.CommonUI.PAL;
using Telerik.Windows.Controls;
using ILog = Tellevex.Kali.Common.Abstractions.ILog;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// ViewModel that represents data in the Watch List Grids
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001", Justification = "Timer is disposed in Deactivate")]
    [Export(typeof(IWatchListViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WatchListViewModel : ValidatingObservableObject, IWatchListViewModel, INotifyPropertyChanged, IViewModel, IActivate
    {
        #region Constants
        // Currency display format
        private const string CurrencyFormat = "$#,0.00";

        // Percent display format
        private const string PercentFormat = "#0.00%";

        // Date format to use when having only one timestamp
        private const string DateFormatToday = "hh:mm:ss tt ET";

        // Date format to use when having more than one day timestamps
        private const string DateFormatPast = "hh:mm:ss tt ET MM/dd/yyyy";

        // Maximum number of Watch Lists
        private const int MaximumWatchListCount = 15;

        // Interval to update the totals
        private const long TotalsRefreshInterval = 1000; // 1 second in milliseconds

        // Target actions for omniture
        private const string TargetActionColumns = "Columns";
        private const string TargetActionPositionList = "Positions List";
        private const string TargetActionCustomList = "Custom List";
        private const string TargetActionFutureList = "Future_List";
        private const string TargetActionCreateWatchList = "Create New Watchlist";
        private const string TargetActionEditWatchList = "Edit Watchlist";
        private const string TargetActionViewLots = "View_Lots";
        private const string FuturesWatchListName = "Futures";
        private const string IndicesWatchListName = "Indices";

        // Column names
        private const string UnadjustedPercentGainLossColumnID = "UnadjustedPGL";
        private const string UnadjustedGainLossColumnID = "UnadjustedGL";
        private const string UnadjustedBasisColumnID = "UnadjustedBasis";
        #endregion

        // Text for pending activity
        private const string PendingActivityWarningText = "Pending Activity Not Included";

        // Property event args
        private static PropertyChangedEventArgs _balancesPropertyEventArgs = new PropertyChangedEventArgs("Balances");
        private static PropertyChangedEventArgs _selectedWatchListTypePropertyEventArgs = new PropertyChangedEventArgs("SelectedWatchListType");
        /// <summary>
        /// Raised together whenever the shown list changes.
        /// </summary>
        private static PropertyChangedEventArgs[] _watchlistDependentPropertyEventArgs = new[]
                    {
                        new PropertyChangedEventArgs("TodaysGainLoss"),
                        new PropertyChangedEventArgs("TotalGainLoss"),
                        new PropertyChangedEventArgs("TotalValue"),
                        new PropertyChangedEventArgs("IsAccountColumnVisible"),
                        new PropertyChangedEventArgs("IsCurrentWatchListCustom"),
                        new PropertyChangedEventArgs("IsCurrentWatchListAccount"),
                        new PropertyChangedEventArgs("IsCurrentWatchListPredefined"),
                        new PropertyChangedEventArgs("IsHTBSummaryVisible"),
                        new PropertyChangedEventArgs("PendingActivityWarning")
                    };
        /// <summary>
        /// Raised together after every totals pass.
        /// </summary>
        private static PropertyChangedEventArgs[] _totalsPropertyEventArgs = new[]
                    {
                        new PropertyChangedEventArgs("TodaysGainLoss"),
                        new PropertyChangedEventArgs("TotalGainLoss"),
                        new PropertyChangedEventArgs("TotalValue"),
                        new PropertyChangedEventArgs("TotalsTooltip"), // need to refresh this because tooltips are bound to different strings
                        new PropertyChangedEventArgs("ValueTotalsTooltip"),
                        new PropertyChangedEventArgs("ShowValueTotalsTooltip"),
                        new PropertyChangedEventArgs("ShowGLTotalsTooltip"),
                        new PropertyChangedEventArgs("AreTotalsVisible"),
                        new PropertyChangedEventArgs("TotalAccountValue"),
                        new PropertyChangedEventArgs("CurrentTimeStamp")
                    };
        private static PropertyChangedEventArgs[] _watchListPreferencesPropertyEventsArgs = new[] 
                    {
                        new PropertyChangedEventArgs("CurrentWatchListPreferences"),
                        new PropertyChangedEventArgs("IsUnadjustedDataInLotsVisible")
                    };

        private static readonly PropertyChangedEventArgs ShowViewLotsChangedEventArgs = new PropertyChangedEventArgs("ShowViewLots");
        private static readonly PropertyChangedEventArgs HideViewLotsChangedEventArgs = new PropertyChangedEventArgs("HideViewLots");

        // Total values
        private double _totalGainLossValue;
        private double _totalGainLossPercentage;
        private string _displayTotalGainLoss;
        private double _todaysGainLossValue;
        private double _todaysGainLossPercentage;
        private double _totalValue;
        private double _totalAccountValue;
        private string _displayTodaysGainLoss;

        private UIService _uiService;
        /// <summary>
        /// Starts true so the first timer pass computes totals.
        /// </summary>
        private bool _shouldCalculateTotals = true;
        private bool _waitingForAccountData = false;
        private bool _waitingForWatchlists = false;
        /// <summary>
        /// Set while a list is being built; see OnWatchListItemPropertyChanged.
        /// </summary>
        private bool _selectedWatchListLoading = false;
        private ReadOnlyObservableCollection<WatchList> _customWatchLists;
        private WatchList _selectedWatchList;
        private Account _selectedAccount;
        private AccountGroup _selectedAccountGroup;
        private List<ReadOnlyObservableCollection<Position>> _selectedPositions;
        private WatchListType _selectedWatchListType;
        private bool _areTotalsVisible;
        private bool _isFuturesSelected;
        private bool _isRequestComplete;
        private bool _calculatingTotals;
        private Timer _totalsTimer;
        private bool _isOnLoadCalculation = true;
        private Context _globalContext;

        private bool _canAddNewWL;
        private IAccountService _accountService;
        private ObservableCollection<BaseWatchListItemData> _watchListItems;
        private List<Request<QuoteRequest, QuoteResponse>> _quoteServiceRequests;
        private List<Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>> _newsRequests;
        private INewsService _newsService;
        private ITaxLotService _taxLotService;
        private IWatchListPreferences _watchListPreferences;
        private WatchListPreferenceItem _currentWatchListPreferences;
        private ISelectedWatchListInfo _selectedWatchListInfo;
        private ReadOnlyObservableCollection<NewsHeadLine> _newsHeadlines;
        private bool _newsRequested = false;
        private List<string> _displayColumns;
        private WatchList _newWatchList;
        private BaseWatchListItemData _selectedItem;
        private WatchListError _saveError;
        private IConfiguration _config;
        private UserConfigurationModel _userConfig;

        private ICommand _editCurrentWatchlistCommand;
        private ICommand _deleteCurrentWatchlistCommand;
        private ICommand _createNewWatchListCommand;
        private ICommand _requestTaxLotsCommand;
        private ICommand _selectItemCommand;
        private ICommand _confirmDeleteCommand;
        private ICommand _updateWatchListCommand;
        private ICommand _watchListSortingCommand;
        private ICommand _addColumnCommand;
        private ICommand _removeColumnCommand;
        private ICommand _launchTradeFromBidCommand;
        private ICommand _launchTradeFromAskCommand;
        private ICommand _launchCurrentListSettingsCommand;
        private ICommand _setLinkedSymbolCommand;
        private ICommand _columnReorderedCommand;
        private ICommand _closeTaxLotsCommand;
        private ObservableCollection<object> _selectedWatchListItems;
        private bool _isGridSelected;
        private bool _isHeaderSelected;
        private bool _isRowSelected;
        private string _selectedColumnName;
        private ICommand _exportCommand;
        private ViewAction _needViewAction;
        private bool _showDataError;
        private List<QuoteItem> _quoteItemList;
        private IDisposable _positionSubscription;
        private IDisposable _connectionSubscription;
        /// <summary>
        /// Keyed by account number. True means borrow costs were received or already present; false
        /// means an HTB short position exists but has none yet.
        /// </summary>
        private Dictionary<string, bool> _isHTBPositionsReceived;
        private ReadOnlyObservableCollection<AccountGroup> _accountGroups;
        private AccountBalances _balances;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the WatchListViewModel class.
        /// </summary>
        [ImportingConstructor]
        public WatchListViewModel(
            IContextViewModel contextViewModel, 
            IWatchListService watchListService,
            IPositionsService positionsService,
            INewsService newsService,
            ITaxLotService taxLotService,
            IConfiguration config,
            UserConfigurationModel userConfig,
            Context globalContext,
            IAccountService accountService)
        {
            IsReuseable = true;
            ContextViewModel = contextViewModel;
            _accountService = accountService;
            WatchListService = watchListService;
            PositionsService = positionsService;
            _newsService = newsService;
            _taxLotService = taxLotService;
            _config = config;
            _userConfig = userConfig;
            _globalContext = globalContext;

            // Build collections
            SelectedWatchListItems = new ObservableCollection<object>();
            AddColumnNameList = new ObservableCollection<IWatchlistColumnInfo>();
            _watchListItems = new ObservableCollection<BaseWatchListItemData>();
            _selectedPositions = new List<ReadOnlyObservableCollection<Position>>();

            InitializeToolLayoutProperties();
            InitializeCommands();

            // Custom lists are requested at construction. If they have not arrived by
            // ActivatePane, _waitingForWatchlists defers the selection to WatchListsReceived.
            RequestWatchLists();

            // Made here, and made again in ActivatePane after Deactivate has disposed it.
            _positionSubscription = MessagingService<PositionAlertSubject>.Instance.Subscribe(ProcessPositionAlert);
            _isHTBPositionsReceived = new Dictionary<string, bool>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets WatchList Items
        /// </summary>
        public IEnumerable<BaseWatchListItemData> WatchListItems
        {
            get
            {
                return _watchListItems;
            }
        }

        /// <summary>
        /// Gets or sets SelectedWatchListItems
        /// </summary>
        public ObservableCollection<object> SelectedWatchListItems
        {
            get
            {
                return _selectedWatchListItems;
            }

            set
            {
                if (_selectedWatchListItems != value)
                {
                    if (_selectedWatchListItems != null)
                    {
                        // The old collection is detached before it is cleared, so only the new
                        // collection drives BuildMultipleContext.
                        _selectedWatchListItems.CollectionChanged -= OnWatchListItemsSelectionChanged;
                        _selectedWatchListItems.Clear();
                    }

                    _selectedWatchListItems = value;

                    if (_selectedWatchListItems != null)
                    {
                        _selectedWatchListItems.CollectionChanged += OnWatchListItemsSelectionChanged;
                    }

                    RaisePropertyChanged("SelectedWatchListItems");
                }
            }
        }

        /// <summary>
        /// Gets the SelectedWatchListItem
        /// </summary>
        public BaseWatchListItemData SelectedWatchListItem
        {
            get
            {
                // The first selected object. Null when nothing is selected or when that object is
                // not a watch list row.
                return _selectedWatchListItems != null && _selectedWatchListItems.Count > 0 ? _selectedWatchListItems[0] as BaseWatchListItemData : null;
            }
        }

        /// <summary>
        /// Gets or sets SelectedItem
        /// </summary>
        public BaseWatchListItemData SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    this.RaisePropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Gets or Sets Streaming Quote Items
        /// </summary>
        public IEnumerable<QuoteItem> QuoteItems { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the tool is in Dock mode
        /// If false, the tool is floating.
        /// </summary>
        public bool IsDocked { get; set; }

        /// <summary>
        /// Gets or Sets Request Complete
        /// </summary>
        public bool IsRequestComplete
        {
            get
            {
                return _isRequestComplete;
            }

            set
            {
                if (_isRequestComplete != value)
                {
                    _isRequestComplete = value;
                    RaisePropertyChanged("IsRequestComplete");
                }
            }
        }

        /// <summary>
        /// Gets or sets ContextViewModel
        /// </summary>
        public IContextViewModel ContextViewModel { get; set; }

        /// <summary>
        /// Gets or sets PositionService
        /// </summary>
        public IPositionsService PositionsService { get; set; }

        /// <summary>
        /// Gets or sets TodaysGainLoss
        /// </summary>
        public double TodaysGainLossValue
        {
            get
            {
                return _todaysGainLossValue;
            }
        }

        /// <summary>
        /// Gets the display value of the TodaysGainLoss
        /// </summary>
        public string TodaysGainLoss
        {
            get
            {
                return _displayTodaysGainLoss;
            }
        }

        /// <summary>
        /// Gets the display value of the TotalGainLoss
        /// </summary>
        public string TotalGainLoss
        {
            get
            {
                return _displayTotalGainLoss;
            }
        }

        /// <summary>
        /// Gets the display value of the TotalValue
        /// </summary>
        public string TotalValue
        {
            get
            {
                // Empty when the grid has no rows, which also hides the value tooltip through
                // ShowValueTotalsTooltip.
                if ((_watchListItems == null) || (_watchListItems.Count == 0))
                {
                    return string.Empty;
                }

                return _totalValue.ToString(CurrencyFormat);
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the Account Name column is visible
        /// </summary>
        public bool IsAccountColumnVisible
        {
            get
            {
                return _selectedWatchListType == WatchListType.AllAccounts;
            }
        }

        /// <summary>
        /// Gets or Sets the Columns to display on the Grid
        /// This property stores the string name of the column.
        /// </summary>
        public List<string> DisplayColumns
        {
            get
            {
                return _displayColumns;
            }

            private set
            {
                if (_displayColumns != value)
                {
                    _displayColumns = value;
                    this.RaisePropertyChanged("DisplayColumns");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a NEW Watch List can be created.
        /// </summary>
        public bool CanAddNewWatchList
        {
            get
            {
                return _canAddNewWL;
            }

            set
            {
                if (_canAddNewWL != value)
                {
                    _canAddNewWL = value;
                    RaisePropertyChanged("CanAddNewWatchList");
                }
            }
        }

        /// <summary>
        ///  Gets a value indicating whether the current Watch List is a Custom one.
        /// </summary>
        public bool IsCurrentWatchListCustom
        {
            get
            {
                return _selectedWatchListType == WatchListType.Custom;
            }
        }

        /// <summary>
        ///  Gets a value indicating whether the current WAtch List is an Account view.
        /// </summary>
        public bool IsCurrentWatchListAccount
        {
            get
            {
                return (_selectedWatchListType == WatchListType.CurrentAccount) ||
                       (_selectedWatchListType == WatchListType.AllAccounts) ||
                       (_selectedWatchListType == WatchListType.AccountGroup);
            }
        }

        /// <summary>
        ///  Gets a value indicating whether the current Watch List is a predefined one.
        /// </summary>
        public bool IsCurrentWatchListPredefined
        {
            get
            {
                return _selectedWatchListType == WatchListType.Predefined;
            }
        }

        /// <summary>
        ///  Gets the display string for the selected Watch List.
        /// </summary>
        public string Name
        {
            get
            {
                string name = null;
                switch (_selectedWatchListType)
                {
                    case WatchListType.CurrentAccount:
                        name = _selectedAccount == null ? null : _selectedAccount.Name;
                        break;
                    case WatchListType.AllAccounts:
                        name = "All Accounts";
                        break;
                    case WatchListType.Custom:
                        name = _selectedWatchList == null ? null : _selectedWatchList.Name;
                        break;
                    case WatchListType.Predefined:
                        name = _selectedWatchList.Name;
                        break;
                    case WatchListType.AccountGroup:
                        name = _selectedAccountGroup == null ? null : _selectedAccountGroup.GroupName;
                        break;
                }

                return name;
            }
        }

        /// <summary>
        /// Gets or Sets SaveError string
        /// </summary>
        public WatchListError SaveError
        {
            get
            {
                return _saveError;
            }

            private set
            {
                _saveError = value;
                this.RaisePropertyChanged("SaveError");
            }
        }

        /// <summary>
        /// Gets the text for the pending activity warning text
        /// </summary>
        public string PendingActivityWarning
        {
            get
            {
                return PendingActivityWarningText;
            }
        }

        /// <summary>
        /// Gets current time stamp
        /// </summary>
        public string CurrentTimeStamp { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to show the Footer tooltip
        /// </summary>
        public bool ShowValueTotalsTooltip
        {
            get
            {
                // only when there are values to display
                return !string.IsNullOrEmpty(this.TotalValue);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Totals should be displayed.
        /// </summary>
        public bool AreTotalsVisible
        {
            get
            {
                return _areTotalsVisible;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Totals should be displayed.
        /// </summary>
        public bool IsFutureSelected
        {
            get
            {
                return _isFuturesSelected;
            }

            set
            {
                if (_isFuturesSelected != value)
                {
                    _isFuturesSelected = value;
                    RaisePropertyChanged("IsFutureSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets the balances for the current account.
        /// </summary>
        public AccountBalances Balances
        {
            get
            {
                return _balances;
            }

            set
            {
                if (_balances != value)
                {
                    _balances = value;
                    this.RaisePropertyChanged(_balancesPropertyEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or Sets the commands used for trade export
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                // The setter raises a change on every call, even for the same action.
                return _exportCommand ?? (_exportCommand = new RelayCommand<ViewAction>((ViewAction action) => NeedViewAction = action));
            }
        }

        /// <summary>
        /// Gets EditCurrentWatchlistCommand
        /// </summary>
        public ICommand EditCurrentWatchlistCommand
        {
            get
            {
                return _editCurrentWatchlistCommand;
            }
        }

        /// <summary>
        /// Gets CreateNewWatchlistCommand
        /// </summary>
        public ICommand CreateNewWatchlistCommand
        {
            get
            {
                return _createNewWatchListCommand;
            }
        }

        /// <summary>
        /// Gets DeleteCurrentWatchlistCommand
        /// </summary>
        public ICommand DeleteCurrentWatchlistCommand
        {
            get
            {
                return _deleteCurrentWatchlistCommand;
            }
        }

        /// <summary>
        /// Gets SelectItemCommand
        /// </summary>
        public ICommand SelectItemCommand
        {
            get
            {
                return _selectItemCommand;
            }
        }

        /// <summary>
        /// Gets ConfirmDeleteWatchListCommand
        /// </summary>
        public ICommand ConfirmDeleteWatchListCommand
        {
            get
            {
                return _confirmDeleteCommand;
            }
        }

        /// <summary>
        /// Gets UpdateWatchListCommand
        /// </summary>
        public ICommand UpdateWatchListCommand
        {
            get
            {
                return _updateWatchListCommand;
            }
        }

        /// <summary>
        /// Gets SavePreferencesCommand
        /// </summary>
        public ICommand SavePreferencesCommand { get; private set; }

        /// <summary>
        /// Gets the WatchListSortingCommand
        /// </summary>
        public ICommand WatchListSortingCommand
        {
            get
            {
                return _watchListSortingCommand;
            }
        }

        /// <summary>
        /// Gets RequestTaxLotsCommand
        /// </summary>
        public ICommand RequestTaxLotsCommand
        {
            get
            {
                return _requestTaxLotsCommand;
            }
        }

        /// <summary>
        /// Gets AddColumnCommand
        /// </summary>
        public ICommand AddColumnCommand
        {
            get
            {
                return _addColumnCommand ?? (_addColumnCommand = new RelayCommand<string>(
                    (string name) =>
                    {
                        WatchListPreferenceItem itemToAdd = WatchListPreferences.WatchListPreferencesData.GetWatchListPreference(this.SelectedWatchListInfo);

                        if (itemToAdd != null && !string.IsNullOrWhiteSpace(name))
                        {
                            // Only columns currently offered as addable can be added.
                            IWatchlistColumnInfo selectedColumnToAdd = AddColumnNameList.Where(c => c.ColumnID == name).FirstOrDefault();

                            if (selectedColumnToAdd != null)
                            {
                                // The new column goes right after the right-clicked one. With
                                // columns Symbol, Last, Change and "Last" selected, IndexOf gives
                                // 1 and the column is inserted at 2. If the selected column is not
                                // found, IndexOf gives -1 and the column is inserted first, at 0.
                                WatchListPreferences.WatchListPreferencesData.UpdateWatchListPreference(this.SelectedWatchListInfo, pItem => pItem.Columns.Insert((pItem.Columns.Select(c => c.ColumnID).ToList().IndexOf(SelectedColumnName) + 1), new WatchListColumnPreference { ColumnID = name }));

                                // need to save preferences to make sure we raise property chnage to save name.
                                BasePreferenceData data = WatchListPreferences as BasePreferenceData;
                                if (data != null)
                                {
                                    data.UpdatePreference(PreferenceType.WatchListPreference);
                                }

                                // Read again so the setter refreshes the addable list and notifies
                                // the grid.
                                CurrentWatchListPreferences = WatchListPreferences.WatchListPreferencesData.GetWatchListPreference(this.SelectedWatchListInfo);
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// Gets Remove Column Command.
        /// </summary>
        public ICommand RemoveColumnCommand 
        {
            get
            {
                return _removeColumnCommand ?? (_removeColumnCommand = new RelayCommand<string>(
                    (string name) =>
                    {
                        // nothing to remove without a selected column
                        if (String.IsNullOrWhiteSpace(SelectedColumnName))
                        {
                            return;
                        }

                        WatchListPreferenceItem prefItem = WatchListPreferences.WatchListPreferencesData.GetWatchListPreference(this.SelectedWatchListInfo);
                        if (prefItem != null)
                        {
                            // The right-clicked column is found by ID; if it is absent, only the
                            // rewrite below takes place.
                            WatchListColumnPreference removeMe = prefItem.Columns.FirstOrDefault(col => col.ColumnID == SelectedColumnName);
                            if (removeMe != null)
                            {
                                prefItem.Columns.Remove(removeMe);
                            }
                            var sortedColumnList = _currentWatchListPreferences.SortedBy;

                            // need to do this because setting a new prefItem causes telerik to blow up.
                            WatchListPreferences.WatchListPreferencesData.UpdateWatchListPreference(this.SelectedWatchListInfo, pItem =>
                                                                                                                                    {
                                                                                                                                        pItem.Columns.Clear();
                                                                                                                                        pItem.SortedBy.Clear();
                                                                                                                                        pItem.Columns.AddRange(prefItem.Columns);
                                                                                                                                        pItem.SortedBy.AddRange(sortedColumnList);
                                                                                                                                    });

                            BasePreferenceData data = WatchListPreferences as BasePreferenceData;
                            if (data != null)
                            {
                                data.UpdatePreference(PreferenceType.WatchListPreference);
                            }

                            CurrentWatchListPreferences = WatchListPreferences.WatchListPreferencesData.GetWatchListPreference(this.SelectedWatchListInfo); 
                        }
                    }));
            }
        }

        /// <summary>
        /// Gets LaunchTradeFromBidCommand
        /// </summary>
        public ICommand LaunchTradeFromBidCommand
        {
            get
            {
                return _launchTradeFromBidCommand;
            }
        }

        /// <summary>
        /// Gets LaunchTradeFromAskCommand
        /// </summary>
        public ICommand LaunchTradeFromAskCommand
        {
            get
            {
                return _launchTradeFromAskCommand;
            }
        }

        /// <summary>
        /// Gets LaunchCurrentListSettingsCommand
        /// </summary>
        public ICommand LaunchCurrentListSettingsCommand
        {
            get
            {
                return _launchCurrentListSettingsCommand;
            }
        }

        /// <summary>
        /// Gets or sets SetLinkedSymbol command
        /// </summary>
        public ICommand SetLinkedSymbol
        {
            get
            {
                return _setLinkedSymbolCommand ?? (_setLinkedSymbolCommand = new RelayCommand<BaseWatchListItemData>((BaseWatchListItemData wlItem) =>
                    {
                        // If the Future view is open, we want to preserve the existing symbol
                        if (!IsFutureSelected)
                        {
                            _globalContext.Symbol = wlItem.Symbol;
                        }
                    }));
            }
        }

        /// <summary>
        /// Gets ColumnReorderedCommand
        /// </summary>
        public ICommand ColumnReorderedCommand
        {
            get
            {
                return _columnReorderedCommand;
            }
        }

        /// <summary>
        /// Gets CloseTaxLotsCommand
        /// </summary>
        public ICommand CloseTaxLotsCommand
        {
            get
            {
                return _closeTaxLotsCommand;
            }
        }

        /// <summary>
        /// Gets or sets ToolLayoutProperties
        /// </summary>
        public ToolProperties ToolLayoutProperties { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Activate the partial view, forcing data refresh
        /// </summary>
        public void ActivatePane()
        {
            // To force a trade - export of selected symbol. 
            SelectedWatchListItems = new System.Collections.ObjectModel.ObservableCollection<object>();
            
            // setup events
            ContextViewModel.PropertyChanged += OnContextViewModelPropertyChanged;

            if (_positionSubscription == null)
            {
                _positionSubscription = MessagingService<PositionAlertSubject>.Instance.Subscribe(ProcessPositionAlert);
            }
            
            ShowDataError = false;

            // Always start with Futures as false, we will set it to true, if we are in the future view.
            IsFutureSelected = false;

            // Without a first LocalContext entry holding a WatchListType under
            // "AccountBrowserItemType", nothing is selected, and neither the totals timer nor the
            // connection subscription is started.
            if ((LocalContext == null) || (LocalContext.Count == 0) ||
                (!LocalContext[0].ContainsKey("AccountBrowserItemType")) ||
                !(LocalContext[0]["AccountBrowserItemType"] is WatchListType))
            {
                return;
            }

            // The first entry must hold "ContractName"; the omniture events and
            // BuildMultipleContext read it later.
            ContextViewModel.BaseContext["ContractName"] = LocalContext[0]["ContractName"];
            
            // Save because it will get invalidated.
            WatchListType localSelectedWatchListType = (WatchListType)LocalContext[0]["AccountBrowserItemType"];
            if (_watchListItems != null)
            {
                // Handlers from the previous activation are removed before a new list is built, so
                // rows are not handled twice.
                _watchListItems.RemovePropertyChangedHandler(OnWatchListItemPropertyChanged);

                string targetAction;
                // The Futures predefined list is reported under its own target action.
                if (LocalContext[0]["PredefinedWatchListName"] != null && (FuturesWatchListName.Equals(LocalContext[0]["PredefinedWatchListName"].ToString())))
                {
                    targetAction = TargetActionFutureList;
                }
                else
                {
                    targetAction = (localSelectedWatchListType == WatchListType.CurrentAccount ||
                                    localSelectedWatchListType == WatchListType.AllAccounts ||
                                    localSelectedWatchListType == WatchListType.AccountGroup)
                        ? TargetActionPositionList
                        : TargetActionCustomList;
                }

                OmnitureSubject omnitureSubject = new OmnitureSubject
                {
                    SourceViewname = (string)ContextViewModel.BaseContext["ContractName"],
                    Source = OmnitureSource.WatchList,
                    Event = OmnitureEvent.Open,
                    TargetAction = targetAction
                };

                MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);
            }

            Balances = null;

            switch (localSelectedWatchListType)
            {
                case WatchListType.CurrentAccount:
                    // While accounts are not loaded the selection waits;
                    // OnContextViewModelPropertyChanged completes it when Accounts or Positions
                    // change.
                    if (ContextViewModel.Accounts == null)
                    {
                        _waitingForAccountData = true;
                    }
                    else
                    {
                        _waitingForAccountData = false;
                        // LocalContext must hold the AccountNumber of a loaded account; First
                        // throws InvalidOperationException when none matches.
                        Account account = ContextViewModel.Accounts.First(a => a.Number == LocalContext[0].AccountNumber);
                        SelectAccount(account);
                    }

                    break;

                case WatchListType.Custom:
                    if (_customWatchLists == null)
                    {
                        // WatchListsReceived completes the selection once the lists arrive.
                        _waitingForWatchlists = true;
                    }
                    else
                    {
                        if (LocalContext[0].ContainsKey("SelectedWatchListName"))
                        {
                            WatchList watchList = _customWatchLists.FirstOrDefault(w => w.Name == LocalContext[0]["SelectedWatchListName"] as string);
                            if (watchList != null)
                            {
                                SelectWatchList(watchList);
                            }
                        }
                    }

                    break;

                case WatchListType.AllAccounts:
                    if (ContextViewModel.Accounts == null)
                    {
                        _waitingForAccountData = true;
                    }
                    else
                    {
                        SelectAllAccounts();
                    }

                    break;

                case WatchListType.Predefined:
                    if (LocalContext[0].ContainsKey("PredefinedWatchListName"))
                    {
                        SelectPredefinedWatchList(LocalContext[0]["PredefinedWatchListName"] as string);
                    }
                    else
                    {
                        // If no name is given, the Indices list is shown.
                        SelectPredefinedWatchList(IndicesWatchListName);
                    }

                    // Predefined lists never show totals, and CalculateTotals keeps them hidden as
                    // well.
                    _areTotalsVisible = false;
                    RaisePropertyChanged("AreTotalsVisible");
                    break;

                case WatchListType.AccountGroup:
                    // The group list is fetched on every activation; the selection may still wait
                    // for account data.
                    GetAndSelectAccountGroups();
                    break;
            }

            CurrentTimeStamp = string.Empty;
            // Forces the next totals pass to stamp the time, even if the total stays 0.
            _isOnLoadCalculation = true;
            // The first tick comes after one second and then every second, until Deactivate
            // disposes the timer.
            _totalsTimer = new Timer(CalculateTotals, _totalsTimer, TotalsRefreshInterval, TotalsRefreshInterval);

            _connectionSubscription = MessagingService<ConnectionStateSubject>.Instance.Subscribe(subject =>
                                                                                                {
                                                                                                    // Only a reconnect of the quote server forces a
                                                                                                    // recalculation; other sources and states are
                                                                                                    // ignored.
                                                                                                    if (subject.Source != ConnectionSource.QuoteServer || 
                                                                                                        subject.State != ConnectionState.Connected)
                                                                                                    {
                                                                                                        return;
                                                                                                    }

                                                                                                    _shouldCalculateTotals = true;
                                                                                                });
        }

        /// <summary>
        /// Deactivate the partial view
        /// </summary>
        public void Deactivate()
        {
            // Streams and position subscriptions are released first, then the rows.
            StopQuoteStreaming();
            StopNewsStreaming();
            ClearPositions();

            if (_watchListItems != null)
            {
                _watchListItems.RemovePropertyChangedHandler(OnWatchListItemPropertyChanged);
                _watchListItems.Cleanup();
                _watchListItems.Clear();
            }

            if (_customWatchLists != null)
            {
                // remove the event handler on the list of WatchListsm not the items within
                ((INotifyCollectionChanged)_customWatchLists).CollectionChanged -= OnCustomWatchListsCollectionChanged;
            }

            ContextViewModel.PropertyChanged -= OnContextViewModelPropertyChanged;

            UnsubscribeFromWatchListUpdates();

            if (_totalsTimer != null)
            {
                // Setting the field to null makes a callback already in flight return at its first
                // check.
                _totalsTimer.Dispose();
                _totalsTimer = null;
            }

            if (_watchListPreferences != null)
            {
                _watchListPreferences.PropertyChanged -= this.OnPreferencesPropertyChanged;
            }

            if (_selectedWatchListItems != null)
            {
                _selectedWatchListItems.CollectionChanged -= OnWatchListItemsSelectionChanged;
                _selectedWatchListItems.Clear();
            }

            if (StreamingQuoteResponse != null)
            {
                StreamingQuoteResponse.PropertyChanged -= OnStreamingQuoteResponseChanged;
                StreamingQuoteResponse = null;
            }

            if (_newsHeadlines != null)
            {
                ((INotifyCollectionChanged)_newsHeadlines).CollectionChanged -= OnWatchListNewsCollectionChanged;
            }

            if (_positionSubscription != null)
            {
                _positionSubscription.Dispose();
                _positionSubscription = null;
            }

            if (_connectionSubscription != null)
            {
                _connectionSubscription.Dispose();
            }

            if (OpenNewsStoryCommand != null)
            {
                OpenNewsStoryCommand.Dispose();
                OpenNewsStoryCommand = null;
            }

            // Raise changes to force buttons to disable.
            RaisePropertyChanged("LaunchCurrentListSettingsCommand");
            RaisePropertyChanged("EditCurrentWatchlistCommand");
            RaisePropertyChanged("ConfirmDeleteWatchListCommand");
            RaisePropertyChanged("CreateNewWatchlistCommand");
        }

        /// <summary>
        /// Tells if the partial view can Deactivate
        /// </summary>
        /// <returns>True.</returns>
        public bool CanDeactivate()
        {
            return true;
        }

        /// <summary>
        /// Gets or sets NeedViewAction
        /// </summary>
        public ViewAction NeedViewAction
        {
            get
            {
                return _needViewAction;
            }

            protected set
            {
                _needViewAction = value;
                RaisePropertyChanged("NeedViewAction");
            }
        }

        /// <summary>
        /// Gets or sets the local context for the ViewModel
        /// </summary>
        public List<Context> LocalContext { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the ViewModel is busy
        /// </summary>
        public bool IsBusy { get; set; }

        /// <summary>
        /// Gets the name that will be displayed in the main toolbar.
        /// </summary>
        public string ToolsInUseName
        {
            get { return "WATCH LIST"; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the ViewModel can be reused
        /// </summary>
        public bool IsReuseable { get; set; }

        /// <summary>
        /// Called when the tool is being saved in the layout
        /// </summary>
        public void SavingToolInLayout()
        {
        }

        /// <summary>
        /// Gets or sets SessionModel
        /// This model brings back all timestamps from the server.
        /// </summary>
        [Import]
        public Lazy<SessionModel> SessionModel { get; set; }

        /// <summary>
        /// Gets or sets BalanceService
        /// </summary>
        [Import]
        public Lazy<IBalancesService> BalanceService { get; set; }

        /// <summary>
        /// Gets or sets IWatchListPreferences
        /// </summary>
        [Import]
        public IWatchListPreferences WatchListPreferences
        {
            get
            {
                return _watchListPreferences;
            }

            set
            {
                if (_watchListPreferences != null)
                {
                    _watchListPreferences.PropertyChanged -= this.OnPreferencesPropertyChanged;
                }

                _watchListPreferences = value;

                if (_watchListPreferences != null)
                {
                    _watchListPreferences.PropertyChanged += this.OnPreferencesPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Gets or Sets CurrentWatchListPreferences
        /// </summary>
        public WatchListPreferenceItem CurrentWatchListPreferences
        {
            get
            {
                return _currentWatchListPreferences;
            }

            set
            {
                // No equality check. Every assignment, even of the same item, refreshes the
                // addable columns, raises the preference notifications and clears the row
                // selection.
                _currentWatchListPreferences = value;
                // UpdateAddableColumns reads _currentWatchListPreferences, so the field is
                // assigned first.
                UpdateAddableColumns();

                this.RaisePropertyChanged(_watchListPreferencesPropertyEventsArgs);

                if (SelectedWatchListItems.Count > 0)
                {
                    SelectedWatchListItems.Clear();
                }
            }
        }

        /// <summary>
        /// Gets or Sets OpenNewsStoryCommand
        /// </summary>
        [Import]
        public IOpenNewsStoryCommand OpenNewsStoryCommand { get; set; }

        /// <summary>
        /// Gets or Sets Streaming Quote Response
        /// </summary>
        public QuoteResponse StreamingQuoteResponse { get; set; }

        /// <summary>
        /// Gets or Sets whether a row/cell of the grid is selected or not
        /// </summary>
        public bool IsWatchListRowSelected
        {
            get
            {
                return _isRowSelected;
            }

            set
            {
                _isRowSelected = value;
                RaisePropertyChanged("IsWatchListRowSelected");
            }
        }

        /// <summary>
        /// Gets or Sets wether the Grid is selected or not
        /// </summary>
        public bool IsWatchListGridSelected
        {
            get
            {
                return _isGridSelected;
            }

            set
            {
                _isGridSelected = value;
                RaisePropertyChanged("IsWatchListGridSelected");
            }
        }

        /// <summary>
        /// Gets or Sets whether the Header of the Grid is selected or not
        /// </summary>
        public bool IsWatchListHeaderSelected
        {
            get
            {
                return _isHeaderSelected;
            }

            set
            {
                _isHeaderSelected = value;

                // The list is built on the first header selection; later changes arrive through
                // CurrentWatchListPreferences.
                if (_isHeaderSelected && AddColumnNameList.Count == 0)
                {
                    SetAddColumnList();
                }

                RaisePropertyChanged("IsWatchListHeaderSelected");
                RaisePropertyChanged("CanShowAddMenuItem");
                RaisePropertyChanged("CanShowRemoveMenuItem");
            }
        }

        public bool IsOptionSummaryVisible
        {
            // For account views this is shown only while at most one row is selected.
            get { return ContextViewModel.IsOptionOnly && IsCurrentWatchListAccount && SelectedWatchListItems != null && SelectedWatchListItems.Count <= 1; }
        }

        /// <summary>
        /// Gets a value representing whether the add to list menu should be visible
        /// </summary>
        public bool CanShowAddMenuItem
        {
            // Predefined lists allow neither adding nor removing columns.
            get { return IsWatchListHeaderSelected && (AddColumnNameList.Count > 0) && (!IsCurrentWatchListPredefined); }
        }

        /// <summary>
        /// Gets a value representing whether the Remove from list menu should be visible
        /// </summary>
        public bool CanShowRemoveMenuItem
        {
            // The Symbol column can never be removed.
            get { return IsWatchListHeaderSelected && SelectedColumnName != "Symbol" && !IsCurrentWatchListPredefined; }
        }

        /// <summary>
        /// Gets or sets the column name selected
        /// </summary>
        public string SelectedColumnName
        {
            get
            {
                return _selectedColumnName;
            }

            set
            {
                _selectedColumnName = value;
            }
        }

        /// <summary>
        /// Gets or sets the Add Column Name List to display
        /// </summary>
        public ObservableCollection<IWatchlistColumnInfo> AddColumnNameList { get; set; }

        /// <summary>
        /// Gets or sets NewWatchList - used to call update watch list from the edit view model
        /// </summary>
        public WatchList NewWatchList
        {
            get
            {
                return _newWatchList;
            }

            private set
            {
                if (_newWatchList != value)
                {
                    _newWatchList = value;
                    this.RaisePropertyChanged("NewWatchList");
                }
            }
        }

        /// <summary>
        /// Gets or sets SelectedWatchListInfo
        /// </summary>
        public ISelectedWatchListInfo SelectedWatchListInfo
        {
            get
            {
                return _selectedWatchListInfo;
            }

            set
            {
                // Preferences are reloaded only when the new info differs from the current one by
                // Equals; selecting the same list again keeps the current preferences.
                if ((_selectedWatchListInfo == null) || !_selectedWatchListInfo.Equals(value))
                {
                    _selectedWatchListInfo = value;
                    this.CurrentWatchListPreferences = _watchListPreferences.WatchListPreferencesData.GetWatchListPreference(_selectedWatchListInfo);
                }
            }
        }

        /// <summary>
        /// Gets or sets ShowDataError - indicates whether ot show the data error
        /// </summary>
        public bool ShowDataError
        {
            get
            {
                return _showDataError;
            }

            set
            {
                _showDataError = value;
                this.RaisePropertyChanged("ShowDataError");
            }
        }

        /// <summary>
        /// Gets a value for whether the View Lots control should be shown
        /// </summary>
        public bool ShowViewLots
        {
            get 
            {
                // Lot controls need exactly one selected row; with several selected, both are
                // hidden.
                return SelectedWatchListItem != null && SelectedWatchListItem.CanRequestTaxLots && SelectedWatchListItems.Count == 1; 
            }
        }

        /// <summary>
        /// Gets a value for whether the View Lots control should be shown
        /// </summary>
        public bool HideViewLots
        {
            get 
            { 
                return SelectedWatchListItem != null && SelectedWatchListItem.AreTaxLotsVisible && SelectedWatchListItems.Count == 1; 
            }

        }

        /// <summary>
        /// Whether or not to display the unadjusted columns within lot rows
        /// </summary>
        public bool IsUnadjustedDataInLotsVisible
        {
            get
            {
                bool IsUnadjustedColumnVisible = false;
                if (CurrentWatchListPreferences != null && CurrentWatchListPreferences.Columns != null)
                {
                    // Any one of the three unadjusted columns being shown makes lot rows show
                    // unadjusted data.
                    WatchListColumnPreference firstUnadjustedColumn = CurrentWatchListPreferences.Columns
                            .FirstOrDefault(column => (UnadjustedPercentGainLossColumnID.Equals(column.ColumnID)
                                || UnadjustedGainLossColumnID.Equals(column.ColumnID)
                                || UnadjustedBasisColumnID.Equals(column.ColumnID)));

                    IsUnadjustedColumnVisible = firstUnadjustedColumn != null;
                }

                return IsUnadjustedColumnVisible;
            }
        }

        /// <summary>
        /// hard to borrow summary
        /// </summary>
        public bool IsHTBSummaryVisible
        {
            // For the selected single account, this is true once _isHTBPositionsReceived holds any
            // entry for it, true or false. Views without _selectedAccount get false.
            get
            {
                // put this here so it is called whenever the positions are recalculated
                return (_selectedAccount != null && !String.IsNullOrEmpty(_selectedAccount.Number) && _isHTBPositionsReceived.ContainsKey(_selectedAccount.Number));
            }
        }

        public string TotalAccountValue
        {
            get
            {
                return _totalAccountValue.ToString(CurrencyFormat);
            }
        }

        /// <summary>
        /// Gets or sets the currently selected watchlist type
        /// </summary>
        public WatchListType SelectedWatchListType
        {
            get
            {
                return _selectedWatchListType;
            }

            set
            {
                if (_selectedWatchListType != value)
                {
                    _selectedWatchListType = value;
                    this.RaisePropertyChanged(_selectedWatchListTypePropertyEventArgs);
                }
            }
        }

        public IWatchListService WatchListService { get; set; }

        [Import]
        public Lazy<IQuoteService> QuoteService { get; set; }

        /// <summary>
        /// Gets or sets PreferenceService imported
        /// </summary>
        [Import]
        public Lazy<IPreferenceService> PreferenceService { get; set; }
        #endregion

        #region Private Methods
        /// <summary>
        /// Handler for a position alert
        /// </summary>
        /// <param name="alertSubject">Position alert subject</param>
        private void ProcessPositionAlert(PositionAlertSubject alertSubject)
        {
            // the only way an alert can come in is in list of accounts mode
            // ignore if not in that mode or if the alert is not one we care about
            if (!IsCurrentWatchListAccount ||
                (!(alertSubject.State is Alert)))
            {
                return;
            }

            // process based on message type
            Alert positionAlert = alertSubject.State as Alert;
            string accountNumber = positionAlert.AccountNumber;

            // verify alert info
            if ((!"CBUPD".Equals(positionAlert.MessageType)) || string.IsNullOrWhiteSpace(accountNumber))
            {
                return;
            }

            // The alert's account type goes through FromID so it can be compared with
            // AccountPosition.AccountType.
            string accountType = AccountTypeConverter.FromID(positionAlert.CostBasisAlertData.AccountType);
            string cusip = positionAlert.CostBasisAlertData.Cusip;

            // verify alert info
            if (string.IsNullOrWhiteSpace(accountType) || string.IsNullOrWhiteSpace(cusip))
            {
                return;
            }

            // find matching watch list item to flag to call for tax lots
            BaseWatchListItemData watchListItem = _watchListItems.Select(item => new { item, positionItem = item as AccountWatchListItemData })
                                                                 .Where(c => (c.positionItem != null) && 
                                                                             (c.positionItem.AccountPosition != null) && 
                                                                             accountNumber.Equals(c.positionItem.AccountNumber) && 
                                                                             accountType.Equals(c.positionItem.AccountPosition.AccountType) && 
                                                                             cusip.Equals(c.positionItem.AccountPosition.Cusip))
                                                                 .Select(c => c.item)
                                                                 .FirstOrDefault();

            // Only account rows match, and only on the same account number, account type and
            // CUSIP; the first match is used. Rows whose position is not AccountTASConverted are
            // left alone.
            AccountWatchListItemData accountWatchListItem = watchListItem as AccountWatchListItemData;

            // verify that we have a watch list item
            if ((accountWatchListItem == null) || !accountWatchListItem.AccountPosition.AccountTASConverted)
            {
                return;
            }

            // update lot state to re-call
            accountWatchListItem.TaxLotsDirty = true;

            // refetch lots if displaying lots for watch list item
            if (accountWatchListItem.AreTaxLotsVisible)
            {
                // Otherwise the dirty flag makes the next RequestTaxLots fetch again.
                this.RequestTaxLots(accountWatchListItem);
            }
        }

        /// <summary>
        /// Sets account group and watchlist types with updated account groups and the existing account value from localContext
        /// </summary>
        private void GetAndSelectAccountGroups()
        {
            if (_accountService != null)
            {
                Request<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>> request = new Request<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>>
                                      (null, (accountsResponse =>
                                      {
                                          // On failure the previous groups and selection stay as
                                          // they are.
                                          if (accountsResponse.Result.Status != ResponseStatusCode.Failure)
                                          {
                                              _accountGroups = accountsResponse.Result.Response;

                                              if (LocalContext[0]["AccountGroupId"] != null && _accountGroups != null)
                                              {
                                                  // Without account data yet, _waitingForAccountData
                                                  // lets OnContextViewModelPropertyChanged select the
                                                  // group later from the stored _accountGroups.
                                                  if (ContextViewModel.Accounts != null &&
                                                      ContextViewModel.Positions != null &&
                                                      ContextViewModel.Positions.Count > 0)
                                                  {
                                                      AccountGroup accountGroup =
                                                          _accountGroups.FirstOrDefault(
                                                              accountgrp =>
                                                              accountgrp.GroupId ==
                                                              LocalContext[0]["AccountGroupId"].ToString());
                                                      SelectAccountGroup(accountGroup);

                                                      if (SelectedWatchListItems != null)
                                                      {
                                                          SelectedWatchListItems.Clear();
                                                      }
                                                  }
                                                  else
                                                  {
                                                      _waitingForAccountData = true;
                                                  }
                                              }
                                          }
                                      }));

                request.Invoke(_accountService);
            }
        }

        /// <summary>
        /// Initializes the tool layout properties for this view model.
        /// </summary>
        private void InitializeToolLayoutProperties()
        {
            ToolLayoutProperties = new ToolProperties
            {
                CanCollapse = false,
                ContractName = "WatchListView"
            };
        }

        /// <summary>
        /// Initializes the commands for this view model.
        /// </summary>
        private void InitializeCommands()
        {
            _editCurrentWatchlistCommand = new RelayCommand<UserControl>(EditCurrentWatchList);
            _createNewWatchListCommand = new RelayCommand<UserControl>(CreateNewWatchList);
            _deleteCurrentWatchlistCommand = new RelayCommand<object>(DeleteCurrentWatchlist);
            _requestTaxLotsCommand = new RelayCommand<BaseWatchListItemData>(RequestTaxLots);
            _selectItemCommand = new WatchListSelectItemCommand(this);
            _confirmDeleteCommand = new WatchListConfirmDeleteCommand(this);
            _updateWatchListCommand = new RelayCommand<object>(UpdateCurrentWatchlist);
            _watchListSortingCommand = new RelayCommand<GridViewSortingEventArgs>(WatchListSorting);
            _launchTradeFromAskCommand = new RelayCommand<BaseWatchListItemData>(LaunchTradeFromAsk);
            _launchTradeFromBidCommand = new RelayCommand<BaseWatchListItemData>(LaunchTradeFromBid);
            _launchCurrentListSettingsCommand = new RelayCommand<UserControl>(LaunchCurrentListSettings);
            _columnReorderedCommand = new WatchListColumnReorderedCommand(this);
            _closeTaxLotsCommand = new RelayCommand<BaseWatchListItemData>(CloseTaxLots);
            this.SavePreferencesCommand = new SaveWatchListPreferenceCommand(this);
        }

        /// <summary>
        /// Selects the specified Account.
        /// </summary>
        /// <param name="selectedAccount">The Account to select.</param>
        private void SelectAccount(Account selectedAccount)
        {
            // Handlers on the previously selected custom list are removed before
            // _selectedWatchList is dropped below; once the field is null they can no longer be
            // found.
            UnsubscribeFromWatchListUpdates();

            SelectedWatchListType = WatchListType.CurrentAccount;
            ClearPositions();
            // ClearPositions sets _selectedAccount to null, so the new account must be assigned
            // after that call, as here.
            _selectedAccount = selectedAccount;
            _selectedWatchList = null;
            this.SelectedWatchListInfo = new SelectedWatchListInfo(selectedAccount) { PreferenceType = WatchListPreferenceTypes.AccountWatchList };

            StopQuoteStreaming();
            StopNewsStreaming();

            _watchListItems.Cleanup();
            _watchListItems.Clear();
          
            // If the account has no positions, the grid stays empty and shows the data error. No
            // balance or quote request goes out.
            if ((ContextViewModel.Positions == null) || (!ContextViewModel.Positions.ContainsKey(_selectedAccount.Number)))
            {
                ShowDataError = true;
                return;
            }

            RequestBalances(selectedAccount);
            _selectedPositions.Clear();
            _selectedPositions.Add(ContextViewModel.Positions[_selectedAccount.Number]);

            int index = 0;
            // Rows fill slots by position. Any slots beyond the last one written are removed from
            // the end below, so the grid ends with exactly one row per position.
            foreach (AccountWatchListItemData item in _selectedPositions[0].ToWatchListItemData(_selectedAccount, OnWatchListItemPropertyChanged))
            {
                if (_watchListItems.Count > index)
                {
                    _watchListItems[index] = item;
                }
                else
                {
                    _watchListItems.Add(item);
                }

                index++;
            }

            // Removing from the end keeps the lower indices valid while the loop runs.
            for (int i = _watchListItems.Count; i > index; i--)
            {
                _watchListItems.RemoveAt(i - 1);
            }

            RaisePropertyChanged(_watchlistDependentPropertyEventArgs);
            _shouldCalculateTotals = true;
            
            // An account without positions gets no quote stream, borrow-cost request or
            // position-change subscription.
            if (_watchListItems.Count < 1)
            {
                return;
            }

            RequestWatchListQuotes();
            RequestHTBPositionsForSingleAccount(_selectedAccount.Number);
            // Subscribed last, after the rows exist, so later Add and Remove events are mirrored
            // onto a complete grid.
            _selectedPositions.SubscribeToCollectionChanges(OnPositionsListCollectionChanged);          
        }

        /// <summary>
        /// Raised when any of the positions collection chagnes
        /// </summary>
        /// <param name="sender">ReadOnlyObservableCollection<Position> whose collection chagned</param>
        /// <param name="e">Event args for the collection change</param>
        private void OnPositionsListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are mirrored; other actions leave the rows as they are.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Position position in e.NewItems)
                    {
                        Account account = _selectedAccount;
                        // Multi-account views have no _selectedAccount. The owning account is
                        // found by matching the sender to its collection in Positions.
                        if (_selectedAccount == null)
                        {
                            // we are in multiple mode, so find the account.
                            string accountNumber = ContextViewModel.Positions.FirstOrDefault(x => x.Value == sender).Key;
                            account = ContextViewModel.Accounts.FirstOrDefault(x => x.Number == accountNumber);
                        }

                        AccountWatchListItemData listItem = new AccountWatchListItemData(position, account);
                        listItem.PropertyChanged += OnWatchListItemPropertyChanged;
                        _watchListItems.Add(listItem);
                        // A new position gets its own streaming quote.
                        RequestIndividualQuote(listItem);
                    }

                    _shouldCalculateTotals = true;                   
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (Position position in e.OldItems)
                    {
                        AccountWatchListItemData listItem =
                            _watchListItems.OfType<AccountWatchListItemData>().FirstOrDefault(
                                item => item.AccountPosition == position);
                        // The row is matched by position reference.
                        if (listItem != null)
                        {
                            _watchListItems.Remove(listItem);
                            listItem.Cleanup();
                            listItem.PropertyChanged -= OnWatchListItemPropertyChanged;
                        }
                    }

                    _shouldCalculateTotals = true;     
                    break;
            }
        }

        /// <summary>
        /// Raised when any watchlist item properties changes
        /// </summary>
        /// <param name="sender">Watchlist item that raised the event</param>
        /// <param name="e">Event args for the property chagned</param>
        private void OnWatchListItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Changes to any value that feeds the totals only set the flag. The timer does the
                // summing, so a burst of quote updates costs one pass per second.
                case "MarketValue":
                case "DisplayMarketValue":
                case "Basis":
                case UnadjustedBasisColumnID:
                case "DisplayCostBasis":
                case "DisplayUnadjustedCostBasis":
                case "CloseValue":
                    _shouldCalculateTotals = true;
                    break;
                case "Symbol":
                    // During a list build every new row reports its Symbol. Per-row news is
                    // therefore held back until _selectedWatchListLoading is cleared, and news for
                    // the whole list comes through the quote response instead.
                    if (!_selectedWatchListLoading)
                    {
                        // Only call if we are not in the middle of loading the WatchList
                        BaseWatchListItemData item = sender as BaseWatchListItemData;
                        RequestIndividualNews(item);
                    }
                    
                    break;
            }
        }

        private void OnPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a replacement of the whole preference data re-reads the current list's
            // preferences.
            if (e.PropertyName.Equals("WatchListPreferencesData") && (this.SelectedWatchListInfo != null))
            {
                this.CurrentWatchListPreferences = _watchListPreferences.WatchListPreferencesData.GetWatchListPreference(this.SelectedWatchListInfo);
            }
        }

        /// <summary>
        /// Selects the specified Watch List and requests Streaming Quotes on the Symbols in the Watch List
        /// </summary>
        /// <param name="selectedWatchList">The selected Watch List.</param>
        private void SelectWatchList(WatchList selectedWatchList)
        {
            // We want to set this here to avoid a race condition with the StreamingQuote response
            // firing before the newsRequest has a chance to provide the initial set of headlines,
            // and then the Watchlist item changed event firing after the newsRequest.
            _selectedWatchListLoading = true;

            UnsubscribeFromWatchListUpdates();

            SelectedWatchListType = WatchListType.Custom;
            
            ClearPositions();
            _selectedAccount = null;
            _selectedAccountGroup = null;
            _selectedWatchList = selectedWatchList;
            this.SelectedWatchListInfo = new SelectedWatchListInfo(selectedWatchList) { PreferenceType = WatchListPreferenceTypes.CustomWatchList };
            
            StopQuoteStreaming();
            StopNewsStreaming();

            _watchListItems.Cleanup();
            _watchListItems.Clear();

            // An empty list shows the data error and stops here.
            if (selectedWatchList != null && (selectedWatchList.WatchListItems != null && (selectedWatchList.WatchListItems.Count == 0)))
            {
                ShowDataError = true;
                return;
            }

            // do this on UI thread
            UISync.Send(() => 
            {               
                int index = 0;
                foreach (CustomWatchListItemData item in selectedWatchList.WatchListItems.ToCustomWatchListItemData(this.QuoteService.Value, OnWatchListItemPropertyChanged, _userConfig.IsMultiCurrencyEntitled))
                {
                    if (_watchListItems.Count > index)
                    {
                        _watchListItems[index] = item;
                    }
                    else
                    {
                        _watchListItems.Add(item);
                    }

                    index++;
                }

                for (int i = _watchListItems.Count; i > index; i--)
                {
                    _watchListItems.RemoveAt(i - 1);
                }
            });

            RaisePropertyChanged(_watchlistDependentPropertyEventArgs);

            if (_watchListItems.Count < 1)
            {
                return;
            }

            // Source-list handlers are attached before quotes are requested.
            SubscribeToWatchListUpdates();
            RequestWatchListQuotes();

            // Cleared only after the quote request, so per-row news stays off during the build.
            _selectedWatchListLoading = false;
        }

        /// <summary>
        /// Selects the Watch List of all Accounts and requests Streaming Quotes on the Symbols in the Watch List
        /// </summary>
        private void SelectAllAccounts()
        {
            UnsubscribeFromWatchListUpdates();

            SelectedWatchListType = WatchListType.AllAccounts;
            
            _selectedAccount = null;
            _selectedWatchList = null;
            _selectedAccountGroup = null;
            ClearPositions();
            this.SelectedWatchListInfo = new SelectedWatchListInfo { PreferenceType = WatchListPreferenceTypes.AllAccountsWatchList };
            
            SelectListOfAccounts(ContextViewModel.Positions);
        }

        /// <summary>
        /// Selects the specified account group and displays all positions belonging to the accounts in the Account Group.
        /// </summary>
        /// <param name="accountGroup">The accont group to select.</param>
        private void SelectAccountGroup(AccountGroup accountGroup)
        {
            // A null group, as when no GroupId matches, leaves the current view unchanged.
            if (accountGroup != null)
            {
                UnsubscribeFromWatchListUpdates();
                SelectedWatchListType = WatchListType.AccountGroup;
                _selectedAccount = null;
                _selectedWatchList = null;
                _selectedAccountGroup = accountGroup;
                ClearPositions();
                this.SelectedWatchListInfo = new SelectedWatchListInfo(accountGroup.GroupId) { PreferenceType = WatchListPreferenceTypes.AccountGroupWatchList };

                // Only group accounts whose AccountType is "0", "5" or "6" contribute positions.
                var validAccountsForPositions = ContextViewModel.Accounts.Where(acc => (accountGroup.AccountNumbers.Contains(acc.Number) && 
                    (acc.AccountType == "0" || acc.AccountType == "5" || acc.AccountType == "6"))).Select(acc => acc.Number);
                // validAccountsForPositions is a deferred query and is evaluated again for each
                // pair checked.
                SelectListOfAccounts(
                    ContextViewModel.Positions.Where(pair => validAccountsForPositions.Contains(pair.Key)));
            }
        }

        /// <summary>
        /// Selects a list of accounts to get the positions for and display in the watchlist
        /// </summary>
        /// <param name="positionsList">Positions mapping between account id and its collection of positions</param>
        private void SelectListOfAccounts(IEnumerable<KeyValuePair<string, ReadOnlyObservableCollection<Position>>> positionsList)
        {
            StopQuoteStreaming();
            StopNewsStreaming();

            _watchListItems.Cleanup();
            _watchListItems.Clear();

            // Only a missing Positions map counts as a data error; an empty selection gives an
            // empty grid.
            if (ContextViewModel.Positions == null)
            {
                ShowDataError = true;
                return;
            }
            
            _selectedPositions.Clear();
                       
            int index = 0;
            foreach (KeyValuePair<string, ReadOnlyObservableCollection<Position>> mapping in positionsList)
            {
                // Every collection is tracked for change events, even when its account is not in
                // Accounts and its positions are not shown.
                _selectedPositions.Add(mapping.Value);
                Account account = ContextViewModel.Accounts.FirstOrDefault(account1 => account1.Number == mapping.Key);
                if (account != null)
                {
                    foreach (var position in mapping.Value)
                    {
                        var item = new AccountWatchListItemData(position, account);
                        // FDIC core, fixed-income and unquotable positions get default quote
                        // fields up front.
                        if (position.IsFDICCorePosition || (position.IsFixedIncome.HasValue && position.IsFixedIncome.Value) || !position.IsQuotable)
                        {
                            position.DefaultQuoteFields(item);
                        }

                        if (_watchListItems.Count > index)
                        {
                            _watchListItems[index] = item;
                        }
                        else
                        {
                            _watchListItems.Add(item);
                        }

                        index++;
                    }
                }
            }
            
            for (int i = _watchListItems.Count; i > index; i--)
            {
                _watchListItems.RemoveAt(i - 1);
            }

            // because we are constantly re-adding and removing the collection, we need to recast these watch list items.
            foreach (BaseWatchListItemData item in _watchListItems)
            {
                // Removing the handler before adding it leaves each row with exactly one handler,
                // even if it already had one.
                item.PropertyChanged -= OnWatchListItemPropertyChanged;
                item.PropertyChanged += OnWatchListItemPropertyChanged;
            }

            RaisePropertyChanged(_watchlistDependentPropertyEventArgs);
            _shouldCalculateTotals = true;
            
            if (_watchListItems.Count < 1)
            {
                return;
            }

            RequestWatchListQuotes();
            // Borrow costs are requested for every account in _isHTBPositionsReceived, not only
            // those shown.
            RequestHTBPositionsForAllAccounts();

            _selectedPositions.SubscribeToCollectionChanges(OnPositionsListCollectionChanged);
        }

        /// <summary>
        /// Selects a predefined watch list.
        /// </summary>
        /// <param name="watchListName">Name of the predefined watch list</param>
        private void SelectPredefinedWatchList(string watchListName)
        {
            // We want to set this here to avoid a race condition with the StreamingQuote response
            // firing before the newsRequest has a chance to provide the initial set of headlines,
            // and then the Watchlist item changed event firing after the newsRequest.
            _selectedWatchListLoading = true;

            if (watchListName == FuturesWatchListName)
            {
                // IsFutureSelected is set true only here, and ActivatePane resets it. While it is
                // set, SetLinkedSymbol leaves the shared symbol unchanged.
                IsFutureSelected = true;
            }

            UnsubscribeFromWatchListUpdates();
            SelectedWatchListType = WatchListType.Predefined;
            
            _selectedAccount = null;
            ClearPositions();
            this.SelectedWatchListInfo = new SelectedWatchListInfo(watchListName) { PreferenceType = WatchListPreferenceTypes.PredefinedWatchList };

            _watchListItems.Cleanup();
            _watchListItems.Clear();

            RequestPredefinedWLQuotes(watchListName);
            _selectedWatchListLoading = false;
        }

        /// <summary>
        /// Requests quotes for a predefined watch list.
        /// </summary>
        /// <param name="watchListName">Name of the predefined watch list</param>
        private void RequestPredefinedWLQuotes(string watchListName)
        {
            // With no configured symbols the data error shows. An empty symbol list gives an empty
            // grid and no quote request.
            List<string> symbols = _config.GetPredefinedWLSymbols(watchListName);
            if (symbols != null)
            {
                WatchList watchList = new WatchList
                {
                    Name = watchListName
                };

                watchList.WatchListItems = new ObservableCollection<WatchListItem>();
                foreach (string symbol in symbols)
                {
                    watchList.WatchListItems.Add(new WatchListItem { Symbol = symbol });
                }

                // This in-memory list is not sent to the watch list service.
                _selectedWatchList = watchList;

                StopQuoteStreaming();
                StopNewsStreaming();

                {
                    int index = 0;
                    foreach (CustomWatchListItemData item in _selectedWatchList.WatchListItems.ToCustomWatchListItemData(this.QuoteService.Value))
                    {
                        if (_watchListItems.Count > index)
                        {
                            _watchListItems[index] = item;
                        }
                        else
                        {
                            _watchListItems.Add(item);
                        }

                        index++;
                    }

                    for (int i = _watchListItems.Count; i > index; i--)
                    {
                        _watchListItems.RemoveAt(i - 1);
                    }
                }

                RaisePropertyChanged(_watchlistDependentPropertyEventArgs);

                if (_watchListItems.Count < 1)
                {
                    return;
                }

                RequestWatchListQuotes();
                return;
            }

            ShowDataError = true;
        }

        /// <summary>
        /// Requests a list of Watch Lists from the WatchList Service
        /// </summary>
        private void RequestWatchLists()
        {
            Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> request = new Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>(null, WatchListsReceived);
            
            request.Invoke(WatchListService);
        }

        /// <summary>
        /// Handles the WatchList response
        /// </summary>
        /// <param name="response">WatchList response</param>
        private void WatchListsReceived(Response<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> response)
        {
            // On failure the old lists stay, and any pending selection keeps waiting.
            if (response.Result.Status == ResponseStatusCode.Failure)
            {
                return;
            }

            if (_customWatchLists != null)
            {
                // first unsubscribe from the collection changed
                ((INotifyCollectionChanged)_customWatchLists).CollectionChanged -= OnCustomWatchListsCollectionChanged;
            }
            
            // The service's collection is kept live, so additions and deletions update
            // CanAddNewWatchList through the handler.
            _customWatchLists = response.Result.Response;

            // subscribe to collection changed
            ((INotifyCollectionChanged)_customWatchLists).CollectionChanged +=OnCustomWatchListsCollectionChanged;

            // Update the can add new WatchList bool
            CanAddNewWatchList = _customWatchLists != null ? _customWatchLists.Count < MaximumWatchListCount : false;

            if (_waitingForWatchlists)
            {
                // Matched by the name in the first LocalContext entry. No match leaves the view
                // empty, but waiting still stops.
                WatchList watchListToSelect = _customWatchLists.FirstOrDefault(watchList => watchList.Name == LocalContext[0]["SelectedWatchListName"] as string);
                if (watchListToSelect != null)
                {
                    SelectWatchList(watchListToSelect);
                }

                _waitingForWatchlists = false;
            }
        }

        /// <summary>
        /// Raised when the collection of WatchList's changed
        /// </summary>
        /// <param name="sender">Sender that raised the event</param>
        /// <param name="e">Event args</param>
        private void OnCustomWatchListsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Example with the limit of 15: at 14 lists a new one can be added, at 15 it cannot.
            CanAddNewWatchList = _customWatchLists != null ? _customWatchLists.Count < MaximumWatchListCount : false;
        }

        /// <summary>
        /// Clears all Quote Service Requests
        /// </summary>
        private void ClearPositions()
        {
            // Callers that select a single account must assign _selectedAccount after calling
            // this.
            _selectedAccount = null;

            if (_selectedPositions != null)
            {
                _selectedPositions.UnsubscribeFromCollectionChanges(OnPositionsListCollectionChanged);

                _selectedPositions.Clear();
            }
        }

        /// <summary>
        /// Requests data for all items in WatchListItems
        /// </summary>
        private void RequestWatchListQuotes()
        {
            // Unquotable rows are left out of the stream.
            List<string> symbols = _watchListItems.Where(item => item.IsQuotable).Select(item => item.Symbol).ToList();

            QuoteRequest quoteRequest = new QuoteRequest
            {
                Conflation = ConflationLevel.UltraFast,
                IsStreaming = true,
                SymbolList = symbols
            };

            // A new quote subscription starts a new news cycle. The first complete quote response
            // calls RequestWatchListNews, which then builds a fresh request.
            _newsRequested = false;

            var quoteRequestWrapper = new Request<QuoteRequest, QuoteResponse>(quoteRequest, WatchListQuotesReceived);

            if (_quoteServiceRequests == null)
            {
                _quoteServiceRequests = new List<Request<QuoteRequest, QuoteResponse>>();
            }

            // Each subscription is tracked so StopQuoteStreaming can unsubscribe it.
            _quoteServiceRequests.Add(quoteRequestWrapper);

            this.QuoteService.Value.Subscribe(quoteRequestWrapper);
        }

        /// <summary>
        /// Requests a single quote for the position
        /// </summary>
        /// <param name="item">watch list item</param>
        private void RequestIndividualQuote(AccountWatchListItemData item)
        {
            // Positions that cannot be quoted get no stream.
            if (item == null || (item.AccountPosition == null) || !item.AccountPosition.IsQuotable)
            {
                return;
            }

            QuoteRequest quoteRequest = new QuoteRequest
            {
                Conflation = ConflationLevel.UltraFast,
                IsStreaming = true,
                SymbolList = new List<string> { item.Symbol }
            };

            var quoteRequestWrapper = new Request<QuoteRequest, QuoteResponse>(quoteRequest, r => 
               {
                   if (r.Result != null)
                   {
                       // Takes the quote whose symbol matches; a response without one sets
                       // QuoteItem to null.
                       item.QuoteItem = r.Result.QuoteList.FirstOrDefault(q => q.Symbol == item.Symbol);
                   }
               });

            if (_quoteServiceRequests == null) 
            {
                _quoteServiceRequests = new List<Request<QuoteRequest, QuoteResponse>>();
            }

            _quoteServiceRequests.Add(quoteRequestWrapper);

            this.QuoteService.Value.Subscribe(quoteRequestWrapper);
        }

        /// <summary>
        /// Handles the Watch List quote response
        /// </summary>
        /// <param name="response">Quote response</param>
        private void WatchListQuotesReceived(Response<QuoteRequest, QuoteResponse> response)
        {
            // If we have a previous StreamingQuoteResponse, remove the event handler so we 
            // don't get false RequestComplete responses after making a new request
            if (StreamingQuoteResponse != null)
            {
                StreamingQuoteResponse.PropertyChanged -= OnStreamingQuoteResponseChanged;
            }

            StreamingQuoteResponse = response.Result;
            _quoteItemList = StreamingQuoteResponse.QuoteList;
             
            // Populates QuoteItems that already exists, the rest will be populated by a PropChanged event in the view.
            _watchListItems.PopulateQuoteItems(StreamingQuoteResponse.QuoteList);

            // While the response is still filling, completion is awaited through PropertyChanged.
            // When it arrives already complete, news is requested directly, unless a request has
            // already gone out.
            if (!response.Result.RequestComplete)
            {
                IsRequestComplete = false;
                response.Result.PropertyChanged += OnStreamingQuoteResponseChanged;
            }
            else if (!_newsRequested)
            {
                _shouldCalculateTotals = true;
                RequestWatchListNews();
            }
        }

        /// <summary>
        /// RequestComplete Property Chnaged Handler
        /// </summary>
        /// <param name="sender">Streaming QuoteResponse Object</param>
        /// <param name="e">Happy Quote Price Change stuff</param>
        private void OnStreamingQuoteResponseChanged(object sender, PropertyChangedEventArgs e)
        {
            Task.Factory.StartNew(() =>
                                  {
                                      // This runs on a task, so the handler returns at once. Any
                                      // property change on the response lands here, not only
                                      // RequestComplete. News is requested from here until a
                                      // request has gone out.
                                      if (!_newsRequested)
                                      {
                                          RequestWatchListNews();
                                      }

                                      foreach (QuoteItem quoteItem in StreamingQuoteResponse.QuoteList)
                                      {
                                          if (quoteItem.Quote == null || !quoteItem.Quote.IsValidQuote)
                                          {
                                              // Some unquotable positions (from a long to short stock, for example), will
                                              // have a blank symbol on the main object, but will have a valid quote item
                                              // with the same symbol. These two objects cannot be bound anywhere, so we need
                                              // to default their quote fields to display correctly.  
                                              IEnumerable<AccountWatchListItemData> items =
                                                  _watchListItems.OfType<AccountWatchListItemData>().Where(
                                                      item => quoteItem.Symbol.Equals(item.Symbol));

                                              foreach (AccountWatchListItemData item in items)
                                              {
                                                  // Only rows of account type "5" get default quote
                                                  // fields; rows of other types keep their blank quote
                                                  // fields.
                                                  if (item.Account.AccountType == "5")
                                                  {
                                                      item.AccountPosition.DefaultQuoteFields(item);
                                                  }
                                              }
                                          }
                                      }

                                      // Marks the quote request complete and schedules a totals
                                      // pass with the new prices.
                                      IsRequestComplete = true;
                                      _shouldCalculateTotals = true;
                                  }).ProcessExceptions();
        }

        /// <summary>
        /// Stops the Streaming Quote Request if there is one
        /// </summary>
        private void StopQuoteStreaming()
        {
            if ((_quoteServiceRequests == null) || (_quoteServiceRequests.Count == 0))
            {
                return;
            }

            foreach (var quoteRequest in _quoteServiceRequests)
            {
                this.QuoteService.Value.Unsubscribe(quoteRequest);
            }

            _quoteServiceRequests = new List<Request<QuoteRequest, QuoteResponse>>();
        }

        /// <summary>
        /// Requests the News for the Symbols on the watch list
        /// </summary>
        private void RequestWatchListNews()
        {
            // Only rows that have a symbol and a valid quote and are not options are asked for
            // news, and by the quote's FpsSymbol rather than the row symbol. Rows still waiting
            // for a quote are left out until a later call.
            List<string> symbols = _watchListItems.Where(item => !string.IsNullOrEmpty(item.Symbol) && (item.QuoteItem != null) &&
                (item.QuoteItem.Quote != null) && item.QuoteItem.Quote.IsValidQuote && !item.IsOption).Select(item => item.QuoteItem.Quote.FpsSymbol).ToList();

            // Do not make request unless there are symbols on the list
            if (symbols.Count < 1)
            {
                return;
            }

            // The first call creates one subscription for today's headlines. Later calls reuse the
            // first stored request, replacing its symbol list and forcing an update, so one
            // subscription covers the whole list.
            if (!_newsRequested)
            {
                // use a guid as the key, we don't know the name until the response comes back
                DateRange todayRange = new DateRange();
                todayRange.SetToday();

                NewsRequest newsRequest = new NewsRequest
                                              {
                                                  DateRange = todayRange,
                                                  SearchKey = Guid.NewGuid().ToString(),
                                                  SearchType = NewsBandType.Symbol,
                                                  SymbolList = symbols,
                                                  SubscribeType = SubscribeType.NewsOnly,
                                                  MaximumHeadlineCount = 1,
                                                  IsMultiSymbol = true
                                              };

                Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>> newsRequestWrapper =
                    new Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>(
                        newsRequest,
                        WatchListNewsReceived);

                if (_newsRequests == null)
                {
                    _newsRequests = new List<Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>>();
                }

                _newsRequests.Add(newsRequestWrapper);
                _newsService.Subscribe(newsRequestWrapper);
                _newsRequested = true;
            }
            else 
            {
                // Request already exists, update params and call subscribe again
                if ((_newsRequests != null) && (_newsRequests.Count > 0))
                {
                    _newsRequests[0].RequestParams.IsForceUpdate = true;
                    _newsRequests[0].RequestParams.SymbolList = symbols;
                    _newsService.Subscribe(_newsRequests[0]);
                }
            }
        }

        /// <summary>
        /// Sends an individual news request for the symbol of the watch list item.
        /// This is used when the symbol changes in on the item, which requires a new request to populate the flag
        /// </summary>
        /// <param name="item">Watch List Item that needs news updated</param>
        private void RequestIndividualNews(BaseWatchListItemData item)
        {
            item.MostRecentNews = null;

            // News is looked up only for quotable rows with a valid quote; other rows keep the
            // null set above.
            if ((item.QuoteItem != null) && (item.QuoteItem.Quote != null) && item.QuoteItem.Quote.IsValidQuote && item.IsQuotable)
            {
                // If there existing news is a subset of the new tickers, don't bother updating the news service,
                // the old request will handle the new symbol.
                if ((_newsRequests == null) || !_newsRequests.Any(r => r.RequestParams.SymbolList.Contains(item.Symbol)))
                {
                    // Because of the race condition between quoteresponse and the watchlistitemchanged, we need to explicitly
                    // set the MostRecentNews to null, and re-call RequestWatchListNews, which will see that the quote is not valid
                    // and remove the new headlines from the fallback condition 2 times below, which will then re-request the whole news.
                    item.MostRecentNews = null;
                    // When no request covers the symbol, the whole list is requested again. If a
                    // subscription already exists, RequestWatchListNews updates it rather than
                    // adding one.
                    RequestWatchListNews();
                    return;
                }

                // Fall back to existing news headlines if present.
                if ((item.MostRecentNews == null) && item.IsQuotable && (_newsHeadlines != null))
                {
                    // When the symbol is already covered, the row takes the first cached headline
                    // whose symbol list contains it.
                    item.MostRecentNews = _newsHeadlines.Where(n => (n.SymbolList != null) && n.SymbolList.Contains(item.Symbol)).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Handles the response to a news request
        /// </summary>
        /// <param name="response">Response to a NewsRequest</param>
        private void WatchListNewsReceived(Response<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>> response)
        {
            if (response.Result.Status == ResponseStatusCode.Failure)
            {
                // Do not update News headlines on failure.
                return;
            }

            // The handler moves from the old headline collection to the new one, so only the
            // current collection feeds headlines to rows.
            if (_newsHeadlines != null)
            {
                ((INotifyCollectionChanged)_newsHeadlines).CollectionChanged -= OnWatchListNewsCollectionChanged;
            }
            
            _newsHeadlines = response.Result.Response;

            // Update headlines in the watch list items
            response.Result.Response.ToList().PopulateWatchListItemMostRecentNews(_watchListItems);

            // Attached after the initial population; headlines added later go through
            // OnWatchListNewsCollectionChanged.
            ((INotifyCollectionChanged)_newsHeadlines).CollectionChanged += OnWatchListNewsCollectionChanged;
        }

        /// <summary>
        /// News headlines collection changed event handler
        /// </summary>
        /// <param name="sender">News headlines collecton</param>
        /// <param name="e">Event args for the collection change</param>
        private void OnWatchListNewsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added headlines are applied. Removals leave each row's MostRecentNews as it is.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    e.NewItems.PopulateWatchListItemMostRecentNews(_watchListItems);
                    break;
            }
        }

        /// <summary>
        /// Stops the Streaming News Request if there is one
        /// </summary>
        private void StopNewsStreaming()
        {
            if ((_newsRequests == null) || (_newsRequests.Count == 0))
            {
                return;
            }

            foreach (var newsRequest in _newsRequests)
            {
                _newsService.Unsubscribe(newsRequest);
            }

            _newsRequests = new List<Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>>();
        }

        /// <summary>
        /// Handles the Selected Account property changing
        /// </summary>
        /// <param name="sender">Sender that raised the event</param>
        /// <param name="e">Event ags</param>
        private void OnContextViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Accounts":
                case "Positions":
                    // Acts only while a selection is waiting for account data.
                    if (!_waitingForAccountData)
                    {
                        break;
                    }

                    // Needs both Accounts and a non-empty Positions map; until then the data error
                    // shows and the totals are recalculated.
                    if ((ContextViewModel.Accounts != null) && (ContextViewModel.Positions != null) &&
                        ContextViewModel.Positions.Count > 0)
                    {
                        ShowDataError = false;
                        _waitingForAccountData = false;
                        
                        // Runs before any selection so that RequestHTBPositionsForAllAccounts,
                        // which walks the keys of _isHTBPositionsReceived, already sees the
                        // accounts with a signed agreement.
                        SetAccountAsHTBPositions();

                        WatchListType localSelectedWatchListType = (WatchListType)LocalContext[0]["AccountBrowserItemType"];
                        if (localSelectedWatchListType == WatchListType.AllAccounts)
                        {
                            SelectAllAccounts();
                        }
                        else if (localSelectedWatchListType == WatchListType.AccountGroup && 
                            LocalContext[0]["AccountGroupId"] != null && _accountGroups != null)
                        {
                            AccountGroup accountGroup =
                                _accountGroups.FirstOrDefault(accountgrp => accountgrp.GroupId == LocalContext[0]["AccountGroupId"].ToString());
                            SelectAccountGroup(accountGroup);
                        }
                        else if (localSelectedWatchListType != WatchListType.AccountGroup)
                        {
                            // Same rule as in ActivatePane: the AccountNumber must belong to a
                            // loaded account.
                            Account account = ContextViewModel.Accounts.First(a => a.Number == LocalContext[0].AccountNumber);
                            SelectAccount(account);
                        }

                        if (SelectedWatchListItems != null)
                        {
                            SelectedWatchListItems.Clear();
                        }
                    }
                    else
                    {
                        _shouldCalculateTotals = true;
                        ShowDataError = true;
                    }

                    break;
            }
        }
        #endregion

        #region Command Methods
        /// <summary>
        /// Performs the Update Watchlist Command
        /// </summary>
        /// <param name="parameter">Not used</param>
        public void UpdateCurrentWatchlist(object parameter)
        {
            UpdateWatchlist(WatchListOperationType.Update);
        }

        /// <summary>
        /// Performs the Delete Current Watchlist Command
        /// </summary>
        /// <param name="parameter">Not used</param>
        private void DeleteCurrentWatchlist(object parameter)
        {
            // IsBusy is cleared in WatchlistUpdated when the request succeeds.
            IsBusy = true;

            WatchListRequest request = new WatchListRequest
                                           {
                                               Operation = WatchListOperationType.Delete,
                                               WatchList = _selectedWatchList
                                           };

            Request<WatchListRequest, ResponseWrapper<bool>> requestWrapper = new Request<WatchListRequest, ResponseWrapper<bool>>(request, WatchlistUpdated);
            requestWrapper.Invoke(WatchListService);
        }

        /// <summary>
        /// Updates the Selected Watch List with the WatchListItems in _watchListItems that have not been deleted (symbol is empty),
        /// and have been updated or have errors
        /// </summary>
        /// <param name="operationType">Operation type for the update</param>
        private void UpdateWatchlist(WatchListOperationType operationType)
        {
            int errorCount = 0;

            List<CustomWatchListItemData> updateItems = new List<CustomWatchListItemData>();
            List<CustomWatchListItemData> deleteItems = new List<CustomWatchListItemData>();

            foreach (var item in _watchListItems)
            {
                CustomWatchListItemData customWatchListItem = item as CustomWatchListItemData;
                if (customWatchListItem != null)
                {
                    // A blank symbol marks a row as deleted in the editor. Rows with errors are
                    // still sent along with changed rows and are counted in errorCount.
                    if (string.IsNullOrEmpty(customWatchListItem.Symbol))
                    {
                        deleteItems.Add(customWatchListItem);
                    }
                    else if (customWatchListItem.HasErrors)
                    {
                        updateItems.Add(customWatchListItem);
                        errorCount++;
                    }
                    else if (customWatchListItem.HasUpdates)
                    {
                        updateItems.Add(customWatchListItem);
                    }
                }
            }

            // If nothing changed, no request is sent.
            if ((updateItems.Count == 0) && (deleteItems.Count == 0))
            {
                return;
            }

            // Deleted rows are removed both from the grid and from the underlying WatchList, which
            // is what gets sent.
            foreach (CustomWatchListItemData item in deleteItems)
            {
                CustomWatchListItemData itemToRemove = item;
                _watchListItems.Remove(itemToRemove);
                _selectedWatchList.WatchListItems.Remove(itemToRemove.WatchListItem);
            }

            foreach (CustomWatchListItemData item in updateItems)
            {
                // Writes each edited row back into its WatchListItem before the list is sent.
                item.GetUpdatedWatchListItem();
            }

            WatchListRequest request = new WatchListRequest
                                           {
                                               Operation = operationType,
                                               WatchList = _selectedWatchList
                                           };

            Request<WatchListRequest, ResponseWrapper<bool>> requestWrapper = new Request<WatchListRequest, ResponseWrapper<bool>>(request, WatchlistUpdated);
            requestWrapper.Invoke(WatchListService);
        }

        /// <summary>
        /// Performs the Create New WatchList Command
        /// </summary>
        /// <param name="view">Slider View showing the tool settings</param>
        private void CreateNewWatchList(UserControl view)
        {
            LaunchEditor(view, false);
        }

        /// <summary>
        /// Performs the Edit Current WatchList Command
        /// </summary>
        /// <param name="view">Slider View showing the tool settings</param>
        private void EditCurrentWatchList(UserControl view)
        {
            LaunchEditor(view, true);
        }

        /// <summary>
        /// Performs the Watch List Sorting Command
        /// </summary>
        /// <param name="eventArgs">Telerik GridViewSortingEvents Args</param>
        private void WatchListSorting(GridViewSortingEventArgs eventArgs)
        {
            // Multi-column sorting is turned off by forcing the state to None.
            if (!eventArgs.IsMultipleColumnSorting)
            {
                // On custom and predefined lists the Symbol column returns before the rule below,
                // so the sort state the grid proposed is kept.
                if (((_selectedWatchListType == WatchListType.Predefined || _selectedWatchListType == WatchListType.Custom) &&
                    (eventArgs.Column.UniqueName.Equals("Symbol"))))
                    return;

                else if (eventArgs.NewSortingState == SortingState.None)
                {                        
                    // Elsewhere, a click that would clear the sort sorts ascending instead. A
                    // column then cycles between ascending and descending and never returns to
                    // unsorted.
                    eventArgs.NewSortingState = SortingState.Ascending;
                }
            }                
            else
            {
                eventArgs.NewSortingState = SortingState.None;
            }
        }

        /// <summary>
        /// Launches the Edit WatchList view with the correct message
        /// </summary>
        /// <param name="view">Slider View showing the tool settings</param>
        /// <param name="isEdit">If true, it is an edit action, if false, it is an add action</param>
        private void LaunchEditor(UserControl view, bool isEdit)
        {
            OmnitureSubject omnitureSubject = new OmnitureSubject
            {
                SourceViewname = (string)LocalContext[0]["ContractName"],
                Source = OmnitureSource.WatchList,
                Event = OmnitureEvent.Open,
                TargetAction = isEdit ? TargetActionEditWatchList : TargetActionCreateWatchList
            };

            MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);

            ATModalWindow editWindow = ClassFactory.CreateInstance<ATModalWindow>("WatchListCreateEditView");

            editWindow.Closed += OnEditScreenClosed;

            INotifyPropertyChanged editWindowDataContextWithPropertyChanged = editWindow.DataContext as INotifyPropertyChanged;
            // Detached again in OnEditScreenClosed.
            editWindowDataContextWithPropertyChanged.PropertyChanged += OnEditScreenViewModelPropertyChanged;
            
            IActivate viewModelWithActivateCapability = editWindow.DataContext as IActivate;

            if (viewModelWithActivateCapability != null)
            {
                if (isEdit)
                {
                    List<CustomWatchListItemData> editWatchListItems = new List<CustomWatchListItemData>();
                    foreach (var item in _watchListItems)
                    {
                        CustomWatchListItemData customWatchListItem = item as CustomWatchListItemData;
                        if (customWatchListItem != null)
                        {
                            // Clone the wlitem to preserve the original symbols if people cancel out.
                            CustomWatchListItemData clone = new CustomWatchListItemData(QuoteService.Value, customWatchListItem.WatchListItem, _userConfig.IsMultiCurrencyEntitled) { QuoteItem = customWatchListItem.QuoteItem };
                            editWatchListItems.Add(clone);
                        }
                    }

                    viewModelWithActivateCapability.LocalContext = new List<Context>();
                    viewModelWithActivateCapability.LocalContext.Add(new Context());
                    viewModelWithActivateCapability.LocalContext[0]["WatchListToEdit"] = _selectedWatchList;
                    viewModelWithActivateCapability.LocalContext[0]["WatchListEditItems"] = editWatchListItems;
                }

                // Activated for both create and edit; only an edit gets a LocalContext with the
                // list and its clones.
                viewModelWithActivateCapability.ActivatePane();
            }

            ATWindow windowWhichMightContainView = view.FindParent<ATWindow>();

            if (windowWhichMightContainView != null)
            {
                // The owner is set only when the tool floats.
                if (windowWhichMightContainView.IsFloating)
                {
                    editWindow.Owner = windowWhichMightContainView.FloatingWindow;
                }
            }

            // ShowDialog blocks until the editor closes.
            editWindow.ShowDialog();
        }

        /// <summary>
        /// Raised when the edit screen is closed
        /// </summary>
        /// <param name="sender">Sender that raised the event</param>
        /// <param name="e">Event args</param>
        private void OnEditScreenClosed(object sender, EventArgs e)
        {
            ATModalWindow editWindow = sender as ATModalWindow;

            if (editWindow == null)
            {
                return;
            }

            INotifyPropertyChanged editWindowDataContextWithPropertyChanged = editWindow.DataContext as INotifyPropertyChanged;
            
            if (editWindowDataContextWithPropertyChanged == null)
            {
                return;
            }

            editWindowDataContextWithPropertyChanged.PropertyChanged -= OnEditScreenViewModelPropertyChanged;
        }

        /// <summary>
        /// Handles the case where the property changed on the Edit screen
        /// </summary>
        /// <param name="sender">ViewModel that raised the event</param>
        /// <param name="e">Event args</param>
        private void OnEditScreenViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IWatchListEditViewModel editViewModel = sender as IWatchListEditViewModel;

            if (editViewModel == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "NewWatchList":
                    NewWatchList = editViewModel.NewWatchList;
                    break;
            }
        }

        /// <summary>
        /// Update Completed Handler
        /// </summary>
        /// <param name="response">Response from the Update request.</param>
        private void WatchlistUpdated(Response<WatchListRequest, ResponseWrapper<bool>> response)
        {
            if (response.Result.Status == ResponseStatusCode.Failure)
            {
                // On failure only SaveError is set, and the item-collection handler is not
                // attached again.
                SaveError = WatchListError.WatchListCannotBeSaved;
                return;
            }

            // re-subscribe after save, new watchlist item objects are created during save
            if ((_selectedWatchList != null) && (_selectedWatchList.WatchListItems != null))
            {
                _selectedWatchList.WatchListItems.CollectionChanged += OnWatchListItemsCollectionChanged;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Subscribes to update events on the watch list
        /// </summary>
        private void SubscribeToWatchListUpdates()
        {
            if (_selectedWatchList == null)
            {
                return;
            }

            _selectedWatchList.PropertyChanged += OnWatchListPropertyChanged;
            _selectedWatchList.WatchListItems.CollectionChanged += OnWatchListItemsCollectionChanged;
        }

        /// <summary>
        /// Unsubscribes from update events on the selected watch list
        /// </summary>
        private void UnsubscribeFromWatchListUpdates()
        {
            if (_selectedWatchList == null)
            {
                return;
            }

            _selectedWatchList.PropertyChanged -= OnWatchListPropertyChanged;
            _selectedWatchList.WatchListItems.CollectionChanged -= OnWatchListItemsCollectionChanged;
        }

        /// <summary>
        /// Handles the case where items are added or removed from the WatchListItems list
        /// </summary>
        /// <param name="sender">The WatchList Item Collection</param>
        /// <param name="e">Info about the operation that took place</param>
        /// <remarks>
        /// Sends a request for quote and news if a new item is added.
        /// Will unsubscribe from quote requests if an item is removed.
        /// </remarks>
        private void OnWatchListItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            switch (e.Action)
            {
                // A reset of the source list empties the grid and releases each row's handlers and
                // services.
                case NotifyCollectionChangedAction.Reset:
                    if (_watchListItems != null)
                    {
                        _watchListItems.Cleanup();
                        _watchListItems.RemovePropertyChangedHandler(OnWatchListItemPropertyChanged);
                        _watchListItems.Clear();
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (WatchListItem item in e.OldItems)
                    {
                        // Rows are matched to source items by reference, so removing an item
                        // removes only its own row even when symbols repeat.
                        CustomWatchListItemData watchListItem = _watchListItems.OfType<CustomWatchListItemData>().FirstOrDefault(x => x.WatchListItem == item);

                        if (watchListItem != null)
                        {
                            watchListItem.Cleanup();
                            watchListItem.PropertyChanged -= OnWatchListItemPropertyChanged;
                            _watchListItems.Remove(watchListItem);
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Add:
                    foreach (WatchListItem item in e.NewItems)
                    {
                        CustomWatchListItemData watchListItem = _watchListItems.OfType<CustomWatchListItemData>().FirstOrDefault(x => x.WatchListItem == item);

                        // Only items without a row get one, so an Add raised for an item already
                        // shown does not create a duplicate.
                        if (watchListItem == null)
                        {
                            watchListItem = new CustomWatchListItemData(QuoteService.Value, item, _userConfig.IsMultiCurrencyEntitled);

                            watchListItem.PropertyChanged += OnWatchListItemPropertyChanged;
                            // The new row requests its own quote; the list-wide quote request is
                            // not repeated.
                            watchListItem.RequestQuote();

                            _watchListItems.Add(watchListItem);
                        }
                    }

                    break;
            }

            // Runs after every change, including a reset.
            RequestWatchListNewsOnWatchListCollectionChange();
        }

       /// <summary>
        /// Requests news for the WatchListItems if the quote for the watchlist item is valid.
        /// If a valid news request already exists, it will be updated to get news on this item.
        /// If not, it will request new news for all WatchLIstItems with a valid quote.
        /// </summary>
        /// <remarks>
        /// This will get fired any time the watchlist changes (new symbol added, or a blank symbol update occurs on 
        /// an existing WatchlistItem.
        /// RequestIndividualNews will be called from OnWatchListItemPropertyChanged otherwise.
        /// </remarks>
        private void RequestWatchListNewsOnWatchListCollectionChange()
        {
            // Calls RequestWatchListNews once for every row whose symbol no request covers. After
            // one call has created a subscription, the later ones update it.
            _watchListItems.ToList().ForEach(w =>
            {
                // If the Watchlist item has quotes requested, for it, use that news currently, 
                if (_newsRequests == null || (!_newsRequests.Any(r => r.RequestParams.SymbolList.Contains(w.Symbol))))
                {
                    RequestWatchListNews();
                }
            });
        }

        /// <summary>
        /// Handles the case where the Watch List changes
        /// </summary>
        /// <param name="sender">Watch List that created the change</param>
        /// <param name="e">Property that changed</param>
        private void OnWatchListPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only when the WatchListItems collection itself is replaced; changes to items
            // inside it go through OnWatchListItemsCollectionChanged.
            if (e.PropertyName != "WatchListItems")
            {
                return;
            }

            // A deferred query over the current items. It is evaluated by the Where below, before
            // the rows are cleared.
            IEnumerable<string> newSymbols = _selectedWatchList.WatchListItems.Select(x => x.Symbol);

			// The CustomWatchListItemData objects don't detach themselves from the services which causes a crash when
			// the numbers are recycled during a grid refresh, therefore, we need to make sure to detach them within this object.
			_watchListItems.OfType<CustomWatchListItemData>().Where(x => !newSymbols.Contains(x.Symbol)).UnsubscribeFromServices();
			
			// Rows whose symbols remain were not unsubscribed above; Cleanup then releases every
			// row before the grid is rebuilt.
			_watchListItems.Cleanup();
            _watchListItems.Clear();

            _selectedWatchList.WatchListItems.ToCustomWatchListItemData(QuoteService.Value, OnWatchListItemPropertyChanged, _userConfig.IsMultiCurrencyEntitled).ForEach(item => _watchListItems.Add(item));

            // Quotes are requested for the rebuilt list.
            RequestWatchListQuotes();

            // The handler is attached to the new collection, because it replaced the old one.
            _selectedWatchList.WatchListItems.CollectionChanged += OnWatchListItemsCollectionChanged;         
        }

        /// <summary>
        /// Handles a request to close the tax lots
        /// </summary>
        /// <param name="selectedItem">The item for which the tax lots are open</param>
        private void CloseTaxLots(BaseWatchListItemData selectedItem)
        {
            BaseWatchListItemData item = selectedItem ?? SelectedWatchListItem;
            if (item != null)
            {
                item.AreTaxLotsVisible = false;
            }
        }

        /// <summary>
        /// Handles the command to request tax lots
        /// </summary>
        /// <param name="selectedItem">The item for which tax lots are requested</param>
        private void RequestTaxLots(BaseWatchListItemData selectedItem)
        {
            // Stores the first selected row in _selectedItem without raising SelectedItem, and
            // works on the given row, or on that one when none is given.
            _selectedItem = SelectedWatchListItem;
            AccountWatchListItemData accountItem = (selectedItem ?? _selectedItem) as AccountWatchListItemData;

            if (accountItem != null)
            {
                // Lots are fetched when none are loaded or when a cost-basis alert marked them
                // dirty; otherwise the loaded lots are shown again.
                if ((accountItem.TaxLots == null) || accountItem.TaxLotsDirty)
                {
                    // A request that is already running is not repeated.
                    if (!accountItem.TaxLotsInProgress)
                    {
                        accountItem.TaxLotsInProgress = true;
                        TaxLotRequest request = new TaxLotRequest
                            {
                                AccountNumber = accountItem.AccountNumber,
                                AccountType = accountItem.AccountPosition.AccountTypeCode.ToString(),
                                Symbol = accountItem.Symbol,
                                RequestType = TaxLotRequestType.Taxlots,
                                AssetId = accountItem.AccountPosition.AssetId,
                                PositionType = accountItem.AccountPosition.PositionTypeCode,
                                Cusip = accountItem.AccountPosition.Cusip,
                                IsForceUpdate = true,
                                ForeignPositionIndex = accountItem.IsInternational ? "y" : "n"
                            };

                        Request<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>> taxLotRequest = new Request<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>>(request, TaxLotsReceived);
                        taxLotRequest.Invoke(_taxLotService);
                    }
                }

                // The lots are shown even while the request is still running.
                accountItem.AreTaxLotsVisible = true;
            }

            // Reported for any row, including non-account rows.
            OmnitureSubject omnitureSubject = new OmnitureSubject
            {
                SourceViewname = (string)LocalContext[0]["ContractName"],
                Source = OmnitureSource.Positions,
                Event = OmnitureEvent.Open,
                TargetAction = TargetActionViewLots
            };

            MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);
        }

        /// <summary>
        /// Handles the Tax Lot response
        /// </summary>
        /// <param name="response">A response that was received</param>
        private void TaxLotsReceived(Response<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>> response)
        {
            // Only Success updates the lots; Cached and Failure leave them as they are.
            if (response.Result.Status != ResponseStatusCode.Success)
            {
                return;
            }

            _watchListItems.UpdateTaxLots(response);
        }

        /// <summary>
        /// Handles the SelectionChanged event in WatchListItems
        /// </summary>
        /// <param name="sender">ObservableCollectionobject.</param>
        /// <param name="e">Not used.</param>
        private void OnWatchListItemsSelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Only Add and Remove rebuild the trade context; a Clear raises Reset and does
                // not.
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Add:
                    BuildMultipleContext();
                    break;
            }
        }

        /// <summary>
        /// Builds a multi symbol select order context.
        /// </summary>
        private void BuildMultipleContext()
        {
            bool first = true;
            // The first selected row writes into BaseContext after ClearContext. Each further row
            // gets its own Context, added through AddContext, so a multi-row selection becomes one
            // context per row.
            ContextViewModel.ClearContext();
            Context localContext = ContextViewModel.BaseContext;
            // These defaults stand for rows that have no quote.
            localContext["ContractName"] = LocalContext[0]["ContractName"];
            localContext["IsETF"] = false;
            localContext["SecurityType"] = string.Empty;
            localContext["IsCurrentWatchListAccount"] = IsCurrentWatchListAccount;

            // Build up the context that is going to be sent. No need to create a new context on the first item, as 
            // it has already been created and pushed.
            foreach (object item in SelectedWatchListItems)
            {
                if (item is BaseWatchListItemData)
                {
                    BaseWatchListItemData watchListItemData = item as BaseWatchListItemData;

                    if (!first)
                    {
                        // create a new context for every item after the first
                        localContext = new Context();
                    }

                    localContext.Symbol = watchListItemData.Symbol;

                    if (watchListItemData.QuoteItem != null && watchListItemData.QuoteItem.Quote != null)
                    {
                        // Add fields specific to accountPosition.
                        Security security = watchListItemData.QuoteItem.Quote.Security;
                        localContext["IsETF"] = security.IsETF;
                        // UnderlyingSymbol and CUSIP are written to BaseContext for every row, so
                        // with several rows the last row that has a quote decides them.
                        ContextViewModel.BaseContext["UnderlyingSymbol"] = watchListItemData.QuoteItem.Quote.UnderlyingSymbol;

                        // An equity with the fixed-income flag is sent as Bond.
                        if (SecurityType.Equity.Equals(security.Type) && watchListItemData.IsFixedIncome)
                        {
                            // before sending security type to order screen "MissionCriticalLimitOrder", if the security type is Equity and bond flag is true, treat it as Bond
                            localContext["SecurityType"] = SecurityType.Bond;
                        }
                        else
                        {
                            localContext["SecurityType"] = security.Type;   
                        }

                        if (security.Type == SecurityType.OptionEquity)
                        {
                            localContext["CallPut"] = security.CallPutIndicator;
                            localContext["MLOExpiration"] = security.OptionExpirationDate;
                            localContext["MLOStrike"] = watchListItemData.QuoteItem.Quote.StrikePrice;
                            localContext["OptionType"] = watchListItemData.QuoteItem.Quote.OptionType;
                        }
                        else
                        {
                            // it is possible that the previous context selected was an option, so we need to remove
                            // the option specific fields
                            if (ContextViewModel.BaseContext.ContainsKey("CallPut"))
                            {
                                ContextViewModel.BaseContext.Remove("CallPut");
                            }

                            if (ContextViewModel.BaseContext.ContainsKey("MLOExpiration"))
                            {
                                ContextViewModel.BaseContext.Remove("MLOExpiration");
                            }

                            if (ContextViewModel.BaseContext.ContainsKey("MLOStrike"))
                            {
                                ContextViewModel.BaseContext.Remove("MLOStrike");
                            }
                        }

                        // AccountType is set only for the single-account and all-accounts views.
                        if (_selectedWatchListType == WatchListType.CurrentAccount || _selectedWatchListType == WatchListType.AllAccounts)
                        {
                            // These types are associated with an account
                            localContext.AccountType = watchListItemData.AccountType;
                        }

                        // Custom rows leave OrderQuantity unset.
                        if (!watchListItemData.IsCustom)
                        {
                            localContext.OrderQuantity = watchListItemData.Quantity;
                        }
                        
                        // CUSIP is passed on only for CD/municipal and money market securities;
                        // for any other type it is removed.
                        if (security.Type == SecurityType.CDMunicipal || security.Type == SecurityType.MoneyMarket)
                        {
                            ContextViewModel.BaseContext["CUSIP"] = security.Cusip;
                        }
                        else if (ContextViewModel.BaseContext.ContainsKey("CUSIP"))
                        {
                            ContextViewModel.BaseContext.Remove("CUSIP");
                        }
                    }

                    if (!first)
                    {
                        ContextViewModel.AddContext(localContext);
                    }

                    // Only accounts have account numbers, so ignore other non account watchlists.
                    AccountWatchListItemData accountItem = item as AccountWatchListItemData;
                    if (accountItem != null)
                    {
                        localContext.AccountNumber = accountItem.AccountNumber;
                    }
                
                    first = false;
                }
            }

            //Raising this here as this property is updated from the context view model.
            this.RaisePropertyChanged("IsOptionSummaryVisible");
            // These notifications go out once after the loop, also with an empty selection.
            this.RaisePropertyChanged("AreTotalsVisible");
            RaisePropertyChanged(ShowViewLotsChangedEventArgs);
            RaisePropertyChanged(HideViewLotsChangedEventArgs);
        }

        /// <summary>
        /// Sets the list of column name list
        /// </summary>
        private void SetAddColumnList()
        {
            // called when handling a right click, we must get this locally as the selected watchlist could
            // have changed during the lifetime of this Activate
            if (this.SelectedWatchListInfo != null) 
            {
                // The addable columns are all known columns minus the ones the list already shows.
                IEnumerable<IWatchlistColumnInfo> columnsNamesList = WatchListColumnNames.GetAllColumns();
                WatchListPreferenceItem selectedWatchListPreferences = WatchListPreferences.WatchListPreferencesData.GetWatchListPreference(this.SelectedWatchListInfo);
                IEnumerable<string> columnsInSelectedWatchList = selectedWatchListPreferences.Columns.Select(c => c.ColumnID);

                Action setAction = () =>
                {
                    AddColumnNameList.Clear();

                    foreach (IWatchlistColumnInfo columnName in columnsNamesList)
                    {
                        if (!columnsInSelectedWatchList.Contains(columnName.ColumnID))
                        {
                            AddColumnNameList.Add(columnName);
                        }
                    }
                };

                // AddColumnNameList is bound to the view, so it is changed on the UI thread.
                if (UISync.IsUIThread)
                {
                    setAction();
                }
                else
                {
                    UISync.Post(new UISync.SimpleSendOrPostDelegate(setAction));
                }
            }
        }

        /// <summary>
        /// Launches the trade from the Bid price for a position
        /// </summary>
        /// <param name="itemData">Position data</param>
        private void LaunchTradeFromBid(BaseWatchListItemData itemData)
        {
            LaunchTrade(itemData, true);
        }

        /// <summary>
        /// Launches the trade from the Ask price for a position
        /// </summary>
        /// <param name="itemData">Position data</param>
        private void LaunchTradeFromAsk(BaseWatchListItemData itemData)
        {
            LaunchTrade(itemData, false);
        }

        /// <summary>
        /// Launches the trade from the Bid or Ask price for a position
        /// </summary>
        /// <param name="itemData">Watchlist data for a position</param>
        /// <param name="isBid">isBid = true, isBid = false is an ASK</param>
        private void LaunchTrade(BaseWatchListItemData itemData, bool isBid)
        {
            // Without a quote no ticket is opened.
            if (itemData.QuoteItem == null || itemData.QuoteItem.Quote == null)
            {
                return;
            }

            Quote quote = itemData.QuoteItem.Quote;

            ContextViewModel.BaseContext.Symbol = quote.Security.Symbol;
            ContextViewModel.BaseContext["UnderlyingSymbol"] = quote.UnderlyingSymbol;
            ContextViewModel.BaseContext["SecurityType"] = quote.Security.Type;
            ContextViewModel.BaseContext.OrderType = "Limit";
            // A limit order at the bid when isBid is true, otherwise at the ask.
            ContextViewModel.BaseContext["LimitPrice"] = isBid ? quote.BidPrice : quote.AskPrice;
            ContextViewModel.BaseContext["MLOStrike"] = quote.StrikePrice;
            ContextViewModel.BaseContext["MLOExpiration"] = quote.ExpirationDate;
            ContextViewModel.BaseContext["CallPut"] = quote.CallPutFlagDescription;
            ContextViewModel.SetTradeActionsAndQuantity(quote.Security.SCCode, isBid, itemData.Quantity, itemData.AccountType);

            // Set the account on the context to the account number associated with the account name
            if (IsCurrentWatchListAccount)
            {
                // The account is matched by the row's display name, not its number.
                Account account = ContextViewModel.Accounts.First(acct => acct.Name == itemData.AccountName);

                ContextViewModel.BaseContext.AccountNumber = account != null ? account.Number : string.Empty;
            }

            // Launch Trade MLO with the updated context
            ContextViewModel.OpenDefaultTradeTool.Execute("Trade");
        }

        /// <summary>
        /// Calculates the Total GainLoss, and Total Value of the WatchListItems
        /// </summary>
        /// <param name="state">Not used</param>
        private void CalculateTotals(object state)
        {
            // Wait till the callback is ready to get called
            if (_totalsTimer == null)
            {
                // Deactivate disposes the timer and sets the field to null. A callback that is
                // already queued then stops here, before it touches the rows.
                return;
            }

            // If change no data has been received or if the there are no change in data then skip running the recaulculate set.
            if (_calculatingTotals || !_shouldCalculateTotals)
            {
                // Timer callbacks run on thread-pool threads, so a tick can arrive while the
                // previous pass is still running; _calculatingTotals makes that tick return at
                // once. A pass is also skipped when nothing has flagged a change since the last
                // one, so an idle list is not summed again every second.
                return;
            }

            // Will recalculate the totals
            double totalOldValue = _totalValue;

            // After a calculation has been performed need to re-set the counter so total wont be calculated repetitively even when no changes are found.
            _shouldCalculateTotals = false;

            // _shouldCalculateTotals was cleared before any value is read. A quote or position
            // change that lands during this pass sets it again and gets its own pass on a later
            // tick, instead of being lost.
            _calculatingTotals = true;
            _todaysGainLossValue = 0;
            _todaysGainLossPercentage = 0;
            _totalGainLossValue = 0;
            _totalGainLossPercentage = 0;
            _totalValue = 0;
            _totalAccountValue = 0;

            // renamed to close value for ease of use
            double closeValue = 0;
            double marketValue = 0;
            double totalGainLoss = 0;
            double closeGainLoss = 0;
            double basis = 0;
            bool pendingIntraday = false;
            bool pendingCostBasis = false;
            bool gainLossValid = false;
            bool gainLossCalculated = false;
            DateTime newestTimestamp = DateTime.MinValue;

            if (_watchListItems != null)
            {
                // A copy is summed, so rows added or removed while the totals run cannot break the
                // enumeration.
                List<BaseWatchListItemData> items = _watchListItems.ToList();

                foreach (BaseWatchListItemData row in items)
                {
                    // Today's gain/loss counts only rows with a valid today's value.
                    // gainLossCalculated records that at least one such row existed; without one,
                    // the footer shows "--".
                    if (row.IsTodaysGainLossValid)
                    {
                        gainLossCalculated = true;

                        // Custom rows that are currency or international add 0 to today's gain and
                        // close value. Position rows of that kind add their USD figures, so both
                        // sums stay in dollars.
                        if (row.IsCustom)
                        {
                            // cust form is not currency and has no close value
                            closeGainLoss += row.IsCurrencyOrInternational ? 0 : row.TodaysGainLossValue;
                            closeValue += row.IsCurrencyOrInternational ? 0 : row.CloseValue;
                        }
                        else
                        {
                            closeGainLoss += row.IsCurrencyOrInternational ? row.USDTodaysGainLoss : row.TodaysGainLossValue;
                            closeValue += row.IsCurrencyOrInternational ? row.USDCloseValue : row.CloseValue;
                        }
                    }

                    // The same split applies to market value and unrealized gain/loss. Only custom
                    // currency or international rows are left out; every other row counts, in USD
                    // when it is currency or international.
                    if (!row.IsCustom || !row.IsCurrencyOrInternational)
                    {
                        marketValue += row.IsCurrencyOrInternational ? row.USDMarketValue : row.MarketValue;
                        
                        // Calculate unrealized gain/loss
                        if (row.IsCurrencyOrInternational && row.IsCostBasisValid)
                        {
                            if (row.USDGainLoss.HasValue)
                            {
                                totalGainLoss += row.USDGainLoss.Value;
                            }

                            if (row.USDBasis.HasValue)
                            {
                                basis += row.USDBasis.Value;
                            }
                        }
                        else if (row.IsCostBasisValid)
                        {
                            // A row with valid cost basis but no GainLoss or Basis value adds 0
                            // for that part rather than being skipped.
                            totalGainLoss += row.GainLoss.HasValue ? row.GainLoss.Value : 0;
                            basis += row.Basis.HasValue ? row.Basis.Value : 0;
                        }
                    }

                    // Add gain loss if 
                    // position (non custom watchlist items) has basis
                    // custom watchlist item has a non zero quantity
                    // and explicitly set to true when at least one watchlist item qualifies
                    gainLossValid = gainLossValid || (row.IsCustom ? !(row.Quantity == 0) : row.IsCostBasisValid);

                    // InternationalPosition will never have a valid quote
                    DateTime? tempDate = null;
                    if (row.HasValidQuote)
                    {
                        tempDate = row.QuoteItem.Quote.LastDateTime;
                    }

                    // tempDate is nullable, so this is a lifted comparison. Null compares false,
                    // so rows without a valid quote never move the newest timestamp.
                    if (tempDate > newestTimestamp)
                    {
                        newestTimestamp = row.QuoteItem.Quote.LastDateTime.Value;
                    } 
                   
                    // Only account rows can flag pending intraday activity or pending cost basis.
                    // Either flag replaces a total with "Pending" below.
                    AccountWatchListItemData accountItem = row as AccountWatchListItemData;

                    if (accountItem != null)
                    {
                        if ((accountItem.AccountPosition != null) && accountItem.AccountPosition.HasIntradayActivity)
                        {
                            pendingIntraday = true;
                        }

                        if (accountItem.IsCostBasisPending)
                        {
                            pendingCostBasis = true;
                        }
                    }
                }
            }

            // update total market value
            _totalValue = marketValue; 

            // if this is an account watch list, also update total account value inlcluding any pending activity
            if ((!ReferenceEquals(this.Balances, null)) && (!ReferenceEquals(_selectedAccount, null)) && 
                this.Balances.AccountNumber.Equals(_selectedAccount.Number))
            {
                // Pending activity is added only when the loaded balances belong to the selected
                // single account. Views without _selectedAccount (all accounts, group, custom,
                // predefined) take the else branch. Example: 10,000.00 market value with -250.00
                // pending shows $9,750.00.
                _totalAccountValue = _totalValue + (double)this.Balances.PendingActivityBalance;
            }
            else
            {
                // otherwise just total the total account value is the total market value
                _totalAccountValue = _totalValue;    
            }

            _totalGainLossValue = totalGainLoss;
            _todaysGainLossValue = closeGainLoss;

            // Dividing by the absolute close value keeps the sign of the percentage equal to the
            // sign of the gain, even when the close value sum is negative. Example: a gain of 50
            // on a close value of 1,000 gives 0.05, shown as "$50.00 (5.00%)"; a gain of -50 on
            // -1,000 gives -0.05. A zero close value gives 0 rather than a division by zero.
            _todaysGainLossPercentage = closeValue == 0 ? 0 : _todaysGainLossValue / Math.Abs(closeValue);

            // only wire up string to display when prices are actually available
            if (!gainLossCalculated)
            {
                _displayTodaysGainLoss = "--";
            }
            else 
            {
                // Display Pending instead of Today's Gain Loss if any item has intraday activity
                if (pendingIntraday)
                {
                    // One row with intraday activity is enough to show "Pending" for the whole
                    // list.
                    _displayTodaysGainLoss = "Pending";
                } 
                else
                {
                    _displayTodaysGainLoss = string.Format("{0} ({1})", _todaysGainLossValue.ToString(CurrencyFormat), _todaysGainLossPercentage.ToString(PercentFormat));
                }
            }

            // Same rule, measured against total basis. Example: a gain of 500 on a basis of 4,000
            // gives 0.125, displayed as "$500.00 (12.50%)".
            _totalGainLossPercentage = basis == 0 ? 0 : _totalGainLossValue / Math.Abs(basis);

            // Display current Watch List display states
            if (pendingCostBasis)
            {
                // Pending cost basis takes precedence over "--". The total shows "Pending" even
                // when no row has a valid gain.
                _displayTotalGainLoss = "Pending";
            }
            else if (!gainLossValid)
            {
                _displayTotalGainLoss = "--";
            }
            else
            {
                _displayTotalGainLoss = string.Format("{0} ({1})", _totalGainLossValue.ToString(CurrencyFormat), _totalGainLossPercentage.ToString(PercentFormat));
            }

            // The stamp is rewritten only when the total value moved, or on the first pass after
            // activation with a total of 0, which would otherwise never count as a change. While
            // _isOnLoadCalculation is set and some quote carried a time, the newest quote time is
            // shown, with the date added when that time is not later than midnight of the session
            // day. Every other stamp uses the session time with the time-only format. Nothing is
            // stamped while the session time is null.
            if (SessionModel.Value.DratefenTime != null)
            {
                // Need to update the timestamp any time a value changes or force the new time if on load of the grids.
                // Reason for doing this is because market values might be 0.
                if (totalOldValue != _totalValue || (_isOnLoadCalculation && _totalValue == 0))
                {
                    // However, we should always set/display the time in dratefen time ET. It is only 
                    // showing as last on positions because we are displaying the time from the timestamp
                    // of the last quote. We should display this time based on the quote if we are with in 10 seconds
                    // of the last quote, otherwise it should be auto turned over to the dratefen time.
                    CurrentTimeStamp = newestTimestamp != DateTime.MinValue && _isOnLoadCalculation ?
                    newestTimestamp.ToString(newestTimestamp > SessionModel.Value.DratefenTime.Value.Date ? DateFormatToday : DateFormatPast) :
                    SessionModel.Value.DratefenTime.Value.ToString(DateFormatToday);

                    // Cleared only once a stamp has been written, so the first-load rule stays in
                    // force until then.
                    _isOnLoadCalculation = false;
                }
            }

            // update the visibility only when quote service is connected
            _areTotalsVisible = (QuoteService.Value.IsConnected && ((_selectedWatchListType == WatchListType.CurrentAccount ||
                _selectedWatchListType == WatchListType.AllAccounts ||
                (_selectedWatchListType == WatchListType.Custom && gainLossValid) ||
                _selectedWatchListType == WatchListType.AccountGroup)));

            // Totals show only while the quote server is connected. Account-based views always
            // show them, custom lists only when some row has a nonzero quantity, and predefined
            // lists never. This runs on the timer thread, so these notifications are raised off
            // the UI thread.
            RaisePropertyChanged(_totalsPropertyEventArgs);

            _calculatingTotals = false;
        }

        /// <summary>
        /// Launches the Modal window for the Modify Lists Command
        /// </summary>
        /// <param name="view">Slider View showing the tool settings</param>
        private void LaunchCurrentListSettings(UserControl view)
        {
            OmnitureSubject omnitureSubject = new OmnitureSubject
            {
                SourceViewname = (string)LocalContext[0]["ContractName"],
                Source = OmnitureSource.WatchList,
                Event = OmnitureEvent.Open,
                TargetAction = TargetActionColumns
            };

            MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);

            ATModalWindow listSettingWindow = ClassFactory.CreateInstance<ATModalWindow>("SettingsContainerView");

            if (listSettingWindow != null && listSettingWindow.DataContext != null && listSettingWindow.DataContext is IViewModel)
            {
                List<Context> localContext = new List<Context>();
                Context myContext = new Context();
                myContext["ViewName"] = "WatchlistSettingsControl";
                // The settings view receives the view type, plus the list name for custom lists
                // and the account number for a single account.
                myContext["AccountBrowserItemType"] = _selectedWatchListType;

                if (_selectedWatchListType == WatchListType.Custom)
                {
                    myContext["SelectedWatchListName"] = _selectedWatchList.Name;
                }

                if (_selectedWatchListType == WatchListType.CurrentAccount)
                {
                    myContext.AccountNumber = _selectedAccount.Number;
                }

                localContext.Add(myContext);

                var viewModel = (IViewModel)listSettingWindow.DataContext;
                viewModel.LocalContext = localContext;
                viewModel.ActivatePane();
            }

            ATWindow windowWhichMightContainView = view.FindParent<ATWindow>();

            if (windowWhichMightContainView != null)
            {
                if (windowWhichMightContainView.IsFloating)
                {
                    listSettingWindow.Owner = windowWhichMightContainView.FloatingWindow;
                }
            }

            listSettingWindow.ShowDialog();
        }

        /// <summary>
        /// Updates the list of add-able columns.
        /// </summary>
        private void UpdateAddableColumns()
        {
            SetAddColumnList();

            // Raised because an empty addable list hides the add menu item.
            if (AddColumnNameList.Count == 0)
            {
                this.RaisePropertyChanged("CanShowAddMenuItem");
            }

            // clean up any column that might be sorted in the sort list that has now been removed.
            var sortedColumnList = _currentWatchListPreferences.SortedBy;
            // Drops from the sort order every column now in the addable list, that is, every
            // column no longer shown. Example: after removing "Change", a sort on "Change" is
            // dropped.
            sortedColumnList.RemoveAll(col => AddColumnNameList.Count(name => name.ColumnID == col.ColumnID) > 0);
        }

        /// <summary>
        /// Sets the IsHTBPositionsReceived variable for all the existing accounts with pre-signed hard to borrow agreement.
        /// </summary>
        private void SetAccountAsHTBPositions()
        {
            if (ContextViewModel == null ||
                ContextViewModel.Accounts == null ||
                ContextViewModel.Accounts.Count <= 0)
            {
                return;
            }
            
            foreach (Account account in ContextViewModel.Accounts)
            {
                // An account gets an entry only when HTBAgreeSigned is "y" in any case and it
                // holds a hard-to-borrow short position. The entry is true when that first such
                // position already has borrow costs, which stops
                // RequestHTBPositionsForSingleAccount from asking again.
                if (!string.IsNullOrEmpty(account.HTBAgreeSigned) && ("y".Equals(account.HTBAgreeSigned.ToLower())))
                {
                    var selectedPositions = ContextViewModel.Positions[account.Number];
                    if (selectedPositions != null)
                    {
                        var htbSelectedPosition = selectedPositions.Where(pos => (pos.IsHTBPosition && "short".Equals(pos.AccountType.ToLower()))).
                                                                   FirstOrDefault();
                        if (htbSelectedPosition != null)
                        {
                            _isHTBPositionsReceived[account.Number] = (htbSelectedPosition.HardToBorrow != null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Request hard to borrow data for all the existing accounts with pre-signed hard to borrow agreement
        /// </summary>
        protected void RequestHTBPositionsForAllAccounts()
        {
            if (ContextViewModel == null)
            {
                return;
            }

            // Requests go out only for accounts recorded by SetAccountAsHTBPositions or by an
            // earlier borrow-cost response, not for every account in the view.
            foreach (string accountNumber in _isHTBPositionsReceived.Keys)
            {
                RequestHTBPositionsForSingleAccount(accountNumber);
            }
        }

        /// <summary>
        /// Request hard to borrow data for the account selected
        /// </summary>
        protected void RequestHTBPositionsForSingleAccount(string selectedAccountNumber)
        {
            if (string.IsNullOrEmpty(selectedAccountNumber) || ContextViewModel == null)
            {
                return;
            }

            // An account already marked true is not requested again; one that is false or absent
            // is requested.
            if (_isHTBPositionsReceived.ContainsKey(selectedAccountNumber) && _isHTBPositionsReceived[selectedAccountNumber])
            {
                // return if the htb is not null
                return;
            }

            var selectedPositions = ContextViewModel.Positions[selectedAccountNumber];
            if (selectedPositions != null && selectedPositions.Count > 0)
            {
                Request<HardToBorrowPositionRequest, ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>> request = new Request<HardToBorrowPositionRequest, ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>>(new HardToBorrowPositionRequest(selectedAccountNumber, ""), (response) =>
                {  
                    if (response != null && response.Result != null && response.Result.Response != null && response.Result.Response.Count() > 0)
                    {   
                        ReadOnlyObservableCollection<HardToBorrowPositionResponse> htbPositionsList = response.Result.Response;
                        foreach(HardToBorrowPositionResponse htbPos in htbPositionsList)
                        {
                            // Each response line is applied to the first short hard-to-borrow
                            // position with the same symbol. Lines with no match are dropped.
                            var htbSelectedPosition = selectedPositions.Where(pos => (pos.IsHTBPosition && htbPos.Symbol.Equals(pos.Symbol) && "short".Equals(pos.AccountType.ToLower()))).
                                                                   FirstOrDefault();
                            if (htbSelectedPosition != null)
                            {
                                // The rate is stored as a positive number whatever its sign in the
                                // response.
                                double annualInterestRate = Math.Abs(htbPos.ShortInterestRate);
                                double dailyFinancingCost = htbPos.DailyAccrudeInterest;
                                // An existing HardToBorrow object is updated in place rather than
                                // replaced.
                                if (htbSelectedPosition.HardToBorrow == null)
                                {
                                    htbSelectedPosition.HardToBorrow = new HardToBorrow() { AnnualInterestRate = annualInterestRate, DailyFinancingCost = dailyFinancingCost };
                                }
                                else
                                {
                                    htbSelectedPosition.HardToBorrow.AnnualInterestRate = annualInterestRate;
                                    htbSelectedPosition.HardToBorrow.DailyFinancingCost = dailyFinancingCost;
                                }
                            }
                        }

                        // The account is marked as received only when the response had lines. An
                        // empty or failed response leaves it to be requested on the next
                        // selection.
                        _isHTBPositionsReceived[selectedAccountNumber] = true;
                    }    
                });

                request.Invoke(this.PositionsService);
            }
        }

        /// <summary>
        /// Request balances.
        /// </summary>
        /// <param name="account">The account for which we are requesting the balances.</param>
        private void RequestBalances(Account account)
        {
            BalanceRequest request = new BalanceRequest();
            request.Account = account;
            request.Operation = BalanceRequestType.Balance;
            
            Request<BalanceRequest, ResponseWrapper<AccountBalances>> accountBalancesRequest =
                new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(request,
                                                                              OnBalanceRequestComplete);
            accountBalancesRequest.Invoke(this.BalanceService.Value);
        }


        /// <summary>
        /// Handles the balances response.
        /// </summary>
        /// <param name="response">The response from the service.</param>
        private void OnBalanceRequestComplete(Response<BalanceRequest, ResponseWrapper<AccountBalances>> response)
        {
            // Success and Cached both count. Any other status clears the balances, and the
            // footer's account value falls back to market value alone.
            if ((response.Result.Status == ResponseStatusCode.Success) ||
                (response.Result.Status == ResponseStatusCode.Cached))
            {
                this.Balances = response.Result.Response;
            }
            else
            {
                this.Balances = null;
            }
        }
        #endregion
    }
}
