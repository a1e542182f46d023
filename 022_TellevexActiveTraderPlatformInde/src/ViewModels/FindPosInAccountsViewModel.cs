/*
 * Builds a view model that lists the positions held in tradable accounts for the displayed symbol,
 * and turns the user's row selection into trade contexts. A change of QuoteItem clears the
 * selection, rebuilds the context and calls RefreshData. RefreshData rebuilds AccountPositionsData
 * from ContextViewModel.Positions and Accounts, and if either has not arrived yet it defers the
 * work through _needRefresh until OnContextViewModelPropertyChanged has seen both. Selection
 * changes and the sell-all command both go through BuildMultipleContext, which writes the first
 * row into ContextViewModel.BaseContext and adds each further row as its own context. Row events
 * keep the TotalQuantity and TotalMarketValue notifications current, and Deactivate unhooks the
 * handlers and disposes the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.CommonUI.PAL;
using System.Collections.Specialized;
using System.Windows.Threading;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
   /// <summary>
   /// NonShared creation gives each import its own instance, so every open tool window has its own
   /// selection, rows and flags.
   /// </summary>
   [Export(typeof(IFindPosInAccountsViewModel))]
   [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FindPosInAccountsViewModel : BaseQuoteViewModel, IFindPosInAccountsViewModel
    {
        #region Constructors

        [ImportingConstructor]
        public FindPosInAccountsViewModel(
            ITradePreferences tradePreferences,
            SessionModel sessionModelData,
            IGlobalPreferences globalPreferences)
        {


            _needRefresh = false;
            _tradePreferences = tradePreferences;
            SessionModelData = sessionModelData;
            GlobalPreferences = globalPreferences;
            AccountPositionsData = new ObservableCollection<PositionAccountData>();
            SelectedPosItems = new ObservableCollection<object>();
            SelectedPosItems.CollectionChanged += OnPositionsSelectionChanged;

            // Accounts or positions may still be loading when the tool is created; these flags
            // record which of the two is already present.
            _gotAccounts = (ContextViewModel.Accounts != null);
            _gotPositions = (ContextViewModel.Positions != null);

            ToolLayoutProperties.PropertyChanged += OnToolLayoutPropertyChanged;

            // The context view model is only watched while at least one of the two collections is
            // missing, and the handler unsubscribes itself once both have arrived.
            if (!_gotAccounts || !_gotPositions)
            {
                ContextViewModel.PropertyChanged += OnContextViewModelPropertyChanged;
            }

            PropertyChanged += OnFindPosInAccountsViewModelPropertyChanged;

            ToolsInUseName = "Find Position In All Accounts";
        }

        #endregion



        #region eventhandlers

        /// <summary>
        /// Visibility of the close button depends on FocusState, so bindings are told to re-read
        /// ShowCloseButton whenever the focus state changes.
        /// </summary>
        private void OnToolLayoutPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
            if(e.PropertyName == "FocusState")
            {
                RaisePropertyChanged(ShowCloseButtonArgs);
            }
        }
        /// <summary>
        /// fires when there is a change in the selection of positions in the UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPositionsSelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove rebuild the context. A Clear raises Reset, which is ignored
            // here, so callers that clear the selection must call BuildMultipleContext themselves,
            // as the QuoteItem handler does.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                    BuildMultipleContext();
                    break;
            }
        }
        /// <summary>
        /// responsible for making a context out of the given positions selected in the UI
        /// </summary>
        /// <param name="isCloseAll">flag is set to true when close all button is clicked which will load all the data in the list (positions in all accounts) in the context </param>
        private void BuildMultipleContext(bool isCloseAll = false)
        {

            // The first row is written straight into BaseContext and every later row gets a new
            // Context that is added with AddContext. For example, three selected rows leave
            // BaseContext holding row one and make two AddContext calls, for rows two and three.
            bool first = true;
            // Every rebuild starts with ClearContext, followed by the tool's contract name, before
            // any symbol or row data is written.
            ContextViewModel.ClearContext();
            ContextViewModel.BaseContext["ContractName"] = ToolLayoutProperties.ContractName;


            Tellevex.Kali.Common.Abstractions.Context context = ContextViewModel.BaseContext;

            //if no selections are made then use the original symbol to make the context
            if (!isCloseAll && SelectedPosItems.Count == 0)
            {
                
                if (QuoteItem != null && QuoteItem.Quote != null)
                {
                    // An invalid quote leaves the context symbol empty rather than carrying the
                    // security's symbol.
                    context.Symbol = QuoteItem.Quote.IsValidQuote ? QuoteItem.Quote.Security.Symbol : string.Empty;
                    ContextViewModel.BaseContext["UnderlyingSymbol"] = QuoteItem.Quote.UnderlyingSymbol;
                    if (QuoteItem.Quote.Security.Type == SecurityType.Option)
                    {
                        ContextViewModel.BaseContext["CallPut"] = QuoteItem.Quote.Security.CallPutIndicator;
                        ContextViewModel.BaseContext["MLOStrike"] = QuoteItem.Quote.StrikePrice;
                        ContextViewModel.BaseContext["MLOExpiration"] = QuoteItem.Quote.ExpirationDate;
                        ContextViewModel.BaseContext["OptionType"] = QuoteItem.Quote.OptionType;
                    }

                }

            }

            // if position selections are made in the UI . load the context by adding each position
            else if (!isCloseAll)
            {

                // Each selected item must be a PositionAccountData, because the foreach cast
                // throws InvalidCastException for any other type.
                foreach (PositionAccountData item in SelectedPosItems)
                {

                    if (!first)
                    {
                        context = new Tellevex.Kali.Common.Abstractions.Context();
                    }

                    context["FromFPIAA"] = true;
                    context.Symbol = item.QuoteData.Security.Symbol;
                    ContextViewModel.BaseContext["UnderlyingSymbol"] = item.QuoteData.UnderlyingSymbol;
                    context["IsETF"] = item.QuoteData.Security.IsETF;
                    context["SecurityType"] = item.QuoteData.Security.Type;
                    context.AccountNumber = item.AccountData.Number;

                    // The option fields come from the tool's own quote, not from the row, and they
                    // always go into BaseContext.
                    if (QuoteItem != null && QuoteItem.Quote != null && QuoteItem.Quote.Security.Type == SecurityType.Option)
                    {
                        ContextViewModel.BaseContext["CallPut"] = QuoteItem.Quote.Security.CallPutIndicator;
                        ContextViewModel.BaseContext["MLOStrike"] = QuoteItem.Quote.StrikePrice;
                        ContextViewModel.BaseContext["MLOExpiration"] = QuoteItem.Quote.ExpirationDate;
                        ContextViewModel.BaseContext["OptionType"] = QuoteItem.Quote.OptionType;
                    }


                    if (item.PositionData != null)
                    {
                        context.AccountType = item.PositionData.AccountType;
                        // The signed quantity is carried through as is. A short position of -100
                        // gives OrderQuantity -100.0 and takes the buy branch below.
                        context.OrderQuantity = (double)item.PositionData.Quantity;
                        // A negative quantity is a short position, which is closed by buying:
                        // "BuyToClose" for an option, "BuyToCover" otherwise. Zero and positive
                        // quantities take the sell branch: "SellToClose" for an option, "Sell"
                        // otherwise.
                        if (item.PositionData.Quantity < 0)
                        {
                            context.TradeAction = item.QuoteData.Security.Type == SecurityType.Option ? "BuyToClose" : "BuyToCover";
                        }
                        else
                        {
                            context.TradeAction = item.QuoteData.Security.Type == SecurityType.Option ? "SellToClose" : "Sell";
                        }
                    }

                    if (!first)
                    {
                        ContextViewModel.AddContext(context);
                    }

                   

                    first = false;
                }
            }
            // if a 'close all' call is made then load all the items from the accpositions collection to load the context.

            else
            {

                // In close-all mode every listed row becomes a context, whatever is selected,
                // using the same first-row-into-BaseContext rule as the selection branch.
                foreach (PositionAccountData item in AccountPositionsData)
                {


                    if (!first)
                    {
                        context = new Tellevex.Kali.Common.Abstractions.Context();
                    }

                    context["FromFPIAA"] = true;
                    context.Symbol = item.QuoteData.Security.Symbol;
                    ContextViewModel.BaseContext["UnderlyingSymbol"] = QuoteItem.Quote.UnderlyingSymbol;
                    context["SecurityType"] = item.QuoteData.Security.Type;
                    context.AccountNumber = item.AccountData.Number;

                    if (QuoteItem != null && QuoteItem.Quote != null && QuoteItem.Quote.Security.Type == SecurityType.Option)
                    {
                        ContextViewModel.BaseContext["CallPut"] = QuoteItem.Quote.Security.CallPutIndicator;
                        ContextViewModel.BaseContext["MLOStrike"] = QuoteItem.Quote.StrikePrice;
                        ContextViewModel.BaseContext["MLOExpiration"] = QuoteItem.Quote.ExpirationDate;
                        ContextViewModel.BaseContext["OptionType"] = QuoteItem.Quote.OptionType;
                    }
                    if (item.PositionData != null)
                    {
                        context.AccountType = item.PositionData.AccountType;
                        context.OrderQuantity = (double)item.PositionData.Quantity;
                        if (item.PositionData.Quantity < 0)
                        {
                            context.TradeAction = item.QuoteData.Security.Type == SecurityType.Option ? "BuyToClose" : "BuyToCover";
                        }
                        else
                        {
                            context.TradeAction = item.QuoteData.Security.Type == SecurityType.Option ? "SellToClose" : "Sell";
                        }
                    }


                    if (!first)
                    {
                        ContextViewModel.AddContext(context);
                    }
                

                    first = false;
                }
            }
        }
        /// <summary>
        /// When both collections have arrived, any refresh that RefreshData deferred while a quote
        /// was set is run now.
        /// </summary>
        private void OnContextViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Positions"))
            {
                _gotPositions = true;
            }
            else if (e.PropertyName.Equals("Accounts"))
            {
                _gotAccounts = true;
            }
            if (_gotAccounts && _gotPositions)
            {
                ContextViewModel.PropertyChanged -= OnContextViewModelPropertyChanged;
                if (_needRefresh && Quote != null)
                {
                    RefreshData();
                }
            }
        }

        private void OnFindPosInAccountsViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new QuoteItem drops the old selection. Clear raises Reset, which
            // OnPositionsSelectionChanged ignores, so the context is rebuilt explicitly right
            // after it.
            if (e.PropertyName.Equals("QuoteItem"))
            {
                SelectedPosItems.Clear();
                BuildMultipleContext();

                if (Quote != null)
                {
                    ContextViewModel.BaseContext.Symbol = QuoteItem.Symbol;
                    ContextViewModel.BaseContext["IsETF"] = QuoteItem.Quote.Security.IsETF;
                    ContextViewModel.BaseContext["SecurityType"] = QuoteItem.Quote.Security.Type;

                    if (SecurityType.Option == QuoteItem.Quote.Security.Type)
                    {
                        ContextViewModel.BaseContext["CallPut"] = QuoteItem.Quote.Security.CallPutIndicator;
                    }

                    // A CUSIP is kept in the context only for Debt and RefPrice securities. Any
                    // other type removes a CUSIP left behind by an earlier quote.
                    if (QuoteItem.Quote.Security.Type == SecurityType.Debt || QuoteItem.Quote.Security.Type == SecurityType.RefPrice)
                    {
                        ContextViewModel.BaseContext["CUSIP"] = QuoteItem.Quote.Security.Cusip;
                    }
                    else if (ContextViewModel.BaseContext.ContainsKey("CUSIP"))
                    {
                        ContextViewModel.BaseContext.Remove("CUSIP");
                    }

                    RaisePropertyChanged(IsQuickQuoteVisibleArgs);
                }
                else
                {
                    // With no quote, the symbol, type and call/put entries are blanked so that no
                    // stale values reach tools linked to the context.
                    ContextViewModel.BaseContext.Symbol = string.Empty;
                    ContextViewModel.BaseContext["SecurityType"] = string.Empty;
                    ContextViewModel.BaseContext["CallPut"] = string.Empty;
                }
                RefreshData();
            }

        }

        /// <summary>
        /// Handles changes in market data for a position.
        /// </summary>
        private void OnPositionDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("RecentMarketValue"))
            {
                RaisePropertyChanged(TotalMarketValueArgs);
            }
        }

        private void OnPositionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Quantity"))
            {
                // A change in quantity can change both totals, so a single call raises
                // TotalQuantity and TotalMarketValue together.
                RaisePropertyChanged(_eventArgsList);
            }
        }
        #endregion
        #region Public


        /// <summary>
        /// Make a manual quote request.
        /// </summary>
        public override void RequestQuote()
        {
            // A linked tool pushes its symbol to the global context before the quote is requested.
            if (ToolLayoutProperties.IsLinked)
            {
                // sets the global context symbol which in turn would set the searchbar symbol
                GlobalContext.Symbol = DisplaySymbol;
            }
            // Index symbols are rejected with a validation error on DisplaySymbol and no request
            // is sent. Otherwise IsRequestInFlight stays true until RefreshData resets it.
            if (IsIndex(DisplaySymbol))
            {
                SetError("DisplaySymbol", IndicesNotSupported);
            }
            else
            {
                IsRequestInFlight = true;
                base.RequestQuote();
            }
        }
        ICommand _clearAccountContext;
        public ICommand ClearAccountContextCommand
        {
            get
            {
                // The command is created on first access and cached. Running it only removes the
                // account number from BaseContext.
                return _clearAccountContext ?? 
                (_clearAccountContext = new RelayCommand<object>(obj =>
                {                    
                    ContextViewModel.BaseContext.AccountNumber = null;
                }));
            }
        }

        ICommand _sellAllShares;
        public ICommand SellAllSharesCommand
        {
            get
            {
                return _sellAllShares ??
                (_sellAllShares = new RelayCommand<object>(obj =>
                {
                    // The context is filled with every listed row while the trade tool opens and
                    // is then rebuilt from the current selection, so BaseContext returns to its
                    // normal state. More than one row opens "MultiTradeView", and a single row or
                    // none opens the default trade tool.
                    BuildMultipleContext(true);
                    // show trade multi when total number of accounts are greater than 1 else trade single
                    if(AccountPositionsData.Count > 1)
                        ContextViewModel.OpenTool.Execute("MultiTradeView");
                    else
                        ContextViewModel.OpenDefaultTradeTool.Execute("DefaultTrade");
                    BuildMultipleContext();
                }));
            }
        }

        ICommand _openOptionSummaryCommand;
        public ICommand OpenOptionSummaryCommand
        {
            get
            {
                return _openOptionSummaryCommand ??
                (_openOptionSummaryCommand = new RelayCommand<object>(menuItem =>
                {
                    // The account is chosen in this order: the default account if one of its rows
                    // is listed, else the first listed row's account; with no rows, the default
                    // account from preferences, else the first known account. If none of these
                    // apply, the account number is left empty.
                    string accountNumber = string.Empty;

                    if (AccountPositionsData != null && AccountPositionsData.Count > 0)
                    {
                        if (!string.IsNullOrWhiteSpace(GlobalPreferences.DefaultAccountNumber)
                            && AccountPositionsData.Any(row => row.AccountData.Number.Equals(GlobalPreferences.DefaultAccountNumber)))
                        {
                            accountNumber = GlobalPreferences.DefaultAccountNumber;
                        }
                        else
                        {
                            accountNumber = AccountPositionsData.First().AccountData.Number;
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(GlobalPreferences.DefaultAccountNumber))
                    {
                        accountNumber = GlobalPreferences.DefaultAccountNumber;
                    }
                    else if (ContextViewModel.Accounts != null && ContextViewModel.Accounts.Count > 0)
                    {
                        accountNumber = ContextViewModel.Accounts.FirstOrDefault().Number;
                    }

                    ContextViewModel.BaseContext.AccountNumber = accountNumber;
                   
                    ContextViewModel.LaunchBrowserCommand.Execute(menuItem);
                }));
            }
        }

        /// <summary>
        /// opens the positions help page
        /// </summary>
        ICommand _openHelpCommand;
        public ICommand OpenHelpCommand
        {
            get
            {
                return _openHelpCommand ??
                (_openHelpCommand = new RelayCommand<string>(o =>
                {
                    // The command parameter is ignored, and the "HelpPositions" key is always
                    // passed to the browser command.
                    ContextViewModel.LaunchBrowserCommand.Execute("HelpPositions");               
                }));
            }
        }
        public SessionModel SessionModelData { get; set; }
        public IGlobalPreferences GlobalPreferences { get; set; }
       /// <summary>
       /// The constructor attaches the selection-changed handler to the collection it creates; the
       /// setter only raises a notification when the reference changes.
       /// </summary>
       public ObservableCollection<object> SelectedPosItems
        {
            get { return _selectedItems; }
            set
            {
                if (_selectedItems != value)
                {
                    _selectedItems = value;
                    RaisePropertyChanged(SelectedPosItemsArgs);
                }
            }
        }

        public ObservableCollection<PositionAccountData> AccountPositionsData
        {
            get { return _accountPositionsData; }
            set { _accountPositionsData = value; RaisePropertyChanged(AccountPositionsDataArgs); }
        }

        #endregion

        #region Private


        /// <summary>
        /// If accounts or positions are still missing, RefreshData only sets _needRefresh and
        /// returns, and OnContextViewModelPropertyChanged calls it again later.
        /// </summary>
        private void RefreshData()
        {
            if (!_gotAccounts || !_gotPositions)
            {
                _needRefresh = true;
                return;
            }



            IsRequestInFlight = false;
            _needRefresh = false;

            // Release the previous position elements.
            foreach (PositionAccountData row in AccountPositionsData)
            {
                // Handlers are detached before each row is disposed, so old rows stop raising
                // total notifications after the list is rebuilt.
                row.PropertyChanged -= OnPositionDataPropertyChanged;
                row.PositionData.PropertyChanged -= OnPositionPropertyChanged;
                row.Dispose();
            }

            AccountPositionsData.Clear();

            if (Quote != null)
            {
                // Positions are grouped by account number. A group is only used when a tradable
                // account with that number exists, and only positions whose Symbol equals
                // DisplaySymbol become rows, each sharing the current Quote.
                foreach (var accountPositions in ContextViewModel.Positions)
                {
                    var account = ContextViewModel.Accounts.Where(acc => acc.Number.Equals(accountPositions.Key) && acc.IsTradable).FirstOrDefault();
                    if (account != null)
                    {
                        foreach (var position in accountPositions.Value)
                        {
                            if (position.Symbol.Equals(DisplaySymbol))
                            {
                                PositionAccountData positionAccountData = new PositionAccountData();
                                positionAccountData.AccountData = account;
                                positionAccountData.PositionData = position;
                                positionAccountData.QuoteData = Quote;
                                positionAccountData.PositionData.PropertyChanged += OnPositionPropertyChanged;
                                positionAccountData.PropertyChanged += OnPositionDataPropertyChanged;
                                AccountPositionsData.Add(positionAccountData);
                            }
                        }
                    }
                }
            }

            PositionsFound = AccountPositionsData.Count > 0;
            
            // During deactivation the error flag is left unchanged, so the "no positions" message
            // is not switched while the tool is closing.
            if (!IsDeactivating) ShowPositionsError = !PositionsFound;
            RaisePropertyChanged(_eventArgsList);
        }

        #endregion

        #region Properties

        IContextViewModel IFindPosInAccountsViewModel.ContextViewModel
        {
            get { return base.ContextViewModel; }
            set { base.ContextViewModel = value; }
        }

        /// <summary>Gets a value indicating whether the close button is shown.</summary>
        public bool ShowCloseButton
        {
            get
            {
                // The button can only show in the Default, Single and Multiple focus states, for a
                // quote that is not an Index, Debt or RefPrice security, and then only when
                // positions were found.
                if (ToolLayoutProperties.FocusState == Kali.CommonUI.Services.ToolFocusState.Default
                 || ToolLayoutProperties.FocusState == Kali.CommonUI.Services.ToolFocusState.Single
                 || ToolLayoutProperties.FocusState == Kali.CommonUI.Services.ToolFocusState.Multiple)
                {
                    if(QuoteItem != null && QuoteItem.Quote != null)
                    {
                        if (QuoteItem.Quote.Security.Type != SecurityType.Index && QuoteItem.Quote.Security.Type != SecurityType.Debt && QuoteItem.Quote.Security.Type != SecurityType.RefPrice)
                        {
                            return PositionsFound;
                        }
                    }
                }
                return false;
            }
        }

        public bool PositionsFound
        {
            get
            {
                return _positionsFound;
            }

            // A change here raises ShowCloseButton, whose value depends on this flag.
            private set
            {
                if (_positionsFound != value)
                {
                    _positionsFound = value;
                    RaisePropertyChanged(ShowCloseButtonArgs);
                }
            }
        }

        public bool ShowPositionsError
        {
            get
            {
                return _showError;
            }
            set
            {

                if (_showError != value)
                {
                    _showError = value;
                    RaisePropertyChanged(ShowPositionsErrorArgs);
                }
            }
        }

        public bool IsQuickQuoteVisible
        {

            get
            {
                return Quote.Security.Type != SecurityType.Warrant && Quote.Security.Type != SecurityType.Adr;
            }
        }

        public decimal TotalQuantity
        {
            get
            {
                // Rows with no position data count as zero, so the sum covers only rows that have
                // a position.
                return AccountPositionsData.Sum(a => a.PositionData == null ? 0 : a.PositionData.Quantity);
            }
        }

        public decimal TotalMarketValue
        {
            get
            {
                // A null market value counts as zero. Rows of 1200.50, null and 300 give a total
                // of 1500.50.
                return AccountPositionsData.Sum(a => a.RecentMarketValue == null ? 0 : (decimal)a.RecentMarketValue);
            }
        }

        public bool IsRequestInFlight
        {
            get
            {
                return _isRequestInFlight;
            }

            private set
            {
                if (_isRequestInFlight != value)
                {
                    _isRequestInFlight = value;
                    RaisePropertyChanged(IsRequestInFlightArgs);
                }
            }
        }



        public bool CanFloat
        {
            get
            {
                // Floating depends on the session product: it is false when no session model is
                // set and true only for the ActiveTrader product.
                return SessionModelData != null && SessionModelData.ProductId == ProductId.ActiveTrader;
            }
        }

        public bool IsRowSelected
        {
            get
            {
                return _isRowSelected;
            }
            set
            {
                _isRowSelected = value;
                RaisePropertyChanged("IsRowSelected");
            }
        }
        #endregion

        #region Disposable Support

        /// <summary>Frees up memory before shutting down.</summary>
        public override void Deactivate()
        {
            // Every subscription made in the constructor and in RefreshData is removed here, and
            // the rows are disposed, before the base class deactivates.
            PropertyChanged -= OnFindPosInAccountsViewModelPropertyChanged;
            if(SelectedPosItems != null)
                SelectedPosItems.CollectionChanged -= OnPositionsSelectionChanged;
            if(ToolLayoutProperties != null)
                ToolLayoutProperties.PropertyChanged -= OnToolLayoutPropertyChanged;
            if(ContextViewModel != null)
                ContextViewModel.PropertyChanged -= OnContextViewModelPropertyChanged;

            foreach (PositionAccountData row in AccountPositionsData)
            {
                row.PropertyChanged -= OnPositionDataPropertyChanged;
                row.PositionData.PropertyChanged -= OnPositionPropertyChanged;
                row.Dispose();
            }

            AccountPositionsData.Clear();
            // The cached commands are cleared so that the next getter call creates a new
            // RelayCommand.
            _openHelpCommand = null;
            _sellAllShares = null;
            _openOptionSummaryCommand = null;
            base.Deactivate();
        }
        #endregion
        #region Members

        private const string IndicesNotSupported = "Indices not supported";

        private ObservableCollection<PositionAccountData> _accountPositionsData;
        private ObservableCollection<object> _selectedItems;

        private static PropertyChangedEventArgs TotalQuantityArgs = new PropertyChangedEventArgs("TotalQuantity");
        private static PropertyChangedEventArgs TotalMarketValueArgs = new PropertyChangedEventArgs("TotalMarketValue");
        private static PropertyChangedEventArgs AccountPositionsDataArgs = new PropertyChangedEventArgs("AccountPositionsData");
        private static PropertyChangedEventArgs IsQuickQuoteVisibleArgs = new PropertyChangedEventArgs("IsQuickQuoteVisible");

        
        private static PropertyChangedEventArgs SelectedPosItemsArgs = new PropertyChangedEventArgs("SelectedPosItems");
        private static PropertyChangedEventArgs PositionsFoundArgs = new PropertyChangedEventArgs("PositionsFound");
        private static PropertyChangedEventArgs ShowPositionsErrorArgs = new PropertyChangedEventArgs("ShowPositionsError");
        private static PropertyChangedEventArgs ShowCloseButtonArgs = new PropertyChangedEventArgs("ShowCloseButton");
        private static PropertyChangedEventArgs IsRequestInFlightArgs = new PropertyChangedEventArgs("IsRequestInFlight");
        /// <summary>
        /// The two total notifications are grouped so that one RaisePropertyChanged call covers
        /// both; RefreshData and quantity changes use this array.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] _eventArgsList = new[] { TotalQuantityArgs, TotalMarketValueArgs };

        
        private bool _positionsFound;
        private bool _showError;
        private bool _gotAccounts;
        private bool _gotPositions;
        private bool _needRefresh;
        private bool _isRequestInFlight;
        private bool _isRowSelected;

        private ITradePreferences _tradePreferences;
        #endregion
    }
}
