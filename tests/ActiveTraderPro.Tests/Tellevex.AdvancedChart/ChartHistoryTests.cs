/*
 * Drives the chart's bar-history chain end to end. A MEF container built from BarsDataProvider and
 * RoadRunnerHistoricalData gets a fake configuration and cookie service, then is asked for five
 * days of bars while a local listener plays the chart endpoint. Each test reads back the one
 * request the listener recorded and checks its query string. It then checks either the Bars handed
 * to the success callback or the exception handed to the error callback. Load turns those two
 * callbacks into a blocking wait, so the assertions run only after the chain has finished or
 * failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ActiveTraderPro.Tests.Ralrivik;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.DataProviders.Services;
using Tellevex.AdvancedChart.Models;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Services.Cookie;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Exceptions;
using Xunit;

namespace ActiveTraderPro.Tests.AdvancedChart
{
    /// <summary>
    /// The chart's history chain as the chart view model asks it: BarsDataProvider over the
    /// default IHistoricalDataService (RoadRunnerHistoricalData), with the chart endpoint served
    /// by a listener on 127.0.0.1.
    /// </summary>
    public class ChartHistoryTests
    {
        /// <summary>The configuration "Chart" container pointing the chart at the listener.</summary>
        internal class ChartConfiguration : IConfigurationService
        {
            /// <summary>
            /// Only the "Chart" container answers. These four entries are what the chain reads, and
            /// the uuid shows up again as the uuid query parameter checked below.
            /// </summary>
            private readonly Dictionary<string, object> _chart = new Dictionary<string, object>();

            public ChartConfiguration(string baseUrl)
            {
                _chart["activequoteURL"] = baseUrl;
                _chart["applicationName"] = "ATP";
                _chart["productId"] = "P1";
                _chart["uuid"] = "U1";
            }

            /// <summary>
            /// Plain values come back as their defaults, so the chain sees no setting outside the
            /// "Chart" container.
            /// </summary>
            public T GetValue<T>(string key) { return default(T); }
            public void SetValue<T>(string key, T value) { }
            /// <summary>
            /// The double cast compiles for any T but only succeeds at run time when T is object,
            /// since the dictionary is a Dictionary&lt;string, object&gt;. Any other name gets
            /// null.
            /// </summary>
            public IDictionary<string, T> GetDictionary<T>(string name) where T : class { return name == "Chart" ? (IDictionary<string, T>)(object)_chart : null; }
            public void SetDictionary<T>(string name, IDictionary<string, T> data) where T : class { }
            public void LoadCustomConfiguration(Action action) { }
        }

        /// <summary>A reply with bars of today, each stamped at its end, the first one minutes after 9:30.</summary>
        private static string Reply(int count, int minutes)
        {
            var bars = new StringBuilder();
            for (var i = 0; i < count; i++)
            {
                // Bars are stamped at their end: with minutes 5 and count 3 the times are 9:35,
                // 9:40 and 9:45 today.
                var time = DateTime.Today.AddHours(9.5).AddMinutes((i + 1) * minutes);
                // Prices climb by one per bar, so Reply(3, 5) closes at 10.5, 11.5 and 12.5. The
                // last of these is the Close[2] value the first test expects.
                bars.AppendFormat("<CB lt=\"{0:yyyy-MM-dd HH:mm:ss}\" op=\"{1}\" hi=\"{2}\" lo=\"{3}\" cl=\"{4}\" vo=\"100\"/>", time, 10 + i, 11 + i, 9 + i, 10.5 + i);
            }
            // A status code of 0 wraps the bars. The failure test swaps this whole reply for an
            // empty Symbol element.
            return "<Chart><Symbol><IDENTIFIER>MSFT</IDENTIFIER><STATUS><CODE>0</CODE><TEXT>OK</TEXT></STATUS>" +
                   "<DESCRIPTION>Microsoft Corp</DESCRIPTION><CUSIP>594918104</CUSIP><SC_CODE>E</SC_CODE><BARS>" + bars +
                   "</BARS></Symbol></Chart>";
        }

        private static IBarsDataProvider ComposeProvider(string baseUrl)
        {
            // Only these two types are in the catalog, so the provider gets exactly this history
            // service. The true argument asks for a thread-safe container.
            var container = new CompositionContainer(new TypeCatalog(typeof(BarsDataProvider), typeof(RoadRunnerHistoricalData)), true);
            // Both values must be added before GetExportedValue composes the provider, because
            // that is when its imports are resolved.
            container.ComposeExportedValue<IConfigurationService>(new ChartConfiguration(baseUrl));
            container.ComposeExportedValue<ICookieService>(new FakeCookieService());
            return container.GetExportedValue<IBarsDataProvider>();
        }

        private static Bars Load(IBarsDataProvider provider, FrequencyScaleType frequency, int customFrequency)
        {
            // The symbol goes in lowercase: the request shows it as MSFT, while the failure test
            // expects the error to keep "msft". The success callback completes the wait and the
            // error callback faults it, so a failure comes out of Await as an AggregateException.
            return LocalHttpServer.Await<Bars>(done => provider.LoadBars("msft", TimePeriodType.FiveDay, frequency, customFrequency, false,
                done.SetResult, error => done.SetException(error)));
        }

        private static Dictionary<string, string> Query(string pathAndQuery)
        {
            // Everything after the first '?' is split on '&', and each pair only at its first '=',
            // so a value holding '=' stays whole; values are URL-decoded. With no '?', IndexOf
            // gives -1 and the whole string is parsed. A repeated key makes ToDictionary throw.
            return pathAndQuery.Substring(pathAndQuery.IndexOf('?') + 1).Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0], pair => WebUtility.UrlDecode(pair[1]));
        }

        [Fact]
        public void AFiveMinuteHistoryRequestCarriesItsGranularityAndRangeAndTheBarsComeBack()
        {
            using (var server = new LocalHttpServer(request => Reply(3, 5)))
            {
                var bars = Load(ComposeProvider(server.BaseUrl), FrequencyScaleType.FiveMinute, 0);

                // Single also proves the chain sent exactly one request for the load.
                var request = server.Requests.Single();
                Assert.StartsWith("/service/historical/chart/lite?", request.PathAndQuery);
                var query = Query(request.PathAndQuery);
                Assert.Equal("MSFT", query["symbols"]);
                // Five-minute bars are asked for as granularity 3, not 5, yet the bars come back
                // with a BarInterval of 5.
                Assert.Equal("3", query["granularity"]);
                Assert.Equal("y", query["intraday"]);
                // The expected start is computed with the same AddWorkDays extension. So this
                // checks the midnight time, the format and a five-working-day span rather than a
                // fixed date.
                Assert.Equal(DateTime.Now.Date.AddWorkDays(-5).ToString("yyyy/MM/dd-HH:mm:ss"), query["dateMin"]);
                // Only the date part is compared, since the time of day moves on between the
                // request and this line.
                Assert.StartsWith(DateTime.Now.AddDays(1).ToString("yyyy/MM/dd"), query["dateMax"]);
                Assert.Equal("U1", query["uuid"]);
                Assert.Equal("n", query["dd"]);
                Assert.False(query.ContainsKey("customBarInterval"));
                Assert.Equal("SESSION=abc123", request.Cookie);

                Assert.Equal("MSFT", bars.Symbol);
                Assert.Equal(5, bars.BarInterval);
                Assert.Equal(3, bars.CountActual);
                Assert.Equal(12.5, bars.Close[2]);
            }
        }

        [Fact]
        public void ACustomIntervalIsFetchedAtItsDivisorWithTheCustomIntervalParameterAndCompressed()
        {
            // The divisor request gets back fourteen one-minute bars, 9:31 to 9:44.
            using (var server = new LocalHttpServer(request => Reply(14, 1)))
            {
                var bars = Load(ComposeProvider(server.BaseUrl), FrequencyScaleType.Customized, 7);

                var query = Query(server.Requests.Single().PathAndQuery);
                // A custom interval of 7 is fetched at granularity 1 and named in
                // customBarInterval. Its range reaches back 56 working days instead of 5.
                Assert.Equal("1", query["granularity"]);
                Assert.Equal("7", query["customBarInterval"]);
                Assert.Equal(DateTime.Now.Date.AddWorkDays(-56).ToString("yyyy/MM/dd-HH:mm:ss"), query["dateMin"]);
                Assert.Equal(7, bars.BarInterval);
                // Compressing 14 one-minute bars into 7-minute bars leaves 14 / 7 = 2.
                Assert.Equal(2, bars.CountActual);
            }
        }

        [Fact]
        public void TheRequestedRangeKeepsItsSlashesAndColonsUnderALocaleWithOtherSeparators()
        {
            // Finnish culture separates dates and times with dots; the listener answers in the
            // culture it was started under.
            using (var server = new LocalHttpServer(request => Reply(3, 5)))
            {
                // The culture is swapped only around the load, after the listener has started. It
                // is restored in finally, so a failing load leaves no Finnish culture on the test
                // thread.
                var culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fi-FI");
                try
                {
                    Load(ComposeProvider(server.BaseUrl), FrequencyScaleType.FiveMinute, 0);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }

                var query = Query(server.Requests.Single().PathAndQuery);
                // The expected values use the invariant culture, where '/' and ':' stay literal;
                // under fi-FI they would turn into that culture's separators. A match therefore
                // shows the range is formatted regardless of the current culture.
                Assert.Equal(DateTime.Now.Date.AddWorkDays(-5).ToString("yyyy/MM/dd-HH:mm:ss", CultureInfo.InvariantCulture), query["dateMin"]);
                Assert.StartsWith(DateTime.Now.AddDays(1).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), query["dateMax"]);
            }
        }

        [Fact]
        public void AFailedOrUnreadableReplyReachesTheErrorCallbackWithTheSymbol()
        {
            // Every request gets a null reply, which the chain treats as a failed request. The
            // error arrives wrapped in HistoricalDataException with the WebException inside.
            using (var server = new LocalHttpServer(request => null))
            {
                var error = Assert.Throws<AggregateException>(() => Load(ComposeProvider(server.BaseUrl), FrequencyScaleType.FiveMinute, 0));
                var failure = Assert.IsType<HistoricalDataException>(error.InnerException);
                // The symbol is kept as the caller passed it, in lowercase.
                Assert.Equal("msft", failure.Symbol);
                Assert.IsType<WebException>(failure.InnerException);
            }

            // A Symbol element with no status or bars reaches the error callback as a data error
            // rather than as an empty Bars.
            using (var server = new LocalHttpServer(request => "<Chart><Symbol/></Chart>"))
            {
                var error = Assert.Throws<AggregateException>(() => Load(ComposeProvider(server.BaseUrl), FrequencyScaleType.FiveMinute, 0));
                var failure = Assert.IsType<HistoricalDataException>(error.InnerException);
                Assert.Equal("Symbol data error.", failure.Message);
                Assert.IsType<SymbolDataException>(failure.InnerException);
            }
        }
    }
}
