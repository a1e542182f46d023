using System;
using System.Linq;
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
            using (var server = new LocalServer(call => new LocalServer.Answer
            {
                Body = Reply(call.Path.EndsWith("VerifyEndPoint") ? "tradeequityverify" : "tradeequityconfirm")
            }))
            using (new ImmediateUIThread())
            {
                var setup = new CoreServiceSetup();
                setup.Set("TradeService", "endpoints", "StockOptionVerifyEndPoint,StockOptionConfirmEndPoint");
                foreach (string endpoint in new[] { "StockOptionVerifyEndPoint", "StockOptionConfirmEndPoint" })
                    setup.Set(endpoint, "url", server.BaseUrl + endpoint, "method", "POST",
                        "template", "ACCOUNT=@ACCOUNT@&SYMBOL=@SYMBOL@&ORDER_NUM=@ORDER_NUM@", "responseFilters", "CoreXmlBinding");
                var service = new TradeService(setup.Configuration, setup.Log);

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
                CoreServiceSetup.Complete<Trade, ResponseWrapper<Trade>>(service, trade);
                // Place on the previewed ticket confirms the order the preview numbered.
                trade.TradeOperation = Trade.TradeOperationType.Confirm;
                CoreServiceSetup.Complete<Trade, ResponseWrapper<Trade>>(service, trade);

                var place = server.Calls.Single(c => c.Path.EndsWith("ConfirmEndPoint"));
                Assert.Equal("ACCOUNT=X12345678&SYMBOL=XYZ&ORDER_NUM=P1001", Uri.UnescapeDataString(place.Body));
            }
        }
    }
}
