/*
 * Backs a watch-list settings pane. On the left is a menu of all accounts, equity accounts and
 * custom watch lists; on the right are shuttle boxes of watch-list columns. The constructor builds
 * the menu and column list, then starts separate account and watch-list requests whose callbacks
 * fill the menu. When the selection moves, the column choices for the old selection are first
 * written to the preference cache, and then the saved columns of the new selection are marked.
 * ActivatePane reads the item type from LocalContext and selects the matching entry; if that data
 * has not arrived yet, a waiting flag lets the load callback finish the selection.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Input;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
    using IWatchlistColumnInfo = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences.WatchListColumnNames.IWatchlistColumnInfo;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.Common.Util;
    using Tellevex.Kali.CommonUI.PAL;

    /// <summary>
    /// NonShared creation means MEF builds a separate instance for each import, so each pane has
    /// its own selection and flags.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WatchlistSettingsViewModel : ObservableObject, ISettingsViewModel, IActivate
    {
        /// <summary>
        /// Shown as the menu root's text when the all-accounts entry is selected.
        /// </summary>
        private const string _allAccountsDescription = "All Accounts";
        private ICollectionView _accounts;
        private IContextViewModel _contextViewModel;

        private IWatchListService _watchListService;
        private Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices.IPreferenceService _preferenceService;
        private WatchListPreferenceCache _watchListPreferencesCache;
        private WatchListMenuItems _watchListMenuItems;

        /// <summary>
        /// Null until a selection is made. It gates IsEnabled, column saving, Restore and
        /// UpdatePreference.
        /// </summary>
        private ISelectedWatchListInfo _selectedWatchListInfo;

        private ICommand _restoreCommand;

        /// <summary>
        /// Set only by ActivatePane from the context. SelectList switches on it to decide which
        /// data it needs.
        /// </summary>
        private WatchListType _selectedWatchListType;

        /// <summary>
        /// Set by SelectList when the wanted data has not loaded yet, and read and cleared by the
        /// matching load callback. This is how a selection requested before loading completes is
        /// finished later.
        /// </summary>
        private bool _waitingForAccounts;
        private bool _waitingForWatchlists;

        private ReadOnlyObservableCollection<WatchList> _watchLists;

        /// <summary>
        /// Gets whether the buttons in Columns box and Column Preferences are enabled. If there are no 
        /// watch lists to show, the Columns box and Column Preferences settings should be disabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _selectedWatchListInfo != null;
            }
        }

        public List<MenuItemData> CustomMenuItems { get; private set; }

        public ObservableCollection<IShuttleBoxItem> AvailableColumns { get; set; }

        public ObservableCollection<IShuttleBoxItem> SelectedColumns { get; set; }

        public WatchListMenuItems WatchListMenuItems
        {
            get { return _watchListMenuItems; }
        }

        [Import]
        public Lazy<IAccountService> AccountService { get; set; }

        /// <summary>
        /// Gets or sets a handle to the Logger object for the WatchlistSettingsViewModel.
        /// </summary>
        [Import]
        public ILog Logger { get; set; }

        /// <summary>
        /// MEF importing constructor.
        /// </summary>
        /// <param name="wlPrefCache"></param>
        /// <param name="contextViewModel">ContextViewModel</param>
        /// <param name="watchlistService"></param>
        /// <param name="preferenceService"></param>
        [ImportingConstructor]
        public WatchlistSettingsViewModel(WatchListPreferenceCache wlPrefCache, IContextViewModel contextViewModel, IWatchListService watchlistService, Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices.IPreferenceService preferenceService)
        {
            _contextViewModel = contextViewModel;
            _preferenceService = preferenceService;
            _watchListService = watchlistService;
            _watchListPreferencesCache = wlPrefCache;
            // Must run before InitializeAccountMenuItems, which reads AccountService.Value, and
            // before any callback that logs through Logger. Initialize in turn must create the
            // menu before either request's callback uses it.
            ClassFactory.Container.SatisfyImportsOnce(this);
            Initialize();
            InitializeAccountMenuItems();
            RequestWatchLists();
        }

        private void InitializeAccountMenuItems()
        {
            // Asks for the equity-filtered accounts; the result arrives in
            // OnFilteredAccountsRequestComplete.
            new Request<AccountFilterRequest, ResponseWrapper<ICollectionView>>(
                AccountFilterRequest.Equity,
                OnFilteredAccountsRequestComplete).Invoke(AccountService.Value);
        }

        private void OnFilteredAccountsRequestComplete(Response<AccountFilterRequest, ResponseWrapper<ICollectionView>> response)
        {
            // A null response or null result is ignored, and so is any status other than Success,
            // CachedSuccess or Failure. Failure is only logged.
            if (response != null && response.Result != null)
            {
                if (response.Result.Status == ResponseStatusCode.Success ||
                    response.Result.Status == ResponseStatusCode.CachedSuccess)
                {
                    SetAccountListInternal(response.Result.Response);
                    SetSelectedAccountIfNull();
                }
                else if (response.Result.Status == ResponseStatusCode.Failure)
                {
                    Logger.Error(MethodBase.GetCurrentMethod(), "Account request failed.");
                }
            }
        }

        private void SetAccountListInternal(ICollectionView view)
        {
            // Detaching from the old view keeps replacing the view from leaving a second handler
            // on it.
            if (_accounts != null)
            {
                _accounts.CollectionChanged -= OnAccountCollectionViewChanged;
            }

            _accounts = view;
            // When the view is null, Accounts is null, and that null is what LoadPositions
            // receives.
            _watchListMenuItems.LoadPositions(Accounts);

            if (_accounts != null)
            {
                _accounts.CollectionChanged += OnAccountCollectionViewChanged;
            }
        }

        private void OnAccountCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each change to the account view reloads the account entries and may complete a
            // pending account selection.
            _watchListMenuItems.LoadPositions(Accounts);
            SetSelectedAccountIfNull();
        }

        private void SetSelectedAccountIfNull()
        {
            // Completes an account selection only if ActivatePane requested one before accounts
            // loaded. The flag is cleared either way, so later view changes do not reselect.
            if (_selectedWatchListType == WatchListType.Account && _waitingForAccounts)
            {
                SelectList();
            }

            _waitingForAccounts = false;
        }

        private void RequestWatchLists()
        {
            _watchListService.Execute(new Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>(null, OnWatchListsReceived));
        }

        private void OnWatchListsReceived(Response<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> response)
        {
            // On Failure, _watchLists keeps its previous value. An empty collection is still
            // stored, but no custom entries are added, and a later SelectList then finds no match.
            if (response.Result.Status != ResponseStatusCode.Failure)
            {
                _watchLists = response.Result.Response;
                if (_watchLists != null && _watchLists.Count > 0)
                {
                    _watchListMenuItems.LoadCustomLists(_watchLists.OrderBy(w => w.Name), true);
                }
            }

            // Finishes a custom-list selection that was deferred until the watch lists arrived.
            if (_selectedWatchListType == WatchListType.CustomList && _waitingForWatchlists)
            {
                SelectList();
            }

            _waitingForWatchlists = false;
        }

        /// <summary>
        /// Sets up list of "All Accounts", account list, and watch list on the left.
        /// </summary>
        private void Initialize()
        {
            _watchListMenuItems = new WatchListMenuItems();
            _watchListMenuItems.WatchListSelectionChanging += OnWatchListMenuItemsSelectionChanging;
            _watchListMenuItems.WatchListSelectionChanged += OnWatchListMenuItemsSelectionChanged;
            _watchListMenuItems.Load(true);

            AvailableColumns = new ObservableCollection<IShuttleBoxItem>();
            SelectedColumns = new ObservableCollection<IShuttleBoxItem>();

            // Every known column starts in AvailableColumns and SelectedColumns starts empty. The
            // chosen columns are marked through IsSelected on these same items.
            foreach (IWatchlistColumnInfo column in WatchListColumnNames.GetAllColumns())
            {
                AvailableColumns.Add(column);
            }
        }

        private void OnWatchListMenuItemsSelectionChanged(object sender, WatchListSelectedEventArgs e)
        {
            // Also called directly by SelectList with a null sender. That path does not raise the
            // Changing event, so the save in OnSelectedWatchListChanging does not run for the
            // selection being replaced.
            _selectedWatchListInfo = e;
            RaisePropertyChanged("IsEnabled");
            OnSelectedWatchListChanged();
        }

        private void OnWatchListMenuItemsSelectionChanging(object sender, WatchListSelectedEventArgs e)
        {
            // Runs before the selection field changes, so the save below still targets the
            // outgoing list or account.
            OnSelectedWatchListChanging();
        }

        /// <summary>
        /// Updates the column preferences for the watch list and account that is currently being edited.
        /// </summary>
        private void OnSelectedWatchListChanging()
        {
            if (_selectedWatchListInfo != null)
            {
                // Stores the ColumnIDs of SelectedColumns in their current order for the current
                // selection. For example, two selected items with IDs X and Y are saved as [X, Y].
                // The cast throws if an item is not an IWatchlistColumnInfo.
                _watchListPreferencesCache.WatchListPreferenceData.UpdateWatchListPreference(_selectedWatchListInfo, SelectedColumns.Select(s => ((IWatchlistColumnInfo)s).ColumnID).ToArray());
            }
        }

        /// <summary>
        /// Updates the shuttle boxes on the right to correspond with newly
        /// selected item on the left.
        /// </summary>
        private void OnSelectedWatchListChanged()
        {
            if (_selectedWatchListInfo != null)
            {
                IEnumerable<string> selectedColIDs = _watchListPreferencesCache.WatchListPreferenceData.GetWatchListPreference(_selectedWatchListInfo).Columns.Select(c => c.ColumnID);

                // All marks are cleared first so that columns chosen for the previous selection do
                // not stay marked.
                foreach (IShuttleBoxItem item in AvailableColumns)
                {
                    ((IWatchlistColumnInfo)item).IsSelected = false;
                }

                foreach (var colId in selectedColIDs)
                {
                    // Single throws if a saved ColumnID matches no available column or matches
                    // more than one.
                    AvailableColumns.Single(i => ((IWatchlistColumnInfo)i).ColumnID.Equals(colId)).IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Builds a new list from the view on every read, and returns null while no view has been
        /// received.
        /// </summary>
        private List<Account> Accounts
        {
            get
            {
                if (_accounts != null)
                {
                    // Cast throws if the view holds anything that is not an Account.
                    return _accounts.Cast<Account>().ToList();
                }

                return null;
            }
        }

        private void SelectList()
        {
            WatchListSelectedEventArgs args = null;

            switch (_selectedWatchListType)
            {
                case WatchListType.Account:
                    // A null here means accounts have not loaded. The flag makes
                    // OnFilteredAccountsRequestComplete or a view change call this method again.
                    if (Accounts == null)
                    {
                        _waitingForAccounts = true;
                        break;
                    }

                    // Nothing is selected when the account number stored in the context is not
                    // among the loaded Equity accounts.
                    Account account = Accounts.FirstOrDefault(a => a.Number == LocalContext[0].AccountNumber);
                    if (account == null)
                    {
                        break;
                    }

                    args = WatchListSelectedEventArgs.CreateForAccount(account);
                    OnWatchListMenuItemsSelectionChanged(null, args);
                    // The menu root shows the selected account's name.
                    _watchListMenuItems.RootItem.Text = account.Name;
                    break;
                case WatchListType.CustomList:
                    // A null here means the watch-list callback has not stored a collection yet,
                    // so the selection waits for OnWatchListsReceived.
                    if (_watchLists == null)
                    {
                        _waitingForWatchlists = true;
                        break;
                    }

                    // FirstOrDefault returns null when no list has the saved name, and nothing is
                    // then selected.
                    WatchList list = _watchLists.FirstOrDefault(w => w.Name == LocalContext[0]["SelectedWatchListName"].ToString());
                    if (list == null)
                    {
                        break;
                    }

                    args = WatchListSelectedEventArgs.CreateForCustom(list);
                    OnWatchListMenuItemsSelectionChanged(null, args);
                    _watchListMenuItems.RootItem.Text = list.Name;
                    break;
                // Needs no loaded data, so this case always selects at once.
                case WatchListType.AllAccounts:
                    args = WatchListSelectedEventArgs.CreateForAllAccounts();
                    OnWatchListMenuItemsSelectionChanged(null, args);
                    _watchListMenuItems.RootItem.Text = _allAccountsDescription;
                    break;
            }
        }

        #region Commands

        public ICommand RestoreCommand
        {
            // Created on first read and then reused for the lifetime of the view model.
            get { return _restoreCommand ?? (_restoreCommand = new RelayCommand<object>(o => 
            {
                if (_selectedWatchListInfo != null)
                {
                    // Resets the cached preference for the current selection, then redraws the
                    // marks from the reset data.
                    _watchListPreferencesCache.WatchListPreferenceData.RestoreToDefault(_selectedWatchListInfo);
                    OnSelectedWatchListChanged();
                }
            })); }
        }

        #endregion
        #region ISettingsViewModel 

        public bool UpdatePreference()
        {
            if (_selectedWatchListInfo != null)
            {
                // Writes the current column choices into the cache before it is committed.
                OnSelectedWatchListChanging();

                // Update local cache.
                _watchListPreferencesCache.Update();

                // Send request to update preferences.
                new Request<object, ResponseWrapper<bool>>().Invoke(_preferenceService);
            }
            // Returns true even when nothing was selected and nothing was saved.
            return true;
        }

        public bool CanApply()
        {
            return true;
        }
        #endregion

        #region IActivate
        public void ActivatePane()
        {
            // The selection stays unchanged unless the context exists, has a first element, and
            // that element holds an AccountBrowserItemType whose value is a WatchListType.
            if (LocalContext != null && 
                LocalContext.Count > 0 && 
                LocalContext[0].ContainsKey("AccountBrowserItemType") &&
                LocalContext[0]["AccountBrowserItemType"] is WatchListType)
            {
                _selectedWatchListType = (WatchListType)LocalContext[0]["AccountBrowserItemType"];
                SelectList();
            }
        }

        public void Deactivate()
        {
            // Clean up watch list menu items list and dispose all children
            if (_watchListMenuItems != null)
            {
                // Only the menu items are cleaned up here. The account-view subscription and the
                // cache are left as they are.
                _watchListMenuItems.CleanUp();
            }
        }
        #endregion

        /// <summary>
        /// Assigned from outside. Only the first element is read, for the item type, account number
        /// and saved watch-list name.
        /// </summary>
        public List<Context> LocalContext { get; set; }
    }
}
