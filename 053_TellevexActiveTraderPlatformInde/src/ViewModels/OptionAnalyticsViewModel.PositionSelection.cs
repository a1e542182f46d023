/*
 * Partial view-model logic for the option positions grid: it turns the user's grid selection into
 * chart state, a status message or a single selected strategy, and saves it into the tool layout
 * context. It also flattens strategies and their legs into one list, requests positions for the
 * current account and symbol, and assigns sort keys for the strategy column. It opens the
 * simulated-position dialog and folds the result back into the grid, the selection and the saved
 * simulated-position preferences. ProcessSelectedOptionPositions calls
 * PersistSelectedOptionPositions, which reads FlattenedList, so PopulatePositionsFlattenedList
 * must have run for the selection to be saved by ID.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.OptionsCalculator.BusinessLogic.ViewModels;
using DalbeBex.Calculator.DomainEntities;
using DalbeBex.Calculator.DomainEntities.Contracts;
using Telerik.Windows.Controls;
using Colors = System.Windows.Media.Colors;

#endregion
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        #region public Properties

        /// <summary>
        ///     Processes the selected option positions.
        /// </summary>
        private void ProcessSelectedOptionPositions()
        {
            // Graphing is blocked for pink-sheet symbols, and otherwise when any selected position
            // lacks an evaluation price or the symbol starts with a dot.
            if (IsPinkSheets || (!IsPinkSheets &&
                                 (SelectedOptionPositions.Any(pos => !pos.HasEvalPrice) ||
                                  SelectionSymbol.StartsWith("."))))
            {
                CanGraphPositions = false;
            }
            else
            {
                CanGraphPositions = true;              
            }

            // The previous single selection is cleared first, so it is set again only when the
            // checks below find exactly one complete strategy.
            SelectedPosition = null;
            // The flag stays true while the selection is rebuilt and is reset once the status text
            // and context are settled.
            _selectedPosUsingGrid = true;
            if (SelectedOptionPositions.Count > 0)
            {
                // Chart work is done only on the P/L calculator tab; the status text and context
                // below are built on every tab.
                if (SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                {
                    if (EvaluationDate == null) // Preserving the user selected value.
                    {
                        EvaluationDate = CurrentDate;
                    }

                    if (CanGraphPositions) // Reset the P/L and Underlying value charts only if there is a position to graph
                    {
                        PopulateChart();
                    }
                    else
                    {
                        // When nothing can be graphed, only the zoom state is reset and the
                        // existing charts are not repopulated.
                        ResetZoomStatus();
                    }
                }


                // A lone selected leg is shown by its own description rather than being treated as
                // a strategy.
                if (SelectedOptionPositions.Count == 1 && SelectedOptionPositions[0].IsLegData)
                {
                    PositionEmptyText = SelectedOptionPositions[0].Description;
                }
                else
                {
                    var strategyPositions =
                        from item in SelectedOptionPositions
                        where !item.IsLegData
                        select item;

                    // If we have one Strategy, then check if all legs are selected for it's Legs 
                    if (strategyPositions.Count() == 1)
                    {
                        // Leg rows are counted next to the single strategy row to decide whether
                        // the selection covers that strategy exactly.
                        var legPossitions =
                            from item in SelectedOptionPositions
                            where item.IsLegData
                            select item;

                        var tempPosition = strategyPositions.First();
                        // For example, an expandable strategy with three legs but only two leg
                        // rows selected gets the multiple-positions message. A non-expandable
                        // strategy with any leg row also selected gets that message.
                        if ((tempPosition.IsExpandable &&
                             tempPosition.StrategyLegs.Count != legPossitions.Count()) ||
                            (!tempPosition.IsExpandable && legPossitions.Count() > 0))
                        {
                            PositionEmptyText = MultiplePositionsMessage;
                        }
                        else
                        {
                            // The strategy becomes the selected position only when its selected
                            // legs match it completely.
                            SelectedPosition = tempPosition as StrategyPositionItemData;
                        }
                    }
                    else
                    {
                        // Zero strategies, as when several legs of different strategies are
                        // selected, or two or more strategies, leave no single position.
                        PositionEmptyText = MultiplePositionsMessage;
                    }
                }

                // build selected ptions context OC will recive
                BuildMultipleContext();
            }
            else
            {
                // With an empty selection, only the default text is set and no context is built.
                PositionEmptyText = DefaultPositionsMessage;
            }

            _selectedPosUsingGrid = false;

            if (SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
            {
                // Only the P/L calculator tab's selection is written to the layout context.
                PersistSelectedOptionPositions();
            }
        }

        /// <summary>
        ///     Saves selected option positions.
        /// </summary>
        private void PersistSelectedOptionPositions()
        {
            // When the summary row is selected, it stands for every position, so only the flag and
            // account are stored and no per-position IDs are built.
            if (OptionPositions.FirstOrDefault(item => item.IsSummaryData && item.IsSelected) != null) // All positions selected
            {
                ToolLayoutProperties.ToolContext["IsSummaryItemSelected"] = true;

                ToolLayoutProperties.ToolContext["PositionsGridSelectedAccount"] =
                    SelectedAccount.Number.ToString();
            }
            else if ((FlattenedList != null) && (FlattenedList.Any()))
            {
                // The flag is reset to false only if it was stored earlier; otherwise the key is
                // left absent.
                if (ToolLayoutProperties.ToolContext.ContainsKey("IsSummaryItemSelected"))
                {
                    ToolLayoutProperties.ToolContext["IsSummaryItemSelected"] = false;
                }

                var selectedIds = new List<string>();
                // This is declared outside the loop but is reassigned before every use.
                var id = string.Empty;

                // Only strategy rows qualify, and only if the row itself or at least one of its
                // legs is selected.
                foreach (var position in
                    FlattenedList.Where(
                        x =>
                            (x is StrategyPositionItemData) &&
                            (x.IsSelected ||
                             (x.StrategyLegs != null && x.StrategyLegs.Any(y => y.IsSelected)))))
                {
                    var legId = string.Empty;

                    var pos = position as StrategyPositionItemData;
                    // A fully selected strategy is stored with an empty leg part; for example, ID
                    // 42 becomes "42-".
                    if (pos.IsSelected && pos.ID.HasValue) // Two-legged strategy or top level selected
                    {
                        id = (pos.ID.Value).ToString();
                        var selectedId = string.Format("{0}-{1}", id, legId);
                        selectedIds.Add(selectedId);
                    }
                    else if (pos.ID.HasValue) // Three or multi leg strategy, only some legs selected
                    {
                        // Each selected leg is stored separately; for example, legs 1 and 3 of
                        // strategy 42 become "42-1" and "42-3".
                        foreach (var leg in pos.StrategyLegs.Where(x => x.IsSelected))
                        {
                            legId = leg.Leg.LegIndex.ToString();
                            id = pos.ID.Value.ToString();
                            var selectedId = string.Format("{0}-{1}", id, legId);
                            selectedIds.Add(selectedId);
                        }
                    }
                }

                if (selectedIds.Any())
                {
                    var sb = new StringBuilder();
                    foreach (var selectedId in selectedIds)
                    {
                        // Each ID is followed by a comma, so the stored string ends with one, e.g.
                        // "42-1,42-3,".
                        sb.AppendFormat("{0},", selectedId);
                    }

                    // These keys are written only when at least one ID was produced; otherwise the
                    // values from an earlier save stay in the context.
                    ToolLayoutProperties.ToolContext["PositionsGridSelectedAccount"] =
                        SelectedAccount.Number.ToString();

                    ToolLayoutProperties.ToolContext["SelectedIds"] = sb.ToString();
                    ToolLayoutProperties.ToolContext["PositionDataCount"] = FlattenedList.Count.ToString();
                }
            }
        }

        /// <summary>
        ///     Populate the data for flattened list to support the linked selection between the normal list and the flattened list
        /// </summary>
        /// <param name="items">Items that contains the position grid item data.</param>
        public void PopulatePositionsFlattenedList(List<StrategyPositionItemData> items)
        {
            // A null or empty input leaves the current FlattenedList unchanged rather than
            // clearing it.
            if (items != null && items.Count > 0)
            {
                var flattenedList = new List<BaseOptionPositionItemData>();
                foreach (var item in items)
                {
                    // Each strategy is followed directly by its legs, so legs sit under their
                    // parent in the flat list.
                    flattenedList.Add(item);
                    // Non-expandable strategies add only their own row.
                    if (item.IsExpandable)
                    {
                        foreach (var leg in item.StrategyLegs)
                        {
                            flattenedList.Add(leg);
                        }
                    }
                }
                // The collection is replaced as a whole rather than edited in place.
                FlattenedList = new ObservableCollection<BaseOptionPositionItemData>(flattenedList);
            }
        }

        /// <summary>
        ///     Updates the positions for Option Analytics using the current symbol and account number.
        /// </summary>
        private void UpdatePositions()
        {
            // Nothing is requested until both an account and a non-blank symbol are set.
            if (SelectedAccount != null && !string.IsNullOrWhiteSpace(SelectionSymbol))
            {
                // A leading dot is stripped for the request; for example, ".SPX" is sent as "SPX".
                var request = new OptionSummaryRequest
                {
                    AccountNumber = SelectedAccount.Number,
                    Symbol = SelectionSymbol.StartsWith(".")
                        ? SelectionSymbol.Remove(0, 1)
                        : SelectionSymbol
                };

                // The response is handled by OnUpdatedPositionsReceived, passed here as the
                // request's callback.
                var requestItem = new Request<OptionSummaryRequest, ResponseWrapper<List<Strategy>>>(request,
                    OnUpdatedPositionsReceived);

                _positionsService.Execute(requestItem);
            }
        }

        /// <summary>
        /// To clear the prob chart with the loaded symbol.
        /// </summary>
        private void ClearProbChart()
        {
            // The symbol is cleared before the clear command runs on the options calculator view
            // model.
            OCViewModel.Symbol = string.Empty;
            OCViewModel.ClearCommand.Execute();
        }

        /// <summary>
        /// Resort the descriptionSortingField to support column sorting based on different selections in flattend list.
        /// </summary>
        private void ResortStrategyColumn()
        {
            // The flag is held false while the sort fields are reassigned and set back to true
            // once every row has a new value.
            NeedToResortPositions = false;

            var summaryLineStrategy = _optionPositions.FirstOrDefault(item => item.IsSummaryData);
            if (summaryLineStrategy != null)
            {
                // The summary row gets the smallest possible key when the current state is
                // Descending and the largest otherwise, so it lands at one end of the ordering.
                summaryLineStrategy.SortIndx = _currentSortingState == SortingState.Descending ? int.MinValue : int.MaxValue;
            }
          
            // The ordering keys are sort index, description, earliest leg expiration, concatenated
            // strikes and smallest call/put indicator. Rows without a strategy use their unpaired
            // leg's values, or DateTime.MinValue and empty strings when there is none.
            var sorted = from o in _optionPositions
                         orderby o.SortIndx, o.Description, o.Strategy == null 
                                                               ? o.UnpairedLeg == null ? DateTime.MinValue : o.UnpairedLeg.ExpirationDate
                                                               : (from l in o.Strategy.Legs where l.ExpirationDate != null select l.ExpirationDate).Min(),
                             o.Strategy == null
                                ? o.UnpairedLeg == null ? string.Empty : o.UnpairedLeg.Strike
                                : string.Concat((from l in o.Strategy.Legs where !string.IsNullOrEmpty(l.Strike) select l.Strike))
                      , o.Strategy == null
                        ? o.UnpairedLeg == null ? string.Empty : o.UnpairedLeg.CallPutIndicator
                        : o.Strategy.Legs.Min(l => l.CallPutIndicator)
                      select o;
            
            // Rows are numbered from 0 in sorted order, and that number becomes each row's
            // description sort key.
            int index = 0;

            foreach (var sort in sorted)
            {
                sort.DescriptionSortingField = index++;
            }
            NeedToResortPositions = true;
        }

        #endregion

        #region Commands and Actions

        /// <summary>
        ///     deactivate the option calculator 
        /// </summary>
        /// <returns>flag to close the panel</returns>
        public bool DeactivateLayout()
        {
           
            // It always returns true, so closing is never blocked here.
            return true;
        }

        private void
            OpenSimulatedPositionsWindow(
            UserControl analyticsView, bool isEditPosition, StrategyPositionItemData strategyPositionItem = null)
        {
            // The count includes only simulated rows; real positions do not count toward the
            // limit.
            int simulatedPositionsCount =
                OptionPositions.Count(position => position.IsSimulatedPosition);

            // Reaching the limit blocks only new positions; editing an existing one is still
            // allowed.
            if (simulatedPositionsCount == SimulatedPositionLimit && !isEditPosition)
            {
                ShowErrorMessageWindow();
            }
            else
            {
                // The dialog is created by name through the class factory, and its view model is
                // taken from the dialog's DataContext.
                var simulatedPositionView = ClassFactory.CreateInstance<ATModalWindow>("SimulatedPositionView");
                _simPosViewModel = simulatedPositionView.DataContext as ISimulatedPositionViewModel;

                if (_simPosViewModel != null)
                {
                    _simPosViewModel.UnderlyingQuoteItem = QuoteItem;
                    _simPosViewModel.OptionChain = _optionChain;
                    _simPosViewModel.ExistingSimulatedPositionsCount = simulatedPositionsCount;

                    // Edit mode passes the existing strategy for changes. A new position that
                    // comes with a strategy is marked as seeded from it.
                    if (isEditPosition)
                    {
                        _simPosViewModel.StrategyPosition = strategyPositionItem;
                        _simPosViewModel.IsEditPosition = true;

                    }
                    else
                    {
                        if (strategyPositionItem != null)
                        {
                            _simPosViewModel.StrategyPosition = strategyPositionItem;
                            _simPosViewModel.IsSeededPosition = true;
                        }
                    }

                    ((Abstractions.IViewModel)_simPosViewModel).ActivatePane();
                }

                ATWindow parentWindow = null;
                if (analyticsView != null)
                {
                    // The owner is the floating window of the view's parent ATWindow.
                    parentWindow = analyticsView.Parent as ATWindow;

                    if (simulatedPositionView != null)
                    {
                        simulatedPositionView.Owner = (Window)parentWindow.FloatingWindow;
                    }
                }

                // The handler is attached before ShowDialog. It acts only on a true DialogResult,
                // but it always deactivates and releases the dialog's view model.
                simulatedPositionView.Closed += (s, e) =>
                {
                    if (_simPosViewModel != null)
                    {
                        if (simulatedPositionView.DialogResult.GetValueOrDefault())
                        {
                            if (!_simPosViewModel.IsEditPosition)
                            {
                                // A summary row is added first when the grid is empty, before the
                                // new simulated position is added.
                                if (OptionPositions.Count == 0)
                                {
                                    AddSummaryItem();
                                }

                                AddSimulatedPositionsInPLGrid(_simPosViewModel.SimulatedContracts,
                                    _simPosViewModel.SelectedStrategy, true, true);
                            }
                            else
                            {
                                // When editing, the existing strategy row gets its legs updated
                                // from the dialog's contracts rather than a new row being added.
                                strategyPositionItem.UpdateSimulatedPositionLegs(_simPosViewModel.SimulatedContracts);

                                if (_simPosViewModel.SelectedStrategy.Key ==
                                    ProfitLossHelper.StrategyType.Custom)
                                {
                                    var updateSelectedPositions = false;
                                    // The minus one allows for the strategy row in the selection.
                                    // For example, a four-leg strategy with the strategy plus
                                    // three legs selected (4 - 1 = 3) gets its missing leg added.
                                    if (strategyPositionItem.StrategyLegs.Count >
                                        SelectedOptionPositions.Count - 1)
                                    {
                                        foreach (var legPosition in strategyPositionItem.StrategyLegs)
                                        {
                                            if (!SelectedOptionPositions.Contains(legPosition))
                                            {
                                                legPosition.IsSelected = true;
                                                SelectedOptionPositions.Add(legPosition);
                                                updateSelectedPositions = true;
                                            }
                                        }
                                    }
                                    else if (strategyPositionItem.StrategyLegs.Count <
                                             SelectedOptionPositions.Count - 1)
                                    {
                                        // A copy is iterated because items are removed from the
                                        // selection inside the loop; only leg rows not in the
                                        // strategy are dropped.
                                        foreach (var position in SelectedOptionPositions.ToList())
                                        {
                                            if (!position.IsLegData) continue;

                                            if (!strategyPositionItem.StrategyLegs.Contains(position))
                                            {
                                                position.IsSelected = false;
                                                SelectedOptionPositions.Remove(position);
                                                updateSelectedPositions = true;
                                            }
                                        }
                                    }

                                    if (updateSelectedPositions)
                                    {
                                        // The flat list is rebuilt only if the selection actually
                                        // changed.
                                        PopulatePositionsFlattenedList(OptionPositions.ToList());
                                    }
                                }

                                CalculateSimulatedPositionsEvalPrice(strategyPositionItem);

                                // Saved simulated positions are keyed by account and symbol, e.g.
                                // "12345|SPX".
                                var key = string.Format("{0}|{1}", SelectedAccount.Number, SelectionSymbol);
                                List<List<Context>> simulatedPositionContext;

                                if (PLCalcPreferences.SimulatedPositionsPreferences.TryGetValue(key,
                                    out simulatedPositionContext))
                                {
                                    // Earlier saved entries whose first context has this
                                    // strategy's ID are removed, so the save below does not leave
                                    // a duplicate.
                                    simulatedPositionContext.RemoveAll(position => (position[0]["ID"].
                                        ToString()).Equals(strategyPositionItem.ID.ToString()));
                                }

                                UpdateSimulatedPositionsPreferences(
                                    strategyPositionItem, strategyPositionItem.StrategyName);
                            }

                            // Leg quotes are requested after every accepted dialog, whether a
                            // position was added or edited.
                            RequestStrategyLegQuotes();
                        }

                        _simPosViewModel.Deactivate();
                        _simPosViewModel = null;
                    }
                };

                // The dialog is modal, so the Closed handler above runs before this call returns.
                simulatedPositionView.ShowDialog();
            }
        }

        #endregion
    }
}
