/*
 * Requests quote snapshots over HTTP, parses the XML reply into QuoteItem objects and writes them
 * into the SecurityCacheItem cache passed to the constructor. Each Execute overload joins its
 * symbols into one comma-separated parameter and calls the base Update with a success handler and
 * an exception handler for the configured endpoint. On success, the snapshot path parses the reply
 * with ProcesXml and then routes every quote by its SC code. Currency quotes get their own
 * exchange rate, quotes coded "H" take the rate of a cached currency entry, and all others are
 * copied as they are. If a needed rate is not cached, those quotes are held back and a second
 * PollingRequest is sent for the missing currency symbols. The original request completes only
 * after that reply has been applied, while the counting path just reports true on success and
 * false on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Adapter for the snapshot service behind the "BellenorEndpoint" endpoint. It handles two
    /// request kinds: quote snapshots (PollingRequest to a list of QuoteItem) and quote counting (a
    /// symbol list to bool). Parsed quotes are written into the shared SecurityCacheItem cache that
    /// was passed to the constructor.
    /// </summary>
    public class BellenorAdapter : BaseHttpService, IService<List<string>, bool>, IService<PollingRequest, List<QuoteItem>>
    {
        #region Fields

        #region XML Tags

        /// <summary>
        /// Element names read from the XML reply. Each SYMBOL_RESPONSE groups the QUOTE_DATA and
        /// STATUS elements for one requested symbol. SYMBOL is read from SYMBOL_RESPONSE,
        /// ERROR_CODE and ERROR_TEXT from STATUS, and most other names through QUOTE_DATA.
        /// </summary>
        private const string SymbolResponseTag    = "SYMBOL_RESPONSE";
        private const string StatusTag            = "STATUS";
        private const string QuoteDataTag         = "QUOTE_DATA";
        private const string SymbolTag            = "SYMBOL";
        private const string ErrorCodeTag         = "ERROR_CODE";
        private const string ErrorTextTag         = "ERROR_TEXT";
        private const string QuoteTypeTag         = "QUOTE_TYPE";
        private const string SecurityTypeTag      = "SECURITY_TYPE";
        private const string RequestSymbolTag     = "REQUEST_SYMBOL";
        private const string AskExchangeTag       = "ASK_EXCHANGE";
        private const string AskPriceTag          = "ASK_PRICE";
        private const string AskSizeTag           = "ASK_SIZE";
        private const string AskDayLowTag         = "ASK_LOW_TODAY";
        private const string AskDayHighTag        = "ASK_HIGH_TODAY";
        private const string Average10DayVolumeTag= "AVG_VOL_10_DAY";
        private const string Average90DayVolumeTag= "AVG_VOL_90_DAY";
        private const string BidExchangeTag       = "BID_EXCHANGE";
        private const string BidPriceTag          = "BID_PRICE";
        private const string BidSizeTag           = "BID_SIZE";
        private const string BidDayLowTag         = "BID_LOW_TODAY";
        private const string BidDayHighTag        = "BID_HIGH_TODAY";
        private const string DayHighTag           = "DAY_HIGH";
        private const string DayLowTag            = "DAY_LOW";
        private const string EPSTag               = "EPS";
        /// <summary>
        /// LAST_DATE and LAST_TIME form the first date and time pair tried when filling
        /// LastDateTime and ActivityTimeLast.
        /// </summary>
        private const string LastDateTag          = "LAST_DATE";
        private const string LastTimeTag          = "LAST_TIME";
        private const string LastPriceTag         = "LAST_PRICE";
        private const string LastExchangeTag      = "LAST_EXCHANGE";
        private const string LastSizeTag          = "LAST_SIZE";
        private const string NetChangeTodayTag    = "NETCHG_TODAY";
        private const string NameTag              = "NAME";
        private const string OpenPriceTag         = "OPEN_PRICE";
        private const string CusipTag             = "CUSIP";
        private const string SedolTag             = "SEDOL";
        private const string IsinTag              = "ISIN";
        private const string PercentChangeTodayTag= "PCT_CHG_TODAY";
        private const string PERatioTag           = "PE_RATIO";
        private const string PrevClosePriceTag    = "PREV_CLOSE_PRICE";
        private const string PrevCloseDateTag     = "PREV_CLOSE_DATE";
        private const string PrimaryExchangeTag   = "PRIMARY_EXCHANGE";
        /// <summary>
        /// The RV_SUBJECT value is stored in RVSubject as it is, and it is also split by
        /// GetFpsSymbolFromRVSubject to produce FpsSymbol.
        /// </summary>
        private const string RVSubjectTag         = "RV_SUBJECT";
        /// <summary>
        /// SC_CODE decides both the SecurityType returned by GetSecurityType and the branch each
        /// quote takes in ProcessSecurityListAsync. SC_CODE3 matters only when SC_CODE is "K".
        /// </summary>
        private const string SCCodeTag            = "SC_CODE";
        private const string SCCode3Tag           = "SC_CODE3";
        private const string TickTag              = "TICK";
        private const string TradingSymbolTag     = "TRADING_SYMBOL";
        private const string VolumeTag            = "VOLUME";
        private const string YearHighPriceTag     = "YEAR_HIGH_PRICE";
        private const string YearLowPriceTag      = "YEAR_LOW_PRICE";
        private const string YearHighDateTag      = "YEAR_HIGH_DATE";
        private const string YearLowDateTag       = "YEAR_LOW_DATE";
        /// <summary>
        /// CUMULATIVE_VALUE is not stored on the quote; together with VOLUME it yields VWAP through
        /// GetVWAP.
        /// </summary>
        private const string CumulativeValueTag   = "CUMULATIVE_VALUE";
        private const string TradeBlocksTodayTag  = "TRADE_BLOCKS_TODAY";
        private const string TradeBlocksVolumeTag = "TRADE_BLOCK_VOLUME_TODAY";
        private const string YieldTag             = "YIELD";
        private const string SplitFactorTag       = "SPLIT_FACTOR";
        private const string ConditionTag         = "TRADING_HALT_CODE";
        private const string UPCTag               = "UPC_71_RESTRICTED";
        private const string FinancialStatTag     = "FINANCIAL_STAT_IND";
        private const string CallPutFlagTag       = "CALL_PUT_FLAG";
        private const string ContractHighTag      = "CONTRACT_HIGH";
        private const string ContractLowTag       = "CONTRACT_LOW";
        private const string ContractHighDateTag  = "CONTRACT_HIGH_DATE";
        private const string ContractLowDateTag   = "CONTRACT_LOW_DATE";
        private const string ContractSizeTag      = "CONTRACT_SIZE";
        private const string ExpirationDateTag    = "EXPIRATION_DATE";
        private const string StrikePriceTag       = "STRIKE_PRICE";
        private const string UnderlyingSymbolTag  = "UNDERLYING_SECURITY_SYMBOL";
        /// <summary>
        /// The NAV elements act as fallbacks when the usual fields are absent: NAV_PRICE_CLOSE for
        /// LastPrice, NAV_NETCHG for Change, NAV_PRICE_PREV_CLOSE for ClosePrice and
        /// NAV_PREV_CLOSE_DATE for CloseDate. None of these values is divided by the price divisor.
        /// </summary>
        private const string NavDateTag           = "NAV_DATE";
        private const string NavPriceCloseTag     = "NAV_PRICE_CLOSE";
        private const string NavDatePrevTag       = "NAV_PREV_CLOSE_DATE";
        private const string NavPriceClosePrevTag = "NAV_PRICE_PREV_CLOSE";
        private const string NavOfferPriceTag     = "NAV_PRICE_OFFER";
        private const string NavNetChangeTag      = "NAV_NETCHG";
        private const string LoadPercentTag       = "LOAD_PERCENT";
        private const string OpenInterestTag      = "OPEN_INTEREST";
        /// <summary>
        /// Currency is filled from one of three elements: CURR_DIRECTION when SC_CODE is "X",
        /// MAJOR_CURRENCY when IS_MINOR is "Y", and CURRENCY otherwise.
        /// </summary>
        private const string CurrencyTag          = "CURRENCY";
        private const string CurrencySymbolTag    = "MAJOR_CURRENCY_UNICODE";
        private const string CurrencyDirectionTag = "CURR_DIRECTION";
        /// <summary>
        /// Only the exact value "Y" switches on minor-currency handling. In that case prices are
        /// divided by MAJOR_CURRENCY_DIVISOR and CurrencyDivisor takes that value; any other value
        /// keeps the divisor at 1.
        /// </summary>
        private const string CurrencyIsMinorTag   = "IS_MINOR";
        private const string CurrencyDivisorTag   = "MAJOR_CURRENCY_DIVISOR";
        private const string CurrencyNameTag      = "CURRENCY_NAME";
        private const string MajorCurrencyTag     = "MAJOR_CURRENCY";
        private const string ActivityDateLastTag  = "ACTIVITY_DATE_LAST";
        private const string ActivityTimeLastTag  = "ACTIVITY_TIME_LAST";
        private const string DividendTag          = "CASH_DIV_RATE";
        private const string DividendDateTag      = "CASH_DIV_PAY_DATE";
        private const string ExDividendDateTag    = "CASH_DIV_EX_DATE";
        private const string NativeDividendTag    = "UNCONVERTED_DIV_RATE";
        private const string NativeDividendCurrTag= "UNCONVERTED_DIV_CUR";
        private const string SectorTag            = "SECTOR";
        private const string IndustryGroupTag     = "INDUSTRY_GROUP";
        private const string IndustryTag          = "INDUSTRY";
        private const string SubIndustryTag       = "SUB_INDUSTRY";
        private const string IntrinsicValueTag    = "INTRINSIC_VALUE";
        private const string TimeValueTag         = "TIME_VALUE";
        private const string OptionTypesTag       = "OPTION_TYPES";
        private const string ContractTypeTag      = "CONTRACT_TYPE";

        #endregion

        #region Local constants

        private const string EmptyTag = "";

        #region Contract Types

        private const string ContractTypeNormal             = "NORMAL";
        private const string ContractTypeAdjustment         = "ADJUSTMENT";
        private const string ContractTypeSpinoff            = "SPINOFF";
        private const string ContractTypeMerger             = "MERGER";
        private const string ContractTypePercentage         = "PERCENTAGE";
        private const string ContractTypeCreditDefault      = "CREDIT_DEFAULT";
        private const string ContractTypeFixedReturn        = "FIXED_RETURN";
        private const string ContractTypeBinary             = "BINARY";
        private const string ContractTypeDelayedStart       = "DELAYED_START";
        private const string ContractTypeRange              = "RANGE";
        private const string ContractTypeMini               = "MINI";
        private const string ContractTypeMiniAdjustment     = "MINI_ADJUSTMENT";
        private const string ContractTypeMiniSpinoff        = "MINI_SPINOFF";
        private const string ContractTypeMiniMerger         = "MINI_MERGER";
        private const string ContractTypeMiniPercentage     = "MINI_PERCENTAGE";
        private const string ContractTypeJumbo              = "JUMBO";
        private const string ContractTypeJumboAdjustment    = "JUMBO_ADJUSTMENT";
        private const string ContractTypeJumboSpinoff       = "JUMBO_SPINOFF";
        private const string ContractTypeJumboMerger        = "JUMBO_MERGER";
        private const string ContractTypeJumboPercentage    = "JUMBO_PERCENTAGE";

        #endregion

        #region Statistics Tags

        /// <summary>
        /// Market statistics elements, each parsed with Convert.ToInt64 into the Quote property of
        /// the same name.
        /// </summary>
        private const string AdvancingIssuesTag = "STAT_ISSUES_ADV";
        private const string DecliningIssuesTag = "STAT_ISSUES_DEC";
        private const string UnchangedIssuesTag = "STAT_ISSUES_UNC";
        private const string TotalIssuesTag     = "STAT_TOT_ISSUES";
        private const string NewHighsTag        = "STAT_NEW_HIGHS";
        private const string NewLowsTag         = "STAT_NEW_LOWS";
        private const string VolumeAdvancingTag = "STAT_VOLUME_ADV";
        private const string VolumeDecliningTag = "STAT_VOLUME_DEC";
        private const string VolumeUnchangedTag = "STAT_VOLUME_UNC";
        private const string TotalVolumeTag     = "STAT_TOT_VOLUME";
        #endregion

        #endregion

        #region Variables

        /// <summary>
        /// Logger used by the exception handlers, by ProcesXml when parsing fails and by GetVWAP.
        /// </summary>
        ILog                            _logger;
        /// <summary>
        /// Cache keyed by symbol. Parsed quotes are copied into the existing entries with CopyFrom
        /// and their State is set to Snapshot, so the update lands in the entry objects the
        /// collection already holds.
        /// </summary>
        CacheCollection<SecurityCacheItem> _serviceCache;

        #endregion

        #endregion
 
        #region IService Implementation

        #region Constructors

        /// <summary>
        /// Configuration and logger go to the base class, which supplies the _endpoints table that
        /// both Execute overloads read.
        /// </summary>
        public BellenorAdapter(IConfiguration configuration, ILog logger, CacheCollection<SecurityCacheItem> cacheCollection)
            : base(configuration, logger)
        {
            // Both the logger and the cache come from the caller, so every adapter given the same
            // collection writes into the same entries.
            _logger = logger;
            _serviceCache = cacheCollection;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the snapshot snapshot request
        /// </summary>
        public void Execute(Request<PollingRequest, List<QuoteItem>> request)
        {
            // The whole symbol list travels as one "symbol" parameter: a SymbolList of "IBM" and
            // "GBP=" is sent as "IBM,GBP=".
            var parameters = new Dictionary<string, object>();
            parameters["symbol"] = string.Join(",", request.RequestParams.SymbolList.ToArray());

            // ProcessSecurityListAsync runs when the reply arrives and
            // HandleSecurityListExceptionAsync runs when the call fails. Both end by calling
            // InvokeComplete, which is what lets the caller's callback fire.
            Update(_endpoints["BellenorEndpoint"], request, parameters, ProcessSecurityListAsync, HandleSecurityListExceptionAsync, "");
        }

        /// <summary>
        /// Processes snapshot data requests either upon UI events, security parameter updates and service refresh
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessSecurityListAsync(HttpServiceContext<PollingRequest, List<QuoteItem>> asyncContext)
        {
            // Holds quotes whose currency rate was not cached, grouped by a currency key such as
            // "GBP=". This lets one follow-up request serve every quote in the same currency.
            Dictionary<string, List<QuoteItem>> intlQuoteCollection = new Dictionary<string, List<QuoteItem>>();
            
            //parse XML and get quote items
            var quoteList = ProcesXml(asyncContext.Context.XmlData);

            // The branch is chosen by the raw SC code text. A quote whose SCCode is null or
            // unmatched falls through to the final plain copy.
            foreach (var quote in quoteList)
            {
                // Currency quotes: an entry is created if the symbol is not cached yet, then the
                // quote's own bid gives its ExchangeRate before the USD fields are filled.
                if ("X".Equals(quote.Quote.Security.SCCode))
                {
                    // Only this branch upper-cases the symbol before using it as a key. This
                    // matches the upper-cased keys ending in "=" that the "H" branch builds from
                    // the Currency field.
                    string symbol      = quote.Symbol.ToUpper();
                    var securityCache  = _serviceCache[symbol];

                    if (securityCache == null)
                    {
                        // The fresh placeholder entry lets the indexer below return a value;
                        // without it, the CopyFrom call would dereference a null entry.
                        QuoteItem quoteItem            = new QuoteItem(symbol);
                        SecurityCacheItem cacheItem    = new SecurityCacheItem(quoteItem, ConflationLevel.Normal, false, true); 
                        _serviceCache.Add(symbol, cacheItem);
                    }

                    // ExchangeRate has to be set before CalculateUSQuote runs, because every USD
                    // field is multiplied by a rate derived from it.
                    quote.Quote.ExchangeRate = GetExchangeRate(quote.Quote);

                    CalculateUSQuote(quote.Quote);

                    // CopyFrom moves the parsed values into the cached QuoteItem, and State marks
                    // the entry as holding snapshot data. The same two steps end every branch that
                    // updates the cache.
                    _serviceCache[symbol].QuoteItem.CopyFrom(quote);
                    _serviceCache[symbol].State = CacheItemState.Snapshot;
                }
                else if ("H".Equals(quote.Quote.Security.SCCode))
                {
                    // The currency key is the quote's Currency upper-cased with "=" appended, so
                    // "gbp" becomes "GBP=". A currency entry upper-cased by the "X" branch can
                    // match that key.
                    string currencySymbol = string.Format("{0}=", quote.Quote.Currency.ToUpper());

                    //check the currency cache
                    var currencyCache = _serviceCache[currencySymbol];

                    //if we have valid currency exchange rates then update
                    if (currencyCache != null && currencyCache.QuoteItem.Quote != null)
                    {
                        // A cached currency entry supplies the rate, so the quote is converted and
                        // written to the cache at once, with no extra request.
                        quote.Quote.ExchangeRate = currencyCache.QuoteItem.Quote.ExchangeRate;

                        CalculateUSQuote(quote.Quote);

                        // The entry for quote.Symbol is indexed directly, so it must already exist
                        // in the cache for this update to succeed.
                        _serviceCache[quote.Symbol].QuoteItem.CopyFrom(quote);
                        _serviceCache[quote.Symbol].State = CacheItemState.Snapshot;
                    }
                    else //Do a polling request for the exchange rates
                    {
                        //See if we have the instrument in the intlQuoteCollection
                        if (!intlQuoteCollection.ContainsKey(currencySymbol))
                        {
                            // The first deferred quote in a currency creates the list; later
                            // quotes in the same currency append to it.
                            intlQuoteCollection.Add(currencySymbol, new List<QuoteItem>());
                        }
                        
                        //Add un-updateable quote to collection for resubmission 
                        intlQuoteCollection[currencySymbol].Add(quote); 
                    }
                }
                else
                {
                    // Quotes with any other SC code are copied unchanged, with no exchange rate or
                    // USD fields computed. Their cache entry must already exist, since the indexer
                    // result is dereferenced directly.
                    _serviceCache[quote.Symbol].QuoteItem.CopyFrom(quote);
                    _serviceCache[quote.Symbol].State = CacheItemState.Snapshot;
                }
            }

            //Check to see if we have any intl quotes with out a exchange rate
            if (intlQuoteCollection.Count == 0)
            {
                // No quote is waiting for a rate, so the parsed list is returned straight away and
                // the rate logic below is skipped.
                asyncContext.Request.InvokeComplete(quoteList);
                return;
            }

            //Build request to get currency exchange
            var currencySymbols = new List<string>();

            //check to see if we need to get currency rates from the server
            foreach (var symbol in intlQuoteCollection.Keys)
            {
                // Each currency key is looked up again because a currency quote later in the same
                // reply may have filled the cache after the quote that needs it was deferred. For
                // example, an "H" quote in GBP listed before "GBP=" is deferred in the loop, then
                // resolved here without a second request.
                var securityCache = _serviceCache[symbol];

                if (securityCache != null && securityCache.QuoteItem.Quote != null)
                {
                    foreach (var quote in intlQuoteCollection[symbol])
                    {
                        quote.Quote.ExchangeRate = securityCache.QuoteItem.Quote.ExchangeRate;
                        CalculateUSQuote(quote.Quote);

                        SecurityCacheItem quoteCache;
                        // TryGetValue skips a deferred quote whose own symbol has no cache entry
                        // instead of dereferencing a missing entry.
                        if (_serviceCache.TryGetValue(quote.Symbol, out quoteCache))
                        {
                            quoteCache.QuoteItem.CopyFrom(quote);
                            quoteCache.State = CacheItemState.Snapshot;
                        }
                    }
                }
                else
                {
                    // The rate is still missing, so this currency key goes into the follow-up
                    // request.
                    currencySymbols.Add(symbol);
                }
            }

            // At least one rate has to come from the server; otherwise every deferred quote was
            // already resolved from the cache above.
            if (currencySymbols.Count > 0)
            {
                // The follow-up request asks only for the currency keys, for example "GBP=" and
                // "EUR=".
                var request = new PollingRequest
                                  {
                                      SymbolList = currencySymbols 
                                  };

                // Runs when the rate request completes. Each returned quote's ExchangeRate is
                // applied to the deferred quotes filed under its Symbol, so every returned Symbol
                // must equal one of the requested keys. A null Result, which
                // HandleSecurityListExceptionAsync delivers on failure, skips the conversion but
                // still completes the original request.
                Action<Response<PollingRequest, List<QuoteItem>>> callback = response =>
                    {
                        if (response.Result != null)
                        {
                            foreach (var quote in response.Result)
                            {
                                foreach (var intlQuote in intlQuoteCollection[quote.Symbol])
                                {
                                    intlQuote.Quote.ExchangeRate = quote.Quote.ExchangeRate;
                                    CalculateUSQuote(intlQuote.Quote);

                                    _serviceCache[intlQuote.Symbol].QuoteItem.CopyFrom(intlQuote);
                                    _serviceCache[intlQuote.Symbol].State = CacheItemState.Snapshot;
                                }
                            }
                        }

                        // Completes with the original quoteList, whose objects were converted in
                        // place above, not with the currency quotes.
                        asyncContext.Request.InvokeComplete(quoteList);
                    };

                // Pairs the currency request with its callback; nothing is sent until Invoke is
                // called.
                var rateRequest = new Request<PollingRequest, List<QuoteItem>>(request, callback);

                // Hands the rate request to this adapter. The original request stays open until
                // the callback above calls InvokeComplete.
                rateRequest.Invoke(this);
            }
            else
            {
                // Every deferred quote found its rate in the cache on the second lookup, so no
                // follow-up request is needed.
                asyncContext.Request.InvokeComplete(quoteList);
            }
        }

        /// <summary>
        /// Handles any snapshot data request exceptions
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void HandleSecurityListExceptionAsync(HttpServiceContext<PollingRequest, List<QuoteItem>> asyncContext)
        {
            // The failure is only logged; no exception detail reaches the caller.
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving snapshot data");

            // A null result lets the caller tell a failed snapshot from an empty one, since
            // ProcesXml returns an empty list rather than null.
            asyncContext.Request.InvokeComplete(null);
        }

        /// <summary>
        /// Executes the quote counting request
        /// </summary>
        public void Execute(Request<List<string>, bool> request)
        {
            var parameters = new Dictionary<string, object>();
            // The request parameters are the symbols themselves, joined with commas as in the
            // snapshot request.
            parameters["symbol"] = string.Join(",", request.RequestParams.ToArray());

            // Uses the same endpoint as the snapshot request, but the reply goes to the counting
            // callbacks.
            Update(_endpoints["BellenorEndpoint"], request, parameters, ProcessQuoteCountingResposneAsync, HandleQuoteCountingExceptionAsync, "");
        }

        /// <summary>
        /// Processes quote counting request either upon UI events, security parameter updates and service refresh
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessQuoteCountingResposneAsync(HttpServiceContext<List<string>, bool> asyncContext)
        {
            // The reply body is not read: any successful response counts as true.
            asyncContext.Request.InvokeComplete(true);
        }

        /// <summary>
        /// Handles any quote counting request exceptions
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void HandleQuoteCountingExceptionAsync(HttpServiceContext<List<string>, bool> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error in quote counting request");

            // After logging, false tells the caller that the counting request failed.
            asyncContext.Request.InvokeComplete(false);
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Parses the provided xml document to a list of quote items
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        public List<QuoteItem> ProcesXml(XDocument xmlData)
        {
            List<QuoteItem> quoteList = null;

            try
            {
                // The list is created inside the try, so a null document or a parse failure still
                // returns an empty list rather than null.
                quoteList = new List<QuoteItem>();

                // A null document skips parsing and returns the empty list.
                if (xmlData != null)
                {
                    // For every SYMBOL_RESPONSE, each QUOTE_DATA descendant is paired with each
                    // STATUS descendant, so one quote with two statuses gives two QuoteItems.
                    // priceDivisor is MAJOR_CURRENCY_DIVISOR when IS_MINOR is "Y" and that divisor
                    // is nonzero, otherwise 1. With a divisor of 100, an ASK_PRICE of 1250 becomes
                    // 12.5. Price fields are divided by it; ContractHigh, ContractLow, StrikePrice
                    // and the NAV fallbacks are not.
                    var quotes =
                        (from sec in xmlData.Descendants(SymbolResponseTag)
                        from q in sec.Descendants(QuoteDataTag)
                        from errors in sec.Descendants(StatusTag)
                        let priceDivisor = q.GetElemValue(CurrencyIsMinorTag).Equals("Y") ? q.GetElemValue(CurrencyDivisorTag, Convert.ToDouble) != 0 ? q.GetElemValue(CurrencyDivisorTag, Convert.ToDouble) : 1 : 1
                        let rvSubject = q.Element(RVSubjectTag)!=null?q.Element(RVSubjectTag).Value:""
                        let symbol = q.GetElemValue(RequestSymbolTag)
                        let tradingSymbol = q.GetElemValue(TradingSymbolTag)
                        let secType = GetSecurityType(q.GetElemValue(SCCodeTag), q.GetElemValue(SCCode3Tag))
                        select new
                            {
                                // This row feeds the QuoteItem projection. Double.Parse and
                                // DateTime.Parse throw on malformed text, and ToArray runs the
                                // whole projection at once, so one bad value anywhere makes
                                // ProcesXml return an empty list. For SC code "X", LastPrice comes
                                // from BID_PRICE. TradingSymbol falls back to the request symbol
                                // when empty.
                                sec,
                                errors,
                                q,
                                priceDivisor,
                                rvSubject,
                                symbol,
                                tradingSymbol,
                                secType,
                            }).Select(
                                d => new QuoteItem
                                {
                                    Quote = new Quote
                                    {
                                        Security = new Security
                                        {
                                            Cusip = d.q.GetElemValue(CusipTag),
                                            Description = d.q.GetElemValue(NameTag),
                                            ISIN = d.q.GetElemValue(IsinTag),
                                            SCCode = d.q.GetElemValue(SCCodeTag),
                                            Symbol = d.symbol,
                                            TradingSymbol = !string.IsNullOrEmpty(d.tradingSymbol) ? d.tradingSymbol : d.symbol,
                                            SEDOL = d.q.GetElemValue(SedolTag),
                                            Type = d.secType,
                                            CallPutIndicator = d.q.GetElemValue(CallPutFlagTag),
                                            OptionExpirationDate = d.q.Element(ExpirationDateTag) != null && !string.IsNullOrEmpty(d.q.Element(ExpirationDateTag).Value) ? (DateTime?)DateTime.Parse(d.q.GetElemValue(ExpirationDateTag)) : null,
                                            ErrorDescription = d.errors.GetElemValue(ErrorCodeTag)
                                        },

                                        IsRealTimeQuote = d.q.Element(QuoteTypeTag) != null ? d.q.Element(QuoteTypeTag).Value.Equals("R") : false,

                                        UserSymbol = d.q.Element(RequestSymbolTag).Value,
                                        AskExchange = d.q.Element(AskExchangeTag) != null ? d.q.Element(AskExchangeTag).Value : "",
                                        AskPrice = d.q.Element(AskPriceTag) != null && !string.IsNullOrEmpty(d.q.Element(AskPriceTag).Value) ? (Double.Parse(d.q.Element(AskPriceTag).Value) / d.priceDivisor) : 0,
                                        AskSize = d.q.GetElemValue(AskSizeTag, Convert.ToInt64),
                                        AskDayLow = d.q.Element(AskDayLowTag) != null && !string.IsNullOrEmpty(d.q.Element(AskDayLowTag).Value) ? (Double.Parse(d.q.Element(AskDayLowTag).Value) / d.priceDivisor) : 0,
                                        AskDayHigh = d.q.Element(AskDayHighTag) != null && !string.IsNullOrEmpty(d.q.Element(AskDayHighTag).Value) ? (Double.Parse(d.q.Element(AskDayHighTag).Value) / d.priceDivisor) : 0,
                                        Average10DayVolume = d.q.GetElemValue(Average10DayVolumeTag, Convert.ToInt64),
                                        Average90DayVolume = d.q.GetElemValue(Average90DayVolumeTag, Convert.ToInt64),
                                        BidExchange = d.q.Element(BidExchangeTag) != null ? d.q.Element(BidExchangeTag).Value : "",
                                        BidPrice = d.q.Element(BidPriceTag) != null && !string.IsNullOrEmpty(d.q.Element(BidPriceTag).Value) ? (Double.Parse(d.q.Element(BidPriceTag).Value) / d.priceDivisor) : 0,
                                        BidSize = d.q.GetElemValue(BidSizeTag, Convert.ToInt64),
                                        BidDayLow = d.q.Element(BidDayLowTag) != null && !string.IsNullOrEmpty(d.q.Element(BidDayLowTag).Value) ? (Double.Parse(d.q.Element(BidDayLowTag).Value) / d.priceDivisor) : 0,
                                        BidDayHigh = d.q.Element(BidDayHighTag) != null && !string.IsNullOrEmpty(d.q.Element(BidDayHighTag).Value) ? (Double.Parse(d.q.Element(BidDayHighTag).Value) / d.priceDivisor) : 0,
                                        DayHigh = d.q.Element(DayHighTag) != null && !string.IsNullOrEmpty(d.q.Element(DayHighTag).Value) ? (Double.Parse(d.q.Element(DayHighTag).Value) / d.priceDivisor) : 0,
                                        DayLow = d.q.Element(DayLowTag) != null && !string.IsNullOrEmpty(d.q.Element(DayLowTag).Value) ? (Double.Parse(d.q.Element(DayLowTag).Value) / d.priceDivisor) : 0,
                                        EPS = d.q.Element(EPSTag) != null && !string.IsNullOrEmpty(d.q.Element(EPSTag).Value) ? (Double.Parse(d.q.Element(EPSTag).Value) / d.priceDivisor) : 0,
                                        LastDateTime = GetQuoteDateTime(d.q.Element(LastDateTag), d.q.Element(LastTimeTag), d.q.Element(NavDateTag), d.q.Element(ActivityTimeLastTag), d.q.Element(ActivityDateLastTag), d.q.Element(ActivityTimeLastTag)),
                                        LastTickTimeReset = false,
                                        LastExchange = d.q.Element(LastExchangeTag) != null ? d.q.Element(LastExchangeTag).Value : "",
                                        LastSize = d.q.GetElemValue(LastSizeTag, Convert.ToInt64),
                                        Change = d.q.Element(NetChangeTodayTag) != null && !string.IsNullOrEmpty(d.q.Element(NetChangeTodayTag).Value) ? (Double.Parse(d.q.Element(NetChangeTodayTag).Value) / d.priceDivisor) : (d.q.Element(NavNetChangeTag) != null && !string.IsNullOrEmpty(d.q.Element(NavNetChangeTag).Value) ? Double.Parse(d.q.Element(NavNetChangeTag).Value) : 0d),
                                        OpenPrice = d.q.Element(OpenPriceTag) != null && !string.IsNullOrEmpty(d.q.Element(OpenPriceTag).Value) ? (Double.Parse(d.q.Element(OpenPriceTag).Value) / d.priceDivisor) : 0,
                                        ChangePercent = d.q.GetElemValue(PercentChangeTodayTag, Convert.ToDouble),
                                        PERatio = d.q.Element(PERatioTag) != null && !string.IsNullOrEmpty(d.q.Element(PERatioTag).Value) ? (Double.Parse(d.q.Element(PERatioTag).Value) / d.priceDivisor) : 0,
                                        ClosePrice = d.q.Element(PrevClosePriceTag) != null && !string.IsNullOrEmpty(d.q.Element(PrevClosePriceTag).Value) ? (Double.Parse(d.q.Element(PrevClosePriceTag).Value) / d.priceDivisor) : d.q.Element(NavPriceClosePrevTag) != null && !string.IsNullOrEmpty(d.q.Element(NavPriceClosePrevTag).Value) ? Double.Parse(d.q.Element(NavPriceClosePrevTag).Value) : 0,
                                        CloseDate = d.q.Element(PrevCloseDateTag) != null ? d.q.Element(PrevCloseDateTag).Value : d.q.Element(NavDatePrevTag) != null ? d.q.Element(NavDatePrevTag).Value : "",
                                        PrimaryExchange = d.q.Element(PrimaryExchangeTag) != null ? d.q.Element(PrimaryExchangeTag).Value : "",
                                        RVSubject = d.rvSubject,
                                        Tick = d.q.Element(TickTag) != null ? d.q.Element(TickTag).Value : "",
                                        Volume = d.q.GetElemValue(VolumeTag, Convert.ToInt64),
                                        VWAP = GetVWAP(d.q.GetElemValue(VolumeTag, Convert.ToInt64), d.q.GetElemValue(CumulativeValueTag, Convert.ToDouble)),
                                        YearHigh = d.q.Element(YearHighPriceTag)!= null && !string.IsNullOrEmpty(d.q.Element(YearHighPriceTag).Value)?(Double.Parse(d.q.Element(YearHighPriceTag).Value)/d.priceDivisor):0,
                                        YearLow = d.q.Element(YearLowPriceTag)!= null && !string.IsNullOrEmpty(d.q.Element(YearLowPriceTag).Value)?(Double.Parse(d.q.Element(YearLowPriceTag).Value)/d.priceDivisor):0,
                                        YearHighDate = d.q.Element(YearHighDateTag) != null ? d.q.Element(YearHighDateTag).Value : "",
                                        YearLowDate = d.q.Element(YearLowDateTag) != null ? d.q.Element(YearLowDateTag).Value : "",
                                        ContractHigh = d.q.GetElemValue(ContractHighTag, Convert.ToDouble),
                                        ContractLow = d.q.GetElemValue(ContractLowTag, Convert.ToDouble),
                                        ContractHighDate = d.q.Element(ContractHighDateTag) != null ? d.q.Element(ContractHighDateTag).Value : "",
                                        ContractLowDate = d.q.Element(ContractLowDateTag) != null ? d.q.Element(ContractLowDateTag).Value : "",
                                        ContractSize = d.q.GetElemValue(ContractSizeTag, Convert.ToDouble),
                                        UnderlyingSymbol = d.q.Element(UnderlyingSymbolTag) != null ? d.q.Element(UnderlyingSymbolTag).Value : "",
                                        StrikePrice = d.q.GetElemValue(StrikePriceTag, Convert.ToDouble),
                                        IntrinsicValue = d.q.GetElemValue(IntrinsicValueTag, Convert.ToDouble),
                                        TimeValue = d.q.GetElemValue(TimeValueTag, Convert.ToDouble),
                                        OfferPrice = d.q.GetElemValue(NavOfferPriceTag, Convert.ToDouble),
                                        Dividend = d.q.Element(DividendTag) != null && !string.IsNullOrEmpty(d.q.Element(DividendTag).Value) ? (Double.Parse(d.q.Element(DividendTag).Value)/d.priceDivisor) : 0,
                                        DividendDate = d.q.Element(DividendDateTag) != null ? d.q.Element(DividendDateTag).Value : "",
                                        ExDividendDate = d.q.Element(ExDividendDateTag) != null ? d.q.Element(ExDividendDateTag).Value : "",
                                        DividendNative = d.q.GetElemValue(NativeDividendTag, -1d, Convert.ToDouble),
                                        DividendCurrencyNative = d.q.GetElemValue(NativeDividendCurrTag),
                                        LoadPercent = d.q.GetElemValue(LoadPercentTag, Convert.ToDouble),
                                        OpenInterest = d.q.GetElemValue(OpenInterestTag, Convert.ToDouble),
                                        OptionTypeList = d.q.GetElemValue(OptionTypesTag, (List<OptionTypes>) null, OptionTypesHelper.ParseOptionTypeList),
                                        BlockTrades = d.q.GetElemValue(TradeBlocksTodayTag, Convert.ToInt64),
                                        BlockTradeVolume = d.q.GetElemValue(TradeBlocksVolumeTag, Convert.ToInt64),

                                        Yield = d.q.GetElemValue(YieldTag, Convert.ToDouble),
                                        SplitFactor = d.q.GetElemValue(SplitFactorTag, Convert.ToDouble),
                                        Condition = d.q.GetElemValue(ConditionTag),
                                        UPC = d.q.GetElemValue(UPCTag),
                                        FinancialStat = d.q.GetElemValue(FinancialStatTag),

                                        AdvancingIssues = d.q.GetElemValue(AdvancingIssuesTag, Convert.ToInt64),
                                        DecliningIssues = d.q.GetElemValue(DecliningIssuesTag, Convert.ToInt64),
                                        UnchangedIssues = d.q.GetElemValue(UnchangedIssuesTag, Convert.ToInt64),
                                        TotalIssues = d.q.GetElemValue(TotalIssuesTag, Convert.ToInt64),
                                        NewHighs = d.q.GetElemValue(NewHighsTag, Convert.ToInt64),
                                        NewLows = d.q.GetElemValue(NewLowsTag, Convert.ToInt64),
                                        VolumeAdvancing = d.q.GetElemValue(VolumeAdvancingTag, Convert.ToInt64),
                                        VolumeDeclining = d.q.GetElemValue(VolumeDecliningTag, Convert.ToInt64),
                                        VolumeUnchanged = d.q.GetElemValue(VolumeUnchangedTag, Convert.ToInt64),
                                        TotalVolume = d.q.GetElemValue(TotalVolumeTag, Convert.ToInt64),
                                

                                        ActivityTimeLast = GetQuoteDateTime(d.q.Element(LastDateTag), d.q.Element(LastTimeTag), d.q.Element(NavDateTag), d.q.Element(ActivityTimeLastTag), d.q.Element(ActivityDateLastTag), d.q.Element(ActivityTimeLastTag)),

                                        Currency = d.q.GetElemValue(SCCodeTag).Equals("X") ? d.q.GetElemValue(CurrencyDirectionTag) : d.q.GetElemValue(CurrencyIsMinorTag).Equals("Y") ? d.q.GetElemValue(MajorCurrencyTag) : d.q.GetElemValue(CurrencyTag),
                                        CurrencySymbol = d.q.GetElemValue(CurrencySymbolTag),
                                        CurrencyName = d.q.GetElemValue(CurrencyNameTag),
                                        CurrencyDivisor = d.q.GetElemValue(CurrencyIsMinorTag).Equals("Y") ? d.q.GetElemValue(CurrencyDivisorTag, Convert.ToDouble) : 1d,
                                        IsMinorCurrency = d.q.GetElemValue(CurrencyIsMinorTag).Equals("Y"),
                                        LastPrice = d.q.GetElemValue(SCCodeTag).Equals("X") ? d.q.GetElemValue(BidPriceTag, Convert.ToDouble) / d.priceDivisor : d.q.ElemHasValue(LastPriceTag) ? d.q.GetElemValue(LastPriceTag, Convert.ToDouble) / d.priceDivisor : (d.q.ElemHasValue(NavPriceCloseTag) ? d.q.GetElemValue(NavPriceCloseTag, Convert.ToDouble) : 0),
                                        FpsSymbol = GetFpsSymbolFromRVSubject(d.rvSubject),
                                        Sector = d.q.GetElemValue(SectorTag),
                                        IndustryGroup = d.q.GetElemValue(IndustryGroupTag),
                                        Industry = d.q.GetElemValue(IndustryTag),
                                        SubIndustry = d.q.GetElemValue(SubIndustryTag),

                                        OptionType = OptionContractHelper.GetOptionType(d.q.GetElemValue(ContractTypeTag))
                                    },

                                    Symbol = d.q.GetElemValue(RequestSymbolTag)
                                }).ToArray();

                    //get the error entries of the symbols that returned no quote data
                    var statics =
                        (from sec in xmlData.Descendants(SymbolResponseTag)
                         where sec.Element(QuoteDataTag) == null
                         from errors in sec.Descendants(StatusTag)
                         select new QuoteItem()
                                             {
                                                 // Responses with no QUOTE_DATA produce entries
                                                 // carrying only a Security of Undefined type plus
                                                 // the ERROR_CODE and ERROR_TEXT of each STATUS. A
                                                 // requested symbol with no data therefore still
                                                 // appears in the result, with its error.
                                                 Quote = new Quote()
                                                             {
                                                                 Security = new Security()
                                                                                {
                                                                                    Symbol = sec.GetElemValue(SymbolTag),
                                                                                    Type = SecurityType.Undefined,
                                                                                    ErrorCode = errors.GetElemValue(ErrorCodeTag),
                                                                                    ErrorDescription = errors.GetElemValue(ErrorTextTag)
                                                                                }
                                                             },
                                                 Symbol = sec.GetElemValue(SymbolTag)
                                             }).ToArray();


                    // Quotes with data come first in the returned list, followed by the error-only
                    // entries.
                    foreach (var quote in quotes)
                    {
                        quoteList.Add(quote);
                    }

                    foreach(var quote in statics)
                    {
                        quoteList.Add(quote);
                    }
                }
            }
            catch(Exception e)
            {
                // Both arrays are fully built before either loop adds to the list, so any
                // exception leaves the returned list empty rather than partly filled.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error parsing quote xml", e);
            }

            return quoteList;
        }

        /// <summary>
        /// Calculates VWAP
        /// </summary>
        /// <param name="volume"></param>
        /// <param name="cumulativeValue"></param>
        /// <returns></returns>
        private double GetVWAP(long volume, double cumulativeValue)
        {
            double ret;

            try
            {
                // VWAP is cumulative value divided by volume: 5000 over 200 gives 25. A volume of
                // zero gives 0 instead of dividing.
                ret = volume == 0 ? 0 : cumulativeValue / volume;
            }
            catch (ArithmeticException e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Arithmetic Error calculating VWAP", e);
                ret = 0;
            }

            return ret;
        }
        
        /// <summary>
        /// Gets the security type
        /// </summary>
        /// <param name="scCode"></param>
        /// <param name="scCode3"></param>
        /// <returns></returns>
        private static SecurityType GetSecurityType(string scCode, string scCode3)
        {
            // The type starts as Undefined, so an unlisted SC code or an unmatched "K" sub-code
            // keeps that value.
            SecurityType secType = SecurityType.Undefined;

            switch (scCode)
            {
                case "E":
                    secType = SecurityType.Equity;
                    break;
                // These single-letter codes are also tested directly in ProcessSecurityListAsync
                // ("X" and "H") and in ProcesXml ("X"). Changing a mapping here does not change
                // those branches.
                case "H":
                    secType = SecurityType.Index;
                    break;
                case "I":
                    secType = SecurityType.Insider;
                    break;
                case "M":
                case "S":
                    secType = SecurityType.Mutual;
                    break;
                case "O":
                    secType = SecurityType.OptionContract;
                    break;
                case "R":
                    secType = SecurityType.RealEstateInvestmentTrust;
                    break;
                case "C":
                    secType = SecurityType.EquityDepositaryReceipt;
                    break;
                case "A":
                    secType = SecurityType.Bond;
                    break;
                case "X":
                    secType = SecurityType.Currency;
                    break;
                case "B":
                    secType = SecurityType.Institutional;
                    break;
                case "K":
                    // For "K", the three-character sub-code chooses the type. Any sub-code other
                    // than the five listed leaves the type as Undefined.
                    switch (scCode3)
                    {
                        case "SSR":
                        case "IK.":
                            secType = SecurityType.AmericanDepositaryReceipt;
                            break;
                        case "SST":
                            secType = SecurityType.WarrantExercisable;
                            break;
                        case "SSV":
                            secType = SecurityType.WarrantWhenDistributed;
                            break;
                        case "SSU":
                            secType = SecurityType.Unit;
                            break;
                    }
                    break;
                default:
                    secType = SecurityType.Undefined;
                    break;
            }

            return secType;
        }

        /// <summary>
        /// Uses xml data to build a date time
        /// </summary>
        /// <param name="dateElem1"></param>
        /// <param name="timeElem1"></param>
        /// <param name="dateElem2"></param>
        /// <param name="timeElem2"></param>
        /// <param name="dateElem3"></param>
        /// <param name="timeElem3"></param>
        /// <returns></returns>
        private static DateTime? GetQuoteDateTime(XElement dateElem1, XElement timeElem1, XElement dateElem2, 
            XElement timeElem2, XElement dateElem3, XElement timeElem3)
        {
            // Tries the three date and time pairs in order and keeps the first that parses. When
            // LAST_DATE is missing or unparseable, the NAV_DATE pair is tried next, then the
            // activity pair.
            DateTime? tickTime = GetQuoteDateTime(dateElem1, timeElem1);

            if (!tickTime.HasValue)
            {
                tickTime = GetQuoteDateTime(dateElem2, timeElem2);
            }

            if (!tickTime.HasValue)
            {
                tickTime = GetQuoteDateTime(dateElem3, timeElem3);
            }

            return tickTime;
        }

        private static DateTime? GetQuoteDateTime(XElement dateElem, XElement timeElem)
        {
            DateTime? tickTime = null;

            // A date with a time is joined by a space and parsed as one string, and a date alone
            // is parsed by itself. A missing date, a time without a date, or text
            // DateTime.TryParse rejects in the current culture all give null.
            if(dateElem != null && timeElem != null)
            {
                string tickDateTime = dateElem.Value + " " + timeElem.Value;
                DateTime parsedTime;
                if(DateTime.TryParse(tickDateTime, out parsedTime))
                {
                    tickTime = parsedTime;
                }
            }
            else if(dateElem != null)
            {
                string tickDateTime = dateElem.Value;
                DateTime parsedTime;
                if(DateTime.TryParse(tickDateTime, out parsedTime))
                    tickTime = parsedTime;
            }
            
            return tickTime;
        }

        /// <summary>
        /// Extracts the fps symbol from the rvsubject returned by bellenor
        /// </summary>
        /// <param name="rvSubject"></param>
        /// <returns></returns>
        private string GetFpsSymbolFromRVSubject(string rvSubject)
        {
            // A null or blank subject returns an empty string.
            string fpsSymbol = string.Empty;

            if(!string.IsNullOrWhiteSpace(rvSubject))
            { 
                // Takes the third dot-separated segment, so "a.b.^XYZ" gives "^XYZ". A subject
                // with fewer than three segments makes the index throw, which the catch in
                // ProcesXml turns into an empty result.
                fpsSymbol = rvSubject.Split('.')[2];

                // A leading caret triggers the swap, but Replace changes every caret in the
                // segment, so "^XYZ" becomes ".XYZ".
                if (fpsSymbol.StartsWith("^"))
                {
                    fpsSymbol = fpsSymbol.Replace("^", ".");
                }
            }

            return fpsSymbol;
        }

        /// <summary>
        /// Gets the exchange rate of a symbol
        /// </summary>
        /// <param name="currencyQuote"></param>
        /// <returns></returns>
        private double GetExchangeRate(Quote currencyQuote)
        {
            // The rate starts at 1, which is what a null quote gets back.
            var exchangeRate = 1d;

            if (currencyQuote == null)
            {
                return exchangeRate;
            }

            // For a minor currency the divisor is folded into the rate, so with a divisor of 100
            // the rate is 100 before the bid is applied.
            if (currencyQuote.IsMinorCurrency)
            {
                exchangeRate *= currencyQuote.CurrencyDivisor;
            }

            // For "GBPUSD", USD sits at index 3, giving 0, so the rate is multiplied by the bid: 1
            // x 1.25 = 1.25. For "USDJPY" the result is 1 and the rate is divided instead. Without
            // USD, the rate keeps only the minor-currency factor.
            int indexOfUSD = CheckUSDStrongerCurrency(currencyQuote);
            if (indexOfUSD == 0)
            {
                exchangeRate *= currencyQuote.CurrencyBidPrice;
            }
            else if (indexOfUSD == 1 && currencyQuote.BidPrice != 0)
            {
                exchangeRate /= currencyQuote.CurrencyBidPrice;
            }

            return exchangeRate;
        }

        /// <summary>
        /// Checks whether the USD is a stronger currency in a currency quote
        /// </summary>
        /// <param name="currencyQuote"></param>
        /// <returns>-1 return if neither of the 2 currencies in currency quote is USD
        ///           0 return if right currency is USD
        ///           1 return if left currency is USD
        /// </returns>
        private int CheckUSDStrongerCurrency(Quote currencyQuote)
        {
            if (currencyQuote != null)
            {
                var currency = currencyQuote.Currency;
                // Only the first "USD" counts, and any nonzero position is treated as the
                // right-hand side; the code does not check that USD ends the string.
                int usdIndex = currency.IndexOf("USD");
                if (usdIndex >=0)
                {
                    if (usdIndex != 0)
                    {
                        return 0;
                    }
                    else
                        return 1;

                }
                else
                    return -1;
            }
            return -1;
        }

        /// <summary>
        /// Updates the USD quote fields
        /// </summary>
        /// <param name="quote"></param>
        private void CalculateUSQuote(Quote quote)
        {
            // For currency quotes with a nonzero BidPrice, the USD rate is ExchangeRate divided by
            // CurrencyBidPrice; otherwise ExchangeRate is used as is. Each USD field is then its
            // source times that rate, so a rate of 1.25 and a DayHigh of 10 give 12.5. LastPrice,
            // BidPrice and AskPrice read the Currency-prefixed properties; the rest read the plain
            // fields.
            quote.USDQuote.ExchangeRate = "X".Equals(quote.Security.SCCode) && quote.BidPrice != 0 ? quote.ExchangeRate / quote.CurrencyBidPrice : quote.ExchangeRate;
            quote.USDQuote.LastPrice = quote.CurrencyLastPrice * quote.USDQuote.ExchangeRate;
            quote.USDQuote.Change = quote.Change * quote.USDQuote.ExchangeRate;
            quote.USDQuote.BidPrice = quote.CurrencyBidPrice * quote.USDQuote.ExchangeRate;
            quote.USDQuote.AskPrice = quote.CurrencyAskPrice * quote.USDQuote.ExchangeRate;
            quote.USDQuote.DayHigh = quote.DayHigh * quote.USDQuote.ExchangeRate;
            quote.USDQuote.DayLow = quote.DayLow * quote.USDQuote.ExchangeRate;
            quote.USDQuote.YearHigh = quote.YearHigh * quote.USDQuote.ExchangeRate;
            quote.USDQuote.YearLow = quote.YearLow * quote.USDQuote.ExchangeRate;
            quote.USDQuote.OpenPrice = quote.OpenPrice * quote.USDQuote.ExchangeRate;
            quote.USDQuote.Dividend = quote.Dividend * quote.USDQuote.ExchangeRate;
            quote.USDQuote.ClosePrice = quote.ClosePrice * quote.USDQuote.ExchangeRate;
            quote.USDQuote.EPS = quote.EPS * quote.USDQuote.ExchangeRate;
        }
        #endregion
    }
}
