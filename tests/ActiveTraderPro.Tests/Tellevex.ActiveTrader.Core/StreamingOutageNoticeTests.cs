using System;
using System.Collections.Generic;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Core
{
    /// <summary>
    /// The system alerts the alert service raises as a streaming adapter's connection state
    /// reaches it: the adapters publish Connected and Disconnected, which the service reads as
    /// Live and Dead.
    /// </summary>
    [Collection("Kali class factory")]
    public class StreamingOutageNoticeTests
    {
        /// <summary>
        /// A first Connected says nothing; Disconnected says the feed is unavailable, once however
        /// often it repeats; the Connected after it says the feed is available again.
        /// </summary>
        [Fact]
        public void ADisconnectedThenConnectedFeedRaisesUnavailableThenAvailable()
        {
            var raised = new List<string>();
            using (var http = new LocalServer(call => new LocalServer.Answer { Body = "<RESPONSE><RESULT ERROR_CODE='0'/></RESPONSE>" }))
            using (new ImmediateUIThread())
            using (MessagingService<SystemAlertSubject>.Instance.Subscribe(subject => { lock (raised) raised.Add(((Alert)subject.State).DisplayData); }))
            {
                var setup = new CoreServiceSetup();
                setup.Set("AlertService", "endpoints", "GetEdbPassthroEndpoint");
                setup.Set("GetEdbPassthroEndpoint", "url", http.BaseUrl + "edb", "method", "POST",
                    "template", "ACCOUNTS=@ACCOUNTS@&GUIDVAL=@GUIDVAL@&XML=@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
                var service = new AlertService(setup.Configuration, setup.Log)
                {
                    StreamingAdapter = new Lazy<ITibcoStreamer>(() => null),
                    AccountService = new Lazy<IAccountService>(InertProxy<IAccountService>.Create),
                    GlobalPreferences = new Lazy<IGlobalPreferences>(InertProxy<IGlobalPreferences>.Create),
                    SessionModelData = new SessionModel(setup.Configuration)
                };
                service.Initialize(null);
                try
                {
                    foreach (var state in new[] { ConnectionState.Connected, ConnectionState.Disconnected, ConnectionState.Disconnected, ConnectionState.Connected })
                    {
                        MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(new ConnectionStateSubject { Source = ConnectionSource.Alerts, State = state });
                    }
                }
                finally
                {
                    service.FinalizeService();
                }
            }

            Assert.Equal(new[] { "Streaming Alerts are unavailable", "Streaming Alerts are available" }, raised);
        }
    }
}
