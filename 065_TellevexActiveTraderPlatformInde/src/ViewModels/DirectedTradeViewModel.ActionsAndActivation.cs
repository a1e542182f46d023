/*
 * Drives the directed-trade ticket's title, position-based shares label, reserve quantity,
 * preference reactions, hard-to-borrow lookup, activation, deactivation and depth-of-book
 * streaming. ActivatePane resets the ticket from the first local context entry, picks stock or
 * option mode, and either reseeds an already active pane or wires up layout and link handling on
 * first opening. SetSharesLabel dispatches on the trade action to handlers that sum the selected
 * account's positions into a label, and it queues an HTB request for short sales. Deactivate
 * undoes that state so the next activation starts over. Depth-of-book subscribe and unsubscribe
 * both build their key from the current DisplaySymbol.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using System.Globalization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class DirectedTradeViewModel : BaseQuoteViewModel, IDirectedTradeViewModel
    {
        /// <summary>
        /// Respond to change in content links
        /// </summary>        
        public override void OnToolLayoutPropertiesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the link setting matters, and only while the pane is active;
            // IsLinked here is compared against the changed property's name.
            if (IsActivated && IsLinked.Equals(e.PropertyName))
            {
                // Follows the new link state: linking starts listening to global context changes
                // and unlinking stops it.
                if (ToolLayoutProperties.IsLinked)
                {
                    SubscribeGlobalContextChanges();
                }
                else
                {
                    UnsubscribeGlobalContextChanges();
                }
            }
        }


        private void SetWindowTitle()
        {
            // The title depends on replace versus new order, whether a warning is shown, and the
            // trade state. For example, IsReplace with PreTrade gives "CANCEL & REPLACE PREVIEW".
            // Any state other than Edit, PreTrade or Confirm, such as RequestInFlight, leaves the
            // title unchanged.
            if (CurrentTrade != null)
            {
                if (CurrentTrade.IsReplace)
                {
                    // A warning takes priority over the trade state in both branches.
                    if (IsWarningPresent)
                    {
                        TradeToolTitle = "DIRECTED TRADE WARNING";
                    }
                    else
                    {
                        if (BusinessObjects.Trade.TradeOperationType.Edit == CurrentTrade.TradeState)
                        {
                            TradeToolTitle = "CANCEL & REPLACE";
                        }
                        else if (BusinessObjects.Trade.TradeOperationType.PreTrade == CurrentTrade.TradeState)
                        {
                            TradeToolTitle = "CANCEL & REPLACE PREVIEW";
                        }
                        else if (BusinessObjects.Trade.TradeOperationType.Confirm == CurrentTrade.TradeState)
                        {
                            TradeToolTitle = "CANCEL & REPLACE CONFIRMATION";
                        }
                    }
                }
                else
                {
                    // The prospectus link notification is raised only for non-replace trades,
                    // before the title is chosen.
                    RaisePropertyChanged("ShowETFProspectusLink");
                    if (IsWarningPresent)
                    {
                        TradeToolTitle = "DIRECTED TRADE WARNING";
                    }
                    else
                    {
                        if (BusinessObjects.Trade.TradeOperationType.Edit == CurrentTrade.TradeState)
                        {
                            TradeToolTitle = "DIRECTED TRADE";
                        }
                        else if (BusinessObjects.Trade.TradeOperationType.PreTrade == CurrentTrade.TradeState)
                        {
                            TradeToolTitle = "DIRECTED TRADE PREVIEW";
                        }
                        else if (BusinessObjects.Trade.TradeOperationType.Confirm == CurrentTrade.TradeState)
                        {
                            TradeToolTitle = "DIRECTED TRADE CONFIRMATION";
                        }
                    }
                }
            }
        }

        private void SetSharesLabel()
        {
            // Each action handler first clears SharesLabel and then fills it from positions if any
            // match. Sell short leaves the tooltip flag as it was, while every other branch hides
            // it.
            if (CurrentTrade.TradeAction != null)
            {
                switch (CurrentTrade.TradeAction.Key)
                {
                    case BusinessObjects.Trade.Actions.Sell:
                        HandleSellAction();
                        IsShareLabelToolTipVisble = false;
                        break;
                    case BusinessObjects.Trade.Actions.SellShort:
                        HandleSellShortAction();
                        break;
                    case BusinessObjects.Trade.Actions.BuyToCover:
                        HandleBuyToCover();
                        IsShareLabelToolTipVisble = false;
                        break;
                    case BusinessObjects.Trade.Actions.BuyToClose:
                        HandleBuyToClose();
                        IsShareLabelToolTipVisble = false;
                        break;
                    case BusinessObjects.Trade.Actions.SellToClose:
                        HandleSellToClose();
                        IsShareLabelToolTipVisble = false;
                        break;
                    default:
                        SharesLabel = string.Empty;
                        IsShareLabelToolTipVisble = false;
                        break;
                }
            }
            else
            {
                // With no action chosen the label is emptied, but the tooltip flag is not touched.
                SharesLabel = string.Empty;
            }
            // CanTradeSpecificLots depends on the trade action, so the binding is refreshed on
            // every label update.
            RaisePropertyChanged(nameof(CanTradeSpecificLots));
        }

        private void HandleBuyToCover()
        {
            SharesLabel = string.Empty;
            // The positions map is looked up by the selected account's number; any missing link in
            // the chain leaves the label empty.
            if (ContextViewModel != null && SelectedAccount != null && ContextViewModel.PositionsCollectionBySymbol != null && ContextViewModel.PositionsCollectionBySymbol.TryGetValue(SelectedAccount.Number, out List<Position> positions))
            {
                if (positions != null)
                {
                    // Short holdings are matched by the literal account type "Short", whatever the
                    // ticket's trade type.
                    IEnumerable<Position> shortPositions = positions.Where(p => p.AccountType == "Short");
                    if (shortPositions != null)
                    {
                        decimal shortPositionQuantity = shortPositions.Select(pos => pos.Quantity).Sum();
                        // Any nonzero sum is shown, negative included. The N0 format uses the
                        // current culture, so 2500 gives "2,500 shares" in en-US.
                        if (shortPositionQuantity != 0)
                        {
                            SharesLabel = string.Format("{0}" + " shares", shortPositionQuantity.ToString("N0"));
                        }
                    }
                }
            }
        }

        private void HandleSellShortAction()
        {
            SharesLabel = string.Empty;
            // When HTB info is enabled, the lookup is posted to the UI context instead of running
            // inside this label update.
            if (ShowHTBInfo) UISync.Post(() => RequestForHTB());
        }

        private void HandleSellAction()
        {
            SharesLabel = string.Empty;
            if (CurrentTrade != null && SelectedAccount != null && CurrentTrade.TradeType != null && ContextViewModel != null && ContextViewModel.PositionsCollectionBySymbol != null && ContextViewModel.PositionsCollectionBySymbol.TryGetValue(SelectedAccount.Number, out List<Position> positions))
            {
                if (positions != null)
                {
                    // Long holdings are those whose account type string equals the ticket's trade
                    // type key, so a type change can change which positions count.
                    IEnumerable<Position> longPositions = positions.Where(p => p.AccountType == CurrentTrade.TradeType.Key.ToString());
                    if (longPositions != null)
                    {
                        decimal longPositionQuantity = longPositions.Select(pos => pos.Quantity).Sum();
                        // Unlike buy to cover, only a positive total is shown.
                        if (longPositionQuantity > 0)
                        {
                            SharesLabel = string.Format("{0}" + " shares", longPositionQuantity.ToString("N0"));
                        }
                    }
                }
            }
        }

        private void HandleQtyChange()
        {
            // The reserve field holds the hidden part of the order, which is the full quantity
            // minus the displayed quantity.
            if (CurrentTrade.Quantity.HasValue == true)
            {
                // With no display size, or "None" in any case, the whole quantity is reserve, so
                // 1000 shows "1,000".
                if (string.IsNullOrWhiteSpace(CurrentTrade.DisplayQuantity) || CurrentTrade.DisplayQuantity.Equals("None",
                        StringComparison.OrdinalIgnoreCase))
                {
                    ReserveFieldText = CurrentTrade.Quantity.Value.ToString("N0");
                }
                else if (!CurrentTrade.DisplayQuantity.Equals("None",
                        StringComparison.OrdinalIgnoreCase))
                {
                    int displayQty;
                    // AllowThousands with the invariant culture accepts "1,000". For example,
                    // Quantity 1000 and DisplayQuantity "200" give a reserve of "800". Text that
                    // cannot be parsed leaves ReserveFieldText unchanged.
                    if (int.TryParse(CurrentTrade.DisplayQuantity, NumberStyles.AllowThousands,
                        CultureInfo.InvariantCulture, out displayQty))
                    {
                        ReserveFieldText = (CurrentTrade.Quantity.Value - displayQty).ToString("N0");
                    }
                }
            }
            else
            {
                // No quantity means no reserve to show.
                ReserveFieldText = string.Empty;
            }
        }


        private void HandleBuyToClose()
        {
            SharesLabel = string.Empty;
            // Option close actions use the Positions collections instead of
            // PositionsCollectionBySymbol, again looked up by account number.
            if (CurrentTrade != null && CurrentTrade.TradeType != null && OptionLegInfo != null && SelectedAccount != null && ContextViewModel != null && ContextViewModel.Positions != null && ContextViewModel.Positions.TryGetValue(SelectedAccount.Number, out ReadOnlyObservableCollection<BusinessObjects.Position> positions))
            {
                if (positions != null)
                {
                    // Sums only negative holdings of this option contract, matched
                    // case-insensitively, under the ticket's trade type, so the total is zero or
                    // negative.
                    decimal shortPositionQuantity = positions.Where(p => p.AccountType == CurrentTrade.TradeType.Key.ToString() && (p.Symbol.Equals(OptionLegInfo.Contract, StringComparison.CurrentCultureIgnoreCase)) && p.Quantity < 0).Select(p => p.Quantity).Sum();
                    // The label is only shown for directed option trades.
                    if (CurrentTrade.IsDirectedOption && shortPositionQuantity < 0)
                    {
                        // Singular for exactly -1. Totals below -999999 are cut to "Con..." to fit
                        // the label. Otherwise it reads, for example, "-3 Contracts".
                        SharesLabel = (shortPositionQuantity == -1) ? string.Format("{0}" + " Contract", shortPositionQuantity.ToString("N0")) : shortPositionQuantity < -999999 ? string.Format("{0}" + " Con...", shortPositionQuantity.ToString("N0")) : string.Format("{0}" + " Contracts", shortPositionQuantity.ToString("N0"));
                    }
                }
            }
        }

        private void HandleSellToClose()
        {
            SharesLabel = string.Empty;
            if (CurrentTrade != null && CurrentTrade.TradeType != null && OptionLegInfo != null && SelectedAccount != null && ContextViewModel != null && ContextViewModel.Positions != null && ContextViewModel.Positions.TryGetValue(SelectedAccount.Number, out ReadOnlyObservableCollection<BusinessObjects.Position> positions))
            {
                if (positions != null)
                {
                    // Mirrors buy to close but keeps only positive holdings, so the total is zero
                    // or positive.
                    decimal longPositionQuantity = positions.Where(p => p.AccountType == CurrentTrade.TradeType.Key.ToString() && (p.Symbol.Equals(OptionLegInfo.Contract, StringComparison.CurrentCultureIgnoreCase)) && p.Quantity > 0).Select(p => p.Quantity).Sum();
                    if (CurrentTrade.IsDirectedOption && longPositionQuantity > 0)
                    {
                        // Singular for exactly 1 and "Con..." above 999999. For example, 5 gives
                        // "5 Contracts".
                        SharesLabel = (longPositionQuantity == 1) ? string.Format("{0}" + " Contract", longPositionQuantity.ToString("N0")) : longPositionQuantity > 999999 ? string.Format("{0}" + " Con...", longPositionQuantity.ToString("N0")) : string.Format("{0}" + " Contracts", longPositionQuantity.ToString("N0"));
                    }
                }
            }
        }

        public bool CanTradeSpecificLots
        {
            get
            {
                // True only when the positions map exists and the action is sell to close or buy
                // to close; CurrentTrade and ContextViewModel must be non-null when this is read.
                return ((ContextViewModel.PositionsCollectionBySymbol != null) && (CurrentTrade.TradeAction != null) && (CurrentTrade.TradeAction.Key.Equals(BusinessObjects.Trade.Actions.SellToClose) || CurrentTrade.TradeAction.Key.Equals(BusinessObjects.Trade.Actions.BuyToClose)));
            }
        }

        private void OnDTPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Nulling the property first makes putting back the same instance a real change.
                case "BookColorScheme":
                    // Update this property to trigger a new binding to HTMLGrid.
                    if (DepthOfBookData != null)
                    {
                        DepthOfBook depthOfBookData = DepthOfBookData;
                        DepthOfBookData = null;
                        DepthOfBookData = depthOfBookData;
                    }

                    break;
                case "StockBookClickAction":
                    // The book click action affects the preset labels, so they are rebuilt.
                    SetDefaultPresetLabels();
                    break;
                // Both preset lists feed the current preset list, so either change raises the same
                // notification.
                case "DirectedTradePresetListForOptions":
                case "DirectedTradePresetList":
                    RaisePropertyChanged(CurrentDirectedTradePresetListChangedEventArgs);
                    break;
                case "BookSortBy":
                    RaisePropertyChanged(IsBookSortedByPriceChangedEventArgs);
                    // Re-sorts the cached top-of-book lists, then copies them back into the
                    // existing ask and bid collections. Clearing and adding in place keeps the
                    // same collection objects bound to the view.
                    SortTopOfBookAsPerCustomerPreferences();
                    if (DepthOfBookData != null)
                    {
                        if (_askTopOfBook != null)
                        {
                            DepthOfBookData.AskDepthOfBook.Clear();
                            _askTopOfBook.ForEach(item => DepthOfBookData.AskDepthOfBook.Add(item));
                        }

                        if (_bidTopOfBook != null)
                        {
                            DepthOfBookData.BidDepthOfBook.Clear();
                            _bidTopOfBook.ForEach(item => DepthOfBookData.BidDepthOfBook.Add(item));
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Respond to preference changes
        /// </summary>
        private void OnTradePreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Skipping the preview changes what the submit button says, so its text is recomputed.
            if (e.PropertyName.Equals("SkipSLOPreview"))
            {
                SetButtonText();
            }
        }

        /// <summary>
        /// Method to send request for HTB call
        /// </summary>
        protected void RequestForHTB()
        {
            // The request uses the first account's number and the quote's FPS symbol; with no
            // accounts or no symbol nothing is sent.
            if (ContextViewModel.Accounts != null && ContextViewModel.Accounts.Count > 0 && Quote != null && !string.IsNullOrEmpty(Quote.FpsSymbol))
            {
                Request<HardToBorrowRequest, ResponseWrapper<HardToBorrowResponse>> request =
                    new Request<HardToBorrowRequest, ResponseWrapper<HardToBorrowResponse>>(new HardToBorrowRequest(ContextViewModel.Accounts[0].Number, Quote.FpsSymbol),
                        response =>
                        {
                            if (response != null && response.Result != null)
                            {
                                HardToBorrowResponse responseResult = response.Result.Response;
                                // A response is applied only if it is for the symbol still on the
                                // quote, so a reply arriving after the user switched symbols is
                                // dropped.
                                if (responseResult != null && Quote != null && !string.IsNullOrEmpty(Quote.FpsSymbol) && Quote.FpsSymbol.Equals(responseResult.Symbol) && Quote.Security != null)
                                {
                                    // Creates the HTB record when the security has none and
                                    // otherwise updates it in place; a missing quantity or rate is
                                    // stored as 0.
                                    if (Quote.Security.HardToBorrow == null)
                                    {
                                        Quote.Security.HardToBorrow = new HardToBorrow()
                                        {
                                            ShortableShareQuantity = responseResult.QuantityAvailable.HasValue ? responseResult.QuantityAvailable.Value : 0,
                                            EstAnnualInterestRate = responseResult.InterestRate.HasValue ? responseResult.InterestRate.Value : 0
                                        };
                                    }
                                    else
                                    {
                                        Quote.Security.HardToBorrow.ShortableShareQuantity = responseResult.QuantityAvailable.HasValue ? responseResult.QuantityAvailable.Value : 0;
                                        Quote.Security.HardToBorrow.EstAnnualInterestRate = responseResult.InterestRate.HasValue ? responseResult.InterestRate.Value : 0;
                                    }

                                    // Both HTB display properties are derived from this data, so
                                    // both are refreshed.
                                    RaisePropertyChanged(ShowHTBInfoChangedEventArg);
                                    RaisePropertyChanged(ShowHTBLabelOrToolTipChangedEventArg);
                                }
                            }
                        });
                // The response callback runs whenever the service answers; this method returns
                // without waiting.
                request.Invoke(HardToBorrowService.Value);
            }
        }

        /// <summary>
        /// Reset the view each time it opens.
        /// </summary>
        public override void ActivatePane()
        {
            // An active pane already showing a preview is left untouched when there is no local
            // context or the first entry holds exactly one value. An empty, non-null context list
            // does not take this early return.
            if (IsActivated && CurrentTrade != null && CurrentTrade.TradeState == BusinessObjects.Trade.TradeOperationType.PreTrade && (LocalContext == null || LocalContext.Count > 0 && LocalContext[0].GetAsDictionary().Count == 1))
            {
                return;
            }

            // The tool context is rebuilt from the first local context entry, so values from a
            // previous opening are dropped.
            ToolLayoutProperties.ToolContext.Clear();
            // LocalContext[0] is read here and below only when a local context is present.
            bool hasLocalContext = LocalContext != null && LocalContext.Count > 0;
            if (hasLocalContext) ToolLayoutProperties.ToolContext.Merge(LocalContext[0]);
            Symbol = string.Empty;
            ClearAllErrors();
            WarningMessage = null;
            // Clearing the trade and forcing Edit state before SetWindowTitle gives the plain edit
            // title. A replace request later moves the state on without retitling.
            CurrentTrade.Clear(true);
            DTSelectedSecurityType = DIRECTED_TRADE_STOCK;

            CurrentTrade.TradeState = BusinessObjects.Trade.TradeOperationType.Edit;
            SetWindowTitle();
            RaisePropertyChanged(new AccountsPropertyChangedEventArgs(false));
            SetSelectedAccountIfNull();
            // Marks the quote feed as down whenever the quote service is not connected at
            // activation time.
            IsActivDown = !QuoteService.IsConnected;
            if (hasLocalContext && LocalContext[0].ContainsKey("SecurityType"))
            {
                // Clears the backing field so the property assignment below starts from null
                // rather than the stock value set above.
                _dtSelectedSecurityType = null;
                if (LocalContext[0]["SecurityType"].ToString().Equals("Equity"))
                {
                    DTSelectedSecurityType = DIRECTED_TRADE_STOCK;
                }
                else if (LocalContext[0]["SecurityType"].ToString().Equals("Option"))
                {
                    DTSelectedSecurityType = DIRECTED_TRADE_OPTION;
                }
            }
            else if (ToolLayoutProperties.ToolContext["SelectedSecurityType"] as String == DIRECTED_TRADE_OPTION)
            {
                DTSelectedSecurityType = DIRECTED_TRADE_OPTION;
            }
            else
            {
                DTSelectedSecurityType = DIRECTED_TRADE_STOCK;
            }

            if (hasLocalContext && LocalContext[0].ContainsKey("IsReplace"))
            {
                // The context must hold a bool here, because the cast would throw otherwise. A
                // replace puts the trade straight into the in-flight state.
                CurrentTrade.IsReplace = (bool)LocalContext[0]["IsReplace"];
                CurrentTrade.TradeState = BusinessObjects.Trade.TradeOperationType.RequestInFlight;
            }

            if (IsActivated)
            {
                // Reopening an active pane restarts seeding.
                _isSeedingComplete = false;
                _isStrikePriceSetFromContext = false;
                if (hasLocalContext && !string.IsNullOrWhiteSpace(LocalContext[0].Symbol))
                {
                    // A different symbol is assigned through Symbol. When the context symbol
                    // matches the displayed one, the ticket is seeded directly instead.
                    if (string.IsNullOrWhiteSpace(DisplaySymbol) || !DisplaySymbol.Equals(LocalContext[0].Symbol, StringComparison.OrdinalIgnoreCase))
                    {
                        Symbol = LocalContext[0].Symbol;
                    }
                    else
                    {
                        SeedTicket();
                    }
                }
            }
            else
            {
                // Removing before adding keeps exactly one layout handler however often first
                // activation runs.
                ToolLayoutProperties.PropertyChanged -= OnToolLayoutPropertiesPropertyChanged;
                ToolLayoutProperties.PropertyChanged += OnToolLayoutPropertiesPropertyChanged;
                IsActivated = true;
                IsDeactivating = false;
                // The contract name is copied into the context only on first activation. On this
                // path LocalContext[0] must hold a ContractName key, since the indexer is read
                // without a check.
                if (hasLocalContext) ContextViewModel.BaseContext["ContractName"] = LocalContext[0]["ContractName"];
                // An unlinked pane takes its symbol from the local context, while a linked pane
                // follows global context changes instead.
                if (!ToolLayoutProperties.IsLinked && LocalContext != null && LocalContext.Count > 0)
                {
                    Symbol = LocalContext[0].Symbol;
                }
                else if(ToolLayoutProperties.IsLinked)
                {
                    SubscribeGlobalContextChanges();
                }
                CurrentTrade.RaiseProperty("IsReplace");

                if (hasLocalContext)
                {
                    bool? cancelAndRplaceFlag = LocalContext[0]["IsReplace"] as bool?;
                    // A cancel-and-replace of a short sale on a stock with a known symbol shows
                    // hard-to-borrow info on the replace ticket.
                    if (cancelAndRplaceFlag == true && cancelAndRplaceFlag.HasValue && LocalContext[0].TradeAction != null && "SellShort".Equals(LocalContext[0].TradeAction) && CurrentTrade.Security != null && !string.IsNullOrEmpty(CurrentTrade.Security.Symbol) && SecurityType.Stock.Equals(CurrentTrade.Security.Type))
                    {
                        ShowHTBInfoInReplace = true;
                    }
                }
            }
            //Distinct contract name of double pane view
            if (hasLocalContext) ContextViewModelUnderlying.BaseContext["ContractName"] = LocalContext[0]["ContractName"];
        }

        /// <summary>
        /// De-activate the view, unsubscribe from streaming quotes.
        /// </summary>   
        public override void Deactivate()
        {
            // Detaches from the quote so updates stop reaching a closed ticket.
            if (Quote != null)
            {
                Quote.PropertyChanged -= OnQuotePropertyChanged;
            }

            //Clear option trade listing when stock is changed to option
            stockToOptionToggle = false;
            ClearDirectedTradeOptions();

            // clear the trade ticket on DT close.
            ClearTradeTicket();
            // Drops the account through the backing field and notifies the binding explicitly.
            if (_selectedAccount != null)
            {
                _selectedAccount = null;
                RaisePropertyChanged(nameof(SelectedAccount));
            }
            if (Balances != null)
            {
                Balances = null;
            }

            // The base teardown runs before the seeding flags and symbol are reset here.
            base.Deactivate();

            //Reset seeding flag after deactivation of dialog box.
            _isSeedingComplete = false;
            // With both flags false, the next activation seeds from scratch.
            _isStrikePriceSetFromContext = false;
            // The next opening starts in stock mode unless its context asks for options.
            Symbol = string.Empty;
            //Reset DT option-stock toggle to default
            ToolLayoutProperties.ToolContext["SelectedSecurityType"] = DIRECTED_TRADE_STOCK;
        }

        private void StartDepthOfBookStreaming()
        {
            // The subscription key is the displayed symbol plus the ECN suffix, and each snapshot
            // goes to OnDepthOfBookSnapshotReceived.
            string requestKey = DisplaySymbol + ECN_SUFFIX;

            Request<string, DepthOfBook> request =
                new Request<string, DepthOfBook>(requestKey, OnDepthOfBookSnapshotReceived);
            QuoteService.Subscribe(request);
        }

        private void StopDepthOfBookStreaming()
        {
            // The key is rebuilt from the current DisplaySymbol, so this must run before
            // DisplaySymbol changes or it will not match the key used to subscribe. No request is
            // sent when DisplaySymbol is empty or whitespace.
            if (!string.IsNullOrWhiteSpace(DisplaySymbol))
            {
                string requestKey = DisplaySymbol + ECN_SUFFIX;
                Request<string, DepthOfBook> request = new Request<string, DepthOfBook>(requestKey, null);
                QuoteService.Unsubscribe(request);
            }
        }

        private void OnDepthOfBookSnapshotReceived(Response<string, DepthOfBook> response)
        {
            // Each snapshot replaces the whole book rather than merging into it.
            DepthOfBookData = response.Result;
        }
    }
}
