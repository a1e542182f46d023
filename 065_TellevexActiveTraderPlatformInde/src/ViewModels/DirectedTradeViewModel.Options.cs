/*
 * Holds the options side of the directed-trade view model. It turns an option chain for Symbol
 * into expiration and strike pickers, and resolves the chosen expiration, strike and call/put into
 * one OptionLeg. For that leg it loads a montage of per-exchange quotes that feed the ask/bid
 * top-of-book lists, DepthOfBookData, the streaming symbol list and the marketplace routes.
 * RequestOptionChain's callback posts InitializeOptionLegInformation to the UI thread, and the
 * ExpirationDate, Strike and SubType setters each call SetOptionLegInfo. Setting OptionLegInfo
 * tears down the previous book and invokes the montage request, whose callback posts
 * InitializeOptionMontageData. The OptionQuoteItem and OptionQuote setters move their
 * PropertyChanged handlers so only the current objects are listened to.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using Kali.Common.Abstractions;
    using Kali.Common.Util;
    using Kali.CommonUI.PAL;

    public partial class DirectedTradeViewModel : BaseQuoteViewModel, IDirectedTradeViewModel
    {
        #region Public Properties

        /// <summary>
        /// Gets OptionQuoteItem Instance
        /// </summary>
        public QuoteItem OptionQuoteItem
        {
            get
            {
                return _optionQuoteItem;
            }

            set
            {
                // Reference comparison, so assigning the item already held does nothing, not even
                // the property-changed notification.
                if (_optionQuoteItem != value)
                {
                    if (_optionQuoteItem != null)
                    {
                        // Detaching first stops a later "Quote" change on the replaced item from
                        // overwriting OptionQuote through OnOptionQuoteItemPropertyChanged.
                        _optionQuoteItem.PropertyChanged -=
                            OnOptionQuoteItemPropertyChanged;
                    }

                    _optionQuoteItem = value;
                    RaisePropertyChanged(OptionQuoteItemChangedEventArgs);

                    if (_optionQuoteItem != null)
                    {
                        // If the item already has its quote it is taken at once and no handler is
                        // attached. Otherwise the handler waits for the item's "Quote" property to
                        // be filled.
                        if (_optionQuoteItem.Quote != null)
                        {
                            OptionQuote = _optionQuoteItem.Quote;
                        }
                        else
                        {
                            _optionQuoteItem.PropertyChanged +=
                              OnOptionQuoteItemPropertyChanged;
                        }
                    }
                    else
                    {
                        // Clearing the item also clears OptionQuote, which in turn detaches
                        // OnOptionQuotePropertyChanged from the old quote.
                        OptionQuote = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets OptionQuote Instance
        /// </summary>
        public Quote OptionQuote
        {
            get
            {
                return _optionQuote;
            }

            set
            {
                if (_optionQuote != value)
                {
                    if (_optionQuote != null)
                    {
                        // The old quote stops feeding time-and-sale entries into
                        // TimeAndSaleDataList once it is replaced.
                        _optionQuote.PropertyChanged -=
                            OnOptionQuotePropertyChanged;
                    }

                    _optionQuote = value;

                    if (_optionQuote != null)
                    {
                        // CurrentTrade is only updated for a non-null quote, so setting null
                        // leaves the previous Security and margin flag on the trade.
                        CurrentTrade.IsSecurityAvailableAsMarginPosition =
                            IsSecurityAvailableAsMarginInPositions();
                        CurrentTrade.Security = _optionQuote.Security;
                        _optionQuote.PropertyChanged +=
                            OnOptionQuotePropertyChanged;
                    }

                    // Raised on every change, including a change to null.
                    RaisePropertyChanged("ShowPresetButtons");
                }
            }
        }

        /// <summary>
        /// Gets OptionLegInfo Instance
        /// </summary>
        public OptionLeg OptionLegInfo
        {
            get
            {
                return _optionLeg;
            }

            set
            {
                // There is no equality check, so assigning the same leg again repeats the whole
                // teardown. For a non-null leg it also issues a new montage request.
                _optionLeg = value;

                RaisePropertyChanged(OptionLegInfoChangedEventArgs);
                RaisePropertyChanged(IsAdjustedOptionChangedEventArgs);

                // To remove option top of book quotes and quote item's 
                // property changed notification
                if (QuoteItemList != null && QuoteItemList.Count > 2)
                {
                    // Only items from index 2 on lose the top-of-book handlers; the first two
                    // entries are left attached.
                    for (int optionQuoteCount = 2;
                         optionQuoteCount < QuoteItemList.Count;
                         optionQuoteCount++)
                    {
                        if (QuoteItemList[optionQuoteCount].Quote != null)
                        {
                            QuoteItemList[optionQuoteCount].Quote.PropertyChanged
                                -= OnOptionTopOfBookQuotePropertyChanged;
                        }

                        QuoteItemList[optionQuoteCount].PropertyChanged
                            -= OnOptionTopOfBookQuoteItemPropertyChanged;
                    }
                }

                // The lists are emptied but kept, unlike ClearDirectedTradeOptions which nulls
                // them. SortBookCommand therefore still passes its null check and copies an empty
                // book.
                if (_askTopOfBook != null)
                {
                    _askTopOfBook.Clear();
                }

                if (_bidTopOfBook != null)
                {
                    _bidTopOfBook.Clear();
                }

                // Streaming is stopped and the ticket cleared only when a real leg is set.
                // Assigning null just empties the books and handlers above.
                if (_optionLeg != null)
                {
                    // Dropping the old quote item here also drops OptionQuote and its
                    // time-and-sale handler before the new contract's data arrives.
                    OptionQuoteItem = null;
                    StopStreaming();
                    _symbolList.Clear();
                    ClearTradeTicket();
                    // The request is keyed on the contract. OnOptionMontageDataReceived compares
                    // response.Params to the current leg's contract, so replies for a leg that has
                    // since been replaced are ignored.
                    Request<string, ResponseWrapper<List<Quote>>> montageRequest =
                        new Request<string, ResponseWrapper<List<Quote>>>(
                        _optionLeg.Contract, OnOptionMontageDataReceived);
                    montageRequest.Invoke(TradeService);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether Selected Option is Adjusted or not
        /// </summary>
        public bool IsAdjustedOption
        {
            get
            {
                if (OptionLegInfo == null)
                {
                    return false;
                }

                return OptionLegInfo.IsAdjustedOption;
            }
        }

        /// <summary>
        /// Gets or sets date of the Option Expiration by which the holder
        /// of the option can rightfully buy or sell the underlying assets.
        /// </summary>
        public DateTime? ExpirationDate
        {
            get
            {
                return _expirationDate;
            }

            set
            {
                // The error is cleared on every assignment, even when the value is unchanged.
                ClearError("ExpirationDate");
                if (_expirationDate != value)
                {
                    _expirationDate = value;
                    RaisePropertyChanged(ExpirationDateChangedEventArgs);
                    // Strikes are rebuilt only once a chain has been loaded. The lookup expects
                    // the date to be a key of _strikesByExpirationDate, which holds for dates
                    // taken from ExpirationDates because both come from the same keys.
                    if (_expirationDate.HasValue
                        && _strikesByExpirationDate != null
                        && _strikesByExpirationDate.Count > 0)
                    {
                        // The old strike list is emptied before the new date's strikes are added,
                        // so the picker never mixes dates.
                        _availableStrikes.Clear();
                        foreach (string strike
                            in _strikesByExpirationDate[_expirationDate])
                        {
                            AvailableStrikes.Add(strike);
                        }

                        // The current Strike and SubType are kept, and the leg is looked up for
                        // the new date. If that strike does not exist for the date, OptionLegInfo
                        // ends up null.
                        SetOptionLegInfo();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets Security Strike price for the selected option
        /// </summary>
        public string Strike
        {
            get
            {
                return _strike;
            }

            set
            {
                if (_strike != value)
                {
                    // Unlike ExpirationDate, the error is cleared only when the value actually
                    // changes.
                    ClearError("Strike");
                    _strike = value;
                    RaisePropertyChanged(StrikeChangedEventArgs);
                    // Every strike change re-resolves the leg, which, through the OptionLegInfo
                    // setter, restarts streaming and the montage request.
                    SetOptionLegInfo();
                }
            }
        }

        /// <summary>
        /// Gets or sets the Option Type, Call or Put
        /// </summary>
        public string SubType
        {
            get
            {
                return _subType;
            }

            set
            {
                if (_subType != value)
                {
                    ClearError("SubType");
                    _subType = value;
                    RaisePropertyChanged(SubTypeChangedEventArgs);
                    // Set to null by ClearDirectedTradeOptions; SetOptionLegInfo then returns
                    // without a lookup because SubType is blank.
                    SetOptionLegInfo();
                }
            }
        }

        /// <summary>
        /// Gets Command to sort DepthOfBook as per user preferences.
        /// </summary>
        public ICommand SortBookCommand
        {
            get
            {
                // Each read while _sortBookCommand is null builds a new RelayCommand around the
                // same delegate.
                return _sortBookCommand ??
                       new RelayCommand<string>(
                           delegate(string sortBy)
                           {
                               // A blank argument or the sort already in effect is ignored, so
                               // repeated clicks on the same column do nothing.
                               if (!string.IsNullOrWhiteSpace(sortBy)
                                   && !DTPreferences.BookSortBy.Equals(sortBy))
                               {
                                   // The preference is stored and announced before the null check,
                                   // so the sort choice changes even when no book has been loaded
                                   // yet.
                                   DTPreferences.BookSortBy = sortBy;
                                   RaisePropertyChanged(
                                       IsBookSortedByPriceChangedEventArgs);

                                   // Both lists are null after ClearDirectedTradeOptions, or
                                   // before any montage reply has arrived.
                                   if (_askTopOfBook == null || _bidTopOfBook == null)
                                   {
                                       return;
                                   }

                                   // The stored lists are re-sorted and then copied into the bound
                                   // collections, which are cleared first so each price level
                                   // appears once.
                                   SortTopOfBookAsPerCustomerPreferences();
                                   DepthOfBookData.AskDepthOfBook.Clear();
                                   _askTopOfBook.ForEach(
                                       (DepthOfBookItem item)
                                       => DepthOfBookData
                                          .AskDepthOfBook.Add(item));
                                   DepthOfBookData.BidDepthOfBook.Clear();
                                   _bidTopOfBook.ForEach(
                                       (DepthOfBookItem item)
                                       => DepthOfBookData
                                          .BidDepthOfBook.Add(item));
                               }
                           });
            }
        }

        /// <summary>
        /// Gets a value indicating whether DepthOfBook should be sorted as
        /// per Book sortBy property
        /// </summary>
        public bool IsBookSortedByPrice
        {
            get
            {
                // Any stored value other than BOOK_SORTBY_PRICE, including null, means the book is
                // not sorted by price.
                return BOOK_SORTBY_PRICE.Equals(DTPreferences.BookSortBy);
            }
        }

        /// <summary>
        /// Gets or sets Collection of all the available expiration dates
        /// </summary>
        public ObservableCollection<DateTime?> ExpirationDates
        {
            get
            {
                return _expirationDates;
            }

            set
            {
                if (_expirationDates != value)
                {
                    _expirationDates = value;
                    RaisePropertyChanged(ExpirationDatesChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets OptionSubType List of Call and Put strings
        /// </summary>
        public List<string> OptionSubTypeList
        {
            get
            {
                // Built once on first read. These strings must match OptionLeg.SubType, because
                // SetOptionLegInfo compares SubType with it directly.
                return _optionSubTypeList ?? (_optionSubTypeList = new List<string>
                                              {
                                                  "Call",
                                                  "Put"
                                              });
            }
        }

        /// <summary>
        /// Gets or sets Collection of all the available strikes
        /// </summary>
        public ObservableCollection<string> AvailableStrikes
        {
            get
            {
                return _availableStrikes;
            }

            set
            {
                if (_availableStrikes != value)
                {
                    _availableStrikes = value;
                    RaisePropertyChanged(AvailableStrikesChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the option chain is for a directed equity security
        /// </summary>
        public bool EquityResearch
        {
            get
            {
                return ContextViewModel.IsResearchAvailableInContextMenu && CurrentTrade.IsDirectedEquity;
            }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Request service to fetch Option Chain
        /// </summary>
        private void RequestOptionChain()
        {
            // Without a symbol no chain is requested and the pickers keep their current contents.
            if (!string.IsNullOrWhiteSpace(Symbol))
            {
                // The symbol travels with the request so that OnOptionChainReceived can drop a
                // chain for a symbol the user has since changed.
                OptionChainRequest optionChainRequest =
                    new OptionChainRequest(Symbol, CurrentContractType);
                Request<OptionChainRequest, List<OptionLeg>>
                    request = new Request<OptionChainRequest,
                        List<OptionLeg>>(
                        optionChainRequest,
                        OnOptionChainReceived);
                QuoteService.Subscribe(request);
            }
        }

        /// <summary>
        /// Sets option leg info by calculating Expiration date, Strike and
        /// sub typeof the option
        /// </summary>
        private void SetOptionLegInfo()
        {
            if (!string.IsNullOrWhiteSpace(Symbol))
            {
                // No lookup happens until all three pickers are filled, so partial selections
                // leave OptionLegInfo as it was.
                if (ExpirationDate.HasValue
                    && !string.IsNullOrWhiteSpace(SubType)
                    && !string.IsNullOrWhiteSpace(Strike))
                {
                    double strike = 0.0;
                    int splitIndex = 0;

                    // This check is needed to find the option in OptionChain
                    // whether a security is Adjusted option or not
                    int index = Strike.IndexOf(" Adj");
                    if (index != -1)
                    {
                        // A failed parse leaves the value at 0, so a malformed adjusted strike is
                        // treated as unadjusted.
                        double.TryParse(Strike.Substring(0, index), out strike);
                        int.TryParse(Strike.Substring(index + 4), out splitIndex);
                    }
                    else
                    {
                        double.TryParse(Strike, out strike);
                    }

                    string optionRoot = Symbol;
                    // When IsIndex reports an index symbol, its first character is removed so the
                    // root can match the chain's contract roots.
                    if (IsIndex(optionRoot))
                    {
                        optionRoot = Symbol.Remove(0, 1);
                    }

                    if (splitIndex > 0)
                    {
                        // The adjustment number is appended to the root; for example, symbol "ABC"
                        // with splitIndex 1 gives root "ABC1". This is then matched against
                        // leg.ContractRoot.
                        optionRoot = optionRoot + splitIndex;
                    }

                    // Clearing first runs the setter's teardown. If no leg matches, the leg stays
                    // null and no montage request is sent.
                    OptionLegInfo = null;
                    if (splitIndex > 0)
                    {
                        // Adjusted legs also need the contract root to match, so a plain leg and
                        // an adjusted leg at the same strike and date are not confused.
                        OptionLegInfo
                            = _optionChain.Where(leg =>
                                                    leg.ExpirationDate ==
                                                        ExpirationDate.Value &&
                                                    leg.Strike == strike &&
                                                    leg.SubType == SubType &&
                                                    leg.ContractRoot == optionRoot).FirstOrDefault();
                    }
                    else
                    {
                        // Without a split index the root is not compared, so the first leg in
                        // chain order with this date, strike and type is chosen.
                        OptionLegInfo
                            = _optionChain.Where(leg =>
                                                    leg.ExpirationDate ==
                                                        ExpirationDate.Value &&
                                                    leg.Strike == strike &&
                                                    leg.SubType == SubType).FirstOrDefault();
                    }

                    RaisePropertyChanged(CurrentContractTypeChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Stores necessary OptionChain info and updates Availble expirations
        /// collection and enables Montage button
        /// </summary>
        /// <param name="response">Response wrapper object</param>
        private void OnOptionChainReceived(
            Response<OptionChainRequest, List<OptionLeg>> response)
        {
            // Replies with no result, or for a symbol other than the current one, are dropped.
            // Changes that touch bound collections are posted to the UI thread through UISync.
            if (response.Result != null
                && !string.IsNullOrWhiteSpace(Symbol)
                && Symbol.Equals(response.Params.RequestSymbol))
            {
                // ToList makes a local copy of the chain, so later changes to the response list do
                // not reach _optionChain.
                _optionChain = response.Result.ToList();
                // The map is emptied here, but it is only refilled in the posted
                // InitializeOptionLegInformation.
                _strikesByExpirationDate.Clear();
                // An empty chain is reported as an error only when the underlying quote is valid.
                // An empty chain without a valid quote goes through normal initialization and
                // simply yields empty pickers.
                if (_optionChain != null
                  && _optionChain.Count == 0
                  && Quote != null
                  && Quote.IsValidQuote)
                {
                    UISync.Post(delegate
                    {
                        SetError("Symbol", NoOptionsErrorMessage);
                        ClearDirectedTradeOptions();
                    });
                }
                else
                {
                    UISync.Post(InitializeOptionLegInformation);
                }
            }
        }

        /// <summary>
        /// Stores necessary OptionData in local collections and updates
        /// Available Expirations and Strikes collection
        /// </summary>
        private void InitializeOptionLegInformation()
        {
            // The whole chain is scanned again for each expiration date not yet in the map,
            // collecting every strike for that date.
            foreach (OptionLeg option in _optionChain)
            {
                DateTime? expDate = option.ExpirationDate;
                if (!_strikesByExpirationDate.ContainsKey(expDate))
                {
                    List<string> strikes = new List<string>();
                    foreach (OptionLeg leg in _optionChain)
                    {
                        if (option.ExpirationDate.Equals(leg.ExpirationDate))
                        {
                            // Adjusted legs carry the digits of their contract root. For root
                            // "ABC1", stripping letters leaves "1", so strike 12.5 is shown as
                            // "12.5 Adj 1". If anything but letters and digits remains, the parse
                            // fails and "Adj 0" is shown.
                            if (leg.IsAdjustedOption)
                            {
                                string contractRoot =
                                  Regex.Replace(leg.ContractRoot, @"[a-zA-Z]", string.Empty);
                                int splitIndex = 0;
                                int.TryParse(contractRoot.Trim(), out splitIndex);
                                strikes.Add(string.Format(
                                    "{0} Adj {1}",
                                    leg.Strike.ToString(),
                                    splitIndex));
                            }
                            else
                            {
                                strikes.Add(leg.Strike.ToString());
                            }
                        }
                    }

                    // Calls and puts at the same strike produce the same string, and Distinct
                    // keeps one of them.
                    strikes = strikes.Distinct().ToList();
                    // Ordered with SortStrikPrices, because the entries are strings that may
                    // include "Adj" suffixes.
                    strikes.Sort(new SortStrikPrices());
                    _strikesByExpirationDate.Add(option.ExpirationDate, strikes);
                }
            }

            // Both pickers are emptied. Strikes come back only when an ExpirationDate is set,
            // through its setter.
            ExpirationDates.Clear();
            AvailableStrikes.Clear();
            // Dates are listed in ascending order, with a null date, if present, first.
            foreach (DateTime? expDate in _strikesByExpirationDate.Keys.OrderBy(x => x))
            {
                ExpirationDates.Add(expDate);
            }

            Context context = null;
            // A replace order takes its selection from LocalContext[0]; a new order uses the
            // tool's own context.
            if (CurrentTrade.IsReplace)
            {
                context = LocalContext[0];
            }
            else
            {
                context = ToolLayoutProperties.ToolContext;
            }

            if (context != null)
            {
                if (CurrentTrade.IsDirectedOption)
                {
                    // The unboxing cast needs the stored value to be a DateTime or null, which is
                    // what ParseCustomerEnteredOption writes.
                    if (((DateTime?)context["MLOExpiration"]).HasValue)
                    {
                        // The date is only selected if it is in the loaded chain, but the strike
                        // and call/put below are applied either way.
                        if (ExpirationDates.Contains(Convert.ToDateTime(context["MLOExpiration"])))
                        {
                            ExpirationDate = Convert.ToDateTime(context["MLOExpiration"]);
                        }

                        SetStrikePriceFromContext(context);
                        string cpFlag = context["CallPut"] != null ? context["CallPut"].ToString() : string.Empty;
                        // Only values starting with "C" give a call, so an empty or missing flag
                        // becomes "Put".
                        SubType = cpFlag.StartsWith("C") ? "Call" : "Put";
                        // Clearing the expiration stops the same preselection from being applied
                        // again on the next chain load.
                        context["MLOExpiration"] = null;
                    }
                }
            }

            // Runs once per entered symbol, because the symbol is cleared right after.
            ParseCustomerEnteredOption();
            _customerEnteredOptionSymbol = string.Empty;
        }

        /// <summary>
        /// Sets strike price based on what we have received from the context
        /// </summary>
        /// <param name="context">Context instance</param>
        private void SetStrikePriceFromContext(Context context)
        {
            // A missing strike becomes an empty string. That does not parse and is assigned as-is
            // below.
            string strikeValue = context["MLOStrike"] != null ?
                                 context["MLOStrike"].ToString() : string.Empty;
            double strike = 0.0;
            // Strike price might have .0 at the end, removing it
            if (double.TryParse(strikeValue, out strike))
            {
                // Normalizes the number's text, so "25.0" becomes "25" and matches the strike
                // strings built from leg.Strike.ToString(). An adjusted strike such as "25 Adj 1"
                // fails to parse and is kept unchanged.
                strikeValue = strike.ToString();
            }

            // The adjusted check always looks at LocalContext[0].Symbol, whichever context
            // supplied the strike.
            if (strikeValue.Contains("Adj") || !(OptionContractHelper.IsAdjustedOptionType
                                                (LocalContext[0].Symbol)))
            {
                Strike = strikeValue;
            }
            else
            {
                // match.Value[0] is only the first character of the first digit run, so digits
                // "12" give "25 Adj 1".
                Match match = Regex.Match(LocalContext[0].Symbol, @"(\d+)");
                if (match.Success)
                {
                    Strike = string.Format("{0} Adj {1}",
                                           strikeValue, match.Value[0]);
                }
            }

            // Set even when no Strike was assigned above. While it is true,
            // ParseCustomerEnteredOption makes no changes.
            _isStrikePriceSetFromContext = true;
        }

        /// <summary>
        /// Breaks the entire Option symbol entered by the customer in to
        /// required parts to populate in the UI
        /// </summary>
        private void ParseCustomerEnteredOption()
        {
            // Applies only when a symbol was typed, the context has not already set the strike,
            // and the option quote has arrived.
            if (!string.IsNullOrWhiteSpace(_customerEnteredOptionSymbol)
                && !_isStrikePriceSetFromContext && OptionQuote != null)
            {
                DateTime? expirationDate = OptionQuote.ExpirationDate;
                if (expirationDate.HasValue)
                {
                    // The time of day is dropped before the date is assigned, and the setter then
                    // fills the strikes for that date.
                    ExpirationDate = OptionQuote.ExpirationDate.Value.Date;
                }

                if (OptionContractHelper.IsAdjustedOptionType(_customerEnteredOptionSymbol))
                {
                    double strikePrice = OptionQuote.StrikePrice;
                    if (!(strikePrice.ToString().Contains("Adj")))
                    {
                        // The first character of the first digit run in the typed symbol becomes
                        // the adjustment number, in the same way as SetStrikePriceFromContext.
                        Match match = Regex.Match(_customerEnteredOptionSymbol, @"(\d+)");
                        if (match.Success)
                        {
                            Strike = string.Format("{0} Adj {1}",
                                                       OptionQuote.StrikePrice.ToString(), match.Value[0]);
                        }
                    }
                    else
                    {
                        Strike = OptionQuote.StrikePrice.ToString();
                    }
                }
                else
                {
                    Strike = OptionQuote.StrikePrice.ToString();
                }

                // Only an exact "P" gives a put, whereas the context path treats anything not
                // starting with "C" as a put.
                SubType = "P".Equals(OptionQuote.CallPutFlag) ?
                          "Put" : "Call";

                // The resolved selection is written back to the tool context.
                // InitializeOptionLegInformation can then reapply it when the chain is loaded
                // again.
                ToolLayoutProperties.ToolContext["MLOExpiration"] = ExpirationDate;
                ToolLayoutProperties.ToolContext["MLOStrike"] = Strike;
                ToolLayoutProperties.ToolContext["CallPut"] = SubType;
            }
        }

        /// <summary>
        /// Gets OptionRoot from option symbol
        /// </summary>
        /// <param name="optionSymbol">client entered option symbol</param>
        /// <returns>OptionRoot of security</returns>
        private string GetOptionRoot(string optionSymbol)
        {
            string[] symbolSplits = null;
            if (!string.IsNullOrWhiteSpace(optionSymbol))
            {
                // Only uppercase runs are matched, so lowercase letters remain inside the pieces
                // between matches.
                var regex = new Regex("([A-Z]+)");
                // Breaks the symbol startign with the first alphabet
                symbolSplits = regex.Split(optionSymbol);
            }

            // Any symbol with a different number of uppercase runs, or not starting with one,
            // yields an empty root.
            if (symbolSplits == null || symbolSplits.Count() != 5)
            {
                return string.Empty;
            }

            return symbolSplits[1];
        }

        #endregion Private Methods

        #region Event Handlers

        /// <summary>
        /// Event handler for Option QuoteItem's change in property
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void OnOptionQuoteItemPropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            // Reads OptionQuoteItem rather than sender. This matches because the setter detaches
            // the old item before a new one is stored.
            if (e.PropertyName.Equals("Quote")
                && OptionQuoteItem.Quote != null)
            {
                OptionQuote = OptionQuoteItem.Quote;
            }
        }

        /// <summary>
        /// Event handler for OptionQuote's change in property
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event args</param>
        private void OnOptionQuotePropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            // Displays the timeandsalechart when you click on option chain in MLO
            if (TimeAndSaleDataList != null
                && CurrentTrade.IsDirectedOption
                && e.PropertyName.Equals("TimeAndSaleInfo"))
            {
                // Only the time-and-sale subclass carries the entry; other event args with this
                // property name are skipped.
                Quote.TimeAndSalePropertyChangedEventArgs timeAndSaleEventArg =
                    e as Quote.TimeAndSalePropertyChangedEventArgs;
                if (timeAndSaleEventArg != null)
                {
                    // AddFirst keeps the newest trade at the head of the list.
                    TimeAndSaleDataList.AddFirst(timeAndSaleEventArg.Value);
                }
            }
        }

        /// <summary>
        /// Clears Option Chain data and resets option chain specific properties
        /// </summary>
        private void ClearDirectedTradeOptions()
        {
            // The full reset happens only when the symbol differs from DisplaySymbol or
            // stockToOptionToggle is false. Otherwise only the leg, and possibly the quote item,
            // are cleared.
            if ((!string.IsNullOrWhiteSpace(Symbol)
                 && !Symbol.Equals(DisplaySymbol))
                || stockToOptionToggle == false)
            {
                if (_optionChain != null)
                {
                    _optionChain.Clear();
                }

                if (ExpirationDates != null)
                {
                    ExpirationDates.Clear();
                }

                if (AvailableStrikes != null)
                {
                    AvailableStrikes.Clear();
                }

                if (_strikesByExpirationDate != null)
                {
                    _strikesByExpirationDate.Clear();
                }

                if (QuoteItemList != null && QuoteItemList.Count > 2)
                {
                    for (int optionQuoteCount = 2;
                         optionQuoteCount < QuoteItemList.Count;
                         optionQuoteCount++)
                    {
                        if (QuoteItemList[optionQuoteCount].Quote != null)
                        {
                            QuoteItemList[optionQuoteCount].Quote.PropertyChanged
                                -= OnOptionTopOfBookQuotePropertyChanged;
                        }

                        QuoteItemList[optionQuoteCount].PropertyChanged
                            -= OnOptionTopOfBookQuoteItemPropertyChanged;
                    }
                }

                if (_askTopOfBook != null)
                {
                    _askTopOfBook.Clear();
                    // Nulling the lists makes SortBookCommand return early until a new montage
                    // reply rebuilds them.
                    _askTopOfBook = null;
                }

                if (_bidTopOfBook != null)
                {
                    _bidTopOfBook.Clear();
                    _bidTopOfBook = null;
                }

                StopStreaming();
                _symbolList.Clear();
                // Going through the setter calls SetOptionLegInfo, which returns at once because
                // SubType is now blank.
                SubType = null;
            }

            // Always runs, so any montage in flight is ignored on arrival because its contract no
            // longer matches.
            OptionLegInfo = null;

            // A pending typed symbol keeps the quote item, because ParseCustomerEnteredOption
            // still needs its OptionQuote.
            if (string.IsNullOrWhiteSpace(_customerEnteredOptionSymbol))
            {
                OptionQuoteItem = null;
            }
        }

        /// <summary>
        /// Receives top of book quotes (option top of book symbol 2 pairs)
        /// </summary>
        /// <param name="response">Object containing the result or fault info</param>
        private void OnOptionMontageDataReceived
            (Response<string, ResponseWrapper<List<Quote>>> response)
        {
            // Replies are accepted only for the leg still selected; response.Result itself must be
            // non-null.
            if (response.Result.Response != null && OptionLegInfo != null
                && OptionLegInfo.Contract.Equals(response.Params))
            {
                List<Quote> quotes = response.Result.Response;
                // Used as the initial capacity of both lists, which get exactly one entry per
                // quote.
                int quoteCount = quotes.Count();

                // Initializing option TOB collections
                _askTopOfBook = new List<DepthOfBookItem>(quoteCount);
                _bidTopOfBook = new List<DepthOfBookItem>(quoteCount);

                // Storing option TOB quotes
                DepthOfBookItem itemTob;
                DepthOfBookItem itemBidTob = null;
                foreach (Quote quote in quotes)
                {
                    string origSymbol = quote.UserSymbol;
                    string exchShortName = quote.ExchangeShortName;
                    // Each exchange quote yields one ask item and one bid item at the same index.
                    // The casts drop any fractional size.
                    itemTob = new DepthOfBookItem()
                              {
                                  Symbol = origSymbol,
                                  Market = exchShortName,
                                  Price = quote.AskPrice,
                                  Shares = (int)quote.AskSize
                              };

                    itemBidTob = new DepthOfBookItem()
                                 {
                                     Symbol = origSymbol,
                                     Market = exchShortName,
                                     Price = quote.BidPrice,
                                     Shares = (int)quote.BidSize
                                 };

                    _askTopOfBook.Add(itemTob);
                    _bidTopOfBook.Add(itemBidTob);
                }

                // Sorted by the current preference before anything is copied into DepthOfBookData.
                SortTopOfBookAsPerCustomerPreferences();
                
                // Storing requested option and under lying equity symbol
                _symbolList.Add(Symbol);
                _symbolList.Add(OptionLegInfo.Contract);
                _symbolList.AddRange(quotes.Select(quote => quote.UserSymbol).ToList());
                RequestQuote();

                // Initializing marketplaceList for Ticker page
                _marketPlaceList = new List<MarketplaceData>();
                InitializeMarketPlaceData(quotes);

                // Initializing Data seen in top of Montage and enable montage
                // and Ticker buttons
                UISync.Post(delegate
                            {
                                InitializeOptionMontageData(response);
                            });
            }
        }

        /// <summary>
        /// Initializes Top of book for Montage and enables Montage and Ticker
        /// button
        /// </summary>
        /// <param name="response">Result wrapper object</param>
        private void InitializeOptionMontageData(
            Response<string, ResponseWrapper<List<Quote>>> response)
        {
            // A new book is created for the contract, replacing the old one rather than clearing
            // it.
            DepthOfBookData = new DepthOfBook(response.Params);
            _askTopOfBook.ForEach((DepthOfBookItem item) =>
              DepthOfBookData.AskDepthOfBook.Add(item));
            _bidTopOfBook.ForEach((DepthOfBookItem item) =>
              DepthOfBookData.BidDepthOfBook.Add(item));
            CurrentTrade.CurrentMarketplaceData = _marketPlaceList;
            // Detached before Route is assigned, so this assignment does not reach
            // OnCurrentTradePropertyChanged. It is not reattached in this method.
            CurrentTrade.PropertyChanged -= OnCurrentTradePropertyChanged;
            // The route is the first marketplace whose name equals the preferred default route, or
            // null when none matches.
            CurrentTrade.Route = CurrentTrade.CurrentMarketplaceData
                                 .FirstOrDefault((MarketplaceData m)
                                 => m.Marketplace
                                 == _dtTradePreferences.OptionsDefaultRoute);

            ApplyDefaults();
            SeedTicket();
        }

        #endregion Event Handlers
    }
}
