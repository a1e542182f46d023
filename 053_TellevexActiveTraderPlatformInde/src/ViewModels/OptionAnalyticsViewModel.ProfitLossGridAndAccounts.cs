/*
 * Turns selected positions into simulated strategy copies and fills the profit/loss grid from the
 * option chart's series. It also sets per-tab calculator defaults, splits an exchange suffix off
 * the entered symbol, and loads accounts and option positions. Duplication checks the
 * simulated-position limit, adds the copies, then requests leg quotes and may resort. Grid filling
 * is posted to the UI thread, builds one row per chart point and then moves the underlying row
 * into strike order, tracking one collapsed strike row in _hiddenStrikeItem. Account loading runs
 * through a service request whose callback swaps the watched collection view and then picks a
 * selected account.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        /// <summary>
        /// Each selected row that is not leg data becomes a new simulated strategy item; the limit
        /// is checked once for the whole batch before anything is added.
        /// </summary>
        private void DuplicatePositions()
        {
            if (this.SelectedOptionPositions != null)
            {
                // This is a deferred query, so each Count() call below enumerates
                // SelectedOptionPositions again.
                var items = this.SelectedOptionPositions.Where(item => item.IsLegData == false);
                if (items.Count() > 0)
                {
                    // Check if we're passing the limit
                    int simulatedPositionsCount = GetSimaulatedPositionsCount();
                    // Example: limit 10, 8 simulated already and 3 selected gives 11 > 10, so the
                    // error shows and no copy is made.
                    int countAfterDuplicate = items.Count() + simulatedPositionsCount;
                    if (countAfterDuplicate > SimulatedPositionLimit)
                    {
                        // Show error dialog and exit
                        ShowErrorMessageWindow();
                        return;
                    }

                    #region Create new items from the selected ones and add them to the UI
                    StrategyPositionItemData newItem = null;

                    // Reassigned on every pass, so after the loop it holds the result of the most
                    // recent AddOptionPosition call.
                    bool insertionFailed = false;
                    foreach (var itemData in items) // We will create a "Simulated" item for every selected row in the UI
                    {
                        if (itemData.IsStrategy && itemData.Strategy != null)
                        {
                            // A strategy row is copied from its Strategy, then BuyRatio is copied
                            // leg by leg by index, which needs the copy to have at least as many
                            // legs as the source.
                            newItem = new StrategyPositionItemData(itemData.Strategy);
                            // If performed a sell, then change the selected action to reflect that
                            UpdateSelectedAction(itemData);

                            int legCount = itemData.StrategyLegs.Count;
                            for (int i = 0; i < legCount; ++i)
                            {
                                newItem.StrategyLegs[i].BuyRatio = itemData.StrategyLegs[i].BuyRatio;
                            }
                        }
                        else // This is a stock position coming from positions query so we simulate it to be a Strategy
                        {
                            // A plain stock position is wrapped as a one-leg strategy named
                            // "Stock", the name UpdateSelectedAction checks to choose "Sell
                            // Short".
                            ObservableCollection<StrategyLeg> newLegs = new ObservableCollection<StrategyLeg>();
                            newLegs.Add(itemData.UnpairedLeg);
                            newItem = new StrategyPositionItemData(new Strategy { Name = "Stock", Legs = newLegs });
                            // The new item is not flagged simulated yet, so its leg actions are
                            // still set here.
                            UpdateSelectedAction(newItem);
                        }

                        // Set after the action update because UpdateSelectedAction skips simulated
                        // items.
                        newItem.IsSimulatedPosition = true;

                        // Add to list
                        insertionFailed = !AddOptionPosition(newItem);

                        // Preferences are updated whether or not the insertion succeeded.
                        UpdateSimulatedPositionsPreferences(newItem, newItem.StrategyName);
                    }

                    // Items added earlier in the loop stay in the list; returning here skips the
                    // quote request and the resort.
                    if (insertionFailed) // Double duplicate case
                    {
                        ShowErrorMessageWindow();
                        return;
                    }
                    #endregion

                    #region Request new quotes for all the leg items of the new simulated items we added
                    // Quotes are requested once, after every new item has been added.
                    this.RequestStrategyLegQuotes();
                    #endregion

                    #region Resort new duplicated strategies
                    // Resorting happens only on the Profit/Loss tab, and only when nothing is
                    // sorted or the strategy column is the sort column.
                    if (this.SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                    {
                        // Only resort once
                        if (string.IsNullOrEmpty(this._currentSortedColumn) || this._currentSortedColumn.Equals(OptionAnalyticsViewModel.StrategyColumnId))
                        {
                            this.ResortStrategyColumn();
                        }
                    }
                    #endregion
                }
            }
        }
 
        /// <summary>
        /// Sets the Selected action based on Buy positive
        /// change the value to sell if Quantity contains
        /// a negative value
        /// Also account for strategy type
        /// of Stock
        /// </summary>
        /// <param name="itemData"></param>
        private static void UpdateSelectedAction(BaseOptionPositionItemData itemData)
        {
            // Simulated items keep whatever action the user has chosen.
            if (itemData.IsSimulatedPosition)
                return;

            foreach (var leg in itemData.StrategyLegs)
            {
                if (leg.Leg.IsEquityLeg)
                {
                    // Example: an equity leg with Quantity -100 gets "Sell Short" in a strategy
                    // named "Stock" and "Sell" otherwise; a quantity of 0 also takes the sell
                    // branch.
                    leg.Leg.SelectedAction = leg.Leg.Quantity > 0 ? "Buy" : (itemData.Strategy.Name == "Stock" ? "Sell Short" : "Sell");
                }
                else
                {
                    // Option legs use open-side actions only: positive quantity gives "Buy to
                    // Open", zero or negative gives "Sell to Open".
                    leg.Leg.SelectedAction = leg.Leg.Quantity > 0 ? "Buy to Open" : "Sell to Open";
                }
            }
        }


        /// <summary>
        /// List order is the order the chart types are offered; the Greek labels reuse the column
        /// id constants.
        /// </summary>
        private void PopulatePLChartViewTypes()
        {
            List<SelectableItem<OptionAnalyticsChartType>> pLChartTypes =
                new List<SelectableItem<OptionAnalyticsChartType>>
                { 
                    new SelectableItem<OptionAnalyticsChartType>(OptionAnalyticsChartType.ProfitLoss, "Profit/Loss"),
                    new SelectableItem<OptionAnalyticsChartType>(OptionAnalyticsChartType.Delta, DeltaColumnId),
                    new SelectableItem<OptionAnalyticsChartType>(OptionAnalyticsChartType.Gamma, GammaColumnId),
                    new SelectableItem<OptionAnalyticsChartType>(OptionAnalyticsChartType.Vega, VegaColumnId),                          
                    new SelectableItem<OptionAnalyticsChartType>(OptionAnalyticsChartType.Theta, ThetaColumnId),
                    new SelectableItem<OptionAnalyticsChartType>(OptionAnalyticsChartType.Rho, RhoColumnId)
                };

            // Stored read-only so the list of choices cannot be changed after it is built.
            _pLChartTypes = new ReadOnlyCollection<SelectableItem<OptionAnalyticsChartType>>(pLChartTypes);
        }

        private void PopulatePLChartModes()
        {
            List<SelectableItem<PLChartMode>> pLChartModes =
                new List<SelectableItem<PLChartMode>>
                { 
                    new SelectableItem<PLChartMode>(PLChartMode.AcrossExp, "Across Exp"),
                    new SelectableItem<PLChartMode>(PLChartMode.Compare, "Compare")
                };

            // Same read-only wrapping as the chart types, with two modes in this order.
            _plChartModes = new ReadOnlyCollection<SelectableItem<PLChartMode>>(pLChartModes);
        }
 
        private void PopulatePLChartExpiredOptions()
        {
            List<SelectableItem<PLChartExpiredOption>> pLChartExpiredOptions =
                new List<SelectableItem<PLChartExpiredOption>>
                { 
                    new SelectableItem<PLChartExpiredOption>(PLChartExpiredOption.IncludeExpiredOptions, IncludeExcludeExpiredOptions),
                    new SelectableItem<PLChartExpiredOption>(PLChartExpiredOption.ExcludeExpiredOptions, "Exclude Expired Options"),
                };

            // The include choice is labelled with a shared constant, while the exclude choice uses
            // a literal.
            _plChartExpiredOptions = new ReadOnlyCollection<SelectableItem<PLChartExpiredOption>>(pLChartExpiredOptions);
        }

        /// <summary>
        /// Nothing is posted unless a chart exists and data is available; the posted work reads
        /// OptionChart when it runs, not when it is posted.
        /// </summary>
        private void GetProfitLossGridData()
        {       
            //Post the data onto Dispatcher Queue
            if (OptionChart != null && IsOADataAvailable)
            UISync.Post(
                () =>
                {
                    //Fill the Charts Data
                    PopulateProfitLossGridData();
                });
        }
 
        /// <summary>
        /// populate Grid data from the OptionChart
        /// </summary>
        private void PopulateProfitLossGridData()
        {
            // The grid is rebuilt from scratch on every call.
            ProfitLossItems.Clear();

            // The three series are read by the same index below, so they are expected to have
            // equal point counts in the same strike order.
            OptionAnalyticsChartSeries todayProfitLoss = OptionChart.TodaysDateSeries;
            OptionAnalyticsChartSeries evalDate = OptionChart.EvalDateSeries;
            OptionAnalyticsChartSeries expirationDate = OptionChart.ExpirationSeries;

            ExpirationDate = expirationDate.SeriesDate;

            // Visibility flags and row numbers are set before the rows are built because each row
            // copies them.
            IsProfitLossAvailable = true;
            SetEvalAndTodayDateVisibility();
            SetRowOrColumnNumberForEvalExpDatesInLegendAndPLChart();
            RaisePropertyChanged(IsOptionDataChangedEventArgs);

            // FindNearestStrike removes this row by its index in ProfitLossItems, so it has to be
            // in the collection by then.
            ProfitLossTableUnderlyingItem underlying = FillProfitLossTableUnderlyingItem();

            for (int i = 0; i < todayProfitLoss.Points.Count; i++)
            {
                ProfitLossTableStrikeItem item = new ProfitLossTableStrikeItem();
                // X is the strike and Y the profit/loss at that strike for each of the three
                // dates.
                item.StrikePrice = todayProfitLoss.Points[i].X;
                item.TodayProfitLoss = todayProfitLoss.Points[i].Y;
                item.EvalDateProfitLoss = evalDate.Points[i].Y;
                item.ExpirationProfitLoss = expirationDate.Points[i].Y;
                item.IsExpirationDateVisible = IsExpirationDateVisible;
                item.IsEvalDateVisible = IsEvalDateVisible;
                item.IsTodayDateVisible = IsTodayDateVisible;
                item.EvalDateRowNumber = EvalDateRowNumberInPLGrid;
                item.ExpDateRowNumber = ExpDateRowNumberInPLGrid;
                item.IsOption = IsOptionData;
                ProfitLossItems.Add(item);
            }

            // Runs after all strike rows exist so the underlying row can be placed among them.
            FindNearestStrike(underlying);

            // With a saved zoom range the rows are narrowed to the user's range; zoom stays on and
            // the one-shot persist flag is cleared.
            if (_shouldZoomPersist || IsZooming)
            {
                if (_zoomRange != null)
                {
                    PopulateProfitLossItemsWithUserSelectedDataPoints(_zoomRange.Start, _zoomRange.End);
                    IsZooming = true;
                    _shouldZoomPersist = false;
                }
            }
        }

        /// <summary>
        /// Example: strikes 100 and 105 with the underlying at 102.5 puts it before 105; at 105 the
        /// 105 row is collapsed and the underlying goes before it; at 120 it is appended.
        /// </summary>
        private void FindNearestStrike(ProfitLossTableUnderlyingItem underlying)
        {
            // The underlying row's position is read before any row is moved.
            int index = ProfitLossItems.IndexOf(underlying);
            // find nearest strike higher than it, 
            // hide the nearest if it equals the underlying price, 
            // insert underlying directly before it, 
            // else insert it last

            var nearestHigherItem =
                (from item in ProfitLossItems
                let strikeitem = item as ProfitLossTableStrikeItem
                where strikeitem != null
                && underlying.UnderlyingPrice <= strikeitem.StrikePrice
                && item.GetType() == typeof(ProfitLossTableStrikeItem)
                select item).FirstOrDefault() as ProfitLossTableStrikeItem;

            // The strike collapsed on an earlier call is shown again first, so at most one strike
            // row is hidden at a time.
            if (_hiddenStrikeItem != null)
            {
                _hiddenStrikeItem.IsVisible = Visibility.Visible;
                _hiddenStrikeItem = null;
            }

            if (nearestHigherItem != null)
            {
                if (nearestHigherItem.StrikePrice == underlying.UnderlyingPrice)
                {
                    _hiddenStrikeItem = nearestHigherItem;
                    _hiddenStrikeItem.IsVisible = Visibility.Collapsed;
                }

                // The underlying row is removed before the target index is looked up, so that
                // index already reflects the removal.
                ProfitLossItems.RemoveAt(index);
                ProfitLossItems.Insert(ProfitLossItems.IndexOf(nearestHigherItem),underlying);
            }
            else
            {
                ProfitLossItems.RemoveAt(index);
                // Inserting at Count appends the row as the last entry.
                ProfitLossItems.Insert(ProfitLossItems.Count,underlying);
            }

        }

        private void SetToolsInUse()
        {
            // A tab not listed here leaves ToolsInUseName unchanged.
            switch(this.SelectedTab)
            {
                case OptionAnalyticsTab.OptionStatistics:
                    this.ToolsInUseName = "Option Statistics";
                    break;
                case OptionAnalyticsTab.TodaysBiggestTrades:
                    this.ToolsInUseName = "Today’s Biggest Trades";
                    break;
                case OptionAnalyticsTab.ProbabilityCalculator:
                    this.ToolsInUseName = "Probability Calculator";
                    break;
                case OptionAnalyticsTab.ProfitLossCalculator:
                    this.ToolsInUseName = "Profit/Loss Calculator";
                    break;
            }
        }

        #region Miscellaneous methods
        /// <summary>
        /// The first target price starts at the last trade price when a quote is loaded, and the
        /// second starts empty.
        /// </summary>
        private void SetDefaultValuesInProbCalc()
        {
            if (this.QuoteItem != null && this.QuoteItem.Quote != null)
            {
                TargetPrice1 = this.Quote.LastPrice.ToString();
            }

            TargetPrice2 = string.Empty;
            SetSharedDefaultValuesInCalc();
        }

        /// <summary>
        /// Resets the Profit/Loss calculator inputs when it becomes the active tab.
        /// </summary>
        private void SetDefaultValuesInPLCalc()
        {
            //default IV value is null
            IVValue = null;

            //NOTE Clear the stored IVValue from the tool context
            // when tab changes to Profit/Loss Calculator. 
            if (this.ToolLayoutProperties.ToolContext.ContainsKey("IVValue"))
            {
                this.ToolLayoutProperties.ToolContext.Remove("IVValue");
            }

            if (IVItems != null)
            {
                // SingleOrDefault gives null when no item has the percent-change key and throws
                // when more than one does.
                this.SelectedIVItem = IVItems.Where(item => item.Key == IVKeys.IVPercentChange).SingleOrDefault();
            }
            
            if (this.QuoteItem != null && this.QuoteItem.Quote != null)
            {
	            UnderlyingPrice = this.Quote.LastPrice.ToString();
			}

            // The chart goes back to the Profit/Loss type and the secondary toolbar opens each
            // time these defaults are applied.
            SelectedPLChartType = OptionAnalyticsChartType.ProfitLoss;
            IsSecondaryToolBarExpanded = true;
            SetSharedDefaultValuesInCalc();

            if (this.ToolLayoutProperties.ToolContext.ContainsKey("SelectedVolatilityPreset"))
            {
                // The key is kept with a null value rather than removed, unlike the IV entry
                // above.
                this.ToolLayoutProperties.ToolContext["SelectedVolatilityPreset"] = null;
            }

            // When zoomed, positions are processed again so the chart and grid follow the reset
            // inputs.
            if (IsZooming)
            {
                ProcessSelectedOptionPositions();
            }
        }

        private void SetSharedDefaultValuesInCalc()
        {
            // The evaluation date is reset from the session model for both calculators.
            EvaluationDate = SessionModel.Value.DratefenTime;
            if (VolatilityPresets != null)
            {
                // Falls back to null when no 90-day historical volatility preset exists.
                SelectedVolatilityPreset = VolatilityPresets.FirstOrDefault(vol => vol.Key == VolatilityPeriodKeys.HV90Day);
            }
        }

        /// <summary>
        /// Example: "ABC.x" with a valid code gives exchange "X" and symbol "ABC"; "ABC" stays as
        /// is with an empty exchange. It returns false only for an unknown exchange code.
        /// </summary>
        public bool UpdateSymbolAndExchangeCode()
        {
            // A blank selection symbol leaves this empty, leaves _exchangeCode untouched and still
            // returns true.
            this.SymbolWithNoExchangeCode = string.Empty;
            if (!string.IsNullOrWhiteSpace(_selectionSymbol))
            {
                _exchangeCode = string.Empty;
                // First, let's see if this symbol has the exchange code on it
                var posOfPeriod = _selectionSymbol.IndexOf(".");
                // A period at position 0 or an index symbol is not split, so the whole text is
                // kept as the symbol.
                if (posOfPeriod > 0 && !BaseQuoteViewModel.IsIndex(_selectionSymbol))
                {
                    _exchangeCode = _selectionSymbol.Substring(posOfPeriod + 1).ToUpper();
                    if (!StringExtensions.IsValidFPSExchangeCode(_exchangeCode))
                    {
                        // The error is attached to SelectionSymbol and the symbol is marked
                        // non-optionable before returning.
                        SetError("SelectionSymbol", "Unknown options exchange");
                        IsNonOptionable = true;
                        return false;
                    }

                    this.SymbolWithNoExchangeCode = _selectionSymbol.Substring(0, posOfPeriod);
                }

                // Runs when no valid exchange suffix was split off.
                if (string.IsNullOrEmpty(this.SymbolWithNoExchangeCode))
                {
                    this.SymbolWithNoExchangeCode = _selectionSymbol;
                }
            }
            return true;

        }

        /// <summary>
        /// Requests account filter list by the filter type of Options.
        /// </summary>
        private void LoadAccounts()
        {
            // Only accounts that pass the Options filter are requested; the answer arrives in
            // OnFilteredAccountsRequestComplete.
            var accountServiceRequest =
                new Request<AccountFilterRequest, ResponseWrapper<ICollectionView>>(
                    AccountFilterRequest.Options, OnFilteredAccountsRequestComplete);
            accountServiceRequest.Invoke(AccountService.Value);
        }
 
        private void OnFilteredAccountsRequestComplete(Response<AccountFilterRequest, ResponseWrapper<ICollectionView>> response)
        {
            // NoDataFound counts as success, so an empty account view is still applied.
            if (response != null && response.Result != null &&
                (response.Result.Status == ResponseStatusCode.Success || response.Result.Status == ResponseStatusCode.NoDataFound))
            {
                SetTradableAccountListInternal(response.Result.Response);
                SetSelectedAccountIfNull();
            }
            else
            {
                // On failure the current account list and selection stay as they were.
                Logger.Error(MethodBase.GetCurrentMethod(), "Account request failed.");
            }
        }

        /// <summary>
        /// The order is the account saved in the local context, then the global default account,
        /// then the first account in the list.
        /// </summary>
        private void SetSelectedAccountIfNull()
        {
            UISync.Post(() =>
            {
                if (this.Accounts != null && this.Accounts.Count > 0)
                {
                    // Reads only the first local context entry, so a non-null LocalContext is
                    // expected to have at least one entry.
                    if (this.LocalContext != null && !string.IsNullOrEmpty(this.LocalContext[0].AccountNumber))
                    {
                        SelectedAccount = Accounts.FirstOrDefault(acct => acct.Number.Equals(this.LocalContext[0].AccountNumber));
                    }

                    if (this.SelectedAccount == null && _globalPreferences != null)
                    {
                        SelectedAccount = Accounts.FirstOrDefault(acct => acct.Number.Equals(_globalPreferences.DefaultAccountNumber));
                    }

                    if (this.SelectedAccount == null)
                    {
                        SelectedAccount = Accounts[0];
                    }
                }
            });
        }

        /// <summary>
        /// The handler is detached from the old view first; otherwise changes in a replaced view
        /// would still raise Accounts notifications.
        /// </summary>
        private void SetTradableAccountListInternal(ICollectionView view)
        {
            if (_accounts != null)
            {
                _accounts.CollectionChanged -= this.OnAccountCollectionViewChanged;
            }

            _accounts = view;

            if (_accounts != null)
            {
                _accounts.CollectionChanged += this.OnAccountCollectionViewChanged;
            }

            // Raised even when the new view is null, so bindings see the cleared list.
            RaisePropertyChanged(AccountsPropertyChangedEventArgs);
        }

        /// <summary>
        /// Any add, remove or reset in the account view is passed on as a change to Accounts.
        /// </summary>
        void OnAccountCollectionViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(AccountsPropertyChangedEventArgs);
        }
 
        /// <summary>
        /// Positions and messages are cleared first, so with no account or symbol the list stays
        /// empty and shows the default message.
        /// </summary>
        private void RequestOptionSummaryData()
        {
            _optionPositions.Clear();
            this.SelectedOptionPositions.Clear();
            PositionEmptyText = DefaultPositionsMessage;
            PositionsErrorMessage = string.Empty;

            if (SelectedAccount != null && !string.IsNullOrWhiteSpace(this.SelectionSymbol))
            {
                // A leading period is dropped from the symbol, so ".ABC" is sent as "ABC".
                OptionSummaryRequest requestKey = new OptionSummaryRequest()
                {
                    AccountNumber = SelectedAccount.Number,
                    Symbol = this.SelectionSymbol.StartsWith(".") ? this.SelectionSymbol.Remove(0, 1) : this.SelectionSymbol
                };

                // The request is kept in a field while the positions service works on it; the
                // reply goes to OnOptionSummaryResponseReceived.
                _positionListRequest = new Request<OptionSummaryRequest, ResponseWrapper<List<Strategy>>>(requestKey, OnOptionSummaryResponseReceived);

                _positionListRequest.Invoke(_positionsService);
            }
        }
        #endregion // Miscellaneous methods
    }
}
