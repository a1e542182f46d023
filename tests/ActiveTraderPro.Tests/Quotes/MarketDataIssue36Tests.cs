using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Xunit;

namespace ActiveTraderPro.Tests.Quotes
{
    /// <summary>
    /// Quotes for the records the program ships with (quotes-records.csv beside it), as the quote
    /// service asks the gateway stand-in for them.
    /// </summary>
    public class ShippedRecordsRunner : QuoteServiceRunner
    {
        public Dictionary<string, string> Quote(string[] symbols)
        {
            var seen = new Dictionary<string, string>();
            var service = Start(null);
            WaitFor(() => service.IsConnected);
            foreach (var symbol in symbols)
            {
                var item = Subscribe(service, symbol);
                WaitFor(() => item.Quote != null && item.Quote.LastPrice > 0);
                var quote = item.Quote;
                seen[symbol] = quote == null ? "none" : string.Join(",", (int)quote.Security.Type, quote.Security.SCCode, quote.Security.IsETF, quote.LastPrice);
            }
            return seen;
        }
    }

    public class MarketDataIssue36Tests
    {
        [Fact]
        public void EveryShippedRecordGetsAQuoteOfItsTypeFromItsFli()
        {
            string records = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "quotes-records.csv");
            using (var session = new LocalServer(call => new LocalServer.Answer
            {
                Body = "<session><dataSources incompleteData=\"false\"><sessionData>S-1</sessionData></dataSources></session>"
            }))
            {
                string config = ConfiguredDomain.WriteConfig(
                    "ActivFinancialGateway.recordsFile", records,
                    "ActivFinancialAdapter.userId", "", "ActivFinancialAdapter.password", "",
                    "ActivFinancialAdapter.Service", "/gateway",
                    "ActivFinancialAdapter.url1host", "127.0.0.1", "ActivFinancialAdapter.url1port", "9002",
                    "ActivFinancialAdapter.url2host", "127.0.0.1", "ActivFinancialAdapter.url2port", "9003",
                    "ActivFinancialAdapter.serviceId", "", "ActivFinancialAdapter.prefix", "",
                    "ActivFinancialAdapter.socketPingInterval", "0", "ActivFinancialAdapter.tunnelingPingInterval", "0",
                    "ActivFinancialAdapter.dynamicConflation", "false",
                    "ActivFinancialAdapter.breakReconnectTimeout", "5000", "ActivFinancialAdapter.failReconnectTimeout", "5000",
                    "ActivSessionService.endpoints", "ActiveSessionEndpoint",
                    "ActiveSessionEndpoint.url", session.BaseUrl + "session", "ActiveSessionEndpoint.method", "GET",
                    "ActiveSessionEndpoint.responseFilters", "XmlBinding",
                    "XmlBinding.typeName", "Tellevex.Kali.Filters.XMLBindingFilter");
                var seen = ConfiguredDomain.Create<ShippedRecordsRunner>(config).Quote(new[] { "IBM", "SPY", ".SPX", "-IBM270115C150" });

                Assert.Equal((int)SecurityType.Equity + ",E,False,151.25", seen["IBM"]);
                Assert.Equal((int)SecurityType.Equity + ",E,True,502.1", seen["SPY"]);
                // An index (FLI 3) and an option (FLI 5): before their FLIs were mapped, the
                // adapter's lookup threw and they got no quote.
                Assert.Equal((int)SecurityType.Index + ",I,False,5021.84", seen[".SPX"]);
                Assert.Equal((int)SecurityType.Option + ",O,False,18.4", seen["-IBM270115C150"]);
            }
        }
    }
}
