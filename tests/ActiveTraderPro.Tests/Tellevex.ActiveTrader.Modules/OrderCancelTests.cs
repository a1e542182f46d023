using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Orders
{
    /// <summary>
    /// The cancel requests of CancelOrderViewModel through OrderService to the back office's
    /// passthrough on 127.0.0.1. (The view model itself cannot
    /// run under Mono: its CancelOrders builds an ATMessageWindow, and the service hands each
    /// order's result over through UISync.)
    /// </summary>
    [Collection("Kali class factory")]
    public class OrderCancelTests
    {
        private static string Cancel(LocalServer server, Trade.TradeOperationType operation, bool skipPreview)
        {
            var setup = new CoreServiceSetup();
            setup.Set("OrderService", "endpoints", "MauiPassthroughEndpoint");
            setup.Set("MauiPassthroughEndpoint", "url", server.BaseUrl + "maui", "method", "POST",
                "template", "REQUEST_XML=@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
            var service = new OrderService(setup.Configuration, setup.Log)
            {
                SessionModel = new Lazy<SessionModel>(() => new SessionModel(setup.Configuration))
            };
            var orders = new List<OrderStatus>
            {
                new OrderStatus { AccountNumber = "X12345678", OrderNumber = "1001" },
                new OrderStatus { AccountNumber = "X12345678", OrderNumber = "1002" }
            };
            var done = new ManualResetEvent(false);
            ResponseWrapper<bool> result = null;
            new Request<CancelOrderRequest, ResponseWrapper<bool>>(
                new CancelOrderRequest { Orders = orders, CancelOperation = operation, IsSOP = skipPreview },
                r => { result = r.Result; done.Set(); }).Invoke(service);
            Assert.True(done.WaitOne(20000), "the cancel request never completed");
            Assert.True(result.Response);
            return Uri.UnescapeDataString(server.Calls.Last().Body.Replace('+', ' '));
        }

        /// <summary>
        /// The view model previews a cancel as SDLD with the skip preferences, and confirms the
        /// previewed orders as WPRV.
        /// </summary>
        [Fact]
        public void ACancelsPreviewAndConfirmCarryTheRequestIndicatorsTheServerExpects()
        {
            const string reply = "<PSLORDX_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE></PSLORDX_RESPONSE>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                string preview = Cancel(server, Trade.TradeOperationType.SDLD, true);
                Assert.Contains("<REQUEST_IND>1</REQUEST_IND>", preview);
                Assert.Contains("<REC_COUNT>2</REC_COUNT>", preview);
                Assert.Contains("<ORDER_NUM SUBSCR='[1]'>1002</ORDER_NUM>", preview);
                Assert.Contains("<ACCT_NUM SUBSCR='[1]'>X12345678</ACCT_NUM>", preview);

                Assert.Contains("<REQUEST_IND>P</REQUEST_IND>", Cancel(server, Trade.TradeOperationType.WPRV, false));
            }
        }
    }
}
