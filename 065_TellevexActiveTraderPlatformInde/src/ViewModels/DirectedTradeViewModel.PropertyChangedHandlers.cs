/*
 * Reacts to property changes raised by this view model, by its current trade and by quotes, and
 * keeps the ticket, its contexts and the option top-of-book lists in step with them.
 * OnDirectedTradeViewModelPropertyChanged handles quote list changes: for option tickets it
 * subscribes to the quotes of the option legs, and for a single quote it checks the security,
 * branches on equity or option ticket and security type, seeds the contexts and starts market
 * data. OnOptionTopOfBookQuotePropertyChanged re-prices, re-sorts, recolors and copies the ask and
 * bid top-of-book lists into DepthOfBookData. OnCurrentTradePropertyChanged copies trade fields
 * into ToolLayoutProperties.ToolContext and the context view models. Event handlers are always
 * detached before being attached, so repeated notifications never stack duplicate subscriptions.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class DirectedTradeViewModel : BaseQuoteViewModel, IDirectedTradeViewModel
    {
        #region Event Handler

        /// <summary>
        /// Handles the property changed event on the DirectedTradeViewModel
        /// </summary>
        /// <param name="sender">behavior subject that is raising the PropertyChanged event. Should be a DirectedTradeViewModel</param>
        /// <param name="e">Event args for the property changed event.</param>
        private void OnDirectedTradeViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            //If the action is an account order change only, don't fire the events
            if (e.PropertyName.Equals("Accounts") && ((AccountsPropertyChangedEventArgs)e).AccountOrderChangeOnly)
            {
                // Leaving here skips all quote and context handling below, because a reorder of
                // accounts changes nothing about the symbol.
                return;
            }
            // A null list falls through to the final else, which blanks the underlying context and
            // clears the trade's security.
            if (QuoteItemList != null)
            {
                // This branch runs only for option tickets with more than two items. Index 1
                // becomes the option quote item, and every item from index 2 on is treated as a
                // leg whose quote feeds the top-of-book lists.
                if (e.PropertyName.Equals("QuoteItemList") && QuoteItemList.Count > 2 && CurrentTrade.IsDirectedOption)
                {
                    OptionQuoteItem = QuoteItemList[1];

                    // Hook up TopOfBookQuote for the option legs
                    for (int i = 2; i < QuoteItemList.Count; i++)
                    {
                        // A leg whose Quote already exists is hooked directly. Otherwise the item
                        // itself is watched, and OnOptionTopOfBookQuoteItemPropertyChanged hooks
                        // the quote once it appears.
                        if (QuoteItemList[i].Quote != null)
                        {
                            // Removing before adding keeps exactly one subscription when
                            // QuoteItemList is raised again for the same items. Removing a handler
                            // that was never attached does nothing.
                            QuoteItemList[i].Quote.PropertyChanged -= OnOptionTopOfBookQuotePropertyChanged;
                            QuoteItemList[i].Quote.PropertyChanged += OnOptionTopOfBookQuotePropertyChanged;
                        }
                        else
                        {
                            //QuoteItem is lazy-initialized, need to check if Quote is ready
                            (QuoteItemList[i] as ObservableObject).PropertyChanged -= OnOptionTopOfBookQuoteItemPropertyChanged;
                            (QuoteItemList[i] as ObservableObject).PropertyChanged += OnOptionTopOfBookQuoteItemPropertyChanged;
                        }
                    }
                }
                else if (e.PropertyName.Equals("QuoteItem") && QuoteItemList.Count == 1)
                {
                    // If there is a Quote
                    if (Quote != null)
                    {
                        //If the fund is selected, through an error and return.
                        if (Quote.IsFund)
                        {
                            // A fund only sets the error. Control still reaches the preset-button
                            // notification and the return at the end of this branch.
                            SetError("Symbol", MFsNotSupported);
                        }
                        else if (Quote.IsValidQuote)
                        {
                            // On an equity ticket the security type decides the outcome: an option
                            // can switch the ticket to option mode, an equity or ETF starts
                            // streaming, and any other type only seeds the context below.
                            if (CurrentTrade.IsDirectedEquity)
                            {
                                //If Symbol is valid, find out the type and do the right thing
                                switch (Quote.Security.Type)
                                {
                                    case SecurityType.Option:
                                        // An option symbol typed into an equity ticket switches
                                        // the ticket to option mode only if the customer may trade
                                        // options. Otherwise the agreement dialog is shown and the
                                        // method returns, so neither the context seeding nor the
                                        // preset-button notification happens.
                                        if (CanCustomerTradeOption)
                                        {
                                            OptionQuoteItem = QuoteItem;
                                            DTSelectedSecurityType = DIRECTED_TRADE_OPTION;
                                        }
                                        else
                                        {
                                            // ShowDialog blocks until the window closes. Setting
                                            // DataContext to this view model lets the agreement
                                            // view bind to it.
                                            ATModalWindow agreementWindow = ClassFactory.CreateInstance<ATModalWindow>("OptionAgreementView");
                                            agreementWindow.DataContext = this;
                                            agreementWindow.ShowDialog();
                                            return;
                                        }
                                        break;
                                    case SecurityType.Equity:
                                    case SecurityType.ETF:
                                        // Set Margin Availabilty
                                        CurrentTrade.IsSecurityAvailableAsMarginPosition = IsSecurityAvailableAsMarginInPositions();

                                        // The security is set on the trade before market data and
                                        // depth streaming are requested for it.
                                        CurrentTrade.Security = Quote.Security;

                                        // Time and sales entries arrive through
                                        // OnQuotePropertyChanged. Removing first avoids a double
                                        // subscription when the same quote is selected again.
                                        Quote.PropertyChanged -= OnQuotePropertyChanged;
                                        Quote.PropertyChanged += OnQuotePropertyChanged;

                                        // PrimaryExchange may list several space-separated
                                        // exchanges. The loop stops at the first one found in
                                        // _listedExchanges. For example, with "X Y" where only Y
                                        // is listed, the flag is false after X and true after Y,
                                        // then the loop breaks. If none match, it stays false from
                                        // the last check.
                                        String[] exchanges = Quote.PrimaryExchange.Split(' ');
                                        foreach (string exchange in exchanges)
                                        {
                                            CurrentTrade.IsListedSecurity = _listedExchanges.Contains(exchange);
                                            if (CurrentTrade.IsListedSecurity)
                                            {
                                                break;
                                            }
                                        }

                                        // Both requests run only for equities and ETFs, after the
                                        // security and the quote subscription are in place.
                                        RequestMarketData();
                                        StartDepthOfBookStreaming();

                                        break;
                                    default:
                                        break;
                                }

                                // Every equity-ticket case that did not return above reaches this
                                // point, including an allowed option and the default case. The
                                // underlying context therefore takes the retrieved security type
                                // and DisplaySymbol.
                                if (null != Quote)
                                {
                                    //Seed the context with the retrieved symbol's data.
                                    ContextViewModelUnderlying.BaseContext[ContextConstants.SecurityType] = Quote.Security.Type;
                                    ContextViewModelUnderlying.BaseContext.Symbol = DisplaySymbol;

                                    //In case this hasn't been seeded yet, which can happen when bringing up a ticket with no links on it, we should set the symbol. If Symbol is null it will also be null in the context which isn't what we want.
                                    if (String.IsNullOrWhiteSpace(Symbol))
                                    {
                                        // An existing Symbol is kept. It is only filled when
                                        // blank, so the context does not end up with a null
                                        // symbol.
                                        Symbol = DisplaySymbol;
                                    }
                                }
                            }
                            // Update option type context, if there is one
                            else if (CurrentTrade.IsDirectedOption)
                            {
                                //Seed the context with the retrieved symbol's data.
                                ContextViewModelUnderlying.BaseContext[ContextConstants.SecurityType] = Quote.Security.Type;
                                // Unlike the equity path, the option ticket seeds the context
                                // symbol with the security's own symbol, not DisplaySymbol.
                                ContextViewModelUnderlying.BaseContext.Symbol = Quote.Security.Symbol;

                                switch (Quote.Security.Type)
                                {
                                    case SecurityType.Equity:
                                    case SecurityType.ETF:
                                        // An equity or ETF on an option ticket is the underlying.
                                        // Symbol is filled only if blank, and then the contract
                                        // type is chosen.
                                        if (string.IsNullOrWhiteSpace(Symbol))
                                        {
                                            Symbol = DisplaySymbol;
                                        }
                                        InitializeCurrentContractType();
                                        break;
                                    case SecurityType.Option:
                                        // The flag is raised while Symbol is reassigned.
                                        // InitializeCurrentContractType does not fall back to Call
                                        // while it is true.
                                        _isOptionSymbolSeeded = true;

                                        // The current quote item is captured before Symbol
                                        // changes, so it can be restored afterwards.
                                        QuoteItem currentQuoteItem = QuoteItem;
                                        // An underlying symbol passed in LocalContext[0] by a link
                                        // takes precedence. Otherwise the root is derived from the
                                        // option symbol with GetOptionRoot.
                                        if (!string.IsNullOrWhiteSpace(LocalContext[0][ContextConstants.UnderlyingSymbol] as string))
                                        {
                                            // Look for underlying symbol given to us from a link
                                            Symbol = LocalContext[0][ContextConstants.UnderlyingSymbol].ToString();
                                        }
                                        else
                                        {
                                            Symbol = GetOptionRoot(Quote.Security.Symbol);
                                        }

                                        //this has to be set after Symbol because we change Symbol in the prior step. If we don't it reets the OptionQuote and we show contract type 'CALL' by default 
                                        OptionQuoteItem = currentQuoteItem;
                                        // Clearing the flag here lets the following
                                        // InitializeCurrentContractType default to Call when it
                                        // finds no other source.
                                        _isOptionSymbolSeeded = false;

                                        InitializeCurrentContractType();
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // otherwise, set error.
                            SetError("Symbol", UnknownSymbolError);

                            // Only an option replace ticket clears IsBusy on an unknown symbol.
                            // Other tickets leave IsBusy unchanged.
                            if (CurrentTrade.IsDirectedOption && CurrentTrade.IsReplace)
                            {
                                IsBusy = false;
                            }
                        }
                    }
                    else // no Quote
                    {
                        // With no quote the ticket is cleared and the security removed. Removing
                        // the security raises the Security change handled in
                        // OnCurrentTradePropertyChanged.
                        ClearTradeTicket();

                        CurrentTrade.Security = null;
                    }

                    // Update Buy / Sell Display
                    RaisePropertyChanged(PROPERTYNAME_SHOW_PRESET_BUTTONS);

                    // Every path through the QuoteItem branch that gets this far ends here, after
                    // notifying the preset buttons.
                    return;
                }// end else if (e.PropertyName.Equals("QuoteItem") && QuoteItemList.Count == 1);
            }
            else
            {
                //Set Context to be empty    
                if (null != ContextViewModelUnderlying)
                {
                    // With no quote list, both context fields are blanked, guarded by the null
                    // check on ContextViewModelUnderlying.
                    ContextViewModelUnderlying.BaseContext[ContextConstants.SecurityType] = string.Empty;
                    ContextViewModelUnderlying.BaseContext.Symbol = string.Empty;
                }
                CurrentTrade.Security = null;
            }
        }

        /// <summary>
        /// Initialize Contract type for the Options Ticket, based on the option specified in the "Replace Order".
        /// Should flip the CALL with the PUT so the user isn't accidentally "cancel & replacing" with the exact same order as before that they styarted with. 
        /// </summary>
        private void InitializeCurrentContractType()
        {
            // The contract type comes from the first source found. First is an OptionType in
            // LocalContext[0], flipped by GetOptionTypeReplace and then removed. Next is the
            // current option quote's type, also flipped. Last is Call, used only when no option
            // symbol is being seeded. When none applies, CurrentContractType is left unchanged.
            // ShowContractType is raised in every case.
            if (LocalContext[0].ContainsKey(ContextConstants.OptionType))
            {
                OptionTypes optionTypesIn = (OptionTypes)LocalContext[0][ContextConstants.OptionType];
                CurrentContractType = OptionContractHelper.GetOptionTypeReplace(optionTypesIn);
                // Removing the key makes the type passed in through the context apply once. Later
                // calls use the option quote or the default.
                LocalContext[0].Remove(ContextConstants.OptionType);
            }
            else if (OptionQuote != null)
            {
                CurrentContractType = OptionContractHelper.GetOptionTypeReplace(_optionQuote.OptionType);
            }
            else if (!_isOptionSymbolSeeded)
            {
                CurrentContractType = OptionTypes.Call;
            }

            RaisePropertyChanged(ShowContractTypePropertyChangedEventArgs);
        }

        /// <summary>
        /// Runs for any property change on a lazily built leg item. Once its Quote exists, that
        /// quote is hooked. The detach-then-attach keeps a single subscription even though this
        /// handler fires again on later item changes.
        /// </summary>
        private void OnOptionTopOfBookQuoteItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            QuoteItem item = sender as QuoteItem;
            if (item != null && item.Quote != null)
            {
                item.Quote.PropertyChanged -= OnOptionTopOfBookQuotePropertyChanged;
                item.Quote.PropertyChanged += OnOptionTopOfBookQuotePropertyChanged;
            }
        }

        /// <summary>
        /// Updates the ask and bid top of book information of the option legs when it receives
        /// a quote change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOptionTopOfBookQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Nothing happens unless the sender is a Quote and DepthOfBookData and both
            // top-of-book lists exist.
            Quote quote = sender as Quote;
            if (quote != null && DepthOfBookData != null && _askTopOfBook != null && _bidTopOfBook != null)
            {
                DepthOfBookItem askDepthOfBookItem = null;
                DepthOfBookItem bidDepthOfBookItem = null;

                string propName = e.PropertyName;
                double askPrice = quote.AskPrice;
                double bidPrice = quote.BidPrice;
                // The quote's sizes are cast to int, because that is the type the top-of-book
                // items store for shares.
                int askSize = (int)quote.AskSize;
                int bidSize = (int)quote.BidSize;

                switch (propName)
                {
                    case PROPERTYNAME_ASKPRICE:
                        // Top-of-book items are matched by security symbol. A quote with no
                        // matching item changes nothing.
                        askDepthOfBookItem = _askTopOfBook.FirstOrDefault(o => o.Symbol == quote.Security.Symbol);
                        if (askDepthOfBookItem != null)
                        {
                            askDepthOfBookItem.Price = askPrice;
                            // When the book is sorted by price, the ask list is re-sorted
                            // ascending and recolored by DepthOfBook.UpdateColorGroup. Otherwise
                            // the order is kept, and the lowest positive ask gets color group 6
                            // while all other items get 5.
                            if (BOOK_SORTBY_PRICE.Equals(DTPreferences.BookSortBy))
                            {
                                _askTopOfBook.Sort(_ascendingPriceSort);
                                DepthOfBook.UpdateColorGroup(_askTopOfBook);
                            }
                            else
                            {
                                double bestAskPrice = 0;
                                var queryOfCountExecutions = from item in _askTopOfBook
                                                             where item.Price > 0
                                                             select item;

                                // Non-positive prices are excluded, so they cannot become the best
                                // ask. For example, with prices 1.20, 1.10 and 0, bestAskPrice is
                                // 1.10: that item gets group 6 and the other two get 5. If no
                                // price is positive, bestAskPrice stays 0 and every item gets 5.
                                if (queryOfCountExecutions != null && queryOfCountExecutions.Count() > 0)
                                {
                                    bestAskPrice = queryOfCountExecutions.Min(item => item.Price);
                                }

                                _askTopOfBook.ForEach(item => {
                                    item.ColorGroup = bestAskPrice > 0 ? ((item.Price == bestAskPrice) ? 6 : 5) : 5;
                                });
                            }


                            // The displayed ask collection is rebuilt from _askTopOfBook, so it
                            // shows the new order. After this it holds the same item instances.
                            DepthOfBookData.AskDepthOfBook.Clear();
                            _askTopOfBook.ForEach(item => { DepthOfBookData.AskDepthOfBook.Add(item); });
                        }
                        break;
                    case PROPERTYNAME_ASKSIZE:
                        askDepthOfBookItem = _askTopOfBook.FirstOrDefault(o => o.Symbol == quote.Security.Symbol);
                        if (askDepthOfBookItem != null)
                        {
                            // A size change does not reorder anything. The share count is written
                            // to the matching item in _askTopOfBook and to the matching item in
                            // the displayed collection, which may be the same object after a
                            // rebuild.
                            askDepthOfBookItem.Shares = askSize;
                            //Both list will refresh in parallel
                            DepthOfBookItem item = DepthOfBookData.AskDepthOfBook.FirstOrDefault(o => o.Symbol == quote.Security.Symbol);
                            if (item != null)
                            {
                                item.Shares = askSize;
                            }

                        }
                        break;
                    case PROPERTYNAME_BIDPRICE:
                        bidDepthOfBookItem = _bidTopOfBook.FirstOrDefault(o => o.Symbol == quote.Security.Symbol);
                        if (bidDepthOfBookItem != null)
                        {
                            bidDepthOfBookItem.Price = bidPrice;
                            if (BOOK_SORTBY_PRICE.Equals(DTPreferences.BookSortBy))
                            {
                                // Bids are sorted descending, so the highest bid comes first,
                                // mirroring the ascending ask sort.
                                _bidTopOfBook.Sort(_descendingPriceSort);
                                DepthOfBook.UpdateColorGroup(_bidTopOfBook);
                            }
                            else
                            {
                                // The best bid is the highest price. The list is never empty here,
                                // because it contains the item just updated. For example, with
                                // 2.05, 2.10 and 0, the item at 2.10 gets group 6 and the others
                                // get 5. If the maximum is not positive, every item gets 5.
                                double bestBidPrice = _bidTopOfBook.Max(item => item.Price);
                                _bidTopOfBook.ForEach(item => {
                                    item.ColorGroup = bestBidPrice > 0 ? ((item.Price == bestBidPrice) ? 6 : 5) : 5;
                                });
                            }

                            // As on the ask side, the displayed bid collection is rebuilt from the
                            // re-priced list.
                            DepthOfBookData.BidDepthOfBook.Clear();
                            _bidTopOfBook.ForEach(item => { DepthOfBookData.BidDepthOfBook.Add(item); });

                        }
                        break;
                    case PROPERTYNAME_BIDSIZE:
                        bidDepthOfBookItem = _bidTopOfBook.FirstOrDefault(o => o.Symbol == quote.Security.Symbol);
                        if (bidDepthOfBookItem != null)
                        {
                            // Same as bidSize. Both lists get the new share count without any
                            // re-sort.
                            bidDepthOfBookItem.Shares = (int)quote.BidSize;
                            //Both list will refresh in parallel
                            DepthOfBookItem item = DepthOfBookData.BidDepthOfBook.FirstOrDefault(o => o.Symbol == quote.Security.Symbol);
                            if (item != null)
                            {
                                item.Shares = bidSize;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Event handler for quote property changed event that adds incoming time and sales entries
        /// to the time and sales list.
        /// </summary>
        /// <param name="sender">behavior subject that is raising the PropertyChanged event.
        /// Should be the quote of the ticket's symbol</param>
        /// <param name="e">Event args for the property changed event.</param>
        protected void OnQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handle the Time and Sales message
            if (CurrentTrade.IsDirectedEquity && PROPERTYNAME_TIMEANDSALEINFO.Equals(e.PropertyName) && IsTimeAndSalesVisible)
            {
                // Only the time-and-sale args subtype carries the entry. The newest entry is added
                // at the front of the list, and only for equity tickets with time and sales
                // visible.
                Quote.TimeAndSalePropertyChangedEventArgs args = e as Quote.TimeAndSalePropertyChangedEventArgs;
                if (args != null)
                {
                    TimeAndSaleDataList.AddFirst(args.Value);
                }
            }

        }

        /// <summary>
        /// Event handler called when the current trade has a property changed. 
        /// </summary>
        /// <param name="sender">behavior subject that is raising the PropertyChanged event.
        /// Should be the current trade</param>
        /// <param name="e">Event args for the property changed event.</param>
        void OnCurrentTradePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While the view model is deactivating, trade changes no longer write into the
            // contexts.
            if (IsDeactivating)
            {
                return;
            }
            switch (e.PropertyName)
            {
                // Both quantity cases store the value in the tool context and then rerun the
                // quantity handling and the shares label.
                case PROPERTYNAME_DISPLAYQUANTITY:
                    //Update the context when it changes.
                    ToolLayoutProperties.ToolContext[ContextConstants.DisplayQuantity] = CurrentTrade.DisplayQuantity;
                    HandleQtyChange();
                    SetSharesLabel();
                    break;
                case PROPERTYNAME_QUANTITY:
                    // A null quantity is stored in the tool context as 0.
                    ToolLayoutProperties.ToolContext.OrderQuantity = CurrentTrade.Quantity == null ? 0 : CurrentTrade.Quantity.Value;
                    HandleQtyChange();
                    SetSharesLabel();
                    break;
                case PROPERTYNAME_TRADESTATE:
                    // IsBusy is true exactly while a request is in flight, and false in every
                    // other trade state.
                    IsBusy = (CurrentTrade.TradeState == Trade.TradeOperationType.RequestInFlight);
                    break;
                case PROPERTYNAME_TRADETYPE:
                    // Here and in the cases below, a null lookup value is stored in the tool
                    // context as an empty string.
                    ToolLayoutProperties.ToolContext[ContextConstants.TradeType] = (CurrentTrade.TradeType == null) ? String.Empty : CurrentTrade.TradeType.Key.ToString();
                    SetSharesLabel();
                    break;
                case PROPERTYNAME_TRADEACTION:
                    ToolLayoutProperties.ToolContext.TradeAction = (CurrentTrade.TradeAction == null) ? String.Empty : CurrentTrade.TradeAction.Key.ToString();
                    SetSharesLabel();
                    // The HTB notification is raised only while ShowHTBInfo is false. A true value
                    // is not re-announced on an action change.
                    if (!ShowHTBInfo)
                    {
                        RaisePropertyChanged(ShowHTBInfoChangedEventArg);
                    }
                    break;
                case PROPERTYNAME_SECURITY:
                    // A security with a non-blank symbol seeds both context view models and the
                    // tool context. A null or blank one clears ContextViewModel instead.
                    if (null != CurrentTrade.Security && !string.IsNullOrWhiteSpace(CurrentTrade.Security.Symbol))
                    {
                        ContextViewModel.BaseContext.Symbol = CurrentTrade.Security.Symbol;
                        ContextViewModel.BaseContext[ContextConstants.SecurityType] = CurrentTrade.Security.Type;
                        ContextViewModel.BaseContext.AccountNumber = (SelectedAccount != null) ? SelectedAccount.Number : string.Empty;
                        ToolLayoutProperties.ToolContext.Symbol = CurrentTrade.Security.Symbol;
                        if (CurrentTrade.IsDirectedOption)
                        {
                            ContextViewModel.BaseContext[ContextConstants.MLOExpiration] = CurrentTrade.Security.OptionExpirationDate;
                            ContextViewModel.BaseContext[ContextConstants.MLOStrike] = CurrentTrade.Security.OptionStrikePrice;
                            ContextViewModel.BaseContext[ContextConstants.CallPut] = CurrentTrade.Security.CallPutIndicator;
                            // Reads the option type through OptionQuoteItem.Quote, so an option
                            // ticket needs a quote item with its quote loaded before its security
                            // changes.
                            ContextViewModel.BaseContext[ContextConstants.OptionType] = OptionQuoteItem.Quote.OptionType;
                            ContextViewModel.BaseContext[ContextConstants.ContractName] = ToolLayoutProperties.ContractName;
                            
                        }
                        if (null != Quote)
                        {
                            ContextViewModelUnderlying.BaseContext[ContextConstants.SecurityType] = Quote.Security.Type;
                        }
                        // The underlying context takes DisplaySymbol, while ContextViewModel above
                        // takes the trade security's symbol.
                        ContextViewModelUnderlying.BaseContext.Symbol = DisplaySymbol;
                        ContextViewModelUnderlying.BaseContext.AccountNumber = (SelectedAccount != null) ? SelectedAccount.Number : string.Empty;
                        
                        SetSharesLabel();

                    }
                    else
                    {
                        // Clear our context.
                        this.ContextViewModel.ClearContext();
                    }

                    // This runs whether the context was seeded or cleared, so option tool-context
                    // fields are rewritten on every security change of an option ticket.
                    if (CurrentTrade.IsDirectedOption)
                    {
                        ToolLayoutProperties.ToolContext[ContextConstants.MLOExpiration] = ExpirationDate;
                        ToolLayoutProperties.ToolContext[ContextConstants.MLOStrike] = Strike;
                        ToolLayoutProperties.ToolContext[ContextConstants.CallPut] = SubType;
                    }
                    RaisePropertyChanged(IsEquityResearchEventArgs);
                    break;
                case PROPERTYNAME_ORDERTYPE:
                    ToolLayoutProperties.ToolContext.OrderType = (CurrentTrade.OrderType == null) ? String.Empty : CurrentTrade.OrderType.Key.ToString();

                    break;
                case PROPERTYNAME_LIMITSTOPPRICE:
                    // The keys here and below are literal strings, not ContextConstants, so any
                    // code reading them must use the same spelling.
                    ToolLayoutProperties.ToolContext["LimitPrice"] = CurrentTrade.LimitStopPrice;
                    break;

                case PROPERTYNAME_STOPPRICE:
                    ToolLayoutProperties.ToolContext["StopPrice"] = CurrentTrade.StopPrice;
                    break;

                case PROPERTYNAME_AMOUNT:
                    ToolLayoutProperties.ToolContext["TrailingValueAmount"] = CurrentTrade.Amount;
                    break;
                case PROPERTYNAME_BASEDON:
                    ToolLayoutProperties.ToolContext["TrailingValueType"] = (CurrentTrade.BasedOn == null) ? String.Empty : CurrentTrade.BasedOn.Code;
                    break;
                case PROPERTYNAME_DISCRETIONARYAMOUNT:
                    ToolLayoutProperties.ToolContext["DiscretionaryAmount"] = CurrentTrade.DiscretionaryAmount;
                    break;
                case PROPERTYNAME_PEGGED:
                    ToolLayoutProperties.ToolContext["IsPegged"] = CurrentTrade.Pegged;
                    break;
                case PROPERTYNAME_ROUTE:
                    ToolLayoutProperties.ToolContext["MarketplaceCode"] = (CurrentTrade.Route == null) ? String.Empty : CurrentTrade.Route.RoutingCode;
                    break;
                case PROPERTYNAME_TIF:
                    ToolLayoutProperties.ToolContext["TIF"] = (CurrentTrade.TIF == null) ? String.Empty : CurrentTrade.TIF.Key.ToString();
                    break;
                case PROPERTYNAME_CONDITION:
                    ToolLayoutProperties.ToolContext["Conditions"] = (CurrentTrade.Condition == null) ? String.Empty : CurrentTrade.Condition.Description.ToString();
                    break;
                case PROPERTYNAME_TRADECATEGORY:
                    // when security changes (MF=> Equity), trade category muste be switched also
                    if (CurrentTrade.IsDirectedEquity)
                    {
                        // The tool context records the ticket kind from the trade category, so a
                        // change such as fund to equity also switches the saved security type.
                        ToolLayoutProperties.ToolContext["SelectedSecurityType"] = DIRECTED_TRADE_STOCK;
                    }
                    else
                    {
                        ToolLayoutProperties.ToolContext["SelectedSecurityType"] = DIRECTED_TRADE_OPTION;
                    }

                    // A category change alters the preset list, the buy/sell preset buttons, the
                    // equity research flag and the increment value, so all four are re-raised.
                    RaisePropertyChanged(CurrentDirectedTradePresetListChangedEventArgs);
                    // Update Buy / Sell Display
                    RaisePropertyChanged(PROPERTYNAME_SHOW_PRESET_BUTTONS);
                    RaisePropertyChanged(IsEquityResearchEventArgs);
                    RaisePropertyChanged(IncrementValueEventArgs);
                    break;
                default:
                    break;
            }
        }
       #endregion
    }
}
