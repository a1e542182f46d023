/*
 * Handles the option analytics page's trade-launch, help and selection commands, and the simulated
 * positions shown in the profit and loss grid. Simulated positions make a round trip through
 * preferences. GetSimulatedPositionsPreferences asks for the options calculator preference, and
 * OnPreferenceComplete hands the stored entries to PopulateSimulatedPositionsFromPreferences,
 * which rebuilds them through AddSimulatedPositionsInPLGrid or AddOptionPosition. Newly added
 * simulated positions are written back by UpdateSimulatedPositionsPreferences in the same layout
 * the loader reads, keyed by account number and symbol. SelectPositions and UnselectPositions keep
 * each item's IsSelected flag in step with SelectedOptionPositions, which the trade commands read.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.CommonUI.PAL;

    /// <summary>
    /// ViewModel for the Options Analytics Page
    /// </summary>
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel {
        /// <summary>
        /// Gets the underlying ask bid command.
        /// </summary>
        /// <value>The underlying ask bid command.</value>
        public ICommand UnderlyingAskBidCommand { get { return _underlyingAskBidCommand ?? (_underlyingAskBidCommand = new RelayCommand<bool>(delegate(bool isBid) { if (isBid) { this.ContextViewModel.ClearContext(); this.LaunchTradeFromBidCommand.Execute(null); } else { this.ContextViewModel.ClearContext(); this.LaunchTradeFromAskCommand.Execute(null); } })); } }

        /// <summary>
        /// Gets the launch trade from ask command.
        /// </summary>
        /// <value>The launch trade from ask command.</value>
        public override ICommand LaunchTradeFromAskCommand { get { return _launchTradeFromAskCommand ?? (_launchTradeFromAskCommand = new RelayCommand<BaseOptionPositionItemData>(delegate(BaseOptionPositionItemData item) { this.LaunchTrade(item, false); })); } }

        /// <summary>
        /// Gets the close strategy command.
        /// </summary>
        /// <value>The close strategy command.</value>
        public ICommand CloseStrategyCommand { get {
                // Runs only when the selected position is an expandable strategy; otherwise the
                // command does nothing. It differs from TradeStrategyCommand's first branch only
                // in the true passed as the second argument to OpenMLOTrade.
                return _closeStrategyCommand ?? (_closeStrategyCommand = new RelayCommand<object>(delegate(object args) {
                    if (SelectedPosition != null && SelectedPosition.IsStrategy && SelectedPosition.IsExpandable) {
                        OptionStrategy strategy = ProfitLossHelper.GetMLOStrategy(SelectedPosition.StrategyName);
                        this.OpenMLOTrade(SelectedPosition.StrategyLegs.ToList(), true, SelectedPosition.IsSimulatedPosition, strategy);

                        // Convert.ToBoolean on a null argument yields false, so the analytics call
                        // is made only when the caller passes true or a value that converts to
                        // true.
                        if (Convert.ToBoolean(args))
                        SetOmniture(this.SelectedTab.ToString(), "MLOTradeManagerView", OmnitureSource.OptionsAnalyticsPage_ou_MLOTradeManagerView_tr_BWrt_linkPage, OmnitureEvent.event18);
                    }
                }));
            }
        }

        /// <summary>
        /// Gets the trade strategy command.
        /// </summary>
        /// <value>The trade strategy command.</value>
        public ICommand TradeStrategyCommand {
            get
            {
                // Takes one of two paths. An expandable strategy row is traded as its own
                // strategy. Otherwise the current selection is assembled into a back ratio spread
                // of up to four legs.
                return _tradeStrategyCommand ??
                       (_tradeStrategyCommand = new RelayCommand<object>(delegate(object args)
                       {
                           if (SelectedPosition != null && SelectedPosition.IsStrategy && SelectedPosition.IsExpandable)
                           {
                               OptionStrategy strategy = ProfitLossHelper.GetMLOStrategy(SelectedPosition.StrategyName);
                               OpenMLOTrade(SelectedPosition.StrategyLegs.ToList(), false, SelectedPosition.IsSimulatedPosition, strategy);
                               if (Convert.ToBoolean(args))
                                   SetOmniture(this.SelectedTab.ToString(), "MLOTradeManagerView", OmnitureSource.OptionsAnalyticsPage_ou_MLOTradeManagerView_tr_BWrt_linkPage, OmnitureEvent.event18);
                           }
                               //To Support launching a Back Ratio Spread strategy with up to 4 legs
                           else
                           {
                               // Collects legs from the current selection. Leg rows are added as
                               // they are. Non-leg rows add their first leg only when IsSLO is
                               // set, and every other non-leg row is skipped.
                               List<StrategyLegPositionItemData> tradeItems = new List<StrategyLegPositionItemData>();
                               foreach (BaseOptionPositionItemData item in SelectedOptionPositions)
                               {
                                   if (!item.IsLegData)
                                   {
                                       if (item.IsSLO)
                                       {
                                           tradeItems.Add(item.StrategyLegs[0]);
                                       }
                                   }
                                   else
                                   {
                                       tradeItems.Add(item as StrategyLegPositionItemData);
                                   }
                               }

                               // Accepts between one and four legs; with zero or five or more,
                               // nothing is opened and no message is shown. The simulated flag of
                               // the whole trade is taken from the first leg only.
                               if ((tradeItems.Count > 0) && (tradeItems.Count <= 4))
                               {
                                   OpenMLOTrade(tradeItems, false, tradeItems[0].Leg.IsSimulated, OptionStrategy.BackRatioSpread, true);

                                   if (Convert.ToBoolean(args))
                                       SetOmniture(this.SelectedTab.ToString(), "MLOTradeManagerView", OmnitureSource.OptionsAnalyticsPage_ou_MLOTradeManagerView_tr_BWrt_linkPage, OmnitureEvent.event18);
                               }
                           }
                       }));
            }
        }

        /// <summary>
        /// Gets the positions selection complete command.
        /// </summary>
        /// <value>The positions selection complete command.</value>
        public ICommand PositionsSelectionCompleteCommand { 
            get {
                // Clears the price-target change flag and the persisted targets before
                // reprocessing. The recalculation for the new selection therefore starts without
                // targets carried over from the previous selection.
                return _positionsSelectionCompleteCommand ?? (_positionsSelectionCompleteCommand = new RelayCommand<object>(delegate(object obj) {
                    _arePriceTargetsChanged = false;
                    _persistedPriceTargets = null;
                    this.ProcessSelectedOptionPositions();
                }));
            }
        }

        /// <summary>
        /// Gets the open help command.
        /// </summary>
        /// <value>The open help command.</value>
        public ICommand OpenHelpCommand {
            get {
                // The string parameter is ignored; the help key comes solely from SelectedTab. Any
                // tab not listed falls to the default case and opens nothing.
                return _openHelpCommand ?? (_openHelpCommand = new RelayCommand<string>(delegate {
                    switch (this.SelectedTab) {
                        case OptionAnalyticsTab.OptionStatistics:
                            this.ContextViewModel.LaunchBrowserCommand.Execute("HelpOptionStatistics");
                            break;
                        case OptionAnalyticsTab.TodaysBiggestTrades:
                            this.ContextViewModel.LaunchBrowserCommand.Execute("HelpTodayBiggestTrades");
                            break;
                        case OptionAnalyticsTab.ProbabilityCalculator:
                            this.ContextViewModel.LaunchBrowserCommand.Execute("HelpProbabilityCalculator");
                            break;
                        case OptionAnalyticsTab.ProfitLossCalculator:
                            this.ContextViewModel.LaunchBrowserCommand.Execute("HelpProfitLossCalculator");
                            break;
                        default:
                            break;
                    }
                }));
            }
        }

        /// <summary>
        /// Adds simulated position contracts in P&amp;L grid
        /// </summary>
        private void AddSimulatedPositionsInPLGrid(ObservableCollection<StrategyLegPositionItemData> plSimulatedContracts,
            ProfitLossHelper.StrategyItem selectedStrategy, bool needToUpdatePreference = true, bool needToSelectPositions = true) {
            // Adds simulated contracts to the grid. Unpaired and stock selections become one
            // single-leg strategy per contract, and any other strategy puts all contracts into one
            // multi-leg strategy. The optional flags let the preference loader skip saving and
            // selecting.
            bool positionSelected = false;

            List<StrategyPositionItemData> strategyItems = new List<StrategyPositionItemData>();
            bool errorInAdding = false;
            // Unpaired or stock: each contract is wrapped in its own Strategy and added
            // separately.
            if (selectedStrategy.Key == ProfitLossHelper.StrategyType.Unpaired ||
              selectedStrategy.Key == ProfitLossHelper.StrategyType.Stock) {
                foreach (StrategyLegPositionItemData item in plSimulatedContracts) {
                    Strategy strategyItem = new Strategy();
                    strategyItem.Name = selectedStrategy.Description;

                    // Sell actions are stored as negative quantities; for example, a quantity of 5
                    // with "Sell to Open" becomes -5. The leg object passed in is changed in
                    // place.
                    if (!String.IsNullOrWhiteSpace(item.Leg.SelectedAction) &&
                      (item.Leg.SelectedAction == "Sell to Open" || item.Leg.SelectedAction == "Sell Short"))
                        item.Leg.Quantity = item.Leg.Quantity * -1;

                    item.Leg.IsSimulated = true;
                    strategyItem.Legs.Add(item.Leg);

                    List<Strategy> strategy = new List<Strategy>();
                    strategy.Add(strategyItem);
                    // The single-element strategy list is turned into grid items flagged as
                    // simulated by the true argument.
                    List<StrategyPositionItemData> soloItem = CreateOptionPositionItems(strategy, true);;

                    foreach (StrategyPositionItemData sItem in soloItem) {
                        // Only items that AddOptionPosition accepts are kept in strategyItems, so
                        // in this branch rejected items are neither selected nor saved to
                        // preferences.
                        if (AddOptionPosition(sItem)) {
                            strategyItems.Add(sItem);
                        } else {
                            errorInAdding = true;
                        }
                    }

                    // Selection happens once, after the first contract, so only the items gathered
                    // for that first contract are selected.
                    if (!positionSelected) {
                        if (needToSelectPositions) {
                            SelectPositions(strategyItems);
                            positionSelected = true;
                        }
                    }
                }
            } else {
                // Multi-leg strategies: every contract becomes a leg of one Strategy named after
                // the selected strategy.
                Strategy strategyItem = new Strategy();
                strategyItem.Name = selectedStrategy.Description;

                foreach (StrategyLegPositionItemData item in plSimulatedContracts) {
                    // In this branch only "Sell to Open" flips the sign; "Sell Short" keeps its
                    // entered quantity.
                    if (!String.IsNullOrWhiteSpace(item.Leg.SelectedAction) &&
                      item.Leg.SelectedAction == "Sell to Open")
                        item.Leg.Quantity = item.Leg.Quantity * -1;

                    item.Leg.IsSimulated = true;
                    strategyItem.Legs.Add(item.Leg);
                }

                List<Strategy> strategy = new List<Strategy>();
                strategy.Add(strategyItem);
                // All legs yield their grid items in a single call, and every one of them is then
                // offered to AddOptionPosition.
                strategyItems = CreateOptionPositionItems(strategy, true);;

                foreach (StrategyPositionItemData item in strategyItems) {
                    if (!AddOptionPosition(item)) {
                        errorInAdding = true;
                    }
                }

                if (needToSelectPositions) {
                    SelectPositions(strategyItems);
                }
            }

            // One error window is shown for the whole batch, however many additions failed.
            if (errorInAdding) {
                ShowErrorMessageWindow();
            }

            // Each resulting item is written to preferences under the strategy's description. The
            // preference loader passes false here because its entries are already stored.
            if (needToUpdatePreference) {
                foreach (StrategyPositionItemData item in strategyItems) {
                    UpdateSimulatedPositionsPreferences(item, selectedStrategy.Description);
                }
            }

            // Re-sorts only on the profit and loss tab, and only when no column is sorted or the
            // strategy column is, so the new rows take their place in that order.
            if (this.SelectedTab == OptionAnalyticsTab.ProfitLossCalculator) {
                if (string.IsNullOrEmpty(_currentSortedColumn) || _currentSortedColumn.Equals(StrategyColumnId)) {
                    ResortStrategyColumn();
                }
            }

            // Any position in the grid clears the "no positions" style error text.
            if (_optionPositions.Count > 0) {
                this.PositionsErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Get SimulatedPositions Preferences
        /// </summary>
        private void GetSimulatedPositionsPreferences() {
            // The request is asynchronous. The result arrives in OnPreferenceComplete through
            // PreferenceService.
            PreferenceType[] prefTypes = { PreferenceType.OptionsCalculatorPreference };
            Request<PreferenceType[], ResponseWrapper<object>> request = new Request<PreferenceType[], ResponseWrapper<object>>(prefTypes, this.OnPreferenceComplete);
            request.Invoke(this.PreferenceService.Value);
        }

        /// <summary>
        /// Called when [preference complete].
        /// </summary>
        /// <param name="response">The response.</param>
        private void OnPreferenceComplete(Response<PreferenceType[], ResponseWrapper<object>> response) {
            if (response != null) {
                if (response.Result != null && (response.Result.Status == ResponseStatusCode.Successful ||
                    response.Result.Status == ResponseStatusCode.SuccessfulWithWarnings)) {
                        // Rebuilds simulated positions only when four things hold: the option
                        // summary has arrived, preferences exist, at least one entry is stored,
                        // and the profit and loss tab is active. Otherwise the loaded preferences
                        // are left unused here.
                        if (_isOptionSummaryReceived && PLCalcPreferences != null && PLCalcPreferences.SimulatedPositionsPreferences.Count > 0 && this.SelectedTab == OptionAnalyticsTab.ProfitLossCalculator) {
                            PopulateSimulatedPositionsFromPreferences();
                        }
                }
            }
        }

        /// <summary>
        /// Add positions to the P&amp;L Calc based on the preferences.
        /// </summary>
        private void PopulateSimulatedPositionsFromPreferences() {
            if (SelectedAccount != null && _isOptionSummaryReceived) {
                // The preference key joins account and symbol with a pipe; for example, account
                // "A1" and symbol "XYZ" give "A1|XYZ". UpdateSimulatedPositionsPreferences writes
                // under the same format.
                string selectedAccountNumber = string.Format("{0}|{1}", SelectedAccount.Number, SelectionSymbol);
                List<List<Context>> simulatedPositionsInfo;
                List<List<Context>> expiredPositionsInfo = new List<List<Context>>();
                bool errorInAdding = false;

                // Each stored entry is a list of contexts. Index 0 holds the header with
                // LegsCount, SelectedStrategy and ID, and indexes 1 through LegsCount hold one leg
                // each.
                if (PLCalcPreferences.SimulatedPositionsPreferences.TryGetValue(selectedAccountNumber, out simulatedPositionsInfo)) {
                    foreach (List<Context> simulatedPositionInfo in simulatedPositionsInfo) {

                        Strategy strategyItem = new Strategy();
                        ObservableCollection<StrategyLegPositionItemData> plSimulatedContracts = new ObservableCollection<StrategyLegPositionItemData>();

                        // A missing LegsCount gives zero legs, so the leg loop below is skipped
                        // for that entry.
                        int legsCount = simulatedPositionInfo[0]["LegsCount"] == null ? 0 : Convert.ToInt16(simulatedPositionInfo[0]["LegsCount"]);

                        string strategyDescription = simulatedPositionInfo[0]["SelectedStrategy"] != null ? simulatedPositionInfo[0]["SelectedStrategy"].ToString() : string.Empty;
                        // Finds the strategy whose description matches exactly. Null means no
                        // known strategy and sends the entry down the direct AddOptionPosition
                        // path.
                        ProfitLossHelper.StrategyItem selectedStrategy = ProfitLossHelper.GetStrategies().FirstOrDefault(s => s.Description.Equals(strategyDescription));
                        bool isStrategyExpired = false;

                        // Any description containing the unpaired name is collapsed to that name.
                        if (strategyDescription.Contains(UnpairedStrategy)) {
                            strategyItem.Name = UnpairedStrategy;
                        } else {
                            strategyItem.Name = strategyDescription;
                        }

                        for (int i = 1; i <= legsCount; i++) {
                            StrategyLegPositionItemData item = new StrategyLegPositionItemData(new StrategyLeg());
                            item.Leg.Symbol = simulatedPositionInfo[i]["OptionSymbol"] != null ? simulatedPositionInfo[i]["OptionSymbol"].ToString() : string.Empty;

                            //For Strategies, populate additional properties of each leg 
                            if (strategyItem.IsStrategy) {
                                // Strategy option legs also restore ratio, expiration, strike and
                                // call/put. Equity legs carry only the common fields read below.
                                if (!item.Leg.IsEquityLeg) {
                                    if (simulatedPositionInfo[i]["BuyRatio"] != null)
                                        item.BuyRatio = Convert.ToInt32(simulatedPositionInfo[i]["BuyRatio"]);
                                    if (simulatedPositionInfo[i]["ExpirationDate"] != null) {
                                        DateTime parsedDateTime;
                                        // A leg whose expiration falls before the session's date
                                        // marks the whole entry as expired. The leg loop stops,
                                        // and the entry is queued for removal rather than added to
                                        // the grid.
                                        if (DateTime.TryParse(simulatedPositionInfo[i]["ExpirationDate"].ToString(), out parsedDateTime) && parsedDateTime != DateTime.MinValue) {
                                            DateTime expDate = parsedDateTime.Date;
                                            if (expDate.CompareTo(SessionModel.Value.DratefenTime.Value.Date) < 0) {
                                                expiredPositionsInfo.Add(simulatedPositionInfo);
                                                isStrategyExpired = true;
                                                break;
                                            }
                                        }

                                        // If parsing fails, TryParse leaves DateTime.MinValue, and
                                        // that value is assigned to the leg.
                                        item.Leg.ExpirationDate = parsedDateTime;
                                    }
                                    if (simulatedPositionInfo[i]["Strike"] != null)
                                        item.Leg.Strike = simulatedPositionInfo[i]["Strike"].ToString();
                                    if (simulatedPositionInfo[i]["CallPut"] != null)
                                        item.Leg.CallPutIndicator = simulatedPositionInfo[i]["CallPut"].ToString();
                                }
                            }
                            if (simulatedPositionInfo[i]["Action"] != null)
                                item.Leg.SelectedAction = simulatedPositionInfo[i]["Action"].ToString();

                            // Stored leg contexts start at index 1, while LegIndex is zero-based.
                            item.Leg.LegIndex = i - 1;
                            item.Leg.IsSimulated = true;
                            if (simulatedPositionInfo[i][QuantityColumnId] != null) {
                                // Quantities are saved as absolute values, so the sign is restored
                                // here from the action only for unpaired entries. For known
                                // strategies, AddSimulatedPositionsInPLGrid applies it instead.
                                item.Leg.Quantity = Convert.ToInt32(simulatedPositionInfo[i][QuantityColumnId]);
                                //In case of Single Leg Strategy, quantity is negated to decide added position is new or existing position being updated.
                                if (selectedStrategy == null) {   // Unpaired positions
                                    if (!String.IsNullOrWhiteSpace(item.Leg.SelectedAction) &&
                                        (item.Leg.SelectedAction == "Sell to Open" || item.Leg.SelectedAction == "Sell Short"))
                                        item.Leg.Quantity = item.Leg.Quantity * -1;
                                }
                            }
                            if (simulatedPositionInfo[i][EvalPriceColumnId] != null)
                                item.Leg.EvalPrice = Convert.ToDouble(simulatedPositionInfo[i][EvalPriceColumnId]);

                            if (simulatedPositionInfo[i]["CbaMatchCode"] != null)
                                item.Leg.CbaMatchCode = simulatedPositionInfo[i]["CbaMatchCode"].ToString();
                            if (simulatedPositionInfo[i]["ContractMultiplier"] != null)
                                item.Leg.ContractMultiplier = Convert.ToDouble(simulatedPositionInfo[i]["ContractMultiplier"]);

                            plSimulatedContracts.Add(item);
                            strategyItem.Legs.Add(item.Leg);
                        }

                        // Expired entries are skipped entirely. Surviving entries get a fresh ID
                        // from GetNextMaxID, written back into their stored header.
                        if (!isStrategyExpired) {
                            if (selectedStrategy != null) {
                                simulatedPositionInfo[0]["ID"] = this.GetNextMaxID();
                                // Both flags are false, so restored entries are not saved again
                                // and do not change the current selection.
                                AddSimulatedPositionsInPLGrid(plSimulatedContracts, selectedStrategy, false, false);
                            } else if (!string.IsNullOrEmpty(strategyDescription)) {
                                // An entry with a description but no matching strategy is added
                                // directly. It is built as a strategy when it has several legs and
                                // from its first leg otherwise.
                                StrategyPositionItemData newStrategyPosition = strategyItem.IsStrategy ? new StrategyPositionItemData(strategyItem) : new StrategyPositionItemData(strategyItem.Legs[0]);
                                newStrategyPosition.IsSimulatedPosition = true;
                                simulatedPositionInfo[0]["ID"] = this.GetNextMaxID();
                                if (!AddOptionPosition(newStrategyPosition)) {
                                    errorInAdding = true;
                                }
                            }
                        }
                    }
                    // A failed addition shows the error and returns early, so expired entries
                    // found in this pass are not removed from preferences.
                    if (errorInAdding) {
                        ShowErrorMessageWindow();
                        return;
                    }
                    // Expired entries are removed from the stored list in place, then the whole
                    // options calculator preference is saved.
                    if (expiredPositionsInfo.Count > 0) {
                        foreach (var strategy in expiredPositionsInfo) {
                            simulatedPositionsInfo.Remove(strategy);
                        }

                        PLCalcPreferences.UpdatePreference(PreferenceType.OptionsCalculatorPreference);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the simulated positions preferences.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="strategyDescription">Description of the strategy.</param>
        private void UpdateSimulatedPositionsPreferences(StrategyPositionItemData item, string strategyDescription) {
            // Builds one stored entry in the layout PopulateSimulatedPositionsFromPreferences
            // reads: a header context followed by one context per leg. SelectedAccount is
            // dereferenced here and must be set.
            string selectedAccountNumber = string.Format("{0}|{1}", SelectedAccount.Number, SelectionSymbol);
            Context StrategyContext = new Context();
            List<Context> itemContextItems = new List<Context>();

            StrategyContext["ID"] = item.ID;
            StrategyContext["SelectedStrategy"] = strategyDescription;

            // Strategy items store every leg with its ratio, multiplier and option details.
            // Unpaired items store a single leg with fewer fields.
            if (item.IsStrategy) {
                StrategyContext["LegsCount"] = item.StrategyLegs.Count;
                itemContextItems.Add(StrategyContext);
                foreach (StrategyLegPositionItemData position in item.StrategyLegs) {
                    Context legContext = new Context();
                    legContext["IsEquityLeg"] = position.Leg.IsEquityLeg;
                    legContext["OptionSymbol"] = position.Leg.Symbol;
                    // The absolute quantity is stored, and the action is saved beside it so the
                    // loader can restore the sign. For example, -5 with "Sell to Open" is saved as
                    // 5.
                    legContext[QuantityColumnId] = Math.Abs(position.Leg.Quantity);
                    legContext["Action"] = position.Leg.SelectedAction;
                    legContext[EvalPriceColumnId] = position.Leg.EvalPrice.Value;
                    if (position.Leg.CbaMatchCode != null)
                        legContext["CbaMatchCode"] = position.Leg.CbaMatchCode;
                    if (position.Leg.ContractMultiplier > 0)
                        legContext["ContractMultiplier"] = position.Leg.ContractMultiplier;
                    legContext["BuyRatio"] = position.BuyRatio;

                    if (!position.Leg.IsEquityLeg) {
                        if (position.Leg.ExpirationDate != null)
                            legContext["ExpirationDate"] = position.Leg.ExpirationDate.Value.ToShortDateString();
                        legContext["Strike"] = position.Leg.Strike;
                        legContext["CallPut"] = position.Leg.CallPutIndicator;
                    }

                    itemContextItems.Add(legContext);
                }
            } else {
                StrategyContext["LegsCount"] = 1;
                itemContextItems.Add(StrategyContext);

                Context legContext = new Context();
                legContext["IsEquityLeg"] = item.UnpairedLeg.IsEquityLeg;
                legContext["OptionSymbol"] = item.UnpairedLeg.Symbol;
                legContext[QuantityColumnId] = Math.Abs(item.UnpairedLeg.Quantity);
                legContext["Action"] = item.UnpairedLeg.SelectedAction;
                // Unpaired legs store DisplayEvalPrice, while strategy legs store EvalPrice.
                legContext[EvalPriceColumnId] = item.UnpairedLeg.DisplayEvalPrice;

                itemContextItems.Add(legContext);
            }

            // Passes the finished entry to the preference store under the account and symbol key.
            PLCalcPreferences.UpdateSimulatedPositionsPreferences(selectedAccountNumber, itemContextItems);
        }

        /// <summary>
        /// Selects the positions.
        /// </summary>
        /// <param name="strategyItems">The strategy items.</param>
        private void SelectPositions(List<StrategyPositionItemData> strategyItems) {
            // An empty list returns before anything is cleared, so the existing selection is kept.
            if (strategyItems.Count == 0) return;
            // Previous selections lose their flag before the collection is cleared, so no item
            // stays marked as selected without being in SelectedOptionPositions.
            foreach (BaseOptionPositionItemData optPos in SelectedOptionPositions) {
                optPos.IsSelected = false;
            }

            SelectedOptionPositions.Clear();
            foreach (StrategyPositionItemData item in strategyItems) {
                // The IsSelected check keeps an item from being added to SelectedOptionPositions
                // twice.
                if (!item.IsSelected) {
                    this.SelectedOptionPositions.Add(item);
                    item.IsSelected = true;
                }
                
                // Legs are also selected only for items with more than one leg; single-leg items
                // are selected as a whole.
                if (item.StrategyLegs != null && item.StrategyLegs.Count > 1) {
                    foreach (StrategyLegPositionItemData opPosition in item.StrategyLegs) {
                        if (!opPosition.IsSelected) {
                            opPosition.IsSelected = true;
                            this.SelectedOptionPositions.Add(opPosition);
                        }
                    }
                }
            }

            // The flattened list is rebuilt from all OptionPositions, so it reflects the new
            // flags.
            PopulatePositionsFlattenedList(OptionPositions.ToList());
        }

        /// <summary>
        /// Unselects the positions.
        /// </summary>
        /// <param name="stgyItems">The STGY items.</param>
        private void UnselectPositions(List<StrategyPositionItemData> stgyItems) {
            // Removes each item and, for multi-leg items, its legs from the selection. The
            // flattened list is then rebuilt from the passed items only.
            if (stgyItems == null || stgyItems.Count == 0) return;
            foreach (StrategyPositionItemData stgyItem in stgyItems) {
                stgyItem.IsSelected = false;

                this.SelectedOptionPositions.Remove(stgyItem);

                if (stgyItem.StrategyLegs != null && stgyItem.StrategyLegs.Count > 1) {
                    foreach (StrategyLegPositionItemData optPosition in stgyItem.StrategyLegs) {
                        optPosition.IsSelected = false;
                        this.SelectedOptionPositions.Remove(optPosition);
                    }
                }
            }
            PopulatePositionsFlattenedList(stgyItems);
        }

        /// <summary>
        /// Unselects the positions.
        /// </summary>
        private void UnselectPositions() {
            if (this.SelectedOptionPositions.Count == 0) return;
           
            // The selection is copied first because removing items from the collection while
            // enumerating it directly would throw. This overload does not rebuild the flattened
            // list.
            List<BaseOptionPositionItemData> itemsToNotSelect = this.SelectedOptionPositions.ToList();
            foreach (BaseOptionPositionItemData optPosition in itemsToNotSelect) {
                optPosition.IsSelected = false;

                this.SelectedOptionPositions.Remove(optPosition);
            }
        }
    }
}
