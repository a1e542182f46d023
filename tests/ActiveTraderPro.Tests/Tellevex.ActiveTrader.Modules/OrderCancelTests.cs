using System;
using System.Collections.ObjectModel;
using System.Linq;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Modules.Trading;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Orders
{
    /// <summary>
    /// The orders of an account loaded into OrderService's cache, then both cancelled, as the
    /// Orders tool's cancel does; it reports each order's cancel result.
    /// </summary>
    public class OrderCancelRunner : UIThreadRunner
    {
        public string[] LoadAndCancel(string baseUrl)
        {
            var setup = new CoreServiceSetup();
            setup.Set("OrderService", "endpoints", "OrderStatusEndpoint,MauiPassthroughEndpoint");
            setup.Set("OrderStatusEndpoint", "url", baseUrl + "orderstatus", "method", "POST",
                "template", "ACCNUM=@ACCNUM@", "responseFilters", "CoreXmlBinding");
            setup.Set("MauiPassthroughEndpoint", "url", baseUrl + "maui", "method", "POST",
                "template", "REQUEST_XML=@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
            var service = new OrderService(setup.Configuration, setup.Log)
            {
                SessionModel = new Lazy<SessionModel>(() => new SessionModel(setup.Configuration))
            };

            var orders = Complete<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(service,
                new OrderRequest { AccountNumber = "X12345678", OrderRequestType = RequestType.OrderStatus }).Response;
            Complete<CancelOrderRequest, ResponseWrapper<bool>>(service,
                new CancelOrderRequest { Orders = orders.ToList(), CancelOperation = Trade.TradeOperationType.SDLD });
            return orders.Select(o => o.OrderNumber + (o.CancelOrderStatus == ResponseStatusCode.F ? " failed: " : " ok: ") + o.StatusMessage).ToArray();
        }
    }

    public class OrderCancelTests
    {
        private const string OrdersReply =
            "<orderStatusResponse xmlns:o='http://xmlns.tellevex.com/ralrivik/at/orderstatus/2009/11'>" +
            "<o:order><o:orderAccountNumber>X12345678</o:orderAccountNumber><o:orderNumber>1001</o:orderNumber>" +
            "<o:orderEntryDate>2024-03-01</o:orderEntryDate><o:displayOrderEntryTime>2024-03-01 10:15:00</o:displayOrderEntryTime>" +
            "<o:displayPercentageTrailingValue/></o:order>" +
            "<o:order><o:orderAccountNumber>X12345678</o:orderAccountNumber><o:orderNumber>1002</o:orderNumber>" +
            "<o:orderEntryDate>2024-03-01</o:orderEntryDate><o:displayOrderEntryTime>2024-03-01 10:16:00</o:displayOrderEntryTime>" +
            "<o:displayPercentageTrailingValue/></o:order></orderStatusResponse>";

        private const string CancelReply =
            "<PSLORDX_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE>" +
            "<CANCEL_DATA><ORDER_NUM>1001</ORDER_NUM><ACCT_NUM>X12345678</ACCT_NUM><RESPONSE_IND>P</RESPONSE_IND></CANCEL_DATA>" +
            "<CANCEL_DATA><ORDER_NUM>1002</ORDER_NUM><ACCT_NUM>X12345678</ACCT_NUM><RESPONSE_IND>P</RESPONSE_IND>" +
            "<TRANS_STATUS><TRANS_ERROR_SEVERITY>E</TRANS_ERROR_SEVERITY><TRANS_ERROR_TEXT>ORDER ALREADY FILLED</TRANS_ERROR_TEXT></TRANS_STATUS>" +
            "</CANCEL_DATA></PSLORDX_RESPONSE>";

        /// <summary>
        /// The per-order result lands on the cached order, which the cancel window's failure list
        /// takes by its F status and shows with its message.
        /// </summary>
        [Fact]
        public void ACancelReplyRejectingOneOfTwoOrdersFailsThatOrderWithItsMessage()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = call.Path.EndsWith("orderstatus") ? OrdersReply : CancelReply }))
            {
                string[] results = UIThreadRunner.Create<OrderCancelRunner>().LoadAndCancel(server.BaseUrl);

                Assert.Equal(new[] { "1001 ok: ", "1002 failed: ORDER ALREADY FILLED" }, results);
            }
        }
    }
}
