/*
 * Applies a chosen directed-trade preset to the trade being edited, and supplies a few related
 * helpers for the directed trade view. OnPresetSelected clears the current trade and sets the
 * route and quantity. For a preset whose key code is "C" it then copies every configured field;
 * for any other preset it applies fixed defaults, picking price and action from the preset's label
 * (equity) or code (option). SetPrice turns a preset's price code and offset into a price string
 * from the equity or option quote. SetDefaultPresetLabels rewrites the labels of non-"C" presets,
 * and those labels are what the equity defaults later match against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class DirectedTradeViewModel : BaseQuoteViewModel, IDirectedTradeViewModel
    {
        /// <summary>
        /// Fills CurrentTrade from the preset. Most lookups go through the trade's full static
        /// lists and are applied only when the found item is also in the matching list's View, so a
        /// preset cannot select a value the current list does not offer.
        /// </summary>
        private void OnPresetSelected (PresetType preset)
        {
            // Nothing happens for a null preset or when the trade is not in Edit state, so an
            // order being reviewed or sent is never overwritten.
            if(preset != null && CurrentTrade.TradeState == Trade.TradeOperationType.Edit)
            {
                // Clearing first means any field this method does not set keeps the value Clear
                // leaves rather than one from an earlier preset.
                CurrentTrade.Clear(false);

                string route = null;
                // When the preset's route is BOOK_SORTBY_EXCHANGE, the actual route comes from the
                // quote's primary exchange, so one preset can route Nasdaq and NYSE listings
                // differently.
                if (preset.Route == BOOK_SORTBY_EXCHANGE)
                {
                    if ("NSDQ".Equals(Quote.PrimaryExchange) || "NASDAQ-NMS".Equals(Quote.PrimaryExchange))
                    {
                        route = preset.NasdaqRoute;
                    }
                    else if ("NYSE".Equals(Quote.PrimaryExchange) || "NYSE ARCA".Equals(Quote.PrimaryExchange))
                    {
                        route = preset.NyseRoute;
                    }
                    else
                    {
                        // Every other primary exchange, including a null one, takes the AmexReg
                        // route.
                        route = preset.AmexRegRoute;
                    }
                }
                else
                {
                    route = preset.Route;
                }

                // "None Selected" is treated like an empty route, leaving the route as Clear left
                // it.
                if (!string.IsNullOrEmpty(route) && !"None Selected".Equals(route))
                {
                    List<MarketplaceData> md = CurrentTrade.CurrentMarketplaceData;
                    // The route is matched by marketplace name. If no marketplace matches, this is
                    // null and the View check below decides whether anything is assigned.
                    var marketplace = md.FirstOrDefault(m => m.Marketplace.Equals(route));
                    if (CurrentTrade.RouteList.View.Contains(marketplace))
                    {
                        CurrentTrade.Route = marketplace;
                    }
                }

                // A zero quantity leaves the cleared quantity in place; any other value, null
                // included, is copied to the trade.
                if(preset.Quantity != 0 || preset.Quantity == null)
                {
                    CurrentTrade.Quantity = preset.Quantity;
                }

                // Code "C" marks a fully configured preset; every other code takes the defaults
                // branch further down.
                if (preset.PresetKey.Code == "C")
                {
                    if (!string.IsNullOrEmpty(preset.Action) && !"None Selected".Equals(preset.Action))
                    {
                        var actions = Trade.AllActionList;
                        // Actions are matched by Code, while order types and TIFs are matched by
                        // Description and conditions by the text of their Abbreviation.
                        var action = actions.FirstOrDefault(action1 => action1.Code.Equals(preset.Action));
                        if (CurrentTrade.ActionList.View.Contains(action))
                        {
                            CurrentTrade.TradeAction = action;
                        }
                    }

                    if (!string.IsNullOrEmpty(preset.OrderType) && !"None Selected".Equals(preset.OrderType))
                    {
                        var orderTypes = Trade.AllOrderTypeList;
                        var orderType = orderTypes.FirstOrDefault(orderType1 => orderType1.Description.Equals(preset.OrderType));
                        if (CurrentTrade.OrderTypeList.View.Contains(orderType))
                        {
                            CurrentTrade.OrderType = orderType;

                            // The branches test the preset's order-type text, not
                            // CurrentTrade.OrderType, and run only after that order type was
                            // accepted above.
                            if("Limit".Equals(preset.OrderType) || "Stop".Equals(preset.OrderType))
                            {
                                CurrentTrade.LimitStopPrice = SetPrice(preset.LimitPriceType, preset.LimitPrice);

                                //If Display Qty Dropdown is avilable and preset display value is configured, set Display Qty to preset value...
                                if(CurrentTrade.ShowDisplayQuantityDropDown)
                                    CurrentTrade.DisplayQuantity = Trade.AllDisplayQuantityList.FirstOrDefault(display => display == preset.Display);
                            }
                            else if("Stop Limit".Equals(preset.OrderType))
                            {
                                // Stop Limit is the only case that fills both prices, each with
                                // its own price code.
                                CurrentTrade.LimitStopPrice = SetPrice(preset.LimitPriceType, preset.LimitPrice);
                                CurrentTrade.StopPrice = SetPrice(preset.StopLimitPriceType, preset.StopPrice);
                            }
                            else if(CurrentTrade.IsDirectedEquity && "Discretionary".Equals(preset.OrderType))
                            {
                                // The discretionary and reserve branches require a directed
                                // equity; for a directed option these descriptions fall through
                                // and no price is set.
                                CurrentTrade.LimitStopPrice = SetPrice(preset.LimitPriceType, preset.LimitPrice);
                                CurrentTrade.DiscretionaryAmount = preset.DiscretionaryAmount;
                            }
                            else if(CurrentTrade.IsDirectedEquity && "Discretionary Reserve".Equals(preset.OrderType))
                            {
                                CurrentTrade.LimitStopPrice = SetPrice(preset.LimitPriceType, preset.LimitPrice);
                                CurrentTrade.DiscretionaryAmount = preset.DiscretionaryAmount;
                                // Display quantity here is assigned without a View check, so it
                                // becomes null when no list entry equals preset.Display.
                                CurrentTrade.DisplayQuantity = Trade.AllDisplayQuantityList.FirstOrDefault(display => display == preset.Display);
                            }
                            else if(CurrentTrade.IsDirectedEquity && "Reserve".Equals(preset.OrderType))
                            {
                                CurrentTrade.LimitStopPrice = SetPrice(preset.LimitPriceType, preset.LimitPrice);
                                CurrentTrade.DisplayQuantity = Trade.AllDisplayQuantityList.FirstOrDefault(display => display == preset.Display);
                            }
                            else if(preset.OrderType.Contains("Trailing"))
                            {
                                // Contains matches any description with "Trailing". It is tested
                                // last, so the exact matches above take priority.
                                CurrentTrade.Amount = preset.Amount;
                                CurrentTrade.BasedOn = Trade.AllBasedOnList.FirstOrDefault(basedOn => basedOn.Code == preset.BasedOn);
                            }
                        }
                    }

                    // Time in force is applied independently of the order-type outcome, so it is
                    // still set when the order type was rejected.
                    if (!string.IsNullOrEmpty(preset.TimeInForce) && !"None Selected".Equals(preset.TimeInForce))
                    {
                        var tifs = Trade.AllTIFList;
                        var tif = tifs.FirstOrDefault(tif1 => tif1.Description.Equals(preset.TimeInForce));
                        if (CurrentTrade.TIFList.View.Contains(tif))
                        {
                            CurrentTrade.TIF = tif;
                        }
                    }

                    if (!string.IsNullOrEmpty(preset.Condition) && !"None Selected".Equals(preset.Condition))
                    {
                        var conditions = Trade.AllConditionList;
                        var condition = conditions.FirstOrDefault(cond => cond.Abbreviation.ToString() == preset.Condition);
                        if (CurrentTrade.ConditionList.View.Contains(condition))
                        {
                            CurrentTrade.Condition = condition;
                        }
                    }

                    // "NoneSelected" without the space is also rejected here. The trade type is
                    // assigned without a View check and becomes null when no code matches.
                    if (!string.IsNullOrEmpty(preset.TradeType) && !"None Selected".Equals(preset.TradeType) && !"NoneSelected".Equals(preset.TradeType))
                    {
                        CurrentTrade.TradeType = Trade.AllTradeTypeList.FirstOrDefault(type => type.Code.Equals(preset.TradeType));
                    }

                    if (CurrentTrade.IsPeggedEnabled)
                    {
                        // Pegged is copied only while the trade reports pegging as enabled;
                        // otherwise the cleared value stays.
                        CurrentTrade.Pegged = preset.IsPeg;
                    }
                }
                else
                {
                    // Defaults for non-"C" presets: a Limit order when offered, with the display
                    // quantity set to "All" if that dropdown is shown.
                    var orderType = Trade.AllOrderTypeList.FirstOrDefault(orderType1 => orderType1.Key.Equals(Trade.OrderTypes.Limit));
                    if (CurrentTrade.OrderTypeList.View.Contains(orderType))
                    {
                        CurrentTrade.OrderType = orderType;
                        if (CurrentTrade.OrderType.Key == Trade.OrderTypes.Limit && CurrentTrade.ShowDisplayQuantityDropDown)
                            CurrentTrade.DisplayQuantity = Trade.AllDisplayQuantityList.FirstOrDefault(display => display.Equals("All"));
                    }

                    // The action stays null when no label or code matches, and the View check
                    // before assigning it then decides whether TradeAction changes.
                    Trade.TradeActionItem action = null;

                    if(CurrentTrade.IsDirectedEquity)
                    {
                        // For equities the label drives both the limit price and the action. If it
                        // contains neither BID nor ASK, the limit price stays as Clear left it.
                        if (preset.PresetKey.Label.Contains("BID"))
                        {
                            CurrentTrade.LimitStopPrice = Quote.BidPrice.ToString();
                        }
                        else if (preset.PresetKey.Label.Contains("ASK"))
                        {
                            CurrentTrade.LimitStopPrice = Quote.AskPrice.ToString();
                        }

                        // The tests run in order, so BTC wins over SELL, and a label containing
                        // both SELL and SS resolves to Sell.
                        if (preset.PresetKey.Label.Contains("BUY"))
                        {
                            action = Trade.AllActionList.FirstOrDefault(action1 => action1.Key.Equals(Trade.Actions.Buy));
                        }
                        else if (preset.PresetKey.Label.Contains("BTC"))
                        {
                            action = Trade.AllActionList.FirstOrDefault(action1 => action1.Key.Equals(Trade.Actions.BuyToCover));
                        }
                        else if (preset.PresetKey.Label.Contains("SELL"))
                        {
                            action = Trade.AllActionList.FirstOrDefault(action1 => action1.Key.Equals(Trade.Actions.Sell));
                        }
                        else if (preset.PresetKey.Label.Contains("SS"))
                        {
                            action = Trade.AllActionList.FirstOrDefault(action1 => action1.Key.Equals(Trade.Actions.SellShort));
                        }
                    }
                    else if(CurrentTrade.IsDirectedOption)
                    {
                        // Option prices come only from OptionQuote; while it is null the limit
                        // price is left untouched but the action is still chosen.
                        if(OptionQuote != null)
                        {
                            if (preset.PresetKey.Label.Contains("BID"))
                            {
                                CurrentTrade.LimitStopPrice = OptionQuote.BidPrice.ToString();
                            }
                            else if (preset.PresetKey.Label.Contains("ASK"))
                            {
                                CurrentTrade.LimitStopPrice = OptionQuote.AskPrice.ToString();
                            }
                        }

                        // Options match on the preset code rather than the label, so
                        // SetDefaultPresetLabels does not affect these choices.
                        if (preset.PresetKey.Code.Contains("BTO"))
                        {
                            action = Trade.AllActionList.FirstOrDefault(action1 => action1.Key.Equals(Trade.Actions.BuyToOpen));
                        }
                        else if (preset.PresetKey.Code.Contains("BTC"))
                        {
                            action = Trade.AllActionList.FirstOrDefault(action1 => action1.Key.Equals(Trade.Actions.BuyToClose));
                        }
                        else if (preset.PresetKey.Code.Contains("STO"))
                        {
                            action = Trade.AllActionList.FirstOrDefault(action1 => action1.Key.Equals(Trade.Actions.SellToOpen));
                        }
                        else if (preset.PresetKey.Code.Contains("STC"))
                        {
                            action = Trade.AllActionList.FirstOrDefault(action1 => action1.Key.Equals(Trade.Actions.SellToClose));
                        }
                    }

                    if (CurrentTrade.ActionList.View.Contains(action))
                    {
                        CurrentTrade.TradeAction = action;
                    }

                    // Day Plus is preferred and Day is the fallback; if neither is in the TIF list
                    // the TIF is not changed.
                    var tif = Trade.AllTIFList.FirstOrDefault(tif1 => tif1.Key.Equals(Trade.TIFs.DayPlus));
                    if (CurrentTrade.TIFList.View.Contains(tif))
                    {
                        CurrentTrade.TIF = tif;
                    }
                    else
                    {
                        //Fall back to Day
                        tif = Trade.AllTIFList.FirstOrDefault(tif1 => tif1.Key.Equals(Trade.TIFs.Day));
                        if (CurrentTrade.TIFList.View.Contains(tif))
                        {
                            CurrentTrade.TIF = tif;
                        }
                    }

                    // The defaults always ask for the None condition, again only when the
                    // condition list offers it.
                    var condition = Trade.AllConditionList.FirstOrDefault(cond => cond.Key.Equals(Trade.Conditions.None));
                    if (CurrentTrade.ConditionList.View.Contains(condition))
                    {
                        CurrentTrade.Condition = condition;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a price string built from the bid or ask of the relevant quote plus or minus the
        /// preset offset. Unknown codes return "0".
        /// </summary>
        private string SetPrice(string priceCode, string strPrice)
        {
            // Any trade that is not a directed equity prices from OptionQuote.
            Quote quote = CurrentTrade.IsDirectedEquity ? Quote : OptionQuote;

            // Without a quote to price from, the result is "0", as for an unknown price code.
            if (quote == null)
            {
                return "0";
            }

            double price;
            // A missing or unparsable offset leaves price at 0, so for example "AB" then returns
            // the bid unchanged.
            Double.TryParse(strPrice, out price);

            // With bid 20 and offset "1.5", "AB" yields 21.5 and "BB" yields 18.5.
            if ("AB".Equals(priceCode))
            {
                double newPrice = quote.BidPrice + price;
                return newPrice.ToString();
            }
            else if ("BB".Equals(priceCode))
            {
                // The subtraction is floored at zero: bid 0.10 with offset 0.25 gives max(-0.15,
                // 0) = 0.
                double newPrice = Math.Max(quote.BidPrice - price , 0);
                return newPrice.ToString();
            }
            else if ("ATB".Equals(priceCode))
            {
                // The "at" codes ignore the offset completely.
                double newPrice = quote.BidPrice;
                return newPrice.ToString();
            }
            else if ("AA".Equals(priceCode))
            {
                double newPrice = quote.AskPrice + price;
                return newPrice.ToString();
            }
            else if ("BA".Equals(priceCode))
            {
                double newPrice = Math.Max(quote.AskPrice - price, 0);
                return newPrice.ToString();
            }
            else if ("ATA".Equals(priceCode))
            {
                return quote.AskPrice.ToString();
            }

            // Reached for any code not listed above, including null.
            return "0";
        }

        /// <summary>
        /// Replaces the label of each preset with the short or long label for its code, according
        /// to the sell-short toggle. The equity defaults in OnPresetSelected read these labels to
        /// pick price and action.
        /// </summary>
        private void SetDefaultPresetLabels()
        {
            if (DTPreferences.DirectedTradePresetList != null && DTPreferences.DirectedTradePresetList.Count > 0)
            {
                foreach (PresetType preset in DTPreferences.DirectedTradePresetList)
                {
                    String presetCode = preset.PresetKey.Code;
                    // Presets with a blank code, and the "C" preset, keep their existing labels.
                    if(!String.IsNullOrWhiteSpace(presetCode) && "C" != presetCode)
                    {
                        preset.PresetKey.Label = DTPreferences.IsSellShortToggle ? PresetType.GetShortPresetLabelFromPresetCode(presetCode) : PresetType.GetLongPresetLabelFromPresetCode(presetCode);
                    }
                }
            }
        }

        /// <summary>
        /// The view follows the global symbol only while its trade is in Edit state, so switching
        /// symbols elsewhere does not change an order that is no longer being edited.
        /// </summary>
        protected override void GlobalSymbolChanged()
        {
            var trade = CurrentTrade;
            if (trade.TradeState == Trade.TradeOperationType.Edit)
            {
                Symbol = GlobalContext.Symbol;
            }
        }

        public string SharesColumnLabel
        {
            // Options are quantified in contracts, so the column header switches with the trade
            // type.
            get { return CurrentTrade.IsDirectedOption ? "Contracts" : "Shares"; }
        }

        public string MarketColumnLabel
        {
            get { return CurrentTrade.IsDirectedOption ? "Exchange" : "Market"; }
        }
    }
}
