/*
 * Turns account strategies into Option Analytics position rows, fetches quotes for their legs and
 * loads option statistics for the selected symbol. CreateOptionPositionItems builds the rows, and
 * RequestStrategyLegQuotes then requests a one-time quote for every leg symbol in OptionPositions.
 * StrategyLegQuotesReceived keeps only the newest response and runs
 * OnStrategyLegQuotesResponseChanged once that response is complete;
 * PopulateStrategyLegsQuoteItems and UpdateEvalPriceOnLegQuoteReceived then copy quotes onto the
 * legs and recompute totals. The option statistics subscription lives in _optionStatsRequest, and
 * the PropertyChanged handler must stay attached only to the current OptionStatisticsItem.
 * BuildTradeStatistics creates the twelve statistic rows once, and LoadTradeStatistics fills them
 * from an OptionStatistics snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using System.ComponentModel.Composition;
using Tellevex.Kali.Common.PAL;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Represents a Microsoft view model that contains data for the Option Analytics
    /// display and conforms to the status interfaces.
    /// 
    /// All the ViewModels in this namespace represent their UI counterparts.
    /// </summary>
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        /// <summary>
        /// Adds the passed in strategies as positions 
        /// </summary>
        /// <param name="strategies">The strategies to be added to the view model</param>
        /// <param name="isSimulated">Whether the created positions are simulated</param>
        private List<StrategyPositionItemData> CreateOptionPositionItems(IEnumerable<Strategy> strategies, bool isSimulated = false)
        {
            // An empty or fully filtered input returns an empty list, never null.
            List<StrategyPositionItemData> newPositionCollection = new List<StrategyPositionItemData>();
            StrategyPositionItemData currentPosition;

            if (strategies.Count() > 0)
            {
                // For each strategy passed in
                foreach (var strategy in strategies)
                {
                    // Multi-leg strategies become one row each, but the whole strategy is dropped
                    // if any of its legs is a mini option.
                    if (strategy.IsStrategy)
                    {
                        if (!strategy.Legs.Any(leg => IsMiniOption(leg.Symbol)))
                        {
                            currentPosition = new StrategyPositionItemData(strategy);
                            currentPosition.IsSimulatedPosition = isSimulated;

                            if (isSimulated)
                            {
                                // Runs only here, once per new simulated row, because it flips
                                // signs; running it a second time on the same row would undo the
                                // flip.
                                CalculateSimulatedPositionsEvalPrice(currentPosition);
                            }

                            // The buy ratio is worked out only for multi-leg rows; the split-up
                            // legs below get neither the ratio nor the sign adjustment.
                            OAPositionsHelper.CalculateBuyRatio(currentPosition);

                            newPositionCollection.Add(currentPosition);
                        }
                    }
                    else
                    {
                        //break up the simple strategy of positions into individual positions.
                        foreach (var legStrategy in strategy.Legs)
                        {
                            // A strategy that is not IsStrategy is split, so a holding with three
                            // legs yields three separate rows, each built from one leg.
                            currentPosition = new StrategyPositionItemData(legStrategy);
                            currentPosition.IsSimulatedPosition = isSimulated;

                            newPositionCollection.Add(currentPosition);
                        }
                    }
                }
            }
            return newPositionCollection;
        }

        /// <summary>
        /// Negates EvalPrice on every short leg (Quantity below zero) of a simulated row, so a leg
        /// with quantity -2 and EvalPrice 1.50 ends up at -1.50. Legs with a null EvalPrice are
        /// left alone, and long legs are never touched.
        /// </summary>
        private void CalculateSimulatedPositionsEvalPrice(StrategyPositionItemData item)
        {
            if (item.IsSimulatedPosition)  {     
                foreach (StrategyLegPositionItemData legItem in item.StrategyLegs)
                {
                    //if short leg, EvalPrice is not reflected correctly 
                    if (legItem.Leg.Quantity < 0) 
                    {
                        if(legItem.Leg.EvalPrice != null)
                            legItem.Leg.EvalPrice = legItem.Leg.EvalPrice * -1;
                    }             
                }              
            }
        }        

        /// <summary>
        /// Subscribes for strategy leg quotes
        /// </summary>
        private void RequestStrategyLegQuotes()
        {
            // Collects leg symbols from multi-leg rows and unpaired-leg symbols from single rows.
            // Multi-leg symbols are skipped when blank, but unpaired symbols are added as they
            // are.
            var symbols = new List<string>();

            foreach (StrategyPositionItemData stratItem in OptionPositions)
            {
                if (stratItem.IsStrategy && stratItem.StrategyLegs != null)
                {
                    foreach (StrategyLegPositionItemData legItem in stratItem.StrategyLegs)
                    {
                        if (!string.IsNullOrWhiteSpace(legItem.Leg.Symbol))
                        {
                            symbols.Add(legItem.Leg.Symbol);
                        }
                    }
                }
                else if (stratItem.UnpairedLeg != null)
                {
                    symbols.Add(stratItem.UnpairedLeg.Symbol);
                }
            }

            if (symbols.Count > 0)
            {
                // Removes duplicate symbols, so two strategies that share a leg ask for it only
                // once.
                symbols = symbols.Distinct().ToList();

                // A non-streaming request, so each leg gets a snapshot and not ongoing updates;
                // nothing is requested when no symbols were found.
                QuoteRequest param = new QuoteRequest
                {
                    Conflation = ConflationLevel.Loaded,
                    IsStreaming = false,
                    SymbolList = symbols
                };

                var strategyLegsStreamingRequest = new Request<QuoteRequest, QuoteResponse>(param, StrategyLegQuotesReceived);
                QuoteService.Subscribe(strategyLegsStreamingRequest);
            }
        }

        /// <summary>
        /// An asynchronous callback from the request
        /// </summary>
        /// <param name="response">The response containing the result</param>
        private void StrategyLegQuotesReceived(Response<QuoteRequest, QuoteResponse> response)
        {
            // The handler is taken off the previous response first, so only the newest response
            // can trigger leg processing.
            if (_strategyLegsQuoteResponse != null)
            {
                _strategyLegsQuoteResponse.PropertyChanged -= new PropertyChangedEventHandler(OnStrategyLegQuotesResponseChanged);
            }

            _strategyLegsQuoteResponse = response.Result;

            // A complete response is processed at once, with null event arguments. Otherwise
            // processing waits for the response's PropertyChanged.
            if (response.Result.RequestComplete)
            {
                if (IsZooming)
                {
                    // The zoom flag is raised only when the complete response arrives while
                    // IsZooming is true.
                    _shouldZoomPersist = true;
                }

                OnStrategyLegQuotesResponseChanged(this, null);
            }
            else
            {
                _strategyLegsQuoteResponse.PropertyChanged += new PropertyChangedEventHandler(OnStrategyLegQuotesResponseChanged);
            }
        }

        /// <summary>
        /// For each option position, populate any corresponding QuoteItems in the List.
        /// </summary>
        /// <param name="quoteItemList">The collection of QuoteItems passed in from 
        /// a source like the QuoteResponse</param>
        private void PopulateStrategyLegsQuoteItems(List<QuoteItem> quoteItemList)
        {
            // Matches quotes to legs by exact, case-sensitive symbol equality. A leg with no match
            // keeps whatever QuoteData it already had.
            foreach (var strategyItem in _optionPositions)
            {
                if (strategyItem.IsStrategy)
                {
                    foreach (var legItem in strategyItem.StrategyLegs)
                    {
                        if (!string.IsNullOrEmpty(legItem.Leg.Symbol))
                        {
                            if (legItem.IsOption)
                            {
                                QuoteItem quoteItem = quoteItemList.FirstOrDefault(item => item.Symbol.Equals(legItem.Leg.Symbol));
                                if (quoteItem != null)
                                {
                                    // The leg gets its own new QuoteItem and Quote, filled by
                                    // CopyFrom, instead of a reference to the item in the incoming
                                    // list.
                                    legItem.QuoteData = new QuoteItem()
                                    {
                                        Quote = new Quote()
                                    };
                                    legItem.QuoteData.CopyFrom(quoteItem);
                                }
                            }
                            else
                            {
                                // Legs that are not options take their quote from the view model's
                                // own QuoteItem, not from the leg-quote list.
                                legItem.QuoteData = new QuoteItem()
                                {
                                    Quote = new Quote()
                                };
                                legItem.QuoteData.CopyFrom(QuoteItem);
                            }
                        }
                    }
                }
                else if (strategyItem.UnpairedLeg != null)
                {
                    QuoteItem quoteItem = quoteItemList.FirstOrDefault(item => item.Symbol.Equals(strategyItem.UnpairedLeg.Symbol));
                    // Single-leg rows take last, bid and ask straight from the matched quote, and
                    // only when that quote has a Quote object.
                    if (quoteItem != null && quoteItem.Quote != null)
                    {
                        strategyItem.LastPrice = quoteItem.Quote.LastPrice;
                        strategyItem.NetBid = quoteItem.Quote.BidPrice;
                        strategyItem.NetAsk = quoteItem.Quote.AskPrice;
                    }
                }
            }
        }

        /// <summary>
        /// For each option position, the LegItem.QuoteItem.Quote will depend on 
        /// the request and whether the SymbolType is OPTION. Calculate the EvalPrice
        /// based on the _optionPositions and the respective QuoteItem that was
        /// just updated on the new incoming QuoteResponse.
        /// </summary>
        /// <param name="positionItems">The new List of option positions</param>
        private void UpdateEvalPriceOnLegQuoteReceived(List<StrategyPositionItemData> positionItems)
        {
            #region Set EvalPrice on each item
            // Runs over every row passed in. Leg-level work applies only to multi-leg rows whose
            // legs hold quote data, but the three row totals are recomputed for every row.
            foreach (StrategyPositionItemData item in positionItems)
            {
                if (item.IsStrategy && item.StrategyLegs != null)
                {
                    foreach (StrategyLegPositionItemData leg in 
                        item.StrategyLegs.Where(q =>q.QuoteData != null && q.QuoteData.Quote != null))
                    {
                        // A zero ContractSize counts as "not supplied" and keeps the existing
                        // multiplier. A size of 100 sets ContractMultiplier to 100 before the
                        // leg's gain/loss is computed.
                        if (leg.QuoteData.Quote.ContractSize != default(long))
                        {
                            leg.Leg.ContractMultiplier = leg.QuoteData.Quote.ContractSize; 
                        }
                        leg.SetUnrealizedGainLoss();
                    }
                }
                // Totals are computed only after all legs of the row are updated, so they reflect
                // the new leg values.
                item.SetTotalEvalPrice();
                item.SetTotalUnrealizedGainLoss();
                item.SetTotalBasis();
            }
            #endregion
        }

        /// <summary>
        /// Subscribes for the option statistics for the specified symbol.
        /// </summary>
        private void RequestOptionStats()
        {
            // Create a new request.
            // Unix version supplies '.' so remove, but windows doesn't supply '.' so no change
            _optionStatsRequest =
                new Request<OptionStatisticsRequest, ResponseWrapper<OptionStatisticsContainer>>(
                    new OptionStatisticsRequest() { Symbol = this.SelectionSymbol.StartsWith(".", StringComparison.CurrentCulture) ? this.SelectionSymbol.Remove(0, 1) : this.SelectionSymbol },
                    res =>
                    {
                        // Ignore unmatched responses.
                        if (res.Params != _optionStatsRequest.RequestParams)
                            return;

                        // The handler is moved from the old container to the new one: detach,
                        // replace, notify, reattach. Without the detach, the old container would
                        // keep raising events into this view model.
                        UnRegisterOptionStatsEvents();
                        this.OptionStatisticsItem = res.Result.Response;
                        OnOptionStatisticsChanged();
                        RegisterOptionStatsEvents();
                    });

            // The response callback above is what fills OptionStatisticsItem.
            _oaService.Subscribe(_optionStatsRequest);
        }

        /// <summary>
        /// Unsubscribes from the option statistics for the current item.
        /// </summary>
        private void UnRegisterOptionStats()
        {
            // Does nothing when no request is active, so calling it twice is harmless.
            if (_optionStatsRequest != null)
            {
                _oaService.Unsubscribe(_optionStatsRequest);
                // Events must be detached before OptionStatisticsItem is cleared.
                // UnRegisterOptionStatsEvents works on the current item, so clearing it first
                // would leave the handler attached.
                UnRegisterOptionStatsEvents();

                OptionStatisticsItem = null;
                _optionStatsRequest = null;
            }
        }

        /// <summary>
        /// Registers the needed events for the ongoing request.
        /// </summary>
        private void RegisterOptionStatsEvents()
        {
            // Both event helpers skip a null OptionStatisticsItem, so they can run before any
            // statistics have arrived.
            if (this.OptionStatisticsItem != null)
            {
                this.OptionStatisticsItem.PropertyChanged += this.OnOptionStatisticsContainerPropertyChanged;
            }
        }

        /// <summary>
        /// Unregisters the needed events for the ongoing request.
        /// </summary>
        private void UnRegisterOptionStatsEvents()
        {
            if (this.OptionStatisticsItem != null)
            {
                this.OptionStatisticsItem.PropertyChanged -= this.OnOptionStatisticsContainerPropertyChanged;
            }
        }

        /// <summary>
        /// Builds the internal list of trade statistics for later use.
        /// </summary>
        private void BuildTradeStatistics()
        {
            // Appends twelve rows keyed by OptionTradeStatisticKeys. Because this is AddRange,
            // calling it again would add a second copy of every row. Rows with no type argument
            // use the constructor's default type.
            _innerTradeStatistics.AddRange(new OptionTradeStatisticViewModel[]
                    {   
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.TotalVolume, "Total Volume"),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.NinetyDayAvgVolume, "90 Day Avg Volume"),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.OpenInterest, "Open Interest"),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.AvgOpenInterest, "Avg Open Interest"),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.SoldOnBid, "Sold on Bid", OptionTradeStatisticType.EdgeTrade),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.SoldOnBidPercentTotal, "% of Total", OptionTradeStatisticType.PercentOfTotal),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.SoldOnBidOTM, "> 5% OTM", OptionTradeStatisticType.OutOfTheMoney),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.BoughtOnAsk, "Bought on Ask", OptionTradeStatisticType.EdgeTrade),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.BoughtOnAskPercentTotal, "% of Total", OptionTradeStatisticType.PercentOfTotal),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.BoughtOnAskOTM, "> 5% OTM", OptionTradeStatisticType.OutOfTheMoney),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.NetDeltas, "Net Deltas", OptionTradeStatisticType.Net),
                        new OptionTradeStatisticViewModel(OptionTradeStatisticKeys.NetPremium, "Net Premium", OptionTradeStatisticType.NetMoney)
                    });
        }

        /// <summary>
        /// Loads the internal list of trade statistics with data for later use.
        /// </summary>
        private void LoadTradeStatistics(OptionStatistics stats)
        {
            // Each ForItem call targets the row with the given key and returns a value that the
            // next ForItem chains on. The rows must therefore already exist, built by
            // BuildTradeStatistics.
            _innerTradeStatistics.ForItem(OptionTradeStatisticKeys.TotalVolume, x =>
            {
                x.CallVolume = stats.CallVolume;
                x.PutVolume = stats.PutVolume;
                // The four volume and open-interest rows all take the same shape: call value, put
                // value, a call/put ratio from OptionStatistics.CalculateRatio, and a total taken
                // from the stats.
                x.CallPutRatio = OptionStatistics.CalculateRatio(stats.CallVolume, stats.PutVolume);
                x.Total = stats.CallPutVolume;
            })
            .ForItem(OptionTradeStatisticKeys.NinetyDayAvgVolume, x =>
            {
                x.CallVolume = stats.AvgCallVolume;
                x.PutVolume = stats.AvgPutVolume;
                x.CallPutRatio = OptionStatistics.CalculateRatio(stats.AvgCallVolume, stats.AvgPutVolume);
                x.Total = stats.CallPutAvgVolume;
            })
            .ForItem(OptionTradeStatisticKeys.OpenInterest, x =>
            {
                x.CallVolume = stats.CallOpenInterest;
                x.PutVolume = stats.PutOpenInterest;
                x.CallPutRatio = OptionStatistics.CalculateRatio(stats.CallOpenInterest, stats.PutOpenInterest);
                x.Total = stats.CallPutOpenInterest;
            })
            .ForItem(OptionTradeStatisticKeys.AvgOpenInterest, x =>
            {
                x.CallVolume = stats.AvgCallOpenInterest;
                x.PutVolume = stats.AvgPutOpenInterest;
                x.CallPutRatio = OptionStatistics.CalculateRatio(stats.AvgCallOpenInterest, stats.AvgPutOpenInterest);
                x.Total = stats.CallPutAvgOpenInterest;
            })
            .ForItem(OptionTradeStatisticKeys.SoldOnBid, x =>
            {
                x.CallVolume = stats.CallsOnBid;
                x.PutVolume = stats.PutsOnBid;
                x.CallPutRatio = OptionStatistics.CalculateRatio(stats.CallsOnBid, stats.PutsOnBid);
                x.Total = stats.CallsPutsOnBid;
            })
            .ForItem(OptionTradeStatisticKeys.SoldOnBidPercentTotal, x =>
            {
                // The percent-of-total rows fill only the percentage fields and leave the volume,
                // ratio and total fields unchanged.
                x.CallPercentage = stats.CallsOnBidPercentage;
                x.PutPercentage = stats.PutsOnBidPercentage;
                x.TotalPercentage = stats.CallsPutsOnBidPercentage;
            })
            .ForItem(OptionTradeStatisticKeys.SoldOnBidOTM, x =>
            {
                x.CallVolume = stats.OtmCallsOnBid;
                x.CallPercentage = stats.OtmCallsOnBidPercentage;
                x.PutVolume = stats.OtmPutsOnBid;
                x.PutPercentage = stats.OtmPutsOnBidPercentage;
                // The OTM total is summed here rather than read from the stats, so 300 OTM calls
                // and 200 OTM puts give a total of 500.
                x.Total = stats.OtmCallsOnBid + stats.OtmPutsOnBid;
                x.TotalPercentage = stats.OtmCallsPutsOnBidPercentage;
            })
            .ForItem(OptionTradeStatisticKeys.BoughtOnAsk, x =>
            {
                x.CallVolume = stats.CallsOnAsk;
                x.PutVolume = stats.PutsOnAsk;
                x.CallPutRatio = OptionStatistics.CalculateRatio(stats.CallsOnAsk, stats.PutsOnAsk);
                x.Total = stats.CallsPutsOnAsk;
            })
            .ForItem(OptionTradeStatisticKeys.BoughtOnAskPercentTotal, x =>
            {
                x.CallPercentage = stats.CallsOnAskPercentage;
                x.PutPercentage = stats.PutsOnAskPercentage;
                x.TotalPercentage = stats.CallsPutsOnAskPercentage;
            })
            .ForItem(OptionTradeStatisticKeys.BoughtOnAskOTM, x =>
            {
                x.CallVolume = stats.OtmCallsOnAsk;
                x.CallPercentage = stats.OtmCallsOnAskPercentage;
                x.PutVolume = stats.OtmPutsOnAsk;
                x.PutPercentage = stats.OtmPutsOnAskPercentage;
                x.Total = stats.OtmCallsOnAsk + stats.OtmPutsOnAsk;
                x.TotalPercentage = stats.OtmCallsPutsOnAskPercentage;
            })
            .ForItem(OptionTradeStatisticKeys.NetDeltas, x =>
            {
                // The net rows reuse CallVolume and PutVolume to hold delta or premium values and
                // never set CallPutRatio.
                x.CallVolume = stats.CallDelta;
                x.PutVolume = stats.PutDelta;
                x.Total = stats.CallPutDelta;
            })
            .ForItem(OptionTradeStatisticKeys.NetPremium, x =>
            {
                x.CallVolume = stats.CallPremium;
                x.PutVolume = stats.PutVolume;
                x.Total = stats.CallPutPremium;
            });
        }
    }
}
