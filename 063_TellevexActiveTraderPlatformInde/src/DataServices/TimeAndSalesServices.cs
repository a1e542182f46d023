using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Time and sales from the market-data adapter: each subscription streams the symbol's quote
    /// through IQuoteService and keeps the prints (Quote.TimeAndSaleInfo) that fall inside the
    /// request's time window and price and size ranges, newest first, at most MaxRows of them.
    /// </summary>
    [Export(typeof(ITimeAndSalesServices))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TimeAndSalesServices : ITimeAndSalesServices
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly Dictionary<Guid, Subscription> _subscriptions = new Dictionary<Guid, Subscription>();
        private readonly object _sync = new object();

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
            subscription.Start();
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
        /// The next page of a view's prints: every kept print is already in the response, so the
        /// answer is false (nothing more) for a live subscription and an error for an unknown view.
        /// </summary>
        public void Execute(Request<Guid, ResponseWrapper<bool>> request)
        {
            bool known;
            lock (_sync)
            {
                known = _subscriptions.ContainsKey(request.RequestParams);
            }
            request.InvokeComplete(new ResponseWrapper<bool>
            {
                Status = known ? ResponseStatusCode.Success : ResponseStatusCode.Error,
                Response = false
            });
        }

        /// <summary>
        /// Whether a print passes the request's filters (time window, price and size ranges); a print
        /// without a price never does.
        /// </summary>
        public static bool Matches(TimeAndSalesRequest request, TimeAndSale print)
        {
            if (print == null || !print.Date.HasValue || !print.Price.HasValue)
            {
                return false;
            }
            var time = print.Date.Value;
            if (time < request.StartTime || time > request.EndTime)
            {
                return false;
            }
            return InRange(print.Price.Value, request.LowPrice, request.HighPrice)
                   && InRange(print.Size, request.LowSize, request.HighSize);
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
            private readonly TimeAndSalesResponse _response;
            private Request<QuoteRequest, List<QuoteItem>> _quoteRequest;
            private Quote _quote;
            private QuoteItem _item;
            private bool _answered;
            private bool _stopped;

            public Subscription(TimeAndSalesServices owner, Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>> request)
            {
                _owner = owner;
                Request = request;
                _response = new TimeAndSalesResponse
                {
                    Request = request.RequestParams,
                    RequestId = request.RequestParams.RequestId,
                    ItemStatus = TimeAndSalesCacheItemStatus.Completed
                };
            }

            public Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>> Request { get; private set; }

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
                if (!_answered)
                {
                    _answered = true;
                    Request.InvokeComplete(new ResponseWrapper<TimeAndSalesResponse>
                    {
                        Status = item != null ? ResponseStatusCode.Success : ResponseStatusCode.NoData,
                        Response = _response
                    });
                }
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

            private void Add(TimeAndSale print)
            {
                var request = Request.RequestParams;
                if (_stopped || !Matches(request, print))
                {
                    return;
                }
                _response.Items.Insert(0, new HistoricalTimeAndSales
                {
                    RecordType = "T",
                    DateTime = print.Date.Value,
                    LastPrice = print.Price.Value,
                    LastSize = print.Size,
                    LastExchange = request.Exchange,
                    Tick = print.Tick,
                    TimeStamp = ConvertToUnixTimestamp(print.Date.Value)
                });
                if (request.MaxRows > 0 && _response.Items.Count > request.MaxRows)
                {
                    _response.Items.RemoveAt(_response.Items.Count - 1);
                }
                _response.LastDateTime = print.Date.Value;
                _response.ItemStatus = TimeAndSalesCacheItemStatus.Updated;
            }
        }
    }
}
