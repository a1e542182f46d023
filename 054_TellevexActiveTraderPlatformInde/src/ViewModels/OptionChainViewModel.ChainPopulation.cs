/*
 * Builds and refreshes the option chain shown by this view model, in a single-leg path and a
 * multi-leg path. In the single-leg path, the legs nearest the last price are picked for each
 * selected expiration and their quotes are subscribed one chunk at a time. The accumulated quotes
 * are then written to the legs and the display list is rebuilt. In the multi-leg path, received
 * spread data is turned into items for one expiration, and this waits while `_requestInFlight`
 * marks leg quote chunks as pending. Expiration selection comes from a saved tool context, the
 * current filter or user preferences, and it feeds `_datesToFilterBy`, which both rebuilds key
 * `_itemsByDate` by.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

public partial class OptionChainViewModel : BaseQuoteViewModel, IOptionChainViewModel
{
    /// <summary>
    /// Returns contract symbols, each with the exchange suffix, for the legs to stream, or null
    /// when there are no legs.
    /// </summary>
    private List<String> GetSelectedOptions()
    {
        if (_optionLegs == null || _optionLegs.Count == 0)
        {
            return null;
        }
    
        // With an empty exchange code, contracts go out bare; otherwise "." plus the mapped
        // exchange code is appended to every contract.
        var suffix = string.IsNullOrEmpty(_exchangeCode) 
            ? string.Empty 
            : $".{_exchangeCode.GetActivOptionExchangeCode()}";
    
        // A null DatesToFilterBy lets every expiration through, and adjusted options are dropped
        // unless IsAdjustedOn is set.
        var filteredLegs = _optionLegs
            .Where(x => (DatesToFilterBy == null || DatesToFilterBy.Contains(x.Value.ExpirationDate))
                                               && (IsAdjustedOn || !x.Value.IsAdjustedOption));
    
        // The mapped count is doubled, and legs at the same strike tie on distance, so a map value
        // of 5 keeps the 10 legs nearest the last price per expiration. Filter types absent from
        // the map take the full filtered count, which keeps every leg.
        var filterLimit = OptionChainItemCollectionExtensions._takeMap.ContainsKey(SelectedStrikeFilter.FilterType) 
            ? OptionChainItemCollectionExtensions._takeMap[SelectedStrikeFilter.FilterType] * 2 
            : filteredLegs.Count(); // Default case for no filter
    
        // Each expiration group is sorted by absolute distance from Quote.LastPrice before Take.
        // Quote must be set, because this is read for each leg when ToList enumerates the query.
        var optionLegGrp = filteredLegs
            .GroupBy(x => x.Value.ExpirationDate)
            .SelectMany(x => x
                .OrderBy(y => Math.Abs(y.Value.Strike - Quote.LastPrice))
                .Take(filterLimit));
    
        return optionLegGrp.Select(leg => $"{leg.Value.Contract}{suffix}").ToList();
    }

    /// <summary>
    /// Streams quotes for the selected legs in chunks, one request after another, and then applies
    /// them and rebuilds the display.
    /// </summary>
    private void SubscribeSelectedSymbols()
    {
        if (_optionLegs == null || _optionLegs.Count == 0 || IsDeactivating) {return;}
        var singleLegOptionSymbolList = GetSelectedOptions();
        // Chunk splits the symbols into arrays of ADDITIONAL_QUOTE_REQUEST_COUNT, with a smaller
        // last chunk; for example, 250 symbols with a count of 100 give chunks of 100, 100 and 50.
        var requestQueue = new Queue<IEnumerable<string>>(singleLegOptionSymbolList.Chunk(Constants.ADDITIONAL_QUOTE_REQUEST_COUNT));

        // The delegate is declared as null first so that the lambda below can call itself from its
        // response callback.
        Action<IEnumerable<string>, int, List<QuoteItem>> chunkJob = null;
        chunkJob = (chunk, chunkCounter, combined) =>
        {
            // Each chunk becomes its own streaming request, flagged as an option chain request.
            var request = new QuoteRequest {SymbolList = chunk.ToList(), IsStreaming = true, Conflation = ConflationLevel.Quote, IsOptionChainRequest = true};
            // Every chunk's symbols are recorded as they are subscribed, so
            // StopOptionLegQuoteStreaming unsubscribes all of them.
            _streamingSymbolList.AddRange(request.SymbolList);
            QuoteService.Subscribe(new Request<QuoteRequest, List<QuoteItem>>(request, response =>
            {
                // An empty result or an unexpected request type returns here, without requesting
                // later chunks or updating the legs.
                if (response.Result == null 
                    || response.Result.Count == 0
                    || response.Params is not QuoteRequest quoteRequest 
                    || quoteRequest.SymbolList.Count == 0)
                    return;

                // The lowest and highest sequence numbers among the returned symbols bound this
                // chunk for the edge test below.
                var firstIndex = response.Result.Min(x => ObjectFactory<ISequenceUtility>.Instance.GetSeqNum(x.Symbol));
                var lastIndex = response.Result.Max(x => ObjectFactory<ISequenceUtility>.Instance.GetSeqNum(x.Symbol));
                // Each requested symbol with no returned quote gets a placeholder QuoteItem that
                // carries only its symbol and sequence number, so every requested symbol reaches
                // the combined list.
                var missingSymbols =
                    quoteRequest.SymbolList.Where(x => !response.Result.Select(y => y.Symbol).Contains(x))
                        .Select(z => new QuoteItem(z) {Seq = ObjectFactory<ISequenceUtility>.Instance.GetSeqNum(z)})
                        .ToList();

                foreach (var missingSymbol in missingSymbols)
                {
                    response.Result.Add(missingSymbol);
                }

                foreach (var quote in response.Result)
                {
                    // QuoteLEC is set only on multi-symbol requests, and only for quotes within
                    // FEED_LIMIT of either bound. For example, with first 10, last 50 and a limit
                    // of 5: Seq 12 gives 7 <= 10 and is marked, Seq 30 is not, and Seq 46 gives 51
                    // >= 50 and is marked.
                    quote.LecLedger = quoteRequest.SymbolList.Count > 1 && ((quote.Seq - Constants.FEED_LIMIT) <= firstIndex || (quote.Seq + Constants.FEED_LIMIT >= lastIndex)) ? ConfigurationSettings.Current.QuoteLEC : string.Empty;
                }

                combined.AddRange(response.Result);
                chunkCounter++;
                // chunkCounter was just incremented, so the chain goes on while chunks remain and
                // _cancelMultileg is false.
                if (chunkCounter != 0 && requestQueue.Count > 0 && !_cancelMultileg)
                {
                    var nextChunk = requestQueue.Dequeue();
                    // The next chunk is sent from inside this callback with the same combined
                    // list, so results pile up across chunks and only the last response falls
                    // through.
                    chunkJob(nextChunk, chunkCounter, combined);
                    return;
                }

                // After the final chunk, or after a cancellation, every accumulated quote is
                // applied to the legs at once, and only then is the display rebuilt.
                combined.UpdateOptionLegQuotes(_optionLegs);

                //after the requests come in the quotes will already exist in the option chain and only the price/volume will need to be updated
                PopulateOptionChainDisplayList();
                // Clearing this flag lets PopulateMultiLegOptionChain run again, because it
                // returns early while the flag is set.
                _requestInFlight = false;
                if(IsHistogramOn)
                {
                    _optionChainDisplay.CalculateHistogram(_currentStrategy);
                }
            }));
        };
        //the symbols are requested in chunks because of data collector limitations
        _requestInFlight = true;
        // Only the first chunk is started on a task; each later chunk is sent from the callback
        // that handled the chunk before it.
        Task.Factory.StartNew(() =>
        {
            if (requestQueue.Count > 0)
            {
                chunkJob(requestQueue.Dequeue(), 0, new List<QuoteItem>());
            }
        }, TaskCreationOptions.PreferFairness);
    }
    
    /// <summary>
    /// The spreads are stored on every response, but the chain is rebuilt only when the response
    /// belongs to the current spread request, so a stale reply does not repopulate the display.
    /// </summary>
    protected void OptionSpreadReceived(Response<SpreadDataRequest, ResponseWrapper<SpreadData>> response)
    {
        _optionSpreads = response.Result.Response;
        if (_optionSpreadRequest != null && _optionSpreadRequest.RequestParams == response.Params)
        {
            PopulateMultiLegOptionChain();
        }
    }

    protected void PopulateMultiLegOptionChain()
    {
        // exchangeCode stays empty, so the conversion below always receives an empty exchange
        // code.
        var exchangeCode = string.Empty;
        // Returns while leg quote chunks are still pending, during deactivation, or before any
        // spread data has arrived.
        if (_optionSpreads == null || _requestInFlight || IsDeactivating)
        {
            return;
        }

        if (_optionSpreads == null || _optionSpreads.SpreadGroupList == null ||
            _optionSpreads.SpreadGroupList.Count == 0)
        {
            // An empty spread group list shows the no-options message and ends the loading state.
            ErrorText = _noOptionsErrorMessage;
            IsOptionChainLoading = false;
            return;
        }

        try
        {
            UpdateOffsetFilter(_optionSpreads.OffsetFilters, _optionSpreads.SelectedOffsetFilter);
            var multiLegOptionChain = _optionSpreads.SpreadGroupList.ToOptionChainItems(CurrentStrategy,
                exchangeCode, _optionLegs, Quote);

            // Multi-leg view shows a single expiration, the first filter date. The index and the
            // display are rebuilt from scratch, since a single-leg rebuild after the leg quotes
            // arrived may already have keyed that date and filled the display.
            _itemsByDate.Clear();
            // Keys on the first filter date, so _datesToFilterBy must hold at least one date here.
            _itemsByDate.Add(_datesToFilterBy[0], multiLegOptionChain);
            UISync.Send(delegate
            {
                _optionChainDisplay.Clear();
                // With no Quote, the display is left cleared and stays empty.
                if (Quote != null)
                {
                    foreach (var item in multiLegOptionChain)
                    {
                        item.SetInTheMoney(Quote.LastPrice);
                        _optionChainDisplay.Add(item);
                    }
                }
            });

            // The multi-leg list is a copy of the display taken after the UI update has finished.
            _multiLegOptionChain = _optionChainDisplay.ToList();
        }
        catch (Exception e)
        {
            // Failures are logged, and the finally block ends the loading state whether or not
            // they occur.
            Logger.Error("Error populating multi leg OptionChain", e);
        }
        finally
        {
            IsOptionChainLoading = false;
        }
    }

    /// <summary>
    /// The single-leg path attaches quote handlers and builds the display synchronously; the
    /// multi-leg path defers to the spread data.
    /// </summary>
    private void ConstructOptionChain()
    {
        if (IsSingleLeg)
        {
            SubscribeUnsubscribeQuoteUpdates(_optionChain, true);
            PopulateOptionChainDisplayList();
            IsOptionChainLoading = false;
            if (IsHistogramOn)
                _optionChainDisplay.CalculateHistogram(CurrentStrategy);
        }
        else { PopulateMultiLegOptionChain(); }
    }

    /// <summary>
    /// Attaches or detaches Quote_PropertyChanged on the first leg quote and its second side.
    /// </summary>
    private void SubscribeUnsubscribeQuoteUpdates(IEnumerable<BaseOptionChainItemData> items, bool isSubscribe)
    {
        if (items == null)
        {
            return;
        }

        foreach (var item in items.Where(item => item.FirstLeg != null))
        {
            if (item.FirstLeg != null && item.FirstLeg.OptionQuote != null)
            {
                // The handler is always removed before the optional add, so repeated subscribe
                // calls leave a single attachment, and passing false only detaches.
                item.FirstLeg.OptionQuote.PropertyChanged -= Quote_PropertyChanged;
                if (isSubscribe)
                {
                    item.FirstLeg.OptionQuote.PropertyChanged += Quote_PropertyChanged;
                }
            }

            if (item.FirstLegSecondSide != null && item.FirstLegSecondSide.OptionQuote != null)
            {
                item.FirstLegSecondSide.OptionQuote.PropertyChanged -= Quote_PropertyChanged;
                if (isSubscribe)
                {
                    item.FirstLegSecondSide.OptionQuote.PropertyChanged += Quote_PropertyChanged;
                }
            }
        }
    }

    //this is for the histogram bar updates from quote feed
    private void Quote_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only Volume changes are acted on, and only while the histogram is shown.
        if(!_isHistogramOn) { return; }
        
        if(sender is not Quote quote) { return; }

        var symbol = quote.Security.Symbol;

        switch(e.PropertyName)
        {
            case "Volume":

                // Finds the first displayed item with this symbol on either side, then recomputes
                // the histogram over every item with the same expiration.
                var itemUpdated = _optionChainDisplay.FirstOrDefault(item =>
                    (item.OptionSide.Symbol == symbol || (item.OptionSecondSide != null && item.OptionSecondSide.Symbol == symbol)));
                if (itemUpdated != null)
                {
                    var items = from item in _optionChainDisplay
                        where item.ExpirationDate == itemUpdated.ExpirationDate
                        select item;
                    items.CalculateHistogram(_currentStrategy);
                }

                break;

            default:
                return;
        }
    }

    /// <summary>
    /// Unsubscribes the chain request, then the leg quote streams, then detaches the item handlers
    /// and the option stats.
    /// </summary>
    protected void StopOptionChainStreaming()
    {
        if (_optionChainRequest != null)
        {
            QuoteService.Unsubscribe(_optionChainRequest);
            _optionChainRequest = null;
        }

        StopOptionLegQuoteStreaming();

        SubscribeUnsubscribeQuoteUpdates(_optionChain, false);
        UnsubscribeOptionStats();
    }

    protected void StopOptionLegQuoteStreaming()
    {
        // Nothing is sent when no leg symbols were subscribed.
        if (_streamingSymbolList.Count == 0) { return; }

        var quotesRequest = new QuoteRequest { SymbolList = _streamingSymbolList, IsStreaming = true, Conflation = ConflationLevel.Quote };
        quotesRequest.IsOptionChainRequest = true;
        QuoteService.Unsubscribe(new Request<QuoteRequest, List<QuoteItem>>(quotesRequest));
        // The list is cleared after the unsubscribe, so a second call sends nothing.
        _streamingSymbolList.Clear();
    }

    protected void PopulateOptionChain(Dictionary<string, OptionLeg> legs)
    {
        // Nulling the spread request makes OptionSpreadReceived skip the multi-leg rebuild for a
        // pending spread reply.
        _optionSpreadRequest = null;
        _optionChain = legs.ToOptionChainItemDataList(Quote, CurrentStrategy);
    }

    protected void PopulateOptionChainDisplayList()
    {
        // An empty chain sets the error through the field and raises ErrorText itself.
        if (_optionChain == null || _optionChain.Count < 1)
        {
            _errorText = _noOptionsErrorMessage;
            RaisePropertyChanged("ErrorText");                
            return;
        }
        // With no Quote, the display keeps its previous contents.
        if (Quote == null) { return; }

        _optionChainDisplay.Clear();
        _itemsByDate.Clear();
        var filteredList = _optionChain.Filter(IsAdjustedOn, SelectedStrikeFilter, DatesToFilterBy, Quote.LastPrice);

        // Every selected date gets an empty list first. Each filtered item's expiration must be
        // one of these dates, or the indexer below throws.
        foreach (var dateFilter in _datesToFilterBy)
        {
            _itemsByDate.Add(dateFilter, new List<BaseOptionChainItemData>());
        }

        foreach (var item in filteredList)
        {
            _optionChainDisplay.Add(item);
            _itemsByDate[item.ExpirationDate].Add(item);
        }
        _optionChainDisplay?.ToList().ForEach(x => x.IsExpanded = true);
        _expirationDates?.ToList().ForEach(x => x.IsExpanded = true);

        _seedingInProgress = false;
        IsOptionChainLoading = false;

        if (_changedDate != null)
        {
            // After a date change, focus moves to the lowest-sorted strike of that date, or to
            // null when that date has no items.
            OptionChainItemInFocus = _optionChainDisplay.Where(item => item.ExpirationDate == _changedDate.Date).OrderBy(item => item.StrikePriceSortField).FirstOrDefault();
        }
    }

    protected void PopulateExpirationDateList()
    {
        // Rebuilds the expiration list from _optionChain, which must be set.
        _expirationDates = new ObservableCollection<ExpirationData>(_optionChain.GetExpirationDates());
    }

    protected void SelectExpirationDates(bool isSeedingInProgress = false)
    {
        if (_expirationDates == null || _expirationDates.Count < 1) { return; }

        _updatingDates = true;

        // The saved dates are used only when seeding is requested and the saved list is non-empty.
        var expirDatesLocalContextCache = LocalContext[0]["SelectedExpirations"] as List<ExpirationData>;
        var canSeedExpirDates = isSeedingInProgress && expirDatesLocalContextCache != null && expirDatesLocalContextCache.Count > 0;

        if (IsSingleLeg)
        {
            if (canSeedExpirDates)
            {
                foreach (var cachedExpiryDate in expirDatesLocalContextCache)
                {
                    foreach (var expiryDate in _expirationDates)
                    {
                        if (expiryDate.Date == cachedExpiryDate.Date)
                        {
                            expiryDate.IsSelected = true;
                            expiryDate.IsExpanded = cachedExpiryDate.IsExpanded;
                        }
                    }
                }
                // Matching saved dates are selected and their expansion restored without
                // deselecting others, then the filter list is rebuilt from the selections.
                UpdateDatesToFilterBy();
            }
            else if (_datesToFilterBy != null && _datesToFilterBy.Count > 0)
            {
                //populate selected dates list with _datesToFilterBy values if its not empty
                foreach (var expiryDate in _expirationDates)
                {
                    // Mirrors the current filter dates onto the selection flags.
                    expiryDate.IsSelected = _datesToFilterBy.Contains(expiryDate.Date);
                }
            }
            else
            {
                //adding expiry date filter from user preference default.
                SelectDatesBasedOnPreferences();
            }
            _updatingDates = false;
        }
        else
        {
            DateTime firstExpryToSelect;
            if (canSeedExpirDates)
            {
                firstExpryToSelect = expirDatesLocalContextCache[0].Date;
                foreach (var expiryDate in _expirationDates)
                {
                    if (expiryDate.Date == expirDatesLocalContextCache[0].Date)
                    {
                        expiryDate.IsExpanded = expirDatesLocalContextCache[0].IsExpanded;
                    }
                }
            }
            else
            {
                // Uses the first filter date, or the first listed expiration when the filter is
                // empty; _datesToFilterBy must not be null here.
                firstExpryToSelect = _datesToFilterBy.Count > 0 ? _datesToFilterBy[0] : _expirationDates[0].Date;
            }
           
            // The multi-leg filter is always reduced to one date, even when near and far dates are
            // selected below.
            _datesToFilterBy = new List<DateTime> { firstExpryToSelect };

            if (_currentStrategy.IsFarNear())
            {
                // A near and a far date are seeded only when two expirations were saved.
                if (canSeedExpirDates && expirDatesLocalContextCache.Count > 1)
                {
                    foreach (var cachedExpiryDate in expirDatesLocalContextCache)
                    {
                        foreach (var expiryDate in _expirationDates)
                        {
                            if (expiryDate.Date == cachedExpiryDate.Date)
                            {
                                expiryDate.IsSelected = true;
                                expiryDate.IsExpanded = cachedExpiryDate.IsExpanded;
                            }
                        }
                    }
                    // The first saved date becomes the near date and the second becomes the far
                    // date.
                    NearFarDates = new NearFarDates
                    {
                        nearDate = expirDatesLocalContextCache[0],
                        farDate = expirDatesLocalContextCache[1]
                    };
                }
                else
                {
                    //for far near only select the first two dates
                    int counter = 0;
                    // Without two saved dates, far/near strategies select the first two expirations
                    // in list order.
                    foreach (var expiryDate in _expirationDates)
                    {
                        // With 5 expirations, the first 2 are selected and the other 3 are
                        // deselected.
                        if(counter < 2)
                        {
                            expiryDate.IsSelected = true;
                        }
                        else
                        {
                            expiryDate.IsSelected = false;
                        }
                        counter++;
                    }
                }
            }
            else
            {
                foreach (var expiryDate in _expirationDates)
                {
                    // Non-far/near strategies select only the single filter date.
                    expiryDate.IsSelected = _datesToFilterBy.Contains(expiryDate.Date);
                }
            }
            _updatingDates = false;
        }
    }

    protected void SelectDatesBasedOnPreferences()
    {
       // The NoExpirations preference shows the expiration error and deselects every date, leaving
       // the filter list untouched.
       if (_optionChainPreferences.DefaultExpirationFilter == (int)ExpirationDateFilter.NoExpirations)
       {
            ErrorText = _expirationDateErrorMessage;
            
            if(_expirationDates.Any(x => x.IsSelected))
            {
                int exprdateindex = 0;
                var expiryDates = _expirationDates.ToList();
                while (exprdateindex < expiryDates.Count())
                {
                    if (expiryDates[exprdateindex].IsSelected)
                    {
                        expiryDates[exprdateindex].IsSelected = false;
                    }
                    exprdateindex++;
                }
            }
       }
       else
       {
            var expDatefilter = _optionChainPreferences.DefaultExpirationFilter;
            // Integer preferences that are not defined in ExpirationDateFilter fall back to All.
            var dateFilter =
                (ExpirationDateFilter)(Enum.IsDefined(typeof(ExpirationDateFilter), expDatefilter)
                    ? expDatefilter
                    : (int)ExpirationDateFilter.All);

            foreach (var expiryDate in _expirationDates)
            {
                // Each filter maps to a predicate over the expiration date that decides its
                // selection.
                expiryDate.IsSelected = _expirationFilterMappings[dateFilter](expiryDate.Date);
            }

            UpdateDatesToFilterBy();
        }
    }

    protected void UpdateDatesToFilterBy()
    {
        // Rebuilds the filter list from the selections and saves the selected entries under
        // "SelectedExpirations" in the tool context.
        _datesToFilterBy = _expirationDates.Where(exp => exp.IsSelected).Select(exp => exp.Date).ToList();
        ToolLayoutProperties.ToolContext["SelectedExpirations"] = _expirationDates.Where(exp => exp.IsSelected).ToList();
    }

    private void ClearOffsetFilter()
    {
        // The change is raised only when filters were present.
        if (OffsetFilters != null)
        {
            OffsetFilters = null;
            RaisePropertyChanged("OffsetFilters");
        }
    }

    private void ClearSelectedDates()
    {
        // The flag is raised while selections are cleared.
        _updatingDates = true;
        if (_expirationDates == null) { return; }
        foreach (var expiryDate in _expirationDates.Where(exp => exp.IsSelected))
        {
            expiryDate.IsSelected = false;
        }
        _updatingDates = false;
    }

    private void ClearOptionChain()
    {
        ErrorText = string.Empty;
        RaisePropertyChanged(nameof(IsPutCallRatioVisible));
        // Resets the sort to the docked or the undocked default.
        SetDefaultSort();
    }

    private void SetDefaultSort()
    {
        if (IsDocked)
        {
            CurrentSort = _defaultDockedSortDescription;
        }
        else
        {
            CurrentSort = _defaultSortDescription;
        }
    }
}
