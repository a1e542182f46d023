/*
 * Backs one row of a conditional-trade form. The row is either a trigger condition wrapped around
 * a TradeCondition or a contingent order wrapped around a Trade, and the section type passed to
 * the constructor chooses which. Setting Symbol upper-cases it and runs pattern checks that reject
 * unknown, currency, index, international and unsupported symbols; a rejected symbol drops the
 * quote, clears the row and sets a Symbol error. An accepted symbol resets the row, asks the owner
 * for a quote through RequestQuote and records the symbol in the shared recent-symbols preference.
 * Once a Quote property change brings a non-null quote onto QuoteItem, the row reports it through
 * QuoteChanged and stops listening to that item. Each row subscribes to the shared recent-symbols
 * list when it is built, so CleanUp must be called to unsubscribe it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class ConditionOrder : ValidatingObservableObject
    {
        #region Public Const Fields

        /// <summary>
        /// Error text also used when a condition row whose Type is Index gets a symbol that is not
        /// listed in TradeCondition.AllIndices.
        /// </summary>
        public const String SymbolNotSupported = "Symbol not supported";
        public const String Otcbb = "OTC BB";
        public const String PinkSheet = "Pink Sheets";

        #endregion

        #region Private Const Fields
        
        /// <summary>
        /// Header texts read by HeaderText, which picks the first trigger or contingent-order text
        /// for Index 0 and the other text for any later row.
        /// </summary>
        const string FIRSTTRIGGERHEADER = "If this criteria is met…";
        const String SECONDTRIGGERHEADER = "condition 2 is met";
        const String CONTINGENTORDERHEADER = "…THEN place this order";
        const String FIRSTOCOHEADER = "Order 1: If this order executes, cancel order 2";
        const String SECONDOCOHEADER = "Order 2: If this order executes, cancel order 1";
        const String FIRSTOTOHEADER = "Order 1: If this order executes, trigger order 2";
        const String SECONDOTOHEADER = "Order 2: If this order executes, trigger order 1";

        #endregion

        #region Private Fields

        private QuoteItem _quoteItem;

        private Trade _tradeItem;

        private TradeCondition _tradeConditionItem;

        private string _symbol = string.Empty;

        private String _mfExchangeSymbol = string.Empty;

        /// <summary>
        /// Stays -1 until the owning ConditionalTrade numbers the row through UpdateIndex. At -1
        /// neither IsFirstItem nor IsSecondItem is true, and HeaderText returns the second-row
        /// text.
        /// </summary>
        private int _index = -1;

        private ICommand _symbolGoCommand;

        private ICommand _launchTradeFromBidCommand;

        private ICommand _launchTradeFromAskCommand;

        private ICommand _openProspectusCommand;

        /// <summary>
        /// Created through ClassFactory in the constructor. If it or its UsedSymbolsList is null,
        /// the constructor skips the recent-symbols subscription.
        /// </summary>
        private IQuotePreference _quotePreference;

        /// <summary>
        /// Copy of the recent-symbols list with the current symbol moved or inserted at the front.
        /// UpdateToolSymbolList rebuilds it whenever the shared list changes.
        /// </summary>
        private ObservableCollection<string> _toolSymbolsList;

        /// <summary>
        /// Maps the quote's FinancialStat code to the text shown by FSIDescription. Codes not
        /// listed here get no description suffix.
        /// </summary>
        private Dictionary<string, string> _fsiDescriptionMap = new Dictionary<string, string>()
        {
            { "D", "Deficient:  Issuer failed to meet NASDAQ continued listing requirements." },
            { "E", "Delinquent:  Issuer missed regulatory filing deadline." },
            { "Q", "Bankrupt:  Issuer has filed for bankruptcy." },
            { "N", "Normal (Default):  Issuer is not currently deficient, delinquent, or bankrupt." },
            { "G", "Deficient and bankrupt." },
            { "H", "Deficient and delinquent." },
            { "J", "Delinquent and bankrupt." },
            { "K", "Deficient, delinquent, and bankrupt." },
            { "S", "Suspended pending delisting." },
            { "0", "Not bankrupt, not below continued listing standards, and not late filing. (No icon, tool tip)" },
            { "1", "Bankrupt." },
            { "2", "Below continuing listing standards." },
            { "3", "Bankrupt and below continuing listing standards." },
            { "4", "Late filing." },
            { "5", "Bankrupt and late filing." },
            { "6", "Below continuing listing standards and late filing." },
            { "7", "Bankrupt, below continuing listing standards, and late filing." }
        };
        #endregion

        #region Constructor

        /// <summary>
        /// Only one wrapped object is created: a TradeCondition for a condition row or a Trade for
        /// an order row. Any other section type leaves both TradeConditionItem and TradeItem null,
        /// and ClearTrade then does nothing.
        /// </summary>
        public ConditionOrder(SectionType sectionType)
        {
            if (sectionType == SectionType.ConditionSection)
            {
                _tradeConditionItem = new TradeCondition();

                // Watched so that changing the condition's Type can blank the symbol.
                _tradeConditionItem.PropertyChanged += OnTradeConditionItemPropertyChanged;
            }
            else if (sectionType == SectionType.OrderSection)
            {
                _tradeItem = new Trade(Trade.TradeCategoryTypes.EquityOptionETF, false);
                _tradeItem.IsConditionalTrade = true;
            }
            SectionType = sectionType;
            UseExplicitValidation = true;

            _quotePreference = ClassFactory.CreateInstance<IQuotePreference>();

            if (_quotePreference != null && _quotePreference.UsedSymbolsList != null)
            {
                _quotePreference.UsedSymbolsList.CollectionChanged += OnUsedSymbolsListCollectionChanged;
                // Fills ToolSymbolsList once now. Later changes to the shared list arrive through
                // OnUsedSymbolsListCollectionChanged.
                UpdateToolSymbolList();
            }
        }

        private void OnTradeConditionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Blanks the symbol when Type becomes Stock, or when it becomes Index while the
            // current symbol is not in TradeCondition.AllIndices. A symbol that is in AllIndices
            // is kept when switching to Index. The empty value goes through the Symbol setter,
            // which clears the Symbol error and still raises RequestQuote.
            if ((e.PropertyName == "Type" && !IsInAllIndices(Symbol) && (TradeConditionItem.Type.Key.Equals(TradeCondition.SecurityTypes.Index))) || 
                (e.PropertyName == "Type" && TradeConditionItem.Type.Key.Equals(TradeCondition.SecurityTypes.Stock)))
            {
                Symbol = String.Empty;
            }
        }

        #endregion

        #region Sybmol Check

        /// <summary>
        /// Symbol
        /// </summary>
        public string Symbol
        {
            get { return _symbol;}
            set
            {
                // Compared with the stored upper-case value, so typing "abc" while "ABC" is stored
                // passes this check and validation runs again.
                if (_symbol != value)
                {
                    if (!UseExplicitValidation)
                    {
                        UseExplicitValidation = true;
                    }

                    // Null is treated as empty, which leads to the blank-input branch below.
                    if (value == null) 
                        value = string.Empty;

                    // Only the stored copy is upper-cased. The checks below test the value as
                    // entered.
                    _symbol = value.ToUpper();

                    //Do Symbol check and request quote functionality
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        //initiate validation
                        if (IsInvalidSymbol(value))
                        {
                            // An invalid symbol that still fits the currency form gets its own
                            // message. Any other invalid symbol is reported as unknown. Each
                            // failure goes through ClearAllAndSetError, which keeps the typed
                            // symbol but drops the quote and clears the row.
                            if (IsCurrency(value))
                                ClearAllAndSetError("Currencies not supported");
                            else
                                ClearAllAndSetError("Unknown symbol");
                        }
                        else if (SectionType == SectionType.OrderSection && TradeCondition.IsIndex(value))
                        {
                            // Order rows reject anything TradeCondition.IsIndex recognises, while
                            // condition rows may use indices.
                            ClearAllAndSetError("Indices not supported");
                        }
                        else if (IsInternationalSymbol(value))
                        {
                            // Symbols in the prefix-colon form, for example "ABC:DEF", are
                            // rejected in both sections.
                            ClearAllAndSetError("International symbols not supported");
                        }
                        else if (SectionType == SectionType.ConditionSection && !IsInAllIndices(value) && TradeConditionItem != null && TradeConditionItem.Type.Key.Equals(TradeCondition.SecurityTypes.Index))
                        {
                            // A condition row whose Type is Index accepts only symbols listed in
                            // TradeCondition.AllIndices.
                            ClearAllAndSetError(SymbolNotSupported);
                        }
                        else // valid 
                        {
                            // An accepted new symbol resets the condition or order fields before
                            // the quote is requested, so nothing entered for the previous symbol
                            // carries over.
                            ClearTrade();

                            base.ClearError("Symbol");

                            // The quote request is left to the owner through the callback. Nothing
                            // happens if no callback is set.
                            if (RequestQuote != null)
                                RequestQuote(this);

                            // Adds the symbol to the shared recent list, which raises
                            // CollectionChanged and so rebuilds ToolSymbolsList in each subscribed
                            // row.
                            UpdateSymbolList();
                        }
                    }
                    else if(string.IsNullOrWhiteSpace(value) || value != value.ToUpper())
                    {
                        // Reached only for blank input. The Symbol error is cleared and a quote
                        // request is still raised with the empty symbol.
                        base.ClearError("Symbol");
                        if (RequestQuote != null)
                            RequestQuote(this);
                    }

                    // TriggerType and TIF are raised from here as well, for anything bound to them
                    // that depends on the symbol.
                    RaisePropertyChanged("Symbol");
                    RaisePropertyChanged("TriggerType");
                    RaisePropertyChanged("TIF");

                    if (TradeItem != null)
                    {
                        // The order is asked to re-evaluate its ETF prospectus link after every
                        // symbol change.
                        TradeItem.RaiseProperty("ShowETFProspectusLink");
                    }
                }
            }
        }

        public QuoteItem QuoteItem
        {
            get { return _quoteItem; }
            set
            {
                if (_quoteItem == value)
                {
                    return;
                }

                // Detaching from the old item before replacing it keeps a discarded quote from
                // calling back into this row.
                if (_quoteItem != null)
                {
                    _quoteItem.PropertyChanged -= OnQuoteItemPropertyChanged;
                }

                _quoteItem = value;

                if (_quoteItem != null)
                {
                    // If the new item already carries a quote, the owner is told at once. The row
                    // still subscribes afterwards, so a later change of Quote reports again.
                    if (_quoteItem.Quote != null && QuoteChanged != null)
                    {
                        QuoteChanged(this);
                    }
                    if (_quoteItem != null)
                        _quoteItem.PropertyChanged += OnQuoteItemPropertyChanged;
                }

                RaisePropertyChanged("QuoteItem");
            }
        }

        public Trade TradeItem
        {
            get { return _tradeItem; }
            set
            {
                if (_tradeItem == value)
                {
                    return;
                }

                _tradeItem = value;
                RaisePropertyChanged("TradeItem");
            }
        }

        public TradeCondition TradeConditionItem
        {
            get { return _tradeConditionItem; }
            set
            {
                if (_tradeConditionItem == value)
                {
                    return;
                }

                _tradeConditionItem = value;
                RaisePropertyChanged("TradeConditionItem");
            }
        }

        public int Index
        {
            get { return _index; }
            set
            {
                // ConditionalTrade.UpdateIndex sets this after each add or remove. The
                // notifications are raised only on an actual change.
                if (_index != value)
                {
                    _index = value;
                    RaisePropertyChanged("IsFirstItem");
                    RaisePropertyChanged("IsSecondItem");
                    RaisePropertyChanged("HeaderText");
                    RaisePropertyChanged("Index");
                }
            }
        }

        public string HeaderText
        {
            get
            {
                // Index 0 gets the first header of its section, and any other index, -1 included,
                // gets the second text. A row belonging to neither section gets an empty string.
                var result = string.Empty;
                if (SectionType == SectionType.ConditionSection)
                {
                    result = (Index == 0 ? ConditionOrder.FIRSTTRIGGERHEADER : ConditionOrder.SECONDTRIGGERHEADER);
                }
                else if (SectionType == SectionType.OrderSection)
                {
                    result = (Index == 0 ? ConditionOrder.CONTINGENTORDERHEADER : "Second Order Item");
                }
                return result;
            }
        }

        public bool IsFirstItem
        {
            get { return Index == 0; }
        }

        public bool IsSecondItem
        {
            get { return Index == 1; }
        }

        #endregion

        /// <summary>
        /// Always false here, and virtual so a derived class can override it.
        /// </summary>
        public virtual bool SeedBidAsk
        { get { return false; } }

        public bool IsFSIVisible
        {
            get
            {
                // True only for a quote whose financial status is neither "N" nor "0", the two
                // codes the map describes as normal. For example "D" shows the indicator and "N"
                // hides it.
                return QuoteItem != null && QuoteItem.Quote != null && !string.IsNullOrEmpty(QuoteItem.Quote.FinancialStat) && QuoteItem.Quote.FinancialStat != "N" && QuoteItem.Quote.FinancialStat != "0";
            }
        }

        public string FSIDescription
        {
            get
            {
                // A missing quote or an empty status code gives an empty string.
                if (QuoteItem == null || QuoteItem.Quote == null || string.IsNullOrEmpty(QuoteItem.Quote.FinancialStat))
                {
                    return string.Empty;
                }
                var desc = string.Empty;
                if (_fsiDescriptionMap.ContainsKey(QuoteItem.Quote.FinancialStat))
                {
                    desc = " - " + _fsiDescriptionMap[QuoteItem.Quote.FinancialStat];
                }
                // The result takes the form "<security description>: <code> - <text>". For a code
                // not found in the map, only "<security description>: <code>" is returned.
                return string.Format("{0}: {1}{2}", QuoteItem.Quote.Security.Description, QuoteItem.Quote.FinancialStat, desc);
            }
        }

        public ICommand LaunchTradeFromBidCommand
        {
            get
            {
                // The command is created on first access and then reused, so every binding gets
                // the same instance.
                return _launchTradeFromBidCommand ??
                       (_launchTradeFromBidCommand =
                        new RelayCommand<object>(obj => LaunchTradeFromBid()));
            }
        }

        public ICommand LaunchTradeFromAskCommand
        {
            get
            {
                return _launchTradeFromAskCommand ??
                       (_launchTradeFromAskCommand =
                        new RelayCommand<object>(obj => LaunchTradeFromAsk()));
            }
        }

        /// <summary>
        /// LaunchTrade reads ContractName from the first element, so this list must hold at least
        /// one context before a bid or ask command runs.
        /// </summary>
        public List<Context> LocalContext { get; set; }

        /// <summary>
        /// Must be set before either bid/ask command or OpenProspectusCommand is executed, because
        /// both use it directly.
        /// </summary>
        public IContextViewModel ContextViewModel { get; set; }

        #region Open ETF Prospectus Link

        public IQuotePreference QuotePreference
        {
            get { return _quotePreference; }
            set
            {
                _quotePreference = value;
                RaisePropertyChanged("QuotePreference");
            }
        }

        public ObservableCollection<string> ToolSymbolsList
        {
            get { return _toolSymbolsList; }
            set
            {
                _toolSymbolsList = value;
                RaisePropertyChanged("ToolSymbolsList");
            }
        }

        /// <summary>
        /// Command to launch/request ETF prospectus links
        /// </summary>
        public ICommand OpenProspectusCommand
        {
            get
            {
                return _openProspectusCommand ??
                       (_openProspectusCommand =
                        new RelayCommand<object>(item =>
                        {
                            // The command parameter must be a Trade, and anything else is ignored.
                            // The trade's CUSIP is passed to LaunchBrowserWithContext together
                            // with the ProspectusLink endpoint.
                            var trade = item as Trade;
                            if (trade != null)
                            {
                                var context = new Context();
                                context["SecurityIdType"] = "CUSIP";
                                context["SecurityId"] = trade.Security.Cusip;
                                context["endpoint"] = "ProspectusLink";

                                ContextViewModel.LaunchBrowserWithContext.Execute(context);
                            }
                        }));
            }
        }

        #endregion

        public ICommand SymbolGoCommand
        {
            get
            {
                return _symbolGoCommand ??
                       (_symbolGoCommand =
                        new RelayCommand<string>(symbol =>
                        {
                            // Symbol is set first so that validation and the quote request run. A
                            // condition row then passes the stored upper-case symbol to
                            // TradeConditionItem.CheckIndex.
                            Symbol = symbol;

                            if (SectionType == SectionType.ConditionSection)
                            {
                                TradeConditionItem.CheckIndex(Symbol);
                            }
                        }
                    ));
            }
        }

        /// <summary>
        /// Set by the owner. It is called with this row when a valid or blank symbol is entered.
        /// </summary>
        public RequestQuoteCallBack RequestQuote { get; set; }

        /// <summary>
        /// Set by the owner. It is called with this row when its QuoteItem has a quote or receives
        /// one.
        /// </summary>
        public QuoteChangedCallBack QuoteChanged { get; set; }

        /// <summary>
        /// Fixed at construction. It decides throughout the class whether TradeItem or
        /// TradeConditionItem is used.
        /// </summary>
        public SectionType SectionType { get; private set; }

        #region Public Methods

        public static bool IsCurrency(String symbol)
        {
            // Matches letters followed by "=" and optional trailing whitespace. For example "EUR="
            // matches and "EUR" does not.
            return !String.IsNullOrEmpty(symbol) && Regex.Match(symbol, "^[a-zA-Z]+=\\s*$").Success;
        }

        #endregion

        #region Protected and Private Methods

        protected static Boolean IsInvalidSymbol(String value)
        {
            Boolean currency = Regex.Match(value, "^[a-zA-Z]+=\\s*$").Success;
            Boolean institutional = Regex.Match(value, "^[.][a-zA-Z]+$").Success;
            Boolean international = Regex.Match(value, "^[-.]?[0-9a-zA-Z_]+:[0-9a-zA-Z]+\\s*$").Success;
            Boolean regular = Regex.Match(value, "^[-./0-9a-zA-Z]+?\\s*$").Success;

            // A symbol is valid when it is 1 to 32 characters long, trailing whitespace included,
            // and fits one of four forms. The forms are regular (letters, digits, "-", "." and
            // "/"), prefix-colon, "." followed by letters, or currency. For example "BRK.B"
            // passes, while "AB C" and any 33-character string fail.
            return String.IsNullOrEmpty(value) || value.Length > 32 || (!regular && !international && !institutional && !currency);
        }

        public static Boolean IsInternationalSymbol(String symbol)
        {
            // Uses the same prefix-colon pattern as IsInvalidSymbol: an optional leading "-" or
            // ".", a name, a colon and a second part.
            return !String.IsNullOrEmpty(symbol) && Regex.Match(symbol, "^[-.]?[0-9a-zA-Z_]+:[0-9a-zA-Z]+\\s*$").Success;
        }


        public bool IsInAllIndices(string index)
        {
            // Empty or null input returns false without looking in the dictionary.
            return !string.IsNullOrEmpty(index) && TradeCondition.AllIndices.ContainsKey(index);
        }

        #region Quote Item

        private void LaunchTradeFromBid()
        {
            LaunchTrade(QuoteItem, true);
        }

        private void LaunchTradeFromAsk()
        {
            LaunchTrade(QuoteItem, false);
        }

        private void LaunchTrade(QuoteItem itemData, bool isBid)
        {
            // Without a quote there is nothing to price, so no trade is launched.
            if (itemData == null || itemData.Quote == null) return;

            var quote = itemData.Quote;

            //update with selected quote
            ContextViewModel.BaseContext.Symbol = quote.Security.Symbol;
            // The quote is copied into the shared base context as a limit order. A bid click uses
            // the bid price and an ask click uses the ask price.
            ContextViewModel.BaseContext["SecurityType"] = quote.Security.Type;
            ContextViewModel.BaseContext.OrderType = "Limit";
            ContextViewModel.BaseContext["LimitPrice"] = isBid ? quote.BidPrice : quote.AskPrice;

            // A bid click sells and an ask click buys. When the security's SCCode is "O", the "to
            // Open" forms are used instead.
            if (quote.Security.SCCode == "O")
            {
                ContextViewModel.BaseContext["ContextAction"] = isBid ? "Sell to Open" : "Buy to Open";
            }
            else
            {
                ContextViewModel.BaseContext["ContextAction"] = isBid ? "Sell" : "Buy";
            }
            
            //open Regulat trade
            ContextViewModel.OpenDefaultTradeTool.Execute("Trade");

            //Notify Omniture...
            var omnitureMessage = new OmnitureSubject
                                      {
                                          SourceViewname = (string)LocalContext[0]["ContractName"],
                                          Event = OmnitureEvent.LinkClicked,
                                          Source = OmnitureSource.EventList,
                                          TargetAction = isBid ? "Bid_RegTrade" : "Ask_RegTrade"
                                      };

            // Published after the trade tool opens. The target action records which side was
            // clicked.
            MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureMessage);
        }

        #endregion

        /// <summary>
        /// Update preferred list of symbols
        /// </summary>
        protected void UpdateSymbolList()
        {
            // List is empty or user input new symbol .. update prefer list..
            if (!string.IsNullOrEmpty(Symbol) && !_quotePreference.UsedSymbolsList.Contains(Symbol))
            {
                // New symbols go to the front, and the list is trimmed from the end down to 15
                // entries so it stays newest-first. For example, a 16th distinct symbol pushes out
                // the entry at position 15. A symbol already present stays where it is.
                _quotePreference.UsedSymbolsList.Insert(0, Symbol);
                while (_quotePreference.UsedSymbolsList.Count > 15)
                {
                    var index = _quotePreference.UsedSymbolsList.Count - 1;
                    _quotePreference.UsedSymbolsList.RemoveAt(index);
                }

                // The preference is saved only when a symbol was added.
                _quotePreference.UpdatePreference(PreferenceType.System);
            }
        }

        private void UpdateToolSymbolList()
        {
            if (QuotePreference == null) return;
            if (QuotePreference.UsedSymbolsList == null) return;

            // Builds a new collection from the shared list, skipping blank entries, then places
            // the current symbol first by inserting it or moving it. For example, a shared list of
            // A, B, C with Symbol set to B gives B, A, C.
            var symbolsOrderList = new ObservableCollection<string>();
            foreach (string symbol in QuotePreference.UsedSymbolsList)
            {
                if (!string.IsNullOrWhiteSpace(symbol))
                {
                    symbolsOrderList.Add(symbol);
                }
            }

            if (!string.IsNullOrWhiteSpace(Symbol))
            {
                if (!symbolsOrderList.Contains(Symbol))
                {
                    symbolsOrderList.Insert(0, Symbol);
                }
                else
                {
                    var index = symbolsOrderList.IndexOf(Symbol);
                    symbolsOrderList.Move(index, 0);
                }
            }
            var symbol1 = Symbol;
            // Assigning a new collection, rather than editing the old one, is what raises
            // ToolSymbolsList.
            ToolSymbolsList = symbolsOrderList;
            Symbol = symbol1;
        }

        public void CleanUp()
        {
            // Must run before a row is discarded, as ConditionalTrade.RemoveCondition and
            // RemoveOrder do. Otherwise the shared list keeps a handler on this row and keeps
            // rebuilding its ToolSymbolsList.
            if (QuotePreference != null && QuotePreference.UsedSymbolsList != null)
            {
                QuotePreference.UsedSymbolsList.CollectionChanged -= OnUsedSymbolsListCollectionChanged;
            }
        }

        /// <summary>
        /// Clear validation errors and other fields
        /// </summary>
        /// <param name="clearSymbol"></param>
        public void Clear(bool clearSymbol = true)
        {
            // Resets the wrapped condition or order and all errors. With clearSymbol false, as
            // called from ClearAllAndSetError, the entered symbol stays in place.
            ClearTrade();
            ClearAllErrors();
            if (clearSymbol)
            {
                // The empty symbol goes through the setter, which clears the Symbol error and
                // raises RequestQuote.
                Symbol = string.Empty;
            }
        }

        /// <summary>
        /// Clear trade condition or orders.
        /// </summary>
        private void ClearTrade()
        {
            if (SectionType == SectionType.ConditionSection && TradeConditionItem != null)
            {
                // The choice-list views are refreshed after the reset so they re-read the cleared
                // item.
                TradeConditionItem.Clear();

                TradeConditionItem.DirectionList.View.Refresh();
                TradeConditionItem.TriggerList.View.Refresh();
            }
            else if (SectionType == SectionType.OrderSection && TradeItem != null)
            {
                TradeItem.Clear();

                TradeItem.ActionList.View.Refresh();
                TradeItem.OrderTypeList.View.Refresh();
                TradeItem.TIFList.View.Refresh();
                TradeItem.BasedOnList.View.Refresh();
                TradeItem.ClearAllErrors();
                TradeItem.OrderTypeList.View.Refresh();
            }
        }

        /// <summary>
        /// clear all errors
        /// </summary>
        public void ClearAllErrors()
        {
            // The base call clears this row's own errors. An order row also clears the errors held
            // on its Trade.
            base.ClearAllErrors();

            if (SectionType == SectionType.OrderSection && TradeItem != null)
            {
                TradeItem.ClearAllErrors();
            }
        }

        /// <summary>
        /// Clear trade and set error
        /// </summary>
        /// <param name="errorMsg"></param>
        public void ClearAllAndSetError(string errorMsg)
        {
            // The quote is dropped first, which detaches the handler, so a late quote for the
            // rejected symbol cannot reach QuoteChanged.
            QuoteItem = null;
            Clear(false);
            // The error is set last because Clear(false) runs ClearAllErrors, which would
            // otherwise remove it.
            SetError("Symbol", errorMsg);
        }

        #region Event Handlers

        private void OnUsedSymbolsListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateToolSymbolList();
        }

        private void OnQuoteItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            QuoteItem quoteItem = sender as QuoteItem;

            if (quoteItem == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "Quote":
                    // Only a Quote change to a non-null value counts. The owner is told once and
                    // the handler then detaches, so later updates on the same item do not fire
                    // QuoteChanged again.
                    if (quoteItem.Quote != null)
                    {
                        quoteItem.PropertyChanged -= OnQuoteItemPropertyChanged;
                        if (QuoteChanged != null)
                        {
                            QuoteChanged(this);
                        }
                    }
                    break;
            }
        }

        #endregion
        #endregion
    }
}
