using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using ActiveTraderPro.Tests.Core;
using ActiveTraderPro.Tests.Ems;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Quotes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Modules.Alerts
{
    /// <summary>
    /// The alert service as the start runs it: Initialize asks for the accounts and hands them to
    /// the EMS adapter, which signs up over HTTP and connects to a local EMS server.
    /// </summary>
    [Collection("Kali class factory")]
    public class AlertServiceConnectionTests
    {
        /// <summary>
        /// Settable alert preferences in which only EMSUserIdList starts non-null, as an empty
        /// dictionary; every other setting stays null or false.
        /// </summary>
        private class Preferences : IAlertPreferences
        {
            public Dictionary<string, string> EMSUserIdList { get; set; } = new Dictionary<string, string>();
            public bool IsTradeSortBySymbolSelected { get; set; }
            public bool IsPriceSortBySymbolSelected { get; set; }
            public AlertNotificationPreferenceData PriceAlertSettings { get; set; }
            public AlertNotificationPreferenceData TradeAlertSettings { get; set; }
            public AlertNotificationPreferenceData AccountAlertSettings { get; set; }
            public AlertNotificationPreferenceData NewsAlertSettings { get; set; }
            public AlertNotificationPreferenceData EducationAlertSettings { get; set; }
            public AlertNotificationPreferenceData SystemAlertSettings { get; set; }
            public List<AlertDestinationData> AlertDestinations { get; set; }
        }

        /// <summary>Answers the account list the alert service asks for; the other calls go unanswered.</summary>
        private class Accounts : IAccountService
        {
            /// <summary>
            /// Completes the request synchronously inside Execute, with a success status and a
            /// single account.
            /// </summary>
            public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> request)
            {
                var accounts = new ObservableCollection<Account> { new Account { Number = "X10000001" } };
                request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<Account>>(null)
                {
                    Status = ResponseStatusCode.SuccessDataReady,
                    Response = new ReadOnlyObservableCollection<Account>(accounts)
                });
            }

            /// <summary>
            /// These overloads never complete their requests, so the alert service must get through
            /// Initialize without needing them.
            /// </summary>
            public void Execute(Request<AccountFilterRequest, ResponseWrapper<ICollectionView>> request) { }
            public void Execute(Request<string, ResponseWrapper<Account>> request) { }
            public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>> request) { }
        }

        /// <summary>
        /// Runs test against an alert service whose adapter has connected, and finalizes the
        /// service in a finally block even when the test throws.
        /// </summary>
        private static void WithConnectedAlerts(Action<ITibcoStreamer, LinesLog> test)
        {
            // The EMS login path is answered with an active subscription whose server URL is the
            // fake EMS server's, which sends the adapter there to connect; every other path
            // receives a result with error code 0.
            using (var ems = new FakeEmsServer())
            using (new ImmediateUIThread())
            using (var http = new LocalServer(call => new LocalServer.Answer
            {
                Body = call.Path.EndsWith("emsloginendpoint")
                    ? "<RTM_ACTIVATE_SUBSCRIPTION_RESPONSE><RTM_ACTIVATION_STATUS>A</RTM_ACTIVATION_STATUS><RTM_USERID>user1</RTM_USERID>" +
                      "<RTM_PASSWORD>secret</RTM_PASSWORD><RTM_SERVER_URL>" + ems.Url + "</RTM_SERVER_URL>" +
                      "<RTM_DESTINATION>Q.ALERT.TEST</RTM_DESTINATION></RTM_ACTIVATE_SUBSCRIPTION_RESPONSE>"
                    : "<RESPONSE><RESULT ERROR_CODE='0'/></RESPONSE>"
            }))
            {
                // Type.GetType with an assembly-qualified name returns null rather than throwing
                // when the type cannot be found.
                var setup = new CoreServiceSetup(Type.GetType("Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices.AlertEMSAdapter, Tellevex.ActiveTrader.Core"));
                // The adapter's endpoint list must match the section names configured in the loop
                // below.
                setup.Set("AlertEMSAdapter", "endpoints", "UserAgreementEndpoint,AlertAccountsEndpoint,EMSLoginEndpoint", "targetEndpoint", "127.0.0.1");
                setup.Set("AlertService", "endpoints", "GetEdbPassthroEndpoint");
                // Each endpoint's URL is its lower-cased name under the base URL, so
                // EMSLoginEndpoint is served at the path ending in emsloginendpoint that the
                // answer above recognises.
                foreach (var name in new[] { "UserAgreementEndpoint", "AlertAccountsEndpoint", "EMSLoginEndpoint", "GetEdbPassthroEndpoint" })
                    setup.Set(name, "url", http.BaseUrl + name.ToLowerInvariant(), "method", "POST",
                        "template", "ACCOUNTS=@ACCOUNTS@&GUIDVAL=@GUIDVAL@&XML=@REQUEST_XML@", "responseFilters", "CoreXmlBinding");
                var session = new SessionModel(setup.Configuration) { ConfigTime = DateTime.Now };
                // Exporting the session, the preferences and the config log lets the adapter taken
                // from the container be composed with these instances.
                setup.Container.ComposeExportedValue(session);
                setup.Container.ComposeExportedValue<IAlertPreferences>(new Preferences());
                LogServiceTests.ConfigureNLog();
                setup.Container.ComposeExportedValue<IConfigLog>(new LogService());

                // The test polls this same adapter instance, and the service receives it through
                // StreamingAdapter.
                var adapter = setup.Container.GetExportedValue<ITibcoStreamer>();
                var service = new AlertService(setup.Configuration, setup.Log)
                {
                    StreamingAdapter = new Lazy<ITibcoStreamer>(() => adapter),
                    AccountService = new Lazy<IAccountService>(() => new Accounts()),
                    GlobalPreferences = new Lazy<IGlobalPreferences>(InertProxy<IGlobalPreferences>.Create),
                    SessionModelData = session
                };
                try
                {
                    service.Initialize(null);
                    // Connecting completes in the background, so the loop polls every 50 ms for up
                    // to 200 tries, about 10 seconds.
                    for (int i = 0; i < 200 && !adapter.IsConnected(); i++)
                        Thread.Sleep(50);
                    // On failure the message lists every error logged so far, showing where the
                    // sign-up or connection stopped.
                    Assert.True(adapter.IsConnected(), "the adapter never connected: " + string.Join("; ", setup.Log.Errors));
                    test(adapter, setup.Log);
                }
                finally
                {
                    // Finalizing runs before the servers are disposed, and it also runs when the
                    // assertion or the test throws.
                    service.FinalizeService();
                }
            }
        }

        [Fact]
        public void AReconnectedLoginReconnectsTheAlertFeed()
        {
            WithConnectedAlerts((adapter, log) =>
            {
                // Publishes the reconnect-ready application state through the shared messaging
                // singleton, which reaches the observers of the running service.
                MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.DratefenServiceReconnectReady);

                // The reconnect is observed only through the log, which must contain
                // "Reconnecting".
                Assert.True(log.Has("Reconnecting"));
            });
        }
    }
}
