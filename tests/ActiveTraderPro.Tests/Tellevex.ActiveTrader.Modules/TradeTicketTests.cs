using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Trading
{
    /// <summary>
    /// The trade tickets beneath their views, which Mono cannot load (the tickets' Trade holds WPF
    /// collection views): the Multi-Trade preferences an update marks for saving, and the directed
    /// ticket's routes from TradeService against a server on 127.0.0.1.
    /// </summary>
    [Collection("Kali class factory")]
    public class TradeTicketTests
    {
        /// <summary>
        /// (The store's serializer knows WPF layout types, which Mono cannot load, so the save
        /// itself is not run here.)
        /// </summary>
        [Fact]
        public void AMultiTradeTicketsUpdateMarksTheTradePreferencesForSaving()
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(MultiTradePreferences), typeof(PreferenceDataStore)), true);
            container.ComposeExportedValue<ILog>(new RecordingLog());
            ClassFactory.Container = container;

            var tickets = ClassFactory.CreateInstance<IMultiTradePreferences>();
            var trades = container.GetExportedValue<IPreferenceDataStore>()[PreferenceType.Trade];
            trades.DirtyFlag = false;   // as after a save
            tickets.ToolContext.Add(new Context { Symbol = "XYZ", AccountNumber = "X12345678" });
            tickets.Update();

            Assert.True(trades.DirtyFlag);
        }

        /// <summary>
        /// The ticket recalculates its tradable lots on each quote; a lot of a security that is not
        /// valued from the quote (code other than E, M or O) keeps its gain.
        /// </summary>
        [Fact]
        public void AShortLotNotValuedFromTheQuoteKeepsItsGainAcrossQuoteUpdates()
        {
            var lot = new TaxLot { QuantityAvailable = 100, CostBasis = 1000, UnrealizedGainLoss = 250 };

            foreach (var last in new[] { 12.5, 12.75 })
            {
                lot.CalculateGainLoss("X", last, last + 0.1, last - 0.1, 1, "S");

                Assert.Equal(250, lot.UnrealizedGainLoss);
                Assert.Equal(25, lot.PercentUnrealizedGainLoss);
            }
        }

        [Fact]
        public void RouteTimesWithoutALeadingZeroAreReadAsMorningTimes()
        {
            const string route =
                "<FBAVMKT_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE><MKTPL_SUMMARY>" +
                "<MARKETPLACE>ARCA</MARKETPLACE><DISPLAY_QTY_MIN>100</DISPLAY_QTY_MIN><LIMIT>Y</LIMIT>" +
                "<OPEN_TIME>93000</OPEN_TIME><CLOSE_TIME>160000</CLOSE_TIME><SHORT_SELL_OPEN>93000</SHORT_SELL_OPEN>" +
                "<SHORT_SELL_CLOSE>160000</SHORT_SELL_CLOSE><MKT_ORDER_OPEN>93000</MKT_ORDER_OPEN><MKT_ORDER_CLOSE>160000</MKT_ORDER_CLOSE>" +
                "<MKT_ORDER_ACCEPT_FROM>80000</MKT_ORDER_ACCEPT_FROM><MKT_ORDER_ACCEPT_TO>160000</MKT_ORDER_ACCEPT_TO>" +
                "</MKTPL_SUMMARY></FBAVMKT_RESPONSE>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = route }))
            {
                var setup = new CoreServiceSetup();
                setup.Set("TradeService", "endpoints", "MarketplaceDataEndpoint");
                setup.Set("MarketplaceDataEndpoint", "url", server.BaseUrl + "marketplacedata", "method", "POST",
                    "template", "ACCOUNT_NUM=@AccountNumber@&SYMBOL=@Symbol@", "responseFilters", "CoreXmlBinding");
                var service = new TradeService(setup.Configuration, setup.Log);

                ResponseWrapper<List<MarketplaceData>> result = null;
                var done = new ManualResetEvent(false);
                new Request<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>>(
                    new MarketplaceDataRequest { AccountNumber = "X12345678", Symbol = "XYZ" }, r => { result = r.Result; done.Set(); }).Invoke(service);
                Assert.True(done.WaitOne(20000), "the request never completed");

                Assert.Equal(ResponseStatusCode.Success, result.Status);
                var arca = result.Response.Single();
                Assert.Equal(new TimeSpan(9, 30, 0), arca.OpenTime.TimeOfDay);
                Assert.Equal(new TimeSpan(16, 0, 0), arca.CloseTime.TimeOfDay);
                Assert.Equal(new TimeSpan(8, 0, 0), arca.MarketOrdersAcceptedFrom.TimeOfDay);
                Assert.Equal("ACCOUNT_NUM=X12345678&SYMBOL=XYZ", server.Calls.Single().Body);
            }
        }
    }
}
