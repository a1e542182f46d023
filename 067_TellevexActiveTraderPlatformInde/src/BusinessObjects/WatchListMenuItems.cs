/*
 * Builds and drives the watch-list selector menu: a root item whose children are an Accounts
 * submenu and a Watch Lists submenu, filled from account and watch-list collections, with an
 * optional combined all-lists entry placed first. Each leaf item is a nested WatchListMenuItem
 * subclass that supplies its own display text and builds its own WatchListSelectedEventArgs.
 * Clicking or programmatically loading a leaf rewrites the root's text, raises a changing event
 * carrying the previous selection, then stores the new selection in lastEventArgs and raises a
 * changed or loaded event. Load must run before LoadCustomLists, LoadPositions, SelectWatchList or
 * DefaultAccount, because they read the submenu properties that Load assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using System.Windows;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class WatchListMenuItems : MenuItemDataCollection
    {
        #region Constants

        /// <summary>
        /// Assigned as the TemplateName of the root item that Load creates.
        /// </summary>
        private const string RootItemTemplate = "WatchListItemsRootItemTemplate";

        #endregion
        #region WatchListSelectChanged Event
        /// <summary>
        /// Changing carries the previous selection, Changed follows a user click, and Loaded
        /// follows a programmatic selection made through SelectWatchList.
        /// </summary>
        public event EventHandler<WatchListSelectedEventArgs> WatchListSelectionChanging;
        public event EventHandler<WatchListSelectedEventArgs> WatchListSelectionChanged;
        public event EventHandler<WatchListSelectedEventArgs> WatchListSelectionLoaded;

        /// <summary>
        /// Fires only when a selection already exists, so the very first pick of a session raises
        /// no Changing event.
        /// </summary>
        void OnWatchListSelectionChanging()
        {
            if (lastEventArgs != null)
            {
                EventHandler<WatchListSelectedEventArgs> t = WatchListSelectionChanging;
                if (t != null)
                {
                    t(this, this.lastEventArgs);
                }
                // Clearing the field means Changing fires at most once for each stored selection,
                // and SelectedItem reads null until Changed or Loaded stores the new one.
                lastEventArgs = null; //reset last selection
            }
        }
        /// <summary>
        /// The new args are stored before handlers run, so a handler that reads SelectedItem
        /// already sees the new selection.
        /// </summary>
        void OnWatchListSelectionChanged(WatchListSelectedEventArgs evtArgs)
        {
            lastEventArgs = evtArgs; //save latest selected
            EventHandler<WatchListSelectedEventArgs> t = WatchListSelectionChanged;
            if (t != null)
            {
                t(this, evtArgs);
            }
        }
        void OnWatchListSelectionLoaded(WatchListSelectedEventArgs evtArgs)
        {
            lastEventArgs = evtArgs; //save latest selected
            EventHandler<WatchListSelectedEventArgs> t = WatchListSelectionLoaded;
            if (t != null)
            {
                t(this, evtArgs);
            }
        }
        #endregion

        #region Menu Classes
        /// <summary>
        /// Base for every leaf item; subclasses supply only the root caption and the event args,
        /// and the click and load sequence here is shared by all of them.
        /// </summary>
        abstract class WatchListMenuItem : MenuItemData
        {
            private WatchListMenuItems parentMenu;
            public WatchListMenuItem(WatchListMenuItems parentMenu) : base()
            {
                this.parentMenu = parentMenu;
            }
            public abstract string RootMenuText
            {
                get;
            }
            /// <summary>
            /// The order matters: the changing event must be raised while lastEventArgs still holds
            /// the old selection, and only then is it replaced by the new one.
            /// </summary>
            public override void OnClick()
            {
                parentMenu.RootItem.Text = RootMenuText;
                parentMenu.OnWatchListSelectionChanging();
                parentMenu.OnWatchListSelectionChanged(CreateEventArgs());
            }
            /// <summary>
            /// Same sequence as OnClick except that the Loaded event is raised, so listeners can
            /// tell a restored selection from one the user picked.
            /// </summary>
            public override void OnLoad()
            {
                parentMenu.RootItem.Text = RootMenuText;
                parentMenu.OnWatchListSelectionChanging();
                parentMenu.OnWatchListSelectionLoaded(CreateEventArgs());
            }
            protected abstract WatchListSelectedEventArgs CreateEventArgs();
        }
        /// <summary>
        /// Leaf for one custom watch list; both its menu text and the root caption come from the
        /// list's Name.
        /// </summary>
        class CustomWatchListMenuItem : WatchListMenuItem
        {
            public CustomWatchListMenuItem(WatchListMenuItems parentMenu, WatchList watchlist)
                : base(parentMenu)
            {
                this.Text = watchlist.Name;
                this.WatchList = watchlist;
            }
            public WatchList WatchList { get; private set; }
            public override string RootMenuText
            {
                get { return WatchList.Name; }
            }
            protected override WatchListSelectedEventArgs CreateEventArgs()
            {
                return WatchListSelectedEventArgs.CreateForCustom(WatchList);
            }
        }
        /// <summary>
        /// Leaf for one account, labelled with the account's Name; SelectWatchList matches it by
        /// Account.Number instead.
        /// </summary>
        class AccountWatchListMenuItem : WatchListMenuItem
        {
            public AccountWatchListMenuItem(WatchListMenuItems parentMenu, Account account)
                : base(parentMenu)
            {
                this.Text = account.Name;
                this.Account = account;
            }
            public Account Account { get; private set; }
            public override string RootMenuText
            {
                get { return Account.Name; }
            }
            protected override WatchListSelectedEventArgs CreateEventArgs()
            {
                return WatchListSelectedEventArgs.CreateForAccount(Account);
            }
        }
        /// <summary>
        /// Aggregate leaf that LoadPositions places first under the Accounts submenu.
        /// </summary>
        class AllAccountsWatchListMenuItem : WatchListMenuItem
        {
            public AllAccountsWatchListMenuItem(WatchListMenuItems parentMenu)
                : base(parentMenu)
            {
                this.Text = AllAccountsName;
            }

            public override string RootMenuText
            {
                get { return AllAccountsName; }
            }

            protected override WatchListSelectedEventArgs CreateEventArgs()
            {
                return WatchListSelectedEventArgs.CreateForAllAccounts();
            }
        }
        /// <summary>
        /// Aggregate leaf that LoadCustomLists places first under the Watch Lists submenu when
        /// includeAll is true.
        /// </summary>
        class AllCustomWatchListMenuItem : WatchListMenuItem
        {
            public AllCustomWatchListMenuItem(WatchListMenuItems parentMenu)
                : base(parentMenu)
            {
                this.Text = AllWatchListsName;
            }
            public override string RootMenuText
            {
                get { return AllWatchListsName; }
            }
            protected override WatchListSelectedEventArgs CreateEventArgs()
            {
                return WatchListSelectedEventArgs.CreateForAllCustom();
            }
        }

        /// <summary>
        /// Combined entry that Load(bool) inserts at the very top of the root's children.
        /// </summary>
        class AllWatchListMenuItem : WatchListMenuItem
        {
            public AllWatchListMenuItem(WatchListMenuItems parentMenu)
                : base(parentMenu)
            {
                this.Text = AllAccountsAndAllWatchListsName;
            }
            public override string RootMenuText
            {
                get { return AllAccountsAndAllWatchListsName; }
            }
            protected override WatchListSelectedEventArgs CreateEventArgs()
            {
                return WatchListSelectedEventArgs.CreateForAllWatchList();
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Set only by Load; the leaves write their captions into its Text when they are clicked or
        /// loaded.
        /// </summary>
        public MenuItemData RootItem { get; private set; }
        /// <summary>
        /// Holds the most recent selection, or null before any selection and briefly between the
        /// changing event and the next changed or loaded event.
        /// </summary>
        private WatchListSelectedEventArgs lastEventArgs;

        #endregion

        #region Public Properties
        /// <summary>
        /// Exposes the stored args through the narrower ISelectedWatchList interface, so callers
        /// see the current selection and cannot reach the factories.
        /// </summary>
        public ISelectedWatchList SelectedItem
        {
            get { return this.lastEventArgs; }
        }
        public MenuItemData CustomWatchListsMenuItems { get; set; }
        public MenuItemData AllWatchListsMenuItems { get; set; }
        public MenuItemData AccountWatchListsMenuItems { get; set; }
        public MenuItemData AccountGroupsWatchListsMenuItems { get; set; }

        /// <summary>
        /// After CleanUp runs, this returns null.
        /// </summary>
        public ICommand MenuItemClickCommand
        {
            get { return this._menuItemClickCommand; }
        }
        #endregion

        #region Update
        /// <summary>
        /// Restores a selection without a click by calling OnLoad on each matching leaf. If nothing
        /// matches, nothing changes. If several leaves match, each one loads in turn and the last
        /// one stays selected.
        /// </summary>
        public void SelectWatchList(WatchListType listType, String listID)
        {
            switch (listType)
            {
                case WatchListType.AllAccountsAllWatchlists:
                    // For this type the menu loads the All Accounts leaf from the Accounts
                    // submenu, not the combined top entry that Load(bool) adds.
                    foreach (var menuItem in AccountWatchListsMenuItems.Items.Where(m => m is AllAccountsWatchListMenuItem))
                        menuItem.OnLoad();
                    break;
                case WatchListType.Account:
                    // The account number is trimmed before comparing, but listID is not, and the
                    // comparison is case-sensitive: an account number of "123 " matches "123",
                    // while a listID of " 123" matches nothing.
                    foreach (var menuItem in AccountWatchListsMenuItems.Items.Where(m => m is AccountWatchListMenuItem).Cast<AccountWatchListMenuItem>().Where(m => m.Account.Number.Trim() == listID))
                        menuItem.OnLoad();
                    break;
                case WatchListType.Custom:
                    // Custom lists are matched by trimmed Name, so two lists named "Tech" and
                    // "Tech " would both match "Tech" and the second would end up selected.
                    foreach (var menuItem in CustomWatchListsMenuItems.Items.Where(m => m is CustomWatchListMenuItem).Cast<CustomWatchListMenuItem>().Where(m => m.WatchList.Name.Trim() == listID))
                        menuItem.OnLoad();
                    break;
                case WatchListType.AccountGroup:
                    foreach (var menuItem in AccountGroupsWatchListsMenuItems.Items.Where(m => m is AccountWatchListMenuItem).Cast<AccountWatchListMenuItem>().Where(m => m.Account.Number.Trim() == listID))
                        menuItem.OnLoad();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Drops the command so that MenuItemClickCommand returns null from now on.
        /// </summary>
        public void CleanUp()
        {
            this._menuItemClickCommand = null;
        }
        #endregion

        #region Load

        ICommand _menuItemClickCommand = new Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands.MenuItemClickedCommand();

        /// <summary>
        /// Returns the first real account leaf. Filtering by type skips the All Accounts item that
        /// LoadPositions puts first, and the result is null when no accounts are loaded.
        /// </summary>
        public Account DefaultAccount
        {
            get
            {
                //find the first account
                AccountWatchListMenuItem item = AccountWatchListsMenuItems.Items.Where(m => m is AccountWatchListMenuItem)
                    .Cast<AccountWatchListMenuItem>()
                    .FirstOrDefault();

                if (item != null)
                    return item.Account;

                return null;
            }
        }

        /// <summary>
        /// The submenu properties are assigned inside the Add calls. Calling Load again adds a
        /// second root and points the properties at the new submenus.
        /// </summary>
        public void Load()
        {
            this.Items.Add((RootItem = new MenuItemData { TemplateName = RootItemTemplate }));
            
            this.RootItem.Items.Add(this.AccountWatchListsMenuItems = new MenuItemData
            {
                Text = "Accounts",
            });

            this.RootItem.Items.Add(
                this.CustomWatchListsMenuItems = new MenuItemData
                {
                    Text = "Watch Lists",
                });
        }

        /// <summary>
        /// Runs the basic Load, then inserts the combined leaf at index 0 so it appears above the
        /// Accounts and Watch Lists submenus.
        /// </summary>
        public void Load(bool includeAllWatchList)
        {
            Load();

            //add to beginning
            this.RootItem.Items.Insert(0, new AllWatchListMenuItem(this));

            // Placeholder caption that stays on the root until a leaf's OnClick or OnLoad replaces
            // it with that leaf's RootMenuText.
            this.RootItem.Text = "Select Account / Watch List";
        }

        /// <summary>
        /// Rebuilds the Watch Lists submenu from scratch. A null or empty sequence leaves it empty
        /// and disabled. The sequence is enumerated more than once, once by Count and again by the
        /// loop.
        /// </summary>
        public void LoadCustomLists(IEnumerable<WatchList> customWatchlists, bool includeAll = false)
        {
            CustomWatchListsMenuItems.Items.Clear();

            //if null, must be logged out
            if (customWatchlists != null && customWatchlists.Count() != 0)
            {
                // The aggregate entry is added only when at least one input element exists, so
                // even a sequence holding only nulls gets it if includeAll is true.
                if (includeAll)
                {
                    CustomWatchListsMenuItems.Items.Add(new AllCustomWatchListMenuItem(this));
                }

                // Null entries are skipped, so a sequence of three items with one null yields two
                // custom leaves.
                foreach (WatchList watchList in customWatchlists.Where(list => list != null))
                {
                    CustomWatchListsMenuItems.Items.Add(new CustomWatchListMenuItem(this, watchList));
                }
            }

            // The submenu is enabled exactly when it ended up with at least one child.
            CustomWatchListsMenuItems.IsEnabled = CustomWatchListsMenuItems.Items.Count != 0;
        }

        /// <summary>
        /// Rebuilds the Accounts submenu from scratch. A null or empty account list leaves it empty
        /// and disabled.
        /// </summary>
        public void LoadPositions(IEnumerable<Account> accountList)
        {
            AccountWatchListsMenuItems.Items.Clear();

            //if null, must be logged out
            if (accountList != null && accountList.Count() != 0)
            {
                // Any non-empty account list gets the All Accounts leaf first, so two accounts
                // produce three children.
                AccountWatchListsMenuItems.Items.Add(new AllAccountsWatchListMenuItem(this));

                foreach (Account account in accountList)
                {
                    AccountWatchListsMenuItems.Items.Add(new AccountWatchListMenuItem(this, account));
                }
            }

            // The submenu is enabled only if something was added.
            AccountWatchListsMenuItems.IsEnabled = AccountWatchListsMenuItems.Items.Count != 0;
        }

        public void LoadAuthorizedAccounts(MenuItemData parentItem)
        {
            //not implemented
        }

        public void LoadManagedAccounts(MenuItemData parentItem)
        {
            //not implemented
        }
        #endregion

        /// <summary>
        /// These names serve both as the menu text and as the root caption of the aggregate leaves.
        /// </summary>
        private const string AllAccountsName = "All Accounts";
        private const string AllAccountsAndAllWatchListsName = "All Accounts / All Watch Lists";
        private const string AllWatchListsName = "All Watch Lists";
    }
}
