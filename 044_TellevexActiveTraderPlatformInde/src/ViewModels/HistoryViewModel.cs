using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Command;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.CommonUI.Services;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	[Export(typeof(IHistoryViewModel))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class HistoryViewModel :  ValidatingObservableObject, IHistoryViewModel
	{
		#region "Private Constants"
		/// <summary>
		/// The no transactions found MSG
		/// </summary>
		private const string NoRecordsFoundMsg = "No transactions found.";

		/// <summary>
		/// The all activity
		/// </summary>
		private const string AllActivityText = "All Activity";

		/// <summary>
		/// The buys
		/// </summary>
		private const string BuysText = "Buys";

		/// <summary>
		/// The sells
		/// </summary>
		private const string SellsText = "Sells";

		/// <summary>
		/// The all buys sells
		/// </summary>
		private const string AllBuysSellsText = "All Buys and Sells";

		/// <summary>
		/// The TXT history
		/// </summary>
		private const string HistoryText = "History";

		/// <summary>
		/// The history view text
		/// </summary>
		private const string HistoryViewText = "HistoryView";

		/// <summary>
		/// The dividends and interest
		/// </summary>
		private const string DividendsAndInterestText = "Dividends and Interest";

		/// <summary>
		/// The checks received
		/// </summary>
		private const string ChecksReceivedText = "Checks Received/Paid";

		/// <summary>
		/// The money transfers
		/// </summary>
		private const string MoneyTransfersText = "Money Transfers";

		/// <summary>
		/// The corporate action
		/// </summary>
		private const string CorporateActionText = "Corporate Actions";

		/// <summary>
		/// The bil payy
		/// </summary>
		private const string BillPayText = "Bill Pay";

		/// <summary>
		/// The currency exchange
		/// </summary>
		private const string CurrencyExchangeText = "Currency Exchanges";
		/// <summary>
		/// Minimum width of a tool, in pixels, that allows the filters to display on a single row
		/// </summary>
		private const int MinToolWidthForSingleRowFilterBar = 480;
		#endregion

		#region Private Fields
		private List<Account> _selectedAccount;
		private IContextViewModel _contextViewModel;
		private IHistoryPreferences _historyPreferences;
		private string[] _dividendsAndInterestKeyCodes = new[] { "10", "87", "39", "31", "32" };
		private string[] _dividendsAndInterestMnemonicCodes = new[] { "INT", "DIV", "FRN", "ROY" };
		private string[] _checksReceivedKeyCodes = new[] { "30" };
		private string[] _checksReceivedMnemonicCodes = new[] { "BCF", "CKR", "CCR", "ICR", "ICP", "CKP", "CHK", "CCP", "BCF", "EPP" };
		private string[] _moneyTransfersKeyCodes = new[] { "30" };
		private string[] _moneyTransfersMnemonicCodes = new[] { "CYC", "ETF", "ETT", "PYC", "WTF", "WTT", "WFT", "DDP", "PDO" };
		private string[] _corporateActionSubcategories = new[] { "DS", "LQ", "MR", "NC", "OA", "RD", "RS", "TD" };
		private ObservableCollection<History> _filteredHistoryList;
		private string _dateFormat = "MM/dd/yyyy";
		private string _dateRangeErrMSG = "Adjust timeframe for 12 months within the past 30 months";
		private string _invalidDateErrMSG = "Enter a date using mm/dd/yyyy format";
		private ICommand _launchBrowserWithArgsCommand;
		private ICommand _clearFilters;
		private DateTime? _customFromDate;
		private DateTime? _customToDate;
		private History _selectedHistoryItemFromGrid;
		private bool _isBusy;
		private bool _isRequestCompleted;
		private ViewAction _needViewAction;
		private IAccountService _accountService;
		private bool _showJournalingTransactions;
		private bool _showSettlementInCoreAccounts;
		private bool _isRowSelected = false, _showDataError, _hasError;
		private HistorySettingsPreference _historySettingsPreference;
		private string _symbol;
		private string _selectedTransactionFilter;
		private string _displayErrMsg;
		private ReadOnlyObservableCollection<AccountGroup> _accountGroups;
		private HistoryMenuItems _historyDateFilters;
		private Dictionary<string, HistoryResponse> _histResponseList;
		private ICommand _exportCommand;
		private ICommand _addColumnCommand;
		private ICommand _removeColumnCommand;
		private string _selectedColumnName;
		private bool _isHeaderSelected;
		private ICommand _customDateRangeFilterCommand;
		private ICommand _loadColumnsCommand;
		private ICommand _savePreferencesCommand;
		private ICommand _historySortingCommand;
		private bool _isCustomDateFilter;
		private bool _isResizedTo2RowFilterBarState;
		private bool _isDocked;
		private bool _isExportLoaded, _isLoaded;
		private bool _isPerformanceLogEnabled;
		private CustomLog _customLog;
		#endregion

		#region UI Events
		private static readonly PropertyChangedEventArgs LoadColumnsCommandChangedEventArgs =
			new PropertyChangedEventArgs("LoadColumnsCommand");
		private static readonly PropertyChangedEventArgs SavePreferencesCommandChangedEventArgs =
			new PropertyChangedEventArgs("SavePreferencesCommand");
		private static readonly PropertyChangedEventArgs HistorySortingCommandChangedEventArgs =
			new PropertyChangedEventArgs("HistorySortingCommand");
		private static readonly PropertyChangedEventArgs Is2RowFilterBarNeededChangedEventArgs =
			new PropertyChangedEventArgs("Is2RowFilterBarNeeded");
		private static readonly PropertyChangedEventArgs CustomDateRangeFilterCommandChangedEventArgs =
			new PropertyChangedEventArgs("CustomDateRangeFilterCommand");
		private static readonly PropertyChangedEventArgs HistoryDateFiltersChangedEventArg =
			new PropertyChangedEventArgs("HistoryDateFilters");
		private static readonly PropertyChangedEventArgs SelectedTransactionFilterChangedEventArg =
			new PropertyChangedEventArgs("SelectedTransactionFilter");
		#endregion

		#region Constructor/Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="HistoryViewModel"/> class.
		/// </summary>
		/// <param name="contextViewModel">The context view model.</param>
		/// <param name="sessionModelData">The session model data.</param>
		[ImportingConstructor]
		public HistoryViewModel(IContextViewModel contextViewModel, Lazy<SessionModel> sessionModelData, IHistoryPreferences historyPreferences, IAccountService accountService)
		{
			// Errors are raised by the explicit SetError calls in the date setters rather than by
			// automatic validation.
			IsReuseable = true;
			UseExplicitValidation = true;

			_accountService = accountService;
			_historyPreferences = historyPreferences;
			InitializePreference();
			AddColumnNameList = new ObservableCollection<IHistoryColumnInfo>();

			ContextViewModel = contextViewModel;
			SessionModelData = sessionModelData;
			ToolLayoutProperties = new ToolProperties();

			// Default range is the last 30 days up to today by server time, matching the initial
			// date menu.
			FromDate = CurrentDate.AddDays(-30).Date;
			ToDate = CurrentDate.Date;
		   
			// Custom pickers start at today, so a first validation sees a one-day range.
			_customFromDate = CurrentDate;
			_customToDate = CurrentDate;
			SetBlackoutDates();

			_filteredHistoryList = new ObservableCollection<History>();
			_histResponseList = new Dictionary<string, HistoryResponse>();
			
			#region Filtering
			// The menu is built before its handler is attached. Creating it therefore does not
			// trigger a history request before any account is selected.
			HistoryDateFilters =  new HistoryMenuItems(CurrentDate);
			HistoryDateFilters.DateFilterChanged += OnHistoryDateFiltersChanged;
				
			PopulateTransactionFilters();
			// Set once here, while LocalContext is not yet assigned, so no analytics event is
			// sent. The filter pass runs over an empty response list.
			SelectedTransactionFilter = AllActivityText;
			#endregion

			_customLog = new CustomLog(TraceMasks.History);
		}
		#endregion "Constructor/Destructor"

		#region Properties

		public HistoryMenuItems HistoryDateFilters
		{
			get
			{
				return _historyDateFilters;
			}
			private set
			{
				if ( _historyDateFilters != value )
				{
					_historyDateFilters = value;
					RaisePropertyChanged(HistoryDateFiltersChangedEventArg);
				}
			}
		}
	/// <summary>
		/// Gets or sets the selected history item from grid.
		/// </summary>
		/// <value>
		/// The selected history item from grid.
		/// </value>
		public History SelectedHistoryItemFromGrid
		{
			get
			{
				return _selectedHistoryItemFromGrid;
			}
			set
			{
				_selectedHistoryItemFromGrid = value;
				// Each selection pushes the row's details into the shared context for other tools.
				BuildContext(_selectedHistoryItemFromGrid);
			}
		}

		/// <summary>
		/// Gets or sets the session model data.
		/// </summary>
		/// <value>The session model data.</value>
		[Import]
		public Lazy<SessionModel> SessionModelData { get; set; }

		/// <summary>
		/// Gets or sets the history service.
		/// </summary>
		/// <value>
		/// The history service.
		/// </value>
		[Import]
		public IHistoryService HistoryService { get; set; }

		/// <summary>
		/// Gets or sets the context view model.
		/// </summary>
		/// <value>The context view model.</value>
		public IContextViewModel ContextViewModel
		{
			get
			{
				return _contextViewModel;
			}
			set
			{
				if (_contextViewModel != value)
				{
					_contextViewModel = value;
					RaisePropertyChanged("ContextViewModel");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is request completed.
		/// </summary>
		/// <value><c>true</c> if this instance is request completed; otherwise, <c>false</c>.</value>
		public bool IsRequestCompleted 
		{
			get 
			{
				return _isRequestCompleted;
			}

			set 
			{
				if (_isRequestCompleted != value)
				{
					_isRequestCompleted = value; 
					RaisePropertyChanged("IsRequestCompleted");

					// Logged only on the change to true, with the total row count across all
					// accounts.
					if (value && _isPerformanceLogEnabled)
					{
						_customLog.MethodInfo = MethodBase.GetCurrentMethod();
						_customLog.Message = string.Format("Main request completed / RecordCount:{0} / From: {1} - To: {2}", GetHistoryRecordCount(), FromDate.ToShortDateString(), ToDate.ToShortDateString());
						Logger.Trace(_customLog);
					}
				}
			}
		}

		/// <summary>
		/// Get the count of history records queried 
		/// </summary>
		/// <returns>Number of history records returned from HistoryService</returns>
		private int GetHistoryRecordCount()
		{
			int count = 0;
			// Counts raw rows from both the historical and the intraday parts, before any filter
			// is applied.
			foreach (HistoryResponse response in _histResponseList.Values)
			{
				if (response.HistoricalData != null)
				{
					count += response.HistoricalData.Items.Count;
				}
				if (response.IntradayData != null)
				{
					count += response.IntradayData.Items.Count;
				}
			}

			return count;
		}
		/// <summary>
		/// Gets or sets a value indicating whether the history list row is selected  or not 
		/// </summary>
		/// <value><c>true</c> if this instance is row selected; otherwise, <c>false</c>.</value>
		public bool IsHistoryListRowSelected 
		{
			get 
			{
				return _isRowSelected;
			}

			set 
			{
				_isRowSelected = value;
				RaisePropertyChanged("IsHistoryListRowSelected");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show data error].
		/// </summary>
		/// <value><c>true</c> if [show data error]; otherwise, <c>false</c>.</value>
		public bool ShowDataError
		{
			get
			{
				return _showDataError;
			}

			set
			{
				if (_showDataError != value)
				{
					
					_showDataError = value;
					RaisePropertyChanged("ShowDataError");
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }
		
		/// <summary>
		/// Gets or sets to custom date
		/// </summary>
		/// <value>To date that is set by user.</value>
		public DateTime? CustomToDate
		{
			get
			{
				return _customToDate;
			}

			set
			{
				if (_customToDate != value)
				{
					_customToDate = value;
					if (!value.HasValue)
					{
						SetError("CustomToDate", _invalidDateErrMSG);
						RaisePropertyChanged("CustomToDate");
					}
					else
					{
						if (CustomFromDate.HasValue)
						{
							ValidateDateRange();
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the custom from date
		/// </summary>
		/// <value>From date that is set by user.</value>
		public DateTime? CustomFromDate
		{
			get
			{
				return _customFromDate;
			}

			set
			{
				if (_customFromDate != value)
				{
					_customFromDate = value;
					
					if (!value.HasValue)
					{
						SetError("CustomFromDate", _invalidDateErrMSG);
						RaisePropertyChanged("CustomFromDate");
					}
					else
					{
						if (CustomToDate.HasValue)
						{
							ValidateDateRange();
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or Sets from date
		/// </summary>
		/// <value> From Date </value>
		public DateTime FromDate { get; set; }

		/// <summary>
		/// Gets or Sets to date
		/// </summary>
		/// <value> To Date </value>
		public DateTime ToDate { get; set; }
		
		/// <summary>
		/// Gets or sets the symbol.
		/// </summary>
		/// <value>The symbol.</value>
		public string Symbol 
		{
			get 
			{
				return _symbol;
			}
			set 
			{
				if (_symbol != value)
				{
					_symbol = value;
					SetOmniture("Symbol Filter", OmnitureSource.Symbol, OmnitureEvent.ClickOf);
					RaisePropertyChanged("Symbol");
					ApplyHistoryFilters();
				}
			}
		}
				
		/// <summary>
		/// Gets or sets the selected transaction filter.
		/// </summary>
		/// <value>
		/// The selected transaction filter.
		/// </value>
		public string SelectedTransactionFilter
		{
			get
			{
				return _selectedTransactionFilter;
			}

			set
			{
				if (_selectedTransactionFilter != value)
				{
					_selectedTransactionFilter = value;
					if (LocalContext != null)
					{
						SetOmniture(value, OmnitureSource.Filter, OmnitureEvent.ClickOf);
					}
						
					RaisePropertyChanged(SelectedTransactionFilterChangedEventArg);

					if (_isPerformanceLogEnabled)
					{
						_customLog.MethodInfo = MethodBase.GetCurrentMethod();
						_customLog.Message = string.Format("Filtering for {0} initiated", value);
						Logger.Trace(_customLog);
					}
					ApplyHistoryFilters();
						
					if (_isPerformanceLogEnabled)
					{
						_customLog.MethodInfo = MethodBase.GetCurrentMethod();
						_customLog.Message = string.Format("Filtering for {0} completed", value);
						Logger.Trace(_customLog);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show journaling transactions].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show journaling transactions]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowJournalingTransactions
		{
			get 
			{ 
				return _showJournalingTransactions; 
			}

			private set 
			{
				if (_showJournalingTransactions != value)
				{
					_showJournalingTransactions = value;
					// Journaling visibility only refilters the loaded data. The settlement flag
					// below needs a new request instead.
					ApplyHistoryFilters();
				}
			}
		}
		
		/// <summary>
		/// Gets the history list.
		/// </summary>
		/// <value>The history list.</value>
		public ObservableCollection<History> HistoryList 
		{ 
			get 
			{ 
				return _filteredHistoryList; 
			} 
		}

		/// <summary>
		/// Gets the transaction filters.
		/// </summary>
		/// <value>The transaction filters.</value>
		public List<string> TransactionFilters { get; private set; }
		
		/// <summary>
		/// Gets the name of the tools in use.
		/// </summary>
		/// <value>The name of the tools in use.</value>
		public string ToolsInUseName 
		{
			get { return HistoryText; }
		}

		/// <summary>
		/// Gets the select history list item.
		/// </summary>
		/// <value>The select history list item.</value>
		public ICommand SelectHistoryListItem
		{
			get 
			{ 
				return new RelayCommand<History>(history => 
				{
					BuildContext(history);
				});
			}
		}
		
		/// <summary>
		/// Gets or sets the display error MSG.
		/// </summary>
		/// <value>The display error MSG.</value>
		public string DisplayErrorMsg
		{
			get
			{
				return _displayErrMsg;	
			}

			set
			{
				_displayErrMsg = value;
				// A null or empty value hides the error panel. Any other text shows it.
				if (!string.IsNullOrEmpty(_displayErrMsg))
				{
					ShowDataError = true;
					RaisePropertyChanged("DisplayErrorMsg");
				}
				else
				{
					ShowDataError = false;
				}
			}
		}
		/// <summary>
		/// Gets the server time
		/// </summary>
		/// <value>The current date.</value>
		public DateTime  CurrentDate
		{
			get
			{
				return SessionModelData.Value.DratefenTime.Value;
			}
		}

		/// <summary>
		/// Gets or sets the add column name list.
		/// </summary>
		/// <value>
		/// The add column name list.
		/// </value>
		public ObservableCollection<IHistoryColumnInfo> AddColumnNameList { get; set; }

		/// <summary>
		/// Gets or sets the name of the selected column.
		/// </summary>
		/// <value>
		/// The name of the selected column.
		/// </value>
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
		/// Gets a value indicating whether this instance can show add menu item.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance can show add menu item; otherwise, <c>false</c>.
		/// </value>
		public bool CanShowAddMenuItem
		{
			get
			{
				return IsHeaderSelected && AddColumnNameList.Count > 0;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance can show remove menu item.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance can show remove menu item; otherwise, <c>false</c>.
		/// </value>
		public bool CanShowRemoveMenuItem 
		{
			get 
			{
				// Date and Description columns can never be removed.
				return IsHeaderSelected &&
					!(SelectedColumnName == HistoryConstants.Date ||  SelectedColumnName == HistoryConstants.Description);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is header selected.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is header selected; otherwise, <c>false</c>.
		/// </value>
		public bool IsHeaderSelected 
		{
			get  
			{
				return _isHeaderSelected;
			}
			set
			{
				_isHeaderSelected = value;
				// The add list is filled lazily, on the first header selection while it is empty.
				// Later changes come from the column preference handler.
				if (_isHeaderSelected && AddColumnNameList.Count == 0)
				{
					SetAddColumnList();
				}
				RaisePropertyChanged("AddColumnNameList");
				RaisePropertyChanged("IsHeaderSelected");
				RaisePropertyChanged("CanShowAddMenuItem");
				RaisePropertyChanged("CanShowRemoveMenuItem");
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is custom date filter.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is custom date filter; otherwise, <c>false</c>.
		/// </value>
		public bool IsCustomDateFilter 
		{
			get 
			{
				return _isCustomDateFilter; 
			}
			set 
			{
				if (_isCustomDateFilter != value)
				{
					_isCustomDateFilter = value;
				}

				// Leaving custom mode always resets both pickers to today, even when the flag was
				// already false.
				if (!value)
				{
					CustomFromDate = CurrentDate.Date;
					CustomToDate = CurrentDate.Date;
				}
			}
		}

		/// <summary>
		/// Gets or sets the black out dates.
		/// </summary>
		/// <value>
		/// The black out dates.
		/// </value>
		public CalendarBlackoutDatesCollection BlackoutDates { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is docked.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is docked; otherwise, <c>false</c>.
		/// </value>
		public bool IsDocked
		{
			get
			{
				return _isDocked;
			}

			private set
			{
				if (_isDocked != value)
				{
					_isDocked = value;

					// Is2RowFilterBarNeeded is also determined by the resize state
					if (_isDocked)
					{
						RaisePropertyChanged(Is2RowFilterBarNeededChangedEventArgs);
					}
					else
					{
						// When undocked, the layout follows the tool width. A width under 480
						// pixels needs the two-row filter bar.
						IsResizedTo2RowFilterBarState = ToolLayoutProperties.ToolSize.Width < MinToolWidthForSingleRowFilterBar;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the <see cref="HistoryView"/> has been resized
		/// such that the two row filter bar is needed.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is resized to2 row filter bar state; otherwise, <c>false</c>.
		/// </value>
		public bool IsResizedTo2RowFilterBarState
		{
			get
			{
				return _isResizedTo2RowFilterBarState;
			}
			
			private set
			{
				if (_isResizedTo2RowFilterBarState != value)
				{
					_isResizedTo2RowFilterBarState = value;

					// Is2RowFilterBarNeeded is also determined by the docking state
					RaisePropertyChanged(Is2RowFilterBarNeededChangedEventArgs);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is 2 row filter bar needed.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is 2 row filter bar needed; otherwise, <c>false</c>.
		/// </value>
		public bool Is2RowFilterBarNeeded
		{
			get
			{
				return IsDocked || IsResizedTo2RowFilterBarState;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is export loaded.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is export loaded; otherwise, <c>false</c>.
		/// </value>
		public bool IsExportLoaded
		{
			get
			{	
				return _isExportLoaded;
			}
			set
			{
				if (_isExportLoaded != value)
				{
					_isExportLoaded = value;
					RaisePropertyChanged("IsRequestCompleted");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is loaded.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is loaded; otherwise, <c>false</c>.
		/// </value>
		public bool IsLoaded
		{
			get
			{
				return _isLoaded;
			}
			set
			{
				if (_isLoaded != value)
				{
					_isLoaded = value;
					RaisePropertyChanged(Is2RowFilterBarNeededChangedEventArgs);
				}
			}
		}
		#endregion

		#region Commands
		/// <summary>
		/// Gets the launch browser.
		/// </summary>
		/// <value>The launch browser.</value>
		[Import(typeof(IOpenBrowserCommand))]
		public ICommand LaunchBrowser { get; set; }

		/// <summary>
		/// Gets the launch browser with args.
		/// </summary>
		/// <value>The launch browser with args.</value>
		public ICommand LaunchBrowserWithArgs 
		{
			get
			{
				return _launchBrowserWithArgsCommand ?? (_launchBrowserWithArgsCommand = new RelayCommand<string>(configName =>
				{
					Context context = new Context();
					context["endpoint"] = configName;
					LaunchBrowser.Execute(context);

					SetOmniture("Statements", OmnitureSource.Statement, OmnitureEvent.LinkOf);
				}));
			}
		}

		/// <summary>
		/// Gets the export command.
		/// </summary>
		/// <value>The export command.</value>
		public ICommand ExportCommand 
		{ 
			get 
			{
				// Export only signals the view through NeedViewAction. The view carries out the
				// action.
				return _exportCommand ?? (_exportCommand = new RelayCommand<ViewAction>((action) =>
				{
					NeedViewAction = action;
				})); 
			} 
		}
		
		/// <summary>
		/// Gets the clear filters.
		/// </summary>
		/// <value>The clear filters.</value>
		public ICommand ClearFilters
		{
			get
			{
				return _clearFilters ?? (_clearFilters = new RelayCommand<string>((viewName) =>
				{
					// The date menu is reset here. The filter and symbol setters each reapply the
					// filters themselves.
					HistoryDateFilters.ResetDateFilter();
					SelectedTransactionFilter = AllActivityText;
					Symbol = string.Empty;
				}));
			}
		}

		/// <summary>
		/// Gets the account groups.
		/// </summary>
		private void GetAccountGroups()
		{
			if(_accountService != null)
			{
				new Request<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>>(null, accountsResponse =>
				{
					if (accountsResponse.Result.Status != ResponseStatusCode.Failure)
					{
						_accountGroups = accountsResponse.Result.Response;
						LoadSelectedAccountGroup();
					}
				}).Invoke(_accountService);
			}
		}

		/// <summary>
		/// Sets up parameters for omniture logging (to be used as parameters in message parameter)
		/// </summary>
		/// <param name="description">The description of the action taken</param>
		/// <param name="omnituresource">The source of the action taken</param>
		/// <param name="omnitureevent">The event of the action taken.</param>
		private void SetOmniture(string description, OmnitureSource omnituresource, OmnitureEvent omnitureevent)
		{
			OmnitureSubject omnitureSubject = new OmnitureSubject() { SourceViewname = HistoryViewText, Event = omnitureevent, Source = omnituresource, TargetAction = description};
			MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);
		}

		/// <summary>
		/// Called when context view model has been changed to get the list of accounts.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnContextViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case HistoryConstants.PropertyNameAccounts:
					// An account group id in the context takes precedence over a single account
					// number.
					if (LocalContext[0][HistoryConstants.PropertyNameAccountGroupId] != null)
					{
						LoadSelectedAccountGroup();
					}
					else
					{
						LoadSelectedAccountNumbers();
					}
					break;
			}
		}
		#endregion "Commands"

		#region Private Functions
		/// <summary>
		/// Populates the transaction filters.
		/// </summary>
		private void PopulateTransactionFilters()
		{
			if (TransactionFilters == null)
			{
				TransactionFilters = new List<string>();
				TransactionFilters.Add(AllActivityText);
				TransactionFilters.Add(BuysText);
				TransactionFilters.Add(SellsText);
				TransactionFilters.Add(AllBuysSellsText);
				TransactionFilters.Add(DividendsAndInterestText);
				TransactionFilters.Add(ChecksReceivedText);
				TransactionFilters.Add(MoneyTransfersText);
				TransactionFilters.Add(CorporateActionText);
				TransactionFilters.Add(BillPayText);
				TransactionFilters.Add(CurrencyExchangeText);
			}
		}

		/// <summary>
		/// Builds the context.
		/// </summary>
		/// <param name="item">The history item.</param>
		private void BuildContext(History item)
		{
			if (item != null)
			{
				// The shared context is cleared before the row's fields are written.
				ContextViewModel.ClearContext();

				Context context = ContextViewModel.BaseContext;

				context["ContractName"] = LocalContext[0]["ContractName"];

				History hist = item;

				context.Symbol = hist.DisplaySymbol;
				context.AccountNumber = hist.AccountNumber;
				context["IsETF"] = hist.IsETF;
				
				//Mark Missing Security Type

				if(!string.IsNullOrWhiteSpace(hist.DisplaySymbol) && hist.SecurityType != SecurityType.Unknown)
				{
					context["SecurityType"] = hist.SecurityType;
				}
				else
				{
					context["SecurityType"] = SecurityType.Unknown;
				}

				context["MLOExpiration"] = hist.OptionExpirationDate;
				context["MLOStrike"] = hist.OptionStrikePrice;
				context["CallPut"] = hist.OptionType;

				// CUSIP is set only for municipal bonds and treasuries and is removed for every
				// other type.
				if (hist.SecurityType == SecurityType.MunicipalBond || hist.SecurityType == SecurityType.Treasury)
				{
					context["CUSIP"] = hist.Cusip;
				}
				else
				{
					if (context.ContainsKey("CUSIP"))
					{
						context.Remove("CUSIP");
					}
				}
			}
		}

		/// <summary>
		/// Called when history date filters changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.HistoryMenuChangedEventArgs"/> instance containing the event data.</param>
		private void OnHistoryDateFiltersChanged(object sender, HistoryMenuChangedEventArgs e)
		{
			// Choosing any preset range leaves custom mode. That also resets the custom pickers to
			// today before the new request.
			IsCustomDateFilter = false;
			FromDate = e.StartDate.Date;
			ToDate = e.EndDate.Date;
			GetHistoryDetails();
		}

		/// <summary>
		/// Loads the selected account numbers.
		/// </summary>

		private void LoadSelectedAccountNumbers()
		{

			List<Account> selectedAccountList = new List<Account>();
			if (ContextViewModel.Accounts != null)
			{
				if (LocalContext[0].AccountNumber != null)
				{
					var account = ContextViewModel.Accounts.Where(candidate => candidate.Number.Equals(LocalContext[0].AccountNumber)).FirstOrDefault<Account>();
					selectedAccountList.Add(account);
					Name = account.Name;					
				}
				else if (ContextViewModel.Accounts != null)
				{
					foreach (Account account in ContextViewModel.Accounts)
					{
						// Only account types "0" and "6" that are not hidden are included.
						// Accounts with no indicators are skipped.
						if (account.AccountType == "0" || account.AccountType == "6")
						{
							if ((account.Indicators != null) && (!account.Indicators.IsHidden))
							{
								selectedAccountList.Add(account);
							}
						}
					}
					Name = "All Accounts";						
				}	
			}

		   // An empty result leaves the previous selection in place and sends no request.
		   if(selectedAccountList.Count > 0)
			{
				SelectedAccount = selectedAccountList;
			}
		}
		
		private void LoadSelectedAccountGroup()
		{
			List<Account> selectedAccountList = new List<Account>();
			if (ContextViewModel.Accounts != null && LocalContext[0][HistoryConstants.PropertyNameAccountGroupId] != null && _accountGroups != null)
			{
				AccountGroup accountGroup = _accountGroups.Where(group => group.GroupId.Equals(LocalContext[0][HistoryConstants.PropertyNameAccountGroupId])).FirstOrDefault<AccountGroup>();
				if (accountGroup != null && accountGroup.AccountNumbers != null && accountGroup.AccountNumbers.Count > 0)
				{
					foreach (string accountNumber in accountGroup.AccountNumbers)
					{
						Account account = ContextViewModel.Accounts.Where(candidate => candidate.Number.Equals(accountNumber)).FirstOrDefault<Account>();
						// Uses the same eligibility rules as the all-accounts path.
						if (account.AccountType == "0" || account.AccountType == "6")
						{
							if ((account.Indicators != null) && (!account.Indicators.IsHidden))
							{
								selectedAccountList.Add(account);
							}
						}
					}
				}
			}

			if (selectedAccountList.Count > 0)
			{
				SelectedAccount = selectedAccountList;
			}
		}

		/// <summary>
		/// Gets the history details.
		/// </summary>
		private void GetHistoryDetails(string accNumber = null, bool intradayOnly = false)
		{
			// With an account number, only that account's intraday handlers are detached and the
			// dictionary is kept, so its historical data stays. Without one, every handler is
			// detached and all responses are dropped before the new requests go out.
			UnsubscribeFromEvents(accNumber);
			// Resetting this lets a failure in the new load raise its error popup again. Within
			// one load, only the first HasError shows a dialog.
			_hasError = false;

			if (_isPerformanceLogEnabled)
			{
				_customLog.MethodInfo = MethodBase.GetCurrentMethod();
				_customLog.Message = string.Format("Main request initiated / From: {0} - To: {1}", FromDate.ToShortDateString(), ToDate.ToShortDateString());
				Logger.Trace(_customLog);
			}
			
			if (intradayOnly)
			{
				// An intraday refresh asks for the current server day only, for one account, and
				// leaves IsBusy unchanged so the grid keeps its rows.
				HistoryRequest historyRequest = new HistoryRequest()
				{
					FromDate = SessionModelData.Value.DratefenTime.Value,
					ToDate = SessionModelData.Value.DratefenTime.Value,
					AccountNumber = accNumber,
					ShowSettlementInCoreAccounts = _showSettlementInCoreAccounts
				};

				new Request<HistoryRequest, ResponseWrapper<HistoryResponse>>(historyRequest, OnHistoryRequestCompleted).Invoke(HistoryService);
			}
			else
			{
				IsBusy = true;

				// Sends one request per selected account. Each reply is stored under its account
				// number, and ApplyHistoryFilters compares the number stored with the number
				// selected.
				foreach (Account account in _selectedAccount)
				{
					HistoryRequest historyRequest = new HistoryRequest()
					{
						FromDate = FromDate,
						ToDate = ToDate,
						AccountNumber = account.Number,
						AccountName = account.Name,
						ShowSettlementInCoreAccounts = _showSettlementInCoreAccounts
					};
					new Request<HistoryRequest, ResponseWrapper<HistoryResponse>>(historyRequest, OnHistoryRequestCompleted).Invoke(HistoryService);
				}
			}
		}
		
		/// <summary>
		/// Applies the history filters.
		/// </summary>
		private void ApplyHistoryFilters()
		{
			IsBusy = true; // Since by the intial point IsBusy is futher down the list with IsRequestCompleted, then the NoRecords msg will be shown when there are no records initially. So setting IsBusy to true at this point. 
			bool isCompleted = true;

			// Rebuilds the whole filtered list from every stored response. Each row that passes
			// clears IsBusy, so the grid stops showing busy as soon as the first match appears,
			// even while other accounts are still loading.
			lock (_histResponseList)
			{
				_filteredHistoryList.Clear();
				foreach (HistoryResponse response in _histResponseList.Values)
				{
					if (response.HistoricalData != null)
					{
						foreach (History hist in response.HistoricalData.Items)
						{
							if (CanApplyFilter(hist))
							{
								_filteredHistoryList.Add(hist);
								IsBusy = false;
							}
						}
					}

					if (response.IntradayData != null)
					{
						foreach (History hist in response.IntradayData.Items)
						{
							if (CanApplyFilter(hist))
							{
								_filteredHistoryList.Add(hist);
								IsBusy = false;
							}
						}
					}

					// A response counts as unfinished if either of its cache items exists and is
					// not Completed. A missing (null) part does not hold completion back.
					if ((response.HistoricalData != null && response.HistoricalData.ItemStatus != HistoryCacheItemStatus.Completed)
						|| (response.IntradayData != null && response.IntradayData.ItemStatus != HistoryCacheItemStatus.Completed))
					{
						isCompleted = false;
					}
				}
			}

			// Completion needs one stored response per selected account and every historical and
			// intraday cache item in the Completed state. Until then the grid may show rows while
			// IsRequestCompleted stays false.
			if (isCompleted && SelectedAccount != null && _histResponseList.Count == SelectedAccount.Count)
			{
				IsRequestCompleted = true;
				IsBusy = false;
			}
		}

		/// <summary>
		/// Determines whether the history item passes the current filters.
		/// </summary>
		/// <param name="history">The history item.</param>
		/// <returns>
		/// 	<c>true</c> if the item passes the filters; otherwise, <c>false</c>.
		/// </returns>
		private bool CanApplyFilter(History history)
		{
			bool isValid = true;
  
		   // Checks run in order, and the first failing rule decides. Journaling rows are hidden
		   // unless the preference allows them. Then come the account, symbol and date checks. The
		   // transaction type is tested last, and only when a filter other than All Activity is
		   // chosen.
		   if (!_showJournalingTransactions && history.IsJournalingTransaction)
            {
                isValid = false;
            }
			else if (!(this.SelectedAccount.Any(account => account.Number == history.AccountNumber)))
			{
				isValid = false;
			}
			else if (!string.IsNullOrEmpty(this.Symbol) && (history.DisplaySymbol == null || 
					!history.DisplaySymbol.Equals(this.Symbol, StringComparison.CurrentCultureIgnoreCase)))
			{
				isValid = false;
			}
			else if (history.TradeDate != null && (history.TradeDate.Value.Date < this.FromDate.Date || history.TradeDate.Value.Date > this.ToDate.Date))
			{
				isValid = false;
			}
			// Check for transaction type
			else if(!string.IsNullOrEmpty(SelectedTransactionFilter) && !SelectedTransactionFilter.Equals(AllActivityText))
			{
				isValid = ValidateTransactionType(history);	
			}
			
			return isValid;
		}

		/// <summary>
		/// Validates the type of the transaction.
		/// </summary>
		/// <param name="history">The history.</param>
		/// <returns></returns>
		private bool ValidateTransactionType(History history)
		{
			bool isValid = true;
            switch (SelectedTransactionFilter)
			{
				// Buys 
				case BuysText:
					// A buy must have category ST, subcategory BY and a blank key code. Any key
					// code excludes the row.
					if (!(history.Category.Equals("ST") 
						&& history.SubCategory.Equals("BY") 
						&& string.IsNullOrWhiteSpace(history.KeyCode))) 
					{
						isValid = false;
					}
					break;

				// 'Sells'
				case SellsText:
						if (!(string.IsNullOrWhiteSpace(history.KeyCode) 
							&& history.Category.Equals("ST") 
							&& history.SubCategory.Equals("SL")
							&& string.IsNullOrWhiteSpace(history.KeyCode)))
						{
							isValid = false;
						}
						break;

				// 'All Buys and Sells'
				case AllBuysSellsText:
						if ((!(history.Category.Equals("ST") 
						   && (history.SubCategory.Equals("BY") || history.SubCategory.Equals("SL")) 
						   && string.IsNullOrWhiteSpace(history.KeyCode))))
						{
							isValid = false;
						}
						break; 

				// 'Dividends and Interest'
				case DividendsAndInterestText:
						// Both the key code and the mnemonic must be in their lists. For example,
						// key code 10 with mnemonic DIV passes, but key code 10 with mnemonic CHK
						// does not.
						if (!(_dividendsAndInterestKeyCodes.Contains(history.KeyCode) 
							&& _dividendsAndInterestMnemonicCodes.Contains(history.MnemonicCode)))
						{
							isValid = false;
						}
						break;

				// 'Checks Received/Paid'
				case ChecksReceivedText:
						if (!(_checksReceivedKeyCodes.Contains(history.KeyCode) 
							&& _checksReceivedMnemonicCodes.Contains(history.MnemonicCode)))
						{
							isValid = false;
						}
						break;

				// 'Money Transfers'
				case MoneyTransfersText:
						if (!(_moneyTransfersKeyCodes.Contains(history.KeyCode) 
							&& _moneyTransfersMnemonicCodes.Contains(history.MnemonicCode)))
						{
							isValid = false;
						}
						break; 

				// 'Corporate Actions'
				case CorporateActionText:
						// Corporate actions match on subcategory alone, with no key code or
						// mnemonic check.
						if (!_corporateActionSubcategories.Contains(history.SubCategory)) 
						{
							isValid = false;
						}
						break; 

				// 'Bill Pay'
				case BillPayText:
						if (!(history.SubCategory.Equals("BP")))
						{
							isValid = false;
						}
						break; 

				// 'Currency Exchanges'
				case CurrencyExchangeText:
						// A null asset category never matches the currency exchange filter.
						if (history.AssetCategory == null || !history.AssetCategory.Equals("11"))
						{
							isValid = false;
						}
						break; 
			}
			return isValid;
		}

		/// <summary>
		/// Called when [history button click completed].
		/// </summary>
		/// <param name="result">The result.</param>
		private void OnHistoryRequestCompleted(Response<HistoryRequest, ResponseWrapper<HistoryResponse>> result)
		{
			if (result.Result.Response != null && result.Result.Status == ResponseStatusCode.Success)
			{
				HistoryResponse historyResponse = result.Result.Response;

				if (historyResponse.HistoricalData != null)
				{
					historyResponse.HistoricalData.Items.CollectionChanged += OnHistoricalCollectionChanged;
					historyResponse.HistoricalData.PropertyChanged += OnHistoryResponsePropertyChanged;
				}

				if (historyResponse.IntradayData != null)
				{
					historyResponse.IntradayData.Items.CollectionChanged += OnIntraDayCollectionChanged;
					historyResponse.IntradayData.PropertyChanged += OnHistoryResponsePropertyChanged;
				}

				// Only the first response stored for an account number is kept in the dictionary.
				// A later reply for the same number still gets the handlers and the reapplied
				// filter.
				if (!_histResponseList.ContainsKey(result.Params.AccountNumber))
				{
					_histResponseList.Add(result.Params.AccountNumber, historyResponse);
				}

				ApplyHistoryFilters();
			}
			else
			{
				// The error text falls back to the warning text when the error message is null or
				// empty.
				string errMsg = !string.IsNullOrEmpty(result.Result.ErrorMessage) ? 
					result.Result.ErrorMessage : result.Result.WarningMessage;
				DisplayErrorMessagePopup(errMsg);
			}
		}

		/// <summary>
		/// Called when [history response property changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnHistoryResponsePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ItemStatus")
			{
				HistoryCacheItem cacheItem = sender as HistoryCacheItem;
				if (cacheItem != null)
				{
					switch (cacheItem.ItemStatus)
					{
						case HistoryCacheItemStatus.Completed:
							// Recomputed on every Completed notice, because each account's
							// historical and intraday items finish on their own. IsBusy is cleared
							// only once all of them are done.
							IsRequestCompleted = _histResponseList.Count == SelectedAccount.Count && !_histResponseList.Values.Any(response =>
								(response.HistoricalData != null && response.HistoricalData.ItemStatus != HistoryCacheItemStatus.Completed) ||
								(response.IntradayData != null && response.IntradayData.ItemStatus != HistoryCacheItemStatus.Completed));
							
							if (IsRequestCompleted)
							{
								IsBusy = false;
							}
							break;

						case HistoryCacheItemStatus.HasError:
							// Shows the popup once per load. It also detaches every handler and
							// clears the stored responses, so no further updates arrive until the
							// next GetHistoryDetails.
							if (!_hasError)
							{
								UnsubscribeFromEvents();
								IsBusy = false;
								_hasError = true;
								DisplayErrorMessagePopup(cacheItem.ErrorMsg);
							}
							break;

						case HistoryCacheItemStatus.Dirty:
							if (SessionModelData.Value.DratefenTime >= FromDate.Date || SessionModelData.Value.DratefenTime <= ToDate.Date)
							{
								// Finds the account whose intraday item went dirty. Only that
								// account is requested again, in intraday-only mode. A dirty
								// historical item matches no key and is ignored.
								var accNumber = _histResponseList.Where(kvp => kvp.Value.IntradayData != null 
									&& kvp.Value.IntradayData.Equals(cacheItem)).Select(kvp => kvp.Key).SingleOrDefault();
								if (!string.IsNullOrEmpty(accNumber))
								{
									GetHistoryDetails(accNumber, true);
								}
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Displays the error message popup.
		/// </summary>
		/// <param name="errMsg">The error MSG.</param>
		private void DisplayErrorMessagePopup(string errMsg)
		{
			// The inline message is set only while the grid is empty, so rows already loaded are
			// not hidden behind it. The modal dialog is shown in both cases and blocks until it is
			// dismissed.
			if (_filteredHistoryList.Count == 0)
			{
				DisplayErrorMsg = errMsg;
			}
			else
			{
				DisplayErrorMsg = string.Empty;
			}
			
			ATMessageWindow messageWindow;
			messageWindow = new ATMessageWindow(HistoryText, errMsg, MessageButtonType.Ok, MessageIconType.Information);
			messageWindow.ShowDialog();
		}

		/// <summary>
		/// detaches event handlers.
		/// </summary>
		private void UnsubscribeFromEvents(string accNumber = null)
		{
			if (_histResponseList.Count > 0)
			{
				if (!string.IsNullOrEmpty(accNumber))
				{
					HistoryResponse response;
					if (_histResponseList.TryGetValue(accNumber, out response))
					{
						if (response.IntradayData != null)
						{
							response.IntradayData.Items.CollectionChanged -= OnIntraDayCollectionChanged;
							response.IntradayData.PropertyChanged -= OnHistoryResponsePropertyChanged;
						}
					}
				}
				else
				{
					foreach (HistoryResponse response in _histResponseList.Values)
					{
						if (response.HistoricalData != null)
						{
							response.HistoricalData.Items.CollectionChanged -= OnHistoricalCollectionChanged;
							response.HistoricalData.PropertyChanged -= OnHistoryResponsePropertyChanged;
						}
						if (response.IntradayData != null)
						{
							response.IntradayData.Items.CollectionChanged -= OnIntraDayCollectionChanged;
							response.IntradayData.PropertyChanged -= OnHistoryResponsePropertyChanged;
						}
					}

					_histResponseList.Clear();
				}
			}
		}

		/// <summary>
		/// Called when [collection changed].  
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
		private void OnHistoricalCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Collection changes are marshalled onto the UI thread before they touch the bound
			// ObservableCollection. Only additions are mirrored for historical data. The first new
			// item is run through the current filters.
			UISync.Post(new UISync.SimpleSendOrPostDelegate(() =>
			{
				if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
				{
					History history = (History)e.NewItems[0];
					if (CanApplyFilter(history))
					{
						_filteredHistoryList.Add(history);
						DisplayErrorMsg = string.Empty;
						IsBusy = false;
					}
				}
			}));
		}
		
		/// <summary>
		/// Called when [intra day collection changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
		private void OnIntraDayCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UISync.Post(new UISync.SimpleSendOrPostDelegate(() =>
			{
				if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
				{
					History history = (History)e.NewItems[0];
					if (CanApplyFilter(history))
					{
						_filteredHistoryList.Add(history);
						DisplayErrorMsg = string.Empty;
						IsBusy = false;
					}
				}
				else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
				{
					History history = (History)e.OldItems[0];
					if (_filteredHistoryList.Contains(history))
					{
						_filteredHistoryList.Remove(history);
					}  
				}
			}));
		}
		
		/// <summary>
		/// Initializes the commands.
		/// </summary>
		private void InitializeCommands()
		{
			LoadColumnsCommand = new LoadHistoryColumnsCommand();
			SavePreferencesCommand = new SaveHistoryPreferencesCommand();
			HistorySortingCommand = new HistorySortingCommand();
		}

		/// <summary>
		/// Initializes the default preference.
		/// </summary>
		private void InitializePreference()
		{
			_historySettingsPreference = _historyPreferences.HistorySettings;
			_showJournalingTransactions = _historySettingsPreference.ShowJournalingTransactions;
			_showSettlementInCoreAccounts = _historySettingsPreference.ShowSettlementInCoreAccounts;
		}

		/// <summary>
		/// Called when [history preferences property changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnHistoryPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only reacts once preferences were loaded in the constructor. Journaling and
			// settlement are both refreshed from the new settings object.
			if (e.PropertyName == HistoryConstants.HistorySettings && _historySettingsPreference != null)
			{
				_historySettingsPreference = _historyPreferences.HistorySettings; 
				ShowJournalingTransactions = _historySettingsPreference.ShowJournalingTransactions;
				UpdateCoreSettlementFlag(_historySettingsPreference.ShowSettlementInCoreAccounts);
			}
			else if (HistoryConstants.HistoryColumns.Equals(e.PropertyName))
			{
				SetAddColumnList();
			}
		}

		/// <summary>
		/// Updates the core settlement flag.
		/// </summary>
		/// <param name="newStatus">if set to <c>true</c> [new status].</param>
		private void UpdateCoreSettlementFlag(bool newStatus)
		{
			// Reloads only when the flag actually changes, because the flag is part of the
			// request.
			if (_showSettlementInCoreAccounts != newStatus)
			{
				_showSettlementInCoreAccounts = newStatus;
				GetHistoryDetails();
			}
		}

		/// <summary>
		/// Validates the date range.
		/// </summary>
		private void ValidateDateRange()
		{
			// Old errors on both fields are cleared first, so fixing one end also clears the
			// message on the other.
			ClearError("CustomToDate");
			ClearError("CustomFromDate");

			// Both ends must lie within the last 30 months and not after today. The end must not
			// come before the start, and the two may be at most 366 days apart. For example, a
			// start 400 days before the end fails, while a start 366 days before the end passes.
			// Both fields get the same message so either picker shows the error.
			if (CurrentDate.AddMonths(-30).Date > CustomToDate.Value.Date || 
				CustomToDate.Value.Date > CurrentDate.Date || 
				CustomToDate.Value.Date < CustomFromDate.Value.Date || 
				CustomToDate.Value.Subtract(CustomFromDate.Value).Days > 366)
			{
				SetError("CustomToDate", _dateRangeErrMSG);
			}

			if (CurrentDate.AddMonths(-30).Date > CustomFromDate.Value.Date || 
				CustomFromDate.Value.Date > CurrentDate.Date ||
				CustomFromDate.Value.Date > CustomToDate.Value.Date ||
				CustomToDate.Value.Subtract(CustomFromDate.Value).Days >366)
			{
				SetError("CustomFromDate", _dateRangeErrMSG);
			}

			RaisePropertyChanged("CustomFromDate");
			RaisePropertyChanged("CustomToDate");
		}

		/// <summary>
		/// Sets the add column list.
		/// </summary>
		private void SetAddColumnList()
		{
			var allColumns = HistoryColumnNames.GetAllColumns();
			// Offers every known column that is not already shown, in the order GetAllColumns
			// returns them.
			List<string> displayedColumns = _historyPreferences.HistoryColumns.Select(column => column.ColumnID).ToList<string>();
			AddColumnNameList.Clear();
			foreach (IHistoryColumnInfo column in allColumns)
			{
				if (!displayedColumns.Contains(column.ColumnID))
				{
					AddColumnNameList.Add(column);
				}
			}
		}

		/// <summary>
		/// Sets the black out dates.
		/// </summary>
		private void SetBlackoutDates()
		{
			CalendarBlackoutDatesCollection blackOutDateCollection = new CalendarBlackoutDatesCollection(new Calendar());
			// Dates more than 30 months back and dates after today are blacked out. This matches
			// the window that ValidateDateRange enforces. The window is computed once, from server
			// time at construction.
			blackOutDateCollection.Add(new CalendarDateRange(DateTime.MinValue, CurrentDate.AddMonths(-30)));
			blackOutDateCollection.Add(new CalendarDateRange(CurrentDate.AddDays(1), DateTime.MaxValue));
			BlackoutDates = blackOutDateCollection;
			RaisePropertyChanged("BlackoutDates");
		}
		#endregion "Private Functions"

		#region IActivate
		/// <summary>
		/// Called when [activate pane].
		/// </summary>
		public void ActivatePane()
		{
			if (ContextViewModel != null)
			{
				ContextViewModel.PropertyChanged += OnContextViewModelPropertyChanged;
			}

			if (ToolLayoutProperties != null)
			{
				ToolLayoutProperties.PropertyChanged += OnToolLayoutPropertyChanged;

				// Determine if the filter bar should start off in the 2 row state depending on the size of the tool
				IsResizedTo2RowFilterBarState = ToolLayoutProperties.ToolSize.Width < MinToolWidthForSingleRowFilterBar;
			}

			if (_historyPreferences != null)
			{
				_historyPreferences.PropertyChanged += OnHistoryPreferencesPropertyChanged;
			}
			
			InitializeCommands();

			//If AccountGroupId exists get the associate account numbers from the account group.
			if (LocalContext[0][HistoryConstants.PropertyNameAccountGroupId] != null)
			{
				GetAccountGroups();
			}
			else
			{
				LoadSelectedAccountNumbers();
			}
			
			// Read after the first load has been started, so that load's start is not logged on
			// the first activation.
			_isPerformanceLogEnabled = ConfigLog.IsMaskEnabled(TraceMasks.History);
        }

		/// <summary>
		/// runs last 
		/// </summary>
		public void Deactivate()
		{
			// These commands are created lazily, so clearing them lets the next activation build
			// fresh ones.
			this._exportCommand = null;
			this._launchBrowserWithArgsCommand = null;
			
			if (LoadColumnsCommand != null)
			{
				((ILoadHistoryColumnsCommand)LoadColumnsCommand).Dispose();
				LoadColumnsCommand = null;
				RaisePropertyChanged(LoadColumnsCommandChangedEventArgs);
			}

			if (SavePreferencesCommand != null)
			{
				((ISaveHistoryPreferencesCommand)SavePreferencesCommand).Dispose();
				SavePreferencesCommand = null;
				RaisePropertyChanged(SavePreferencesCommandChangedEventArgs);
			}

			if (HistorySortingCommand != null)
			{
				// The sorting command is only released here. It is not disposed.
				HistorySortingCommand = null;
				RaisePropertyChanged(HistorySortingCommandChangedEventArgs);
			}

			if (CustomDateRangeFilterCommand != null && CustomDateRangeFilterCommand is IDisposable)
			{
				((IDisposable)CustomDateRangeFilterCommand).Dispose();
				this._customDateRangeFilterCommand = null;
				RaisePropertyChanged(CustomDateRangeFilterCommandChangedEventArgs);
			}
			
			if (ContextViewModel != null)
			{
				ContextViewModel.PropertyChanged -= OnContextViewModelPropertyChanged;
			}

			//Reset Date Filter when closed
			if (HistoryDateFilters != null)
			{
				HistoryDateFilters.ResetDateFilter();
			}

			if (ToolLayoutProperties != null)
			{
				ToolLayoutProperties.PropertyChanged -= OnToolLayoutPropertyChanged;
			}

			if (_historyPreferences != null)
			{
				_historyPreferences.PropertyChanged -= OnHistoryPreferencesPropertyChanged;
			}
		   
			//Reset selected Transaction Filter to all activity
			SelectedTransactionFilter = AllActivityText;
			// Runs last. It detaches all data handlers and empties the stored responses, so a
			// reused instance starts clean on the next activation.
			UnsubscribeFromEvents();
		}
	   
		/// <summary>
		/// LocalContext is used to managed contexts internally for each View Model. In base this is just a list of
		/// 1 context, but in derived ViewModels this list of contexts can be filled with any number of contexts to
		/// receive and broadcast. 
		/// </summary>
		/// <value></value>
		public List<Context> LocalContext { get; set; }
		
				
		/// <summary>
		/// Savings tool layout as needed if tool preferences for the current tool implementation is enabled.
		/// </summary>
		public void SavingToolInLayout()
		{
		}

		/// <summary>
		/// Can deactivate the active pane? - always return true for most views, unless we are in edit mode or there is
		/// another special reason for saying No.
		/// </summary>
		/// <returns></returns>
		public bool CanDeactivate()
		{
			return true;
		}
		#endregion

		#region IBaseToolViewModel
		/// <summary>
		/// Gets or sets the need view action.
		/// </summary>
		/// <value>The need view action.</value>
		public ViewAction NeedViewAction
		{
			get
			{
				return _needViewAction;
			}
			private set
			{
				_needViewAction = value;
				RaisePropertyChanged("NeedViewAction");
			}
		}

		/// <summary>
		/// Gets or sets the tool layout properties.
		/// </summary>
		/// <value>The tool layout properties.</value>
		public ToolProperties ToolLayoutProperties { get; set; }

		/// <summary>
		/// Gets or sets the Window Width
		/// </summary>
		/// <value>
		/// Window Width
		/// </value>
		public double RealWidth { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is reuseable.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is reuseable; otherwise, <c>false</c>.
		/// </value>
		public bool IsReuseable { get; set; }
		#endregion

		#region Accesor methods
		/// <summary>
		/// Gets or sets the selected accounts and requests their history.
		/// </summary>
		public List<Account> SelectedAccount
		{
			get
			{
				return _selectedAccount;
			}

			set
			{
				_selectedAccount = value;				
				// Every assignment, even of the same list, starts a full reload for all selected
				// accounts.
				GetHistoryDetails();
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is busy.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is busy; otherwise, <c>false</c>.
		/// </value>
		public bool IsBusy 
		{ 
			get 
			{ 
				return _isBusy; 
			} 
			set 
			{ 
				if (value != _isBusy)
				{
					_isBusy = value;

					// Going busy clears any message and resets completion. This is what forces
					// ApplyHistoryFilters to prove completion again after each rebuild.
					if (_isBusy)
					{
						DisplayErrorMsg = string.Empty;
						IsRequestCompleted = false;
					}
					else if (IsRequestCompleted && _filteredHistoryList.Count <= 0)
					{
						DisplayErrorMsg = NoRecordsFoundMsg;
					}

					RaisePropertyChanged("IsBusy");
				}
			} 
		}

		/// <summary>
		/// Applies the custom date range filter.
		/// </summary>
		public bool ApplyCustomDateRangeFilter() 
		{
			// Validation is explicit, so errors set by the custom date setters block the apply
			// here rather than at entry.
			if (HasErrors)
			{
				return false;
			}
			// The menu shows the custom range as "from - to" text in MM/dd/yyyy. The custom flag
			// is set afterwards, so it stays true after this selection.
			HistoryDateFilters.SelectedItem = new HistoryMenuItem(HistoryDateFilters.OnHistoryMenuChanged)
				{
					StartDate = (DateTime)CustomFromDate,
					EndDate = (DateTime)CustomToDate,
					Text = string.Format("{0} - {1}", CustomFromDate.Value.ToString(_dateFormat),  CustomToDate.Value.ToString(_dateFormat))
				};

			IsCustomDateFilter = true;
			FromDate = (DateTime)CustomFromDate;
			ToDate = (DateTime)CustomToDate;
			GetHistoryDetails();
			return true;
		}
		#endregion "Accesor/ Mutator methods"

		#region Command Property

		/// <summary>
		/// Gets or sets the load columns command.
		/// </summary>
		/// <value>
		/// The load columns command.
		/// </value>
		public ICommand LoadColumnsCommand 
		{ 
			get 
			{
				return this._loadColumnsCommand;
			}
			protected set 
			{
				if (this._loadColumnsCommand != value)
				{
					this._loadColumnsCommand = value;
					RaisePropertyChanged(LoadColumnsCommandChangedEventArgs);
				}
			} 
		}


		/// <summary>
		/// Gets or sets the save preferences command.
		/// </summary>
		/// <value>
		/// The save preferences command.
		/// </value>
		public ICommand SavePreferencesCommand 
		{ 
			get 
			{ 
				return this._savePreferencesCommand; 
			}
			protected set 
			{
				if (this._savePreferencesCommand != value)
				{
					this._savePreferencesCommand = value;
					RaisePropertyChanged(SavePreferencesCommandChangedEventArgs);
				}
			} 
		}

		/// <summary>
		/// Gets or sets the history sorting command.
		/// </summary>
		/// <value>
		/// The history sorting command.
		/// </value>
		public ICommand HistorySortingCommand 
		{ 
			get 
			{ 
				return _historySortingCommand; 
			}
			protected set 
			{
				if (this._historySortingCommand != value)
				{
					this._historySortingCommand = value;
					RaisePropertyChanged(HistorySortingCommandChangedEventArgs);
				}
			} 
		}

		/// <summary>
		/// Gets the add column command.
		/// </summary>
		/// <value>
		/// The add column command.
		/// </value>
		public ICommand AddColumnCommand
		{
			get
			{
				return _addColumnCommand ?? (_addColumnCommand = new RelayCommand<string>((name) =>
				{
					List<HistoryColumnPreference> displayedColumns = _historyPreferences.HistoryColumns;
					if (displayedColumns != null && !string.IsNullOrWhiteSpace(name))
					{
						// Inserts the new column just after the header that was right-clicked. If
						// that header is not in the list, IndexOf gives -1, and the column goes
						// first at index 0.
						displayedColumns.Insert(displayedColumns.Select(c => c.ColumnID).ToList().IndexOf(SelectedColumnName) + 1,
							new HistoryColumnPreference { ColumnID = name });

						IHistoryColumnInfo columnInfo = AddColumnNameList.Where<IHistoryColumnInfo>(c => c.ColumnID == name).FirstOrDefault<IHistoryColumnInfo>();
						if (columnInfo != null)
						{
							AddColumnNameList.Remove(columnInfo);
							// The add menu visibility is raised again only when the last addable
							// column is used up.
							if (AddColumnNameList.Count == 0)
							{
								RaisePropertyChanged("CanShowAddMenuItem");
							}
						}
						
						if (_historyPreferences.HistoryColumns == displayedColumns)
						{
							// Actual list isn't updated
							// so to avoid having to reorder list to update
							// it does a deep copy into new list to signal 
							// a change

							_historyPreferences.HistoryColumns = displayedColumns.Select(c => new HistoryColumnPreference { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth }).ToList();
						}
						else
						{
							// List is unaffected so just update
							_historyPreferences.HistoryColumns = displayedColumns;
						}
					}
				}));
			}
		}

		/// <summary>
		/// Gets the remove column command.
		/// </summary>
		/// <value>
		/// The remove column command.
		/// </value>
		public ICommand RemoveColumnCommand
		{
			get
			{
				return _removeColumnCommand ?? (_removeColumnCommand = new RelayCommand<string>((name) =>
				{
					List<HistoryColumnPreference> displayedColumns = _historyPreferences.HistoryColumns;
					if (displayedColumns != null)
					{
						HistoryColumnPreference column = displayedColumns.Where(item => item.ColumnID == SelectedColumnName).FirstOrDefault<HistoryColumnPreference>();
						if (column != null)
						{
							displayedColumns.Remove(column);
							IHistoryColumnInfo columnInfo = HistoryColumnNames.GetAllColumns().Where(c => c.ColumnID == SelectedColumnName).FirstOrDefault<IHistoryColumnInfo>();
							if (columnInfo != null)
							{
								AddColumnNameList.Add(columnInfo);
							}
						}

						// A removed column is also dropped from the sort preferences, so sorting
						// never refers to a hidden column.
						List<HistorySortedColumnPreference> sortedColumns = _historyPreferences.HistorySortedBy;
						HistorySortedColumnPreference sortedColumn = sortedColumns.Where(item => item.ColumnID == SelectedColumnName).FirstOrDefault<HistorySortedColumnPreference>();
						if (sortedColumn != null)
						{
							sortedColumns.Remove(sortedColumn);
						}

						if (_historyPreferences.HistoryColumns == displayedColumns)
						{
							// Actual list isn't updated
							// so to avoid having to reorder list to update
							// it does a deep copy into new list to signal 
							// a change
							_historyPreferences.HistoryColumns = displayedColumns.Select(c => new HistoryColumnPreference { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth }).ToList();
						}
						else
						{
							// List is unaffected so just update
							_historyPreferences.HistoryColumns = displayedColumns;
						}

						if (_historyPreferences.HistorySortedBy == sortedColumns)
						{
							// Do the same as for displayed columns
							_historyPreferences.HistorySortedBy = sortedColumns.Select(s => new HistorySortedColumnPreference {  ColumnID = s.ColumnID, SortOrder = s.SortOrder }).ToList();
						}
						else
						{
							// List is unaffected so just update
							_historyPreferences.HistorySortedBy = sortedColumns;
						}
					}
				}));
			}
		}

		/// <summary>
		/// Gets the custom date range filter command.
		/// </summary>
		/// <value>
		/// The custom date range filter command.
		/// </value>
		public ICommand CustomDateRangeFilterCommand
		{
			get
			{
				return _customDateRangeFilterCommand ?? (_customDateRangeFilterCommand = new CustomDateRangeFilterCommand(this));
			}
		}

		/// <summary>
		/// Called when the tool layout properties has been changed so that we can
		/// update the UI binding in the History View, as appropriate
		/// </summary>
		/// <param name="sender">The sender who issued the event.</param>
		/// <param name="e">The event data with the name of the property that was changed.</param>
		private void OnToolLayoutPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// The docked state is needed to display 1 or 2 row filter bar
				case PropertyConstants.PropertyNameLocation:
					// IsDocked is true for both Floating and Docked placements. Either one forces
					// the two-row bar regardless of width.
					IsDocked = ToolLayoutProperties != null && (ToolLayoutProperties.Location == ToolPlacement.Floating
						|| ToolLayoutProperties.Location == ToolPlacement.Docked);
					break;

				// The tool size is needed to determine if the filter bar should be displayed as 2 rows
				case PropertyConstants.PropertyNameToolSize:
					// Width only matters when not docked, since the docked state already forces
					// two rows.
					if (!IsDocked)
					{
						IsResizedTo2RowFilterBarState = ((ToolProperties)sender).ToolSize.Width < MinToolWidthForSingleRowFilterBar;
					}
					break;
			}
		}

		#endregion "Command Property"

		#region Import MEF Parts
		/// <summary>
		/// Gets or sets the config log.
		/// </summary>
		/// <value>
		/// The config log.
		/// </value>
		[Import]
		public IConfigLog ConfigLog { get; set; }

		/// <summary>
		/// Gets or sets the logger.
		/// </summary>
		/// <value>
		/// The logger.
		/// </value>
		[Import]
		public ILog Logger { get; set; }
		#endregion
	}
}
