/*
 * Builds and drives the account browser menu: one root item with three sections (watch lists,
 * accounts, account groups), each refilled by its own Load method. The leaf items are private
 * nested classes that can describe themselves as selection event args. Load must run first,
 * because the other Load methods, the selection lookup and DefaultAccount dereference the section
 * items it creates. When a leaf is clicked or loaded, it puts its label on the root item, raises
 * Changing with the previous selection, then raises Changed or Loaded with fresh args, which
 * become SelectedItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class AccountBrowserMenuItems : MenuItemDataCollection
    {
        /// <summary>
        /// TemplateName given to the root item, so the view can render the root differently from
        /// section and leaf items.
        /// </summary>
        private const string RootItemTemplate = "AccountBrowserRootItemTemplate";

        /// <summary>
        /// Backs AllAccountsItem. It is replaced only when LoadAccounts receives a non-empty list.
        /// </summary>
        private AccountBrowserMenuItems.AllAccountsWatchListMenuItem _allAccountsItem;
        /// <summary>
        /// Current selection. It is set when Changed or Loaded is raised, passed to Changing
        /// handlers as the outgoing selection, and then cleared.
        /// </summary>
        private AccountBrowserItemSelectedEventArgs _lastEventArgs;

        private readonly IConfiguration _config;
        private ICommand _menuItemClickCommand = new MenuItemClickedCommand();

        /// <summary>
        /// Without a configuration, LoadCustomLists adds no predefined lists.
        /// </summary>
        public AccountBrowserMenuItems()
        {
           
        }

        public AccountBrowserMenuItems(IConfiguration config)
        {
            _config = config;
        }

       
        /// <summary>
        /// The sections are created here and kept in properties, so the Load methods can clear and
        /// refill their Items without rebuilding the tree.
        /// </summary>
        public void Load()
        {
            // Root node
            Items.Add(RootItem = new MenuItemData
                {
                    TemplateName = RootItemTemplate,
                });

            // Watchlists Section
            RootItem.Items.Add(CustomWatchListsMenuItems = new MenuItemData { Text = "Watch Lists" });

            // Accounts Section
            RootItem.Items.Add(AccountsMenuItems = new MenuItemData { Text = "Accounts" });

            // Account Group Section
            RootItem.Items.Add(AccountGroupMenuItems = new MenuItemData { Text = "Account Groups" });
        }

        /// <summary>
        /// Custom lists come first, with null entries dropped and the rest sorted by Name.
        /// Predefined names from the configuration follow in their given order, behind a separator
        /// only when at least one custom list exists. For example, two custom lists and three
        /// predefined names give six items: the two lists, a separator, then the three names.
        /// </summary>
        public void LoadCustomLists(IList<WatchList> customWatchlists)
        {
            CustomWatchListsMenuItems.Items.Clear();
            if (customWatchlists != null && customWatchlists.Count > 0)
            {
                foreach (var watchlist in customWatchlists.Where(list => list != null).OrderBy(list => list.Name))
                {
                    CustomWatchListsMenuItems.Items.Add(new CustomWatchListMenuItem(this, watchlist));
                }
            }

            // Set before the early returns, so the section's enabled state is right even when
            // there is no configuration or no predefined list.
            CustomWatchListsMenuItems.IsEnabled = CustomWatchListsMenuItems.Items.Count!=0;

            if (_config == null)
            {
                return;
            }

            List<string> predefinedLists = _config.GetPredefinedWatchLists();
            if (predefinedLists == null || predefinedLists.Count <= 0)
            {
                return;
            }

            if (CustomWatchListsMenuItems.Items.Count > 0)
            {
                CustomWatchListsMenuItems.Items.Add(new MenuItemData { IsSeparator = true });
            }

            foreach (string list in predefinedLists)
            {
                CustomWatchListsMenuItems.Items.Add(new PredefinedWatchListMenuItem(this, list));
            }

            // Recomputed because predefined lists may have filled a section that had no custom
            // lists.
            CustomWatchListsMenuItems.IsEnabled = CustomWatchListsMenuItems.Items.Count!=0;
        }

        public void LoadAccounts(IList<Account> accountList)
        {
            AccountsMenuItems.Items.Clear();
            if (accountList != null && accountList.Count > 0)
            {
                // The All Accounts entry exists only when there is at least one account, and it is
                // then always the first item of the section.
                _allAccountsItem = new AllAccountsWatchListMenuItem(this);

                AccountsMenuItems.Items.Add(_allAccountsItem);

                foreach (var account in accountList)
                {
                    AccountsMenuItems.Items.Add(new AccountMenuItem(this, account));
                }
            }
            AccountsMenuItems.IsEnabled = AccountsMenuItems.Items.Count!=0;
        }

        public void LoadAccountGroups(IList<AccountGroup> accountGroups)
        {
            AccountGroupMenuItems.Items.Clear();
            if (accountGroups != null && accountGroups.Count > 0)
            {
                foreach(var group in accountGroups)
                {
                    // Groups whose AccountNumbers is null or empty get no menu item.
                    if (group.AccountNumbers != null && group.AccountNumbers.Count > 0)
                    {
                        AccountGroupMenuItems.Items.Add(new AccountGroupMenuItem(this, group));
                    }
                }
            }
            AccountGroupMenuItems.IsEnabled = AccountGroupMenuItems.Items.Count > 0;
        }

        /// <summary>
        /// Outside history view every account item is shown. In history view only accounts whose
        /// AccountType is exactly "0" or "6" stay visible. The All Accounts entry is not an
        /// AccountMenuItem, so it is never hidden here.
        /// </summary>
        public void SetAccountItemVisibility(bool isHistoryView)
        {
            if (AccountsMenuItems != null && AccountsMenuItems.Items != null)
            {
                foreach (var menuItem in AccountsMenuItems.Items)
                {
                    if (menuItem is AccountMenuItem)
                    {
                        menuItem.IsVisible = !isHistoryView || ((menuItem as AccountMenuItem).Account.AccountType == "0" || (menuItem as AccountMenuItem).Account.AccountType == "6");
                    }
                }
            }
        }

        /// <summary>
        /// The caller decides for each group from its account numbers. A null predicate hides every
        /// group item.
        /// </summary>
        public void SetAccountGroupItemVisibility(Func<List<string>, bool> isGroupVisible)
        {
            if (AccountGroupMenuItems != null && AccountGroupMenuItems.Items != null)
            {
                foreach (var menuItem in AccountGroupMenuItems.Items)
                {
                    if (menuItem is AccountGroupMenuItem)
                    {
                        menuItem.IsVisible = isGroupVisible != null && isGroupVisible((menuItem as AccountGroupMenuItem).AccountGroup.AccountNumbers);
                    }
                }
            }
        }

        public MenuItemData RootItem { get; private set; }
        /// <summary>
        /// Null until the first Changed or Loaded event, and cleared again whenever Changing is
        /// raised.
        /// </summary>
        public ISelectedAccountBrowserMenuItem SelectedItem { get { return _lastEventArgs; } }

        public MenuItemData CustomWatchListsMenuItems { get; set; }
        public MenuItemData  AccountsMenuItems { get; set; }
        public MenuItemData  AccountGroupMenuItems { get; set; }

        public ICommand MenuItemClickCommand
        {
            get { return _menuItemClickCommand; }
        }

        /// <summary>
        /// First real account, skipping the All Accounts entry at the head of the section. Null
        /// when the section holds no accounts.
        /// </summary>
        public Account DefaultAccount
        {
            get
            {
                var item = AccountsMenuItems.Items.Where(m => m is AccountMenuItem).Cast<AccountMenuItem>().FirstOrDefault();
                return item != null ? item.Account : null;
            }
        }

        public MenuItemData AllAccountsItem
        {
            get { return _allAccountsItem; }
        }

        /// <summary>
        /// Restores a selection by the values WatchListUniqueID produces. Account Number,
        /// SequenceId and GroupId are trimmed before comparing but listID is not, so a Number of
        /// "12345 " matches "12345" while a listID of " 12345" never matches. Predefined lists
        /// compare their label with Equals. The matching item's OnLoad raises Loaded rather than
        /// Changed. When nothing matches, nothing happens.
        /// </summary>
        public void SelectAccountBrowserItem(WatchListType listType, string listID)
        {
            switch (listType)
            {
                case WatchListType.AllAccounts:
                    var allAccounts = AccountsMenuItems.Items.FirstOrDefault(m => m is AllAccountsWatchListMenuItem);
                    if (allAccounts != null)
                    {
                        allAccounts.OnLoad();
                    }
                    break;

                case WatchListType.Account:
                    var account = AccountsMenuItems.Items.OfType<AccountMenuItem>().FirstOrDefault(m => m.Account.Number.Trim() == listID);
                    if (account != null)
                    {
                        account.OnLoad();
                    }
                    break;

                case WatchListType.CustomWatchlist:
                    var watchList = CustomWatchListsMenuItems.Items.OfType<CustomWatchListMenuItem>().FirstOrDefault(m => m.WatchList.SequenceId.Trim() == listID);
                    if (watchList != null)
                    {
                        watchList.OnLoad();
                    }
                    break;

                case WatchListType.PredefinedWatchlist:
                    var predefinedWatchList = CustomWatchListsMenuItems.Items.OfType<PredefinedWatchListMenuItem>().FirstOrDefault(m => m.RootMenuText.Equals(listID));
                    if (predefinedWatchList != null)
                    {
                        predefinedWatchList.OnLoad();
                    }
                    break;

                case WatchListType.AccountGroup:
                    var accountGroup = AccountGroupMenuItems.Items.OfType<AccountGroupMenuItem>().FirstOrDefault(m => m.AccountGroup.GroupId.Trim() == listID);
                    if (accountGroup != null)
                    {
                        accountGroup.OnLoad();
                    }
                    break;
            }
        }

        public event EventHandler<AccountBrowserItemSelectedEventArgs> AccountBrowserSelectionChanging;
        public event EventHandler<AccountBrowserItemSelectedEventArgs> AccountBrowserSelectionChanged;
        public event EventHandler<AccountBrowserItemSelectedEventArgs> AccountBrowserSelectionLoaded;
        public event EventHandler<AccountBrowserItemSelectedEventArgs> AccountBrowserSelectionCanExecute; 

        /// <summary>
        /// Tells handlers the current selection is being left, then forgets it. When there is no
        /// previous selection, no event is raised.
        /// </summary>
        private void OnAccountBrowserSelectionChanging()
        {
            if (_lastEventArgs != null)
            {
                EventHandler<AccountBrowserItemSelectedEventArgs> handler = AccountBrowserSelectionChanging;
                if (handler != null)
                {
                    handler(this, _lastEventArgs);
                }
                _lastEventArgs = null;
            }
        }

        /// <summary>
        /// The selection is recorded before the handlers run, so they already see it as
        /// SelectedItem.
        /// </summary>
        private void OnAccountBrowserSelectionChanged(AccountBrowserItemSelectedEventArgs evtArgs)
        {
            EventHandler<AccountBrowserItemSelectedEventArgs> handler = AccountBrowserSelectionChanged;
            _lastEventArgs = evtArgs ;
            if (handler != null)
            {
                handler(this, evtArgs);
            }
        }

        /// <summary>
        /// Handlers answer by setting CanExecute on the shared args, so with several handlers the
        /// last write wins. With no subscribers the action is allowed.
        /// </summary>
        private bool OnAccountBrowserSelectionCanExecute(AccountBrowserItemSelectedEventArgs evtArgs)
        {
            EventHandler<AccountBrowserItemSelectedEventArgs> handler = AccountBrowserSelectionCanExecute;

            if (handler != null)
            {
                handler(this, evtArgs);

                return evtArgs.CanExecute;
            }
            return true;
        }

        /// <summary>
        /// Same bookkeeping as Changed but on a separate event, so listeners can tell a restore
        /// through SelectAccountBrowserItem from a click.
        /// </summary>
        private void OnWatchListSelectionLoaded(AccountBrowserItemSelectedEventArgs evtArgs)
        {
            EventHandler<AccountBrowserItemSelectedEventArgs> handler = AccountBrowserSelectionLoaded;
            _lastEventArgs = evtArgs;
            if (handler != null)
            {
                handler(this, evtArgs);
            }
        }

        /// <summary>
        /// Re-sorts the custom list items by their current Text, for example after a rename. They
        /// are removed and reinserted at indices 0, 1, 2 and so on. The separator and predefined
        /// items are not moved, so they end up after the custom lists.
        /// </summary>
        public void SortCustomItems()
        {
            if (CustomWatchListsMenuItems == null || CustomWatchListsMenuItems.Items == null)
            {
                return;
            }

            List<CustomWatchListMenuItem> oldMenuItemsList = CustomWatchListsMenuItems.Items.OfType<CustomWatchListMenuItem>().OrderBy(item => item.Text).ToList();

            foreach (CustomWatchListMenuItem item in oldMenuItemsList)
            {
                CustomWatchListsMenuItems.Items.Remove(item);
            }

            int i = 0;
            foreach (CustomWatchListMenuItem item in oldMenuItemsList)
            {
                CustomWatchListsMenuItems.Items.Insert(i++, item);
            }
        }

        /// <summary>
        /// Renames the item that holds this WatchList. When that list's SequenceId equals the
        /// current selection's WatchListUniqueID, the root label changes too. Item order is not
        /// updated here; SortCustomItems does that.
        /// </summary>
        public void UpdateCustomItem(WatchList listToUpdate)
        {
            if (CustomWatchListsMenuItems == null || CustomWatchListsMenuItems.Items == null)
            {
                return;
            }

            MenuItemData customItem = CustomWatchListsMenuItems.Items.FirstOrDefault(item => item is CustomWatchListMenuItem && ((CustomWatchListMenuItem)item).WatchList == listToUpdate);
            
            if (customItem != null)
            {
                customItem.Text = listToUpdate.Name;

                if (SelectedItem != null && SelectedItem.WatchListUniqueID == listToUpdate.SequenceId)
                {
                    RootItem.Text = listToUpdate.Name;
                }
            }
        }

        public void CleanUp()
        {
            // After this call, MenuItemClickCommand returns null.
            _menuItemClickCommand = null;
        }

        /// <summary>
        /// Shared behaviour of every leaf item: it holds its owning menu and turns clicks, loads
        /// and can-execute queries into that menu's events. Each event gets newly created args from
        /// CreateEventArgs.
        /// </summary>
        private abstract class AccountBrowserMenuItem : MenuItemData
        {
            private AccountBrowserMenuItems _parentMenu;

            public abstract string RootMenuText { get; }

            protected abstract AccountBrowserItemSelectedEventArgs CreateEventArgs();

            public AccountBrowserMenuItem(AccountBrowserMenuItems parentMenu)
            {
                _parentMenu = parentMenu;
            }
            /// <summary>
            /// Order matters: Changing must run while the old selection is still stored, and
            /// Changed then stores the new one.
            /// </summary>
            public override void OnClick()
            {
                _parentMenu.RootItem.Text = RootMenuText;

                _parentMenu.OnAccountBrowserSelectionChanging();

                _parentMenu.OnAccountBrowserSelectionChanged(CreateEventArgs());
            }
            public override void OnLoad()
            {
                _parentMenu.RootItem.Text = RootMenuText;

                _parentMenu.OnAccountBrowserSelectionChanging();

                _parentMenu.OnWatchListSelectionLoaded(CreateEventArgs());
            }

            /// <summary>
            /// The root label is updated before the handlers answer, so it shows this item even
            /// when they refuse.
            /// </summary>
            public override bool CanExecute()
            {
                _parentMenu.RootItem.Text = RootMenuText;

                return _parentMenu.OnAccountBrowserSelectionCanExecute(CreateEventArgs());
            }
        }

        private class CustomWatchListMenuItem : AccountBrowserMenuItem
        {
            public CustomWatchListMenuItem(AccountBrowserMenuItems parentMenu, WatchList watchlist)
                : base(parentMenu)
            {
                this.Text = watchlist.Name;
                this.WatchList = watchlist;
            }

            public WatchList WatchList { get; private set; }

            public override string RootMenuText
            { 
                get
                {
                    return this.WatchList.Name;
                }
            }

            protected override AccountBrowserItemSelectedEventArgs CreateEventArgs()
            {
                return AccountBrowserItemSelectedEventArgs.CreateForCustom(this.WatchList);
            }
        }

        /// <summary>
        /// Has no payload object; its Text serves as root label, name and ID.
        /// </summary>
        private class PredefinedWatchListMenuItem : AccountBrowserMenuItem
        {
            public PredefinedWatchListMenuItem(AccountBrowserMenuItems parentMenu, string watchListName)
                : base(parentMenu)
            {
                this.Text = watchListName;
            }

            public override string RootMenuText
            { 
                get
                {
                    return this.Text;
                }
            }

            protected override AccountBrowserItemSelectedEventArgs CreateEventArgs()
            {
                return AccountBrowserItemSelectedEventArgs.CreateForPredefined(this.Text);
            }
        }

        private class AccountMenuItem : AccountBrowserMenuItem
        {
            public AccountMenuItem(AccountBrowserMenuItems parentMenu, Account account)
                : base(parentMenu)
            {
                this.Text = account.Name;
                this.Account = account;
            }

            public Account Account { get; private set; }

            public override string RootMenuText
            { 
                get
                {
                    return this.Account.Name;
                }
            }

            protected override AccountBrowserItemSelectedEventArgs CreateEventArgs()
            {
                return AccountBrowserItemSelectedEventArgs.CreateForAccount(this.Account);
            }
        }

        private class AccountGroupMenuItem : AccountBrowserMenuItem
        {
            public AccountGroupMenuItem(AccountBrowserMenuItems parentMenu, AccountGroup accountGroup)
                : base(parentMenu)
            {
                this.Text = accountGroup.GroupName;
                this.AccountGroup = accountGroup;
            }

            public AccountGroup AccountGroup { get; private set; }

            public override string RootMenuText
            { 
                get
                {
                    return this.AccountGroup.GroupName;
                }
            }

            protected override AccountBrowserItemSelectedEventArgs CreateEventArgs()
            {
                return AccountBrowserItemSelectedEventArgs.CreateForAccountGroup(this.AccountGroup);
            }
        }

        /// <summary>
        /// Shows the fixed label "All Accounts" and produces args that carry no payload.
        /// </summary>
        private class AllAccountsWatchListMenuItem : AccountBrowserMenuItem
        {
            public AllAccountsWatchListMenuItem(AccountBrowserMenuItems parentMenu)
                : base(parentMenu)
            {
                this.Text = "All Accounts";
            }

            public override string RootMenuText
            { 
                get
                {
                    return this.Text;
                }
            }

            protected override AccountBrowserItemSelectedEventArgs CreateEventArgs()
            {
                return AccountBrowserItemSelectedEventArgs.CreateForAllAccounts();
            }
        }
    }
}
