using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Common.Abstractions;
using System.Linq;
using System.Collections.Specialized;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    #region Constructor

    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        #region Protected Methods

        /// <summary>
        /// Request for option chain and subscribe
        /// </summary>
        protected void RequestOptionChain()
        {
            // A new request object replaces the stored one, so replies to an earlier request no
            // longer match in OptionChainReceived.
            var request = new OptionChainRequest(_selectionSymbol, OptionTypes.CallsAndPuts);
            _optionChainRequest = new Request<OptionChainRequest, List<OptionLeg>>(request, OptionChainReceived);

            // Subscribe has an internal flag which will ignore consecutive subscriptions
            QuoteService.Subscribe(_optionChainRequest);
        }

        /// <summary>
        /// To receive option chain response
        /// </summary>
        /// <param name="response">response value</param>
        protected void OptionChainReceived(Response<OptionChainRequest, List<OptionLeg>> response)
        {
            // Replies are used only if they match the current request's symbol and option type.
            // Once StopOptionChainStreaming has cleared the request, every reply is dropped, so a
            // late reply for a symbol that is no longer selected cannot overwrite the chain.
            if (_optionChainRequest != null &&
                _optionChainRequest.RequestParams.RequestSymbol == response.Params.RequestSymbol &&
                _optionChainRequest.RequestParams.OptionType == response.Params.OptionType)
            {
                // An empty chain marks the symbol as non-optionable. Monthly dates are still set,
                // and they come out empty. Simulated positions are not created.
                IsNonOptionable = response.Result.Count() == 0;
                _optionChain = response.Result;

                if (_simPosViewModel != null
                    && _optionChain != null)
                {
                    _simPosViewModel.OptionChain = _optionChain;
                }

                // Weekly expirations are filtered out, so each month contributes at most one date.
                SetMonthlyExpirationDates(response.Result);

                if (!IsNonOptionable)
                {
                    // This flag is set only when the chain has at least one leg. An empty reply
                    // leaves the earlier value unchanged.
                    _isOptionChainReceived = true;
                    
                    CreateSimulatedPositions();
                }
            }
        }

        /// <summary>
        /// Set monthly expiration dates
        /// </summary>
        /// <param name="optionLegs">option legs</param>
        private void SetMonthlyExpirationDates(IEnumerable<OptionLeg> optionLegs)
        {
            if (optionLegs != null)
            {
                // Distinct collapses the many legs (every strike, call and put) that share one
                // expiration into a single date. The query is deferred and is evaluated each time
                // MonthlyExpirationDates is enumerated.
                MonthlyExpirationDates = optionLegs.Where(x => 
                    // Ignore adjusted options.
                    !x.IsAdjustedOption && 
                    x.OptionQuote != null &&
                    // SPX/SPXP options have a monthly expiration date and also a weekly expirationg in the same month.
                    // So ignore weekly expirations by ignoring days
                    x.OptionQuote.Security.OptionExpirationType == ExpirationType.Monthly)
                    .Select(l => l.ExpirationDate).Distinct();
            }
        }

        /// <summary>
        /// Stop option chain streaming
        /// </summary>
        protected void StopOptionChainStreaming()
        {
            if (_optionChainRequest != null)
            {
                // The request is cleared after unsubscribing. A second call then does nothing, and
                // any reply still in flight fails the match check in OptionChainReceived.
                QuoteService.Unsubscribe(_optionChainRequest);
                _optionChainRequest = null;
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// View model property change handler
        /// </summary>
        /// <param name="sender">object of view model</param>
        /// <param name="e">event parameters</param>
        private void OnToolLayoutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Minimizing or restoring the tool layout changes which tools count as in use.
            if (e.PropertyName.Equals("IsMinimized"))
            {
                SetToolsInUse();
            }
        }

        /// <summary>
        /// View model property change handler
        /// </summary>
        /// <param name="sender">object of view model</param>
        /// <param name="e">event parameters</param>
        private void OnContextViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Accounts are reloaded only while a calculator tab is showing. Other tabs skip the
            // reload.
            if (e.PropertyName == "Accounts")
            {
                // If any changes in accounts data has occured.
                if (SelectedTab == OptionAnalyticsTab.ProbabilityCalculator ||
                    SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                {
                    LoadAccounts();
                }
            }
        }

        /// <summary>
        /// Option Analytics Statistics container property change handler
        /// </summary>
        /// <param name="sender">object of option analytics statistics container</param>
        /// <param name="e">event parameters</param>
        private void OnOptionStatisticsContainerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Statistics")
            {
                RaisePropertyChanged(OptionStatisticsPropertyChangedEventArgs);

                OnOptionStatisticsChanged();
            }
        }

        /// <summary>
        /// Option Analytics Statistics container property change handler
        /// </summary>
        private void OnOptionStatisticsChanged()
        {
            // Statistics are loaded only when the cache item is Loaded and holds data. Any other
            // state leaves IsLiveVolDataAvailable unchanged, except NotAvailable, which clears it.
            if (OptionStatisticsItem.State == LiveVolCacheItemState.Loaded &&
                OptionStatisticsItem.Statistics != null)
            {
                this.IsLiveVolDataAvailable = true;

                LoadTradeStatistics(OptionStatisticsItem.Statistics);
            }
            else if (OptionStatisticsItem.State == LiveVolCacheItemState.NotAvailable)
            {
                this.IsLiveVolDataAvailable = false;
            }
        }

        /// <summary>
        /// Account position property change handler
        /// </summary>
        /// <param name="sender">object of account position</param>
        /// <param name="e">event parameters</param>
        private void OnAccountPositionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The match is by substring, so any position whose symbol contains the selection
            // symbol counts, including its option symbols.
            if (e.PropertyName == QuantityColumnId &&
                (sender as Position).Symbol.Contains(SelectionSymbol))
            {
                // We are updated positions collection here, because when trade
                // is placed, account special position property change event is raised. 
                // So we have to update the positions collection which shows all positions.
                // Additionally updating positions collection only in the scope of selection symbol.
                UpdatePositions();
            }
        }

        /// <summary>
        /// Account positions collectoin change handler
        /// </summary>
        /// <param name="sender">object of account positions</param>
        /// <param name="e">event parameters</param>
        private void OnAccountPositionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first new item's symbol is checked. If it matches, every item in the
                // batch is subscribed.
                if (e.NewItems != null && e.NewItems.Count > 0 && 
                    (e.NewItems[0] as Position).Symbol.Contains(SelectionSymbol))
                {
                    foreach (var newItem in e.NewItems)
                    {
                        (newItem as Position).PropertyChanged += OnAccountPositionsPropertyChanged;
                    }

                    // We are updated positions collection here, because when trade
                    // is placed, account special position collection change event is raised. 
                    // So we have to update the positions collection which shows all positions.
                    // Additionally updating positions collection only in the scope of selection symbol.
                    UpdatePositions();
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Only the first old item's symbol is checked. If it matches, every removed item
                // is unsubscribed.
                if (e.OldItems != null && e.OldItems.Count > 0 && 
                    (e.OldItems[0] as Position).Symbol.Contains(SelectionSymbol))
                {
                    foreach (var oldItem in e.OldItems)
                    {
                        (oldItem as Position).PropertyChanged -= OnAccountPositionsPropertyChanged;
                    }

                    // We are updated positions collection here, because when trade
                    // is placed, account special position collection change event is raised. 
                    // So we have to update the positions collection which shows all positions.
                    // Additionally updating positions collection only in the scope of selection symbol.
                    UpdatePositions();
                }
            }
        }

        /// <summary>
        /// To receive updated positions response
        /// </summary>
        /// <param name="response">response value</param>
        private void OnUpdatedPositionsReceived(Response<OptionSummaryRequest, ResponseWrapper<List<Strategy>>> response)
        {
            //List of OptionPositions row which we got from post processing of positions.
            List<StrategyPositionItemData> positionItems = null;
            // Replies for a symbol that is no longer selected are ignored.
            if (!response.Params.Symbol.Equals(SelectionSymbol))
            {
                return;
            }

            if (response.Result.Status == ResponseStatusCode.Success || response.Result.Status == ResponseStatusCode.DataUpdated)
            {
                if (response.Result.Response != null)
                {
                    // This is cleared before merging. ResortStrategyColumn below handles the order
                    // when rows are added or removed.
                    NeedToResortPositions = false;
                    positionItems = CreateOptionPositionItems(response.Result.Response, false);

                    List<StrategyPositionItemData> itemsToRemove = new List<StrategyPositionItemData>();
                    List<StrategyPositionItemData> itemsToAdd = new List<StrategyPositionItemData>();

                    // When the counts are equal, only this branch runs. In that case new service
                    // rows are also queued for adding, and existing rows are refreshed from the
                    // reply.
                    if (_optionPositions.Count >= positionItems.Count)
                    {
                        //Getting list of items that need to add while creating view list of option positions
                        foreach (StrategyPositionItemData item in positionItems)
                        {
                            if (!_optionPositions.Contains(item))
                            {
                                itemsToAdd.Add(item);
                            }
                        }
                        //Getting list of items that need to remove while creating view list of option positions
                        //We have to make sure that it should not consider if view object is SimulatedPosition or SummaryItem object that is created by client
                        var newList = _optionPositions.Where(i => i.IsSimulatedPosition == false && i.IsSummaryData == false);
                        foreach (StrategyPositionItemData item in newList)
                        {
                            // Contains relies on StrategyPositionItemData equality, so a row
                            // survives when the reply holds an equal row even if its quantity
                            // differs.
                            if (!positionItems.Contains(item))
                            {
                                itemsToRemove.Add(item);
                                
                                //Unselecting the current item in the option positions data grid if it is removed from the service response.
                                if (item.IsSelected)
                                {
                                    SelectedOptionPositions.Remove(item);
                                }
                                else if(item.IsExpandable)
                                {
                                    foreach (StrategyLegPositionItemData row in item.StrategyLegs)
                                    {
                                        if (row.IsSelected)
                                        {
                                            SelectedOptionPositions.Remove(row);
                                        }
                                    }
                                }

                                // With nothing left selected, the chart and profit/loss table are
                                // cleared. If one plain position row remains selected, it is
                                // reprocessed for the chart.
                                if (SelectedOptionPositions.Count == 0)
                                {
                                    OptionChart = null;
                                    Action clearProfitLossItems = delegate
                                    {
                                        ProfitLossItems.Clear();
                                    };

                                    // ProfitLossItems is bound to the view, so it is cleared on
                                    // the UI thread. Send blocks until that finishes.
                                    if (UISync.IsUIThread)
                                    {
                                        clearProfitLossItems();
                                    }
                                    else
                                    {
                                        UISync.Send(clearProfitLossItems.Invoke);
                                    }
                                    IsProfitLossAvailable = false;
                                }
                                else if (SelectedOptionPositions.Count == 1 && 
                                    !SelectedOptionPositions[0].IsLegData && 
                                    !SelectedOptionPositions[0].IsStrategy)
                                {
                                    ProcessSelectedOptionPositions();
                                }
                            }
                            else
                            {
                                // Here oldItem is the row from the service reply and item is the
                                // displayed row. The displayed row takes the new values when the
                                // quantity changed, or when both quantities are zero.
                                StrategyPositionItemData oldItem = positionItems.Where(obj => obj.Equals(item)).SingleOrDefault();

                                if (oldItem != null)
                                {
                                    if (oldItem.TotalQuantity != item.TotalQuantity ||
                                        (oldItem.TotalQuantity == 0 && item.TotalQuantity == 0))
                                    {
                                        item.CopyFrom(oldItem);
                                    }
                                }
                            }
                        }
                    }
                    else if ((_optionPositions.Count <= positionItems.Count))
                    {
                        //Getting list of items that need to add while creating view list of option positions
                        foreach (StrategyPositionItemData item in positionItems)
                        {
                            if (!_optionPositions.Contains(item))
                            {
                                itemsToAdd.Add(item);
                            }
                            else
                            {
                                // Only an existing displayed row whose quantity differs is
                                // refreshed. New rows are queued and added later on the UI thread.
                                StrategyPositionItemData oldItem = _optionPositions.Where(obj => obj.Equals(item)).SingleOrDefault();
                                if (oldItem != null && oldItem.TotalQuantity != item.TotalQuantity)
                                {
                                    oldItem.CopyFrom(item);
                                }
                            }
                        }
                    }

                    // All changes to the bound collection happen in one delegate that runs on the
                    // UI thread. Removals run before additions.
                    Action updateOptionPositions = delegate
                    {
                        //Remove item from current list.
                        if (itemsToRemove.Count > 0)
                        {
                            foreach (StrategyPositionItemData item in itemsToRemove)
                            {
                                _optionPositions.Remove(item);
                            }

                            // If only the summary row is left, it is removed as well, and the
                            // no-positions message is shown.
                            if (_optionPositions.Where(item => !item.IsSummaryData).Count() == 0)
                            {
                                RemoveSummaryItem();
                                this.PositionsErrorMessage = string.Format(NoPositionsErrorMessage, response.Params.Symbol);
                            }
                        }

                        //Add an item to current list.
                        if (itemsToAdd.Count > 0)
                        {
                            foreach (StrategyPositionItemData item in itemsToAdd)
                            {
                                AddOptionPosition(item);
                            }

                            StrategyPositionItemData option = _optionPositions.Where(item => item.IsSummaryData).SingleOrDefault();

                            // Create summary item in acquiring state if it is null and selected tab is profit loss calculator
                            if (option == null && SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                            {
                                AddSummaryItem();
                            }

                            PositionsErrorMessage = string.Empty;
                        }
                    };

                    if (UISync.IsUIThread)
                    {
                        updateOptionPositions();
                    }
                    else
                    {
                        UISync.Send(updateOptionPositions.Invoke);
                    }

                    //Explicitly resort the positions table again after add and remove operation only if 
                    //current sort column is 'Strategy' column.
                    if (itemsToAdd.Count > 0 || itemsToRemove.Count > 0)
                    {
                        // The table is resorted only when no sort column is set or the sort is by
                        // Strategy. Other sort columns are left alone.
                        if (string.IsNullOrEmpty(_currentSortedColumn) || _currentSortedColumn.Equals(StrategyColumnId))
                        {
                            this.ResortStrategyColumn();
                        }

                        itemsToAdd.Clear();
                        itemsToRemove.Clear();
                    }

                    // Leg quotes are requested again after every successful merge, including
                    // merges that changed nothing.
                    RequestStrategyLegQuotes();
                }
                else
                {
                    // A reply with no positions keeps the table if it holds only simulated or
                    // summary rows. Only their leg quotes are refreshed.
                    if (_optionPositions.Count > 0 && 
                        _optionPositions.All(pos => pos.IsSimulatedPosition || pos.IsSummaryData))
                    {
                        RequestStrategyLegQuotes();
                        return;
                    }

                    OptionChart = null;

                    // Otherwise all positions, selections and profit/loss rows are dropped on the
                    // UI thread.
                    Action clearPositions = delegate
                    {
                        this.ProfitLossItems.Clear();
                        this.SelectedOptionPositions.Clear();
                        _optionPositions.Clear();
                    };

                    if (UISync.IsUIThread)
                    {
                        clearPositions();
                    }
                    else
                    {
                        UISync.Send(clearPositions.Invoke);
                    }
                    this.PositionsErrorMessage = string.Format(NoPositionsErrorMessage, response.Params.Symbol);
                    this.IsProfitLossAvailable = false;
                }
            }
        }

        /// <summary>
        /// Option bar data prices received handler
        /// </summary>
        /// <param name="response">response of service</param>
        private void OnBarDataPricesReceived(Response<OptionAnalyticsProbabilityBarRequest, ResponseWrapper<OptionAnalyticsProbabilityBarData>> response)
        {
            // Bar data is ignored until a chart exists. It is also ignored when the profit/loss
            // tab is not selected.
            if (OptionChart != null)
            {
                if (response.Result.Status == ResponseStatusCode.Success || response.Result.Status == ResponseStatusCode.DataUpdated)
                {
                    if (response.Result.Response != null && this._selectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                    {
                        PBar = response.Result.Response;

                        // Listeners are notified before the percentages are set from the new data.
                        if (PBarProbabilityOfProfitValueChanged != null)
                        {
                            PBarProbabilityOfProfitValueChanged(this, EventArgs.Empty);
                        }

                        SetProbBarPercentages(PBar.ProbPercentValues);
                    }
                }
            }
        }

        /// <summary>
        /// To check whether it is mini option or not
        /// </summary>
        /// <param name="symbol">selection option symbol value</param>
        /// <returns>true - if it is mini option else false</returns>
        private bool IsMiniOption(string symbol)
        {
            bool isMiniOption = false;

            // The contract part starts at the first digit. Everything up to the first 'C' or 'P'
            // after it is then tested. For example, a part "8123456" (7 characters, starting with
            // 8) counts as mini, as does "10123456" (8 characters, starting with 10). A symbol
            // with no digit, or no C or P after it, returns false.
            int firstDigitIndex = symbol.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
            if (firstDigitIndex > -1)
            {
                string contractSymbol = symbol.Substring(firstDigitIndex);
                int callPutIndex = contractSymbol.IndexOfAny(new char[] { 'C', 'P' });
                if (callPutIndex > -1)
                {
                    string contractPart = contractSymbol.Substring(0, callPutIndex);
                    if ((contractPart.Length == 7 && "7,8,9".Contains(contractPart[0])) ||
                        (contractPart.Length == 8 && "10,11".Contains(contractPart.Substring(0, 2))))
                    {
                        isMiniOption = true;
                    }
                }
            }

            return isMiniOption;
        }

        /// <summary>
        /// Add summary option position into collection
        /// </summary>
        private void AddSummaryItem()
        {
            //Remove previous summary item if any
            this.RemoveSummaryItem();

            // The true argument creates the summary row, and RemoveSummaryItem first makes sure
            // there is only one.
            StrategyPositionItemData summary = new StrategyPositionItemData(true);
            OptionPositions.Add(summary);
        }

        /// <summary>
        /// Remove summary option position from *collection
        /// </summary>
        private void RemoveSummaryItem()
        {
            StrategyPositionItemData summaryData = OptionPositions.Where(item => item.IsSummaryData).SingleOrDefault();
            if (summaryData != null)
            {
                OptionPositions.Remove(summaryData);
            }
        }

        /// <summary>
        /// Get interval to plot chart
        /// </summary>
        /// <param name="startPoint">X axis start value</param>
        /// <param name="lastPoint">X axis last value</param>
        /// <returns>interval to plot chart</returns>
        private double GetIntervalToPlotChart(double startPoint, double lastPoint)
        {
            // The span is divided into about ten steps and snapped down to the largest table value
            // below that step. For 0 to 37, the step is 3.7; the first table value above it is 5,
            // so 2.5 is used. A step below 0.0001 or at least 50 is used as computed, with no
            // snapping.
            var interval = (lastPoint - startPoint) / 10;
            double[] data = { 0.0001, 0.001, 0.01, 0.02, 0.05, 0.1, 0.25, 0.5, 1, 2.5, 5, 10, 25, 50 };
            var intervalIndex = -1;
            for (int i = 0; i < data.Count(); i++)
            {
                if (interval - data[i] < 0)
                {
                    intervalIndex = i;
                    break;
                }
            }

            var plottingInterval = (intervalIndex < 1) ? interval : data[intervalIndex - 1];
            
            return plottingInterval;
        }

        /// <summary>
        /// Genereate X axis points for given X-axis user selection range
        /// </summary>
        /// <param name="startPoint">start point for X Axis</param>
        /// <param name="lastPoint">last point for X Axis</param>
        /// <returns>List of X axis points</returns>
        private List<double> GenerateXAxisPointsOnZoomSelection(double startPoint, double lastPoint)
        {
            int roundingOffset = 2;
            double midInterval = this.GetIntervalToPlotChart(startPoint, lastPoint);
            // These exact comparisons work because the value is returned straight from the table.
            // For the two finest steps, the range is cut to ten steps past the start, and more
            // decimal places are kept so the points stay distinct.
            if (midInterval == 0.001)
            {
                roundingOffset = 3;
                lastPoint = (10 * midInterval) + startPoint;
            }
            else if (midInterval == 0.0001)
            {
                roundingOffset = 4;
                lastPoint = (10 * midInterval) + startPoint;
            }

            // Round off.
            lastPoint = Math.Round(lastPoint, roundingOffset);

            var xPoints = new List<double>();
            double i = startPoint;
            // Adding the step repeatedly builds up floating-point error. Each point is rounded,
            // and Distinct removes any duplicates the rounding produces. The end point is included
            // only if the running sum does not pass the rounded last point.
            while (i <= lastPoint)
            {
                xPoints.Add(Math.Round(i, roundingOffset));
                if (i + midInterval <= i)
                {
                    break;
                }
                i = i + midInterval;
            }

            return xPoints.Distinct().ToList();
        }

        /// <summary>
        /// Populate profit loss item with user seleted data points
        /// </summary>
        /// <param name="lowerPoint">lower data point</param>
        /// <param name="upperPoint">upper data point</param>
        private void PopulateProfitLossItemsWithUserSelectedDataPoints(double lowerPoint, double upperPoint)
        {
            // The bounds are ordered so that a drag in either direction gives the same range.
            var lowerX = Math.Min(lowerPoint, upperPoint);
            var upperX = Math.Max(lowerPoint, upperPoint);
            List<double> xPoints = this.GenerateXAxisPointsOnZoomSelection(lowerX, upperX);

            var todaySeries = this.OptionChart.TodaysDateSeries;
            var evalSeries = this.OptionChart.EvalDateSeries;
            var expSeries = this.OptionChart.ExpirationSeries;

            // The table and all three series are cleared before refilling. The underlying-price
            // row is added first, so it comes before the strike rows.
            this.ProfitLossItems.Clear();

            todaySeries.Points.Clear();
            evalSeries.Points.Clear();
            expSeries.Points.Clear();

            ProfitLossTableUnderlyingItem underlyingPrice = FillProfitLossTableUnderlyingItem();

            double xPoint;
            ProfitLossTableStrikeItem myPoint;
            foreach (double point in xPoints)
            {
                xPoint = point;
                myPoint = new ProfitLossTableStrikeItem();
                myPoint.StrikePrice = xPoint;
                if (this.OptionChart.Data != null)
                {
                    // The first argument 1 is passed the same way for every series and price in
                    // this file.
                    myPoint.TodayProfitLoss = OptionChart.Data.GetResult(1, todaySeries.Id, xPoint);
                    myPoint.EvalDateProfitLoss = OptionChart.Data.GetResult(1, evalSeries.Id, xPoint);
                    myPoint.ExpirationProfitLoss = OptionChart.Data.GetResult(1, expSeries.Id, xPoint);

                    todaySeries.Points.Add(new Point(xPoint, myPoint.TodayProfitLoss));
                    evalSeries.Points.Add(new Point(xPoint, myPoint.EvalDateProfitLoss));
                    expSeries.Points.Add(new Point(xPoint, myPoint.ExpirationProfitLoss));
                }
                myPoint.IsExpirationDateVisible = IsExpirationDateVisible;
                myPoint.IsEvalDateVisible = IsEvalDateVisible;
                myPoint.IsTodayDateVisible = IsTodayDateVisible;
                myPoint.EvalDateRowNumber = this.EvalDateRowNumberInPLGrid;
                myPoint.ExpDateRowNumber = this.ExpDateRowNumberInPLGrid;
                myPoint.IsOption = IsOptionData;
                this.ProfitLossItems.Add(myPoint);
            }

            // The series are re-added after their points are rebuilt, in the order today,
            // evaluation date, expiration.
            this.OptionChart.ChartSeries.Clear();
            this.OptionChart.ChartSeries.Add(todaySeries);
            this.OptionChart.ChartSeries.Add(evalSeries);
            this.OptionChart.ChartSeries.Add(expSeries);

            this.FindNearestStrike(underlyingPrice);

            if (SelectedDataPointChanged != null)
            {
                SelectedDataPointChanged(this, null);
            }
        }

        /// <summary>
        /// Prepare Profitloss model for underlying price
        /// </summary>
        /// <returns>profitloss table underlying price</returns>
        private ProfitLossTableUnderlyingItem FillProfitLossTableUnderlyingItem()
        {
            ProfitLossTableUnderlyingItem underlyingItem = new ProfitLossTableUnderlyingItem()
            {
                UnderlyingPrice = !string.IsNullOrWhiteSpace(UnderlyingPrice) ? Convert.ToDouble(UnderlyingPrice) : this.Quote.LastPrice,
                IsExpirationDateVisible = IsExpirationDateVisible,
                IsEvalDateVisible = IsEvalDateVisible,
                IsTodayDateVisible = IsTodayDateVisible,
                ExpDateRowNumber = ExpDateRowNumberInPLGrid,
                EvalDateRowNumber = EvalDateRowNumberInPLGrid,
                IsOption = IsOptionData,
            };

            if (this.OptionChart.Data != null)
            {
                underlyingItem.TodayProfitLoss = OptionChart.Data.GetResult(1, OptionChart.TodaysDateSeries.Id, underlyingItem.UnderlyingPrice);
                underlyingItem.EvalDateProfitLoss = OptionChart.Data.GetResult(1, OptionChart.EvalDateSeries.Id, underlyingItem.UnderlyingPrice);
                underlyingItem.ExpirationProfitLoss = OptionChart.Data.GetResult(1, OptionChart.ExpirationSeries.Id, underlyingItem.UnderlyingPrice);
            }
            
            ProfitLossItems.Add(underlyingItem);

            return underlyingItem;
        }

        #endregion Private Methods
    }

    #endregion Constructor
}
