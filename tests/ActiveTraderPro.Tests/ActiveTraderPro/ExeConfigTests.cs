using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Filters;
using Xunit;

namespace ActiveTraderPro.Tests.Start
{
    /// <summary>
    /// The services as ActiveTraderPro.exe.config sets them up, with the back end's address
    /// pointed at a server on 127.0.0.1.
    /// </summary>
    [Collection("Kali class factory")]
    public class ExeConfigTests
    {
        /// <summary>Every appSettings section of the exe config, its addresses on the server.</summary>
        private static CoreServiceSetup ExeConfig(LocalServer server, params Type[] parts)
        {
            var setup = new CoreServiceSetup(parts.Concat(new[] { typeof(CookieFilter) }).ToArray());
            string file = Path.Combine(Path.GetDirectoryName(typeof(ExeConfigTests).Assembly.Location), "ActiveTraderPro.exe.config");
            var settings = XDocument.Load(file).Root.Element("appSettings").Elements("add")
                .Select(e => new { Key = (string)e.Attribute("key"), Value = ((string)e.Attribute("value")).Replace("http://127.0.0.1:8080/", server.BaseUrl) })
                .Where(s => s.Key.Contains("."));
            foreach (var section in settings.GroupBy(s => s.Key.Substring(0, s.Key.IndexOf('.'))))
                setup.Set(section.Key, section.SelectMany(s => new[] { s.Key.Substring(section.Key.Length + 1), s.Value }).ToArray());
            return setup;
        }

        [Fact]
        public void TheOrderStatusRequestCarriesTheAccount()
        {
            using (var server = new LocalServer(call => new LocalServer.Answer { Body = "<ORDERS/>" }))
            {
                var service = new OrderService(ExeConfig(server).Configuration, new LinesLog());

                new Request<OrderRequest, ResponseWrapper<System.Collections.ObjectModel.ReadOnlyObservableCollection<OrderStatus>>>(
                    new OrderRequest { AccountNumber = "X12345678", IsForceUpdate = true, OrderRequestType = RequestType.OrderStatus }).Invoke(service);
                for (int i = 0; i < 200 && server.Calls.Count == 0; i++)
                    Thread.Sleep(50);

                Assert.Equal("/atp/orderstatus", server.Calls.Single().Path);
                Assert.Equal("ACCNUM=X12345678", server.Calls.Single().Body);
            }
        }
    }
}
