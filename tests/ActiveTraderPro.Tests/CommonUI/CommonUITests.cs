/*
 * Tests session-bound helpers and parsers, each composed from a MEF container that CommonUISetup
 * builds around SessionModel, a recording log and an in-memory configuration, and installs as the
 * class factory's container. Market time tests use the session's ConfigTime as the clock, fill the
 * schedule sections and send the start-sequence-end message that loads the hours. Other tests
 * cover activity stamping by the request filter, encrypted isolated storage, the mapping of reply
 * status elements to success or failure, and the copying of a quote field collection. All classes
 * share one xUnit collection, so they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Xml.Linq;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Filters;
using Xunit;

namespace ActiveTraderPro.Tests.CommonUI
{
    /// <summary>
    /// The session and its configuration as the program composes them: SessionModel shared from
    /// the container that ClassFactory hands out.
    /// </summary>
    internal class CommonUISetup
    {
        /// <summary>
        /// A new log per setup, so Errors holds only what this setup's parts reported.
        /// </summary>
        public readonly RecordingLog Log = new RecordingLog();
        public readonly SimpleConfiguration Configuration = new SimpleConfiguration();
        public readonly CompositionContainer Container;

        public CommonUISetup(params Type[] parts)
        {
            // SessionModel is always in the catalog ahead of the parts under test; true makes the
            // container thread-safe.
            Container = new CompositionContainer(new TypeCatalog(new[] { typeof(SessionModel) }.Concat(parts)), true);
            Container.ComposeExportedValue<ILog>(Log);
            Container.ComposeExportedValue<IConfiguration>(Configuration);
            // Replaces the container any earlier setup installed, so a setup must exist before the
            // code under test reaches the class factory.
            ClassFactory.Container = Container;
        }

        public SessionModel Session
        {
            // The session is shared, so each read returns the same instance, and values set on it
            // reach the composed helpers.
            get { return Container.GetExportedValue<SessionModel>(); }
        }

        /// <summary>
        /// Key and value pairs follow the section name: Set("S", "a", "1", "b", "2") stores {a: 1,
        /// b: 2}. With no pairs the section gets an empty dictionary in place of what it held, and
        /// an odd count throws at the last key.
        /// </summary>
        public void Set(string section, params string[] keyValues)
        {
            var values = new ConfigurationDictionary();
            for (int i = 0; i < keyValues.Length; i += 2)
                values[keyValues[i]] = keyValues[i + 1];
            Configuration.SetDictionary(section, values);
        }
    }

    [Collection("CommonUI")]
    public class MarketTimeHelperTests
    {
        // A Wednesday.
        private static readonly DateTime Day = new DateTime(2024, 3, 13);

        /// <summary>
        /// Each call builds a fresh setup, so schedule, clock and holidays never carry over into
        /// the next call.
        /// </summary>
        private static MarketTimes MarketTimeAt(TimeSpan time, params MarketHolidayInfo[] holidays)
        {
            var setup = new CommonUISetup(typeof(MarketTimeHelper));
            setup.Set("Schedule", "PreOpen", "08:00", "PreClose", "09:30", "MarketOpen", "09:30", "MarketClose", "16:00",
                "PostOpen", "16:00", "PostClose", "20:00");
            // Emptied so that no override a previous test left in this section applies.
            setup.Set("MarketTimeService");
            // The clock the helper reads: the test day plus the given time of day.
            setup.Session.ConfigTime = Day + time;
            setup.Session.HolidayList = holidays.ToList();

            // Disposed on leaving, so this helper no longer reacts to start-sequence messages sent
            // by later tests.
            using (var helper = setup.Container.GetExportedValue<MarketTimeHelper>())
            {
                // The market times are loaded when the start sequence ends.
                MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.StartSequenceEnd);
                return helper.CurrentMarketTime;
            }
        }

        [Fact]
        public void StartSequenceEndLoadsTheScheduleAndGivesTheSessionOfTheClock()
        {
            // 10:00 lies in 09:30-16:00, so Market. 08:30 lies in 08:00-09:30, so PreMarket. At
            // 16:00 the post session has begun, so AfterMarket. 21:00 is past 20:00, so Closed.
            Assert.Equal(MarketTimes.Market, MarketTimeAt(new TimeSpan(10, 0, 0)));
            Assert.Equal(MarketTimes.PreMarket, MarketTimeAt(new TimeSpan(8, 30, 0)));
            Assert.Equal(MarketTimes.AfterMarket, MarketTimeAt(new TimeSpan(16, 0, 0)));
            Assert.Equal(MarketTimes.Closed, MarketTimeAt(new TimeSpan(21, 0, 0)));
        }

        [Fact]
        public void AFullHolidayIsClosedButAnEarlyCloseDayIsNot()
        {
            // Both holidays fall on the test day at 10:00: type F makes the day Closed, while type
            // E leaves the regular session open at that hour.
            Assert.Equal(MarketTimes.Closed, MarketTimeAt(new TimeSpan(10, 0, 0), new MarketHolidayInfo { Date = Day, HolidayType = "F" }));
            Assert.Equal(MarketTimes.Market, MarketTimeAt(new TimeSpan(10, 0, 0), new MarketHolidayInfo { Date = Day, HolidayType = "E" }));
        }

        [Fact]
        public void TheOverrideHoursStillArmTheSessionTimersOnTheNextDayAndItsNonBusinessDayIsNoMarketDay()
        {
            DateTime today = DateTime.Today;
            var setup = new CommonUISetup(typeof(MarketTimeHelper));
            // With an empty schedule, the hours come only from the MarketTimeService keys.
            setup.Set("Schedule");
            setup.Set("MarketTimeService", "IsBusinessDay", "false", "IsBankHoliday", "false",
                "premarketstarttime", "08:00", "premarketendtime", "09:30", "marketstarttime", "09:30", "marketendtime", "16:00",
                "postmarketstarttime", "16:00", "postmarketendtime", "20:00");
            setup.Session.ConfigTime = today + new TimeSpan(10, 0, 0);
            try
            {
                // Not disposed: the helper stays subscribed to the start sequence, as in the program.
                var helper = setup.Container.GetExportedValue<MarketTimeHelper>();
                // Composition alone, before any start-sequence message, already applies
                // IsBusinessDay false to IsMarketDay.
                Assert.False(setup.Session.IsMarketDay);

                // The program runs on into the next morning; the hours are loaded again.
                setup.Session.ConfigTime = today.AddDays(1) + new TimeSpan(8, 30, 0);
                MessagingService<ApplicationStateSubject>.Instance.NotifyObservers(ApplicationStateSubject.StartSequenceEnd);
                // 08:30 on the next day lies in the override's 08:00-09:30 pre-market window.
                Assert.Equal(MarketTimes.PreMarket, helper.CurrentMarketTime);
                Assert.Empty(setup.Log.Errors);
            }
            finally
            {
                // The configuration store is shared: later helpers must not take the override.
                setup.Set("MarketTimeService", "IsBusinessDay", "");
            }
        }
    }

    [Collection("CommonUI")]
    public class UpdateActivityFilterTests
    {
        [Fact]
        public void RequestsRecordActivityExceptOnEndpointsMarkedToIgnoreIt()
        {
            // The filter is taken by its contract name, and each endpoint reads its settings from
            // its own configuration section.
            var setup = new CommonUISetup(typeof(UpdateActivityFilter));
            setup.Set("QuoteEndpoint", "url", "http://127.0.0.1/quote");
            // Only the keep-alive endpoint carries ignoreactivityupdate True; the quote endpoint
            // has no such key.
            setup.Set("KeepAliveEndpoint", "url", "http://127.0.0.1/keepalive", "ignoreactivityupdate", "True");
            SessionModel session = setup.Session;
            session.ConfigTime = new DateTime(2024, 3, 13, 9, 0, 0);
            var filter = setup.Container.GetExportedValue<IFilter<RequestResponseContext>>("Tellevex.Kali.Filters.UpdateActivityFilter");

            System.Threading.Thread.Sleep(50);
            var keepAlive = new RequestResponseContext { Endpoint = new HttpEndpoint("KeepAliveEndpoint", setup.Configuration.GetDictionary("KeepAliveEndpoint")) };
            // Process returns true for both endpoints, so neither stops the chain; the marked
            // keep-alive leaves LastActivityTime at the clock time.
            Assert.True(filter.Process(ref keepAlive));
            Assert.Equal(new DateTime(2024, 3, 13, 9, 0, 0), session.LastActivityTime);

            var quote = new RequestResponseContext { Endpoint = new HttpEndpoint("QuoteEndpoint", setup.Configuration.GetDictionary("QuoteEndpoint")) };
            Assert.True(filter.Process(ref quote));
            // The unmarked quote request moves the activity time past the clock time.
            Assert.True(session.LastActivityTime > new DateTime(2024, 3, 13, 9, 0, 0));
            Assert.Empty(setup.Log.Errors);
        }
    }

    [Collection("CommonUI")]
    public class IsolatedStorageHelperTests
    {
        [Fact]
        public void AnEncryptedValueIsStoredUnreadableAndReadBack()
        {
            const string storage = "CommonUITestsStore";
            // true turns encryption on; the same storage name is opened again below without it to
            // read the raw line.
            using (var helper = new IsolatedStorageHelper(storage, true))
            {
                helper.Write("A12345678");
                Assert.Equal(new[] { "A12345678" }, helper.Read());
            }

            // The file holds the encrypted line, not the value.
            string stored;
            using (var plain = new IsolatedStorageHelper(storage, false))
            {
                // Single also checks that the file holds exactly one line after the one write.
                stored = plain.Read().Single();
            }
            Assert.NotEqual("A12345678", stored);

            // Another storage name is another key.
            Assert.ThrowsAny<Exception>(() => CryptString.Decrypt(stored, "OtherStore"));
        }
    }

    [Collection("CommonUI")]
    public class ResponseWrapperTests
    {
        private static readonly XNamespace Root = "http://example/quote";
        /// <summary>
        /// The status children are built in this namespace, apart from the reply's own namespace,
        /// which ParseStatus takes as an argument.
        /// </summary>
        private static readonly XNamespace Status = "http://xmlns.tellevex.com/ralrivik/at/status/2009/12";

        [Fact]
        public void ASuccessReplyIsSuccessAndAnErrorReplyIsFailureWithItsMessage()
        {
            var log = new RecordingLog();
            var ok = new XDocument(new XElement(Root + "reply", new XElement(Root + "txnStatus",
                new XElement(Status + "warningMsgs", new XElement(Status + "message", "Market <b>closed</b>")))));
            var okWrapper = new ResponseWrapper<object>(log);
            // With only warningMsgs under txnStatus, the reply is Success and the warning text
            // comes back with the bold tags stripped.
            Assert.Equal(ResponseStatusCode.Success, okWrapper.ParseStatus(ok, Root, "Quote"));
            Assert.Equal("Market closed", okWrapper.WarningMessage);

            var error = new XDocument(new XElement(Root + "reply", new XElement(Root + "txnStatus",
                new XElement(Status + "errorMsgs", new XElement(Status + "message", "Invalid<br>symbol")))));
            var errorWrapper = new ResponseWrapper<object>(log);
            // An errorMsgs element makes the reply Failure; the br tag becomes a line break, and
            // Replace lets either newline form pass.
            Assert.Equal(ResponseStatusCode.Failure, errorWrapper.ParseStatus(error, Root, "Quote"));
            Assert.Equal("Invalid\nsymbol", errorWrapper.ErrorMessage.Replace("\r\n", "\n"));

            // A null document gives Failure rather than an exception.
            Assert.Equal(ResponseStatusCode.Failure, new ResponseWrapper<object>(log).ParseStatus(null, Root, "Quote"));

            // A wrapper made without a logger, as its default parameter allows, reports the same.
            Assert.Equal(ResponseStatusCode.Failure, new ResponseWrapper<object>().ParseStatus(error, Root, "Quote"));
            Assert.Equal(ResponseStatusCode.Failure, new ResponseWrapper<object>().ParseStatus(null, Root, "Quote"));
        }

        [Fact]
        public void APslStatusOfOneIsSuccessAndAnotherIsFailure()
        {
            var log = new RecordingLog();
            XNamespace ns = "http://example/maui";
            // PSL_STATUS sits under PSL_RESPONSE in the document's namespace: "1" gives Success
            // and "2" gives Failure.
            var ok = new XDocument(new XElement(ns + "root", new XElement(ns + "PSL_RESPONSE", new XElement(ns + "PSL_STATUS", "1"))));
            Assert.Equal(ResponseStatusCode.Success, new ResponseWrapper<object>(log).ParseMauiStatus(ok, "Maui"));

            var failed = new XDocument(new XElement(ns + "root", new XElement(ns + "PSL_RESPONSE", new XElement(ns + "PSL_STATUS", "2"))));
            Assert.Equal(ResponseStatusCode.Failure, new ResponseWrapper<object>(log).ParseMauiStatus(failed, "Maui"));
        }
    }

    [Collection("CommonUI")]
    public class LiquidQuoteOrderedCollectionTests
    {
        [Fact]
        public void ACopyHoldsEveryFieldWhenSomeAreHidden()
        {
            var shown = new QuoteField { IsVisible = true };
            var hidden = new QuoteField { IsVisible = false };
            var last = new QuoteField { IsVisible = true };
            var fields = new LiquidQuoteOrderedCollection(new ObservableCollection<QuoteField> { shown, hidden, last });

            // The List constructor copies through ICollection<T>.CopyTo when the collection
            // implements it, and by enumeration otherwise. Either way all three fields must come
            // out in order, the hidden one included.
            Assert.Equal(new[] { shown, hidden, last }, new List<QuoteField>(fields));
        }
    }
}
