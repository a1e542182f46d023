using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Orders
{
    /// <summary>
    /// The cancel requests of CancelOrderViewModel through OrderService to the back office's
    /// passthrough on 127.0.0.1, and the Orders tool's composition. (The view model itself cannot
    /// run under Mono: its CancelOrders builds an ATMessageWindow, and the service hands each
    /// order's result over through UISync.)
    /// </summary>
    [Collection("Kali class factory")]
    public class OrdersIssue32Tests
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

        /// <summary>
        /// Mono cannot load the WPF view, so the Modules assembly's metadata is read: some class exports
        /// the tool's contract as a UserControl, and a class that is not abstract exports the view
        /// model its XAML takes from OrderStatusViewModelLocator.
        /// </summary>
        [Fact]
        public void TheOrdersToolsContractIsAViewWhoseViewModelIsExported()
        {
            string contract = new OrderStatusControlProperties().ContractName;
            Type viewModelType = typeof(OrderStatusViewModelLocator).GetProperty("ViewModel").PropertyType;
            var exports = new List<Tuple<string[], bool>>();
            using (var pe = new PEReader(File.OpenRead(typeof(OrderStatusViewModelLocator).Assembly.Location)))
            {
                MetadataReader md = pe.GetMetadataReader();
                foreach (TypeDefinitionHandle typeHandle in md.TypeDefinitions)
                {
                    TypeDefinition type = md.GetTypeDefinition(typeHandle);
                    bool isAbstract = (type.Attributes & System.Reflection.TypeAttributes.Abstract) != 0;
                    foreach (CustomAttribute attribute in type.GetCustomAttributes().Select(md.GetCustomAttribute))
                    {
                        if (attribute.Constructor.Kind != HandleKind.MemberReference)
                            continue;
                        var parent = md.GetMemberReference((MemberReferenceHandle)attribute.Constructor).Parent;
                        if (parent.Kind != HandleKind.TypeReference || md.GetString(md.GetTypeReference((TypeReferenceHandle)parent).Name) != "ExportAttribute")
                            continue;
                        BlobReader blob = md.GetBlobReader(attribute.Value);
                        blob.ReadUInt16();
                        var arguments = new List<string>();
                        while (blob.RemainingBytes > 2)
                            arguments.Add(blob.ReadSerializedString());
                        exports.Add(Tuple.Create(arguments.ToArray(), isAbstract));
                    }
                }
            }

            Assert.Contains(exports, e => e.Item1.Length == 2 && e.Item1[0] == contract && e.Item1[1].StartsWith("System.Windows.Controls.UserControl,"));
            Assert.Contains(exports, e => !e.Item2 && e.Item1.Length == 1 && e.Item1[0] == viewModelType.FullName);
        }
    }
}
