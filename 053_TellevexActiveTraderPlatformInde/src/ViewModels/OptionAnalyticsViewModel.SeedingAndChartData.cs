/*
 * Seeds the profit/loss calculator with a position taken from the launch input, handles the chart,
 * volatility preset and analytics responses, and keeps this view model and OCViewModel in step
 * through property-changed handlers. Seeding waits until both the option chain and the option
 * summary have arrived. It then either selects matching existing positions or opens the
 * simulated-positions window with a strategy built from the launch input. Chart responses derive
 * at most two break-even price targets from the expiration P/L curve, unless the user moved
 * targets earlier. In that case _arePriceTargetsChanged and _persistedPriceTargets make the
 * earlier targets carry over into the new chart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;
using Tellevex.Ralrivik.Commons.Composition;
using Infragistics.Controls.Charts;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Input;
using Telerik.Windows.Data;
using Point = System.Windows.Point;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {

        /// <summary>
        /// Builds the seed strategy from either the launch symbol or the LocalContext rows. If any
        /// existing position has a leg whose symbol is among the seeded ones, that position is
        /// selected, and so is every leg when it is expandable. When no position matches, the
        /// simulated-positions window opens with the built strategy.
        /// </summary>
        private void CreateSimulatedPositions()
        {
            // Being on any tab other than the P/L calculator also marks seeding as over. So
            // leaving that tab before seeding runs means seeding is skipped from then on.
            if (SelectedTab != OptionAnalyticsTab.ProfitLossCalculator || _isSeedingOver)
            {
                _isSeedingOver = true;
                return;
            }

            // When both a symbol and a context are present, the symbol branch below wins.
            bool isSymbolLaunched = !string.IsNullOrWhiteSpace(_optionSymbol);
            bool isContextLaunched = LocalContext.Count > 0 && LocalContext[0][StrategyColumnId] != null;
                        
            // Returns without setting _isSeedingOver, so a later call can retry once both
            // responses have arrived.
            if (!_isOptionChainReceived || !_isOptionSummaryReceived || (!isSymbolLaunched && !isContextLaunched)) return;

            List<string> optionSymbols = new List<string>();
            StrategyPositionItemData strategyPosition = null;

            if (isSymbolLaunched)
            {
                strategyPosition = GetSeedingStrategyBySymbol(ref optionSymbols);
            }
            else
            {
                strategyPosition = GetSeedingStrategyByContext(ref optionSymbols);
            }

            // Any mini option among the seeded symbols stops seeding and also leaves
            // _isSeedingOver unset.
            if (optionSymbols.Any(symb => IsMiniOption(symb))) return;

            var isSeedingByStrategy = true;

            if (strategyPosition != null)
            {
                if (OptionPositions.Count > 0 && optionSymbols.Count > 0)
                {
                    foreach (var op in OptionPositions)
                    {
                        if (op.StrategyLegs != null && strategyPosition.StrategyLegs != null)
                        {
                            // Symbol launches accept any position that has a matching leg. Context
                            // launches also require the position's leg count to equal the seeded
                            // strategy's leg count.
                            if (isSymbolLaunched || (isContextLaunched && strategyPosition.StrategyLegs.Count == op.StrategyLegs.Count))
                            {
                                // Matching is by exact symbol string. Context-built symbols have
                                // the form "-", underlying, yyMMdd, C or P, then strike, so they
                                // only match legs whose symbols use that same text.
                                var nSleg = op.StrategyLegs.Where(c => optionSymbols.Contains(c.Leg.Symbol)).ToList();
                                if (nSleg != null && nSleg.Count > 0)
                                {
                                    SelectedOptionPositions.Add(op);
                                    op.IsSelected = true;

                                    if (op.IsExpandable)
                                    {
                                        foreach (var sleg in op.StrategyLegs)
                                        {
                                            sleg.IsSelected = true;
                                            SelectedOptionPositions.Add(sleg);
                                        }
                                    }

                                    // Several positions can be selected. A single match is enough
                                    // to suppress the simulated window.
                                    isSeedingByStrategy = false;
                                }
                            }
                        }
                    }
                }

                if (isSeedingByStrategy)
                {
                    UISync.Send(() => OpenSimulatedPositionsWindow(null, false, strategyPosition));
                }
                else
                {
                    // Clearing the flag first makes the next chart response compute fresh
                    // break-even targets instead of reusing persisted ones.
                    _arePriceTargetsChanged = false;
                    ProcessSelectedOptionPositions();
                    PopulatePositionsFlattenedList(OptionPositions.ToList());
                }

                _isSeedingOver = true;
            }
        }

        /// <summary>
        /// To pass the mapped strategy to MLO
        /// </summary>
        /// 
        private string GetMLOStrategy(string strategy)
        {
            var mlostrategy = strategy;
            // The comparisons are case-sensitive. For example, "Vertical" becomes "Spread" and
            // "Iron Condor" becomes "Condor", while "Buy Write", "Custom" and any other name pass
            // through unchanged.
            if ("Ratio".Equals(mlostrategy) || "Calendar".Equals(mlostrategy) || "Diagonal".Equals(mlostrategy) || "Vertical".Equals(mlostrategy))
            {
                mlostrategy = "Spread";
            }
            else if ("Strangle".Equals(mlostrategy))
            {
                mlostrategy = "Straddle";
            }
            else if ("Iron Condor".Equals(mlostrategy))
            {
                mlostrategy = "Condor";
            }
            return mlostrategy;
        }

        /// <summary>
        /// Row 0 of LocalContext carries the strategy name. Each row from 1 onward describes one
        /// option leg, read from the MLOExpiration, MLOStrike, CallPut and MLOQuantity entries.
        /// Every leg that has an expiration adds its built symbol to optionSymbols for matching in
        /// CreateSimulatedPositions.
        /// </summary>
        private StrategyPositionItemData GetSeedingStrategyByContext(ref List<string> optionSymbols)
        {
            Strategy strategy = new Strategy();
            var strategyName = LocalContext[0][StrategyColumnId] as string;
            strategy.Name = GetMLOStrategy(strategyName);
            // With exactly one option row, a Buy Write first gets a leg for the underlying
            // SelectionSymbol at index 0. The option leg then follows at index 1.
            if ((LocalContext.Count == 2) && strategy.Name.Equals("Buy Write"))
            {
                StrategyLeg strategyLeg = new StrategyLeg();
                strategyLeg.Symbol = SelectionSymbol;
                strategyLeg.LegIndex = strategy.Legs.Count;
                strategy.Legs.Add(strategyLeg);
            }
            for (int i = 1; i < LocalContext.Count; ++i)
            {
                string opSymbol = string.Format("-{0}", SelectionSymbol);
                StrategyLeg strategyLeg = new StrategyLeg();
                // Custom marks every leg Buy to Open. Other strategies set an action only on the
                // first leg, so later legs keep StrategyLeg's default.
                if (strategy.Name.Equals("Custom"))
                {
                    strategyLeg.SelectedAction = "Buy to Open";
                }
                else if (i == 1)
                {
                    strategyLeg.SelectedAction = "Buy to Open";
                }

                if (LocalContext[i]["MLOExpiration"] != null)
                {
                    strategyLeg.ExpirationDate = Convert.ToDateTime(LocalContext[i]["MLOExpiration"]);
                }
                if (LocalContext[i]["MLOStrike"] != null)
                {
                    strategyLeg.Strike = (LocalContext[i]["MLOStrike"]).ToString();
                }
                if (LocalContext[i]["CallPut"] != null)
                {
                    // Any CallPut value starting with "P" becomes Put, and anything else becomes
                    // Call.
                    strategyLeg.CallPutIndicator = (LocalContext[i]["CallPut"]).ToString().StartsWith("P") ? "Put" : "Call";
                }
                // Spread, Custom and Buy Write give every leg a quantity, taken from MLOQuantity
                // or defaulting to 1. Other strategies set a quantity only on the first leg.
                // Convert.ToInt16 throws for values outside the Int16 range or for non-numeric
                // text.
                if (strategy.Name.Equals("Spread") || strategy.Name.Equals("Custom"))
                {
                    if (LocalContext[i]["MLOQuantity"] != null)
                    {
                        strategyLeg.Quantity = Convert.ToInt16(LocalContext[i]["MLOQuantity"]);
                    }
                    else
                    {
                        strategyLeg.Quantity = 1;
                    }
                }
                else if (strategy.Name.Equals("Buy Write"))
                {
                    if (LocalContext[i]["MLOQuantity"] != null)
                    {
                        strategyLeg.Quantity = Convert.ToInt16(LocalContext[i]["MLOQuantity"]);
                    }
                    else
                    {
                        strategyLeg.Quantity = 1;
                    }
                }
                else if (i == 1)
                {
                    if (LocalContext[i]["MLOQuantity"] != null)
                    {
                        strategyLeg.Quantity = Convert.ToInt16(LocalContext[i]["MLOQuantity"]);
                    }
                    else
                    {
                        strategyLeg.Quantity = 1;
                    }
                }
                // Legs without an expiration are still added to the strategy but contribute no
                // symbol. For example, underlying XYZ, a Put and strike "50" give "-XYZ", then the
                // six-digit date, then "P50".
                if (strategyLeg.ExpirationDate.HasValue)
                {
                    opSymbol = string.Format("{0}{1}{2}{3}", opSymbol, strategyLeg.ExpirationDate.Value.ToString("yyMMdd"),
                                             strategyLeg.CallPutIndicator.Substring(0, 1), strategyLeg.Strike);
                    optionSymbols.Add(opSymbol);
                }
                // LegIndex is set to the leg's position in Legs, so indexes stay contiguous from
                // 0.
                strategyLeg.LegIndex = strategy.Legs.Count;
                strategy.Legs.Add(strategyLeg);
            }

            return new StrategyPositionItemData(strategy) { IsSimulatedPosition = true };
        }

        /// <summary>
        /// The single leg is a Buy to Open of quantity 1 copied from the chain entry whose Contract
        /// equals _optionSymbol. If the chain is missing or has no such entry, the strategy has no
        /// legs. The symbol is still added, so matching existing positions can still succeed.
        /// </summary>
        private StrategyPositionItemData GetSeedingStrategyBySymbol(ref List<string> optionSymbols)
        {
            Strategy strategy = new Strategy();
            strategy.Name = "Calls & Puts"; // standin text in the sim position row

            if (_optionChain != null)
            {
                var leg = _optionChain.FirstOrDefault(x => x.Contract.Equals(_optionSymbol));
                if (leg != null)
                {
                    strategy.Legs.Add(
                        new StrategyLeg
                        {
                            SelectedAction = "Buy to Open",
                            Quantity = 1,
                            ExpirationDate = leg.ExpirationDate,
                            Strike = leg.Strike.ToString(),
                            CallPutIndicator = leg.SubType
                        });
                }

            }

            optionSymbols.Add(_optionSymbol);

            return new StrategyPositionItemData(strategy) { IsSimulatedPosition = true };
        }


        private void OnPresetVolatilityDataReceived(Response<OptionAnalyticsChartRequest,
                ResponseWrapper<OptionAnalyticsChart>> response)
        {
            // Successful responses arriving while another tab is shown are dropped without
            // logging.
            if ((response.Result.Status == ResponseStatusCode.OK || response.Result.Status == ResponseStatusCode.PartialSuccess)
                && response.Result.Response != null)
            {
                if (SelectedTab == OptionAnalyticsTab.ProfitLossCalculator || SelectedTab == OptionAnalyticsTab.ProbabilityCalculator)
                {
                    FillVolatilityRanges(response.Result.Response);
                }
            }
            else
            {
                Logger.Error("Error getting volatility preset values");
            }
        }


        /// <summary>
        /// Installs the new chart and fills its PriceTargets either with persisted user targets or
        /// with break-evens from ExpirationSeries. It then subscribes every target to
        /// OnPriceTargetPropertyChanged. On the P/L tab it also refreshes the grid and probability
        /// bar.
        /// </summary>
        private void OnChartDataReceived(Response<OptionAnalyticsChartRequest,
                ResponseWrapper<OptionAnalyticsChart>> response)
        {
            if ((response.Result.Status == ResponseStatusCode.OK || response.Result.Status == ResponseStatusCode.PartialSuccess)
                && response.Result.Response != null)
            {
                PriceTargetCollection persistedHorzTargetsData = null;

                // Persisted targets are used only after the user changed them. The current chart's
                // targets take priority over the stored _persistedPriceTargets.
                if (_arePriceTargetsChanged && OptionChart != null && OptionChart.PriceTargets != null)
                {
                    persistedHorzTargetsData = OptionChart.PriceTargets;
                }
                else if (_arePriceTargetsChanged && _persistedPriceTargets != null)
                {
                    persistedHorzTargetsData = _persistedPriceTargets;
                }

                var chartData = response.Result.Response;
                // The response's dates are replaced with the dates from the request parameters.
                chartData.TodaysDate = response.Params.TodaysDate;
                chartData.EvalDate = response.Params.EvalDate;
                OptionChart = chartData;

                IsExpirationDateVisible = IsOptionData;

                if (OptionChart.ExpirationSeries != null)
                {
                    var pts = OptionChart.ExpirationSeries.Points;

                    // At least two points are needed to form a segment.
                    if (pts != null && pts.Count > 1)
                    {
                        if (persistedHorzTargetsData == null) // fill horizontal targets for the first time or after price targets repopulated
                        {
                            List<double> breakEvenPoints = new List<double>();

                            for (int i = 1; i < pts.Count; ++i)
                            {
                                Point p1 = pts[i - 1];
                                Point p2 = pts[i];
                                // Segments with equal X are skipped, so vertical steps in the
                                // curve add no break-even.
                                if( p1.X != p2.X )
                                {
                                    // second statement to always set a breakeven point if the curve does not cross them (maxminbetweenprices precalc)
                                    if ((p2.Y > 0 && p1.Y < 0) || (p2.Y < 0 && p1.Y > 0))
                                    {
                                        breakEvenPoints.Add(CalculateBreakEventPoint(p1, p2));
                                    }
                                    else if (p2.Y == 0 && p1.Y != 0)
                                    {
                                        breakEvenPoints.Add(p2.X);
                                    }
                                }
                            }

                            // The underlying price comes from the UnderlyingPrice text, parsed
                            // with the current culture, then from the quote's last price, and
                            // otherwise 0.
                            var undPx = !string.IsNullOrWhiteSpace(UnderlyingPrice) ? Convert.ToDouble(UnderlyingPrice) : (Quote != null ? Quote.LastPrice : 0.0);

                            // More than two break-evens are reduced to at most two. For example,
                            // break-evens 40, 45, 55 and 60 with the underlying at 50 give targets
                            // 45 and 55. Break-evens equal to the underlying are dropped.
                            if (breakEvenPoints.Count > 2)
                            {
                                var minPoints = new List<double>();
                                var maxPoints = new List<double>();

                                foreach (var pt in breakEvenPoints.OrderBy(val => val))
                                {
                                    if (pt < undPx)
                                    {
                                        minPoints.Add(pt);
                                    }
                                    else if (pt > undPx)
                                    {
                                        maxPoints.Add(pt);
                                    }
                                }

                                if (minPoints.Count > 0 && maxPoints.Count > 0)
                                {
                                    OptionChart.PriceTargets.Add(new PriceTarget(minPoints.Max()));
                                    OptionChart.PriceTargets.Add(new PriceTarget(maxPoints.Min()));
                                }
                                else if (minPoints.Count > 0 && maxPoints.Count == 0)
                                {
                                    // When all break-evens lie below the underlying, they are
                                    // added in ascending order until PriceTargets holds two. For
                                    // example, 30, 35 and 40 with the underlying at 50 add 30 and
                                    // 35.
                                    foreach (var minp in minPoints)
                                    {
                                        if (OptionChart.PriceTargets.Count >= 2) break;
                                        OptionChart.PriceTargets.Add(new PriceTarget(minp));
                                    }
                                }
                                else if (minPoints.Count == 0 && maxPoints.Count > 0)
                                {
                                    foreach (var maxp in maxPoints)
                                    {
                                        if (OptionChart.PriceTargets.Count >= 2) break;
                                        OptionChart.PriceTargets.Add(new PriceTarget(maxp));
                                    }
                                }
                            }
                            else
                            {
                                // Two or fewer break-evens are added as they are, with no
                                // filtering against the underlying.
                                breakEvenPoints.ForEach(pt => OptionChart.PriceTargets.Add(new PriceTarget(pt)));
                            }

                            // When the curve never reaches zero, the last price becomes the only
                            // target.
                            if (OptionChart.PriceTargets.Count == 0 && Quote != null)
                            {
                                OptionChart.PriceTargets.Add(new PriceTarget(Quote.LastPrice));
                            }
                        }
                        else // fill persisted horizontal targets
                        {
                            foreach (var pp in persistedHorzTargetsData)
                            {
                                OptionChart.PriceTargets.Add(pp);
                            }
                        }

                        foreach (var pp in OptionChart.PriceTargets)
                        {
                            // Each target's property changes recompute the probability bar and
                            // mark the targets as user-changed.
                            pp.PropertyChanged += OnPriceTargetPropertyChanged;
                        }

                        if (SelectedPLChartType == OptionAnalyticsChartType.PLChart)
                        {
                            // Max gain and max loss are computed only for the P/L chart type.
                            OAPositionsHelper.CalculateMaxGainAndMaxLoss(SelectedPosition, OptionChart);
                        }
                    }

                    // Set whenever ExpirationSeries exists, even with fewer than two points. A
                    // null series leaves IsOADataAvailable unchanged.
                    IsOADataAvailable = true;

                    if (SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                    {
                        GetProfitLossGridData();
                        PopulateProbabilityBar();
                    }
                }
            }
            else
            {
                IsOADataAvailable = false;
            }
        }

        /// <summary>
        /// For non-option data, exactly one of the evaluation and today markers is visible: the
        /// evaluation marker when the evaluation date is after today. Option data shows both.
        /// EvaluationDate must have a value here.
        /// </summary>
        private void SetEvalAndTodayDateVisibility()
        {
            if (!IsOptionData)
            {
                IsEvalDateVisible = EvaluationDate.Value > CurrentDate.Date;
                IsTodayDateVisible = !IsEvalDateVisible;
            }
            else
            {
                IsEvalDateVisible = true;
                IsTodayDateVisible = true;
            }
        }

        /// <summary>
        /// The defaults are restored first, so each call depends only on the current dates. For
        /// option data evaluated after expiration, the evaluation and expiration positions swap to
        /// columns 4 and 3 and rows 3 and 2. Non-option data with a visible evaluation date moves
        /// evaluation to row 1.
        /// </summary>
        private void SetRowOrColumnNumberForEvalExpDatesInLegendAndPLChart()
        {
            EvalDateColumnNumberInChartLegend = DefaultEvalDateColumnNumberInLegend;
            EvalDateRowNumberInPLGrid = DefaultEvalDateRowNumberInPLGrid;

            ExpDateColumnNumberInChartLegend = DefaultExpDateColumnNumberInLegend;
            ExpDateRowNumberInPLGrid = DefaultExpDateRowNumberInPLGrid;

            if (IsOptionData)
            {
                if (ExpirationDate != null && EvaluationDate.Value.Date > ExpirationDate.Value.Date)
                {
                    EvalDateColumnNumberInChartLegend = 4;
                    EvalDateRowNumberInPLGrid = 3;

                    ExpDateColumnNumberInChartLegend = 3;
                    ExpDateRowNumberInPLGrid = 2;
                }
            }
            else if (IsEvalDateVisible)
            {
                EvalDateRowNumberInPLGrid = 1;
            }
        }

        /// <summary>
        /// Any change to a price target flags targets as changed and stores the collection for
        /// reuse by the next chart response. It then queries PBar.Data once per target, highest
        /// target first, and passes those results in that order to SetProbBarPercentages. The
        /// evaluation date falls back to CurrentDate when unset.
        /// </summary>
        private void OnPriceTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (OptionChart != null && OptionChart.PriceTargets != null && PBar!= null && PBar.Data!=null )
            {
                var chanceOfSucccess = new List<double>();
                var evalDate = EvaluationDate != null ? EvaluationDate.Value : CurrentDate;

                var targets = OptionChart.PriceTargets.OrderByDescending(pt => pt.Value).ToList();

                _arePriceTargetsChanged = true;
                _persistedPriceTargets = OptionChart.PriceTargets;

                for (int i = 0; i < targets.Count; ++i)
                {
                    var uEquity =2;//Profit and Loss
                    var uChanceOfSucccess = PBar.Data.GetResult(uEquity, 1, evalDate, targets[i].Value);
                    chanceOfSucccess.Add(uChanceOfSucccess);
                }
                SetProbBarPercentages(chanceOfSucccess);
            }
        }

        private void OnOptionAnalyticsReceived(Response<GetAnalyticsRequest,
                ResponseWrapper<ObservableCollection<OptionAnalytics>>> response)
        {
            // An empty analytics list is treated like a failed response and only logged.
            if ((response.Result.Status == ResponseStatusCode.OK || response.Result.Status == ResponseStatusCode.PartialSuccess)
                    && response.Result.Response != null
                    && response.Result.Response.Count > 0)
            {
                PopulateOptionAnalytics(response.Result.Response.ToList());
                OAPositionsHelper.CalculateSummaryData(OptionPositions);

                // Sorting by any column other than strategy, bid or ask requests a re-sort once
                // the analytics values change.
                if (!string.IsNullOrEmpty(_currentSortedColumn)
                        && !_currentSortedColumn.Equals(StrategyColumnId)
                        && !_currentSortedColumn.Equals(BidColumnId)
                        && !_currentSortedColumn.Equals(AskColumnId))
                {
                    NeedToResortPositions = true;
                }
            }
            else
            {
                Logger.Error("Error getting analytics");
            }
        }

        /// <summary>
        /// On the probability tab, edits are pushed into OCViewModel and its matching command is
        /// executed. Then, on any tab, when the input has no validation errors, a chart or
        /// probability refresh and a new analytics request are triggered.
        /// </summary>
        private void OnOptionAnalyticsViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedTab == OptionAnalyticsTab.ProbabilityCalculator)
            {
                if (e.PropertyName.Equals("TargetPrice1"))
                {
                    double firstTarget = 0.0;
                    if (Double.TryParse(TargetPrice1, out firstTarget))
                    {
                        // The command runs only when the parsed value differs, which stops the
                        // echo from OnOCViewModelPropertyChanged writing TargetPrice1 back.
                        if (firstTarget != OCViewModel.FirstTarget)
                        {
                            OCViewModel.FirstTarget = firstTarget;
                            OCViewModel.PriceTargetChangeCommand.Execute();
                        }
                    }
                }
                else if (e.PropertyName.Equals("TargetPrice2"))
                {
                    double secondTarget = 0.0;
                    // A blank second target clears OCViewModel's second target to 0 and always
                    // runs the command. Unparseable text is ignored.
                    if (string.IsNullOrWhiteSpace(TargetPrice2))
                    {
                        OCViewModel.SecondTarget = secondTarget;
                        OCViewModel.PriceTargetChangeCommand.Execute();
                    }
                    else if (Double.TryParse(TargetPrice2, out secondTarget))
                    {
                        if (secondTarget != OCViewModel.SecondTarget)
                        {
                            OCViewModel.SecondTarget = secondTarget;
                            OCViewModel.PriceTargetChangeCommand.Execute();
                        }
                    }
                }
                else if (e.PropertyName.Equals("EvaluationDate"))
                {
                    // Only the date part of OCViewModel's evaluation date is compared, so a change
                    // of time of day alone is not forwarded.
                    if (EvaluationDate != null && EvaluationDate.Value != OCViewModel.EvaluationDate.Date)
                    {
                        OCViewModel.EvaluationDate = EvaluationDate.Value;
                        OCViewModel.EvaluationDateChangeCommand.Execute();
                    }
                }
                else if (e.PropertyName.Equals("Volatility"))
                {
                    double customVolatility = 0.0;
                    // Volatility is forwarded whenever it parses, with no comparison to the
                    // current value.
                    if (Double.TryParse(Volatility, out customVolatility))
                    {
                        OCViewModel.CustomVolatility = customVolatility;
                        OCViewModel.VolatalityChangeCommand.Execute();
                    }
                }
            }

            if (String.IsNullOrWhiteSpace(Error) && !HasErrors)
            {
                if ((e.PropertyName.Equals("Volatility")) ||
                    (e.PropertyName.Equals("EvaluationDate") && EvaluationDate != null) ||
                    (e.PropertyName.Equals("UnderlyingPrice")) ||
                    (e.PropertyName.Equals("IVValue") && IVValue.HasValue))
                {
                    if (!string.IsNullOrWhiteSpace(SelectionSymbol) && Quote != null && _optionPositions.Count > 0)
                    {
                        if (SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)// OK to set live chart here since this condition checks for evaluation date and volatility changes & P/L tab is drawn already.
                        {
                            // On the P/L tab, a volatility change refreshes only the probability
                            // bar. Evaluation date, underlying price and IV changes redraw the
                            // chart.
                            if (e.PropertyName.Equals("Volatility"))// Update probbar only if volatility changes
                                PopulateProbabilityBar();
                            else
                                PopulateChart();
                        }

                        // No request is sent while the evaluation date is being dragged on the
                        // probability tab. OnOCViewModelPropertyChanged sends it when the drag
                        // ends.
                        if ((SelectedTab != OptionAnalyticsTab.ProbabilityCalculator)
                                || !OCViewModel.IsDraggingEvaluationDate)
                        {
                            // Here request happens on P/L tab for evaluation date's control.
                            RequestOptionAnalytics();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OCViewModel changes back into this view model and into the saved tool layout and
        /// LocalContext. Values written here can raise this view model's own handler, whose
        /// comparisons stop the round trip.
        /// </summary>
        private void OnOCViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("EvaluationDate"))
            {
                // DateTime.MinValue is treated as no date and is not copied.
                if (OCViewModel.EvaluationDate != DateTime.MinValue)
                {
                    EvaluationDate = OCViewModel.EvaluationDate;
                }
            }
            else if (e.PropertyName.Equals("IsDraggingEvaluationDate"))
            {
                if (!OCViewModel.IsDraggingEvaluationDate)
                {
                    RequestOptionAnalytics();
                }
            }
            else if (e.PropertyName.Equals("FirstTarget"))
            {
                // ToString and the later Double.TryParse both use the current culture, so the
                // value parses back to the same number.
                TargetPrice1 = OCViewModel.FirstTarget.ToString();
            }
            else if (e.PropertyName.Equals("SecondTarget"))
            {
                // A zero second target, or a blank TargetPrice2, is left as it is, so a target the
                // user cleared stays blank.
                if (OCViewModel.SecondTarget != 0 && !string.IsNullOrWhiteSpace(TargetPrice2))
                {
                    TargetPrice2 = OCViewModel.SecondTarget.ToString();
                }
            }
            else if (e.PropertyName.Equals("SelectedHistoricalDataPeriod"))
            {
                // The period is stored both in the tool layout context and in LocalContext row 0,
                // so both keep the same month count.
                ToolLayoutProperties.ToolContext["SelectedHistoricalDataPeriod"] = OCViewModel.SelectedHistoricalDataPeriod.NumberOfMonths;
                LocalContext[0]["SelectedHistoricalDataPeriod"] = OCViewModel.SelectedHistoricalDataPeriod.NumberOfMonths;
            }
            else if (e.PropertyName.Equals("SelectedStandardDeviations"))
            {
                ToolLayoutProperties.ToolContext["SelectedStandardDeviations"] = OCViewModel.SelectedStandardDeviations.NumberOfStandardDeviations;
                LocalContext[0]["SelectedStandardDeviations"] = OCViewModel.SelectedStandardDeviations.NumberOfStandardDeviations;
            }
            else if (e.PropertyName.Equals("IsProbCalcDataAvailable"))
            {
                // Relays OCViewModel's availability change as this view model's own
                // IsProbCalcDataAvailable notification.
                RaisePropertyChanged(IsProbCalcDataAvailableEventArgs);
            }
        }
    }
}
