/*
 * Keeps this trade view model in step with change notifications from its trade item, from itself,
 * from the trade preferences and from each tax lot. OnTradeItemPropertyChanged dispatches on the
 * changed property's name: it copies trade fields into the tool layout context, recomputes derived
 * state such as the title, GTC date and time, owned shares and a preset limit price, and re-raises
 * the view-model properties that depend on them. The TradeAction and OrderType branches reach
 * UpdateLimitPrice, which picks stock or option presets and passes them through SetLimitPrice to
 * SetBuyLimit or SetSellLimit. Deactivate detaches the four handlers in this file, disposes the
 * trade item and tax-lots command, and clears the cached commands and account data.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using System.Windows.Controls.Primitives;
using System.Windows;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class TradeViewModel : BaseQuoteViewModel, ITradeViewModel, ITaxLotsViewModel
    {
        //
        // PropertyChangedEventArgs
        //
        private static readonly PropertyChangedEventArgs BlackoutDatesPropertyChangedEventArg
            = new PropertyChangedEventArgs("BlackoutDates");
        /// <summary>
        /// Static shared argument instances are passed to RaisePropertyChanged, so repeated
        /// notifications reuse one object each instead of allocating a new one per raise; each
        /// string must match its property's name exactly, or bindings are never told.
        /// </summary>
        private static readonly PropertyChangedEventArgs GTCTimePropertyChangedEventArg
            = new PropertyChangedEventArgs("GTCTime");
        private static readonly PropertyChangedEventArgs GTCDatePropertyChangedEventArg
            = new PropertyChangedEventArgs("GTCDate");
        private static readonly PropertyChangedEventArgs ShowCustomGTCPropertyChangedEventArg
            = new PropertyChangedEventArgs("ShowCustomGTC");
        private static readonly PropertyChangedEventArgs PreviewFieldHeightPropertyChangedEventArg
            = new PropertyChangedEventArgs("PreviewFieldHeight");
        /// <summary>
        /// Three separate notifications cover hard-to-borrow display: ShowHTBInfo is raised from
        /// the TradeAction branch, ShowHTBInfoInPreview from CalEstDailyFinancingCost.
        /// </summary>
        private static readonly PropertyChangedEventArgs ShowHTBInfoChangedEventArg
            = new PropertyChangedEventArgs("ShowHTBInfo");
        private static readonly PropertyChangedEventArgs ShowHTBInfoInPreviewChangedEventArg
            = new PropertyChangedEventArgs("ShowHTBInfoInPreview");
        private static readonly PropertyChangedEventArgs ShowHTBLabelOrToolTipChangedEventArg
            = new PropertyChangedEventArgs("ShowHTBLabelOrToolTip");
        private static readonly PropertyChangedEventArgs TradableAccountListChangedEventArgs
            = new PropertyChangedEventArgs("TradableAccountList");
        private static readonly PropertyChangedEventArgs CanTradeSpecificLotsChangedEventArgs
            = new PropertyChangedEventArgs("CanTradeSpecificLots");

        //
        // Methods
        //
        protected virtual void OnTradeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Case labels must match the trade item's property names exactly; any other name falls
            // to the empty default and is ignored.
            switch (e.PropertyName)
            {
                case "TradeState":
                    {
                        // IsBusy is true only while a request is in flight; every other state
                        // clears it.
                        IsBusy = TradeItem.TradeState == Trade.TradeOperationType.RequestInFlight;

                        // The title depends on both state and IsReplace; for example Preview with
                        // IsReplace true gives "CANCEL & REPLACE PREVIEW". Any state other than
                        // Edit, Preview or Confirm, such as RequestInFlight, leaves the current
                        // title unchanged.
                        if (Trade.TradeOperationType.Edit == TradeItem.TradeState)
                        {
                            if (!TradeItem.IsReplace)
                                TradeToolTitle = "TRADE";
                            else
                                TradeToolTitle = "CANCEL & REPLACE";
                        }
                        else if (Trade.TradeOperationType.Preview == TradeItem.TradeState)
                        {
                            if (TradeItem.IsReplace)
                                TradeToolTitle = "CANCEL & REPLACE PREVIEW";
                            else
                                TradeToolTitle = "TRADE PREVIEW";
                        }
                        else if (Trade.TradeOperationType.Confirm == TradeItem.TradeState)
                        {
                            if (TradeItem.IsReplace)
                                TradeToolTitle = "CANCEL & REPLACE CONFIRMATION";
                            else
                                TradeToolTitle = "TRADE CONFIRMATION";
                        }

                        // These three are raised after every state change whichever branch ran, so
                        // bindings re-read them for the new state.
                        RaisePropertyChanged("IsWarningPresent");
                        RaisePropertyChanged("IsLoadAndFeeLinkVisible");
                        RaisePropertyChanged("IsETFProspectusLinkVisible");
                    }
                    break;
                case "TradeAction":
                    {
                        // The context write and the blackout-date reset wait for seeding to
                        // complete, but everything after this block runs regardless. A null action
                        // is stored as an empty string.
                        if (_isSeedingComplete)
                        {
                            Context context = ToolLayoutProperties.ToolContext;

                            context.TradeAction = TradeItem.TradeAction == null ? string.Empty : TradeItem.TradeAction.Key.ToString();

                            SetBlackoutDates();
                        }

                        // After an action change the quantity type, owned shares and preset limit
                        // price are recomputed; UpdateLimitPrice may first clear an existing limit
                        // price so the preset for the new action replaces it.
                        TradeItem.RaiseProperty("IsTradeTypeVisible");
                        GetTradeQuantityType();
                        GetOwnedShares();
                        UpdateLimitPrice();

                        // When hard-to-borrow info is shown, the request is queued through
                        // UISync.Post rather than run inline; otherwise only the ShowHTBInfo
                        // notification is raised.
                        if (ShowHTBInfo)
                        {
                            UISync.Post(() =>
                            {
                                RequestForHTB();
                            });
                        }
                        else
                        {
                            RaisePropertyChanged(ShowHTBInfoChangedEventArg);
                        }

                        // Raised after GetOwnedShares above, so listeners read the updated
                        // owned-share values.
                        RaisePropertyChanged(OwnedSharesPropertyChangedEventArg);
                        RaisePropertyChanged(OwnedSharesLongDescriptionPropertyChangedEventArg);
                        RaisePropertyChanged(CanTradeSpecificLotsChangedEventArgs);
                    }
                    break;
                case "OrderType":
                    // A null order type only blanks the context entry; the CanTradeSpecificLots
                    // and DisplayAmount notifications below still fire in both cases.
                    if (TradeItem.OrderType != null)
                    {
                        ToolLayoutProperties.ToolContext.OrderType = TradeItem.OrderType.Key.ToString();

                        switch (TradeItem.OrderType.Key)
                        {
                            case Trade.OrderTypes.Market:
                                // Market orders reset the condition to None; FirstOrDefault yields
                                // null if the list holds no None entry.
                                TradeItem.Condition = Trade.AllConditionList.FirstOrDefault(t => t.Key == Trade.Conditions.None);
                                break;
                            case Trade.OrderTypes.Limit:
                                UpdateLimitPrice();

                                break;
                            case Trade.OrderTypes.TrailingStopLimitDollar:
                            case Trade.OrderTypes.TrailingStopDollar:
                                // Both dollar trailing types share indicator "D", and both percent
                                // types below share "P".
                                TradeItem.TrailingValueInd = "D";
                                break;
                            case Trade.OrderTypes.TrailingStopLimitPercent:
                            case Trade.OrderTypes.TrailingStopPercent:
                                TradeItem.TrailingValueInd = "P";
                                break;
                        }

                        // TIF is reset from preferences only when the order type is not Default,
                        // preferences are loaded, and the trade is being edited. Options use
                        // OptionTIF; any other security, and a null Quote, use StockTIF. The match
                        // compares each TIF Code's string form with the stored preference string.
                        if (Trade.OrderTypes.Default != TradeItem.OrderType.Key && null != _tradePreference && TradeItem.TradeState == Trade.TradeOperationType.Edit)
                        {
                            if (Quote != null && Quote.Security.Type == SecurityType.Option)
                            {
                                TradeItem.TIF = Trade.AllTIFList.Where(o => o.Code.ToString().Equals(_tradePreference.OptionTIF)).FirstOrDefault();
                            }
                            else
                            {
                                TradeItem.TIF = Trade.AllTIFList.Where(o => o.Code.ToString().Equals(_tradePreference.StockTIF)).FirstOrDefault();
                            }

                            // No match, or a match on the Default TIF, falls back to Day.
                            if (TradeItem.TIF == null || TradeItem.TIF.Key == Trade.TIFs.Default)
                                TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(t => t.Key == Trade.TIFs.Day);
                        }
                    }
                    else
                        ToolLayoutProperties.ToolContext.OrderType = string.Empty;

                    RaisePropertyChanged(CanTradeSpecificLotsChangedEventArgs);
                    RaisePropertyChanged("DisplayAmount");
                    break;
                case "TradeType":
                    {
                        Context context = ToolLayoutProperties.ToolContext;

                        // Unlike OrderType, the trade type is stored by its description under a
                        // string key.
                        context["TradeType"] = TradeItem.TradeType == null ? string.Empty : TradeItem.TradeType.Description.ToString();

                        // Owned shares are recomputed because the trade type changes which holding
                        // applies; the same three notifications as the TradeAction branch follow.
                        GetOwnedShares();

                        RaisePropertyChanged(OwnedSharesPropertyChangedEventArg);
                        RaisePropertyChanged(OwnedSharesLongDescriptionPropertyChangedEventArg);
                        RaisePropertyChanged(CanTradeSpecificLotsChangedEventArgs);
                    }
                    break;
                case "IsReplace":
                    // Only a switch to replace changes the title; switching back leaves it until
                    // the next TradeState change sets it.
                    if (TradeItem.IsReplace)
                    {
                        TradeToolTitle = "CANCEL & REPLACE";
                    }
                    break;
                case "Quantity":
                    // A null quantity is stored as 0. MFQuantity below writes the same context
                    // field, so whichever changed last wins.
                    ToolLayoutProperties.ToolContext.OrderQuantity = TradeItem.Quantity == null ? (long)0 : TradeItem.Quantity.Value;
                    break;
                case "TIF":
                    // As with TradeAction, the context write waits for seeding, while
                    // ShowCustomGTC and the GTC fields below update in every case.
                    if (_isSeedingComplete)
                    {
                        Context context = ToolLayoutProperties.ToolContext;

                        context["TIF"] = TradeItem.TIF == null ? string.Empty : TradeItem.TIF.Description.ToString();
                    }

                    // This result only stands when TIF is null (false); every case in the switch
                    // below sets ShowCustomGTC again.
                    ShowCustomGTC = TradeItem.TIF != null && Trade.TIFs.Custom.Equals(TradeItem.TIF.Key);

                    if (TradeItem.TIF != null)
                    {
                        switch (TradeItem.TIF.Key)
                        {
                            // Good-til-cancelled takes its date from GetTradingDayCloseto180Day
                            // and keeps the current GTCTime.
                            case Trade.TIFs.GoodTilCancelled:
                                ShowCustomGTC = false;
                                GTCDate = GetTradingDayCloseto180Day();
                                break;

                            case Trade.TIFs.Day:
                                ShowCustomGTC = false;
                                // Day resets date and time to defaults for CurrentDate.
                                SetDefaultDateTime(CurrentDate);
                                break;

                            case Trade.TIFs.Custom:
                                {
                                    ShowCustomGTC = true;
                                    // Custom shows the date and time inputs and initialises them.
                                    InitializeCustomTIFDateTime();
                                    break;
                                }
                            default:
                                // Any other TIF clears both the GTC date and time.
                                ShowCustomGTC = false;
                                GTCDate = null;
                                GTCTime = null;
                                break;
                        }
                    }

                    break;
                case "Condition":
                    {
                        Context context = ToolLayoutProperties.ToolContext;

                        context["Conditions"] = TradeItem.Condition == null ? string.Empty : TradeItem.Condition.Description.ToString();
                    }
                    break;
                case "LimitStopPrice":
                    // The limit price is stored as the raw string; DisplayAmount is raised because
                    // it is re-read after limit, stop and amount changes.
                    ToolLayoutProperties.ToolContext["LimitPrice"] = TradeItem.LimitStopPrice;

                    RaisePropertyChanged("DisplayAmount");
                    break;
                case "StopPrice":
                    ToolLayoutProperties.ToolContext["StopPrice"] = TradeItem.StopPrice;

                    RaisePropertyChanged("DisplayAmount");
                    break;
                case "Amount":
                    // A null trailing amount is stored as an empty string.
                    ToolLayoutProperties.ToolContext["TrailingValueAmount"] = TradeItem.Amount == null ? string.Empty : TradeItem.Amount;

                    RaisePropertyChanged("DisplayAmount");
                    break;
                case "BasedOn":
                    ToolLayoutProperties.ToolContext["TrailingValueType"] = TradeItem.BasedOn == null ? string.Empty : TradeItem.BasedOn.Code.ToString();
                    break;
                case "MFExchangeSymbol":
                    ToolLayoutProperties.ToolContext["ExchangeSymbol"] = TradeItem.MFExchangeSymbol;
                    break;
                case "MFQuantity":
                    // A null mutual-fund quantity is stored as 0; otherwise its value is cast to
                    // double.
                    ToolLayoutProperties.ToolContext.OrderQuantity = TradeItem.MFQuantity == null ? 0 : (double)TradeItem.MFQuantity.Value;
                    break;
                case "AccountData":
                    ToolLayoutProperties.ToolContext.AccountNumber = TradeItem.AccountData == null ? string.Empty : TradeItem.AccountData.Number;
                    break;
                case "GtcExpirationDate":
                    // GTC expiration date and time are forwarded as they stand to the context
                    // helpers.
                    UpdateContextGTCDate(TradeItem.GtcExpirationDate);
                    break;
                case "GtcExpirationTime":
                    UpdateContextGTCTime(TradeItem.GtcExpirationTime);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only stocks and options get a preset limit price; other security types, and a null
        /// Quote, leave the price unchanged.
        /// </summary>
        private void UpdateLimitPrice()
        {
            if (Quote != null)
            {
                switch (QuoteItem.Quote.Security.Type)
                {
                    case SecurityType.Stock:
                        {
                            SetLimitPrice(_tradePreference.PresetStockBuyLimitValue, _tradePreference.PresetStockSellLimitValue, _tradePreference.PresetStockBuyLimit, _tradePreference.PresetStockSellLimit);
                        }
                        break;
                    case SecurityType.Option:
                        {
                            SetLimitPrice(_tradePreference.PresetOptionBuyLimitValue, _tradePreference.PresetOptionSellLimitValue, _tradePreference.PresetOptionBuyLimit, _tradePreference.PresetOptionSellLimit);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// First clears the limit price when a preset exists for the action's key (buy preset for
        /// Buy and BuyToCover, sell preset for Sell and SellShort), because SetBuyLimit and
        /// SetSellLimit only fill an empty price. Without the clear, a price from an earlier action
        /// would stay. The code then dispatches on the action Code; a code in neither list leaves
        /// the price as it is, possibly just cleared.
        /// </summary>
        private void SetLimitPrice(double buyLimitValue, double sellLimitvalue, string presetBuyLimit, string presetSellLimit)
        {
            if (TradeItem.TradeAction != null)
            {
                if ((!String.IsNullOrWhiteSpace(presetBuyLimit) && (TradeItem.TradeAction.Key == Trade.Actions.BuyToCover)) ||
                    ((!String.IsNullOrWhiteSpace(presetSellLimit)) && (TradeItem.TradeAction.Key == Trade.Actions.SellShort)) ||
                    ((!String.IsNullOrWhiteSpace(presetBuyLimit) && (TradeItem.TradeAction.Key == Trade.Actions.Buy)) ||
                    ((!String.IsNullOrWhiteSpace(presetSellLimit)) && (TradeItem.TradeAction.Key == Trade.Actions.Sell))))
                        TradeItem.LimitStopPrice = string.Empty;
            }

            if (TradeItem.TradeAction != null)
            {
                switch (TradeItem.TradeAction.Code)
                {
                    case "BH":
                    case "BCLOSE":
                    case "BOPEN":
                    case "B":
                        SetBuyLimit(presetBuyLimit, buyLimitValue);
                        break;
                    case "SH":
                    case "SOPEN":
                    case "SCLOSE":
                    case "S":
                        {
                            SetSellLimit(presetSellLimit, sellLimitvalue);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the limit price only for order type code "L" and only when it is empty. Names
        /// ending in "ask" use the ask and names ending in "bid" use the bid: the bare form adds
        /// the value, "AT" uses the price unchanged and "BL" subtracts. For example "Buyask" with
        /// ask 10.00 and value 0.05 gives 10.05, converted with ToString. An unknown preset leaves
        /// the price empty.
        /// </summary>
        private void SetBuyLimit(string presetBuyLimit, double buyLimitValue)
        {
            if (TradeItem.OrderType != null)
            {
                if (TradeItem.OrderType.Code == "L" && String.IsNullOrWhiteSpace(TradeItem.LimitStopPrice))
                {
                    switch (presetBuyLimit)
                    {
                        case "Buyask":
                            TradeItem.LimitStopPrice = (Quote.AskPrice + buyLimitValue).ToString();

                            break;
                        case "BuyATask":
                            TradeItem.LimitStopPrice = Quote.AskPrice.ToString();

                            break;
                        case "BuyBLask":
                            TradeItem.LimitStopPrice = (Quote.AskPrice - buyLimitValue).ToString();

                            break;
                        case "BuyABbid":
                            TradeItem.LimitStopPrice = (Quote.BidPrice + buyLimitValue).ToString();

                            break;
                        case "BuyATbid":
                            TradeItem.LimitStopPrice = Quote.BidPrice.ToString();

                            break;
                        case "BuyBLbid":
                            TradeItem.LimitStopPrice = (Quote.BidPrice - buyLimitValue).ToString();

                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors SetBuyLimit with Sell-prefixed preset names and the sell value; for example
        /// "SellBLbid" with bid 20 and value 0.1 gives 19.9. "AT" presets ignore the value.
        /// </summary>
        private void SetSellLimit(string presetSellLimit, double sellLimitvalue)
        {
            if (TradeItem.OrderType != null)
            {
                if (TradeItem.OrderType.Code == "L" && String.IsNullOrWhiteSpace(TradeItem.LimitStopPrice))
                {
                    switch (presetSellLimit)
                    {
                        case "Sellask":
                            TradeItem.LimitStopPrice = (Quote.AskPrice + sellLimitvalue).ToString();

                            break;
                        case "SellATask":
                            TradeItem.LimitStopPrice = Quote.AskPrice.ToString();

                            break;
                        case "SellBLask":
                            TradeItem.LimitStopPrice = (Quote.AskPrice - sellLimitvalue).ToString();

                            break;
                        case "SellABbid":
                            TradeItem.LimitStopPrice = (Quote.BidPrice + sellLimitvalue).ToString();

                            break;
                        case "SellATbid":
                            TradeItem.LimitStopPrice = Quote.BidPrice.ToString();
                            break;
                        case "SellBLbid":
                            TradeItem.LimitStopPrice = (Quote.BidPrice - sellLimitvalue).ToString();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Watches this view model's own notifications; an AccountData change is forwarded to the
        /// trade item as IsTradeTypeVisible.
        /// </summary>
        private void OnTradeViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "AccountData":
                    TradeItem.RaiseProperty("IsTradeTypeVisible");
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Any preference change, whatever its name, raises CanSkipPreview.
        /// </summary>
        private void OnTradePreferencePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("CanSkipPreview");
        }

        /// <summary>
        /// Only QuantitySpecified matters; specified shares are recalculated before gain/loss, in
        /// that order.
        /// </summary>
        public void OnTaxLotPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "QuantitySpecified":
                    CalculateSpecifiedShares();
                    CalculateGainLoss();
                    break;
                default:
                    break;
            }
        }

        public void OnTaxLotsClosed()
        {
            // Closing the tax-lots view re-raises whether specified lots can be previewed.
            RaisePropertyChanged("CanPreviewSpecifiedTaxLots");
        }

        public void CalEstDailyFinancingCost()
        {

            // The financing cost is computed on the trade item from the current quote, then the
            // preview's hard-to-borrow flag is re-raised so its binding reflects the new value.
            TradeItem.CalEstDailyFinancingCost(Quote);
            RaisePropertyChanged(ShowHTBInfoInPreviewChangedEventArg);
        }

        protected override void GlobalSymbolChanged()
        {
            // The symbol follows the global symbol only while editing, so a trade in preview,
            // confirmation or in flight keeps its symbol.
            if (TradeItem.TradeState == Trade.TradeOperationType.Edit)
            {
                Symbol = GlobalContext.Symbol;
            }
        }

        public override void Deactivate()
        {
            // The base is deactivated first; then each handler is detached so events from the
            // item, preferences and lots no longer reach this instance.
            base.Deactivate();

            PropertyChanged -= OnTradeViewModelPropertyChanged;

            if (TradeItem != null)
            {
                // The handler is removed before Dispose, so nothing the item raises while
                // disposing reaches this view model.
                TradeItem.PropertyChanged -= OnTradeItemPropertyChanged;
                TradeItem.Dispose();
            }

            if (_tradePreference != null)
            {
                _tradePreference.PropertyChanged -= OnTradePreferencePropertyChanged;
            }

            // A null or empty tax-lot list skips the loop.
            if (null != _taxLots && _taxLots.Count > 0)
            {
                foreach (var item in _taxLots)
                {
                    item.PropertyChanged -= OnTaxLotPropertyChanged;
                }
            }

            // Commands are dropped by nulling; only the tax-lots command below is disposed before
            // it is cleared.
            _tradeOrderCommand = null;
            _prospectusCommand = null;
            _exchangeTradedFundProspectusCommand = null;
            _clearTradeCommand = null;
            _newTradeCommand = null;
            _editTradeCommand = null;
            _symbolGoCommand = null;
            _mfSymbolGoCommand = null;
            _returnToTradeommand = null;
            _taxLotsSortingCommand = null;
            _taxLotsLoadedCommand = null;
            _mutualFundLoadAndFeeCommand = null;
            _loadedCommand = null;
            _openHelpCommand = null;
            _closeCommand = null;

            if (null != _taxLotsCommand)
            {
                _taxLotsCommand.Dispose();
                _taxLotsCommand = null;
            }

            _hardToBorrowCommand = null;

            // Requests that the view close, then clears the tradable account list through its
            // internal setter and the balances.
            NeedViewAction = ViewAction.Close;

            SetTradableAccountListInternal(null);

            Balances = null;
        }
    }
}
