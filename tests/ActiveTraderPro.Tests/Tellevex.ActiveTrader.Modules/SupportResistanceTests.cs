/*
 * Requests support and resistance levels for one symbol through SupportResistanceService and
 * checks the form body sent and the levels or error read back. Levels does the work for every
 * test: it starts a server that returns a fixed reply, sends one request, waits for the callback,
 * and returns both the result and the recorded call. One test runs it under a culture that uses a
 * comma for decimals, so that the prices must be parsed the same way in any culture.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Trading
{
    /// <summary>
    /// Trade Armor's support and resistance levels through SupportResistanceService against a
    /// server on 127.0.0.1.
    /// </summary>
    [Collection("Kali class factory")]
    public class SupportResistanceTests
    {
        /// <summary>
        /// The server is disposed when the using block ends, so the call is taken out before that
        /// and returned through the out parameter.
        /// </summary>
        private static ResponseWrapper<TradeArmorSupportResistance> Levels(string reply, out LocalServer.Call call)
        {
            using (var server = new LocalServer(c => new LocalServer.Answer { Body = reply }))
            {
                var setup = new CoreServiceSetup();
                setup.Endpoints("SupportResistanceService", server, "SupportResistanceEndpoint", "levels");
                // The form template puts in symbol, exchange and term. With IBM, US and 30 the
                // body becomes "symbol=IBM&exchange=US&term=30".
                setup.Set("SupportResistanceEndpoint", "url", server.BaseUrl + "levels", "method", "POST",
                    "template", "symbol=@symbol@&exchange=@exchange@&term=@term@", "responseFilters", "CoreXmlBinding");
                ISupportResistanceService service = new SupportResistanceService(setup.Configuration, setup.Log);

                ResponseWrapper<TradeArmorSupportResistance> result = null;
                var done = new ManualResetEvent(false);
                new Request<SupportResistanceRequest, ResponseWrapper<TradeArmorSupportResistance>>(
                    new SupportResistanceRequest { Symbol = "IBM", Exchange = "US", Term = 30 },
                    r => { result = r.Result; done.Set(); }).Invoke(service);
                Assert.True(done.WaitOne(20000), "the request never completed");
                // Single also checks that the service made exactly one request.
                call = server.Calls.Single();
                return result;
            }
        }

        /// <summary>
        /// The S entry becomes Support at 140.25, and the R entry becomes Resistance at 161.5.
        /// </summary>
        private const string TwoLevelsReply =
            "<response><list type='support_and_resistance'>" +
            "<support_and_resistance><type>S</type><price>140.25</price></support_and_resistance>" +
            "<support_and_resistance><type>R</type><price>161.5</price></support_and_resistance>" +
            "</list></response>";

        [Fact]
        public void TheLevelsOfTheSymbolAndHoldingPeriodAreReadFromTheReply()
        {
            LocalServer.Call call;
            var result = Levels(
                TwoLevelsReply, out call);

            Assert.Equal(ResponseStatusCode.Success, result.Status);
            Assert.Equal(140.25, result.Response.Support);
            Assert.Equal(161.5, result.Response.Resistance);
            Assert.Equal("symbol=IBM&exchange=US&term=30", call.Body);
        }

        /// <summary>
        /// The reply writes its prices with a decimal point whatever the user's culture.
        /// </summary>
        [Fact]
        public void UnderACommaDecimalCultureTheLevelsKeepTheirDecimalPoint()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var defaultCulture = CultureInfo.DefaultThreadCurrentCulture;
            // Both the current thread and the default for new threads are set, so the culture
            // applies wherever the reply is parsed. Under de-DE the '.' is a group separator, so a
            // culture-bound parse would read "140.25" as 14025.
            Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                LocalServer.Call call;
                var result = Levels(
                    TwoLevelsReply, out call);

                Assert.Equal(140.25, result.Response.Support);
                Assert.Equal(161.5, result.Response.Resistance);
            }
            finally
            {
                // The previous cultures are restored in finally, so a failed assertion does not
                // leave de-DE behind for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = defaultCulture;
            }
        }

        [Fact]
        public void AnErrorInTheReplyGivesItsMessageAndNoLevels()
        {
            LocalServer.Call call;
            // The reply has an errors list and no levels list.
            var result = Levels("<response><errors><error><message>Symbol not covered</message></error></errors></response>", out call);

            Assert.Equal(ResponseStatusCode.Error, result.Status);
            Assert.Equal("Symbol not covered", result.ErrorMessage);
            Assert.Null(result.Response);
        }
    }
}
