/*
 * Drives the directed-trade ticket in three flows: filling it from a depth-of-book click, loading
 * the account's trading-profile flag, and sending the trade for verify or confirm. A book click
 * while editing sets route, limit order type, action, price and quantity from the clicked row and
 * the user's preferences. Submission validates, marks the trade RequestInFlight and sends it to
 * the trade service. The completion callback then either replaces CurrentTrade with the returned
 * trade or shows an error and returns to editing. The profile lookup follows the same
 * request-and-callback pattern to set IsRestriction81Enabled.
 */
using System;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using TradeCategoryTypes = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade.TradeCategoryTypes;
using TradeOperationType = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade.TradeOperationType;
using TradeActionItem = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade.TradeActionItem;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class DirectedTradeViewModel : BaseQuoteViewModel, IDirectedTradeViewModel
    {
        #region Methods

        private void OnDepthOfBookSelected(DepthOfBookItem selectedDepthOfBook, Trade.Actions action)
        {
            // The ticket changes only when a row was clicked, the trade is in Edit, it is not a
            // replace, and marketplace data is loaded; otherwise the click is ignored. If the
            // clicked market is not listed, the route falls back to the AUTO marketplace, and if
            // that is also missing the route becomes null.
            if (selectedDepthOfBook != null && CurrentTrade.TradeState == TradeOperationType.Edit && !CurrentTrade.IsReplace
                && CurrentTrade.CurrentMarketplaceData != null)
            {
                // Set Route to selected in DOB, otherwise set it to AUTO
                CurrentTrade.Route = CurrentTrade.CurrentMarketplaceData.FirstOrDefault(m => m.Marketplace.Equals(selectedDepthOfBook.Market)) ??
                                        CurrentTrade.CurrentMarketplaceData.FirstOrDefault(m => m.Marketplace.Equals(DirectedTradeViewModel.AutoMarketplace));

                // Set OrderType to Limit.
                CurrentTrade.OrderType = Trade.AllOrderTypeList.FirstOrDefault(o => o.Key == Trade.OrderTypes.Limit);

                // The first matching branch wins. The three option branches and the equity branch
                // compare the preference string with the enum name; any other case falls through
                // to using the clicked side as the action.
                if (CurrentTrade.IsDirectedOption &&
                    Trade.BookActions.SelltoCloseBuytoOpen.ToString().Equals(_dtTradePreferences.OptionBookClickAction))
                {
                    // set Action to STC for bid or BTO for Ask
                    if (action == Trade.Actions.Sell)
                    {
                        // A Sell action (bid click) maps to SellToClose; any other action,
                        // including Buy, maps to BuyToOpen.
                        CurrentTrade.TradeAction = Trade.AllActionList.FirstOrDefault(a => a.Key == Trade.Actions.SellToClose);
                    }
                    else {
                        CurrentTrade.TradeAction = Trade.AllActionList.FirstOrDefault(a => a.Key == Trade.Actions.BuyToOpen);
                    }
                }
                else if (CurrentTrade.IsDirectedOption &&
                    Trade.BookActions.SelltoOpenBuytoOpen.ToString().Equals(_dtTradePreferences.OptionBookClickAction))
                {
                    // set Action to STO for bid or BTO for Ask
                    if (action == Trade.Actions.Sell)
                    {
                        // Both sides map to an opening action here: Sell to SellToOpen, anything
                        // else to BuyToOpen.
                        CurrentTrade.TradeAction = Trade.AllActionList.FirstOrDefault(a => a.Key == Trade.Actions.SellToOpen);
                    }
                    else {
                        CurrentTrade.TradeAction = Trade.AllActionList.FirstOrDefault(a => a.Key == Trade.Actions.BuyToOpen);
                    }
                }
                else if (CurrentTrade.IsDirectedOption &&
                    Trade.BookActions.SelltoOpenBuytoClose.ToString().Equals(_dtTradePreferences.OptionBookClickAction))
                {
                    // set Action to STO for bid or BTC for Ask
                    if (action == Trade.Actions.Sell)
                    {
                        // Sell maps to SellToOpen, while the ask side maps to BuyToClose.
                        CurrentTrade.TradeAction = Trade.AllActionList.FirstOrDefault(a => a.Key == Trade.Actions.SellToOpen);

                    }
                    else {
                        CurrentTrade.TradeAction = Trade.AllActionList.FirstOrDefault(a => a.Key == Trade.Actions.BuyToClose);

                    }
                }
                else if (CurrentTrade.IsDirectedEquity &&
                    Trade.BookActions.SellShortOrBuyToCover.ToString().Equals(_dtTradePreferences.StockBookClickAction))
                {
                    // With no account selected the margin check is skipped and the short/cover
                    // mapping applies; an account without margin agreement gets no action at all.
                    if (SelectedAccount == null || SelectedAccount.Indicators.IsMarginAgree)
                    {
                        // Buy maps to BuyToCover and every other action maps to SellShort.
                        CurrentTrade.TradeAction = (Trade.Actions.Buy == action) ?
                            Trade.AllActionList.FirstOrDefault(a => a.Key == Trade.Actions.BuyToCover) :
                            Trade.AllActionList.FirstOrDefault(a => a.Key == Trade.Actions.SellShort);
                    }
                    else
                    {
                        // In cash accts clear default price action to show placeholder
                        CurrentTrade.TradeAction = null;
                    }
                }
                else
                {
                    // set Action to the one that was selected (e.g. select Buy to buy, select Sell to sell)
                    CurrentTrade.TradeAction = Trade.AllActionList.FirstOrDefault(a => a.Key == action);
                }

                // Set price and qty
                CurrentTrade.LimitStopPrice = selectedDepthOfBook.Price.ToString();
                // A maximum of zero means no cap. For example, with StockMaxBookQuantity 500 and
                // 1200 shares on the row, the quantity is 500; with 300 shares on the row it is
                // 300.
                if (CurrentTrade.IsDirectedEquity &&
                    _dtTradePreferences.StockMaxBookQuantity != 0 &&
                    selectedDepthOfBook.Shares > _dtTradePreferences.StockMaxBookQuantity)
                {
                    CurrentTrade.Quantity = (long)_dtTradePreferences.StockMaxBookQuantity;
                }
                else if (CurrentTrade.IsDirectedOption &&
                    _dtTradePreferences.OptionMaxBookQuantity != 0 &&
                    selectedDepthOfBook.Shares > _dtTradePreferences.OptionMaxBookQuantity)
                {
                    // Options use their own cap in the same way, cast to long like the stock cap.
                    CurrentTrade.Quantity = (long)_dtTradePreferences.OptionMaxBookQuantity;
                }
                else {
                    CurrentTrade.Quantity = selectedDepthOfBook.Shares;
                }

                // Set TIF and condition from preferences when not set
                if (CurrentTrade.TIF == null)
                    CurrentTrade.TIF = Trade.AllTIFList.FirstOrDefault(tif => tif.Code == _tradePreferences.StockTIF);
                // TIF and condition are only filled when empty, so values already on the ticket
                // survive repeated clicks; a preference code missing from the lists leaves them
                // null.
                if (CurrentTrade.Condition == null)
                    CurrentTrade.Condition = Trade.AllConditionList.FirstOrDefault(cond => cond.Code == _tradePreferences.StockCondition);
            }
        }

        /// <summary>
        /// A null, empty or whitespace account number sends no request and leaves
        /// IsRestriction81Enabled unchanged.
        /// </summary>
        void UpdateTradingProfileData(string accountNumber)
        {
            // Make request only if accountNumber is valid
            if (!String.IsNullOrWhiteSpace(accountNumber))
            {
                var req = new Request<string, ResponseWrapper<TradingProfileData>>(accountNumber, OnTradeProfileRequestComplete);
                req.Invoke(TradingProfileService.Value);
            }
        }

        /// <summary>
        /// Only Success or InformationOrWarning with a payload applies the service value; any other
        /// status, a null result or a null payload resets the flag to false.
        /// </summary>
        void OnTradeProfileRequestComplete(Response<string, ResponseWrapper<TradingProfileData>> response)
        {
            // to handle service side exception
            if (response.Result != null && response.Result.Response != null)
            {
                if (response.Result.Status == ResponseStatusCode.Success ||
                    response.Result.Status == ResponseStatusCode.InformationOrWarning) // Information or Warning may still carry data
                {
                    CurrentTrade.IsRestriction81Enabled = response.Result.Response.IsRestriction81Enabled;
                    return;
                }
            }

            // error case or no data found
            CurrentTrade.IsRestriction81Enabled = false;
        }

        /// <summary>
        /// Validation runs first so HasErrors is current for the checks below. Raising
        /// TradeCategory refreshes anything bound to it.
        /// </summary>
        public void RequestTradeVerifyConfirm(object param)
        {
            ValidateTradeFields();
            CurrentTrade.RaiseProperty("TradeCategory");

            // Submission needs no errors on either object, a loaded quote, and no request already
            // pending.
            if (!this.HasErrors && !CurrentTrade.HasErrors
                && QuoteItem != null
                    && CurrentTrade.TradeState != TradeOperationType.RequestInFlight)
            {
                // Edit becomes Verify and Default becomes Confirm; any other state keeps the
                // existing TradeOperation.
                if (TradeOperationType.Edit == CurrentTrade.TradeState)
                {
                    CurrentTrade.TradeOperation = TradeOperationType.Verify;
                }
                else if (TradeOperationType.Default == CurrentTrade.TradeState)
                {
                    CurrentTrade.TradeOperation = TradeOperationType.Confirm;
                }

                // Setting RequestInFlight before the call makes a second call during the wait fail
                // the check above, so the trade is not sent twice.
                CurrentTrade.TradeState = TradeOperationType.RequestInFlight;
                CurrentTrade.RaiseProperty("IsReplace");   // to hide/unhide Reason Field

                // The skip-preview and skip-confirmation preferences are copied onto the trade on
                // every submission, so changed preferences apply to the next send.
                CurrentTrade.IsSOP = _tradePreferences.SkipSLOPreview;
                CurrentTrade.IsSOC = _tradePreferences.SkipSLOConfirmation;

                var req = new Request<Trade, ResponseWrapper<Trade>>(CurrentTrade, OnVerifyConfirmTradeRequestComplete);
                req.Invoke(TradeService);
            }


            // This flag is only ever set here, never cleared; it is set whenever validation left
            // errors, whether or not a request went out.
            if (this.HasErrors || CurrentTrade.HasErrors)
            {
                this.FailedValidation = true;
            }

        }

        private void OnVerifyConfirmTradeRequestComplete(Response<Trade, ResponseWrapper<Trade>> response)
        {
            // Any status other than Failure counts as success, including warnings, as long as a
            // payload came back.
            if (response != null && response.Result != null && !response.Result.Status.Equals(ResponseStatusCode.Failure) && response.Result.Response != null)
            {
                // The returned trade replaces the ticket's trade, so all later steps read the
                // service's state.
                CurrentTrade = response.Result.Response as Trade;
                // For directed option stop-limit orders, the returned LimitStopPrice is copied
                // into StopPrice.
                if (CurrentTrade.TradeCategory == TradeCategoryTypes.DirectedOption && (CurrentTrade.OrderType != null && CurrentTrade.OrderType.Key == Trade.OrderTypes.StopLimit))
                {
                    CurrentTrade.StopPrice = CurrentTrade.LimitStopPrice;
                }
                WarningMessage = !String.IsNullOrEmpty(response.Result.WarningMessage) ? response.Result.WarningMessage : string.Empty;

                SetWindowTitle();

                // For editing trades, close window on replace, otherwise start a new trade
                if (CurrentTrade.TradeState == TradeOperationType.Edit)
                {
                    // A replace closes the dialog through DialogResult; any other edit result
                    // starts a fresh trade.
                    if (CurrentTrade.IsReplace)
                        DialogResult = true;
                    else
                        SetNewTrade(null);
                }

                // Fetch HTB information
                if (ShowHTBInfoInPreview)
                {
                    // The daily financing cost is computed only when HTB info is shown; the change
                    // notification after this runs on every successful response.
                    CurrentTrade.CalEstDailyFinancingCost(Quote);
                }
                RaisePropertyChanged(ShowHTBInfoInPreviewChangedEventArg);
            }
            else
            {
                // Tags are stripped from the service error message; a missing response or result
                // yields an empty message.
                string message = HTMLParser.RemoveTags((response != null && response.Result != null) ? response.Result.ErrorMessage ?? string.Empty : string.Empty);
                // The modal dialog blocks until dismissed, so the ticket returns to editing and
                // IsBusy clears only afterwards.
                ATMessageWindow messageWin = new ATMessageWindow("TRADE ERROR", message, MessageButtonType.OK, MessageIconType.Critical);
                messageWin.ShowDialog();
                CurrentTrade.RaiseProperty("IsReplace");   // to hide/unhide Reason Field
                EditTradeTicket(null);

                this.IsBusy = false;
            }
        }
        #endregion

    }
}
