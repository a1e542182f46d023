/*
 * Tests the request layer that data services share: a request object is invoked on a service and
 * completes through a callback, and results are checked against replies from a local HTTP server.
 * The history test builds its configuration in code. The login test writes a config file and runs
 * in a separate application domain, so that file acts as its application configuration. Both tests
 * touch the class factory's static container, so they share one test collection.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Services;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Filters;
using Xunit;

namespace ActiveTraderPro.Tests.Core
{
    /// <summary>
    /// Runs a login inside a domain whose configuration file stands in for the exe config.
    /// </summary>
    public class LoginConfigurationRunner : MarshalByRefObject
    {
        /// <summary>
        /// Builds a container with the template engine, the cookie and XML binding filters and a
        /// recording log, and installs it as ClassFactory's container before the login service is
        /// built. After the callback or a 20-second timeout, it reads the section from a new
        /// SimpleConfiguration, so any values the login merged in are included. A login that never
        /// completes leaves the status at ConnectionFailureCert.
        /// </summary>
        public string[] LogInAndReadSection(string section)
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(SimpleTemplateEngine), typeof(CookieFilter), typeof(XMLBindingFilter)), true);
            container.ComposeExportedValue<ILog>(new RecordingLog());
            ClassFactory.Container = container;
            var configuration = new SimpleConfiguration();
            var service = new LoginService(configuration, new RecordingLog(), new SimpleConfigurationParser());
            LoginStatus status = LoginStatus.ConnectionFailureCert;
            var done = new ManualResetEvent(false);
            new Request<LoginRequest, LoginStatus>(new LoginRequest { ID = "user1", Pin = "1234" }, r => { status = r.Result; done.Set(); }).Invoke(service);
            done.WaitOne(20000);

            ConfigurationDictionary values = new SimpleConfiguration().GetDictionary(section);
            string label = null, url = null;
            values.TryGetValue("label", ref label);
            values.TryGetValue("url", ref url);
            return new[] { status.ToString(), label, url };
        }
    }

    /// <summary>
    /// The request layer every data service shares: a failed reply reaches the caller as the
    /// status it tests, and the login's configuration merges into the exe config key by key.
    /// </summary>
    [Collection("Kali class factory")]
    public class RequestLayerTests
    {
        /// <summary>
        /// (A trade verify cannot be followed under Mono: the Trade it sends holds WPF collection
        /// views. The history service tests the same parsed status.)
        /// </summary>
        [Fact]
        public void AHistoryReplyCarryingAnErrorReachesTheCallerAsAnErrorWithTheServersText()
        {
            // The reply carries a PSL_STATUS of 2 and a STATUS block with an error code, severity
            // E and text; the test expects that text to become the history entry's error message.
            const string reply =
                "<PSL04XD_RESPONSE><PSL_RESPONSE><PSL_STATUS>2</PSL_STATUS></PSL_RESPONSE>" +
                "<STATUS><ERROR_CODE>009800</ERROR_CODE><ERROR_SEVERITY>E</ERROR_SEVERITY><ERROR_TEXT>History is not available for this account</ERROR_TEXT></STATUS></PSL04XD_RESPONSE>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                // the history service's trace log takes the trace settings from the class factory
                var setup = new CoreServiceSetup(typeof(QuoteTestConfigLog));
                // Routes the history service to a single endpoint that posts the request XML to
                // the local server and binds the reply with CoreXmlBinding.
                setup.Set("HistoryService", "endpoints", "MauiPassthroughEndpoint");
                setup.Set("MauiPassthroughEndpoint", "url", server.BaseUrl + "maui", "method", "POST",
                    "template", "REQUEST_XML=@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
                var session = new SessionModel(setup.Configuration) { ConfigTime = new DateTime(2025, 7, 1, 9, 0, 0) };
                var service = new HistoryService(setup.Configuration, setup.Log, new Lazy<SessionModel>(() => session))
                {
                    ConfigLog = new QuoteTestConfigLog()
                };
                ResponseWrapper<HistoryResponse> result = null;
                var done = new ManualResetEvent(false);
                new Request<HistoryRequest, ResponseWrapper<HistoryResponse>>(new HistoryRequest
                {
                    AccountNumber = "X12345678", AccountName = "Brokerage",
                    FromDate = new DateTime(2025, 6, 1), ToDate = new DateTime(2025, 6, 30)
                }, r => { result = r.Result; done.Set(); }).Invoke(service);
                Assert.True(done.WaitOne(20000), "the request never completed");

                var entry = result.Response.HistoricalData;
                // The entry's status can still change after the callback, so the test polls it for
                // up to 10 seconds (200 × 50 ms) before asserting.
                for (int i = 0; i < 200 && entry.ItemStatus != HistoryCacheItemStatus.HasError; i++)
                    Thread.Sleep(50);
                Assert.Equal(HistoryCacheItemStatus.HasError, entry.ItemStatus);
                Assert.Equal("History is not available for this account", entry.ErrorMsg);
            }
        }

        [Fact]
        public void ALoginReplyNamingOneKeyOfASectionLeavesTheExeConfigsOtherKeysOfThatSection()
        {
            const string reply = "<response><atpconfiguration><appSettings>" +
                "<add key=\"ATP_CONTENT_URL.label\" value=\"Research\"/></appSettings></atpconfiguration></response>";
            // The server sets three cookies and returns a configuration that names only the label
            // key of ATP_CONTENT_URL.
            using (var server = new LocalServer(call => new LocalServer.Answer
            {
                SetCookies = new[] { "S1=a; Path=/", "S2=b; Path=/", "S3=c; Path=/" },
                Body = reply
            }))
            {
                // The config holds both keys of ATP_CONTENT_URL plus the login endpoint wiring;
                // CookieFilterEx registers the cookie filter type under its own name, with
                // interest list * and the loopback domain.
                string config = ConfiguredDomain.WriteConfig(
                    "ATP_CONTENT_URL.label", "Content",
                    "ATP_CONTENT_URL.url", "http://127.0.0.1:8080/content",
                    "LoginService.endpoints", "LoginEndpoint",
                    "LoginEndpoint.url", server.BaseUrl + "atp/login",
                    "LoginEndpoint.template", "ID=@ID@&PIN=@PIN@",
                    "LoginEndpoint.method", "POST",
                    "LoginEndpoint.contentType", "application/x-www-form-urlencoded",
                    "LoginEndpoint.requestFilters", "CookieFilterEx",
                    "LoginEndpoint.responseFilters", "CookieFilterEx, XMLBindingFilter",
                    "CookieFilterEx.typeName", "Tellevex.Kali.Filters.CookieFilter",
                    "CookieFilterEx.interestList", "*",
                    "CookieFilterEx.domain", "127.0.0.1",
                    "XMLBindingFilter.typeName", "Tellevex.Kali.Filters.XMLBindingFilter");

                string[] result = ConfiguredDomain.Create<LoginConfigurationRunner>(config).LogInAndReadSection("ATP_CONTENT_URL");

                // The label takes the server's value while the url keeps the config file's value,
                // so the merge replaces single keys rather than whole sections.
                Assert.Equal(new[] { "Success", "Research", "http://127.0.0.1:8080/content" }, result);
            }
        }
    }
}
