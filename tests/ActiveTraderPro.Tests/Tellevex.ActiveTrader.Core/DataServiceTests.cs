/*
 * Exercises four data services through their real request pipeline against a LocalServer that
 * replies with fixed XML. Each test builds a fresh CoreServiceSetup, points the service's
 * endpoints at the server, and sends requests through Call or raw Request objects. It then checks
 * both the parsed result and what the server recorded in Calls, such as the number of hits, the
 * path and the body. The class joins the shared collection because every setup replaces the global
 * class-factory container.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Core
{
    /// <summary>
    /// Positions, watch lists and the holiday calendar, each through its service against a
    /// server on 127.0.0.1.
    /// </summary>
    [Collection("Kali class factory")]
    public class DataServiceTests
    {
        /// <summary>
        /// This waits up to 20 seconds for the callback and fails the test otherwise. It duplicates
        /// CoreServiceSetup.Complete.
        /// </summary>
        private static R Call<P, R>(IService<P, R> service, P parameters)
        {
            R result = default(R);
            var done = new ManualResetEvent(false);
            new Request<P, R>(parameters, r => { result = r.Result; done.Set(); }).Invoke(service);
            Assert.True(done.WaitOne(20000), "the request never completed");
            return result;
        }

        [Fact]
        public void ThePortfolioReplyGivesThePositionsOfEachAccount()
        {
            // The reply holds two accounts. The first has two positions carrying gain fields, and
            // the second has one short position with a negative quantity, so both grouping and
            // field binding are checked.
            const string reply =
                "<positions xmlns='http://xmlns.tellevex.com/ralrivik/at/position/2009/11/config'>" +
                "<account><number>X10000001</number>" +
                "<position><financialInstrument><symbol>AAPL</symbol><CUSIP>037833100</CUSIP></financialInstrument>" +
                "<quantity>100</quantity><acctType>Cash</acctType><gainLoss>50</gainLoss><gainLossPercent>2.5</gainLossPercent></position>" +
                "<position><financialInstrument><symbol>MSFT</symbol><CUSIP>594918104</CUSIP></financialInstrument><quantity>20</quantity></position>" +
                "</account>" +
                "<account><number>X10000002</number>" +
                "<position><financialInstrument><symbol>IBM</symbol></financialInstrument><quantity>-5</quantity><acctType>Short</acctType></position>" +
                "</account></positions>";
            // The server gives this same body to every call, so any extra request would still
            // succeed. Only the Calls count shows whether the second lookup reached the server.
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                var setup = new CoreServiceSetup();
                setup.Endpoints("PositionsService", server, "PortfolioPositionsEndPoint", "portfolio");
                IPositionsService service = new PositionsService(setup.Configuration, setup.Log);

                // Null parameters select the service's whole-portfolio form, keyed by account
                // number.
                var portfolio = Call<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>>(service, null);
                // A string parameter selects one account. This call comes after the portfolio
                // fetch so that it can be served from what that fetch stored.
                var oneAccount = Call<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>>(service, "X10000002");

                Assert.Equal(ResponseStatusCode.Success, portfolio.Status);
                Assert.Equal(new[] { "X10000001", "X10000002" }, portfolio.Response.Keys.OrderBy(k => k).ToArray());
                var first = portfolio.Response["X10000001"];
                Assert.Equal(new[] { "AAPL", "MSFT" }, first.Select(p => p.Symbol).ToArray());
                // The quantity element is expected to surface as CloseQuantity, as a decimal.
                Assert.Equal(100m, first[0].CloseQuantity);
                Assert.Equal(50.0, first[0].GainLoss);
                Assert.Equal(2.5, first[0].GainLossPercentage);
                Assert.Equal(ResponseStatusCode.Cached, oneAccount.Status);
                Assert.Equal("IBM", oneAccount.Response.Single().Symbol);
                Assert.Single(server.Calls);
            }
        }

        [Fact]
        public void AddingAWatchListSendsItsItemsAsTheModifyRequest()
        {
            const string reply = "<WatchlistResp ERROR='0'><Account><acctName>Tech</acctName><acctId>77</acctId></Account></WatchlistResp>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                var setup = new CoreServiceSetup();
                // The list and modify operations use separate endpoints. Only the modify path
                // should be called for an Add.
                setup.Endpoints("WatchListService", server, "WatchListEndpoint", "watchlists", "WatchListModifyEndpoint", "watchlists/modify");
                IWatchListService service = new WatchListService(setup.Configuration, setup.Log);
                var list = new WatchList
                {
                    Name = "Tech",
                    WatchListItems = new ObservableCollection<WatchListItem>
                    {
                        new WatchListItem { Symbol = "AAPL", Quantity = 10, PurchasePrice = 150.5, Notes = "long term" }
                    }
                };

                // the reply is applied on the UI thread (UISync), which Mono cannot provide
                Call<WatchListRequest, ResponseWrapper<bool>>(service, new WatchListRequest { WatchList = list, Operation = WatchListOperationType.Add });

                // This removes the form-field name that the endpoint template puts in front of the
                // XML.
                string body = server.Calls.Single().Body.Substring("XMLDATA=".Length);
                // The expected body shows the item mapping. Notes becomes an escaped note ("long
                // term" becomes "long%20term"), PurchasePrice becomes purchase, cashBalance is
                // sent as 0, and watch is "N" for an item with a quantity.
                Assert.Equal(
                    "<EditWatchlist tran=\"add\"><acctName>Tech</acctName><cashBalance>0</cashBalance>" +
                    "<position><symbol>AAPL</symbol><quantity>10</quantity><purchase>150.5</purchase><note>long%20term</note><watch>N</watch></position>" +
                    "</EditWatchlist>", body);
                // The path begins with "/" although Endpoints appended "watchlists/modify" without
                // one, so BaseUrl is taken to end in a slash.
                Assert.Equal("/watchlists/modify", server.Calls.Single().Path);
            }
        }

        [Fact]
        public void TheHolidayCalendarReplyPutsTheHolidaysInTheSession()
        {
            const string reply =
                "<ECAHOLC_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE><OUTPUT_RESPONSE>" +
                "<CALENDAR_INFO><COUNTRY_CODE>US</COUNTRY_CODE><CAL_DATE>2025-07-04</CAL_DATE><CAL_DESC>Independence Day</CAL_DESC><CAL_HOLIDAY_TYPE>F</CAL_HOLIDAY_TYPE></CALENDAR_INFO>" +
                "</OUTPUT_RESPONSE></ECAHOLC_RESPONSE>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                var setup = new CoreServiceSetup();
                // The calendar endpoint is written by hand because it uses a REQUEST_XML template
                // rather than the XMLDATA one that Endpoints writes.
                setup.Set("CalendarService", "endpoints", "MauiPassthroughEndpoint");
                setup.Set("MauiPassthroughEndpoint", "url", server.BaseUrl + "maui", "method", "POST",
                    "template", "REQUEST_XML=@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
                // A fixed ConfigTime makes the requested date range predictable. The assertions
                // below expect the range to start at that day and end one year later.
                var session = new SessionModel(setup.Configuration) { ConfigTime = new DateTime(2025, 7, 1, 9, 0, 0) };
                var service = new CalendarService(setup.Configuration, setup.Log) { SessionModelData = new Lazy<SessionModel>(() => session) };
                // the runner starts it after login, as every IInitializeDataService
                Assert.True(service.Initialize(new ConfigurationDictionary()));
                // Initialize returns before the reply is applied, so the test polls for up to 200
                // × 50 ms = 10 seconds for HolidayList to be filled.
                for (int i = 0; i < 200 && session.HolidayList == null; i++)
                    Thread.Sleep(50);

                var holiday = Assert.Single(session.HolidayList);
                Assert.Equal(new DateTime(2025, 7, 4), holiday.Date);
                Assert.Equal("Independence Day", holiday.Description);
                string request = server.Calls.Single().Body;
                Assert.Contains("<FROM_DATE>2025-07-01</FROM_DATE>", request);
                Assert.Contains("<TO_DATE>2026-07-01</TO_DATE>", request);
            }
        }

        [Fact]
        public void AFailedPriceTriggerFetchAnswersTheCallersThatWaitedForIt()
        {
            // Every server call blocks on this event, which keeps the first fetch in flight while
            // the second request is issued.
            var release = new ManualResetEvent(false);
            // Once released, each call answers HTTP 500, so the shared fetch fails.
            using (var server = new LocalServer(call => { release.WaitOne(20000); return new LocalServer.Answer { Status = 500 }; }))
            {
                var setup = new CoreServiceSetup();
                setup.Endpoints("AlertService", server, "PriceTriggerEndpoint", "triggers");
                IAlertService service = new AlertService(setup.Configuration, setup.Log);
                var first = new ManualResetEvent(false);
                var waiting = new ManualResetEvent(false);
                ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>> waited = null;

                // The first request starts the price-trigger fetch. Its result is ignored, and
                // only its completion is awaited.
                new Request<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>>(null, r => first.Set()).Invoke(service);
                // The second request is issued while the first is still blocked. The test expects
                // the failed fetch to answer this waiting caller too.
                new Request<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>>(null, r => { waited = r.Result; waiting.Set(); }).Invoke(service);
                // The release happens only after both requests are invoked, so they overlap on one
                // fetch.
                release.Set();

                Assert.True(first.WaitOne(20000), "the first request never completed");
                Assert.True(waiting.WaitOne(20000), "the request that waited for the fetch never completed");
                Assert.Equal(ResponseStatusCode.SystemError, waited.Status);
                // a later request asks the server again instead of waiting forever
                var retry = Call<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>>(service, null);
                Assert.Equal(ResponseStatusCode.SystemError, retry.Status);
                // Two calls means the overlapping requests shared one fetch and the retry made its
                // own. A failed fetch is therefore not kept as a pending request that later
                // callers wait on.
                Assert.Equal(2, server.Calls.Count);
            }
        }
    }
}
