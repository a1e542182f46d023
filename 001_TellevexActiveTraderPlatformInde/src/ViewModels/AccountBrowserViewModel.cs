/*
 * Runs the account browser tool and keeps one shared Context, LocalContext[0], that records both
 * the chosen view and the chosen menu item. ActivatePane picks the view from that context and
 * loads accounts at once. It then requests account groups and watch lists, whose callbacks fill
 * their menu sections later. After each section loads, RestoreSelection chooses the kept item
 * again. Every selection, whether made by the user or restored, goes through
 * OnAccountBrowserSelection, which rewrites the context and rebuilds the hosted child view with
 * CloseSelectedView then ShowSelectedView. The _isActive flag keeps an inactive tool from showing
 * views or reacting to account and selection updates.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.CommonUI.Services;

    /// <summary>
    /// The account browser: a menu of watch lists, accounts and account groups (AccountBrowserMenuItems)
    /// and a picker of the view that shows the chosen item (positions, balances or history). The chosen
    /// view is opened through the view locator as a child tool of this one and handed the selection in
    /// its local context.
    /// </summary>
    [Export(typeof(IAccountBrowserViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AccountBrowserViewModel : ObservableObject, IAccountBrowserViewModel
    {
        /// <summary>
        /// The first entry in _viewList; it is the default view and the one forced whenever a watch
        /// list is chosen.
        /// </summary>
        private const string PositionsViewName = "Positions";
        /// <summary>
        /// Choosing the view with this contract is the only case that passes true to
        /// SetAccountItemVisibility.
        /// </summary>
        private const string HistoryContract = "HistoryView";

        private readonly IViewLocator _viewLocator;
        private readonly IAccountService _accountService;
        private readonly IWatchListService _watchListService;
        /// <summary>
        /// The order is fixed, and index 0 (Positions) is the fallback used by ActivatePane and
        /// OnAccountBrowserSelection.
        /// </summary>
        private readonly List<ViewsData> _viewList;
        private IContextViewModel _contextViewModel;
        private ViewsData _selectedView;
        private ViewAction _needViewAction;
        private Account _selectedAccount;
        private AccountGroup _selectedAccountGroup;
        /// <summary>
        /// True between ActivatePane and Deactivate; while false, view changes are only recorded
        /// and nothing is shown.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// The last known watch lists; OnWatchListsChanged compares incoming lists with this one to
        /// choose between a reload and an in-place update.
        /// </summary>
        private List<WatchList> _customLists = new List<WatchList>();

        [ImportingConstructor]
        public AccountBrowserViewModel(
            [Import] IContextViewModel contextViewModel,
            [Import] IViewLocator viewLocator,
            [Import] IAccountService accountService,
            [Import] IWatchListService watchListService,
            [Import] IConfiguration configuration)
        {
            _viewLocator = viewLocator;
            _accountService = accountService;
            _watchListService = watchListService;
            // Assigned through the property rather than the field so that the PropertyChanged
            // subscription is attached.
            ContextViewModel = contextViewModel;
            // Starts with one empty Context; every method reads and writes LocalContext[0], so the
            // list must never be empty while the tool is active.
            LocalContext = new List<Context> { new Context() };
            ToolLayoutProperties = new ToolProperties();

            _viewList = new List<ViewsData>
            {
                new ViewsData { ViewName = PositionsViewName, Contract = "WatchListView" },
                new ViewsData { ViewName = "Balances", Contract = "BalancesView" },
                new ViewsData { ViewName = "History", Contract = HistoryContract },
            };

            AccountBrowserMenuItems = new AccountBrowserMenuItems(configuration);
            AccountBrowserMenuItems.Load();
            // Both events use the same handler, so a selection the menu restores writes the
            // context and shows a view just as a user click does.
            AccountBrowserMenuItems.AccountBrowserSelectionChanged += OnAccountBrowserSelection;
            AccountBrowserMenuItems.AccountBrowserSelectionLoaded += OnAccountBrowserSelection;
        }

        #region IAccountBrowserViewModel

        public IContextViewModel ContextViewModel
        {
            get { return _contextViewModel; }
            set
            {
                // Detaches from the old context view model first, so only the current one can
                // trigger account reloads; null is accepted and leaves the tool unsubscribed.
                if (_contextViewModel != null)
                {
                    _contextViewModel.PropertyChanged -= OnContextViewModelPropertyChanged;
                }

                _contextViewModel = value;

                if (_contextViewModel != null)
                {
                    _contextViewModel.PropertyChanged += OnContextViewModelPropertyChanged;
                }

                RaisePropertyChanged("ContextViewModel");
            }
        }

        public Account SelectedAccount
        {
            get { return _selectedAccount; }
            set
            {
                _selectedAccount = value;
                RaisePropertyChanged("SelectedAccount");
            }
        }

        public AccountGroup SelectedAccountGroup
        {
            get { return _selectedAccountGroup; }
            set
            {
                _selectedAccountGroup = value;
                RaisePropertyChanged("SelectedAccountGroup");
            }
        }

        public List<ViewsData> ViewList
        {
            get { return _viewList; }
        }

        /// <summary>
        /// Choosing another view closes the one shown and opens the new one for the same selection.
        /// </summary>
        public ViewsData SelectedView
        {
            get { return _selectedView; }
            set
            {
                // Null and the view already chosen are ignored, so choosing the same view again
                // never reloads it; ActivatePane clears _selectedView to get around this.
                if (value == null || value == _selectedView)
                {
                    return;
                }

                // Must run before _selectedView changes, because CloseSelectedView finds the
                // hosted control through the old SelectedView.
                CloseSelectedView();
                _selectedView = value;
                // Written into the context so that a saved layout or a later ActivatePane can
                // choose the same view again.
                LocalContext[0]["ViewName"] = value.ViewName;
                LocalContext[0]["ContractName"] = value.Contract;
                AccountBrowserMenuItems.SetAccountItemVisibility(value.Contract == HistoryContract);
                RaisePropertyChanged("SelectedView");

                // When the tool is inactive, the choice is only stored; ActivatePane shows it
                // later.
                if (_isActive)
                {
                    ShowSelectedView();
                }
            }
        }

        public AccountBrowserMenuItems AccountBrowserMenuItems { get; private set; }

        /// <summary>
        /// Balances and history belong to accounts; for a watch list only its list is shown, so the
        /// picker is hidden.
        /// </summary>
        public Visibility ViewNameListVisibility
        {
            get
            {
                // No selection counts as not being a watch list, so the picker stays visible.
                var selected = AccountBrowserMenuItems.SelectedItem;
                return selected != null && (selected.AccountBrowserItemType == WatchListType.CustomWatchlist || selected.AccountBrowserItemType == WatchListType.PredefinedWatchlist)
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }
        }

        #endregion

        #region IViewModel

        public ToolProperties ToolLayoutProperties { get; set; }

        public ViewAction NeedViewAction
        {
            get { return _needViewAction; }
            set
            {
                _needViewAction = value;
                RaisePropertyChanged("NeedViewAction");
            }
        }

        public List<Context> LocalContext { get; set; }

        /// <summary>
        /// The name of the view shown, so the window is titled after it.
        /// </summary>
        public string ToolsInUseName
        {
            get
            {
                // Prefers the hosted view model's own title and falls back to the view name, or to
                // null when no view is chosen.
                var viewModel = SelectedView == null || SelectedView.Content == null ? null : SelectedView.Content.DataContext as IViewModel;
                return viewModel != null ? viewModel.ToolsInUseName : (SelectedView != null ? SelectedView.ViewName : null);
            }
        }

        public bool IsReuseable { get; set; }

        /// <summary>
        /// Keeps the shown view's own settings (its selection and columns) in this tool's context.
        /// </summary>
        public void SavingToolInLayout()
        {
            // Does nothing when no view is hosted.
            var child = SelectedView == null || SelectedView.Content == null ? null : SelectedView.Content.DataContext as IViewModel;
            if (child != null)
            {
                child.SavingToolInLayout();
            }
        }

        /// <summary>
        /// The tool may close when the view it shows may.
        /// </summary>
        public bool CanDeactivate()
        {
            var child = SelectedView == null || SelectedView.Content == null ? null : SelectedView.Content.DataContext as IViewModel;
            // With no hosted view model, the tool may always close.
            return child == null || child.CanDeactivate();
        }

        #endregion

        #region IActivate

        /// <summary>
        /// Shows the view named in the context ("ViewName" or "ContractName"; positions by default)
        /// and loads the menu; a selection kept in the context is chosen again once its list arrives.
        /// </summary>
        public void ActivatePane()
        {
            // Set before SelectedView is assigned, so the setter tries to show the view at once;
            // ShowSelectedView still does nothing until a menu item is chosen.
            _isActive = true;
            NeedViewAction = ViewAction.None;

            // A tool restored from a layout may arrive with a null or empty context, so one is
            // rebuilt before LocalContext[0] is read.
            if (LocalContext == null || LocalContext.Count == 0)
            {
                LocalContext = new List<Context> { new Context() };
            }

            var viewName = LocalContext[0]["ViewName"] as string;
            var contract = LocalContext[0]["ContractName"] as string;
            // Clearing the field lets the setter accept a value equal to the current one. For
            // example, a ViewName of "Balances" picks Balances; only a ContractName of
            // "HistoryView" picks History; neither picks Positions.
            _selectedView = null;
            SelectedView = _viewList.FirstOrDefault(v => v.ViewName == viewName)
                ?? _viewList.FirstOrDefault(v => v.Contract == contract)
                ?? _viewList[0];

            // Accounts come at once from the context view model, while account groups and watch
            // lists arrive later through the request callbacks below.
            LoadAccounts();
            new Request<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>>(null, OnAccountGroupsReceived).Invoke(_accountService);
            new Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>(null, OnWatchListsReceived).Invoke(_watchListService);
            // Removing the handler before adding it means repeated activations never leave it
            // attached twice.
            _watchListService.WatchListsChangedEvent -= OnWatchListsChanged;
            _watchListService.WatchListsChangedEvent += OnWatchListsChanged;
        }

        public void Deactivate()
        {
            _isActive = false;
            // Detached so an inactive tool no longer follows watch-list edits; ActivatePane
            // attaches it again.
            _watchListService.WatchListsChangedEvent -= OnWatchListsChanged;
            CloseSelectedView();
            NeedViewAction = ViewAction.DeactivateView;
        }

        #endregion

        #region Private Methods

        private void OnContextViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Account changes are ignored while the tool is inactive; the next ActivatePane loads
            // them.
            if (e.PropertyName == "Accounts" && _isActive)
            {
                LoadAccounts();
            }
        }

        private void LoadAccounts()
        {
            // Passes null to the menu when there is no context view model or it has no accounts.
            var accounts = ContextViewModel == null ? null : ContextViewModel.Accounts;
            AccountBrowserMenuItems.LoadAccounts(accounts == null ? null : accounts.ToList());
            // Applies the History rule again after the accounts are reloaded.
            AccountBrowserMenuItems.SetAccountItemVisibility(SelectedView != null && SelectedView.Contract == HistoryContract);
            RestoreSelection(WatchListType.AllAccounts, WatchListType.Account);
        }

        private void OnAccountGroupsReceived(Response<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>> response)
        {
            // A failed or empty response leaves the menu section as it was and restores no
            // selection.
            if (response.Result != null && response.Result.Status != ResponseStatusCode.Failure && response.Result.Response != null)
            {
                AccountBrowserMenuItems.LoadAccountGroups(response.Result.Response.ToList());
                RestoreSelection(WatchListType.AccountGroup);
            }
        }

        private void OnWatchListsReceived(Response<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> response)
        {
            if (response.Result != null && response.Result.Status != ResponseStatusCode.Failure && response.Result.Response != null)
            {
                // Stored so that later change events can be compared against it.
                _customLists = response.Result.Response.ToList();
                AccountBrowserMenuItems.LoadCustomLists(_customLists);
                RestoreSelection(WatchListType.CustomWatchlist, WatchListType.PredefinedWatchlist);
            }
        }

        /// <summary>
        /// Follows the watch-list service (the sender is its list of lists): a list created or
        /// deleted reloads the menu's watch lists; an edit renames its item and sorts them again.
        /// </summary>
        private void OnWatchListsChanged(object sender, EventArgs e)
        {
            // A sender that is not a list of WatchList is ignored.
            var lists = sender as IEnumerable<WatchList>;
            if (lists == null)
            {
                return;
            }

            var current = lists.ToList();
            // For example, with 3 lists known and 3 arriving, if one of them is not among the
            // known lists, the menu is reloaded; if the same 3 arrive after an edit, the items are
            // updated and sorted again.
            if (current.Count != _customLists.Count || current.Except(_customLists).Any())
            {
                _customLists = current;
                AccountBrowserMenuItems.LoadCustomLists(_customLists);
            }
            else
            {
                // Updates each item from the kept _customLists entries, not from the lists that
                // just arrived.
                _customLists.ForEach(AccountBrowserMenuItems.UpdateCustomItem);
                AccountBrowserMenuItems.SortCustomItems();
            }
        }

        /// <summary>
        /// Chooses the item kept in the context (or, for a fresh tool, the first account or list
        /// that arrives) when its section has just been loaded and nothing is chosen yet.
        /// </summary>
        private void RestoreSelection(params WatchListType[] loadedTypes)
        {
            // Once an item is chosen, later section loads never override it, so only the first
            // matching arrival selects anything.
            if (!_isActive || AccountBrowserMenuItems.SelectedItem != null)
            {
                return;
            }

            var context = LocalContext[0];
            // A kept type is selected only when its own section is among those just loaded; a kept
            // AccountGroup, for example, waits for OnAccountGroupsReceived.
            if (context["AccountBrowserItemType"] is WatchListType)
            {
                var type = (WatchListType)context["AccountBrowserItemType"];
                if (loadedTypes.Contains(type))
                {
                    AccountBrowserMenuItems.SelectAccountBrowserItem(type, GetSelectedId(type, context));
                }
            }
            else if (loadedTypes.Contains(WatchListType.Account))
            {
                var account = AccountBrowserMenuItems.DefaultAccount;
                if (account != null)
                {
                    // The account number is trimmed before it is used as the item id.
                    AccountBrowserMenuItems.SelectAccountBrowserItem(WatchListType.Account, account.Number.Trim());
                }
            }
        }

        /// <summary>
        /// Maps an item type to the context key that holds its id; AllAccounts and any other type
        /// get null.
        /// </summary>
        private static string GetSelectedId(WatchListType type, Context context)
        {
            switch (type)
            {
                case WatchListType.Account:
                    return context.AccountNumber;
                case WatchListType.AccountGroup:
                    return context["AccountGroupId"] as string;
                case WatchListType.CustomWatchlist:
                    return context["SelectedWatchListId"] as string;
                case WatchListType.PredefinedWatchlist:
                    return context["PredefinedWatchListName"] as string;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Keeps the chosen item in the context the hosted view reads and shows the view for it.
        /// </summary>
        private void OnAccountBrowserSelection(object sender, AccountBrowserItemSelectedEventArgs e)
        {
            var context = LocalContext[0];
            // Every key is overwritten, with null where the new item lacks that part, so ids from
            // the previous selection do not remain.
            context["AccountBrowserItemType"] = e.AccountBrowserItemType;
            context.AccountNumber = e.Account != null ? e.Account.Number : null;
            context.AccountType = e.Account != null ? e.Account.AccountType : null;
            context["AccountGroupId"] = e.AccountGroup != null ? e.AccountGroup.GroupId : null;
            context["SelectedWatchListName"] = e.WatchList != null ? e.WatchList.Name : null;
            context["SelectedWatchListId"] = e.WatchList != null ? e.WatchList.SequenceId : null;
            context["PredefinedWatchListName"] = e.PredefinedListName;

            SelectedAccount = e.Account;
            SelectedAccountGroup = e.AccountGroup;

            // A watch list is shown by the list view only.
            if (ViewNameListVisibility == Visibility.Collapsed && SelectedView != _viewList[0])
            {
                // The SelectedView setter closes the old view and shows the new one itself, so
                // this branch needs no extra show call.
                SelectedView = _viewList[0];
            }
            else if (_isActive)
            {
                // The same view is closed and opened again so that the new child receives the
                // updated context.
                CloseSelectedView();
                ShowSelectedView();
            }

            // Raised last, after the context and view reflect the new item, because the visibility
            // depends on that item.
            RaisePropertyChanged("ViewNameListVisibility");
        }

        private void ShowSelectedView()
        {
            // Nothing is shown until both a view and a menu item are chosen.
            if (SelectedView == null || AccountBrowserMenuItems.SelectedItem == null)
            {
                return;
            }

            // The child gets its own Clone, marked IsChildTool, and not this tool's LocalContext
            // list.
            var childContext = LocalContext[0].Clone();
            childContext["IsChildTool"] = true;
            var contexts = new List<Context> { childContext };

            // When the locator returns no control, Content stays null and nothing is hosted.
            UserControl control = _viewLocator.AddView(SelectedView.Contract, contexts, false);
            if (control == null)
            {
                return;
            }

            _viewLocator.SeedView(SelectedView.Contract, control, contexts);
            SelectedView.Content = control;

            // Either the control or its DataContext may implement IActivate; the control is
            // checked first.
            var child = (control as IActivate) ?? (control.DataContext as IActivate);
            if (child != null)
            {
                child.ActivatePane();
            }

            // Lets bindings see the new Content and the title taken from the child.
            RaisePropertyChanged("SelectedView");
            RaisePropertyChanged("ToolsInUseName");
        }

        private void CloseSelectedView()
        {
            if (SelectedView == null || SelectedView.Content == null)
            {
                return;
            }

            var control = SelectedView.Content;
            // Content is cleared before removal, so ToolsInUseName, SavingToolInLayout and
            // CanDeactivate stop seeing the removed view.
            SelectedView.Content = null;

            // The view locator deactivates the view as it lets it go.
            _viewLocator.RemoveView(control);
        }

        #endregion
    }
}
