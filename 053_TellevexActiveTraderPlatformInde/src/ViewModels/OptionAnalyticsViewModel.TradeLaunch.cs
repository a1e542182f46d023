/*
 * Handles two actions on the option position grid: deleting simulated or hypothetical positions,
 * and launching trades from Bid/Ask clicks. DeleteSimPositions removes the selected top-level rows
 * from the grid and from the stored simulated-position preferences, which are keyed by account and
 * symbol. It then rebuilds the flattened list, the chart and P&L state, and the summary.
 * LaunchTrade resets the shared ContextViewModel context and, by strategy shape, routes to
 * OpenMLOTrade for multi-leg orders or OpenDefaultTrade for a single leg. Simulated positions are
 * blocked until the account has option agreement. OpenDefaultTrade fills the context with symbol,
 * limit price, action, quantity and option details, then executes the default trade tool command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;

using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        #region Methods
        /// <summary>
        /// Delete SIM and Hypothetical positions based on selection.
        /// </summary>
        private void DeleteSimPositions()
        {
            // The ToList snapshot is needed because SelectedOptionPositions is changed inside the
            // loop. Leg rows are skipped here because they are removed together with their parent
            // strategy.
            foreach (var itemData in SelectedOptionPositions.Where(pos => !pos.IsLegData).ToList())
            {
                var strategyPositionToRemove = itemData as StrategyPositionItemData;
                OptionPositions.Remove(strategyPositionToRemove);
                if (itemData.IsStrategy)
                {
                    // Deselects the strategy's legs so they do not stay selected after their
                    // parent row is gone.
                    foreach (StrategyLegPositionItemData itemDataLeg in itemData.StrategyLegs)
                    {
                        if (SelectedOptionPositions.Contains(itemDataLeg))
                        {
                            SelectedOptionPositions.Remove(itemDataLeg);
                        }
                    }
                }
                SelectedOptionPositions.Remove(itemData);

                List<List<Context>> simPositionsFromPreferences;
                // Preferences are keyed by account number and symbol, so account "A1" with symbol
                // "XYZ" gives the key "A1|XYZ".
                string key = string.Format("{0}|{1}", SelectedAccount.Number, SelectionSymbol);
                if (PLCalcPreferences.SimulatedPositionsPreferences.TryGetValue(key, out simPositionsFromPreferences))
                {
                    // Each stored position is a list of contexts whose first entry carries the ID.
                    // Entries are matched on the string form of the ID, and the change is then
                    // persisted through UpdatePreference.
                    simPositionsFromPreferences.RemoveAll(position => position[0]["ID"].ToString().Equals(strategyPositionToRemove.ID.ToString()));
                    PLCalcPreferences.UpdatePreference(PreferenceType.OptionsPLCalculator);
                }
            }
            // When only the summary row is left there are no real positions, so the summary is
            // removed and the no-positions message is shown for the symbol.
            if (OptionPositions.Count == 1 && OptionPositions[0].IsSummaryData)
            {
                RemoveSummaryItem();
                PositionsErrorMessage = string.Format(NoPositionsErrorMessage, SelectionSymbol);
            }
            PopulatePositionsFlattenedList(OptionPositions.ToList());
            // With nothing selected, the chart and P&L are cleared. Otherwise the price-target
            // flag is reset before the P&L is recomputed for the remaining selection.
            if (SelectedOptionPositions.Count == 0)
            {
                OptionChart = null;
                ProfitLossItems.Clear();
                IsProfitLossAvailable = false;
            }
            else
            {
                _arePriceTargetsChanged = false;
                ProcessSelectedOptionPositions();
            }
            // Summary figures are recalculated last, after every removal and rebuild above.
            OAPositionsHelper.CalculateSummaryData(OptionPositions);
        }

        /// <summary>
        /// Called when Bid/Ask clicked, gets the appropriate legs for each position
        /// and launches a trade for each leg as appropriate based on position and action
        /// </summary>
        /// <param name="item">The position Item</param>
        /// <param name="isBid">Bid/Ask action</param>
        private void LaunchTrade(BaseOptionPositionItemData item, bool isBid)
        {
            // Clears the context first so values from an earlier trade launch do not carry into
            // this one.
            ContextViewModel.ClearContext();
            ContextViewModel.BaseContext["ContractName"] = LocalContext[0]["ContractName"];
            ContextViewModel.BaseContext["TabName"] = SelectedTab.ToString();

            if (item != null)
            {
                var positionItemData = item as StrategyPositionItemData;
                if (positionItemData != null)
                {
                    var strategyPositionItemData = positionItemData;
                    // Trading a simulated position requires option agreement. Without it, the
                    // agreement view opens and no trade is launched.
                    if (strategyPositionItemData.IsSimulatedPosition 
                        && !SelectedAccount.Indicators.IsOptionAgree)
                    {
                        ContextViewModel.OpenOptionAgreementView();
                        return;
                    }
                }
                var strategyPosition = item as StrategyPositionItemData;
                if (strategyPosition != null)
                {
                    StrategyPositionItemData strategyItemData = strategyPosition;
                    OptionStrategy strategyType = ProfitLossHelper.GetMLOStrategy(strategyItemData.StrategyName);
                    //Expandable Multi leg Items for Covered Call/Covered Put.
                    if (strategyItemData.IsStrategy && strategyItemData.IsExpandable)
                    {
                        // Covered calls and puts, and expandable strategies made only of option
                        // legs, are sent as one multi-leg order.
                        if (OptionStrategy.CALLCOVERED == strategyType || OptionStrategy.PUTCOVERED == strategyType
                            || strategyItemData.StrategyLegs.All(legItem => legItem.IsOption))
                        {
                            bool isAdd = false;
                            if (OptionStrategy.CALLCOVERED == strategyType || OptionStrategy.PUTCOVERED == strategyType)
                            {
                                // For covered strategies, a real position adds on Bid and not on
                                // Ask, while a simulated position never adds.
                                isAdd = strategyItemData.IsSimulatedPosition ? false : isBid;
                            }
                            else
                            {
                                // isAdd is true only for a real position when the click matches
                                // its direction: long with Bid, or short with Ask. For example,
                                // Bid on a long spread gives true, and Ask on the same spread
                                // gives false.
                                bool isLongPosition = OAPositionsHelper.IsLong(strategyItemData.StrategyLegs.ToList());
                                isAdd = !strategyItemData.IsSimulatedPosition &&
                                        ((isLongPosition && isBid) || (!isLongPosition && !isBid));
                            }
                            OpenMLOTrade(strategyItemData.StrategyLegs.ToList(), isAdd, strategyItemData.IsSimulatedPosition, strategyType, false);
                            return;
                        }
                    }
                    // A non-expandable strategy is traded through its first leg only.
                    if (strategyItemData.IsStrategy && !strategyItemData.IsExpandable)//Simple Strategy or leg item.
                    {
                        var leg = strategyItemData.StrategyLegs[0];
                        OpenDefaultTrade(leg.Leg, leg.QuoteData, isBid);
                    }
                    else if (strategyItemData.IsStrategy && strategyItemData.StrategyLegs.Any(legItem => !legItem.IsOption))//Situation with 1 stock leg and 1 option.
                    {
                        // Prefers the option leg of a mixed stock-and-option strategy and falls
                        // back to the first leg if none is an option.
                        var leg = strategyItemData.StrategyLegs.Where(legObj => legObj.IsOption).FirstOrDefault();
                        if (leg == null)
                        {
                            leg = strategyItemData.StrategyLegs[0];
                        }
                        OpenDefaultTrade(leg.Leg, leg.QuoteData, isBid);
                    }
                    else
                    {
                        // Remaining rows trade the unpaired leg, priced from this view's QuoteItem
                        // rather than from a leg quote.
                        OpenDefaultTrade(strategyItemData.UnpairedLeg, QuoteItem, isBid);
                    }
                }
                else
                {
                    // Leg rows are traded individually and are subject to the same
                    // option-agreement check as simulated strategies.
                    var legItem = item as StrategyLegPositionItemData;
                    if (legItem != null)
                    {
                        var strategyItemData = legItem;
                        if (strategyItemData.Leg.IsSimulated && !SelectedAccount.Indicators.IsOptionAgree)
                        {
                            ContextViewModel.OpenOptionAgreementView();
                            return;
                        }
                        OpenDefaultTrade(strategyItemData.Leg, strategyItemData.QuoteData, isBid);
                    }
                }                
            }
        }

        /// <summary>
        /// Default trade - populate the context with the position to trade and open the default trade tool.
        /// </summary>
        /// <param name="leg">Leg object pertaining to position to be traded.</param>
        /// <param name="legQuoteItem">Quote object depicting Quote details for the leg.</param>
        /// <param name="isBid">Bid/Ask action.</param>
        private void OpenDefaultTrade(StrategyLeg leg, QuoteItem legQuoteItem, bool isBid)
        {
            // Does nothing if the leg, its quote item or the quote is missing, so no trade tool
            // opens.
            if (leg != null && legQuoteItem != null && legQuoteItem.Quote != null)
            {
                var legQuote = legQuoteItem.Quote;
                ContextViewModel.BaseContext.Symbol = leg.Symbol;
                ContextViewModel.BaseContext["SecurityType"] = legQuote.Security.Type;
                ContextViewModel.BaseContext.OrderType = "Limit";
                // A Bid click uses the bid price as the limit, and an Ask click uses the ask
                // price.
                ContextViewModel.BaseContext["LimitPrice"] = isBid ? legQuote.BidPrice : legQuote.AskPrice;

                // Simulated legs always open new positions: on Bid, equity sells short and options
                // sell to open; on Ask, they buy. The quantity is sent unsigned, so a leg quantity
                // of -3 becomes 3.
                if (leg.IsSimulated)
                {
                    if (leg.IsEquityLeg)
                    {
                        ContextViewModel.BaseContext["ContextAction"] = isBid
                                                                ? "Sell Short"
                                                                : "Buy";
                    }
                    else
                    {
                        ContextViewModel.BaseContext["ContextAction"] = isBid
                                            ? "Sell to Open"
                                            : "Buy to Open";
                    }
                    ContextViewModel.BaseContext.OrderQuantity = Math.Abs(leg.Quantity);
                }
                else
                {
                    // Real positions hand action and quantity to SetTradeActionsAndQuantity,
                    // passing the security code, side, signed quantity and account type.
                    ContextViewModel.SetTradeActionsAndQuantity(legQuote.Security.SCCode, isBid, leg.Quantity, leg.AccountType);
                }
              
                if (!leg.IsEquityLeg)
                {
                    ContextViewModel.BaseContext["MLOStrike"] = leg.Strike;
                    ContextViewModel.BaseContext["MLOExpiration"] = leg.ExpirationDate;
                    // Normalizes the indicator so that values starting with "C" become "C" and all
                    // others become "P". For example, "Call" gives "C" and "Put" gives "P".
                    ContextViewModel.BaseContext["CallPut"] = leg.CallPutIndicator.StartsWith("C") ? "C" : "P";
                }

                // Falls back to an empty account number when no account is selected.
                ContextViewModel.BaseContext.AccountNumber = SelectedAccount != null ? SelectedAccount.Number : string.Empty;
                ContextViewModel.OpenDefaultTradeTool.Execute("Trade");
            }
        }
        #endregion
    }
}
