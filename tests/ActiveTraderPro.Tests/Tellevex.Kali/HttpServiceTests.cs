/*
 * Exercises BaseHttpService through a small service built like the program's own. Endpoints,
 * filters and URL templates all come from named configuration sections that Configure writes, and
 * ClassFactory's container supplies the filter and cache types those sections name. Each call goes
 * through Update, which renders template values into the URL or body, runs the request and
 * response filters, and ends in the process or error callback. Call turns that callback into a
 * blocking result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services.Filters;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Filters;
using Xunit;

namespace ActiveTraderPro.Tests.Kali
{
    /// <summary>
    /// A data service written the way the program's services are: endpoints named in its
    /// configuration section, Update with template values and a process and an error callback.
    /// </summary>
    public class KaliHttpTestService : BaseHttpService
    {
        public KaliHttpTestService(IConfiguration configuration, ILog logger)
            : base(configuration, logger)
        {
        }

        public int ErrorStatus;

        public void Execute(string endpoint, Request<Dictionary<string, object>, string> request)
        {
            // Looks the endpoint up by name among those listed in the service's section and passes
            // the request's values to the template.
            Update(_endpoints[endpoint], request, request.RequestParams, ProcessAsync, HandleExceptionAsync, "");
        }

        protected void ProcessAsync(HttpServiceContext<Dictionary<string, object>, string> asyncContext)
        {
            var response = (HttpWebResponse)asyncContext.Context.WebResponse;
            // Completes with the root element's local name and the response's cookie count. The
            // one string shows both that the XML filter parsed the body and how many cookies the
            // response holds.
            asyncContext.Request.InvokeComplete(asyncContext.Context.XmlData.Root.Name.LocalName + "/" + response.Cookies.Count);
        }

        protected void HandleExceptionAsync(HttpServiceContext<Dictionary<string, object>, string> asyncContext)
        {
            var response = asyncContext.Context.WebResponse as HttpWebResponse;
            // -1 means the failure came with no HTTP response; completing with null is how the
            // caller sees the error.
            ErrorStatus = response == null ? -1 : (int)response.StatusCode;
            asyncContext.Request.InvokeComplete(null);
        }

        /// <summary>
        /// Parameters the cache filter recognises by their ICacheable interface.
        /// </summary>
        public class QuoteParams : ICacheable
        {
            public string Symbol;
            /// <summary>
            /// The cache filter keys on this, so two requests for the same symbol share an entry.
            /// </summary>
            public string CacheKey { get { return Symbol; } }
        }

        public void Quote(Request<QuoteParams, string> request)
        {
            // The symbol fills @SYM@ in the quote URL and the reply's root text is the result. No
            // error callback is given, so only the success path is covered.
            Update(_endpoints["KaliQuoteEndpoint"], request, new Dictionary<string, object> { { "SYM", request.RequestParams.Symbol } },
                context => context.Request.InvokeComplete(context.Context.XmlData.Root.Value), null, "");
        }
    }

    /// <summary>
    /// ClassFactory.Container and the cookie store are static, so tests in this collection run one
    /// at a time rather than in parallel.
    /// </summary>
    [Collection("Kali class factory")]
    public class HttpServiceTests
    {
        private readonly RecordingLog _log = new RecordingLog();
        private readonly SimpleConfiguration _configuration = new SimpleConfiguration();

        /// <summary>
        /// xUnit builds a new instance for each test, giving each its own log, configuration and
        /// container.
        /// </summary>
        public HttpServiceTests()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(SimpleTemplateEngine), typeof(CookieFilter),
                typeof(XMLBindingFilter), typeof(CacheFilter), typeof(SimpleCache)), true);
            container.ComposeExportedValue<ILog>(_log);
            ClassFactory.Container = container;
            // The cookie filter keeps one cookie store for the process; start without the
            // cookies that other tests' logins on 127.0.0.1 left in it.
            typeof(CookieFilter).GetField("_cookieCache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, new CookieContainer());
        }

        private void Configure(LocalServer server)
        {
            // The service's section is named after its class and lists its endpoints. The uneven
            // spacing in the list still resolves each name.
            Set("KaliHttpTestService", "endpoints", "KaliLoginEndpoint, KaliAccountsEndpoint,KaliQuoteEndpoint");
            // Login has a body template and is posted; accounts puts @ID@ in its URL and is
            // fetched with GET.
            Set("KaliLoginEndpoint", "url", server.BaseUrl + "login", "template", "ID=@ID@&PIN=@PIN@",
                "requestFilters", "KaliCookieFilter", "responseFilters", "KaliCookieFilter,KaliXmlBinding");
            Set("KaliAccountsEndpoint", "url", server.BaseUrl + "accounts?id=@ID@",
                "requestFilters", "KaliCookieFilter", "responseFilters", "KaliCookieFilter,KaliXmlBinding");
            Set("KaliQuoteEndpoint", "url", server.BaseUrl + "quote/@SYM@", "responseFilters", "KaliXmlBinding", "chainFilters", "KaliCache");
            Set("KaliCookieFilter", "typeName", "Tellevex.Kali.Filters.CookieFilter", "interestList", "C01,C02", "domain", "127.0.0.1");
            Set("KaliXmlBinding", "typeName", "Tellevex.Kali.Filters.XMLBindingFilter");
            Set("KaliCache", "typeName", "Tellevex.Kali.Common.Services.Filters.CacheFilter", "cacheTypeName", "Tellevex.Kali.Common.Util.SimpleCache");
        }

        private void Set(string section, params string[] keyValues)
        {
            var values = new ConfigurationDictionary();
            for (int i = 0; i < keyValues.Length; i += 2)
                values[keyValues[i]] = keyValues[i + 1];
            _configuration.SetDictionary(section, values);
        }

        private static string Call(Action<Request<Dictionary<string, object>, string>> execute, Dictionary<string, object> values)
        {
            string result = "not completed";
            var done = new ManualResetEvent(false);
            execute(new Request<Dictionary<string, object>, string>(values, response => { result = response.Result; done.Set(); }));
            // Fails instead of hanging when no callback runs within 20 seconds.
            Assert.True(done.WaitOne(20000), "the callback never ran");
            return result;
        }

        [Fact]
        public void PostsTheRenderedTemplateAndCarriesTheCookiesOfInterestToTheNextCall()
        {
            using (var server = new LocalServer(call => call.Path.StartsWith("/login")
                ? new LocalServer.Answer { Body = "<LoginResponse/>", SetCookies = new[] { "C01=one; Path=/", "C02=two; Path=/", "X9=other; Path=/" } }
                : new LocalServer.Answer { Body = "<Accounts/>" }))
            {
                Configure(server);
                var service = new KaliHttpTestService(_configuration, _log);

                string login = Call(r => service.Execute("KaliLoginEndpoint", r), new Dictionary<string, object> { { "ID", "u1" }, { "PIN", "p1" } });
                string accounts = Call(r => service.Execute("KaliAccountsEndpoint", r), new Dictionary<string, object> { { "ID", "u1" } });

                // The login reply sets three cookies and counts 3. The accounts reply sets none
                // yet counts 2, and only C01 and C02 travel with that second call.
                Assert.Equal("LoginResponse/3", login);
                Assert.Equal("Accounts/2", accounts);
                Assert.Equal("POST", server.Calls[0].Method);
                Assert.Equal("ID=u1&PIN=p1", server.Calls[0].Body);
                Assert.Equal("GET", server.Calls[1].Method);
                Assert.Equal("/accounts?id=u1", server.Calls[1].Path);
                Assert.Contains("C01=one", server.Calls[1].Cookies);
                Assert.Contains("C02=two", server.Calls[1].Cookies);
                Assert.DoesNotContain("X9", server.Calls[1].Cookies);
            }
        }

        [Theory]
        [InlineData(500, "<Error/>")]
        [InlineData(200, "")]
        public void AServerErrorOrAnEmptyBodyGoesToTheErrorCallback(int status, string body)
        {
            // Both a 500 and a 200 with an empty body take the error path. ErrorStatus holds the
            // status either way, and the failure is logged.
            using (var server = new LocalServer(call => new LocalServer.Answer { Status = status, Body = body }))
            {
                Configure(server);
                var service = new KaliHttpTestService(_configuration, _log);

                string result = Call(r => service.Execute("KaliAccountsEndpoint", r), new Dictionary<string, object> { { "ID", "u2" } });

                Assert.Null(result);
                Assert.Equal(status, service.ErrorStatus);
                Assert.NotEmpty(_log.Errors);
            }
        }

        [Fact]
        public void TheCacheFilterAnswersARepeatedRequestWithoutCallingTheServer()
        {
            // Substring(7) drops the leading "/quote/", so the reply echoes the symbol.
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = "<Quote>" + call.Path.Substring(7) + "</Quote>" }))
            {
                Configure(server);
                var service = new KaliHttpTestService(_configuration, _log);
                var results = new List<string>();
                for (int i = 0; i < 2; i++)
                {
                    var done = new ManualResetEvent(false);
                    // The symbol includes the listener's port, so its cache key differs from any
                    // other listener's.
                    service.Quote(new Request<KaliHttpTestService.QuoteParams, string>(new KaliHttpTestService.QuoteParams { Symbol = "KALI" + server.Port },
                        response => { results.Add(response.Result); done.Set(); }));
                    Assert.True(done.WaitOne(20000));
                }

                Assert.Equal(new[] { "KALI" + server.Port, "KALI" + server.Port }, results);
                // The second request is answered from the cache, leaving one call on the server.
                Assert.Single(server.Calls);
            }
        }
    }
}
