/*
 * Tests MarketTimeService against a LocalServer that answers every call with one fixed body. Each
 * test points the service's MarketTimeEndpoint at the server's "schedule" path through
 * CoreServiceSetup and builds the service by hand. It then invokes one Request carrying a
 * MarketTimeRequest and blocks on a ManualResetEvent that the callback sets. The first test checks
 * how the three MARKET rows of a schedule reply map to the pre-market, regular and after-hours
 * sessions. The second checks the date format in the posted request body while the thread's
 * culture is German.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Trading
{
    /// <summary>
    /// The directed-trade ticket's market sessions through MarketTimeService and its SOAP schedule
    /// call, answered by a server on 127.0.0.1.
    /// </summary>
    [Collection("Kali class factory")]
    public class MarketTimeTests
    {
        /// <summary>
        /// Builds one MARKET row with the session code and its start and end timestamps. For
        /// example, Market("DT_MARKET", "2026-12-14T09:30:00", "2026-12-14T16:00:00") gives the
        /// regular session that closes at hour 16.
        /// </summary>
        private static string Market(string session, string start, string end)
        {
            return "<MARKET><SUB_PRODUCT_CD>" + session + "</SUB_PRODUCT_CD><SCHEDULE_START_TMSTP>" + start +
                   "</SCHEDULE_START_TMSTP><SCHEDULE_END_TMSTP>" + end + "</SCHEDULE_END_TMSTP></MARKET>";
        }

        [Fact]
        public void TheScheduleReplyGivesThePreMarketRegularAndAfterHoursSessions()
        {
            // The asserted hours come from these rows: pre-market opens at 07:00, the regular
            // session closes at 16:00 and after-hours closes at 20:00.
            string reply =
                "<soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/'><soapenv:Body>" +
                "<GET_MULTI_SCHEDULE_DETAILSResponse xmlns='http://brokerage.tellevex.com/ns/edb/services/AppSchdServices/2003-08'><RESPONSE>" +
                Market("DT_PRE_MARKET", "2026-12-14T07:00:00", "2026-12-14T09:28:00") +
                Market("DT_MARKET", "2026-12-14T09:30:00", "2026-12-14T16:00:00") +
                Market("DT_POST_MARKET", "2026-12-14T16:00:00", "2026-12-14T20:00:00") +
                "</RESPONSE></GET_MULTI_SCHEDULE_DETAILSResponse></soapenv:Body></soapenv:Envelope>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                var setup = new CoreServiceSetup();
                setup.Endpoints("MarketTimeService", server, "MarketTimeEndpoint", "schedule");
                setup.Set("MarketTimeEndpoint", "url", server.BaseUrl + "schedule", "method", "POST",
                    "template", "@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
                // The service is built directly, not by the container, on the same configuration
                // as its session.
                IMarketTimeService service = new MarketTimeService(setup.Configuration, setup.Log, new SessionModel(setup.Configuration), null);

                ResponseWrapper<MarketTime> result = null;
                var done = new ManualResetEvent(false);
                // The callback keeps the reply and releases the wait below, which fails the test
                // if no reply comes within 20000 ms.
                new Request<MarketTimeRequest, ResponseWrapper<MarketTime>>(new MarketTimeRequest(MarketTimes.Market), r => { result = r.Result; done.Set(); }).Invoke(service);
                Assert.True(done.WaitOne(20000), "the request never completed");

                Assert.Equal(ResponseStatusCode.Success, result.Status);
                Assert.Equal(7, result.Response.PreMarketHours.Open.Value.Hour);
                Assert.Equal(16, result.Response.MarketHours.Close.Value.Hour);
                Assert.Equal(20, result.Response.PostMarketHours.Close.Value.Hour);
                // Single() also requires that the service made exactly one call to the server.
                Assert.Contains("GET_MULTI_SCHEDULE_DETAILS", server.Calls.Single().Body);
            }
        }

        /// <summary>
        /// The schedule is checked for the machine's clock written as month/day/year, whatever the
        /// user's culture: a German machine still sends "/" between the date parts.
        /// </summary>
        [Fact]
        public void TheScheduleRequestWritesTheClockTheSameWayInEveryCulture()
        {
            // The reply's content is never checked, so a bare element is enough to let the request
            // complete.
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = "<x/>" }))
            {
                var setup = new CoreServiceSetup();
                setup.Endpoints("MarketTimeService", server, "MarketTimeEndpoint", "schedule");
                setup.Set("MarketTimeEndpoint", "url", server.BaseUrl + "schedule", "method", "POST",
                    "template", "@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
                IMarketTimeService service = new MarketTimeService(setup.Configuration, setup.Log, new SessionModel(setup.Configuration), null);

                var culture = Thread.CurrentThread.CurrentCulture;
                // The culture is changed only around Invoke and restored in finally, so a throw
                // cannot leave the test thread German.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var done = new ManualResetEvent(false);
                try
                {
                    new Request<MarketTimeRequest, ResponseWrapper<MarketTime>>(new MarketTimeRequest(MarketTimes.Market), r => done.Set()).Invoke(service);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                Assert.True(done.WaitOne(20000), "the request never completed");

                // Month and hour may have one or two digits, while the day has two and the year
                // four; "12/14/2026 9:30:00" matches. The German form "14.12.2026" fails because
                // it uses dots.
                Assert.Matches(new Regex(@"<CHECK_TMSTP>\d{1,2}/\d{2}/\d{4} \d{1,2}:\d{2}:\d{2}</CHECK_TMSTP>"), server.Calls.Single().Body);
            }
        }
    }
}
