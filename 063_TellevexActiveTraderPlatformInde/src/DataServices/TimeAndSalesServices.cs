using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Time and sales: a subscription sends the request's query (ARGTIMEANDSALES) to the
    /// TimeAndSalesEndpoint, whose reply lists the window's prints newest first
    /// (&lt;timeAndSales more="true|false"&gt;&lt;print timeStamp= sequenceNo= lastPrice= lastSize=
    /// lastExchange= exchangeCode= tick= condition= bidPrice= bidSize= bidExchange= askPrice=
    /// askSize= askExchange= recordType= /&gt;…), and "more" says whether older ones remain; the
    /// next page asks again from the oldest row's sequence number. While the window reaches past
    /// now, the symbol's quote streams through IQuoteService and its new prints
    /// (Quote.TimeAndSaleInfo) that pass the filters join at the top, at most MaxRows rows.
    /// </summary>
    [Export(typeof(ITimeAndSalesServices))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TimeAndSalesServices : BaseHttpService, ITimeAndSalesServices
    {
        private const string EndpointName = "TimeAndSalesEndpoint";
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly Dictionary<Guid, Subscription> _subscriptions = new Dictionary<Guid, Subscription>();
        private readonly object _sync = new object();

        [ImportingConstructor]
        public TimeAndSalesServices([Import] IConfiguration configuration, [Import] ILog logger)
            : base(configuration, logger)
        {
        }

        [Import]
        public IQuoteService QuoteService { get; set; }

        /// <summary>
        /// Seconds since 1970-01-01 UTC of a local time.
        /// </summary>
        public static long ConvertToUnixTimestamp(DateTime date)
        {
            return (long)Math.Floor((date.ToUniversalTime() - UnixEpoch).TotalSeconds);
        }

        public void Subscribe(Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>> request)
        {
            var parameters = request.RequestParams;
            var subscription = new Subscription(this, request);
            lock (_sync)
            {
                Subscription old;
                if (_subscriptions.TryGetValue(parameters.ViewId, out old))
                {
                    old.Stop();
                }
                _subscriptions[parameters.ViewId] = subscription;
            }
            Query(subscription, request, (added, ok) =>
            {
                if (ok && parameters.EndTime > DateTime.Now)
                {
                    subscription.Start();
                }
                return new ResponseWrapper<TimeAndSalesResponse>
                {
                    Status = ok ? ResponseStatusCode.Success : ResponseStatusCode.InternalServerError,
                    Response = subscription.Response
                };
            });
        }

        public void Unsubscribe(Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>> request)
        {
            Subscription subscription;
            lock (_sync)
            {
                if (!_subscriptions.TryGetValue(request.RequestParams.ViewId, out subscription)
                    || subscription.Request.RequestParams.RequestId != request.RequestParams.RequestId)
                {
                    return;
                }
                _subscriptions.Remove(request.RequestParams.ViewId);
            }
            subscription.Stop();
        }

        /// <summary>
        /// The next page of a view's prints: those older than its oldest row join at the bottom;
        /// the answer says whether any came, and is an error for an unknown view.
        /// </summary>
        public void Execute(Request<Guid, ResponseWrapper<bool>> request)
        {
            Subscription subscription;
            lock (_sync)
            {
                _subscriptions.TryGetValue(request.RequestParams, out subscription);
            }
            if (subscription == null)
            {
                request.InvokeComplete(new ResponseWrapper<bool> { Status = ResponseStatusCode.Error, Response = false });
                return;
            }
            Query(subscription, request, (added, ok) => new ResponseWrapper<bool>
            {
                Status = ok ? ResponseStatusCode.Success : ResponseStatusCode.InternalServerError,
                Response = added > 0
            });
        }

        /// <summary>
        /// Sends the subscription's query, from its oldest row's sequence number when it has rows;
        /// the reply's prints join the rows and the request is answered with what answer makes of
        /// the number added and whether the call succeeded.
        /// </summary>
        private void Query<P, R>(Subscription subscription, Request<P, R> request, Func<int, bool, R> answer)
        {
            var parameters = subscription.Request.RequestParams;
            var oldest = subscription.Response.Items.LastOrDefault();
            parameters.SequenceId = oldest != null ? oldest.SequenceNo.ToString(CultureInfo.InvariantCulture) : null;
            Update(_endpoints[EndpointName], request, parameters.GetArgument(),
                context =>
                {
                    int added = subscription.AddPage(context.Context.XmlData);
                    request.InvokeComplete(answer(Math.Max(added, 0), added >= 0));
                },
                context => request.InvokeComplete(answer(0, false)));
        }

        private static HistoricalTimeAndSales ParsePrint(XElement print)
        {
            long stamp = print.GetAttrValue("timeStamp", 0L, text => long.Parse(text, CultureInfo.InvariantCulture));
            return new HistoricalTimeAndSales
            {
                RecordType = print.GetAttrValue("recordType", "T"),
                TimeStamp = stamp,
                DateTime = UnixEpoch.AddSeconds(stamp).ToLocalTime(),
                SequenceNo = print.GetAttrValue("sequenceNo", 0L, text => long.Parse(text, CultureInfo.InvariantCulture)),
                LastPrice = Number(print, "lastPrice"),
                LastSize = Number(print, "lastSize"),
                LastExchange = print.GetAttrValue("lastExchange"),
                ExchangeCode = print.GetAttrValue("exchangeCode"),
                Tick = print.GetAttrValue("tick"),
                Condition = print.GetAttrValue("condition"),
                BidPrice = Number(print, "bidPrice"),
                BidSize = Number(print, "bidSize"),
                BidExchange = print.GetAttrValue("bidExchange"),
                AskPrice = Number(print, "askPrice"),
                AskSize = Number(print, "askSize"),
                AskExchange = print.GetAttrValue("askExchange")
            };
        }

        /// <summary>
        /// A value the reply leaves out is double.MinValue, which the row reads as not supplied.
        /// </summary>
        private static double Number(XElement print, string name)
        {
            return print.GetAttrValue(name, double.MinValue, text => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Whether a print passes the request's filters (time window, price and size ranges, and the
        /// exchange when one is chosen: a print whose exchange code is not known never passes it); a
        /// print without a price never does. A high size of "0" (the Greater size filter) sets no
        /// upper limit.
        /// </summary>
        public static bool Matches(TimeAndSalesRequest request, TimeAndSale print, string exchangeCode = null)
        {
            if (print == null || !print.Date.HasValue || !print.Price.HasValue)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(request.Exchange) && !string.Equals(request.Exchange, exchangeCode, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var time = print.Date.Value;
            if (time < request.StartTime || time > request.EndTime)
            {
                return false;
            }
            return InRange(print.Price.Value, request.LowPrice, request.HighPrice)
                   && InRange(print.Size, request.LowSize, request.HighSize == "0" ? null : request.HighSize);
        }

        private static bool InRange(double value, string low, string high)
        {
            double limit;
            if (!string.IsNullOrEmpty(low) && double.TryParse(low, NumberStyles.Any, CultureInfo.CurrentCulture, out limit) && value < limit)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(high) && double.TryParse(high, NumberStyles.Any, CultureInfo.CurrentCulture, out limit) && value > limit)
            {
                return false;
            }
            return true;
        }

        private class Subscription
        {
            private readonly TimeAndSalesServices _owner;
            private Request<QuoteRequest, List<QuoteItem>> _quoteRequest;
            private Quote _quote;
            private QuoteItem _item;
            private bool _stopped;

            public Subscription(TimeAndSalesServices owner, Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>> request)
            {
                _owner = owner;
                Request = request;
                Response = new TimeAndSalesResponse
                {
                    Request = request.RequestParams,
                    RequestId = request.RequestParams.RequestId,
                    ItemStatus = TimeAndSalesCacheItemStatus.Completed
                };
            }

            public Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>> Request { get; private set; }

            /// <summary>
            /// The rows, newest first; ItemStatus is Updated while the server has older prints.
            /// </summary>
            public TimeAndSalesResponse Response { get; private set; }

            /// <summary>
            /// Adds a reply's prints below the rows; the number added, or -1 for a reply that is
            /// not a list of prints.
            /// </summary>
            public int AddPage(XDocument reply)
            {
                if (reply == null || reply.Root == null)
                {
                    return -1;
                }
                var prints = reply.Root.Elements("print").Select(ParsePrint).ToList();
                lock (this)
                {
                    if (_stopped)
                    {
                        return 0;
                    }
                    foreach (var print in prints)
                    {
                        Response.Items.Add(print);
                        if (print.DateTime > Response.LastDateTime)
                        {
                            Response.LastDateTime = print.DateTime;
                        }
                    }
                    Response.ItemStatus = reply.Root.GetAttrValue("more") == "true"
                        ? TimeAndSalesCacheItemStatus.Updated
                        : TimeAndSalesCacheItemStatus.Completed;
                }
                return prints.Count;
            }

            public void Start()
            {
                _quoteRequest = new Request<QuoteRequest, List<QuoteItem>>(
                    new QuoteRequest
                    {
                        SymbolList = new List<string> { Request.RequestParams.Symbol },
                        IsStreaming = true
                    },
                    OnQuoteReceived);
                _owner.QuoteService.Subscribe(_quoteRequest);
            }

            public void Stop()
            {
                _stopped = true;
                if (_item != null)
                {
                    _item.PropertyChanged -= OnItemPropertyChanged;
                }
                if (_quote != null)
                {
                    _quote.PropertyChanged -= OnQuotePropertyChanged;
                }
                if (_quoteRequest != null)
                {
                    _owner.QuoteService.Unsubscribe(_quoteRequest);
                }
            }

            private void OnQuoteReceived(Response<QuoteRequest, List<QuoteItem>> response)
            {
                if (_stopped)
                {
                    return;
                }
                var item = response.Result != null && response.Result.Count > 0 ? response.Result[0] : null;
                if (item != null && item.Quote == null && _quote == null)
                {
                    // The quote service may hand the item over before its quote is filled.
                    _item = item;
                    _item.PropertyChanged += OnItemPropertyChanged;
                }
                Attach(item);
            }

            private void Attach(QuoteItem item)
            {
                lock (this)
                {
                    if (_stopped || item == null || item.Quote == null || _quote != null)
                    {
                        return;
                    }
                    _quote = item.Quote;
                    _quote.PropertyChanged += OnQuotePropertyChanged;
                }
                Add(_quote.TimeAndSaleInfo);
            }

            private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Quote")
                {
                    Attach(_item);
                }
            }

            private void OnQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "TimeAndSaleInfo")
                {
                    var args = e as Quote.TimeAndSalePropertyChangedEventArgs;
                    Add(args != null ? args.Value : _quote.TimeAndSaleInfo);
                }
            }

            /// <summary>
            /// A streamed print joins at the top, with the exchange its quote names; one older than
            /// the newest row is already among the server's.
            /// </summary>
            private void Add(TimeAndSale print)
            {
                var request = Request.RequestParams;
                lock (this)
                {
                    if (_stopped || !Matches(request, print) || print.Date.Value < Response.LastDateTime)
                    {
                        return;
                    }
                    Response.Items.Insert(0, new HistoricalTimeAndSales
                    {
                        RecordType = "T",
                        DateTime = print.Date.Value,
                        LastPrice = print.Price.Value,
                        LastSize = print.Size,
                        LastExchange = _quote.LastExchange,
                        BidPrice = _quote.BidPrice,
                        AskPrice = _quote.AskPrice,
                        Tick = print.Tick,
                        TimeStamp = ConvertToUnixTimestamp(print.Date.Value)
                    });
                    if (request.MaxRows > 0 && Response.Items.Count > request.MaxRows)
                    {
                        Response.Items.RemoveAt(Response.Items.Count - 1);
                    }
                    Response.LastDateTime = print.Date.Value;
                }
            }
        }
    }
}
