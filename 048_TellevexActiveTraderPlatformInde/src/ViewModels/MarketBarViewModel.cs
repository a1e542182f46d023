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
    /// The market bar (MarketBarView): the custom list of MarketBarPreference (default .DJI, .SPX,
    /// .IXIC) as MarketBarItems whose quotes stream through IQuoteService, the list menu, and the
    /// market breadth switches kept in the preference.
    /// </summary>
    [Export(typeof(IMarketBarViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MarketBarViewModel : ObservableObject, IMarketBarViewModel
    {
        private readonly IMarketBarPreference _preference;
        private readonly IQuoteService _quoteService;
        private readonly ObservableCollection<MarketBarItem> _items = new ObservableCollection<MarketBarItem>();
        private readonly ObservableCollection<MarketBarMenuItem> _listMenuItems = new ObservableCollection<MarketBarMenuItem>();
        private Request<QuoteRequest, List<QuoteItem>> _quoteRequest;
        private bool _stopTimer;

        [ImportingConstructor]
        public MarketBarViewModel(IMarketBarPreference preference, IQuoteService quoteService)
        {
            _preference = preference;
            _quoteService = quoteService;
            MenuItems = new MergedCollection<MarketBarMenuItem>();
            _listMenuItems.Add(new MarketBarMenuItem { Id = "Custom", Name = "Custom List", Type = MarketBarMenuItemType.CustomList, IsChecked = _preference.IsCustomSelected });
            MenuItems.AddCollection(_listMenuItems);
            ExecuteCustomTicker = new RelayCommand<object>(SetContextMenu);
            ExecuteEditCustomTicker = new RelayCommand<object>(o => EditCustomList());
            ExecuteCustomAccount = new RelayCommand<object>(SetContextMenu);
            LoadCustomList();
        }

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
                if (value)
                {
                    _preference.SelectedMarketBarType = MarketBarMenuItemType.CustomList;
                    LoadCustomList();
                }
                RaisePropertyChanged("IsCustomTicker");
            }
        }

        public bool IsAccountTicker
        {
            get { return _preference.IsAccountSelected; }
            set
            {
                if (value)
                {
                    _preference.SelectedMarketBarType = MarketBarMenuItemType.Account;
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
                }
                RaisePropertyChanged("IsWatchListTicker");
            }
        }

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
        public bool IsNyseNewHighIssues { get { return _preference.IsNyseNewHighIssues; } set { _preference.IsNyseNewHighIssues = value; RaisePropertyChanged("IsNyseNewHighIssues"); } }
        public bool IsNyseVolumeAdvance { get { return _preference.IsNyseVolumeAdvance; } set { _preference.IsNyseVolumeAdvance = value; RaisePropertyChanged("IsNyseVolumeAdvance"); } }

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
        /// A menu item picks the list the bar shows (only the custom list has items here).
        /// </summary>
        public void SetContextMenu(object menuItem)
        {
            var item = menuItem as MarketBarMenuItem;
            if (item == null)
            {
                return;
            }
            foreach (var listItem in _listMenuItems)
            {
                listItem.IsChecked = listItem == item;
            }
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
        /// Rebuilds the bar from the preference's custom list and streams its quotes.
        /// </summary>
        public void LoadCustomList()
        {
            ClearItems();
            var symbols = (_preference.MarketBarCustomLists ?? new ObservableCollection<string>())
                .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.ToUpper()).Distinct().ToList();
            foreach (var symbol in symbols)
            {
                _items.Add(new MarketBarItem { RequestedSymbol = symbol });
            }
            if (symbols.Count == 0)
            {
                return;
            }
            _quoteRequest = new Request<QuoteRequest, List<QuoteItem>>(
                new QuoteRequest { SymbolList = symbols, IsStreaming = true }, OnQuotesReceived);
            _quoteService.Subscribe(_quoteRequest);
        }

        private void OnQuotesReceived(Response<QuoteRequest, List<QuoteItem>> response)
        {
            if (response.Result == null)
            {
                return;
            }
            foreach (var quoteItem in response.Result)
            {
                var item = _items.FirstOrDefault(i => string.Equals(i.RequestedSymbol, quoteItem.Symbol, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    item.QuoteItem = quoteItem;
                }
            }
        }

        private void ClearItems()
        {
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
            var window = ClassFactory.CreateInstance<ATModalWindow>("EditCustomMBView");
            if (window != null && window.ShowDialog() == true)
            {
                LoadCustomList();
            }
        }
    }
}
