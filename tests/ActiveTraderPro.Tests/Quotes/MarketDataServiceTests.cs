/*
 * Tests the market-data services end to end: option chain expirations and spread requests against
 * a local HTTP server, time-and-sales paging, and quotes and chain legs read from a records file
 * by a quote service running in its own configured domain. RecordsRunner extends
 * QuoteServiceRunner and runs inside that domain, so the dictionaries and arrays it returns are
 * all a test sees of the service there. The Answer helper turns each callback-style request into a
 * blocking call with a 20-second limit. Each records file is written to a unique temporary path
 * before the domain is created and is deleted once the test's assertions have run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Modules.TimeAndSales;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Quotes
{
    /// <summary>
    /// Quotes for the symbols of a records file, as the quote service asks the gateway stand-in for
    /// them.
    /// </summary>
    public class RecordsRunner : QuoteServiceRunner
    {
        /// <summary>
        /// Starts the service with no update frequency and waits for the feed to connect. It then
        /// subscribes each symbol in turn and records the security type as a number, the SC code,
        /// the ETF flag and the last price, joined by commas; a symbol whose quote is still null
        /// after the wait is stored as "none".
        /// </summary>
        public Dictionary<string, string> Quote(string[] symbols)
        {
            var seen = new Dictionary<string, string>();
            var service = Start(null);
            WaitFor(() => service.IsConnected);
            foreach (var symbol in symbols)
            {
                var item = Subscribe(service, symbol);
                // The wait ends on a quote with a positive last price or after about 20 seconds,
                // whichever comes first. The quote is then read once, so all four recorded values
                // come from the same object.
                WaitFor(() => item.Quote != null && item.Quote.LastPrice > 0);
                var quote = item.Quote;
                // For the ETF records in the test below, SPY yields the Equity type's number
                // followed by ",E,True,10.5".
                seen[symbol] = quote == null ? "none" : string.Join(",", (int)quote.Security.Type, quote.Security.SCCode, quote.Security.IsETF, quote.LastPrice);
            }
            return seen;
        }

        /// <summary>
        /// The legs the quote service hands the option chain tool for a symbol, as "contract bid".
        /// </summary>
        public string[] ChainLegs(string symbol)
        {
            var service = Start(null);
            // The chain tool subscribes long after the feed connected, not while the service
            // handles the connect.
            WaitFor(() => ConnectHandled);
            // legs stays null until the chain callback runs, and that change is what the next wait
            // polls for.
            List<OptionLeg> legs = null;
            service.Subscribe(new Request<OptionChainRequest, List<OptionLeg>>(new OptionChainRequest(symbol, OptionTypes.Standard), r => legs = r.Result));
            WaitFor(() => legs != null);
            // An empty array means the chain never answered within the wait. Otherwise each leg
            // becomes its contract and bid price joined by a space, so contract C with bid 14.5
            // becomes "C 14.5".
            return legs == null ? new string[0] : legs.Select(leg => leg.Contract + " " + leg.OptionQuote.BidPrice).ToArray();
        }
    }

    /// <summary>
    /// Tests in one named xUnit collection never run in parallel with each other, so these tests
    /// run one at a time with the others in this collection.
    /// </summary>
    [Collection("Kali class factory")]
    public class MarketDataServiceTests
    {
        /// <summary>
        /// Blocks until the request's callback runs: the callback stores the result and sets the
        /// event, and the test fails if that takes longer than 20 seconds. send decides how the
        /// request reaches the service, either through a subscribe method or through the request's
        /// own Invoke.
        /// </summary>
        private static TResult Answer<TParams, TResult>(Action<Request<TParams, TResult>> send, TParams parameters)
        {
            TResult result = default(TResult);
            var done = new ManualResetEvent(false);
            send(new Request<TParams, TResult>(parameters, r => { result = r.Result; done.Set(); }));
            Assert.True(done.WaitOne(20000), "the service never answered");
            return result;
        }

        [Fact]
        public void TheOptionChainRequestsCarryTheSymbolInTheirBody()
        {
            // The server answers according to the request body. A body containing SYM=QQQ gets a
            // weekly-coded expiration and any other body gets a monthly one, so each parsed type
            // shows which symbol its request carried.
            using (var server = new LocalServer(call => new LocalServer.Answer
            {
                Body = call.Body.Contains("SYM=QQQ") ? "<x><expiration value='20250124' code='W'/></x>" : "<x><expiration value='20250117' code='M'/></x>"
            }))
            {
                var setup = new CoreServiceSetup();
                setup.Set("OptionChainService", "endpoints", "OptionChainExpirationDateEndpoint,OptionChainSpreadDataEndpoint");
                // These credentials fill the @USRNAME@ and @PWD@ slots of both templates, as the
                // asserted body shows.
                setup.Set("Dalbebex", "userId", "trader", "password", "secret");
                // The templates of the program's config.
                setup.Set("OptionChainExpirationDateEndpoint", "url", server.BaseUrl + "expirations", "method", "POST",
                    "template", "USRNAME=@USRNAME@&PWD=@PWD@&SYM=@SYM@", "responseFilters", "CoreXmlBinding");
                setup.Set("OptionChainSpreadDataEndpoint", "url", server.BaseUrl + "spread", "method", "POST",
                    "template", "USRNAME=@USRNAME@&PWD=@PWD@&SYM=@SYM@&STRAT=@STRAT@&EXCH=@EXCH@&XP1=@XP1@&XP2=@XP2@&RNG=@RNG@&MNYFLT=@MNYFLT@",
                    "responseFilters", "CoreXmlBinding");
                var service = new OptionChainService(setup.Configuration, setup.Log);

                var spy = Answer<string, ResponseWrapper<List<ExpirationData>>>(r => r.Invoke(service), "SPY");
                var qqq = Answer<string, ResponseWrapper<List<ExpirationData>>>(r => r.Invoke(service), "QQQ");
                Assert.Equal(ExpirationType.Monthly, spy.Response.Single().Type);
                Assert.Equal(ExpirationType.Weekly, qqq.Response.Single().Type);

                // The spread request is the third call to the server, so Calls[2] holds its body.
                // The empty Exchange still yields an empty EXCH= slot, and Offset 5 fills RNG.
                Answer<SpreadDataRequest, ResponseWrapper<SpreadData>>(r => r.Invoke(service),
                    new SpreadDataRequest { Symbol = "SPY", StrategyName = "Vertical", Exchange = "", StartExpiryDate = "20250117", EndExpiryDate = "20250117", Offset = 5, StrikeFilter = "All" });
                Assert.Equal("USRNAME=trader&PWD=secret&SYM=SPY&STRAT=Vertical&EXCH=&XP1=20250117&XP2=20250117&RNG=5&MNYFLT=All", server.Calls[2].Body);
            }
        }

        [Fact]
        public void AnEarlierDaySendsTheServerQueryAndPagesBackFromTheOldestPrint()
        {
            // The day lies three days back, and every print is placed on it at 10:00 plus the
            // given minute, with the given sequence number.
            var day = DateTime.Today.AddDays(-3);
            Func<int, long, string> print = (minute, sequence) => string.Format(
                "<print timeStamp='{0}' sequenceNo='{1}' lastPrice='150.5' lastSize='100' lastExchange='NYSE' exchangeCode='N'/>",
                TimeAndSalesServices.ConvertToUnixTimestamp(day.AddHours(10).AddMinutes(minute)), sequence);
            // The first call, which has no sequenceId=, gets prints 9 and 8 marked more='true'. A
            // call that carries a sequence id gets the single older print 7 marked more='false'.
            using (var server = new LocalServer(call => new LocalServer.Answer
            {
                Body = call.Body.Contains("sequenceId=")
                    ? "<timeAndSales more='false'>" + print(1, 7) + "</timeAndSales>"
                    : "<timeAndSales more='true'>" + print(3, 9) + print(2, 8) + "</timeAndSales>"
            }))
            {
                var service = TimeAndSalesTests.Service(server, null);
                var request = new TimeAndSalesRequest
                {
                    Symbol = "IBM", Exchange = "N", ViewId = Guid.NewGuid(), RequestId = 1,
                    StartTime = day.AddHours(9.5), EndTime = day.AddHours(16)
                };
                var first = Answer<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>>(service.Subscribe, request);

                Assert.Equal(ResponseStatusCode.Success, first.Status);
                // The first request carries the symbol, the exchange and the start time, 09:30 on
                // that day as a Unix timestamp.
                Assert.StartsWith("p1=IBM&exchange=N&startTime=" + TimeAndSalesServices.ConvertToUnixTimestamp(day.AddHours(9.5)), server.Calls[0].Body);
                // The rows keep the server's order, newest first: sequence 9 at 10:03, then
                // sequence 8 at 10:02.
                Assert.Equal(new[] { 9L, 8L }, first.Response.Items.Select(r => r.SequenceNo).ToArray());
                Assert.Equal("NYSE", first.Response.Items[0].LastExchange);
                Assert.Equal(day.AddHours(10).AddMinutes(3), first.Response.Items[0].DateTime);
                // The item reads Updated after a page marked as having more rows; after the last
                // page below it reads Completed.
                Assert.Equal(TimeAndSalesCacheItemStatus.Updated, first.Response.ItemStatus);

                // The next page starts from the oldest row; the server has nothing older after it.
                var next = Answer<Guid, ResponseWrapper<bool>>(r => r.Invoke(service), request.ViewId);
                // Paging is requested by the view id alone, and the call that follows asks for
                // rows after sequence 8, the oldest row held so far.
                Assert.True(next.Response);
                Assert.Contains("&sequenceId=8", server.Calls[1].Body);
                // The older row is appended to the same response object the first answer returned,
                // so first now lists 9, 8 and 7.
                Assert.Equal(new[] { 9L, 8L, 7L }, first.Response.Items.Select(r => r.SequenceNo).ToArray());
                Assert.Equal(TimeAndSalesCacheItemStatus.Completed, first.Response.ItemStatus);
            }
        }

        [Fact]
        public void AnEtfAnIndexAndAnOptionGetAQuoteOfTheirTypeFromTheirFli()
        {
            const string records =
                "SPY,5100,2\nSPY,5203,ETF\nSPY,398,2\nSPY,12,10.5\n" +
                ".SPX,5100,3\n.SPX,5203,IDX\n.SPX,12,20.5\n" +
                "-IBM270115C150,5100,5\n-IBM270115C150,5203,OPT\n-IBM270115C150,17,O\n-IBM270115C150,12,1.5\n";
            // Each test writes to a unique temporary file, so no two tests share records.
            string file = Path.Combine(Path.GetTempPath(), "quotes-" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file, records);
            using (var session = QuoteStreamFixture.Session())
            {
                // The domain is created and queried inside the session server's using block, so
                // the server answers for the whole run.
                string config = ConfiguredDomain.WriteConfig(QuoteStreamFixture.GatewayKeys(file, session));
                var seen = ConfiguredDomain.Create<RecordsRunner>(config).Quote(new[] { "SPY", ".SPX", "-IBM270115C150" });

                // The ETF keeps the Equity security type and is told apart only by its ETF flag;
                // its SC code is E and its last price is 10.5.
                Assert.Equal((int)SecurityType.Equity + ",E,True,10.5", seen["SPY"]);
                // An index (FLI 3) and an option (FLI 5): before their FLIs were mapped, the
                // adapter's lookup threw and they got no quote.
                Assert.Equal((int)SecurityType.Index + ",I,False,20.5", seen[".SPX"]);
                Assert.Equal((int)SecurityType.Option + ",O,False,1.5", seen["-IBM270115C150"]);
            }
            File.Delete(file);
        }

        [Fact]
        public void TheOptionChainGetsTheLegsOfEveryStrikeAndExpiryRelatedToItsUnderlying()
        {
            var near = DateTime.Today.AddDays(30);
            var far = DateTime.Today.AddDays(400);
            // Each record key is the underlying, "@139/", the underlying again, the expiry as
            // yyMMdd, C or P, the strike times 1000 in eight digits and ".O". The value is the
            // strike divided by ten in whole numbers plus ".5", so strike 145 gives 00145000 and
            // 14.5.
            var records = string.Concat(
                from expiry in new[] { near, far }
                from type in new[] { "C", "P" }
                from strike in new[] { 145, 150 }
                select string.Format("IBM@139/IBM/{0:yyMMdd}{1}{2:00000000}.O,0,{3}.5\n", expiry, type, strike * 1000, strike / 10));
            string file = Path.Combine(Path.GetTempPath(), "quotes-" + Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllText(file, records);
            using (var session = QuoteStreamFixture.Session())
            {
                string config = ConfiguredDomain.WriteConfig(QuoteStreamFixture.GatewayKeys(file, session));
                var legs = ConfiguredDomain.Create<RecordsRunner>(config).ChainLegs("IBM");

                // The expected legs use the display form: a dash, the underlying, the expiry, the
                // type and the plain strike, then the bid. Strike 00145000 therefore shows as 145,
                // and the bid equals the record's value.
                var expected = from expiry in new[] { near, far }
                               from type in new[] { "C", "P" }
                               from strike in new[] { 145, 150 }
                               select string.Format("-IBM{0:yyMMdd}{1}{2} {3}.5", expiry, type, strike, strike / 10);
                // Both sides are sorted, so the order in which the chain delivers its legs does
                // not matter; the count and content of the legs must still match exactly.
                Assert.Equal(expected.OrderBy(leg => leg), legs.OrderBy(leg => leg));
            }
            File.Delete(file);
        }
    }
}
