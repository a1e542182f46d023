/*
 * Loads a year of daily bars for one symbol through the composed bars provider, history service
 * and cookie service, against a local HTTP server. The session model carries one cookie, and the
 * cookie service must report that session as logged in. The test then checks two things: the two
 * parsed bars, and the cookie header of the request the server received.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Net;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Ralrivik;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Charts.Services;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.DataProviders.Services;
using Tellevex.AdvancedChart.Models;
using Tellevex.Kali.Common.Util;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Services.Cookie;
using Tellevex.WealthLab;
using Xunit;
using AdvancedChartConfiguration = ActiveTraderPro.Tests.AdvancedChart.ChartHistoryTests.ChartConfiguration;

namespace ActiveTraderPro.Tests.Modules.Charts
{
    /// <summary>
    /// The chart tool's history as the program composes it: the advanced chart's bars provider and
    /// history service with the chart tool's cookie service (the login session's cookies), against
    /// a chart endpoint on 127.0.0.1.
    /// </summary>
    public class ChartToolTests
    {
        /// <summary>
        /// Two daily bars for one symbol; the second bar's close, 429, is the value the test
        /// checks.
        /// </summary>
        private const string DailyReply =
            "<Chart><Symbol><IDENTIFIER>MSFT</IDENTIFIER><STATUS><CODE>0</CODE><TEXT>OK</TEXT></STATUS>" +
            "<DESCRIPTION>Microsoft Corp</DESCRIPTION><CUSIP>594918104</CUSIP><SC_CODE>E</SC_CODE><BARS>" +
            "<CB lt=\"2025-01-02 16:00:00\" op=\"420\" hi=\"425\" lo=\"418\" cl=\"424\" vo=\"1000\"/>" +
            "<CB lt=\"2025-01-03 16:00:00\" op=\"424\" hi=\"430\" lo=\"422\" cl=\"429\" vo=\"1200\"/>" +
            "</BARS></Symbol></Chart>";

        [Fact]
        public void ADailyHistoryRequestCarriesTheLoginSessionsCookiesAndItsBarsComeBack()
        {
            using (var server = new LocalHttpServer(request => DailyReply))
            {
                var session = new SessionModel(new SimpleConfiguration()) { IsCurrentSessionValid = true };
                session.CookieCache.Add(new Cookie("SESSIONID", "abc123", "/", "127.0.0.1"));

                var container = new CompositionContainer(new TypeCatalog(typeof(BarsDataProvider), typeof(RoadRunnerHistoricalData), typeof(ChartCookieService)), true);
                // The chart configuration points the history service at the local server's base
                // URL.
                container.ComposeExportedValue<IConfigurationService>(new AdvancedChartConfiguration(server.BaseUrl));
                container.ComposeExportedValue(session);
                var provider = container.GetExportedValue<IBarsDataProvider>();

                Assert.True(container.GetExportedValue<ICookieService>().IsLoggedIn());
                // LoadBars reports through callbacks: success sets the awaited result, and an
                // error sets its exception.
                var bars = LocalHttpServer.Await<Bars>(done => provider.LoadBars("msft", TimePeriodType.OneYear, FrequencyScaleType.Daily, 0, false,
                    done.SetResult, error => done.SetException(error)));

                Assert.Equal(2, bars.Count);
                Assert.Equal(429, bars.Close[1]);
                // The first request's cookie header must carry the session cookie.
                Assert.Contains("SESSIONID=abc123", server.Requests[0].Cookie);
            }
        }
    }
}
