/*
 * Checks that an order-status request, sent by the order service in a domain configured from the
 * program's exe config, reaches a local test server with the account in its body. Runner copies
 * that config to a uniquely named temporary file, rewriting the loopback base address to the
 * server's, and opens a domain on it. Inside that domain, ExeConfigRunner composes the container
 * that the service draws its filters and session from, and then invokes the request.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Filters;
using Xunit;

namespace ActiveTraderPro.Tests.Start
{
    /// <summary>
    /// Runs a service in a domain whose configuration file is ActiveTraderPro.exe.config, its
    /// back end pointed at the test's server.
    /// </summary>
    public class ExeConfigRunner : MarshalByRefObject
    {
        public void RequestOrderStatus(string account)
        {
            // This container becomes ClassFactory.Container before the service is made, so the
            // service and its filters resolve from it; the second argument turns thread safety on.
            var container = new CompositionContainer(new TypeCatalog(typeof(SimpleTemplateEngine), typeof(XMLBindingFilter), typeof(CookieFilter),
                typeof(UpdateActivityFilter), typeof(SessionModel), typeof(SimpleConfiguration)), true);
            container.ComposeExportedValue<ILog>(new LinesLog());
            ClassFactory.Container = container;
            var service = new OrderService(new SimpleConfiguration(), new LinesLog());
            new Request<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(
                new OrderRequest { AccountNumber = account, IsForceUpdate = true, OrderRequestType = RequestType.OrderStatus }).Invoke(service);
        }
    }

    public class ExeConfigTests
    {
        private static ExeConfigRunner Runner(LocalServer server)
        {
            string folder = Path.GetDirectoryName(typeof(ExeConfigTests).Assembly.Location);
            string config = Path.Combine(Path.GetTempPath(), "exe-" + Guid.NewGuid().ToString("N") + ".config");
            // Every occurrence of the loopback base address is rewritten, so each endpoint built
            // on it goes to this server; the GUID file name keeps runs apart.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(folder, "ActiveTraderPro.exe.config")).Replace("http://127.0.0.1:8080/", server.BaseUrl));
            return ConfiguredDomain.Create<ExeConfigRunner>(config);
        }

        [Fact]
        public void TheOrderStatusRequestCarriesTheAccount()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = "<ORDERS/>" }))
            {
                Runner(server).RequestOrderStatus("X12345678");
                // Waits at most 200 × 50 ms, 10 s, and stops as soon as one call is recorded;
                // Single below fails if none arrived or more than one did.
                for (int i = 0; i < 200 && server.Calls.Count == 0; i++)
                    Thread.Sleep(50);

                Assert.Equal("/atp/orderstatus", server.Calls.Single().Path);
                Assert.Equal("ACCNUM=X12345678", server.Calls.Single().Body);
            }
        }
    }
}
