/*
 * Runs the alert adapter end to end against a local HTTP server and a FakeEmsServer. WithFeed
 * answers the adapter's three sign-up calls, and its login reply points the adapter at the EMS
 * server. It then waits until the adapter has subscribed to the queue and registered the account.
 * Only then does it run a test body, which pushes alert messages and watches the log for parsed
 * alerts. StartAdapter adds the adapter's imports to the container before fetching the adapter,
 * then waits for it to connect. Two further tests call AlertParser directly to check number
 * parsing under a comma culture and the emergency alert reply.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using ActiveTraderPro.Tests.Ems;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using TIBCO.EMS;
using Xunit;

namespace ActiveTraderPro.Tests.Core
{
    /// <summary>
    /// The real-time alert feed: the adapter signs up over HTTP, connects to the EMS server the
    /// login reply names (a local one) and hands each text message through the queue and the
    /// parser to the alert collection.
    /// </summary>
    [Collection("Kali class factory")]
    public class AlertFeedTests
    {
        /// <summary>The alert preferences the adapter keeps the per-computer EMS ids in.</summary>
        private class Preferences : IAlertPreferences
        {
            /// <summary>
            /// Starts as an empty dictionary rather than null; the other members keep their
            /// defaults.
            /// </summary>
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

        /// <summary>
        /// A message template: {0} is the order number and {1} the message id, so Format(Ornxp,
        /// "O100", "ID1") yields order O100 in message ID1.
        /// </summary>
        private const string Ornxp =
            "<ALERT><MSG_HDR><MSG_ID>{1}</MSG_ID><MSG_TYPE>ORNXP</MSG_TYPE>" +
            "<ALERT_PUBLISHER_TMST>2025-07-03-10.15.00.000001</ALERT_PUBLISHER_TMST><SYSTEM_FLAG>3</SYSTEM_FLAG></MSG_HDR>" +
            "<DISPLAY_DETAIL><DISPLAY_SYMBOL>aapl</DISPLAY_SYMBOL><DISPLAY_TYPE_DESC>Order nearing expiration</DISPLAY_TYPE_DESC>" +
            "<DISPLAY_DATA>Your GTC order expires soon.</DISPLAY_DATA></DISPLAY_DETAIL>" +
            "<MSG_DETAIL><ACCOUNT_NUM>X10000001</ACCOUNT_NUM><ORDER_NUM>{0}</ORDER_NUM><ORDER_STATUS>4</ORDER_STATUS></MSG_DETAIL></ALERT>";

        private static ITibcoStreamer StartAdapter(CoreServiceSetup setup, FakeEmsServer ems, LocalServer http,
            ObservableCollection<Alert> alerts, SessionModel session)
        {
            // The endpoints setting lists the three HTTP endpoints the adapter calls, each
            // configured in the loop below.
            setup.Set("AlertEMSAdapter", "endpoints", "UserAgreementEndpoint,AlertAccountsEndpoint,EMSLoginEndpoint", "targetEndpoint", "127.0.0.1");
            // Each endpoint URL is the server base plus its lowercased name, which is how the
            // responder in WithFeed tells the login call from the others. The template carries
            // @ACCOUNTS@ and @GUIDVAL@ placeholders.
            foreach (var name in new[] { "UserAgreementEndpoint", "AlertAccountsEndpoint", "EMSLoginEndpoint" })
                setup.Set(name, "url", http.BaseUrl + name.ToLowerInvariant(), "method", "POST",
                    "template", "ACCOUNTS=@ACCOUNTS@&GUIDVAL=@GUIDVAL@", "responseFilters", "CoreXmlBinding");
            // Session, preferences and log are added to the container before GetExportedValue
            // creates the adapter, so they are there when it is built.
            setup.Container.ComposeExportedValue(session);
            setup.Container.ComposeExportedValue<IAlertPreferences>(new Preferences());
            LogServiceTests.ConfigureNLog();
            var log = new LogService();
            setup.Container.ComposeExportedValue<IConfigLog>(log);

            var adapter = setup.Container.GetExportedValue<ITibcoStreamer>();
            var accounts = new ReadOnlyObservableCollection<Account>(new ObservableCollection<Account> { new Account { Number = "X10000001" } });
            // Initialize returns before the connection is up, so the loop polls IsConnected for up
            // to 1200 × 50 ms, about a minute.
            adapter.Initialize(alerts, accounts);
            for (int i = 0; i < 1200 && !adapter.IsConnected(); i++)
                Thread.Sleep(50);
            Assert.True(adapter.IsConnected(), "the adapter never connected");
            return adapter;
        }

        private static TextMessage AlertMessage(string text, DateTime? originalTime)
        {
            var message = new TextMessage(null, text);
            message.SetIntProperty("JMS_FENS_DIS_FLAG", 3);
            // The original timestamp is written in the yyyy-MM-dd-HH.mm.ss.ffffff layout when
            // given and left out otherwise; the tests use it to place an alert before or after the
            // start of the day.
            if (originalTime.HasValue)
                message.SetStringProperty("JMS_FENS_ORIGINAL_TMSP", originalTime.Value.ToString("yyyy-MM-dd-HH.mm.ss.ffffff"));
            message.Timestamp = 1368523815123L;
            return message;
        }

        private static void WithFeed(Action<FakeEmsServer, LinesLog, DateTime> test)
        {
            // The HTTP responder gives the login endpoint a subscription reply with the EMS
            // server's URL, user, password and queue, and gives the other two a plain success
            // result.
            using (var ems = new FakeEmsServer())
            using (var http = new LocalServer(call => new LocalServer.Answer
            {
                Body = call.Path.EndsWith("emsloginendpoint")
                    ? "<RTM_ACTIVATE_SUBSCRIPTION_RESPONSE><RTM_ACTIVATION_STATUS>A</RTM_ACTIVATION_STATUS><RTM_USERID>user1</RTM_USERID>" +
                      "<RTM_PASSWORD>secret</RTM_PASSWORD><RTM_SERVER_URL>" + ems.Url + "</RTM_SERVER_URL>" +
                      "<RTM_DESTINATION>Q.ALERT.TEST</RTM_DESTINATION></RTM_ACTIVATE_SUBSCRIPTION_RESPONSE>"
                    : "<RESPONSE><RESULT ERROR_CODE='0'/></RESPONSE>"
            }))
            {
                // The adapter type is loaded by name from its assembly.
                var setup = new CoreServiceSetup(Type.GetType("Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices.AlertEMSAdapter, Tellevex.ActiveTrader.Core"));
                var start = DateTime.Now;
                // ConfigTime is set to start, and start is also passed to the test so alert times
                // can be placed relative to it.
                var session = new SessionModel(setup.Configuration) { ConfigTime = start };
                var alerts = new ObservableCollection<Alert>();
                var adapter = StartAdapter(setup, ems, http, alerts, session);
                try
                {
                    // A consumer on Q.ALERT.TEST shows the adapter used the queue named in the
                    // login reply.
                    Assert.Equal("Q.ALERT.TEST", ems.WaitFor(21).GetStringProperty("dest"));
                    // The adapter sends its three requests at once; the accounts call may come last,
                    // and late when the whole suite keeps the thread pool busy.
                    Func<bool> accountsSent = () => { lock (http.Calls) return http.Calls.Any(c => c.Path.EndsWith("alertaccountsendpoint") && c.Body.Contains("ACCOUNTS=X10000001")); };
                    // Polls for up to a minute; http.Calls is locked because the server records
                    // calls from its own threads.
                    for (int i = 0; i < 1200 && !accountsSent(); i++)
                        Thread.Sleep(50);
                    Assert.True(accountsSent(), "the alert accounts were not registered");
                    test(ems, setup.Log, start);
                }
                finally
                {
                    // Stops the adapter even after a failed assertion, and before the using blocks
                    // shut down the HTTP and EMS servers.
                    adapter.FinalizeService();
                }
            }
        }

        /// <summary>
        /// The queue logs each alert the parser made of a message ("FENS alert: id"); putting it
        /// into the alert collection goes through the UI thread (UISync), which Mono's WindowsBase
        /// cannot provide, so the parsed alert is seen in the log.
        /// </summary>
        private static void WaitForParsedAlert(LinesLog log, string messageId)
        {
            // Polls for up to 200 × 50 ms, about ten seconds.
            for (int i = 0; i < 200 && !log.Has("FENS alert: " + messageId); i++)
                Thread.Sleep(50);
            Assert.True(log.Has("FENS alert: " + messageId), "the alert was not parsed");
        }

        [Fact]
        public void AnOrderNearingExpirationMessageBecomesOneParsedAlert()
        {
            WithFeed((ems, log, start) =>
            {
                // Order O100 in message ID1, stamped a minute after start and pushed with sequence
                // id 9.
                ems.Push(AlertMessage(string.Format(Ornxp, "O100", "ID1"), start.AddMinutes(1)), 9);

                WaitForParsedAlert(log, "ID1");
            });
        }

        [Fact]
        public void AnAlertFromBeforeTheStartOfTheDayIsDropped()
        {
            WithFeed((ems, log, start) =>
            {
                // ID2 is stamped the day before the start date and pushed first; ID3 follows with
                // sequence id 10.
                ems.Push(AlertMessage(string.Format(Ornxp, "OLD", "ID2"), start.Date.AddDays(-1)), 9);
                ems.Push(AlertMessage(string.Format(Ornxp, "NEW", "ID3"), start.AddMinutes(1)), 10);

                WaitForParsedAlert(log, "ID3");
                // Once ID3 has been parsed, ID2, which was written to the stream before it, must
                // not appear in the log.
                Assert.False(log.Has("FENS alert: ID2"));
            });
        }

        [Fact]
        public void DotAmountsAreReadAlikeUnderACommaCulture()
        {
            const string execution =
                "<ALERT><MSG_HDR><MSG_ID>ID4</MSG_ID><MSG_TYPE>MFCEX</MSG_TYPE>" +
                "<ALERT_PUBLISHER_TMST>2025-07-03-10.15.00.000001</ALERT_PUBLISHER_TMST><SYSTEM_FLAG>3</SYSTEM_FLAG></MSG_HDR>" +
                "<DISPLAY_DETAIL><DISPLAY_SYMBOL>aapl</DISPLAY_SYMBOL><DISPLAY_TYPE_DESC>EXECUTION</DISPLAY_TYPE_DESC><DISPLAY_DATA>Order executed.</DISPLAY_DATA></DISPLAY_DETAIL>" +
                "<MSG_DETAIL><ACCOUNT_NUM>X10000001</ACCOUNT_NUM><ORDER_NUM>O200</ORDER_NUM><ORIGINAL_QTY>10.5</ORIGINAL_QTY>" +
                "<EXECUTED_QTY>4.25</EXECUTED_QTY><AVG_PRICE>12.5</AVG_PRICE><ORDER_STATUS>4</ORDER_STATUS>" +
                "<EXEC_DATE>20250703</EXEC_DATE><EXEC_TIME>1015</EXEC_TIME></MSG_DETAIL></ALERT>";
            const string balance =
                "<ALERT><MSG_HDR><MSG_ID>ID5</MSG_ID><MSG_TYPE>OOBAL</MSG_TYPE>" +
                "<ALERT_PUBLISHER_TMST>2025-07-03-10.15.00.000001</ALERT_PUBLISHER_TMST><SYSTEM_FLAG>2</SYSTEM_FLAG></MSG_HDR>" +
                "<MSG_DETAIL><ACCOUNT_NUM>X10000001</ACCOUNT_NUM><CASH_BUYING_POWER>1234.56</CASH_BUYING_POWER>" +
                "<UPDT_TIMESTMP>2025-07-03-10.15.00.000001</UPDT_TIMESTMP></MSG_DETAIL></ALERT>";
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so amounts like 10.5 would be misread
            // if parsed with the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The parser is called directly, with null for the two middle arguments, a fresh
                // log and no feed running.
                var trade = AlertParser.ParseAlert(XmlReader.Create(new StringReader(execution)), null, null, new LinesLog());
                var cash = AlertParser.ParseAlert(XmlReader.Create(new StringReader(balance)), null, null, new LinesLog());

                Assert.Equal(10.5m, trade.OrderAlertData.OriginalQuantity);
                Assert.Equal(4.25m, trade.OrderAlertData.ExecutedQuantity);
                Assert.Equal(12.5m, trade.OrderAlertData.AveragePrice);
                Assert.Equal(1234.56m, cash.BalancesAlertData.CashBuyingPower);
            }
            finally
            {
                // Restores the thread's culture so later tests on this thread are not affected.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnEmergencyAlertReplyWithOnlyAnOkTextGivesItsMessages()
        {
            var reply = XDocument.Parse(
                "<ATP_GET_EMERGENCY_ALERTS_RESPONSE><STATUS><ERROR_TEXT>OK</ERROR_TEXT></STATUS><MESSAGES>" +
                "<MESSAGE><INSERT_TMST>2016-Sep-19 14:44:57.672546</INSERT_TMST><TYPE_CD>SYSTEM</TYPE_CD>" +
                "<MESSAGE_TXT>Markets close early today.</MESSAGE_TXT></MESSAGE></MESSAGES></ATP_GET_EMERGENCY_ALERTS_RESPONSE>");
            var alerts = new List<Alert>();
            DateTime? asOf;

            // ParseEDBAlert returns true for a reply whose status holds only the OK text and turns
            // the single MESSAGE into one alert whose DisplayData is its MESSAGE_TXT.
            Assert.True(AlertParser.ParseEDBAlert(reply, alerts, out asOf));
            Assert.Equal("Markets close early today.", Assert.Single(alerts).DisplayData);
        }
    }
}
