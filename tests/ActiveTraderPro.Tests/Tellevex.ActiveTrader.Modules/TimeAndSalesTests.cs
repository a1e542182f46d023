/*
 * Checks the time-and-sales service in two ways. One test runs a full subscription against a local
 * HTTP server: the server's XML reply supplies an earlier print and the mock quote supplies the
 * latest one. The other test applies the static Matches filter directly to single prints. Service
 * wires the endpoint through CoreServiceSetup keys, Print builds an up-tick print and Window
 * builds an IBM request. Every time is derived from DateTime.Now, so the prints fall inside the
 * request's window by construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices.Services;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.TimeAndSales
{
    /// <summary>
    /// The collection attribute puts this class in the shared "Kali class factory" xUnit
    /// collection, so it never runs in parallel with other classes in that collection.
    /// </summary>
    [Collection("Kali class factory")]
    public class TimeAndSalesTests
    {
        /// <summary>
        /// The service as the program configures it: the TimeAndSalesEndpoint, posting the
        /// request's query, answered by the server.
        /// </summary>
        public static TimeAndSalesServices Service(LocalServer server, IQuoteService quotes)
        {
            var setup = new CoreServiceSetup();
            setup.Set("TimeAndSalesServices", "endpoints", "TimeAndSalesEndpoint");
            // The endpoint posts to the server's "timeandsales" path, fills its body from the
            // @ARGTIMEANDSALES@ template and parses the reply with the CoreXmlBinding filter; the
            // service's "endpoints" key names this endpoint.
            setup.Set("TimeAndSalesEndpoint", "url", server.BaseUrl + "timeandsales", "method", "POST",
                "template", "@ARGTIMEANDSALES@", "responseFilters", "CoreXmlBinding");
            return new TimeAndSalesServices(setup.Configuration, setup.Log) { QuoteService = quotes };
        }

        /// <summary>
        /// Both constructor flags are false and the tick is always UpTick; the price is nullable so
        /// the filter's no-price case can be tested.
        /// </summary>
        private static TimeAndSale Print(DateTime date, double? price, long size)
        {
            return new TimeAndSale(false, false) { Date = date, Price = price, Size = size, Tick = TimeAndSale.UpTick };
        }

        private static TimeAndSalesRequest Window(DateTime now)
        {
            // The window runs from one hour before now to one hour after, so a print three hours
            // old falls outside it; the size bounds are strings, as the request holds them.
            return new TimeAndSalesRequest
            {
                Symbol = "IBM",
                ViewId = Guid.NewGuid(),
                RequestId = 1,
                StartTime = now.AddHours(-1),
                EndTime = now.AddHours(1),
                LowSize = "100",
                HighSize = "500"
            };
        }

        [Fact]
        public void TodaysEarlierPrintsComeFromTheServerAndTheQuotesNewPrintJoinsOnTop()
        {
            // The offline quote service (017) stands in for the market-data adapter; its quote
            // already carries the symbol's latest print.
            var quotes = new MockQuoteService();
            quotes.PopulateQuotes(quotes.GetQuoteItems(new List<string> { "IBM" }));
            var now = DateTime.Now;
            quotes.GetQuoteItem("IBM").Quote.TimeAndSaleInfo = Print(now.AddMinutes(-1), 10.9, 300);
            // The reply carries one print, ten minutes old, at 10.8 for 200 shares with
            // more='false'; its timestamp goes through the service's own ConvertToUnixTimestamp so
            // it reads back as the same instant.
            string earlier = string.Format("<timeAndSales more='false'><print timeStamp='{0}' sequenceNo='5' lastPrice='10.8' lastSize='200'/></timeAndSales>",
                TimeAndSalesServices.ConvertToUnixTimestamp(now.AddMinutes(-10)));

            using (var server = new LocalServer(call => new LocalServer.Answer { Body = earlier }))
            {
                // The subscription answers on another thread; the callback stores the result and
                // sets the event, and the test waits up to 20 seconds for it.
                var done = new ManualResetEvent(false);
                ResponseWrapper<TimeAndSalesResponse> answer = null;
                Service(server, quotes).Subscribe(new Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>>(Window(now), r => { answer = r.Result; done.Set(); }));
                Assert.True(done.WaitOne(20000), "the time and sales service never answered");

                Assert.Equal(ResponseStatusCode.Success, answer.Status);
                // The quote's one-minute-old 10.9 print comes first, ahead of the server's
                // ten-minute-old 10.8 print, so the newest print is on top.
                Assert.Equal(new[] { 10.9, 10.8 }, answer.Response.Items.Select(r => r.LastPrice).ToArray());
                Assert.Equal(300d, answer.Response.Items[0].LastSize);
                Assert.Equal(TimeAndSalesCacheItemStatus.Completed, answer.Response.ItemStatus);
            }
        }

        [Fact]
        public void FilterKeepsOnlyPrintsInsideTheSizeRangeAndTimeWindow()
        {
            var now = DateTime.Now;
            var request = Window(now);

            // Sizes 200 and 100 both pass, so the low bound of 100 is inclusive; 50 and 900 fall
            // outside 100–500, the three-hour-old print is outside the window, and the print with
            // no price is rejected.
            Assert.True(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-5), 10.5, 200)));
            Assert.True(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-5), 10.5, 100)));
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-4), 10.6, 50)));
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-3), 10.7, 900)));
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddHours(-3), 10.8, 300)));
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-2), null, 300)));

            // Once the request names exchange Q, a print matches only when Q is passed as its
            // exchange; passing N or no exchange at all fails.
            request.Exchange = "Q";
            Assert.True(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-5), 10.5, 200), "Q"));
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-5), 10.5, 200), "N"));
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-5), 10.5, 200)));

            // A LowPrice of "11" rejects the 10.5 print even with the right exchange, so price
            // bounds are checked as well.
            request.LowPrice = "11";
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-5), 10.5, 200), "Q"));
        }
    }
}
