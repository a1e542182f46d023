/*
 * Sends cancel requests and order status reads through an OrderService that is set up with two
 * endpoints on a local server, and checks both the request XML that goes out and what each reply
 * leaves on the orders. Service builds the configured service, and Cancel sends two orders of one
 * account and hands back the last request body in readable form. The order tests first load orders
 * from the status endpoint, so that the cancel reply is written onto those same objects. The last
 * test compares executions directly and uses no server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
    /// passthrough on 127.0.0.1, and each order's cancel result. (The view model itself cannot
    /// run under Mono: its CancelOrders builds an ATMessageWindow.)
    /// </summary>
    [Collection("Kali class factory")]
    public class OrderCancelTests
    {
        /// <summary>The order service on the order status endpoint and the back office's passthrough.</summary>
        private static OrderService Service(LocalServer server)
        {
            // Each test gets a fresh setup. The service reads its endpoint list from the
            // OrderService section, and each endpoint section supplies its own URL relative to the
            // server's base, so both endpoints reach the one local server.
            var setup = new CoreServiceSetup();
            setup.Set("OrderService", "endpoints", "OrderStatusEndpoint,MauiPassthroughEndpoint");
            // The template puts the account number into a form field. The cancel endpoint below
            // does the same with the request XML, which is why the cancel body has to be
            // URL-decoded before the tests can read it.
            setup.Set("OrderStatusEndpoint", "url", server.BaseUrl + "orderstatus", "method", "POST",
                "template", "ACCNUM=@ACCNUM@", "responseFilters", "CoreXmlBinding");
            setup.Set("MauiPassthroughEndpoint", "url", server.BaseUrl + "maui", "method", "POST",
                "template", "REQUEST_XML=@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
            // The session model is lazy, so it is built from the same configuration only when the
            // service first asks for it.
            return new OrderService(setup.Configuration, setup.Log)
            {
                SessionModel = new Lazy<SessionModel>(() => new SessionModel(setup.Configuration))
            };
        }

        /// <summary>
        /// The skipPreview argument goes into IsSOP, and the operation goes into CancelOperation.
        /// Both orders share one account, so the request should show a record count of 2 and
        /// subscripts [0] and [1].
        /// </summary>
        private static string Cancel(LocalServer server, Trade.TradeOperationType operation, bool skipPreview)
        {
            var service = Service(server);
            var orders = new List<OrderStatus>
            {
                new OrderStatus { AccountNumber = "X12345678", OrderNumber = "1001" },
                new OrderStatus { AccountNumber = "X12345678", OrderNumber = "1002" }
            };
            // The assertion covers the result the service reports as well as the body, so a cancel
            // that fails still fails this helper.
            Assert.True(CoreServiceSetup.Complete<CancelOrderRequest, ResponseWrapper<bool>>(service,
                new CancelOrderRequest { Orders = orders, CancelOperation = operation, IsSOP = skipPreview }).Response);
            // The plus signs are turned into spaces before unescaping because form encoding writes
            // spaces as '+', and Uri.UnescapeDataString leaves them alone. If the order were
            // reversed, an escaped "%2B" would first become '+' and then be wrongly turned into a
            // space.
            return Uri.UnescapeDataString(server.Calls.Last().Body.Replace('+', ' '));
        }

        /// <summary>
        /// The view model previews a cancel as SDLD with the skip preferences, and confirms the
        /// previewed orders as WPRV.
        /// </summary>
        [Fact]
        public void ACancelsPreviewAndConfirmCarryTheRequestIndicatorsTheServerExpects()
        {
            // One reply with a status of 1 answers both the preview and the confirm, so the two
            // bodies differ only by what the request sends.
            const string reply = "<PSLORDX_RESPONSE><PSL_RESPONSE><PSL_STATUS>1</PSL_STATUS></PSL_RESPONSE></PSLORDX_RESPONSE>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            {
                string preview = Cancel(server, Trade.TradeOperationType.SDLD, true);
                Assert.Contains("<REQUEST_IND>1</REQUEST_IND>", preview);
                Assert.Contains("<REC_COUNT>2</REC_COUNT>", preview);
                // Order 1002 is the second entry in the list and goes out under subscript [1], so
                // the subscripts follow list order starting at zero.
                Assert.Contains("<ORDER_NUM SUBSCR='[1]'>1002</ORDER_NUM>", preview);
                Assert.Contains("<ACCT_NUM SUBSCR='[1]'>X12345678</ACCT_NUM>", preview);

                // A second Cancel makes a fresh service on the same server. Calls.Last() therefore
                // reads this confirm's body and not the preview's.
                Assert.Contains("<REQUEST_IND>P</REQUEST_IND>", Cancel(server, Trade.TradeOperationType.WPRV, false));
            }
        }

        /// <summary>
        /// Both orders carry an empty trailing-percent element. The later test leaves that element
        /// out to show that the order is read in either form.
        /// </summary>
        private const string OrdersReply =
            "<orderStatusResponse xmlns:o='http://xmlns.tellevex.com/ralrivik/at/orderstatus/2009/11'>" +
            "<o:order><o:orderAccountNumber>X12345678</o:orderAccountNumber><o:orderNumber>1001</o:orderNumber>" +
            "<o:orderEntryDate>2024-03-01</o:orderEntryDate><o:displayOrderEntryTime>2024-03-01 10:15:00</o:displayOrderEntryTime>" +
            "<o:displayPercentageTrailingValue/></o:order>" +
            "<o:order><o:orderAccountNumber>X12345678</o:orderAccountNumber><o:orderNumber>1002</o:orderNumber>" +
            "<o:orderEntryDate>2024-03-01</o:orderEntryDate><o:displayOrderEntryTime>2024-03-01 10:16:00</o:displayOrderEntryTime>" +
            "<o:displayPercentageTrailingValue/></o:order></orderStatusResponse>";

        /// <summary>
        /// Both records carry the same RESPONSE_IND. Only 1002 has a TRANS_STATUS with severity E
        /// and a text, so that block alone must mark an order as failed.
        /// </summary>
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
            // Requests are routed by path: the order status endpoint gets the order list, and
            // anything else, which means the cancel passthrough, gets the cancel reply.
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = call.Path.EndsWith("orderstatus") ? OrdersReply : CancelReply }))
            using (new ImmediateUIThread())
            {
                var service = Service(server);

                // The loaded collection holds the service's OrderStatus objects. ToList copies the
                // references, not the orders, so whatever the cancel writes shows up on the same
                // items read below.
                var orders = CoreServiceSetup.Complete<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(service,
                    new OrderRequest { AccountNumber = "X12345678", OrderRequestType = RequestType.OrderStatus }).Response;
                CoreServiceSetup.Complete<CancelOrderRequest, ResponseWrapper<bool>>(service,
                    new CancelOrderRequest { Orders = orders.ToList(), CancelOperation = Trade.TradeOperationType.SDLD });

                // The worked result is that 1001 has no TRANS_STATUS, stays unfailed and has an
                // empty message, while 1002 gets status F and the text "ORDER ALREADY FILLED".
                Assert.Equal(new[] { "1001 ok: ", "1002 failed: ORDER ALREADY FILLED" },
                    orders.Select(o => o.OrderNumber + (o.CancelOrderStatus == ResponseStatusCode.F ? " failed: " : " ok: ") + o.StatusMessage).ToArray());
            }
        }

        /// <summary>
        /// A plain limit order carries no trailing percent element; it is still delivered.
        /// </summary>
        [Fact]
        public void AnOrderWithoutTrailingValuesIsDelivered()
        {
            // This is the same shape of order as OrdersReply, but without the
            // displayPercentageTrailingValue element at all.
            const string reply =
                "<orderStatusResponse xmlns:o='http://xmlns.tellevex.com/ralrivik/at/orderstatus/2009/11'>" +
                "<o:order><o:orderAccountNumber>X12345678</o:orderAccountNumber><o:orderNumber>1001</o:orderNumber>" +
                "<o:orderEntryDate>2024-03-01</o:orderEntryDate><o:displayOrderEntryTime>2024-03-01 10:15:00</o:displayOrderEntryTime>" +
                "</o:order></orderStatusResponse>";
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = reply }))
            using (new ImmediateUIThread())
            {
                var service = Service(server);

                var orders = CoreServiceSetup.Complete<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(service,
                    new OrderRequest { AccountNumber = "X12345678", OrderRequestType = RequestType.OrderStatus }).Response;

                // Assert.Single fails if the order was dropped or read twice.
                Assert.Equal("1001", Assert.Single(orders).OrderNumber);
            }
        }

        /// <summary>
        /// Two executions of a same-currency order leave the currency fields unset; comparing them
        /// gives a result rather than throwing.
        /// </summary>
        [Fact]
        public void ExecutionsWithoutCurrencyFieldsCompareByTheirValues()
        {
            var first = new OrderExecution { Symbol = "ABC", Price = 10.5, Quantity = 100 };

            // Neither execution sets its currency fields. The comparison must handle the unset
            // values and match on symbol, price and quantity.
            Assert.True(OrderExecution.Compare(first, new OrderExecution { Symbol = "ABC", Price = 10.5, Quantity = 100 }));
            // Setting a currency on only one side is enough to make two executions that are
            // otherwise equal differ.
            Assert.False(OrderExecution.Compare(first, new OrderExecution { Symbol = "ABC", Price = 10.5, Quantity = 100, PriceCurrencyCode = "USD" }));
        }
    }
}
