/*
 * Checks how the time and sales size filter decides which streamed prints become rows. Stream sets
 * a mock quote's latest print to a given size, copies the filter's bounds into a subscription, and
 * subscribes against a local server whose history reply is empty. Because of that, any row
 * returned can only be the streamed print. The filter's own validation is checked separately for
 * text that is not a number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices.Services;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.TimeAndSales
{
    /// <summary>
    /// Time and sales' size filter as the view model hands it to the service: the filters' bounds
    /// go into the subscription, and the symbol's streamed print joins the rows only if it passes.
    /// </summary>
    [Collection("Kali class factory")]
    public class TimeAndSalesSizeFilterTests
    {
        /// <summary>The rows of a subscription whose quote's latest print has the given size.</summary>
        private static List<HistoricalTimeAndSales> Stream(TimeAndSalesFilters filters, long size)
        {
            // The quote list must be filled for IBM before GetQuoteItem can return an item whose
            // print can be set.
            var quotes = new MockQuoteService();
            quotes.PopulateQuotes(quotes.GetQuoteItems(new List<string> { "IBM" }));
            var now = DateTime.Now;
            // The print is dated one minute ago, inside the request's window that runs from an
            // hour before to an hour after now, so time alone never excludes it.
            quotes.GetQuoteItem("IBM").Quote.TimeAndSaleInfo = new TimeAndSale(false, false) { Date = now.AddMinutes(-1), Price = 10.9, Size = size, Tick = TimeAndSale.UpTick };
            var request = new TimeAndSalesRequest
            {
                Symbol = "IBM", ViewId = Guid.NewGuid(), RequestId = 1,
                StartTime = now.AddHours(-1), EndTime = now.AddHours(1),
                LowSize = filters.LowSize, HighSize = filters.HighSize
            };

            // The history reply has no rows and more='false', so no historical rows are mixed in
            // with the result.
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = "<timeAndSales more='false'/>" }))
            {
                var done = new ManualResetEvent(false);
                ResponseWrapper<TimeAndSalesResponse> answer = null;
                TimeAndSalesTests.Service(server, quotes).Subscribe(new Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>>(request, r => { answer = r.Result; done.Set(); }));
                Assert.True(done.WaitOne(20000), "the time and sales service never answered");
                Assert.Equal(ResponseStatusCode.Success, answer.Status);
                return answer.Response.Items.ToList();
            }
        }

        [Fact]
        public void AGreaterSizeFilterKeepsALargerStreamedPrintAndDropsASmallerOne()
        {
            var filters = new TimeAndSalesFilters();
            // The filter type is chosen from the items the filter offers, matched by FilterValue,
            // in the same way a user picks it from the list.
            filters.FilterSizeSelectedType = filters.FilterSizeTypeItems.Single(i => i.FilterValue == "Greater");
            filters.FilterSizeFrom = "200";
            Assert.True(filters.ValidateSizeFilters());

            // A print of 300 is above the lower bound of 200 and comes back as a single row with
            // LastSize 300. A print of 100 gives no rows.
            Assert.Equal(new[] { 300d }, Stream(filters, 300).Select(r => r.LastSize).ToArray());
            Assert.Empty(Stream(filters, 100));
        }

        [Fact]
        public void ABetweenSizeFilterWithTextThatIsNoNumberIsMarkedInvalid()
        {
            var filters = new TimeAndSalesFilters();
            filters.FilterSizeSelectedType = filters.FilterSizeTypeItems.Single(i => i.FilterValue == "Between");
            // "abc" cannot be read as a size, so validation fails even though the upper bound of
            // 300 is valid.
            filters.FilterSizeFrom = "abc";
            filters.FilterSizeTo = "300";

            Assert.False(filters.ValidateSizeFilters());
        }
    }
}
