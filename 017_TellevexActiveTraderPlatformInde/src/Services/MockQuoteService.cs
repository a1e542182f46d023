/*
 * Simulates a quote feed for the trading client. Quote subscriptions build QuoteItems, reusing
 * cached ones by symbol, and a worker thread then fills any without a quote with values from a
 * Random seeded by the symbol's hash, putting them in a reference-counted cache. Once Initialize
 * has run, one timer changes the quotes of cache entries whose ref count is above zero, and the
 * most recent depth of book. A second timer removes entries whose count has fallen below one.
 * Unsubscribe calls release references on the thread pool. Option chains, filter lists and depth
 * of book are built on request and completed on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IQuoteService))]
    [Export(typeof(IInitializeDataService))]
    public class MockQuoteService : IQuoteService
    {
        #region Members

        /// <summary>
        /// Fixed symbol list for filter requests, used in order: the request takes RequestBlocks *
        /// 10 of them, capped at 30, so RequestBlocks 2 gives the first 20.
        /// </summary>
        private static string[] _filterSymbols =
        {
            "FB", "CSCO", "SPY", "S", "SIRI", "BAC", "IWM", "EEM", "MSFT", "QQQ", "VXX", "F", "NOK", "GE", "GRPN",
            "XLF", "CX", "EMC", "ZNGA", "AMAT", "INTC", "YHOO", "PHM", "TZA", "T", "C", "SYMC", "PFE", "VWO", "ORCL"
        };

        /// <summary>
        /// Market codes assigned at random to each depth-of-book level.
        /// </summary>
        private static string[] _dtExchanges = {"ARCA", "NSDQ", "MSCO"};

        /// <summary>
        /// Update timer period in milliseconds; stays 250 unless Initialize reads a parseable
        /// configured value.
        /// </summary>
        long _updateInterval = 250;

        /// <summary>
        /// Thread safe dictionary that stores quote items to be updated on an interval
        /// </summary>
        private CacheCollection<SecurityCacheItem> _quoteCache = new CacheCollection<SecurityCacheItem>();

        /// <summary>
        /// Only the two timer callbacks take this lock, so updates and cleanup never overlap;
        /// subscribe and lookup paths use _quoteCache without it.
        /// </summary>
        private object _quoteCacheLock = new object();

        /// <summary>
        /// Tracks subscribers to help with cleanup and updates
        /// </summary>
        private Dictionary<QuoteRequest, List<QuoteItem>> _quoteSubscriptions = new Dictionary<QuoteRequest, List<QuoteItem>>();
        
        /// <summary>
        /// Guards adds and removes on _quoteSubscriptions; IsSubscribed reads the dictionary
        /// without it.
        /// </summary>
        private object _quoteSubscriptionsLock = new object();

        /// <summary>
        /// Both timers are created in Initialize and disposed in FinalizeService; before Initialize
        /// they are null.
        /// </summary>
        private Timer _cleanupTimer;
        private Timer _updateTimer;
        /// <summary>
        /// Holds only the latest depth-of-book subscription; each new one replaces it, and the
        /// update timer jitters whichever is current.
        /// </summary>
        private Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.DepthOfBook _book;

        private const int _depthOfBookSize = 25;
        
        /// <summary>
        /// Resolved through MEF; read only in Initialize.
        /// </summary>
        [Import]
        public Lazy<IConfiguration> Configuration { get; set; }

        #endregion

        #region IQuoteService Members

        /// <summary>
        /// Mock service is always connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return true;
            }
        }

        public void FinalizeService()
        {
            // The null checks let FinalizeService run even if Initialize never did.
            if (_updateTimer != null)
            {
                _updateTimer.Dispose();
            }

            if (_cleanupTimer != null)
            {
                _cleanupTimer.Dispose();
            }
        }

        public bool Initialize(ConfigurationDictionary properties)
        {
            // A null Configuration, a null Value or a null setting raises NullReferenceException,
            // which is swallowed so the default interval stays; text that does not parse also
            // leaves it unchanged.
            try
            {
                long parsedInterval = 0;

                var configuredInterval = Configuration.Value.GetValue("MockQuoteService.updateInterval");

                if (Int64.TryParse(configuredInterval, out parsedInterval))
                {
                    _updateInterval = parsedInterval;
                }
            }
            catch (NullReferenceException)
            {
            }

            // Both timers first fire after 10 seconds; updates then repeat every _updateInterval
            // ms, and cleanup every 10 seconds.
            _updateTimer = new Timer(UpdateQuotes, null, 10000, _updateInterval);
            _cleanupTimer = new Timer(Cleanup, null, 10000, 10000);
            return true;
        }

        public void Subscribe(Request<QuoteRequest, QuoteResponse> request)
        {
            if (request == null || request.RequestParams == null || request.RequestParams.SymbolList == null)
            {
                throw new ArgumentException("Cannot subscribe with null request or symbols list");
            }

            QuoteResponse response = new QuoteResponse();
            // Symbols already cached return the shared item with one more reference; others get
            // fresh items with no quote yet.
            response.QuoteList.AddRange(GetQuoteItems(request.RequestParams.SymbolList));
            response.RequestComplete = false;
            // A request already registered, by QuoteRequest equality, keeps its first list; this
            // one is not stored.
            AddQuoteSubscription(request.RequestParams, response.QuoteList);            
            // The caller gets the list before quotes are filled in; RequestComplete turns true
            // only after the worker has populated them.
            request.InvokeComplete(response);
            ThreadPool.QueueUserWorkItem(state =>
                {
                    PopulateQuotes(response.QuoteList);
                    response.RequestComplete = true;
                });
        }

        public void Unsubscribe(Request<QuoteRequest, QuoteResponse> request)
        {
            // Releasing runs on a worker thread, so the references drop some time after this
            // returns.
            ThreadPool.QueueUserWorkItem(state => RemoveQuoteSubscription(request.RequestParams));
        }


        public void Subscribe(Request<QuoteRequest, List<QuoteItem>> request)
        {
            if (request == null || request.RequestParams == null || request.RequestParams.SymbolList == null)
            {
                throw new ArgumentException("Cannot subscribe with null request or symbols list");
            }

            // Same flow as the QuoteResponse overload, but there is no completion flag to show
            // when quotes arrive.
            List<QuoteItem> quoteList = GetQuoteItems(request.RequestParams.SymbolList);
            AddQuoteSubscription(request.RequestParams, quoteList);
            request.InvokeComplete(quoteList);
            ThreadPool.QueueUserWorkItem(state => PopulateQuotes(quoteList));
        }

        public void Unsubscribe(Request<QuoteRequest, List<QuoteItem>> request)
        {
            ThreadPool.QueueUserWorkItem(state => RemoveQuoteSubscription(request.RequestParams));
        }

        /// <summary>
        /// Builds 10 expirations (today plus 0–9 months, plus one day) times strikes 20 to 40, with
        /// a call and a put each: 10 × 21 × 2 = 420 legs, under OptionRequestLimit. The legs are
        /// not cached, so the update timer never moves them.
        /// </summary>
        public void Subscribe(Request<OptionChainRequest, List<OptionLeg>> request)
        {
            List<OptionLeg> optionLegs = new List<OptionLeg>();
            for (int i = 0; i < 10; i++)
            {
                DateTime expiration = DateTime.Today.AddMonths(i).AddDays(1);
                for (int j = 0; j < 21; j++)
                {
                    double strike = 20 + j;
                    optionLegs.Add(GetLeg(request.RequestParams.RequestSymbol, expiration, strike, false, true));
                    optionLegs.Add(GetLeg(request.RequestParams.RequestSymbol, expiration, strike, false, false));
                }
            }
            request.InvokeComplete(optionLegs);
        }

        public void Unsubscribe(Request<OptionChainRequest, List<OptionLeg>> request)
        {
        }

        /// <summary>
        /// The mock serves no LiveVol data, so no tool's need for it changes anything.
        /// </summary>
        public void SetLiveVolDataRequired(string toolName, string symbol, bool required)
        {
        }

        public void Subscribe(Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>> request)
        {
            List<FilterQuoteItem> items = new List<FilterQuoteItem>();
            // Loops min(30, RequestBlocks * 10) times; RequestBlocks of zero or less yields an
            // empty list.
            for (int i = 0; i < _filterSymbols.Length && i < (request.RequestParams.RequestBlocks * 10); ++i)
            {
                FilterQuoteItem item = new FilterQuoteItem
                {
                    ActivFilterSymbol = _filterSymbols[i],
                    QuoteData = GetQuoteItem(_filterSymbols[i]),
                    QuoteSymbol = _filterSymbols[i]
                };

                // On a cache hit, GetQuoteItem above and this lookup each add a reference. On a
                // miss, QuoteData is an uncached new item and a separate item with a fresh quote
                // is cached.
                QuoteItem quoteItem = LookForCachedQuote(item.QuoteSymbol);
                if (quoteItem == null)
                {
                    quoteItem = GetQuoteItem(item.QuoteSymbol);
                    quoteItem.Quote = GetQuote(quoteItem.Symbol);
                    AddQuoteToCache(quoteItem);
                }

                // Sharing the cached Quote object means timer updates to the cached quote show
                // through QuoteData.
                item.QuoteData.Quote = quoteItem.Quote;

                items.Add(item);
            }

            ReadOnlyObservableCollection<FilterQuoteItem> collFilterQuote = 
                new ReadOnlyObservableCollection<FilterQuoteItem>(new ObservableCollection<FilterQuoteItem>(items));

            ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>> wrapper =
                new ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>(null);
            wrapper.Status = ResponseStatusCode.OK;
            wrapper.Response = collFilterQuote;
            request.InvokeComplete(wrapper);
        }

        /// <summary>
        /// Releases one reference on each of the 30 filter symbols that is cached, whatever
        /// RequestBlocks the subscription used.
        /// </summary>
        public void Unsubscribe(Request<FilterRequest, ResponseWrapper<ReadOnlyObservableCollection<FilterQuoteItem>>> request)
        {
            ThreadPool.QueueUserWorkItem(state =>
                {
                    foreach (string symbol in _filterSymbols)
                    {
                        SecurityCacheItem cached;
                        if (_quoteCache.TryGetValue(symbol, out cached))
                        {
                            cached.RemoveRef(ConflationLevel.Real);
                        }
                    }
                }
            );
        }

        public void Subscribe(Request<string, DepthOfBook> request)
        {
            // A null request returns without completing, so no callback fires.
            if (request == null)
            {
                return;
            }

            _book = new Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.DepthOfBook(request.RequestParams);

            _book.Initialize(_depthOfBookSize, _depthOfBookSize);

            // Seeding from the symbol's hash gives the same book for the same symbol within a
            // process.
            Random random = new Random(request.RequestParams.GetHashCode());

            // Integer division before the double conversion gives whole-dollar prices from 10 to
            // 99; a draw of 4567 gives 45.
            double initialPrice = random.Next(1000, 10000) / 100;

            for (int i = 0; i < _depthOfBookSize; i++)
            {
                // A new price is drawn on even levels only, so levels 0 and 1 share a price, then
                // 2 and 3, and so on; the draw above is replaced at level 0.
                if ((i % 2) == 0)
                {
                    initialPrice = random.Next(1000, 10000) / 100;
                }

                _book.AskDepthOfBook[i].Price = initialPrice;
                _book.AskDepthOfBook[i].Shares = random.Next(1, 100) * 100;
                // Next() is non-negative, so the modulus always indexes one of the three codes.
                _book.AskDepthOfBook[i].Market = _dtExchanges[random.Next()%_dtExchanges.Length];

                // At each level the bid sits 5 cents under the ask.
                _book.BidDepthOfBook[i].Price = initialPrice - .05;
                _book.BidDepthOfBook[i].Shares = random.Next(1, 100) * 100;
                _book.BidDepthOfBook[i].Market = _dtExchanges[random.Next() % _dtExchanges.Length];
            }

            _book.UpdateColorGroups();

            request.InvokeComplete(_book);
        }

        public void Unsubscribe(Request<string, DepthOfBook> request)
        {
        }

        #endregion

        public int OptionRequestLimit
        {
            get
            {
                return 500;
            }
        }


        #region Methods

        /// <summary>
        /// A hit returns the shared cached item and adds a reference. A miss returns a new item
        /// that is not cached and has no quote until PopulateQuotes handles it.
        /// </summary>
        public QuoteItem GetQuoteItem(string symbol)
        {
            var item = LookForCachedQuote(symbol);

            if (item != null)
            {
                return item;
            }

            return new QuoteItem(symbol);
        }

        public List<QuoteItem> GetQuoteItems(List<string> symbols)
        {
            List<QuoteItem> list = new List<QuoteItem>();
            foreach (string symbol in symbols)
            {
                list.Add(GetQuoteItem(symbol));
            }
            return list;
        }

        public void PopulateQuotes(List<QuoteItem> quoteItems)
        {
            // Only items lacking a quote are touched, so shared cached items keep their live
            // quote. Each one is cached before its quote is set, so the update timer can briefly
            // see a null quote, which it skips.
            foreach (QuoteItem item in quoteItems.Where(item => item.Quote == null))
            {
                AddQuoteToCache(item);

                item.Quote = GetQuote(item.Symbol);
            }
        }

        public Quote GetQuote(string symbol)
        {
            Quote quote = new Quote();
            // The seed fixes last price, volume and open interest for a symbol within a process,
            // while bid and ask use the clock: ticks ending in 7 put ask at last + 0.07 and bid at
            // last − 0.07.
            Random random = new Random(symbol.GetHashCode());
            quote.Security = new Security();
            quote.Security.Symbol = symbol;
            // Currency and foreign symbols draw their USD last price first, so their main
            // LastPrice uses the second value from the seeded sequence. Index and equity symbols
            // set no USD prices.
            if (BaseQuoteViewModel.IsCurrency(symbol))
            {
                quote.Security.Type = SecurityType.Currency;
                quote.Security.SCCode = "X";
                quote.USDQuote.LastPrice = random.NextDouble() * 20;
                quote.USDQuote.OpenPrice = quote.USDQuote.LastPrice;
                quote.USDQuote.AskPrice = quote.USDQuote.LastPrice + (DateTime.Now.Ticks % 10) / 100.0;
                quote.USDQuote.BidPrice = quote.USDQuote.LastPrice - (DateTime.Now.Ticks % 10) / 100.0;
            }
            else if (BaseQuoteViewModel.IsIndex(symbol))
            {
                quote.Security.Type = SecurityType.Index;
                quote.Security.SCCode = "I";
            }
            else if (BaseQuoteViewModel.IsInternationalSymbol(symbol))
            {
                quote.Security.Type = SecurityType.Foreign;
                quote.Security.SCCode = "H";
                quote.USDQuote.LastPrice = random.NextDouble() * 30;
                quote.USDQuote.OpenPrice = quote.USDQuote.LastPrice;
                quote.USDQuote.AskPrice = quote.USDQuote.LastPrice + (DateTime.Now.Ticks % 10) / 100.0;
                quote.USDQuote.BidPrice = quote.USDQuote.LastPrice - (DateTime.Now.Ticks % 10) / 100.0;
            }
            else
            {
                quote.Security.Type = SecurityType.Equity;
                quote.Security.SCCode = "E";
            }
            // Every type gets a main last price in [0, 20) and a spread of 0.00 to 0.09 on each
            // side.
            quote.LastPrice = random.NextDouble() * 20;
            quote.OpenPrice = quote.LastPrice;
            quote.AskPrice = quote.LastPrice + (DateTime.Now.Ticks % 10) / 100.0;
            quote.BidPrice = quote.LastPrice - (DateTime.Now.Ticks % 10) / 100.0;
            quote.FpsSymbol = symbol;

            // Volume and open interest fall in [0, 1,000,000).
            quote.Volume = random.Next(1000000);
            quote.OpenInterest = random.Next(1000000);

            return quote;
        }

        public OptionLeg GetLeg(string underlying, DateTime expiration, double strike, bool isAdjusted, bool isCall)
        {
            string type = isCall ? "C" : "P";
            OptionLeg leg = new OptionLeg();
            // Contract is "-" plus underlying, six-digit yyMMdd expiration, C or P, then the
            // strike: underlying ABC, call, strike 25 gives "-ABC", the date digits, then "C25".
            leg.Contract = string.Format("-{0}{1}{2}{3}", new object[] {underlying, expiration.ToString("yyMMdd"), type, strike});
            leg.BuyRatio = 1;
            leg.Strike = strike;
            leg.ExpirationDate = expiration;
            leg.IsAdjustedOption = isAdjusted;
            leg.SubType = isCall ? "Call" : "Put";
            // GetQuote classifies the contract string with the symbol predicates, so the type and
            // code are forced to Option afterward.
            leg.OptionQuote = GetQuote(leg.Contract);
            leg.OptionQuote.Security.Type = SecurityType.Option;
            leg.OptionQuote.Security.SCCode = "O";
            return leg;
        }

        public bool IsSubscribed(QuoteRequest request)
        {
            return _quoteSubscriptions.ContainsKey(request);
        }

        private void AddQuoteSubscription(QuoteRequest request, List<QuoteItem> quoteItems)
        {
            lock (_quoteSubscriptionsLock)
            {
                if (!_quoteSubscriptions.ContainsKey(request))
                {
                    _quoteSubscriptions.Add(request, quoteItems);
                }
            }
        }

        private void RemoveQuoteSubscription(QuoteRequest request)
        {
            lock (_quoteSubscriptionsLock)
            {
                if (_quoteSubscriptions.ContainsKey(request))
                {
                    _quoteSubscriptions.Remove(request);
                }

                // Releases one reference for each symbol in the request, whether or not the
                // request was registered.
                foreach (string symbol in request.SymbolList)
                {
                    SecurityCacheItem cached;
                    if (_quoteCache.TryGetValue(symbol, out cached))
                    {
                        cached.RemoveRef(ConflationLevel.Real);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a reference on a hit, making the caller a holder; TryGetCachedQuote below reads
        /// without counting.
        /// </summary>
        private QuoteItem LookForCachedQuote(string symbol)
        {
            SecurityCacheItem item = null;
            if (_quoteCache.TryGetValue(symbol, out item))
            {
                item.AddRef(ConflationLevel.Real);
                return item.QuoteItem;
            }

            return null;
        }

        public QuoteItem TryGetCachedQuote(string symbol)
        {
            SecurityCacheItem item = null;
            if (_quoteCache.TryGetValue(symbol, out item))
            {
                return item.QuoteItem;
            }
            return null;
        }

        private void AddQuoteToCache(QuoteItem quoteItem)
        {
            // The new entry carries one reference from this caller. If the symbol is already
            // cached, this entry is discarded and the existing count is left as is.
            SecurityCacheItem item = new SecurityCacheItem(quoteItem, ConflationLevel.Real, true, false);
            item.State = CacheItemState.Ready;
            item.AddRef(ConflationLevel.Real);

            if (!_quoteCache.ContainsKey(quoteItem.Symbol))
            {
                _quoteCache.Add(quoteItem.Symbol, item);
            }
        }

        private void UpdateQuotes(object state)
        {
            lock (_quoteCacheLock)
            {
                Random random = new Random(DateTime.Now.Millisecond);
                string symbol = null;
                Quote quote = null;
                SecurityCacheItem item = null;

                // Keys are copied to a list so the loop can index them. Only Cleanup removes keys
                // and it holds the same lock, so each indexer lookup finds its entry.
                List<string> keys = _quoteCache.Keys.ToList();
                for (int i = 0; i < keys.Count; ++i)
                {
                    symbol = keys[i];
                    item = _quoteCache[symbol];
                    // Entries with no holders are skipped and wait for Cleanup to remove them.
                    if (item.RefCount > 0)
                    {
                        quote = _quoteCache[symbol].QuoteItem.Quote;
                        item.State = CacheItemState.Updating;

                        int roll = random.Next();

                        if (quote != null)
                        {
                            // Next() is non-negative, so the remainder picks exactly one of four
                            // changes per entry per tick.
                            switch (roll%4)
                            {
                                case 0:
                                    // Change falls in [−0.5, 0.5); with change 0.25 and open 10,
                                    // ChangePercent is 2.5. An open price of 0 gives an infinite
                                    // percentage, not an exception.
                                    var change = random.NextDouble() - .5;
                                    quote.Change = change;
                                    quote.ChangePercent = (change * 100) / quote.OpenPrice;
                                    quote.LastPrice += change;
                                    // After a price move the spread is fixed at 2 cents below and
                                    // 3 cents above last.
                                    quote.BidPrice = quote.LastPrice - .02;
                                    quote.AskPrice = quote.LastPrice + .03;
                                    quote.DayHigh = Math.Max(quote.DayHigh,
                                                                      quote.LastPrice);
                                    quote.DayLow = Math.Min(quote.DayLow,
                                                                     quote.LastPrice);

                                    // A change of exactly zero is recorded as a down tick.
                                    TimeAndSale sale = new TimeAndSale(false, false){ Date = DateTime.Now, Price = quote.LastPrice, Size = random.Next(600), Tick = change > 0 ? "U" : "D" };
                                    quote.TimeAndSaleInfo = sale;
                                    // The book is jittered each time any entry rolls case 0, so it
                                    // can move several times in one tick.
                                    if (_book != null)
                                    {
                                        if (_book.BidDepthOfBook != null)
                                        {
                                            foreach (var bid in _book.BidDepthOfBook)
                                            {
                                                bid.Price += random.NextDouble() - 0.5;
                                                // Next(-1, 1) returns −1 or 0, so shares either drop
                                                // by 10 or stay.
                                                bid.Shares += 10*random.Next(-1, 1);
                                            }
                                        }

                                        if (_book.AskDepthOfBook != null)
                                        {
                                            foreach (var ask in _book.AskDepthOfBook)
                                            {
                                                ask.Price += random.NextDouble() - 0.5;
                                                ask.Shares += 10*random.Next(-1, 1);
                                            }
                                        }
                                        _book.UpdateColorGroups();
                                    }
                                    break;
                                case 1:
                                    quote.Volume += random.Next(300);
                                    break;
                                case 2:
                                    quote.LastSize = random.Next(600);
                                    break;
                                case 3:
                                    quote.BidSize = random.Next(600);
                                    quote.AskSize = random.Next(600);
                                    break;
                            }
                            quote.Dispose();
                        }
                        quote = null;
                    }
                    item = null;
                    keys[i] = null;
                }
                keys = null;
                symbol = null;
                random = null;
            }
        }

        private void Cleanup(object state)
        {
            lock (_quoteCacheLock)
            {
                string symbol = null;
                SecurityCacheItem item = null;

                List<string> keys = _quoteCache.Keys.ToList();
                for (int i = 0; i < keys.Count; ++i)
                {
                    symbol = keys[i];
                    item = _quoteCache[symbol];

                    // Removes entries no holder references; an entry released to zero survives
                    // until the next 10-second pass.
                    if (item.RefCount < 1)
                    {
                        _quoteCache.Remove(symbol);
                    }

                    item = null;
                    keys[i] = null;
                }
                keys = null;
                symbol = null;
            }
        }    

        #endregion
    }
}
