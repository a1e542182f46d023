/*
 * Keeps a bar of streaming quote tiles for whichever symbol list the preference selects, beside a
 * menu merged from three sources: the fixed custom-list entry, the accounts (filled once when the
 * account service answers) and the watch lists (refilled on every watch-list change). Picking a
 * menu item writes its id and type into the preference through CustomAccountData and the
 * Is...Ticker setters, each of which calls Load. Load stamps a load number and asks the matching
 * service, and Show builds tiles only while that number is still the newest. Show drops the old
 * quote subscription through ClearItems before subscribing anew, and OnQuotesReceived matches
 * incoming quotes to tiles by symbol. The current choice is held only in the preference, never in
 * fields here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// The market bar (MarketBarView): the symbols of the list the preference names, as
    /// MarketBarItems whose quotes stream through IQuoteService: the custom list (default .DJI,
    /// .SPX, .IXIC), the positions of one account or of all accounts, or a watch list; the menu
    /// offers these lists, and the market breadth switches are kept in the preference. One instance
    /// serves the bar and its tiles (SymbolTicker), which clean up when it clears its items.
    /// </summary>
    [Export(typeof(IMarketBarViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MarketBarViewModel : ObservableObject, IMarketBarViewModel
    {
        private readonly IMarketBarPreference _preference;
        private readonly IQuoteService _quoteService;
        /// <summary>
        /// The tiles on the bar; Show always replaces the whole set and never edits it in place.
        /// </summary>
        private readonly ObservableCollection<MarketBarItem> _items = new ObservableCollection<MarketBarItem>();
        /// <summary>
        /// These three collections feed MenuItems, and their AddCollection order in the constructor
        /// sets the menu order: custom list, accounts, watch lists.
        /// </summary>
        private readonly ObservableCollection<MarketBarMenuItem> _listMenuItems = new ObservableCollection<MarketBarMenuItem>();
        private readonly ObservableCollection<MarketBarMenuItem> _accountMenuItems = new ObservableCollection<MarketBarMenuItem>();
        private readonly ObservableCollection<MarketBarMenuItem> _watchListMenuItems = new ObservableCollection<MarketBarMenuItem>();
        private readonly IAccountService _accountService;
        private readonly IPositionsService _positionsService;
        private readonly IWatchListService _watchListService;
        /// <summary>
        /// The single live streaming subscription for the current tiles, or null while no tiles are
        /// shown; ClearItems unsubscribes it before Show creates the next one.
        /// </summary>
        private Request<QuoteRequest, List<QuoteItem>> _quoteRequest;
        private bool _stopTimer;
        /// <summary>
        /// Raised by every Load. A reply tagged with an older number is ignored: choose account A
        /// (load 1), then a watch list (load 2); if A's positions arrive late, Show(1, ...) sees 1
        /// != 2 and leaves the watch list on the bar.
        /// </summary>
        private int _loadCount;
        /// <summary>
        /// The Id of the All Accounts menu item; IsAccountTicker compares CustomAccountData with it
        /// to pick AllAccounts over Account.
        /// </summary>
        private const string AllAccountsId = "All";

        [ImportingConstructor]
        public MarketBarViewModel(IMarketBarPreference preference, IQuoteService quoteService, IAccountService accountService,
            IPositionsService positionsService, IWatchListService watchListService)
        {
            _preference = preference;
            _quoteService = quoteService;
            _accountService = accountService;
            _positionsService = positionsService;
            _watchListService = watchListService;
            MenuItems = new MergedCollection<MarketBarMenuItem>();
            _listMenuItems.Add(new MarketBarMenuItem { Id = "Custom", Name = "Custom List", Type = MarketBarMenuItemType.CustomList });
            MenuItems.AddCollection(_listMenuItems);
            MenuItems.AddCollection(_accountMenuItems);
            MenuItems.AddCollection(_watchListMenuItems);
            // Both menu commands route to SetContextMenu, which reads the menu item passed as the
            // command parameter.
            ExecuteCustomTicker = new RelayCommand<object>(SetContextMenu);
            ExecuteEditCustomTicker = new RelayCommand<object>(o => EditCustomList());
            ExecuteCustomAccount = new RelayCommand<object>(SetContextMenu);
            // The accounts are requested only here, so the account entries of the menu are built
            // once per instance.
            new Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(null, OnAccountsReceived).Invoke(_accountService);
            // The handler is attached before the first request, so a watch-list change made after
            // construction also refreshes the menu.
            _watchListService.WatchListsChangedEvent += (sender, e) => RequestWatchLists();
            RequestWatchLists();
            // Shows whatever list the preference names at startup; account and watch-list data
            // arrive later through their callbacks.
            Load();
        }

        /// <summary>
        /// Raised at the end of every ClearItems, so it fires before each rebuild of the bar and
        /// also when a load ends up empty.
        /// </summary>
        public event EventHandler<EventArgs> MarketBarItemClear;

        public IEnumerable<MarketBarItem> MarketBarItems
        {
            get { return _items; }
        }

        public MergedCollection<MarketBarMenuItem> MenuItems { get; private set; }

        public bool IsCustomTicker
        {
            get { return _preference.IsCustomSelected; }
            set
            {
                // Setting false changes nothing but the notification; setting true reloads even
                // when the custom list is already selected.
                if (value)
                {
                    _preference.SelectedMarketBarType = MarketBarMenuItemType.CustomList;
                    Load();
                }
                RaisePropertyChanged("IsCustomTicker");
            }
        }

        public bool IsAccountTicker
        {
            get { return _preference.IsAccountSelected || _preference.IsAllAccountsSelected; }
            set
            {
                if (value)
                {
                    // The type depends on CustomAccountData, so the id must be set before this
                    // flag; SetContextMenu does so.
                    _preference.SelectedMarketBarType = CustomAccountData == AllAccountsId ? MarketBarMenuItemType.AllAccounts : MarketBarMenuItemType.Account;
                    Load();
                }
                RaisePropertyChanged("IsAccountTicker");
            }
        }

        public bool IsWatchListTicker
        {
            get { return _preference.IsWatchListSelected; }
            set
            {
                if (value)
                {
                    _preference.SelectedMarketBarType = MarketBarMenuItemType.WatchList;
                    Load();
                }
                RaisePropertyChanged("IsWatchListTicker");
            }
        }

        /// <summary>
        /// Holds the chosen entry's Id: "Custom", an account number, AllAccountsId or a watch
        /// list's SequenceId.
        /// </summary>
        public string CustomAccountData
        {
            get { return _preference.SelectedMarketBarId; }
            set
            {
                _preference.SelectedMarketBarId = value;
                RaisePropertyChanged("CustomAccountData");
            }
        }

        public bool IsAmexAdvanceIssues { get { return _preference.IsAmexAdvanceIssues; } set { _preference.IsAmexAdvanceIssues = value; RaisePropertyChanged("IsAmexAdvanceIssues"); } }
        public bool IsAmexNewHighIssues { get { return _preference.IsAmexNewHighIssues; } set { _preference.IsAmexNewHighIssues = value; RaisePropertyChanged("IsAmexNewHighIssues"); } }
        public bool IsAmexVolumeAdvance { get { return _preference.IsAmexVolumeAdvance; } set { _preference.IsAmexVolumeAdvance = value; RaisePropertyChanged("IsAmexVolumeAdvance"); } }
        public bool IsNasdaqAdvanceIssues { get { return _preference.IsNasdaqAdvanceIssues; } set { _preference.IsNasdaqAdvanceIssues = value; RaisePropertyChanged("IsNasdaqAdvanceIssues"); } }
        public bool IsNasdaqNewHighIssues { get { return _preference.IsNasdaqNewHighIssues; } set { _preference.IsNasdaqNewHighIssues = value; RaisePropertyChanged("IsNasdaqNewHighIssues"); } }
        public bool IsNasdaqVolumeAdvance { get { return _preference.IsNasdaqVolumeAdvance; } set { _preference.IsNasdaqVolumeAdvance = value; RaisePropertyChanged("IsNasdaqVolumeAdvance"); } }
        public bool IsNyseAdvanceIssues { get { return _preference.IsNyseAdvanceIssues; } set { _preference.IsNyseAdvanceIssues = value; RaisePropertyChanged("IsNyseAdvanceIssues"); } }
        public bool IsNyseNewHighIssues { get { return _preference.IsNyseNewHighIssues; } set { _preference.IsNyseNewHighIssues = value; RaisePropertyChanged("IsNyseNewHighIssues"); } }
        public bool IsNyseVolumeAdvance { get { return _preference.IsNyseVolumeAdvance; } set { _preference.IsNyseVolumeAdvance = value; RaisePropertyChanged("IsNyseVolumeAdvance"); } }

        /// <summary>
        /// Only stored and announced here; nothing in this class reads it.
        /// </summary>
        public bool StopTimer
        {
            get { return _stopTimer; }
            set
            {
                _stopTimer = value;
                RaisePropertyChanged("StopTimer");
            }
        }

        public ICommand ExecuteCustomTicker { get; private set; }

        public ICommand ExecuteEditCustomTicker { get; private set; }

        public ICommand ExecuteCustomAccount { get; private set; }

        /// <summary>
        /// A menu item picks the list the bar shows.
        /// </summary>
        public void SetContextMenu(object menuItem)
        {
            var item = menuItem as MarketBarMenuItem;
            if (item == null)
            {
                return;
            }
            // The id goes first because the flag setters read it and Load captures it for the
            // reply.
            CustomAccountData = item.Id;
            switch (item.Type)
            {
                case MarketBarMenuItemType.CustomList:
                    IsCustomTicker = true;
                    break;
                case MarketBarMenuItemType.Account:
                case MarketBarMenuItemType.AllAccounts:
                    IsAccountTicker = true;
                    break;
                case MarketBarMenuItemType.WatchList:
                    IsWatchListTicker = true;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the bar from the list the preference names: the custom list at once, an
        /// account's or all accounts' position symbols or a watch list's symbols when they arrive
        /// (an answer for a list no longer chosen is dropped).
        /// </summary>
        private void Load()
        {
            // The load number and id are captured now, so a reply that arrives later is checked
            // and matched against the choice made in this call.
            int load = ++_loadCount;
            string id = CustomAccountData;
            // Checks the chosen menu entry at once, before its symbols arrive.
            MarkChosenList();
            switch (_preference.SelectedMarketBarType)
            {
                case MarketBarMenuItemType.Account:
                    // A reply with no positions passes null, which Show turns into an empty bar.
                    new Request<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>>(id, response =>
                        Show(load, response.Result.Response == null ? null : response.Result.Response.Select(p => p.Symbol)))
                        .Invoke(_positionsService);
                    break;
                case MarketBarMenuItemType.AllAccounts:
                    new Request<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>>(null, response =>
                        Show(load, response.Result.Response == null ? null : response.Result.Response.Values.SelectMany(v => v).Select(p => p.Symbol)))
                        .Invoke(_positionsService);
                    break;
                case MarketBarMenuItemType.WatchList:
                    new Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>(null, response =>
                        {
                            // The watch list is found by SequenceId equal to the chosen id; if it
                            // no longer exists the bar is emptied.
                            var list = response.Result.Response == null ? null : response.Result.Response.FirstOrDefault(w => w.SequenceId == id);
                            Show(load, list == null ? null : list.WatchListItems.Select(w => w.Symbol));
                        })
                        .Invoke(_watchListService);
                    break;
                default:
                    // Covers CustomList and any type not matched above, drawing symbols from the
                    // preference with no service call.
                    Show(load, _preference.MarketBarCustomLists);
                    break;
            }
        }

        private void MarkChosenList()
        {
            foreach (var item in _listMenuItems.Concat(_accountMenuItems).Concat(_watchListMenuItems))
            {
                // The custom entry is checked on type alone; other entries also need their Id to
                // match. With type Account and id "123", only the account entry numbered "123" is
                // checked, while All Accounts, being of type AllAccounts, stays clear.
                item.IsChecked = item.Type == _preference.SelectedMarketBarType
                    && (item.Type == MarketBarMenuItemType.CustomList || item.Id == CustomAccountData);
            }
        }

        /// <summary>
        /// Shows the symbols, each once, and streams their quotes.
        /// </summary>
        private void Show(int load, IEnumerable<string> list)
        {
            // The staleness check comes before ClearItems, so an outdated reply leaves the current
            // tiles and subscription untouched.
            if (load != _loadCount)
            {
                return;
            }
            ClearItems();
            // Blank entries are dropped and the rest upper-cased before duplicates are removed, so
            // "spx", "SPX" and " " give a single tile "SPX".
            var symbols = (list ?? Enumerable.Empty<string>())
                .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.ToUpper()).Distinct().ToList();
            foreach (var symbol in symbols)
            {
                _items.Add(new MarketBarItem { RequestedSymbol = symbol });
            }
            // With no symbols no subscription is made, and _quoteRequest stays null from
            // ClearItems.
            if (symbols.Count == 0)
            {
                return;
            }
            _quoteRequest = new Request<QuoteRequest, List<QuoteItem>>(
                new QuoteRequest { SymbolList = symbols, IsStreaming = true }, OnQuotesReceived);
            _quoteService.Subscribe(_quoteRequest);
        }

        /// <summary>
        /// The accounts become menu items (all accounts first).
        /// </summary>
        private void OnAccountsReceived(Response<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> response)
        {
            var accounts = response.Result.Response;
            if (accounts == null)
            {
                return;
            }
            // Rebuilt from scratch on each reply, with All Accounts always first.
            _accountMenuItems.Clear();
            _accountMenuItems.Add(new MarketBarMenuItem { Id = AllAccountsId, Name = "All Accounts", Type = MarketBarMenuItemType.AllAccounts });
            foreach (var account in accounts)
            {
                _accountMenuItems.Add(new MarketBarMenuItem { Id = account.Number, Name = account.Name, Type = MarketBarMenuItemType.Account });
            }
            // The entries are new objects, and Load may have run before they existed, so the
            // checkmark is reapplied.
            MarkChosenList();
        }

        private void RequestWatchLists()
        {
            new Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>(null, response =>
            {
                var lists = response.Result.Response;
                if (lists == null)
                {
                    return;
                }
                _watchListMenuItems.Clear();
                foreach (var list in lists)
                {
                    _watchListMenuItems.Add(new MarketBarMenuItem { Id = list.SequenceId, Name = list.Name, Type = MarketBarMenuItemType.WatchList });
                }
                // When a watch list is on the bar its contents may have changed, so it is
                // reloaded; Load also reapplies the checkmarks.
                if (IsWatchListTicker)
                {
                    Load();
                }
                else
                {
                    MarkChosenList();
                }
            }).Invoke(_watchListService);
        }

        private void OnQuotesReceived(Response<QuoteRequest, List<QuoteItem>> response)
        {
            if (response.Result == null)
            {
                return;
            }
            foreach (var quoteItem in response.Result)
            {
                // Matching ignores case; a quote for a symbol not on the bar is skipped. Since
                // Show keeps symbols distinct, at most one tile matches.
                var item = _items.FirstOrDefault(i => string.Equals(i.RequestedSymbol, quoteItem.Symbol, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    item.QuoteItem = quoteItem;
                }
            }
        }

        private void ClearItems()
        {
            // Streaming stops before the tiles are cleaned up, so no quote reaches a tile that is
            // being cleared.
            if (_quoteRequest != null)
            {
                _quoteService.Unsubscribe(_quoteRequest);
                _quoteRequest = null;
            }
            foreach (var item in _items)
            {
                item.CleanUp();
            }
            _items.Clear();
            MarketBarItemClear?.Invoke(this, EventArgs.Empty);
        }

        private void EditCustomList()
        {
            // The dialog is created by name through ClassFactory; the bar reloads only when the
            // dialog returns true, picking up the edited custom list.
            var window = ClassFactory.CreateInstance<ATModalWindow>("EditCustomMBView");
            if (window != null && window.ShowDialog() == true)
            {
                Load();
            }
        }
    }
}
