/*
 * Builds and sends the option-analytics service requests behind this view model: preset volatility
 * data, the profit/loss chart, the probability bar and the per-position analytics grid. Each
 * Populate or Request method checks view-model state, builds a request object from the selected
 * positions and hands it, with an On...Received callback, to a Request wrapper invoked against
 * _oaService. GetChartRequestObject and GetOptionAnalayticsRequest flatten positions into parallel
 * comma-joined symbol, quantity and price or investment strings whose entries must line up by
 * index. PopulateProbabilityBar reads OptionChart's price targets, so it does nothing until a
 * chart exists.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Telerik.Windows.Controls;

#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    ///   View Model for the Option Analytics
    /// </summary>
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
    #region Methods

        /// <summary>
        ///   Populates the list of preset voilatile before
        ///   start
        /// </summary>
        private void PopulatePresetVolatility() {
            // Without a valid quote nothing is requested, and the presets stay as they are.
            if (Quote != null && Quote.IsValidQuote) {

                // if the initial value is not loaded yet, load it before populating summary information.
                if(VolatilityPresets == null || VolatilityPresets.Count == 0) {
                    // The request carries a single security: the selected symbol with the current
                    // quote's security type.
                    var securities = new List<Security>();
                    securities.Add(new Security() {
                        Symbol = this.SelectionSymbol,
                        Type = Quote.Security.Type
                    });
                    var request = new OptionAnalyticsChartRequest() {
                        ChartType = OptionAnalyticsChartType.PriceVsProbability,
                        SeriesType = OptionAnalyticsChartSeriesType.Weekly,
                        Securities = securities
                    };

                    // The Request wrapper pairs the request with its callback, and Invoke sends it
                    // through _oaService; the wrapped response is handed to
                    // OnPresetVolatilityDataReceived.
                    var preSetRsvolService = new Request<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>>(request, OnPresetVolatilityDataReceived);
                    preSetRsvolService.Invoke(_oaService);
                }
            }
        }

        /// <summary>
        ///   Populates the chart with given quote
        /// </summary>
        private void PopulateChart() {
            // The zoom is reset on every call, including calls that end up clearing the chart.
            ResetZoomStatus();
            // Handlers are detached from the old price targets so that targets belonging to a
            // replaced chart stop calling OnPriceTargetPropertyChanged.
            if(OptionChart != null) {
                foreach(var priceTarget in OptionChart.PriceTargets) {
                    priceTarget.PropertyChanged -= OnPriceTargetPropertyChanged;
                }
            }

            // If there are no selected positions, the view has errors or the security is pink
            // sheets, the chart is cleared and no request is sent.
            if(SelectedOptionPositions == null || SelectedOptionPositions.Count <= 0 || HasErrors || IsPinkSheets) {
                OptionChart = null;
                return;
            }
            // A chart is requested only when there is an evaluation date and analytics data is
            // available; otherwise the chart is cleared at the else branch.
            if(EvaluationDate.HasValue && IsOADataAvailable) {

                // we should request chart for each item in option chain, create a new request even when ports changes
                var chartObj = GetChartRequestObject();
                // GetChartRequestObject returns null when a leg lacks a symbol or quote, or when
                // no security was collected; in that case no request is sent and the current
                // OptionChart is left unchanged.
                if(chartObj != null) {
                    var optionChartService = new Request<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>>(chartObj, OnChartDataReceived);
                    optionChartService.Invoke(_oaService);
                }

            } else {
                OptionChart = null;
            }
        }

        /// <summary>
        /// Populates the probability bar.
        /// </summary>

        private void PopulateProbabilityBar() {
            // The price targets are read from OptionChart, so there is nothing to send until a
            // chart has been received.
            if (Quote == null || OptionChart == null) {
                return;
            }
            // When no evaluation date is set, the chart date falls back to CurrentDate.
            var postModel = new OptionAnalyticsProbabilityBarRequest {
                ChartDate = EvaluationDate.HasValue ? EvaluationDate.Value : CurrentDate,
                UnderlyingSecurity = Quote.Security,
                VolatilityPeriod = OAPositionsHelper.GetVolPeriodCode(SelectedVolatilityPreset)
            };

            double vol;
            // Volatility is held as text; if it does not parse, the request's Volatility keeps its
            // default value.
            if (double.TryParse(Volatility, out vol))
            {
                postModel.Volatility = vol;    
            }
            
            // With one target, only Price1 is set. With two, Price1 gets the higher value and
            // Price2 the lower: targets 40 and 55 give Price1 55 and Price2 40. With zero targets,
            // or more than two, no prices are sent.
            if (OptionChart.PriceTargets.Count == 1) {
                postModel.Price1 = OptionChart.PriceTargets[0].Value;
            } else if (OptionChart.PriceTargets.Count == 2) {
                if (OptionChart.PriceTargets[0].Value > OptionChart.PriceTargets[1].Value) {
                    postModel.Price1 = OptionChart.PriceTargets[0].Value;
                    postModel.Price2 = OptionChart.PriceTargets[1].Value;
                } else {
                    postModel.Price1 = OptionChart.PriceTargets[1].Value;
                    postModel.Price2 = OptionChart.PriceTargets[0].Value;
                }
            }

            var requestObject = new Request<OptionAnalyticsProbabilityBarRequest, ResponseWrapper<OptionAnalyticsProbabilityBarData>>(postModel, OnBarDataPricesReceived);

            requestObject.Invoke(_oaService);
         }

        /// <summary>
        /// Calculates the intersection point of grid line and series line.
        /// </summary>
        /// <param name="point1">The first start point.</param>
        /// <param name="point2">The last end point.</param>
        /// <returns>The intersection point.</returns>
        private double CalculateBreakEventPoint(Point point1, Point point2)
        {
            // k is the slope through the two points and b is the y-intercept. The result is the
            // magnitude of the x where the line crosses y = 0. For example, (10,-5) and (20,5)
            // give k 1 and b -15, so the result is 15. With doubles, equal X values or a flat line
            // give a non-finite result rather than an exception.
            var k = (point2.Y - point1.Y) / (point2.X - point1.X);
            var b = point1.Y - k * point1.X;
            return Math.Abs(b / k);
        }

        /// <summary>
        ///   Gets the chart request object from available option  positions
        /// </summary>
        /// <returns> populated option analytics chart object</returns>
        private OptionAnalyticsChartRequest GetChartRequestObject() {
            // The three lists are parallel, one entry per security, and are comma-joined into
            // Quantity and Prices. Every branch below therefore adds to all three lists or
            // abandons the request.
            List<string> quantityArray = new List<string>();
            List<Security> securities = new List<Security>();
            List<string> pricesArray = new List<string>();
            // Summary rows are excluded, and the list is copied before it is iterated.
            foreach(var position in SelectedOptionPositions.Where(item => !item.IsSummaryData).ToList( )) {
                if(position is StrategyPositionItemData) {
                    var strategy = position as StrategyPositionItemData;
                    // Among strategy rows, only those with exactly one leg contribute; strategies
                    // with any other leg count add nothing to the chart request.
                    if(strategy.IsStrategy) {
                        if(strategy.StrategyLegs.Count == 1) {
                            var leg = strategy.StrategyLegs[0];
                            if(leg != null) {
                                // A leg with no symbol or no quote aborts the whole chart request
                                // instead of being skipped.
                                if(string.IsNullOrWhiteSpace(leg.Leg.Symbol) || leg.QuoteData == null ||
                                   leg.QuoteData.Quote == null) {
                                    return null;
                                }

                                securities.Add(new Security() {
                                    Symbol = leg.Leg.Symbol.Replace("-", ""),
                                    Type = leg.QuoteData.Quote.Security.Type
                                });
                                quantityArray.Add(leg.Leg.Quantity.ToString());
                                // A zero evaluation price is sent as an empty entry, so the list
                                // keeps its position: prices 1.5 and 0 join to "1.5,".
                                pricesArray.Add(leg.Leg.DisplayEvalPrice != 0
                                                    ? leg.Leg.DisplayEvalPrice.ToString()
                                                    : string.Empty);
                            }
                        }
                    } else {
                        // A non-strategy row is sent as stock in the selected symbol, using the
                        // row's total quantity and total evaluation price.
                        securities.Add(new Security() {
                            Symbol = this.SelectionSymbol,
                            Type = SecurityType.Stock
                        });
                        quantityArray.Add(strategy.TotalQuantity.ToString());
                        pricesArray.Add(strategy.TotalEvalPrice.HasValue && strategy.TotalEvalPrice.Value!=0 ? strategy.TotalEvalPrice.Value.ToString() : string.Empty);
                    }
                } else {
                    var strategyPosition = position as StrategyLegPositionItemData;
                    if(
                        string.IsNullOrWhiteSpace(strategyPosition.Leg.Symbol) ||
                        strategyPosition.QuoteData == null ||
                        strategyPosition.QuoteData.Quote == null) {
                        return null;
                    }
                    securities.Add(new Security() {
                        Symbol = strategyPosition.Leg.Symbol.Replace("-", ""),
                        Type = strategyPosition.QuoteData.Quote.Security.Type
                    });
                    quantityArray.Add(strategyPosition.Leg.Quantity.ToString());
                    pricesArray.Add(strategyPosition.Leg.DisplayEvalPrice != 0
                                                                                 ? strategyPosition.Leg.DisplayEvalPrice.ToString()
                                                                                 : string.Empty);
                }
            }

            // If no security was collected, null is returned, so PopulateChart sends nothing.
            if(securities.Count == 0) {
                return null;
            }

            // EvaluationDate.Value is safe here only because PopulateChart checks HasValue before
            // calling this method.
            var request = new OptionAnalyticsChartRequest() {
                ChartType = SelectedPLChartType,
                SeriesType = OptionAnalyticsChartSeriesType.Weekly,
                EvalDate = EvaluationDate.Value.ToString(MonthDateYearDateFormat),
                Securities = securities,
                Quantity = string.Join(",", quantityArray.ToArray()),
                Prices = string.Join(",", pricesArray.ToArray()),
                TodaysDate = CurrentDate.ToString(MonthDateYearDateFormat),
                ExcludeExpiredOption = SelectedPLChartExpiredOption == PLChartExpiredOption.ExcludeExpiredOptions
            };
            // An implied-volatility override is applied only when both an IV option and a value
            // are set. A percent change is sent as a fraction (25 becomes "0.25"), while an
            // absolute implied volatility is sent as entered.
            if (SelectedIVItem != null && IVValue != null)
            {
                if (SelectedIVItem.Key == IVKeys.IVPercentChange)
                {
                    request.VolPercent = (IVValue.Value / 100).ToString();
                }
                else if (SelectedIVItem.Key == IVKeys.ImpliedVolatility)
                {
                    request.Volatility = IVValue.ToString();
                }
            }
            return request;
        }

        /// <summary>
        /// Requests the option position which will be send in request url later
        /// </summary>

        private void RequestOptionAnalytics() {
            // A null request, which happens when there are no positions, means no analytics call
            // is made.
            var postModel = GetOptionAnalayticsRequest();
            if (postModel != null)
            {
                var requestObject = new Request<GetAnalyticsRequest, ResponseWrapper<ObservableCollection<OptionAnalytics>>>(postModel, OnOptionAnalyticsReceived);
                requestObject.Invoke(_oaService);
            }
        }

        /// <summary>
        ///   Gets the option analytics items
        /// </summary>
        /// <returns>populated analytics request</returns>
        private GetAnalyticsRequest GetOptionAnalayticsRequest() {
            // Only an empty collection returns null; if every row is a summary row, a request with
            // empty symbol, quantity and investment strings is still built.
            if(OptionPositions.Count == 0)
            {
                return null;
            }
            // The symbols, quantities and investments lists stay aligned by index. legInvestments
            // is a reusable buffer that holds the legs of one multi-leg strategy.
            var symbols = new List<string>();
            var quantities = new List<string>();
            var investments = new List<string>();
            var legInvestments = new List<string>();
            var postModel = new GetAnalyticsRequest();

            // The "yyy" year field pads to at least three digits, so four-digit years print in
            // full. With no evaluation date, the slots get an empty string.
            var evalDate = EvaluationDate.HasValue
			            ? EvaluationDate.Value.ToString("MM/dd/yyy")
                             : string.Empty;

            // The preset's value is used unless it is missing or NaN, in which case "0" is sent.
            var volatility = SelectedVolatilityPreset != null && SelectedVolatilityPreset.Value != null
                        && !Double.IsNaN(SelectedVolatilityPreset.Value.Value)
                        ? SelectedVolatilityPreset.Value.ToString()
                        : "0";

            // The profit/loss tab asks for five calculations in one call. Every multi-valued field
            // below uses the same comma-separated slot order: input, evaluation, volatility,
            // probability and today.
            if(this.SelectedTab == OptionAnalyticsTab.ProfitLossCalculator) {
                postModel.CalcType = string.Format("{0},{1},{2},{3},{4}", OptionAnalyticsCalcType.InputDefined, OptionAnalyticsCalcType.EvaluationDefined, OptionAnalyticsCalcType.VolatilityDefined, OptionAnalyticsCalcType.ProbabilityDefined, OptionAnalyticsCalcType.TodayDefined);
                postModel.EvalDate = string.Format("{0},{0},{0},{0},Today", evalDate);
                // The first and last slots always use "Last". The middle three use the entered
                // underlying price, or "Last" when the field is blank.
                postModel.UnderlyingPrice = string.Format("Last,{0},{0},{0},Last", !String.IsNullOrWhiteSpace(UnderlyingPrice) ? UnderlyingPrice : "Last");
                // Only the first slot uses the preset's period code; the other four are fixed at
                // 90.
                postModel.VolPeriod = string.Format("{0},90,90,90,90", OAPositionsHelper.GetVolPeriodCode(SelectedVolatilityPreset));

                // With a percent-change override of 10 and a preset volatility of "32", VolPercent
                // becomes "0,10,10,10,10" and Volatility becomes "32,,,,". With an
                // implied-volatility override of 18, Volatility becomes "32,18,18,18,18". Unlike
                // the chart request, the percentage is not divided by 100. For any other IV key,
                // Volatility is not set.
                if (SelectedIVItem != null && IVValue != null)
                {
                    if (SelectedIVItem.Key == IVKeys.IVPercentChange)
                    {
                        postModel.VolPercent = string.Format("0,{0},{0},{0},{0}", IVValue.Value.ToString()); 
                        postModel.Volatility = string.Format("{0},,,,", volatility);
                    }
                    else if (SelectedIVItem.Key == IVKeys.ImpliedVolatility)
                    {
                        postModel.Volatility = string.Format("{0},{1},{1},{1},{1}", volatility, IVValue.Value.ToString()); 

                    }        
                
                }
                else
                {
                    postModel.Volatility = string.Format("{0},,,,", volatility); 
                }
               
                
            } else if(this.SelectedTab == OptionAnalyticsTab.ProbabilityCalculator) {
                // The probability tab uses three slots: input, probability and today. For any
                // other tab, none of CalcType, EvalDate, UnderlyingPrice, VolPeriod or Volatility
                // is assigned.
                postModel.CalcType = string.Format("{0},{1},{2}", OptionAnalyticsCalcType.InputDefined, OptionAnalyticsCalcType.ProbabilityDefined, OptionAnalyticsCalcType.TodayDefined);
                postModel.EvalDate = string.Format("{0},Today,Today", evalDate);
                postModel.UnderlyingPrice = "Last,Last,Last";
                postModel.VolPeriod = string.Format("{0},90,90", OAPositionsHelper.GetVolPeriodCode(SelectedVolatilityPreset));
                postModel.Volatility = string.Format("{0},,", volatility);
            }

            // assemble requst url
            foreach(var position in OptionPositions.Where(item => !item.IsSummaryData).ToList()) {
                // The contract multiplier defaults to 100 and is replaced by the quote's contract
                // size whenever a quote is present.
                var oMultiplier=100.0;
                if(position.IsStrategy && position.StrategyLegs.Count > 0) {
                    if(position.StrategyLegs.Count == 1) {
                        symbols.Add(position.StrategyLegs[0].Leg.Symbol.Replace("-", ""));
                        quantities.Add(position.StrategyLegs[0].Leg.Quantity.ToString());
                        // For a simulated position, the investment is the absolute evaluation
                        // price times the quantity, times the multiplier for options: 2.50 × 3 ×
                        // 100 gives 750. A non-simulated position sends the evaluation price
                        // itself.
                        if(position.IsSimulatedPosition)
                        {
                            if (position.StrategyLegs[0].IsOption)
                            {
                                if (position.StrategyLegs[0].QuoteData != null && position.StrategyLegs[0].QuoteData.Quote!=null)
                                {
                                    oMultiplier=position.StrategyLegs[0].QuoteData.Quote.ContractSize;
                                }
                                investments.Add((Math.Abs(position.StrategyLegs[0].Leg.EvalPrice.Value) * position.StrategyLegs[0].Leg.Quantity * oMultiplier).ToString());
                            }
                            else
                            {
                                investments.Add((Math.Abs(position.StrategyLegs[0].Leg.EvalPrice.Value) * position.StrategyLegs[0].Leg.Quantity).ToString());
                            }

                        }
                        else
                        {
                            investments.Add(position.StrategyLegs[0].Leg.EvalPrice.ToString()); 
                        }
                    } else {
                        // The buffer is cleared for each multi-leg strategy, so only this
                        // strategy's legs are joined.
                        legInvestments.Clear();
                        foreach(var leg in position.StrategyLegs) {
                            // The symbol, quantity and investment are added only when the symbol
                            // is non-empty, so a blank leg symbol keeps the lists in step.
                            if(!String.IsNullOrEmpty(leg.Leg.Symbol)) {
                                symbols.Add(leg.Leg.Symbol.Replace("-", ""));
                                quantities.Add(leg.Leg.Quantity.ToString());
                                if(leg.Leg.IsSimulated) {
                                    string legInvestment;
                                    if (leg.IsOption)
                                    {
                                        if (leg.QuoteData != null && leg.QuoteData.Quote!=null)
                                        {
                                            oMultiplier=leg.QuoteData.Quote.ContractSize;
                                        }
                                        legInvestment = (Math.Abs(leg.Leg.EvalPrice.Value) * leg.Leg.Quantity * oMultiplier).ToString();
                                    }
                                    else
                                    {
                                        legInvestment = (Math.Abs(leg.Leg.EvalPrice.Value) * leg.Leg.Quantity).ToString();   
                                    }
                                    investments.Add(legInvestment);
                                    legInvestments.Add(legInvestment);
                                } else {
                                    investments.Add(leg.Leg.EvalPrice.ToString());
                                    legInvestments.Add(leg.Leg.EvalPrice.ToString());

                                }

                            }
                        }
                        // After its legs, each multi-leg strategy adds one more combined entry:
                        // the leg symbols, the leg quantities and the leg investments joined with
                        // "|" (750 and 300 give "750|300"). A two-leg strategy therefore
                        // contributes three entries to each list.
                        symbols.Add(position.LegSymbols.Replace("-", ""));
                        quantities.Add(position.LegQuantities);
                        investments.Add(String.Join("|", legInvestments.ToArray()));
                    }
                } else {
                    // A row that is not a multi-leg strategy is sent under the selected symbol
                    // with its unpaired leg. A simulated investment here never includes a contract
                    // multiplier.
                    symbols.Add(SelectionSymbol);
                    quantities.Add(position.UnpairedLeg.Quantity.ToString());
                    if(position.IsSimulatedPosition) {
                        investments.Add((Math.Abs(position.UnpairedLeg.EvalPrice.Value) * position.UnpairedLeg.Quantity).ToString());
                    } else {
                        investments.Add(position.UnpairedLeg.EvalPrice.ToString());
                    }
                }
            }

            // The three lists are comma-joined in the same order, so the nth symbol, quantity and
            // investment describe the same position or leg.
            postModel.Symbol = String.Join(",", symbols.ToArray());
            postModel.Quantity = String.Join(",", quantities.ToArray());
            postModel.Invested = String.Join(",", investments.ToArray());

            return postModel;
        }
        #endregion
    }

}
