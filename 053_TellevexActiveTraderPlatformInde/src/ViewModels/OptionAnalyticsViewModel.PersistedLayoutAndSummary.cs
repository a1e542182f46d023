/*
 * Turns option position and leg data into grid text and picks which profit/loss figure each
 * summary column shows. It also restores saved layout and selection values from the string-keyed
 * ToolLayoutProperties.ToolContext, and handles the option summary response and the strategy leg
 * quote response. When the summary arrives and matches the pending request, it rewires the
 * position change handlers, builds position items, sorts and flattens them, and requests leg
 * quotes. On the P/L tab it then restores the saved selection. When the leg quotes arrive, the
 * quote handler detaches itself and fills in quotes, eval prices, analytics, net bid/ask and theo
 * values before reprocessing the selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Windows;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Collections.Specialized;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.PAL;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using LqPointCalcEngine = DalbeBex.Calculator.OptionCalculator;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        /// <summary>
        /// Maps a column id to display text for one leg row; an id not matched by any case returns
        /// the empty string. Numbers use "#,0.00##", which keeps two to four decimals with group
        /// separators: 1234.5 gives "1,234.50" and 0.12345 gives "0.1235". Missing data shows
        /// different text by column: "--" for NaN-checked values, "0.00" for a missing quote, theo
        /// price or analytics, and empty for a missing implied volatility.
        /// </summary>
        private static string GetLegLevelColumnValue(StrategyLegPositionItemData legPosition, string columnID)
        {
            string legPositionColumnValue = string.Empty;

            switch (columnID)
            {
                case StrategyColumnId:
                    // A non-null description is prefixed with two spaces; a null description
                    // yields the empty string.
                    legPositionColumnValue = (legPosition.Description != null) ? "  " + legPosition.Description : string.Empty;
                    break;
                case QuantityColumnId:
                    legPositionColumnValue = legPosition.Leg.Quantity.ToString();
                    break;
                case BidColumnId:
                    legPositionColumnValue = (legPosition.QuoteData != null && legPosition.QuoteData.Quote != null) ? legPosition.QuoteData.Quote.BidPrice.ToString("#,0.00##") : "0.00";
                    break;
                case AskColumnId:
                    legPositionColumnValue = (legPosition.QuoteData != null && legPosition.QuoteData.Quote != null) ? legPosition.QuoteData.Quote.AskPrice.ToString("#,0.00##") : "0.00";
                    break;
                case EvalPriceColumnId:
                    legPositionColumnValue = (legPosition.Leg != null && !Double.IsNaN(legPosition.Leg.DisplayEvalPrice)) ? legPosition.Leg.DisplayEvalPrice.ToString("#,0.00##") : "--";
                    break;
                case BasisColumnId:
                    legPositionColumnValue = (legPosition.Leg != null && !Double.IsNaN(legPosition.Leg.DisplayBasis)) ? legPosition.Leg.DisplayBasis.ToString("#,0.00##") : "--";
                    break;
                case TheoPriceColumnId:
                    legPositionColumnValue = (legPosition.DisplayTheoPrice == null) ? "0.00" : legPosition.DisplayTheoPrice.Value.ToString("#,0.00##");
                    break;
                case TheoPLColumnId:
                    legPositionColumnValue = (legPosition.OptionAnalyticsData != null && !Double.IsNaN(legPosition.OptionAnalyticsData.TheoPL)) ? legPosition.OptionAnalyticsData.TheoPL.ToString("#,0.00##") : "--";
                    break;
                case ProbProfitColumnId:
                    // Probability of profit uses a percent format, so 0.4567 gives "45.67%". When
                    // analytics or the value is missing, the text is "0.00" with no percent sign.
                    legPositionColumnValue = (legPosition.OptionAnalyticsData != null && legPosition.OptionAnalyticsData.ProbProfit != null) ? legPosition.OptionAnalyticsData.ProbProfit.Value.ToString("#,0.00%") : "0.00";
                    break;
                case UnrealizedGainLossColumnId:
                    legPositionColumnValue = (!Double.IsNaN(legPosition.UnrealizedGainLoss)) ? legPosition.UnrealizedGainLoss.ToString("#,0.00##") : "--";
                    break;
                case ImpliedVolatilityColumnId:
                    legPositionColumnValue = (legPosition.OptionAnalyticsData != null && legPosition.OptionAnalyticsData.ImpliedVolatility != null) ? legPosition.OptionAnalyticsData.ImpliedVolatility.Value.ToString("#,0.00##") : "";
                    break;
                case DeltaColumnId:
                    legPositionColumnValue = (legPosition.OptionAnalyticsData != null) ? legPosition.OptionAnalyticsData.Delta.ToString("#,0.00##") : "0.00";
                    break;
                case GammaColumnId:
                    legPositionColumnValue = (legPosition.OptionAnalyticsData != null) ? legPosition.OptionAnalyticsData.Gamma.ToString("#,0.00##") : "0.00";
                    break;
                case ThetaColumnId:
                    legPositionColumnValue = (legPosition.OptionAnalyticsData != null) ? legPosition.OptionAnalyticsData.Theta.ToString("#,0.00##") : "0.00";
                    break;
                case VegaColumnId:
                    legPositionColumnValue = (legPosition.OptionAnalyticsData != null) ? legPosition.OptionAnalyticsData.Vega.ToString("#,0.00##") : "0.00";
                    break;
                case RhoColumnId:
                    legPositionColumnValue = (legPosition.OptionAnalyticsData != null) ? legPosition.OptionAnalyticsData.Rho.ToString("#,0.00##") : "0.00";
                    break;
            }

            return legPositionColumnValue;
        }

        /// <summary>
        /// Column 1 is the strike. Column 2 shows today's P/L for option data. Otherwise it shows
        /// the eval-date P/L only when EvaluationDate is set and later than CurrentDate.
        /// </summary>
        private string GetPosition(int column)
        {
            switch (column)
            {
                case 1:
                    return StrikePrice;
                case 2:
                    if (IsOptionData)
                        return TodaysProfitLoss;
                    else
                        return (EvaluationDate != null && EvaluationDate.Value > CurrentDate) ? EvalDateProfitLoss : TodaysProfitLoss;
                case 3:
                    // Columns 3 and 4 swap with EvalDateRowNumberInPLGrid. When it is 2, column 3
                    // is the eval-date P/L and column 4 the expiration P/L; any other value
                    // reverses them.
                    return EvalDateRowNumberInPLGrid == 2 ? EvalDateProfitLoss : ExpirationProfitLoss;
                case 4:
                    return EvalDateRowNumberInPLGrid == 2 ? ExpirationProfitLoss : EvalDateProfitLoss;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Restores layout properties from ToolContext. A missing key falls back to a default: both
        /// panels expanded, IV item IVPercentChange, chart TabularReport, and
        /// IncludeExpiredOptions. A present but unparsable chart value leaves the property
        /// unchanged instead of defaulting. IVValue and UnderlyingPrice are left alone when absent.
        /// </summary>
        private void ReadPersistedLayoutData()
        {
            // The (bool) cast expects a boxed bool under this key; any other stored type throws
            // InvalidCastException.
            IsPositionsGridExpanded = base.ToolLayoutProperties.ToolContext["IsPositionsGridExpanded"] != null ? (bool)base.ToolLayoutProperties.ToolContext["IsPositionsGridExpanded"] : true;
            IsSecondaryToolBarExpanded = base.ToolLayoutProperties.ToolContext["IsSecondaryToolBarExpanded"] != null ? (bool)base.ToolLayoutProperties.ToolContext["IsSecondaryToolBarExpanded"] : true;

            if (base.ToolLayoutProperties.ToolContext["SelectedIVItem"] != null)
            {
                // Keys are compared by their string form, so a saved string value matches the
                // enum-like key. FirstOrDefault yields the item type's default when nothing
                // matches.
                SelectedIVItem = IVItems.Where(item => item.Key.ToString() == base.ToolLayoutProperties.ToolContext["SelectedIVItem"].ToString()).FirstOrDefault();
            }
            else
            {
                SelectedIVItem = IVItems.Where(item => item.Key == IVKeys.IVPercentChange).FirstOrDefault();
            }
            if (base.ToolLayoutProperties.ToolContext["IVValue"] != null)
            {
                IVValue = (double?)base.ToolLayoutProperties.ToolContext["IVValue"];
            }

            OptionAnalyticsChartType chartType;
            if (base.ToolLayoutProperties.ToolContext["SelectedPLChartType"] != null)
            { 
                if (Enum.TryParse(base.ToolLayoutProperties.ToolContext["SelectedPLChartType"].ToString(), out chartType))
                {
                    SelectedPLChartType = chartType;
                }
            }
            else
            {
                SelectedPLChartType = OptionAnalyticsChartType.TabularReport;
            }

            PLChartExpiredOption chartExpiredOption;
            if (base.ToolLayoutProperties.ToolContext["SelectedPLChartExpiredOption"] != null)
            {
                if (Enum.TryParse<PLChartExpiredOption>(base.ToolLayoutProperties.ToolContext["SelectedPLChartExpiredOption"].ToString(), out chartExpiredOption))
                {
                    SelectedPLChartExpiredOption = chartExpiredOption;
                }
            }
            else
            {
                SelectedPLChartExpiredOption = PLChartExpiredOption.IncludeExpiredOptions;
            }

            if (base.ToolLayoutProperties.ToolContext["UnderlyingPrice"] != null)
            {
                UnderlyingPrice = base.ToolLayoutProperties.ToolContext["UnderlyingPrice"].ToString();
            }

            if (base.ToolLayoutProperties.ToolContext["EvaluationDate"] != null)
            {
                // The saved date is parsed from its string with Convert.ToDateTime. It is then
                // discarded when it falls before SessionModel.Value.DratefenTime, so an evaluation
                // date earlier than that time is not restored.
                EvaluationDate = Convert.ToDateTime(base.ToolLayoutProperties.ToolContext["EvaluationDate"].ToString());
                if (SessionModel.Value.DratefenTime != null && EvaluationDate != null && DateTime.Compare(EvaluationDate.Value, SessionModel.Value.DratefenTime.Value) < 0)
                {
                    EvaluationDate = null;
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself first, so later property changes on the same response object do not
        /// rerun this work. Quotes are stored before eval prices, analytics, net bid/ask and theo
        /// values are computed from them.
        /// </summary>
        private void OnStrategyLegQuotesResponseChanged(object sender, PropertyChangedEventArgs e)
        {
            _strategyLegsQuoteResponse.PropertyChanged -= OnStrategyLegQuotesResponseChanged;
            PopulateStrategyLegsQuoteItems(_strategyLegsQuoteResponse.QuoteList);
            UpdateEvalPriceOnLegQuoteReceived(OptionPositions.ToList());
            RequestOptionAnalytics();
            // ToList takes a snapshot, and summary rows are skipped because they have no legs of
            // their own to price.
            foreach (StrategyPositionItemData item in _optionPositions.Where(item => item.IsSummaryData == false).ToList())
            {
                if (item.IsStrategy)
                {
                    // Net bid/ask is computed only when every leg has a quote. All returns true
                    // for an empty leg list, so a strategy with no legs is still computed.
                    bool areQuotesAvailable = item.StrategyLegs.All(leg => leg.QuoteData != null && leg.QuoteData.Quote != null);
                    if (areQuotesAvailable)
                    {
                        OAPositionsHelper.CalculateNetBidAsk(item, base.Quote);
                    }
                }
            }

            if (this.SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
            {
                // Theo values are recalculated only on the P/L calculator tab; theo price is
                // computed before theo P/L is updated.
                OAPositionsHelper.CalculateTheoPrice(OptionPositions.ToList());
                OAPositionsHelper.UpdateTheoPL(OptionPositions.ToList());
            }
            ProcessSelectedOptionPositions();

            if (!string.IsNullOrEmpty(_currentSortedColumn))
            {
                // Update the sorting order only of Bid & Ask contents changes
                if (_currentSortedColumn.Equals(BidColumnId) || _currentSortedColumn.Equals(AskColumnId))
                {
                    // Only the flag is set here, and only when the active sort column is bid or
                    // ask, since those are the values that just changed.
                    NeedToResortPositions = true;
                }
            }
        }

        /// <summary>
        /// Handles the positions summary for the current symbol and account. A response is dropped
        /// when no request is pending or its Params are not equal to the pending request's, so a
        /// late answer to an older request is ignored.
        /// </summary>
        private void OnOptionSummaryResponseReceived(Response<OptionSummaryRequest, ResponseWrapper<List<Strategy>>> response)
        {
            if (_positionListRequest == null || response.Params != _positionListRequest.RequestParams)
                return;

            if (response.Result.Status == ResponseStatusCode.SUCCESS || response.Result.Status == ResponseStatusCode.PARTIAL_SUCCESS)
            {
                // Nullify positions change event handler and register with fresh instance of positions data
                if (base.ContextViewModel.Positions != null && base.ContextViewModel.Positions.ContainsKey(_selectedAccount.Number))
                {
                    ((INotifyCollectionChanged)base.ContextViewModel.Positions[_selectedAccount.Number]).CollectionChanged -= OnAccountPositionsCollectionChanged;
                    // Handlers are removed and then re-added on the current account's collection
                    // and positions. Removing first keeps a handler from being attached twice when
                    // another summary arrives for the same account.
                    foreach (Position position in base.ContextViewModel.Positions[_selectedAccount.Number])
                    {
                        ((ObservableObject)position).PropertyChanged -= OnAccountPositionsPropertyChanged;
                    }

                    ((INotifyCollectionChanged)base.ContextViewModel.Positions[_selectedAccount.Number]).CollectionChanged += OnAccountPositionsCollectionChanged;
                    foreach (Position position in base.ContextViewModel.Positions[_selectedAccount.Number])
                    {
                        ((ObservableObject)position).PropertyChanged += OnAccountPositionsPropertyChanged;
                    }
                }

                if (response.Result.Response != null && base.Quote != null)
                {
                    // Position items are built only when the response carries data and a quote is
                    // present. Otherwise the symbol is formatted into the no-positions message.
                    CreateOptionPositionItems(response.Result.Response, false).ForEach(item => AddOptionPosition(item));
                }
                else
                {
                    PositionsErrorMessage = String.Format(NoPositionsErrorMessage, response.Params.Symbol);
                }

                _isOptionSummaryReceived = true;
                // Simulated positions saved in preferences are rebuilt only on the P/L tab and
                // only when at least one is stored.
                if (PLCalcPreferences.SimulatedPositionsPreferences != null && PLCalcPreferences.SimulatedPositionsPreferences.Any() && SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                {
                    PopulateSimulatedPositionsFromPreferences();
                    CreateSimulatedPositions();
                }

                if (_optionPositions != null && _optionPositions.Any())
                {
                    if (this.SelectedTab == OptionAnalyticsTab.ProbabilityCalculator || this.SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                    {
                        if (this.SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                        {
                            // The summary row is added before the default sort and flattening run,
                            // and only on the P/L tab.
                            AddSummaryItem();
                        }

                        // Apply default sorting to populated option positions
                        PositionsDefaultSortCommand.Execute(null);

                        // Build flattened list for master/detail view
                        var optionPositionsSortedDescending = _optionPositions.OrderBy(item => item.DescriptionSortingField).ToList();
                        PopulatePositionsFlattenedList(optionPositionsSortedDescending);

                        // Set last price for security level positions
                        var securityLevelPositions = _optionPositions.Where(item => !item.IsStrategy && !item.IsSummaryData);
                        // Security-level rows, which are neither strategies nor summary rows, take
                        // last, bid and ask straight from the underlying quote.
                        foreach (StrategyPositionItemData item in securityLevelPositions)
                        {
                            item.LastPrice = base.Quote.LastPrice;
                            item.NetBid = base.Quote.BidPrice;
                            item.NetAsk = base.Quote.AskPrice;
                        }
                    }
                }

                // Request quotes for all legs
                RequestStrategyLegQuotes();

                IsOADataAvailable = true;

                if (this.SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                {
                    // Selection is restored last because it reads the flattened list built above.
                    ReadPersistedSelectedOptionPositions();
                }
            }
            else
            {
                // Any status other than success or partial success shows the response's error text
                // and marks analytics data unavailable.
                PositionsErrorMessage = response.Result.ErrorMessage;
                IsOADataAvailable = false;
            }
        }

        /// <summary>
        /// Applies a saved selection only when positions and flattened rows exist and nothing is
        /// selected yet, so an existing selection is never overwritten. Saved data is used only for
        /// the same account; otherwise the first row is selected.
        /// </summary>
        private void ReadPersistedSelectedOptionPositions()
        {
            // Select Persisted option position
            if (OptionPositions != null && OptionPositions.Any() && FlattenedList != null && FlattenedList.Any() && SelectedOptionPositions != null && SelectedOptionPositions.Count == 0)
            {
                if (base.ToolLayoutProperties.ToolContext["PositionsGridSelectedAccount"] != null && SelectedAccount != null && SelectedAccount.Number.ToString() == base.ToolLayoutProperties.ToolContext["PositionsGridSelectedAccount"].ToString())
                {
                    // A saved summary selection is compared against the literal "True" and selects
                    // every flattened row.
                    if (base.ToolLayoutProperties.ToolContext["IsSummaryItemSelected"] != null && base.ToolLayoutProperties.ToolContext["IsSummaryItemSelected"].ToString() == "True")
                    {
                        foreach (var item in FlattenedList)
                            SelectedOptionPositions.Add(item);

                    }
                    else if (base.ToolLayoutProperties.ToolContext["SelectedIds"] != null && base.ToolLayoutProperties.ToolContext["PositionDataCount"] != null && FlattenedList.Count == Int32.Parse(base.ToolLayoutProperties.ToolContext["PositionDataCount"].ToString()))
                    {
                        var selectedIds = base.ToolLayoutProperties.ToolContext["SelectedIds"].ToString();
                        // SelectedIds holds comma-separated entries of the form "positionId" or
                        // "positionId-legIndex". For example, "17,23-2" selects position 17 plus
                        // its legs, and the leg with LegIndex 2 of position 23. Ids and leg
                        // indexes are matched by their string form.
                        var splitIds = selectedIds.Split(',');
                        foreach (var id in splitIds)
                        {
                            var selected = id.Split('-');
                            // An empty entry, such as one left by a trailing comma, splits to an
                            // empty first part and is skipped.
                            if (selected.Length > 0 && string.IsNullOrEmpty(selected[0]) != true)
                            {
                                var result = OptionPositions.Where(pos => pos != null && pos.ID != null && pos.ID.ToString() == selected[0]);
                                foreach (var item in result)
                                {
                                    if (selected.Length > 1 && string.IsNullOrEmpty(selected[1]) != true)
                                    {
                                        if (item.StrategyLegs.Any())
                                        {
                                            var strategyleg = item.StrategyLegs.FirstOrDefault(strategyleg1 => strategyleg1.Leg.LegIndex.ToString() == selected[1]);
                                            if (strategyleg != null)
                                            {
                                                // The parent row is expanded so the selected leg is
                                                // visible in the master/detail grid.
                                                item.IsExpanded = true;
                                                strategyleg.IsSelected = true;
                                                SelectedOptionPositions.Add(strategyleg);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        SelectedOptionPositions.Add(item);
                                        // Legs are added with their position only when it has more
                                        // than one leg. A single-leg position is selected by its
                                        // row alone.
                                        if (item.StrategyLegs != null && item.StrategyLegs.Count > 1)
                                        {
                                            foreach (var leg in item.StrategyLegs)
                                            {
                                                SelectedOptionPositions.Add(leg);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Fallback when the saved data does not fit the current rows: select the
                        // first flattened row and, for a multi-leg position, its legs.
                        SelectedOptionPositions.Add(FlattenedList[0]);
                        if (FlattenedList[0].StrategyLegs != null && FlattenedList[0].StrategyLegs.Count > 1)
                        {
                            foreach (var leg in FlattenedList[0].StrategyLegs)
                            {
                                SelectedOptionPositions.Add(leg);
                            }
                        }
                    }
                }
                else
                {
                    SelectedOptionPositions.Add(FlattenedList[0]);
                    if (FlattenedList[0].StrategyLegs != null && FlattenedList[0].StrategyLegs.Count > 1)
                    {
                        foreach (var leg in FlattenedList[0].StrategyLegs)
                        {
                            SelectedOptionPositions.Add(leg);
                        }
                    }
                    // For a different account, the saved summary flag and ids are cleared so they
                    // are not applied to this account later.
                    base.ToolLayoutProperties.ToolContext["IsSummaryItemSelected"] = null;
                    base.ToolLayoutProperties.ToolContext["SelectedIds"] = null;
                }

                // The selection-dependent processing runs once, after the whole selection has been
                // built.
                ProcessSelectedOptionPositions();
            }
        }
    }
}
