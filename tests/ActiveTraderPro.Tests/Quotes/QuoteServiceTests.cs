/*
 * Runs the quote service, composed through MEF, inside a separate configured domain and checks
 * what it reports. The preference, trace-setting and preference-store exports and InertProxy fill
 * the service's imports with in-memory or do-nothing objects. QuoteServiceRunner builds the
 * container, installs it as ClassFactory's container, subscribes symbols and waits by polling.
 * QuoteStreamFixture runs one full streaming scenario once for the QuoteServiceTests class against
 * local servers and a temporary records file, and those facts only read its results. The polling
 * test and the object tests build their own setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using ActiveTraderPro.Tests.Kali;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Filters;
using Xunit;

namespace ActiveTraderPro.Tests.Quotes
{
    /// <summary>
    /// The global preferences the quote service reads (the program's own live in part 057): the
    /// update frequency decides between streaming and polling.
    /// </summary>
    [Export(typeof(IGlobalPreferences))]
    public class QuoteTestPreferences : IGlobalPreferences
    {
        /// <summary>
        /// Adding or removing a handler does nothing, so no property change is ever raised.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public double ESCAUserAgreementVersion { get; set; }
        public string DefaultAccountNumber { get; set; }
        public string UpgradeInfo { get; set; }
        public double RollOutPercent { get; set; }
        public DateTime LastUpgradeRequestDate { get; set; }
        public DateTime AlertTriggerDateTime { get; set; }
        /// <summary>
        /// QuoteServiceRunner.Start sets this value before it fetches the quote service from the
        /// container.
        /// </summary>
        public string DefaultFrequency { get; set; }
        public string SessionTimeout { get; set; }
        public string ThemePreference { get; set; }
        public string SideBarPreference { get; set; }
        public double ZoomLevel { get; set; }
        public bool ShowMarketTicker { get; set; }
        public bool SortAccountsByName { get; set; }
        public bool AutoSaveLayout { get; set; }
        public bool PromptSaveLayout { get; set; }
        public double WelcomeWindowVersion { get; set; }
    }

    /// <summary>
    /// The trace settings the services read (the program's LogService needs an NLog
    /// configuration): every trace mask off.
    /// </summary>
    [Export(typeof(IConfigLog))]
    public class QuoteTestConfigLog : IConfigLog
    {
        public void Configure(string logFileName, TraceMasks? traceMasks, IDictionary<string, int> conflationRates) { }
        public TraceMasks? Masks { get { return null; } }
        /// <summary>
        /// A new empty dictionary is returned on every read, so nothing written to it is kept.
        /// </summary>
        public IDictionary<string, int> ConflationRates { get { return new Dictionary<string, int>(); } }
        public string Location { get { return ""; } }
        public bool IsDebugWindowEnabled { get; set; }
        public bool IsFileLogEnabled { get; set; }
        public void SaveTraceMasks(TraceMasks? traceMasks) { }
        public void SaveConflationRates(IDictionary<string, int> conflationRates) { }
        public bool IsMaskEnabled(TraceMasks tracemask) { return false; }
    }

    /// <summary>
    /// The preference categories in memory (the program's store lives in part 057).
    /// </summary>
    [Export(typeof(IPreferenceDataStore))]
    public class QuoteTestPreferenceStore : IPreferenceDataStore
    {
        private readonly Dictionary<PreferenceType, PreferenceData> _data = new Dictionary<PreferenceType, PreferenceData>();
        public PreferenceData this[PreferenceType type]
        {
            // A category read for the first time is created empty and stored, so later reads of
            // that category return the same object.
            get { PreferenceData d; return _data.TryGetValue(type, out d) ? d : (_data[type] = new PreferenceData()); }
        }
        /// <summary>
        /// Saving or loading serialized preferences is not supported and throws.
        /// </summary>
        public string Serialize(PreferenceData context) { throw new NotSupportedException(); }
        public PreferenceData Deserialize(string xmlString, PreferenceData preferenceData) { throw new NotSupportedException(); }
        /// <summary>
        /// Enumeration yields no entries, whatever categories have been read through the indexer.
        /// </summary>
        public IEnumerator<KeyValuePair<PreferenceType, string>> GetEnumerator() { return Enumerable.Empty<KeyValuePair<PreferenceType, string>>().GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// An object of interface T whose members do nothing (the context menu model and the news
    /// story command need WPF or parts outside Quotes), or answer through the test's function
    /// (a default for null).
    /// </summary>
    public class InertProxy<T> : RealProxy
    {
        /// <summary>
        /// May be null; every call then gets its return type's default.
        /// </summary>
        private readonly Func<IMethodCallMessage, object> _answer;
        public InertProxy(Func<IMethodCallMessage, object> answer = null) : base(typeof(T)) { _answer = answer; }
        public static T Create() { return Create(null); }
        public static T Create(Func<IMethodCallMessage, object> answer) { return (T)new InertProxy<T>(answer).GetTransparentProxy(); }
        /// <summary>
        /// Every call on the transparent proxy arrives here. The answer function's value is used
        /// when it is not null. Otherwise a value-type return gets a default instance, so an int
        /// method gives 0 and a bool method gives false, while void and reference returns get null.
        /// No out arguments are written back.
        /// </summary>
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            var value = (_answer == null ? null : _answer(call)) ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// Runs the quote service as the program composes it, in a domain whose configuration is the
    /// test's, and reports what it saw.
    /// </summary>
    public class QuoteServiceRunner : MarshalByRefObject
    {
        /// <summary>
        /// Set by the connection observer that Start attaches. Because it is combined with |=, it
        /// stays true once the quotes source has been reported connected.
        /// </summary>
        protected bool ConnectHandled;

        /// <summary>
        /// Builds a thread-safe container (the true argument) from a fixed type list plus two inert
        /// proxies for imports these types cannot fill here. It makes the container ClassFactory's
        /// container, which StreamQuotes later reads through CreateInstance. It then sets the
        /// update frequency, fetches the quote service, attaches the connection observer and
        /// finally initializes the service with an empty configuration dictionary.
        /// </summary>
        protected IQuoteService Start(string frequency)
        {
            var container = new CompositionContainer(new TypeCatalog(typeof(QuoteService), typeof(ActivSessionService),
                typeof(OptionAnalyticsService), typeof(SimpleConfiguration), typeof(RecordingLog), typeof(QuoteTestConfigLog), typeof(SessionModel),
                typeof(SimpleTemplateEngine), typeof(XMLBindingFilter), typeof(QuoteTestPreferences),
                typeof(QuoteViewModel), typeof(QuotePreference), typeof(QuoteFieldsContext), typeof(UserConfigurationModel),
                typeof(NewsService), typeof(HardToBorrowService), typeof(Context), typeof(QuoteTestPreferenceStore)), true);
            var batch = new CompositionBatch();
            batch.AddExportedValue(InertProxy<IContextViewModel>.Create());
            batch.AddExportedValue(InertProxy<IOpenNewsStoryCommand>.Create());
            container.Compose(batch);
            ClassFactory.Container = container;
            // The preferences come from the same container the service is composed from, so under
            // MEF's default shared policy this is the instance the service imports.
            container.GetExportedValue<IGlobalPreferences>().DefaultFrequency = frequency;
            var service = container.GetExportedValue<IQuoteService>();
            // Observers hear a message in the order they subscribed, so this one hears the feed's
            // connect once the service has handled it (and replayed what waited for it).
            MessagingService<ConnectionStateSubject>.Instance.Subscribe(subject => ConnectHandled |= subject.Source == ConnectionSource.Quotes && subject.State == ConnectionState.Connected);
            ((IInitializeDataService)service).Initialize(new ConfigurationDictionary());
            return service;
        }

        /// <summary>
        /// Requests streaming quotes at normal conflation. items is filled only if the service
        /// answers while Subscribe is still running, so otherwise the result is null. Only the
        /// first item is returned, even when several symbols are sent.
        /// </summary>
        protected static QuoteItem Subscribe(IQuoteService service, params string[] symbols)
        {
            List<QuoteItem> items = null;
            service.Subscribe(new Request<QuoteRequest, List<QuoteItem>>(
                new QuoteRequest { SymbolList = symbols.ToList(), Conflation = ConflationLevel.Normal, IsStreaming = true },
                response => items = response.Result));
            return items == null ? null : items[0];
        }

        protected static bool WaitFor(Func<bool> condition)
        {
            // Checks the condition up to 200 times, 100 ms apart, about 20 seconds in all.
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(100);
            // One final check, so a true result always reflects the condition at the moment of
            // return, even after a timeout.
            return condition();
        }

        /// <summary>
        /// A quote for IBM from the records file, the file changed, an international symbol in the
        /// quote tool, then a symbol the file lacks.
        /// </summary>
        public Dictionary<string, string> StreamQuotes(string recordsFile, string updatedRecords)
        {
            var seen = new Dictionary<string, string>();
            var service = Start(null);
            // The flag is stored as "True" or "False", which is what the tests compare against.
            seen["connected"] = WaitFor(() => service.IsConnected).ToString();

            var ibm = Subscribe(service, "IBM");
            // The wait also requires a volume, so the quote carries more than a price before its
            // fields are copied.
            WaitFor(() => ibm.Quote != null && ibm.Quote.LastPrice > 0 && ibm.Quote.Volume > 0);
            // The quote object is kept so that, after the file is rewritten, the new values can be
            // told apart from the old ones.
            var quote = ibm.Quote;
            seen["last"] = quote.LastPrice.ToString();
            seen["bid"] = quote.BidPrice.ToString();
            seen["ask"] = quote.AskPrice.ToString();
            seen["size"] = quote.LastSize.ToString();
            seen["volume"] = quote.Volume.ToString();
            seen["equity"] = (quote.Security.Type == SecurityType.Equity).ToString();
            seen["sccode"] = quote.Security.SCCode;
            seen["exchange"] = quote.LastExchange;

            // Rewriting the records file drives the update; the fixture passes a copy with a new
            // price and a new change.
            File.WriteAllText(recordsFile, updatedRecords);
            // The first wait ends on any new last price or change. The second holds until the
            // change reaches 2.75, so both new values are present before they are read, even if
            // they arrive separately.
            WaitFor(() => ibm.Quote.LastPrice != quote.LastPrice || ibm.Quote.Change != quote.Change);
            WaitFor(() => ibm.Quote.Change == 2.75);
            seen["updated last"] = ibm.Quote.LastPrice.ToString();
            seen["updated change"] = ibm.Quote.Change.ToString();

            // The quote tool with an international symbol, for a user without and with the
            // multi-currency entitlement.
            var user = ClassFactory.CreateInstance<UserConfigurationModel>();
            // Each pass sets the entitlement on the user model and then creates a fresh quote tool
            // before setting its symbol.
            foreach (var entitled in new[] { false, true })
            {
                user.IsMultiCurrencyEntitled = entitled;
                var tool = (QuoteViewModel)ClassFactory.CreateInstance<IQuoteViewModel>();
                // A different symbol in each pass lets the polled symbols show which pass reached
                // the polling server.
                tool.DisplaySymbol = entitled ? "BP:L" : "VOD:L";
                // The indexer returns the validation message for DisplaySymbol; the tests expect a
                // message without the entitlement and an empty one with it.
                seen["intl error " + entitled] = tool["DisplaySymbol"];
            }

            var unknown = Subscribe(service, "NOSUCH");
            // A symbol missing from the records should come back as an invalid-symbol quote that
            // is not valid. Both facts are computed again after the wait, so a timeout is recorded
            // as "False".
            WaitFor(() => unknown.Quote != null && unknown.Quote.Security.Type == SecurityType.InvalidSymbol);
            seen["unknown invalid"] = (unknown.Quote != null && unknown.Quote.Security.Type == SecurityType.InvalidSymbol).ToString();
            seen["unknown valid"] = (unknown.Quote != null && unknown.Quote.IsValidQuote).ToString();
            return seen;
        }

        /// <summary>
        /// Subscribes the symbols while the update frequency is one minute (polling).
        /// </summary>
        public void PollQuotes(string[] symbols)
        {
            // With the one-minute frequency the symbols are polled rather than streamed. The
            // method returns without waiting, so the caller watches the polling server's calls.
            var service = Start("1 Minute - Auto Update");
            Subscribe(service, symbols);
        }
    }

    /// <summary>
    /// Runs once for QuoteServiceTests: it writes the records file, starts a session server and a
    /// polling server, runs StreamQuotes in a configured domain and keeps the results in Seen. Both
    /// servers are disposed when the constructor ends, so everything the tests read is gathered
    /// before then.
    /// </summary>
    public class QuoteStreamFixture : IDisposable
    {
        public readonly Dictionary<string, string> Seen;
        /// <summary>
        /// Each fixture gets a unique folder, which Dispose removes together with its records file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "quotes-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Rows are symbol, field, value, and the first line is a comment naming that layout. The
        /// expected values in the tests, such as last 151.25 and volume 1250000, are values of
        /// these rows.
        /// </summary>
        private const string Records =
            "# symbol,field,value[,type]\n" +
            "IBM,5100,2\nIBM,5203,CS\nIBM,311,INTL BUSINESS MACHINES\nIBM,17,Q\n" +
            "IBM,12,151.25\nIBM,54,0.25\nIBM,0,151.20\nIBM,5,151.30\nIBM,1,400\nIBM,6,500\nIBM,13,300\nIBM,52,1250000\n";

        /// <summary>
        /// The settings of the gateway stand-in serving the records file and of the gateway
        /// session, answered by the server.
        /// </summary>
        public static string[] GatewayKeys(string records, LocalServer session)
        {
            // Keys and values alternate. The adapter's two hosts point at the local machine, and
            // the session endpoint points at the given server, whose XML answer is bound by the
            // filter type named in the last pair.
            return new[] {
                "ActivFinancialGateway.recordsFile", records,
                "ActivFinancialAdapter.userId", "", "ActivFinancialAdapter.password", "",
                "ActivFinancialAdapter.Service", "/gateway",
                "ActivFinancialAdapter.url1host", "127.0.0.1", "ActivFinancialAdapter.url1port", "9002",
                "ActivFinancialAdapter.url2host", "127.0.0.1", "ActivFinancialAdapter.url2port", "9003",
                "ActivFinancialAdapter.serviceId", "", "ActivFinancialAdapter.prefix", "",
                "ActivFinancialAdapter.socketPingInterval", "0", "ActivFinancialAdapter.tunnelingPingInterval", "0",
                "ActivFinancialAdapter.dynamicConflation", "false",
                "ActivFinancialAdapter.breakReconnectTimeout", "5000", "ActivFinancialAdapter.failReconnectTimeout", "5000",
                "ActivSessionService.endpoints", "ActiveSessionEndpoint",
                "ActiveSessionEndpoint.url", session.BaseUrl + "session", "ActiveSessionEndpoint.method", "GET",
                "ActiveSessionEndpoint.responseFilters", "XmlBinding",
                "XmlBinding.typeName", "Tellevex.Kali.Filters.XMLBindingFilter" };
        }

        /// <summary>
        /// The gateway session's answer.
        /// </summary>
        public static LocalServer Session()
        {
            // Every call gets the same session body, whatever its path or content.
            return new LocalServer(call => new LocalServer.Answer
            {
                Body = "<session><dataSources incompleteData=\"false\"><sessionData>S-1</sessionData></dataSources></session>"
            });
        }

        public QuoteStreamFixture()
        {
            Directory.CreateDirectory(_folder);
            string records = Path.Combine(_folder, "records.csv");
            File.WriteAllText(records, Records);
            using (var session = Session())
            using (var bellenor = new LocalServer(call => new LocalServer.Answer { Body = "<QUOTES/>" }))
            {
                // The polling server's endpoint is appended to the gateway keys, so the
                // international symbol set in StreamQuotes has a server to be polled from.
                string config = ConfiguredDomain.WriteConfig(GatewayKeys(records, session).Concat(new[] {
                    "BellenorAdapter.endpoints", "BellenorEndpoint",
                    "BellenorEndpoint.url", bellenor.BaseUrl + "quotes", "BellenorEndpoint.method", "POST",
                    "BellenorEndpoint.template", "symbol=@symbol@", "BellenorEndpoint.responseFilters", "XmlBinding" }).ToArray());
                var runner = ConfiguredDomain.Create<QuoteServiceRunner>(config);
                // The update turns the 151.25 price row into 154.00 and the 0.25 row into 2.75;
                // the change test reads these back as 154 and 2.75.
                Seen = runner.StreamQuotes(records, Records.Replace("IBM,12,151.25", "IBM,12,154.00").Replace("IBM,54,0.25", "IBM,54,2.75"));
                // Polling runs on its own schedule, so the fixture waits up to about 5 seconds for
                // a first call before reading the calls.
                for (int i = 0; i < 50 && bellenor.Calls.Count == 0; i++)
                    Thread.Sleep(100);
                // The international symbols that reached the polling server.
                Seen["polled"] = string.Join(",", bellenor.Calls.Select(c => Uri.UnescapeDataString(c.Body.Substring("symbol=".Length))));
            }
        }

        public void Dispose()
        {
            // A folder that cannot be deleted, for example because it is still in use, is left in
            // place rather than failing the run.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The fixture's scenario runs once for all these facts, so each fact only reads its
    /// dictionary.
    /// </summary>
    public class QuoteServiceTests : IClassFixture<QuoteStreamFixture>
    {
        private readonly Dictionary<string, string> _seen;

        public QuoteServiceTests(QuoteStreamFixture fixture)
        {
            _seen = fixture.Seen;
        }

        [Fact]
        public void AQuoteFromTheGatewayCarriesLastBidAskSizeAndVolume()
        {
            Assert.Equal("True", _seen["connected"]);
            Assert.Equal("151.25", _seen["last"]);
            // Values were stored through double.ToString, so the 151.20 row reads back as 151.2.
            Assert.Equal("151.2", _seen["bid"]);
            Assert.Equal("151.3", _seen["ask"]);
            Assert.Equal("300", _seen["size"]);
            Assert.Equal("1250000", _seen["volume"]);
        }

        [Fact]
        public void AChangedRecordReachesTheQuoteAsATick()
        {
            Assert.Equal("154", _seen["updated last"]);
            Assert.Equal("2.75", _seen["updated change"]);
        }

        [Fact]
        public void ASymbolTheGatewayLacksGivesAnInvalidQuote()
        {
            Assert.Equal("True", _seen["unknown invalid"]);
            Assert.Equal("False", _seen["unknown valid"]);
        }

        [Fact]
        public void AnInternationalSymbolNeedsTheMultiCurrencyEntitlement()
        {
            Assert.Equal("Not international enabled", _seen["intl error False"]);
            Assert.True(string.IsNullOrEmpty(_seen["intl error True"]));
            Assert.Equal("BP:L", _seen["polled"]);
        }

        [Fact]
        public void TheMappingFilesGiveTypeScCodeAndExchangeName()
        {
            // FLI 2 of FLI-SCCode-Mapping.xml, exchange Q of ExchangeCode_Mapping.xml.
            Assert.Equal("True", _seen["equity"]);
            Assert.Equal("E", _seen["sccode"]);
            Assert.Equal("NASDAQ", _seen["exchange"]);
        }

        [Fact]
        public void PollingSplitsMoreThanFiftySymbolsIntoCallsOfFifty()
        {
            // 120 symbols are expected to go out in calls of 50, 50 and 20.
            var symbols = Enumerable.Range(1, 120).Select(i => "S" + i).ToArray();
            using (var bellenor = new LocalServer(call => new LocalServer.Answer { Body = "<QUOTES/>" }))
            {
                string config = ConfiguredDomain.WriteConfig(
                    "BellenorAdapter.endpoints", "BellenorEndpoint",
                    "BellenorEndpoint.url", bellenor.BaseUrl + "quotes", "BellenorEndpoint.method", "POST",
                    "BellenorEndpoint.template", "symbol=@symbol@",
                    "BellenorEndpoint.responseFilters", "XmlBinding",
                    "XmlBinding.typeName", "Tellevex.Kali.Filters.XMLBindingFilter");
                ConfiguredDomain.Create<QuoteServiceRunner>(config).PollQuotes(symbols);
                // The wait allows up to 600 checks, 100 ms apart, for the three calls to arrive.
                for (int i = 0; i < 600 && bellenor.Calls.Count < 3; i++)
                    Thread.Sleep(100);

                var sent = bellenor.Calls.Select(c => Uri.UnescapeDataString(c.Body.Substring("symbol=".Length)).Split(',')).ToList();
                // The sizes are sorted because the order of the calls is not asserted. The second
                // assertion then shows that every symbol was sent exactly once across the calls.
                Assert.Equal(new[] { 20, 50, 50 }, sent.Select(s => s.Length).OrderBy(n => n).ToArray());
                Assert.Equal(symbols.OrderBy(s => s), sent.SelectMany(s => s).OrderBy(s => s));
            }
        }
    }

    /// <summary>
    /// The quote services' own objects, without a gateway or server.
    /// </summary>
    public class QuoteServiceObjectTests
    {
        [Fact]
        public void ANegativeOffsetWithMinutesIsNegativeThroughout()
        {
            // Both the hours and the minutes take the sign, so -04:30:00 is minus four and a half
            // hours, while an unsigned string stays positive.
            Assert.Equal(new TimeSpan(-4, -30, 0), new OffSetMap { OffsetString = "-04:30:00" }.Offset);
            Assert.Equal(new TimeSpan(5, 30, 0), new OffSetMap { OffsetString = "05:30:00" }.Offset);
        }

        [Fact]
        public void AProbabilityRequestSendsItsNumbersAndDateInTheInvariantFormOnAnyDesktop()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The de-DE culture writes 52.5 as 52,5 and orders dates differently, so the
            // assertions can pass only if the request formats its numbers and date with the
            // invariant culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var request = new OptionAnalyticsProbabilityBarRequest
                {
                    UnderlyingSecurity = new Security { Symbol = "IBM", Type = SecurityType.Stock },
                    ChartDate = new DateTime(2024, 1, 9),
                    Price1 = 52.5,
                    Price2 = 45.25,
                    Volatility = 25.5
                };

                string optional = (string)request.GetArguments()["OPTIONAL"];

                Assert.Contains(",52.5;45.25&", optional);
                // The date is written as MM/dd/yyyy, so 9 January 2024 becomes 01/09/2024.
                Assert.Contains("&daysStart=01/09/2024&", optional);
                Assert.Contains("&volatility=25.5&", optional);
            }
            finally
            {
                // The original culture is restored in finally, so later tests on this thread run
                // under it even if an assertion fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
