/*
 * Drives TradeService against a local HTTP server to check what a stock order and multi-leg option
 * orders put in their request bodies. Reply builds the XML the server returns for an equity verify
 * or confirm. The first test previews and then places one market order on the same Trade object,
 * so the confirm request depends on state that the verify reply left on that object. The second
 * test sends three option strategies in turn and waits for each call to arrive before sending the
 * next. Both tests URL-decode the bodies the server recorded and compare them with the filled-in
 * endpoint templates.
 */
using System;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.AdvancedChartCommon;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Trading
{
    /// <summary>
    /// A market order for a stock previewed and then placed through TradeService, as the ticket
    /// sends it. The ticket's Trade holds WPF collection views, which Mono cannot load.
    /// </summary>
    [Collection("Kali class factory")]
    public class TradePlacementTests
    {
        /// <summary>
        /// root names the reply's outer element, chosen by the handler from the call's path; the
        /// inner order carries account X12345678 and order number P1001, which the place request
        /// must echo, and an empty limitStopPrice.
        /// </summary>
        private static string Reply(string root)
        {
            return "<t:" + root + " xmlns:t='http://xmlns.tradehost.example/ralrivik/at/trade/2009/11'" +
                " xmlns:o='http://xmlns.tradehost.example/ralrivik/at/order/2009/11' xmlns:p='http://xmlns.tradehost.example/ralrivik/at/cdm/positions/2009/11'>" +
                "<t:order><o:account>X12345678</o:account><o:orderNum>P1001</o:orderNum>" +
                "<o:security><p:symbol>XYZ</p:symbol><p:SCCode>E</p:SCCode><p:name>XYZ CORP</p:name></o:security>" +
                "<o:qty>100</o:qty><o:estCommission>4.95</o:estCommission><o:totalCost>1004.95</o:totalCost>" +
                "<o:netProceeds>0</o:netProceeds><o:limitStopPrice></o:limitStopPrice></t:order></t:" + root + ">";
        }

        /// <summary>
        /// The preview's reply replaces the order's security with the one it describes, which
        /// carries no trading symbol of its own; the place request still names the stock.
        /// </summary>
        [PresentationCoreFact]
        public void APlaceAfterAPreviewSendsTheSymbol()
        {
            // Any path ending in VerifyEndPoint gets the verify root; every other path gets the
            // confirm root.
            using (var server = new LocalServer(call => new LocalServer.Answer
            {
                Body = Reply(call.Path.EndsWith("VerifyEndPoint") ? "tradeequityverify" : "tradeequityconfirm")
            }))
            using (new ImmediateUIThread())
            {
                var setup = new CoreServiceSetup();
                // Both endpoints share one POST template, so each recorded body shows exactly the
                // account, symbol and order number that were sent.
                setup.Set("TradeService", "endpoints", "StockOptionVerifyEndPoint,StockOptionConfirmEndPoint");
                foreach (string endpoint in new[] { "StockOptionVerifyEndPoint", "StockOptionConfirmEndPoint" })
                    setup.Set(endpoint, "url", server.BaseUrl + endpoint, "method", "POST",
                        "template", "ACCOUNT=@ACCOUNT@&SYMBOL=@SYMBOL@&ORDER_NUM=@ORDER_NUM@", "responseFilters", "CoreXmlBinding");
                var service = new TradeService(setup.Configuration, setup.Log);

                // Ticket fields are taken from Trade's static option lists by key; the security
                // carries both Symbol and TradingSymbol.
                var trade = new Trade(Trade.TradeCategoryTypes.EquityOptionETF, false)
                {
                    AccountData = new Account { Number = "X12345678" },
                    TradeType = Trade.AllTradeTypeList.First(t => t.Key == Trade.TradeTypes.Cash),
                    TradeAction = Trade.AllActionList.First(a => a.Key == Trade.Actions.Buy),
                    OrderType = Trade.AllOrderTypeList.First(o => o.Key == Trade.OrderTypes.Market),
                    Quantity = 100,
                    Security = new Security { Symbol = "XYZ", TradingSymbol = "XYZ", Type = SecurityType.Equity, SCCode = "E" },
                    TradeOperation = Trade.TradeOperationType.Verify
                };
                // The verify must run first, because the confirm takes its ORDER_NUM from what the
                // verify reply left on the trade.
                CoreServiceSetup.Complete<Trade, ResponseWrapper<Trade>>(service, trade);
                // Place on the previewed ticket confirms the order the preview numbered.
                trade.TradeOperation = Trade.TradeOperationType.Confirm;
                CoreServiceSetup.Complete<Trade, ResponseWrapper<Trade>>(service, trade);

                // Single also requires that exactly one call reached a confirm endpoint; the
                // verify call went to the other path.
                var place = server.Calls.Single(c => c.Path.EndsWith("ConfirmEndPoint"));
                // The body is URL-decoded before the comparison, so escaping of the form values
                // does not affect the match.
                Assert.Equal("ACCOUNT=X12345678&SYMBOL=XYZ&ORDER_NUM=P1001", Uri.UnescapeDataString(place.Body));
            }
        }

        /// <summary>
        /// A multi-leg order sent for preview carries its strategy's complex type code and id: a
        /// straddle's code is ST with no id; a vertical has neither; a box fly's are both BF.
        /// </summary>
        [PresentationCoreFact]
        public void AMultiLegOrderCarriesItsStrategysComplexType()
        {
            // Every call gets a bare <x/> reply; the test only looks at what was sent.
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = "<x/>" }))
            using (new ImmediateUIThread())
            {
                var setup = new CoreServiceSetup();
                // Only the multi-leg verify endpoint is configured, and its template holds just
                // the two complex-type fields, so each body shows nothing else.
                setup.Set("TradeService", "endpoints", "MLOVerifyEndpoint");
                setup.Set("MLOVerifyEndpoint", "url", server.BaseUrl + "MLOVerifyEndpoint", "method", "POST",
                    "template", "COMPLEX_TYPE=@COMPLEX_TYPE@&COMPLEX_TYPE_IDENTIFIER=@COMPLEX_TYPE_IDENTIFIER@", "responseFilters", "CoreXmlBinding");
                var service = new TradeService(setup.Configuration, setup.Log);

                foreach (OptionStrategy strategy in new[] { OptionStrategy.Straddle, OptionStrategy.Vertical, OptionStrategy.BoxFly })
                {
                    // Each iteration sends the same two-leg IBM pair as a net-debit day order;
                    // only CurrentStrategy changes.
                    var trade = new Trade(Trade.TradeCategoryTypes.MultiLegOption, false)
                    {
                        AccountData = new Account { Number = "X12345678" },
                        TradeType = Trade.AllTradeTypeList.First(t => t.Key == Trade.TradeTypes.Cash),
                        Security = new Security { Symbol = "IBM", TradingSymbol = "IBM", Type = SecurityType.Equity, SCCode = "E" },
                        TradeLegs = new[] { "IBM270115C150", "IBM270115P150" }.Select(contract => new MLOTradeLeg { OptionLeg = new OptionLeg { Contract = contract } }).ToList(),
                        CurrentStrategy = strategy,
                        OrderType = Trade.AllOrderTypeList.First(o => o.Key == Trade.OrderTypes.NetDebit),
                        TIF = Trade.AllTIFList.First(t => t.Key == Trade.TIFs.Day),
                        Condition = Trade.AllConditionList.First(c => c.Key == Trade.Conditions.None),
                        TradeOperation = Trade.TradeOperationType.Verify
                    };
                    // sent is the call count before this request; the loop polls every 100 ms, up
                    // to 200 times (20 seconds), until a new call lands, so the bodies are
                    // recorded in strategy order.
                    int sent = server.Calls.Count;
                    // Invoke dispatches the request; the empty callback ignores the reply.
                    new Request<Trade, ResponseWrapper<Trade>>(trade, response => { }).Invoke(service);
                    for (int i = 0; i < 200 && server.Calls.Count == sent; i++)
                        Thread.Sleep(100);
                }

                // The expected bodies follow the foreach order: straddle, vertical, box fly.
                Assert.Equal(new[] { "COMPLEX_TYPE=ST&COMPLEX_TYPE_IDENTIFIER=", "COMPLEX_TYPE=&COMPLEX_TYPE_IDENTIFIER=", "COMPLEX_TYPE=BF&COMPLEX_TYPE_IDENTIFIER=BF" },
                    server.Calls.Select(c => Uri.UnescapeDataString(c.Body)).ToArray());
            }
        }
    }
}
