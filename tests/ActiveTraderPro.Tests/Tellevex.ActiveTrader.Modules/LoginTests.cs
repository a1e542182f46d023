/*
 * Logs in and out through the real login and logout services against a local server, configured
 * one section at a time as key and value pairs. Configure wires each service to its endpoint. The
 * login endpoint posts a form and passes responses through a cookie filter and XML binding. The
 * logout endpoint only carries cookies. Login builds the service, sends one request and blocks up
 * to 20 seconds for its status. The tests then check the configuration merged from the reply, the
 * status mapped from the server's answer and the logout's effect on the session.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Services;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Filters;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Login
{
    /// <summary>
    /// Login and logout against a brokerage server on 127.0.0.1, configured as the exe config does.
    /// </summary>
    [Collection("Kali class factory")]
    public class LoginTests
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so every test starts with a fresh
        /// log and configuration.
        /// </summary>
        private readonly RecordingLog _log = new RecordingLog();
        private readonly SimpleConfiguration _configuration = new SimpleConfiguration();

        public LoginTests()
        {
            // Holds the template engine and the two filters that the endpoints name. It replaces
            // the global class factory's container, and the collection attribute keeps this from
            // running alongside other tests in that collection.
            var container = new CompositionContainer(new TypeCatalog(typeof(SimpleTemplateEngine), typeof(CookieFilter), typeof(XMLBindingFilter)), true);
            container.ComposeExportedValue<ILog>(_log);
            ClassFactory.Container = container;
        }

        private void Configure(LocalServer server)
        {
            Set("LoginService", "endpoints", "LoginEndpoint");
            Set("LoginEndpoint", "url", server.BaseUrl + "atp/login", "template", "ID=@ID@&PIN=@PIN@", "method", "POST",
                "contentType", "application/x-www-form-urlencoded", "requestFilters", "CookieFilterEx", "responseFilters", "CookieFilterEx, XMLBindingFilter");
            Set("LogoutService", "endpoints", "LogoutEndpoint");
            Set("LogoutEndpoint", "url", server.BaseUrl + "atp/logout", "method", "GET", "requestFilters", "CookieFilterEx", "responseFilters", "CookieFilterEx");
            // CookieFilterEx is a named section whose typeName maps it to CookieFilter; it accepts
            // every cookie and is scoped to 127.0.0.1.
            Set("CookieFilterEx", "typeName", "Tellevex.Kali.Filters.CookieFilter", "interestList", "*", "domain", "127.0.0.1");
            Set("XMLBindingFilter", "typeName", "Tellevex.Kali.Filters.XMLBindingFilter");
        }

        /// <summary>
        /// The arguments must come in key and value pairs: Set("X", "url", "u", "method", "POST")
        /// gives url=u and method=POST in section X.
        /// </summary>
        private void Set(string section, params string[] keyValues)
        {
            var values = new ConfigurationDictionary();
            for (int i = 0; i < keyValues.Length; i += 2)
                values[keyValues[i]] = keyValues[i + 1];
            _configuration.SetDictionary(section, values);
        }

        private LoginStatus Login(LocalServer server, string id, string pin)
        {
            Configure(server);
            var service = new LoginService(_configuration, _log, new SimpleConfigurationParser());
            // The callback overwrites this initial value; if the callback never runs, the wait
            // assertion fails first.
            LoginStatus status = LoginStatus.ConnectionFailureCert;
            var done = new ManualResetEvent(false);
            new Request<LoginRequest, LoginStatus>(new LoginRequest { ID = id, Pin = pin }, r => { status = r.Result; done.Set(); }).Invoke(service);
            Assert.True(done.WaitOne(20000), "the login never completed");
            return status;
        }

        [Fact]
        public void AGoodIdAndPinLogInAndTheAtpConfigurationIsMergedIntoTheConfiguration()
        {
            // The reply's appSettings key is split at its first dot into section and key:
            // ModulesTestDetails.MinimumVersion ends up as MinimumVersion in the
            // ModulesTestDetails section.
            using (var server = new LocalServer(call => new LocalServer.Answer
            {
                SetCookies = new[] { "S1=a; Path=/", "S2=b; Path=/", "S3=c; Path=/" },
                Body = "<response><atpconfiguration><appSettings><add key=\"ModulesTestDetails.MinimumVersion\" value=\"1.2.3\"/></appSettings></atpconfiguration></response>"
            }))
            {
                Assert.Equal(LoginStatus.Success, Login(server, "user1", "1234"));
                // ID and PIN are substituted into the form template unchanged.
                Assert.Equal("ID=user1&PIN=1234", server.Calls[0].Body);
                Assert.Equal("1.2.3", _configuration.GetDictionary("ModulesTestDetails")["MinimumVersion"]);
            }
        }

        [Theory]
        [InlineData("INVALID_SSN_OR_PIN", LoginStatus.InvalidSsnOrPin)]
        [InlineData("BLOCKED_RPP", LoginStatus.PinLocked)]
        public void TheServersLoginStatusDecidesTheResult(string serverStatus, LoginStatus expected)
        {
            // Only the status attribute differs between the cases.
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = "<LoginResponse status=\"" + serverStatus + "\"/>" }))
            {
                Assert.Equal(expected, Login(server, "user1", "9999"));
            }
        }

        [Fact]
        public void LogoutSendsOneRequestToTheLogoutEndpointAndExpiresTheLoginWindow()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = "<ok/>" }))
            {
                Configure(server);
                // The session model is lazy, and the assertion below reads it after logout to
                // check that the login window has expired.
                var logout = new LogoutService(_configuration, _log) { SessionModel = new Lazy<SessionModel>(() => new SessionModel(_configuration)) };
                bool answered = false;
                var done = new ManualResetEvent(false);
                new Request<object, bool>(null, r => { answered = r.Result; done.Set(); }).Invoke(logout);

                Assert.True(done.WaitOne(20000), "the logout never completed");
                Assert.True(answered);
                // Logout must make exactly one request, and it must go to the logout path.
                Assert.Single(server.Calls);
                Assert.Equal("/atp/logout", server.Calls[0].Path);
                Assert.True(logout.SessionModel.Value.IsLoginWindowExpired);
            }
        }
    }
}
