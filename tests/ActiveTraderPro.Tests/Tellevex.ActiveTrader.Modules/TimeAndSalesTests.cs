using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices.Services;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.TimeAndSales
{
    public class TimeAndSalesTests
    {
        private static TimeAndSale Print(DateTime date, double? price, long size)
        {
            return new TimeAndSale(false, false) { Date = date, Price = price, Size = size, Tick = TimeAndSale.UpTick };
        }

        private static TimeAndSalesRequest Window(DateTime now)
        {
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
        public void SubscriptionTurnsTheQuotesCurrentPrintIntoARow()
        {
            // The offline quote service (017) stands in for the market-data adapter; its quote
            // already carries the symbol's latest print.
            var quotes = new MockQuoteService();
            quotes.PopulateQuotes(quotes.GetQuoteItems(new List<string> { "IBM" }));
            var now = DateTime.Now;
            quotes.GetQuoteItem("IBM").Quote.TimeAndSaleInfo = Print(now.AddMinutes(-1), 10.9, 300);

            var service = new TimeAndSalesServices { QuoteService = quotes };
            ResponseWrapper<TimeAndSalesResponse> answer = null;
            service.Subscribe(new Request<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>>(Window(now), r => answer = r.Result));

            Assert.Equal(ResponseStatusCode.Success, answer.Status);
            var row = Assert.Single(answer.Response.Items);
            Assert.Equal(10.9, row.LastPrice);
            Assert.Equal(300d, row.LastSize);
            Assert.Equal(TimeAndSalesCacheItemStatus.Updated, answer.Response.ItemStatus);
        }

        [Fact]
        public void FilterKeepsOnlyPrintsInsideTheSizeRangeAndTimeWindow()
        {
            var now = DateTime.Now;
            var request = Window(now);

            Assert.True(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-5), 10.5, 200)));
            Assert.True(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-5), 10.5, 100)));
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-4), 10.6, 50)));
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-3), 10.7, 900)));
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddHours(-3), 10.8, 300)));
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-2), null, 300)));

            request.LowPrice = "11";
            Assert.False(TimeAndSalesServices.Matches(request, Print(now.AddMinutes(-5), 10.5, 200)));
        }
    }
}
