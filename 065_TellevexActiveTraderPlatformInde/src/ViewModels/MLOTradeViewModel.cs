/*
 * Keeps the legs of a multi-leg option order consistent with each other and with the selected
 * strategy. When one leg's action, quantity, expiration or call/put changes, the Update...ForLegs
 * methods push matching values onto the other legs using per-strategy rules, and some of them then
 * recompute the snapshot net bid/ask or the profit/loss data. UpdateOptionLeg matches a leg's
 * expiration, strike and call/put against the loaded option chain and streams the matched
 * contract. UpdateOptionLegQuoteItem unhooks and drops the quote item of the contract being
 * replaced. The clear methods reset legs and the chain, and _ignoreMLONotifications is raised
 * around writes made to other legs on a leg's behalf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class MLOTradeViewModel : BaseQuoteViewModel, IMLOTradeViewModel
    {
        /// <summary>
        /// The helper returns an action code for every leg index, based on the strategy and this
        /// leg's index and code, so legActions needs an entry for every LegIndex in TradeLegs. Each
        /// other leg that has an action list gets the item with that code from its own
        /// TradeActions, or null when its list lacks the code.
        /// </summary>
        void UpdateActionForLegs(MLOTradeLeg currentLeg)
        {
            // Update cascading fields
            if (currentLeg.Action != null)
            {
                List<string> legActions = MLOTradeHelper.GetLegActionsForStrategy(CurrentStrategy, currentLeg.LegIndex, currentLeg.Action.Code);
                if (legActions != null)
                {
                    foreach (MLOTradeLeg leg in TradeLegs)
                    {
                        if (leg.LegIndex != currentLeg.LegIndex && leg.TradeActions != null)
                        {
                            // Legs that already carry the expected code are skipped, so only legs
                            // that differ are written.
                            if (leg.Action == null || leg.Action.Code != legActions[leg.LegIndex])
                                leg.Action = leg.TradeActions.Where(a => a.Code == legActions[leg.LegIndex]).FirstOrDefault();
                        }
                    }
                }

                //// refresh calculate BA
                if (CanCalculateNetBidAsk())
                {
                    // Runs only when an action is set; clearing an action never recalculates here.
                    CalculateSnapshotNetBidAsk();
                   
                }
            }
            else //Action is cleared
            {
                // Clear the action for all legs.

                if(CurrentStrategy != OptionStrategy.LeapsBuyerBuyWrite)
                {
                    // Under LeapsBuyerBuyWrite a cleared action stays on its own leg; under every
                    // other strategy all legs are cleared, including the current one.
                    foreach (MLOTradeLeg leg in TradeLegs)
                    {
                        leg.Action = null;
                    }
                }

            }
        }


        /// <summary>
        /// Rebuilds each leg's action choices for CurrentStrategy. Under Spread, CalendarSpreads or
        /// Combination, for example, leg 0 offers only "BOPEN"/"BCLOSE" and later legs only
        /// "SOPEN"/"SCLOSE". Strategies with no branch get the full _tradeActionItems list.
        /// </summary>
        void PopulateActionsByStrategy()
        {
            Trade.TradeActionItem tradeActionItem;
            foreach(MLOTradeLeg leg in TradeLegs)
            {
                // The selected action is saved before TradeActions is replaced and reassigned
                // unchanged at the end, even if the new list no longer contains its code.
                tradeActionItem = leg.Action;
                // Reset to true on each pass, so only BuyWrite legs after index 0 and
                // VerticalSpread legs end up locked.
                leg.CanChangeCallPut = true;

                
                if (CurrentStrategy == OptionStrategy.BuyWrite)
                {
                    if (leg.LegIndex == 0)
                    {
                        // Under BuyWrite, leg 0 draws "B"/"S" from Trade.AllActionList rather than
                        // from _tradeActionItems.
                        leg.TradeActions = Trade.AllActionList.Where(c => (c.Code == "B" || c.Code == "S")).ToList();                        
                    }
                    else
                    {
                        leg.TradeActions = _tradeActionItems.Where(c => (c.Code == "SOPEN" || c.Code == "BCLOSE")).ToList();
                        leg.CallPut = CallValue;
                        leg.CanChangeCallPut = false;
                    }
                }
                else if (CurrentStrategy == OptionStrategy.Spread || CurrentStrategy == OptionStrategy.CalendarSpreads || CurrentStrategy == OptionStrategy.Combination)
                {
                    if (leg.LegIndex == 0)
                    {
                        leg.TradeActions = _tradeActionItems.Where(c => (c.Code == "BOPEN" || c.Code == "BCLOSE")).ToList();
                    }
                    else
                    {
                        leg.TradeActions = _tradeActionItems.Where(c => (c.Code == "SOPEN" || c.Code == "SCLOSE")).ToList();
                    }
                }
                else if (CurrentStrategy == OptionStrategy.LeapsCombination)
                {
                    if (leg.LegIndex == 0)
                    {
                        leg.TradeActions = _tradeActionItems.Where(c => (c.Code == "BCLOSE" || c.Code == "SCLOSE")).ToList();
                    }
                    else
                    {
                        leg.TradeActions = _tradeActionItems.Where(c => (c.Code == "BOPEN" || c.Code == "SOPEN")).ToList();
                    }
                }
                else
                {
                    leg.TradeActions = _tradeActionItems;                    
                }

                // Verical spreads should have Call/Put Disabled, however the default should either be put/call
                if(CurrentStrategy == OptionStrategy.VerticalSpread)
                {
                    // This runs after the action branches, so VerticalSpread legs keep the full
                    // action list; leg 0 gets CallValue and every later leg gets PutValue.
                    leg.CallPut = leg.LegIndex == 0 ? CallValue : PutValue;
                    leg.CanChangeCallPut = false;
                }
                
                leg.Action = tradeActionItem;
            }
        }

        /// <summary>
        /// Scales every other leg's quantity by the strategy's ratio table, then refreshes pricing.
        /// </summary>
        void UpdateQuantityForLegs(MLOTradeLeg currentLeg)
        {
            if (!string.IsNullOrEmpty(currentLeg.Quantity.ToString()))
            {
                // Update cascading fields
                List<int> ratioList = MLOTradeHelper.GetQuantityRatioForStrategy(CurrentStrategy, CurrentContractType);
                if (ratioList != null)
                {
                    // Contexts are indexed by LegIndex, so each copied quantity is mirrored under
                    // "MLOQuantity" in that leg's context.
                    List<Context> legContexts = GetLegsContext();


                    foreach (MLOTradeLeg leg in TradeLegs)
                    {
                        if (leg != currentLeg)
                        {
                            // Integer division truncates. With ratios [1, 2], quantity 3 on leg 0
                            // gives leg 1 3*2/1 = 6, while quantity 3 on leg 1 gives leg 0 3*1/2 =
                            // 1. Quantity 1 on leg 1 gives 0, which the check below skips, so leg
                            // 0 keeps its old quantity.
                            int newQty = (currentLeg.Quantity * ratioList[leg.LegIndex]) / ratioList[currentLeg.LegIndex];
                            if (newQty > 0)
                            {
                                // Disable updates to property changed to prevent loop in updating leg quantities
                                _ignoreMLONotifications = true;
                                leg.Quantity = newQty;
                                legContexts[leg.LegIndex]["MLOQuantity"] = leg.Quantity;
                                _ignoreMLONotifications = false;
                            }
                        }
                    }
                }

                // && binds tighter than ||, so Spread needs only CanCalculateBuyRatioForSpread,
                // while LeapsBuyerBuyWrite also needs CanCalculateNetBidAsk.
                if (_currentStrategy.Equals(OptionStrategy.Spread) && CanCalculateBuyRatioForSpread() || _currentStrategy.Equals(OptionStrategy.LeapsBuyerBuyWrite) && CanCalculateBuyRatioForCustom() && CanCalculateNetBidAsk())
                {
                    CalculateSnapshotNetBidAsk();
                  
                }

                // Runs on every quantity change, whether or not a ratio table applied.
                GetProfitLossData();              
            }
        }

        /// <summary>
        /// Except under Spread, LeapsBuyerBuyWrite and LeapsCombination, every leg is given the
        /// current leg's expiration.
        /// </summary>
        void UpdateExpirationForLegs(MLOTradeLeg currentLeg)
        {
            if (CurrentStrategy != OptionStrategy.Spread && CurrentStrategy != OptionStrategy.LeapsBuyerBuyWrite && CurrentStrategy != OptionStrategy.LeapsCombination)
            {
                List<Context> legContexts = GetLegsContext();


                foreach (MLOTradeLeg leg in TradeLegs)
                {
                    if (leg.ExpirationDate != currentLeg.ExpirationDate)
                    {
                        leg.ExpirationDate = currentLeg.ExpirationDate; // The val changed event will fire from bindings
                        // A null expiration is stored in the context as DateTime.MinValue.
                        legContexts[leg.LegIndex]["MLOExpiration"] = leg.ExpirationDate.HasValue ? leg.ExpirationDate : DateTime.MinValue;
                    }
                }
            }
        }

        /// <summary>
        /// For strategies outside the five listed, every leg copies the current call/put. Straddle,
        /// VerticalSpread and LeapsBuyerBuyWrite change nothing here.
        /// </summary>
        void UpdateCallPutForLegs(MLOTradeLeg currentLeg)
        {
            if (!CurrentStrategy.Equals(OptionStrategy.CalendarSpreads)
                   && !CurrentStrategy.Equals(OptionStrategy.Combination)
                   && !CurrentStrategy.Equals(OptionStrategy.Straddle)
                   && !CurrentStrategy.Equals(OptionStrategy.VerticalSpread)
                   && !CurrentStrategy.Equals(OptionStrategy.LeapsBuyerBuyWrite)
                )
            {
                foreach (var leg in TradeLegs)
                        leg.CallPut = currentLeg.CallPut;
               
            }
            else
                if (CurrentStrategy.Equals(OptionStrategy.CalendarSpreads) || CurrentStrategy.Equals(OptionStrategy.Combination))
                {
                    if (!string.IsNullOrEmpty(currentLeg.CallPut))
                    {
                        // Only the first other leg is changed, and First throws unless TradeLegs
                        // holds another leg. CallValue becomes PutValue, and any other non-empty
                        // value becomes CallValue.
                        TradeLegs.First(l => l != currentLeg).CallPut = currentLeg.CallPut == CallValue ? PutValue : CallValue;

                    }
                    else
                    {
                        // An empty or null call/put is copied as is.
                        TradeLegs.First(l => l != currentLeg).CallPut = currentLeg.CallPut;
                    }
                }
        }

        /// <summary>
        /// First releases the quote item of any previously matched contract. It then needs an
        /// expiration other than default(DateTime), a strike and a call/put before it searches the
        /// chain.
        /// </summary>
        void UpdateOptionLeg(MLOTradeLeg currentLeg)
        {
            if (currentLeg.OptionLeg != null)
            {
                UpdateOptionLegQuoteItem(currentLeg.OptionLeg);
                currentLeg.OptionLeg = null;
            }
            if (currentLeg.ExpirationDate.HasValue && currentLeg.ExpirationDate != default(DateTime) &&
                !string.IsNullOrEmpty(currentLeg.Strike) &&
                currentLeg.CallPut != null)
            {
                // determine option root

                string[] strikeArray = Regex.Split(currentLeg.Strike.ToString(), " ");
                // The first space-separated token is the strike. A text such as "105 x 10" gives
                // strikeVal 105 and, from the third token, mini 10.
                double strikeVal = double.Parse(strikeArray[0]);
                int mini = 0;

                if (strikeArray.Length > 1)
                {
                    mini = int.Parse(strikeArray[2]);
                }

                string optionRoot = Symbol;
                if (IsIndex(optionRoot))
                {
                    // For index symbols the first character is dropped before the root is built.
                    optionRoot = Symbol.Remove(0, 1);
                }

                if (mini > 0)
                    optionRoot += mini;

                OptionLeg optionChainLeg;
                
                if (mini > 0)
                {
                       // ContractRoot is compared only when mini is set; otherwise the first chain
                       // entry that matches on expiration, strike and subtype wins, whatever its
                       // root.
                       optionChainLeg = _optionChain.Where( leg =>
                                                    leg.ExpirationDate == currentLeg.ExpirationDate &&
                                                    leg.Strike == strikeVal &&
                                                    leg.SubType == currentLeg.CallPut &&
                                                    leg.ContractRoot == optionRoot).FirstOrDefault();
                }
                else
                {
                       optionChainLeg = _optionChain.Where(leg =>
                                                    leg.ExpirationDate == currentLeg.ExpirationDate &&
                                                    leg.Strike == strikeVal &&
                                                    leg.SubType == currentLeg.CallPut).FirstOrDefault();
                }

                if (optionChainLeg != null)
                {
                    // On a match, the contract is streamed as a one-element list and the adjusted
                    // label change is raised before returning.
                    currentLeg.OptionLeg = optionChainLeg;
                    List<string> contracts = new List<string>();
                    contracts.Add(optionChainLeg.Contract);
                    StreamUnderlyingLeg(contracts);
                    base.RaisePropertyChanged(DisplayAdjustedOptionLabelChangedEventArgs);
                    return;
                }
                else
                {
                    UpdateOptionLegQuoteItem(currentLeg.OptionLeg);
                    currentLeg.OptionLeg = null;
                }
            }
            else
            {
                UpdateOptionLegQuoteItem(currentLeg.OptionLeg);
                currentLeg.OptionLeg = null;
            }
        }

        /// <summary>
        /// Finds the first quote item whose Symbol equals the leg's contract, unsubscribes
        /// OnQuoteItemPropertyChanged from it and removes it. It does nothing for a null or empty
        /// list, a null leg or a null contract.
        /// </summary>
        void UpdateOptionLegQuoteItem(OptionLeg currentOptionLegLeg)
        {
            if (_optionLegQuoteItems != null && _optionLegQuoteItems.Count > 0  && currentOptionLegLeg != null && currentOptionLegLeg.Contract != null)
            {
                QuoteItem item = _optionLegQuoteItems.Where(x => x.Symbol == currentOptionLegLeg.Contract).FirstOrDefault();

                if (item != null)
                {
                    item.PropertyChanged -= OnQuoteItemPropertyChanged;
                    _optionLegQuoteItems.Remove(item);
                }
            }
        }

        /// <summary>
        /// Full reset of every leg. CallPut is kept under BuyWrite and VerticalSpread, because
        /// PopulateActionsByStrategy fixes it for those strategies.
        /// </summary>
        void ClearLegInformation()
        {
            foreach(MLOTradeLeg leg in TradeLegs)
            {
                if (!CurrentStrategy.Equals(OptionStrategy.BuyWrite) && !CurrentStrategy.Equals(OptionStrategy.VerticalSpread))
                {
                    leg.CallPut = null;
                }

                leg.AvailableStrikes.Clear();
                leg.Action = null;
                // The validator is detached while Quantity is zeroed and then reinstalled, so the
                // zero is written with no validator attached.
                leg.ValidateQuantity = null;
                leg.Quantity = 0;
                leg.ValidateQuantity = new Func<MLOTradeLeg, bool>(ValidateLegQuantity);
                leg.ExpirationDate = null;

                // OptionLeg is nulled only when it has a quote, after OnOptionQuotePropertyChanged
                // is unhooked.
                if (leg.OptionLeg != null && leg.OptionLeg.OptionQuote != null)
                {
                    leg.OptionLeg.OptionQuote.PropertyChanged -= new PropertyChangedEventHandler(OnOptionQuotePropertyChanged);
                    leg.OptionLeg = null;
                }
            }
        }

        /// <summary>
        /// Like ClearLegInformation, but it keeps each leg's AvailableStrikes and ExpirationDate,
        /// and it drops OptionLeg even when it has no quote.
        /// </summary>
        void PartialClearLegInformation()
        {
            foreach(MLOTradeLeg leg in TradeLegs)
            {
                if ( !CurrentStrategy.Equals(OptionStrategy.BuyWrite) && !CurrentStrategy.Equals(OptionStrategy.VerticalSpread))
                {
                    leg.CallPut = null;
                }

                leg.Action = null;
                leg.ValidateQuantity = null;
                leg.Quantity = 0;
                leg.ValidateQuantity = new Func<MLOTradeLeg, bool>(ValidateLegQuantity);

                if (leg.OptionLeg != null)
                {
                    // The quote handler is detached only when a quote has been set on the leg.
                    if (leg.OptionLeg.OptionQuote != null)
                        leg.OptionLeg.OptionQuote.PropertyChanged -= new PropertyChangedEventHandler(OnOptionQuotePropertyChanged);
                    leg.OptionLeg = null;
                }
            }
        }


        /// <summary>
        /// Empties the chain, the strike-by-expiration map and the expiration list, then blanks
        /// each leg's strike list and strike text.
        /// </summary>
        void ClearOptionChain()
        {
            _optionChain.Clear();
            _strikesByExpDate.Clear();
            ExpirationDates.Clear();

            // clear the existing strike lists
            foreach (MLOTradeLeg leg in TradeLegs)
            {
                // The flag is raised per leg around the strike writes and lowered again before the
                // next leg.
                _ignoreMLONotifications = true;

                leg.AvailableStrikes.Clear();
                leg.Strike = string.Empty;

                _ignoreMLONotifications = false;
            }
        }        
    }
}
