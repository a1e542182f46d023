/*
 * Computes display values for rows of strategy positions and their legs: per-leg buy ratios, net
 * bid and ask, theoretical prices, a net evaluation price, maximum gain and loss on an analytics
 * chart, summed Greeks and P/L for a summary row, and the clearing of theoretical P/L and implied
 * volatility in set cases. CalculateBuyRatio writes each leg's BuyRatio, either from the strategy
 * name or from the legs' quantities. The net bid and ask check and sums, CalculateTheoPrice,
 * CalculateNetEvalPrice and the max gain check all read that field. CalculateNetBidAsk and
 * CalculateTheoPrice set the ratio first themselves, while the other readers use whatever ratio
 * the legs already hold. Int32.MaxValue in BuyRatio marks a zero-quantity leg of a Custom
 * strategy. The update methods write into the rows or chart passed in, and net bid and ask reach
 * the row through UISync.Post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public static class OAPositionsHelper
    {
        private const string CallValue = "Call";
        private const string PutValue = "Put";
        /// <summary>
        /// Shared logger created by the class factory when the class is initialised; only the catch
        /// block in GetBuyRatioByStrategy writes to it.
        /// </summary>
        private static ILog _logger = ClassFactory.CreateInstance<ILog>();

        /// <summary>
        /// Decides whether leg quotes can be combined into a net bid and ask. It needs a strategy
        /// row with at least two legs, and then checks legs for the Int32.MaxValue ratio that marks
        /// a zero-quantity Custom leg. Buy Write checks only the second leg. Custom and the three
        /// spread names need at least two legs without the marker. Every other strategy needs all
        /// of its legs free of it. For example, a Custom strategy with quantities 6, 4 and 0 gets
        /// ratios 3, 2 and MaxValue, which still passes because two legs are usable.
        /// </summary>
        private static bool CanCalculateNetBidAsk(StrategyPositionItemData strategyItemData)
        {
            string strategyName = strategyItemData.StrategyName;
            bool isCalcBidAsk = false;
            if (strategyItemData.IsStrategy && strategyItemData.StrategyLegs.Count >= 2)
            {
                if ("Buy Write".Equals(strategyName))
                {
                    isCalcBidAsk = (strategyItemData.StrategyLegs[1].BuyRatio != Int32.MaxValue);
                }
                else if ("Custom".Equals(strategyName) ||
                   "Spread".Equals(strategyName) ||
                   "Credit Spread".Equals(strategyName) ||
                   "Debit Spread".Equals(strategyName))
                {
                    isCalcBidAsk = strategyItemData.StrategyLegs.Count(item => item.BuyRatio != Int32.MaxValue) >= 2;
                }
                else
                {
                    isCalcBidAsk = strategyItemData.StrategyLegs.All(item => item.BuyRatio != Int32.MaxValue);
                }
            }
            return isCalcBidAsk;
        }

        public static void CalculateBuyRatio(StrategyPositionItemData strategyItemData)
        {
            // The legs are copied so the ratio helpers work on a snapshot of the list, while the
            // results are written back onto the original leg objects by index.
            if (strategyItemData.StrategyLegs != null && strategyItemData.StrategyLegs.Count >= 0)
            {
                var legQuantityRatio = new List<int>();
                string strategyName = strategyItemData.StrategyName;
                var legitems = new List<StrategyLegPositionItemData>(strategyItemData.StrategyLegs);
                // Custom and spread strategies get ratios reduced from their actual leg
                // quantities; every other name gets a fixed ratio table that ignores quantities.
                if ("Spread".Equals(strategyName) ||
                    "Custom".Equals(strategyName) ||
                    "Credit Spread".Equals(strategyName) ||
                    "Debit Spread".Equals(strategyName))
                {
                    legQuantityRatio = GetBuyRatioByStrategy(legitems, strategyName);
                }
                else
                {
                    legQuantityRatio = GetQuantityRatioForStrategy(strategyName);
                }
                // Ratios are applied only when the list matches the leg count exactly, so an
                // unknown name (empty list), a spread without exactly two legs, or a failed
                // reduction leaves every leg's existing BuyRatio unchanged. For example, a
                // three-leg Butterfly gets 1, 2, 1, but a two-leg Butterfly keeps its old ratios.
                if (strategyItemData.StrategyLegs.Count == legQuantityRatio.Count)
                {
                    for (int index = 0; index < legQuantityRatio.Count; index++)
                    {
                        strategyItemData.StrategyLegs[index].BuyRatio = legQuantityRatio[index];
                    }
                }
            }
        }

        /// <summary>
        /// Returns a fixed per-leg ratio list in leg order for a named strategy, or an empty list
        /// for any other name. A value of 100 on the first leg matches one option contract covering
        /// 100 shares, as in Buy Write (100 stock units against 1 option).
        /// </summary>
        public static List<int> GetQuantityRatioForStrategy(string strategyName)
        {
            switch (strategyName)
            {
                case "Condor":
                case "Long Box Spread":
                case "Short Box Spread":
                case "Short Iron Butterfly Spread":
                case "Short Calendar Iron Butterfly Spread":
                    return new List<int>() { 1, 1, 1, 1 };

                case "Butterfly":
                case "Long Butterfly Spread":
                case "Short Butterfly Spread":
                case "Long Calendar Butterfly Spread":
                    return new List<int>() { 1, 2, 1 };
                
                case "Buy Write":
                case "Covered Put":
                case "Hedge Call":
                case "Protective Put":
                    return new List<int>() { 100, 1 };

                case "Collar":
                case "Combo":
                case "Straddle":
                    return new List<int>() { 1, 1 };

                case "Conversion":
                case "Reverse Conversion":
                    return new List<int>() { 100, 1, 1 };

                default:
                    return new List<int>();
            }
        }

        /// <summary>
        /// Builds ratios by dividing each leg's absolute quantity by the greatest common divisor of
        /// all of them. An empty result tells CalculateBuyRatio to keep the old ratios; that
        /// happens for any other strategy name, a spread that does not have exactly two legs,
        /// all-zero quantities, or an exception. A conversion overflow is caught and logged, and
        /// the shorter list that results is discarded by the count check in the caller.
        /// </summary>
        private static List<int> GetBuyRatioByStrategy(List<StrategyLegPositionItemData> legItems, string stgyName)
        {
            var lstQntyOfLegs = new List<int>();
            try
            {
                switch (stgyName)
                {
                    case "Spread":
                    case "Credit Spread":
                    case "Debit Spread":
                        if (legItems.Count == 2)
                        {
                            // Spread example: quantities 10 and -5 give a divisor of 5, so the
                            // ratios are 2 and 1, since signs are dropped.
                            long greatestCommonDiv = GetGreatestDivisor(Math.Abs(legItems[0].Leg.Quantity), Math.Abs((legItems[1].Leg.Quantity)));
                            // A zero divisor only happens when both quantities are zero, and it
                            // would make the division fail, so no ratios are produced.
                            if (greatestCommonDiv > 0)
                            {
                                foreach (StrategyLegPositionItemData item in legItems)
                                {
                                    lstQntyOfLegs.Add(Math.Abs(Convert.ToInt32(item.Leg.Quantity / greatestCommonDiv)));
                                }
                            }
                        }
                        break;
                    case "Custom":
                        if (legItems.Count >= 2)
                        {
                            var lstLegQuantity = legItems.Select(item => Math.Abs(item.Leg.Quantity)).ToList();
                            if (lstLegQuantity.Count >= 2)
                            {
                                // Folds the list pairwise until one value is left, which is the
                                // divisor of all quantities. For example, [6, 4, 0] becomes [2, 0]
                                // and then [2]. A zero quantity does not change the result because
                                // the divisor of any n and 0 is n.
                                long maxGDiv = 0;
                                do
                                {
                                    maxGDiv = GetGreatestDivisor(Convert.ToInt32(lstLegQuantity[0]), Convert.ToInt32(lstLegQuantity[1]));
                                    lstLegQuantity.RemoveRange(0, 2);
                                    lstLegQuantity.Insert(0, maxGDiv);
                                } while (lstLegQuantity.Count != 1);

                                if (maxGDiv > 0)
                                {
                                    foreach (var item in legItems)
                                    {
                                        // A zero-quantity leg cannot take part in a ratio, so it
                                        // gets Int32.MaxValue, which CanCalculateNetBidAsk treats
                                        // as unusable.
                                        if (item.Leg.Quantity != 0)
                                        {
                                            lstQntyOfLegs.Add(Math.Abs(Convert.ToInt32(item.Leg.Quantity / maxGDiv)));
                                        }
                                        else
                                        {
                                            lstQntyOfLegs.Add(Int32.MaxValue);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Error((System.Reflection.MethodBase.GetCurrentMethod()), e);
            }
            return lstQntyOfLegs;
        }

        /// <summary>
        /// Recursive Euclid algorithm on the two values. For example, (4, 6) becomes (6, 4), then
        /// (4, 2), then (2, 0), which returns 2. Two zero inputs return 0.
        /// </summary>
        private static long GetGreatestDivisor(long numberA, long numberB)
        {
            if (numberB == 0)
            {
                return numberA;
            }
            return (GetGreatestDivisor(numberB, numberA % numberB));
        }

        /// <summary>
        /// Sums a net bid over the legs. A bought leg adds what it can be sold for (the option bid
        /// times its ratio, or the underlying bid once for a stock leg). A sold leg subtracts what
        /// it costs to buy back (the option ask times its ratio, or the underlying ask). Example: a
        /// bought call with bid 2.00 and a sold call with ask 1.20, both at ratio 1, give 0.80.
        /// </summary>
        private static double? CalculateNetBid(List<StrategyLegPositionItemData> legItems, Quote underlyingQuote)
        {
            double? netBid = 0.0;

            foreach (var item in legItems)
            {
                // A leg is skipped when it has no symbol, or when it has no quote and is an
                // option, has no underlying quote, or is a simulated leg with no action chosen. A
                // stock leg without its own quote still counts because it is priced from the
                // underlying quote. A stock leg is always skipped when there is no underlying quote.
                if (String.IsNullOrEmpty(item.Leg.Symbol) || (!item.IsOption && underlyingQuote == null) || (item.QuoteData == null || item.QuoteData.Quote == null) && (item.IsOption || underlyingQuote == null || (item.Leg.IsSimulated && String.IsNullOrEmpty(item.Leg.SelectedAction))))
                {
                    continue;
                }
                else if ((item.Leg.IsSimulated && item.Leg.SelectedAction.Contains("Buy")) || (String.IsNullOrEmpty(item.Leg.SelectedAction) && item.Leg.Quantity > 0))
                {
                    if (item.IsOption)
                    {
                        netBid = netBid + (item.QuoteData.Quote.BidPrice * item.BuyRatio);
                    }
                    else
                    {
                        // A stock leg is priced from the underlying quote and is not multiplied by
                        // its ratio, even when the ratio is 100.
                        netBid = netBid + underlyingQuote.BidPrice;
                    }
                }
                else
                {
                    if (item.IsOption)
                    {
                        netBid = netBid - (item.QuoteData.Quote.AskPrice * item.BuyRatio);
                    }
                    else
                    {
                        netBid = netBid - underlyingQuote.AskPrice;
                    }
                }
            }
            return netBid;
        }

        /// <summary>
        /// Mirror of CalculateNetBid with the same skip and buy/sell rules. A bought leg adds its
        /// ask and a sold leg subtracts its bid. Example: a bought call with ask 2.10 and a sold
        /// call with bid 1.10, both at ratio 1, give 1.00.
        /// </summary>
        private static double? CalculateNetAsk(List<StrategyLegPositionItemData> legItems, Quote underlyingQuote)
        {
            double? netAsk = 0.0;

            foreach (var item in legItems)
            {
                if (String.IsNullOrEmpty(item.Leg.Symbol) || (!item.IsOption && underlyingQuote == null) || (item.QuoteData == null || item.QuoteData.Quote == null) && (item.IsOption || underlyingQuote == null || (item.Leg.IsSimulated && String.IsNullOrEmpty(item.Leg.SelectedAction))))
                {
                    continue;
                }
                else if ((item.Leg.IsSimulated && item.Leg.SelectedAction.Contains("Buy")) || (String.IsNullOrEmpty(item.Leg.SelectedAction) && item.Leg.Quantity > 0))
                {
                    if (item.IsOption)
                    {
                        netAsk = netAsk + (item.QuoteData.Quote.AskPrice * item.BuyRatio);
                    }
                    else
                    {
                        netAsk = netAsk + underlyingQuote.AskPrice;
                    }
                }
                else
                {
                    if (item.IsOption)
                    {
                        netAsk = netAsk - (item.QuoteData.Quote.BidPrice * item.BuyRatio);
                    }
                    else
                    {
                        netAsk = netAsk - underlyingQuote.BidPrice;
                    }
                }
            }

            return netAsk;
        }

        /// <summary>
        /// Sets a row's NetBid and NetAsk. Convertible Hedge rows are left untouched, and Short vs
        /// Box rows are zeroed at once on the calling thread. Other rows get their buy ratios
        /// refreshed and then either the combined leg sums or a fallback quote. In both of those
        /// cases the values are written later on the UI thread through UISync.Post, so they are not
        /// yet set when this method returns.
        /// </summary>
        public static void CalculateNetBidAsk(StrategyPositionItemData strategyItemData, Quote underlyingQuote)
        {
            if ("Convertible Hedge".Equals(strategyItemData.StrategyName))
            {
                return;
            }
            if ("Short vs Box".Equals(strategyItemData.StrategyName))
            {
                strategyItemData.NetAsk = 0.0;
                strategyItemData.NetBid = 0.0;
                return;
            }

            // Must run before the check and the sums below, because both read the BuyRatio values
            // it writes.
            CalculateBuyRatio(strategyItemData);
            if (CanCalculateNetBidAsk(strategyItemData))
            {
                // The sums are computed on the calling thread from a copy of the leg list. The
                // posted code then reads only captured locals for the name and the first leg.
                List<StrategyLegPositionItemData> legItems = strategyItemData.StrategyLegs.ToList();
                var tempNetBid = CalculateNetBid(legItems, underlyingQuote);
                var tempNetAsk = CalculateNetAsk(legItems, underlyingQuote);
                var strategyName = strategyItemData.StrategyName;
                var firstLegItem = strategyItemData.StrategyLegs[0];
                UISync.Post(() =>
                {
                    // The total is flipped for a Collar whose first leg is a call, a Combo whose
                    // first leg is a put, or any other strategy whose net bid and net ask are both
                    // negative. Then the bid and ask swap places and change sign. For example, a
                    // net bid of -1.30 and a net ask of -1.10 become NetAsk 1.30 and NetBid 1.10.
                    // A null total compares as not negative and is shown as zero.
                    if (("Collar".Equals(strategyName) && "C".Equals(firstLegItem.Leg.CallPutIndicator)) ||
                        ("Combo".Equals(strategyName) && "P".Equals(firstLegItem.Leg.CallPutIndicator)) ||
                        (!"Combo".Equals(strategyName) && !"Collar".Equals(strategyName) &&
                        tempNetAsk < 0 && tempNetBid < 0))
                    {
                        strategyItemData.NetAsk = tempNetBid.HasValue ? tempNetBid.Value * -1 : 0;
                        strategyItemData.NetBid = tempNetAsk.HasValue ? tempNetAsk.Value * -1 : 0;
                    }
                    else
                    {
                        strategyItemData.NetAsk = tempNetAsk.HasValue ? tempNetAsk.Value : 0;
                        strategyItemData.NetBid = tempNetBid.HasValue ? tempNetBid.Value : 0;
                    }
                });
            }
            else
            {
                UISync.Post(() =>
                {
                    // A strategy with a single leg shows that leg's own quote, or zero when the leg
                    // has no quote. Any other case
                    // falls back to the underlying quote, or to zero when that quote is null.
                    if (strategyItemData.IsStrategy && strategyItemData.StrategyLegs.Count == 1)
                    {
                        var singleLeg = strategyItemData.StrategyLegs[0];
                        bool hasLegQuote = singleLeg.QuoteData != null && singleLeg.QuoteData.Quote != null;
                        strategyItemData.NetBid = hasLegQuote ? singleLeg.QuoteData.Quote.BidPrice : 0;
                        strategyItemData.NetAsk = hasLegQuote ? singleLeg.QuoteData.Quote.AskPrice : 0;
                    }
                    else
                    {
                        strategyItemData.NetBid = underlyingQuote != null ? underlyingQuote.BidPrice : 0;
                        strategyItemData.NetAsk = underlyingQuote != null ? underlyingQuote.AskPrice : 0;
                    }
                });
            }
        }

        /// <summary>
        /// Maps a historical volatility period to its day count as text. A null period, or a key
        /// not listed here, gives "90".
        /// </summary>
        public static string GetVolPeriodCode(VolatilityPeriod volPeriod)
        {
            string volPeriodValue = "90";
            if (volPeriod != null)
            {
                switch (volPeriod.Key)
                {
                    case VolatilityPeriodKeys.HV30Day:
                        volPeriodValue = "30";
                        break;
                    case VolatilityPeriodKeys.HV60Day:
                        volPeriodValue = "60";
                        break;
                    case VolatilityPeriodKeys.HV90Day:
                        volPeriodValue = "90";
                        break;
                    case VolatilityPeriodKeys.HV180Day:
                        volPeriodValue = "180";
                        break;
                }
            }
            return volPeriodValue;
        }

        /// <summary>
        /// Sets DisplayTheoPrice for every row that is not a summary row. For a multi-leg strategy,
        /// each leg's value is its theo price per unit, signed by the leg's quantity and scaled by
        /// its buy ratio for options. The row shows the absolute sum of those leg values. A
        /// single-leg strategy or a plain row divides the row's own theo price by its quantity.
        /// contractSize is shared across all rows and legs: it starts at 100, and each quote with a
        /// non-zero contract size replaces it for every later leg that lacks one.
        /// </summary>
        public static void CalculateTheoPrice(List<StrategyPositionItemData> stgyItems)
        {
            double totalValue = 0.0;
            double contractSize = 100.0;
            foreach (var item in stgyItems)
            {
                if (!item.IsSummaryData)
                {
                    // The row is reset first, so a row whose analytics are missing, or a
                    // single-leg non-simulated stock strategy, shows 0.
                    item.DisplayTheoPrice = 0.0;
                    if (item.IsStrategy)
                    {
                        // Ratios are refreshed here because the multi-leg total below multiplies
                        // option legs by BuyRatio.
                        CalculateBuyRatio(item);
                        if (item.StrategyLegs.Count > 1)
                        {
                            totalValue = 0;
                            foreach (var leg in item.StrategyLegs)
                            {
                                if (leg.OptionAnalyticsData != null)
                                {
                                    if (leg.IsOption)
                                    {
                                        if (leg.QuoteData != null && leg.QuoteData.Quote != null && leg.QuoteData.Quote.ContractSize != 0)
                                        {
                                            contractSize = leg.QuoteData.Quote.ContractSize;
                                        }
                                        // Per-unit theo price for an option leg is the total theo
                                        // divided by contracts times contract size. For example, a
                                        // theo of 300 on 2 contracts of 100 gives 1.50.
                                        leg.DisplayTheoPrice = leg.OptionAnalyticsData.TheoPrice / (leg.Leg.Quantity * contractSize);
                                        // Short legs (negative quantity) subtract. Example: a long
                                        // leg at 1.50 with ratio 1 and a short leg at 1.00 with
                                        // ratio 1 give a total of 0.50, and the row then shows
                                        // 0.50.
                                        totalValue += leg.Leg.Quantity < 0 ? leg.DisplayTheoPrice.Value * leg.BuyRatio * -1 : leg.DisplayTheoPrice.Value * leg.BuyRatio;
                                    }
                                    else
                                    {
                                        // A stock leg is divided by its share quantity only, and
                                        // it is added without a ratio.
                                        leg.DisplayTheoPrice = leg.OptionAnalyticsData.TheoPrice / leg.Leg.Quantity;
                                        totalValue += leg.Leg.Quantity < 0 ? leg.DisplayTheoPrice.Value * -1 : leg.DisplayTheoPrice.Value;
                                    }
                                }
                            }
                            item.DisplayTheoPrice = Math.Abs(totalValue);
                        }
                        else
                        {
                            // Legs that have their own analytics are not updated on this path; the
                            // row's value comes from the row-level analytics, divided by the
                            // single leg's quantity.
                            var leg = item.StrategyLegs[0];
                            if (item.OptionAnalyticsData != null)
                            {
                                if (leg.IsOption)
                                {
                                    //NOTE: DisplayTheoPrice at node level is calculated from total theo at node level and
                                    //      units (which is sum of contract sizes of all the legs in a stradegy) of the node to show proper value in the grid.                                    
                                    if (leg.QuoteData != null && leg.QuoteData.Quote != null && leg.QuoteData.Quote.ContractSize != 0)
                                    {
                                        contractSize = leg.QuoteData.Quote.ContractSize;
                                    }
                                    item.DisplayTheoPrice = item.OptionAnalyticsData.TheoPrice / (leg.Leg.Quantity * contractSize);
                                }
                                else if (leg.Leg.IsSimulated)
                                {
                                    item.DisplayTheoPrice = item.OptionAnalyticsData.TheoPrice / leg.Leg.Quantity;
                                }
                            }
                        }
                    }
                    else 
                    {
                        if (item.OptionAnalyticsData != null)
                        {
                            // A row that is not a strategy divides its theo price by its total
                            // quantity.
                            item.DisplayTheoPrice = item.OptionAnalyticsData.TheoPrice / item.TotalQuantity;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns NaN as soon as any leg's evaluation price is NaN. Legs with no evaluation price
        /// are skipped. Equity legs add or subtract their price without a ratio; option legs add or
        /// subtract price times ratio.
        /// </summary>
        public static double? CalculateNetEvalPrice(StrategyPositionItemData strategyItemData)
        {
            // Starts at zero, so a null row or a row whose legs have no evaluation price returns
            // 0. Example: a bought call at 3.00 and a sold call at 1.00, both at ratio 1, return
            // 2.00.
            double? netEvalPrice = 0.0;
            if (strategyItemData != null)
            {
                foreach (var item in strategyItemData.StrategyLegs)
                {
                    // The inner null check repeats the outer one, so a NaN price stops the loop
                    // and later legs are not read.
                    if (item.Leg.EvalPrice != null && double.IsNaN(item.Leg.EvalPrice != null ? (double)item.Leg.EvalPrice : 0))
                    {
                        netEvalPrice = double.NaN;
                        break;
                    }
                    else if (item.Leg.EvalPrice != null)
                    {
                        // Without a selected action, a positive quantity marks the leg as bought.
                        if (!String.IsNullOrEmpty(item.Leg.SelectedAction) ? item.Leg.SelectedAction.Contains("Buy") : item.Leg.Quantity > 0)
                        {
                            if (item.Leg.IsEquityLeg)
                            {
                                netEvalPrice = netEvalPrice + item.Leg.EvalPrice;
                            }
                            else
                            {
                                netEvalPrice = netEvalPrice + item.Leg.EvalPrice * item.BuyRatio;
                            }
                        }
                        else
                        {
                            netEvalPrice = netEvalPrice - (item.Leg.IsEquityLeg ? item.Leg.EvalPrice : item.Leg.EvalPrice * item.BuyRatio);
                        }
                    }
                }
            }
            return netEvalPrice;
        }
        /// <summary>
        /// Sets MaxGain and MaxLoss on the chart from the profit/loss points of its expiration
        /// series. The lowest Y is the candidate loss and the highest Y the candidate gain, each
        /// rounded to 2 decimals. Other cases use the Unlimited, Positive, Negative or
        /// NegativeUnlimited kinds instead of a number. Excluded strategies leave the chart
        /// untouched. An allowed strategy whose first leg has no positive ratio, an empty series,
        /// or an unhandled name gets NaN values.
        /// </summary>
        public static void CalculateMaxGainAndMaxLoss(StrategyPositionItemData strategyItemData, OptionAnalyticsChart OptionChart)
        {
            if (!CanCalculateMaxGainAndMaxLoss(strategyItemData, OptionChart))
            {
                return;
            }

            GainLossValue gainLossVal = new GainLossValue(GainLossType.Value, double.NaN);
            GainLossValue lossValueVal = new GainLossValue(GainLossType.Value, double.NaN);

            // Depends on BuyRatio having been set earlier; a first leg with ratio 0 or below
            // leaves both values as NaN.
            if (strategyItemData.StrategyLegs.Count > 0 && strategyItemData.StrategyLegs[0].BuyRatio > 0)
            { 
                var strategy = strategyItemData.StrategyName;
                var dataPoints = OptionChart.ExpirationSeries.Points;
                if (dataPoints != null && dataPoints.Count > 0)
                {
                    // Sorting by Y makes first the lowest point and last the highest point of the
                    // payoff at expiration, whatever their X positions.
                    var sortedDataPoints = dataPoints.OrderBy(o => o.Y);
                    var first = sortedDataPoints.First();
                    var last = sortedDataPoints.Last();

                    switch (strategy)
                    {
                        case "Collar":
                            if (strategyItemData.StrategyLegs != null)
                            {
                                // Collars are Stock + Call + Put
                                bool anyNonOptions = strategyItemData.StrategyLegs.Any(legItem => !legItem.IsOption);
                                // With a stock leg the payoff is bounded on both sides, so both
                                // extremes come from the chart. An all-option collar is judged by
                                // whether its first leg's call/put indicator starts with "C".
                                if (anyNonOptions)
                                {
                                    var maxGain = Math.Round(last.Y, 2);
                                    var maxLoss = Math.Round(first.Y, 2);
                                    gainLossVal = new GainLossValue(GainLossType.Value, maxGain);
                                    lossValueVal = new GainLossValue(GainLossType.Value, maxLoss);
                                }
                                else if (strategyItemData.StrategyLegs[0].Leg.CallPutIndicator.StartsWith("C"))
                                {
                                    gainLossVal = new GainLossValue(GainLossType.Unlimited);
                                    lossValueVal = new GainLossValue(GainLossType.Negative);
                                }
                                else
                                {
                                    gainLossVal = new GainLossValue(GainLossType.Positive);
                                    lossValueVal = new GainLossValue(GainLossType.NegativeUnlimited);
                                }
                            }
                            break;

                        case "Buy Write":
                        case "Covered Call":
                            // Buy-Write & CoveredCall share the same edge case
                            bool isLongBuyWrite;
                            if (strategyItemData.IsSimulatedPosition)
                            {
                                // Simulated portfolios use the BUY or SELL action to indicate long/short
                                isLongBuyWrite = (strategyItemData.StrategyLegs[0].Leg.SelectedAction == "Buy to Open" ||
                                                  strategyItemData.StrategyLegs[0].Leg.SelectedAction == "Buy");
                            }
                            else
                            {
                                // Actual portfolios use the quantity to determine the long/short
                                isLongBuyWrite = (strategyItemData.StrategyLegs[0].Leg.Quantity > 0);
                            }

                            // A long position takes its gain from the highest point and has a loss
                            // of kind Negative. A short position takes its loss from the lowest
                            // point and has a gain of kind Positive.
                            if (isLongBuyWrite)
                            {
                                var maxGain = Math.Round(last.Y, 2);
                                gainLossVal = new GainLossValue(GainLossType.Value, maxGain);
                                lossValueVal = new GainLossValue(GainLossType.Negative);
                            }
                            else
                            {
                                var maxLoss = Math.Round(first.Y, 2);
                                gainLossVal = new GainLossValue(GainLossType.Positive);
                                lossValueVal = new GainLossValue(GainLossType.Value, maxLoss);
                            }
                            break;

                        case "Combo":
                            // A first leg with a blank indicator falls to the put branch.
                            if (!string.IsNullOrWhiteSpace(strategyItemData.StrategyLegs[0].Leg.CallPutIndicator) &&
                                strategyItemData.StrategyLegs[0].Leg.CallPutIndicator.StartsWith("C"))
                            {
                                gainLossVal = new GainLossValue(GainLossType.Unlimited);
                                lossValueVal = new GainLossValue(GainLossType.Negative);
                            }
                            else
                            {
                                gainLossVal = new GainLossValue(GainLossType.Positive);
                                lossValueVal = new GainLossValue(GainLossType.NegativeUnlimited);
                            }
                            break;

                        case "Butterfly":
                        case "Condor":
                        case "Roll":
                        case "Long Box Spread":
                        case "Long Butterfly Spread":
                        case "Short Box Spread":
                        case "Short Butterfly Spread":
                        case "Short Iron Butterfly Spread":
                        case "Short Iron Condor Spread":
                        case "Long Condor Spread":
                            // These strategies are treated as bounded both ways, so both values
                            // come straight from the chart's extremes.
                            var maxGainCF = Math.Round(last.Y, 2);
                            var maxLossCF = Math.Round(first.Y, 2);
                            gainLossVal = new GainLossValue(GainLossType.Value, maxGainCF);
                            lossValueVal = new GainLossValue(GainLossType.Value, maxLossCF);
                            break;

                        case "Covered Put":
                        case "Naked Call":
                            // Only the gain is numeric, taken from the highest point; the loss is
                            // reported as NegativeUnlimited.
                            var maxLoss1 = Math.Round(last.Y, 2);
                            gainLossVal = new GainLossValue(GainLossType.Value, maxLoss1);
                            lossValueVal = new GainLossValue(GainLossType.NegativeUnlimited);
                            break;

                        case "Straddle":
                            bool isStraddleLong;
                            if (strategyItemData.IsSimulatedPosition)
                            {
                                // Simulated portfolios use the BUY or SELL action to indicate long/short
                                isStraddleLong = (strategyItemData.StrategyLegs[0].Leg.SelectedAction == "Buy to Open");
                            }
                            else
                            {
                                // Actual portfolios use the quantity to determine the long/short
                                isStraddleLong = (strategyItemData.StrategyLegs[0].Leg.Quantity > 0);
                            }

                            // A long straddle has Unlimited gain and a numeric loss from the
                            // lowest point. A short straddle is the reverse.
                            if (isStraddleLong)
                            {
                                var maxLoss = Math.Round(first.Y, 2);
                                gainLossVal = new GainLossValue(GainLossType.Unlimited);
                                lossValueVal = new GainLossValue(GainLossType.Value, maxLoss);
                            }
                            else
                            {
                                var maxGain = Math.Round(last.Y, 2);
                                gainLossVal = new GainLossValue(GainLossType.Value, maxGain);
                                lossValueVal = new GainLossValue(GainLossType.NegativeUnlimited);
                            }
                            break;

                        case "Protective Put":
                        case "Long Call":
                            var maxLoss3 = Math.Round(first.Y, 2);
                            gainLossVal = new GainLossValue(GainLossType.Unlimited);
                            lossValueVal = new GainLossValue(GainLossType.Value, maxLoss3);
                            break;

                        case "Hedge Call":
                        case "Long Put":
                            var maxLoss4 = Math.Round(first.Y, 2);
                            gainLossVal = new GainLossValue(GainLossType.Positive);
                            lossValueVal = new GainLossValue(GainLossType.Value, maxLoss4);
                            break;

                        case "Cash Covered Put":
                        case "Naked Put":
                            var maxGain2 = Math.Round(last.Y, 2);
                            gainLossVal = new GainLossValue(GainLossType.Value, maxGain2);
                            lossValueVal = new GainLossValue(GainLossType.Negative);
                            break;

                        case "Spread":
                        case "Credit Spread":
                        case "Debit Spread":
                            // A ratio spread, found by unequal leg sizes, keeps the NaN defaults.
                            // Vertical, calendar, diagonal and invalid spreads all take the
                            // chart's extremes.
                            var spreadType = FindSpreadType(strategyItemData);
                            if (!spreadType.Equals(OptionStrategy.Ratio))
                            {
                                var maxGainS = Math.Round(last.Y, 2);
                                var maxLossS = Math.Round(first.Y, 2);
                                gainLossVal = new GainLossValue(GainLossType.Value, maxGainS);
                                lossValueVal = new GainLossValue(GainLossType.Value, maxLossS);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            OptionChart.MaxGain = gainLossVal;
            OptionChart.MaxLoss = lossValueVal;
        }

        /// <summary>
        /// Allows the max gain calculation only when the row and its legs exist, the strategy is
        /// not one of the listed excluded names, and the chart has an expiration series. A strategy
        /// named exactly "Spread" also needs at least two legs; Credit Spread and Debit Spread are
        /// not held to that rule here.
        /// </summary>
        private static bool CanCalculateMaxGainAndMaxLoss(StrategyPositionItemData strategyItemData, OptionAnalyticsChart OptionChart)
        {
            return strategyItemData != null && strategyItemData.StrategyLegs != null &&
                !"Conversion".Equals(strategyItemData.StrategyName) && !"Convertible Hedge".Equals(strategyItemData.StrategyName) &&
                !"Reverse Conversion".Equals(strategyItemData.StrategyName) && !"Short vs Box".Equals(strategyItemData.StrategyName) &&
                !"Calls & Puts".Equals(strategyItemData.StrategyName) && !"Custom".Equals(strategyItemData.StrategyName) &&
                !"Long Calendar Butterfly Spread".Equals(strategyItemData.StrategyName) && !"Long Calendar Condor Spread".Equals(strategyItemData.StrategyName) &&
                !"Short Calendar Iron Butterfly Spread".Equals(strategyItemData.StrategyName) && !"Short Calendar Iron Condor Spread".Equals(strategyItemData.StrategyName) &&
                OptionChart != null && OptionChart.ExpirationSeries != null &&
                ((strategyItemData.StrategyLegs.Count >= 2) || (strategyItemData.StrategyName != "Spread"));
        }

        /// <summary>
        /// Classifies a two-leg spread. Unequal absolute quantities make it Ratio before strikes or
        /// dates are compared; for example, quantities 2 and -1 give Ratio. Otherwise a shared
        /// expiration with different strikes is Vertical, a shared strike with different
        /// expirations is Calendar, and both different is Diagonal. The same strike and the same
        /// expiration, or a leg count other than two, gives InvalidSpread.
        /// </summary>
        private static OptionStrategy FindSpreadType(StrategyPositionItemData strategyItemData)
        {
            OptionStrategy spreadType = OptionStrategy.InvalidSpread;
            if (strategyItemData.StrategyLegs != null && strategyItemData.StrategyLegs != null && strategyItemData.StrategyLegs.Count == 2)
            {
                if (Math.Abs(strategyItemData.StrategyLegs[0].Leg.Quantity) != Math.Abs(strategyItemData.StrategyLegs[1].Leg.Quantity))
                {
                    spreadType = OptionStrategy.Ratio;
                }
                else if (strategyItemData.StrategyLegs[0].Leg.ExpirationDate == strategyItemData.StrategyLegs[1].Leg.ExpirationDate &&
                    strategyItemData.StrategyLegs[0].Leg.Strike != strategyItemData.StrategyLegs[1].Leg.Strike)
                {
                    spreadType = OptionStrategy.Vertical;
                }
                else if (strategyItemData.StrategyLegs[0].Leg.ExpirationDate != strategyItemData.StrategyLegs[1].Leg.ExpirationDate &&
                    strategyItemData.StrategyLegs[0].Leg.Strike == strategyItemData.StrategyLegs[1].Leg.Strike)
                {
                    spreadType = OptionStrategy.Calendar;
                }
                else if (strategyItemData.StrategyLegs[0].Leg.ExpirationDate != strategyItemData.StrategyLegs[1].Leg.ExpirationDate &&
                    strategyItemData.StrategyLegs[0].Leg.Strike != strategyItemData.StrategyLegs[1].Leg.Strike)
                {
                    spreadType = OptionStrategy.Diagonal;
                }
            }
            return spreadType;

        }

        /// <summary>
        /// Compares the summed bid prices of legs with positive quantity against those of all other
        /// legs, including zero quantity. It returns true only when the long side is strictly
        /// greater, so a tie, an empty list or legs with no quotes give false. Example: long bids
        /// 2.00 against a short bid of 1.50 give true.
        /// </summary>
        public static bool IsLong(List<StrategyLegPositionItemData> legItems)
        {
            double longQuoteValue = 0.0;
            double shortQuoteValue = 0.0;
            foreach (var item in legItems)
            {
                if (item.QuoteData != null && item.QuoteData.Quote != null)
                {
                    if (item.Leg.Quantity > 0)
                    {
                        longQuoteValue += item.QuoteData.Quote.BidPrice;
                    }
                    else
                    {
                        shortQuoteValue += item.QuoteData.Quote.BidPrice;
                    }
                }
            }
            if (longQuoteValue > shortQuoteValue)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Marks theoretical P/L as NaN for real positions that cannot be valued. Summary rows and
        /// simulated rows are skipped. A leg keeps its TheoPL only when it is not NIGO, its
        /// CbaMatchCode is exactly "0" and it has an evaluation price. A single leg that fails this
        /// sets both its own and its row's TheoPL to NaN, and a later passing leg does not restore
        /// the row.
        /// </summary>
        public static void UpdateTheoPL(List<StrategyPositionItemData> items)
        {
            foreach (var item in items)
            {
                if (!item.IsSummaryData && !item.IsSimulatedPosition)
                {
                    if (item.OptionAnalyticsData != null)
                    {
                        if (item.StrategyLegs != null)
                        {
                            foreach (var leg in item.StrategyLegs)
                            {
                                if (leg.OptionAnalyticsData != null)
                                {
                                    if (!leg.Leg.PositionNIGO && !string.IsNullOrEmpty(leg.Leg.CbaMatchCode) && leg.Leg.CbaMatchCode.Equals("0") && leg.Leg.EvalPrice != null)
                                    {
                                        continue;
                                    }
                                    leg.OptionAnalyticsData.TheoPL = double.NaN;
                                    item.OptionAnalyticsData.TheoPL = double.NaN;
                                }
                            }
                        }
                        else if (item.UnpairedLeg != null)
                        {
                            // A row with no legs list is judged by its unpaired leg. Here continue
                            // moves on to the next row, leaving this row's TheoPL as it was.
                            if (!item.UnpairedLeg.PositionNIGO && !string.IsNullOrEmpty(item.UnpairedLeg.CbaMatchCode) && item.UnpairedLeg.CbaMatchCode.Equals("0") && item.UnpairedLeg.EvalPrice != null)
                            {
                                continue;
                            }
                            item.OptionAnalyticsData.TheoPL = double.NaN;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums Delta, Gamma, Theta, Vega, Rho and TheoPL from rows that have analytics, and
        /// TotalBasis and unrealized gain/loss from all non-summary rows. The totals are written
        /// onto the summary row. If several rows are flagged as summary, the last one is the one
        /// updated. A total that no row contributed to is written as 0. A NaN in any row makes that
        /// total NaN.
        /// </summary>
        public static void CalculateSummaryData(IEnumerable<StrategyPositionItemData> items)
        {
            double? delta = null;
            double? gamma = null;
            double? theta = null;
            double? vega = null;
            double? rho = null;
            double? theoPL = null;
            double? totalBasis = null;
            double? totalUnRealizedGainLoss = null;



            StrategyPositionItemData summaryItemData = null;
            foreach (var strategy in items)
            {
                if (!strategy.IsSummaryData)
                {
                    if (strategy.OptionAnalyticsData != null)
                    {
                        CalculateSummaryValue(strategy.OptionAnalyticsData.Delta, ref delta);
                        CalculateSummaryValue(strategy.OptionAnalyticsData.Gamma, ref gamma);
                        CalculateSummaryValue(strategy.OptionAnalyticsData.Theta, ref theta);
                        CalculateSummaryValue(strategy.OptionAnalyticsData.Vega, ref vega);
                        CalculateSummaryValue(strategy.OptionAnalyticsData.Rho, ref rho);
                        CalculateSummaryValue(strategy.OptionAnalyticsData.TheoPL, ref theoPL);
                    }
                    CalculateSummaryValue(strategy.TotalBasis, ref totalBasis);
                    CalculateSummaryValue(strategy.UnrealizedGainLoss, ref totalUnRealizedGainLoss);
                }
                else
                {
                    summaryItemData = strategy;
                }
            }

            if (summaryItemData != null)
            {
                if (summaryItemData.OptionAnalyticsData == null)
                {
                    // A summary row without analytics gets a new analytics object so the totals
                    // have somewhere to go.
                    summaryItemData.OptionAnalyticsData = new OptionAnalytics();
                }
                summaryItemData.OptionAnalyticsData.Delta = delta != null ? delta.Value : 0.0;
                summaryItemData.OptionAnalyticsData.Gamma = gamma != null ? gamma.Value : 0.0;
                summaryItemData.OptionAnalyticsData.Theta = theta != null ? theta.Value : 0.0;
                summaryItemData.OptionAnalyticsData.Vega = vega != null ? vega.Value : 0.0;
                summaryItemData.OptionAnalyticsData.Rho = rho != null ? rho.Value : 0.0;
                summaryItemData.OptionAnalyticsData.TheoPL = theoPL != null ? theoPL.Value : 0.0;
                summaryItemData.TotalBasis = totalBasis != null ? totalBasis.Value : 0.0;
                summaryItemData.UnrealizedGainLoss = totalUnRealizedGainLoss != null ? totalUnRealizedGainLoss.Value : 0.0;
            }
        }

        /// <summary>
        /// Adds one value into a running total that starts as null. Example: null plus 2 gives 2,
        /// then plus 3 gives 5. A NaN sets the total to NaN, and any later addition keeps it NaN
        /// because NaN plus any number is NaN.
        /// </summary>
        private static void CalculateSummaryValue(double value, ref double? total)
        {
            if (double.IsNaN(value))
            {
                total = double.NaN;
            }
            else
            {
                total = value + (total != null ? total.Value : 0.0);
            }
        }


        /// <summary>
        /// Clears implied volatility for stock holdings among non-summary rows that have analytics.
        /// A row named "Stock" has its row-level value cleared. Other strategy rows clear it only
        /// on legs that are leg data, are equity legs and have their own analytics. A row with no
        /// legs list but an unpaired leg has its row value cleared whatever that leg's type. Rows
        /// with neither are left untouched.
        /// </summary>
        public static void UpdateImpliedVolatilityForStocks(List<StrategyPositionItemData> strategyPositionItemDataList)
        {
            foreach (StrategyPositionItemData strategyItemData in strategyPositionItemDataList.Where(x => !x.IsSummaryData && x.OptionAnalyticsData != null))
            {
                if (strategyItemData.StrategyLegs != null)
                {
                    if (strategyItemData.StrategyName == "Stock")
                    {
                        strategyItemData.OptionAnalyticsData.ImpliedVolatility = null;
                    }
                    else
                    {
                        foreach (var leg in strategyItemData.StrategyLegs)
                        {
                            if (leg.IsLegData && leg.Leg.IsEquityLeg && leg.OptionAnalyticsData != null)
                            {
                                leg.OptionAnalyticsData.ImpliedVolatility = null;
                            }
                        }
                    }
                }
                else if (strategyItemData.UnpairedLeg != null)
                {
                    strategyItemData.OptionAnalyticsData.ImpliedVolatility = null;
                }
            }
        }
    }
}
