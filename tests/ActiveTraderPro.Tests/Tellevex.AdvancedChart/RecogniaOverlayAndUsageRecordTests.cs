/*
 * Exercises the chart's overlay data (support and resistance levels, stops, technical events and
 * event types) and its usage records. RecogniaDataProvider is built by hand over a fresh
 * RecogniaService and a configuration whose "Recognia" container points at a local listener. The
 * listener's handlers build each reply from the request body, so every returned value shows which
 * request it answered. Each test waits on the provider's callbacks through LocalHttpServer.Await
 * or TaskCompletionSource, then checks the merged results and the number of requests sent. The
 * last test wires ChartApplicationService to a subject service and a recording usage service and
 * follows published records through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ActiveTraderPro.Tests.Kali;
using ActiveTraderPro.Tests.Ralrivik;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.AdvancedChart.Services;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Reactive;
using UserInfo = Tellevex.Ralrivik.Commons.Services.Account.UserInfo;
using Tellevex.Ralrivik.Commons.Services.Omniture;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Xunit;
using CalculatorOmnitureSubject = Tellevex.OptionsCalculator.BusinessLogic.Subjects.OmnitureSubject;
using ChartOmnitureSubject = Tellevex.AdvancedChart.OmnitureSubject;

namespace ActiveTraderPro.Tests.AdvancedChart
{
    /// <summary>
    /// The chart's Recognia overlays through RecogniaDataProvider and RecogniaService against a
    /// Recognia endpoint on 127.0.0.1, and the chart's and the options calculator's usage records
    /// handed on to the Omniture service (whose resources Mono can't read, so a recording one
    /// stands in). The tab chart and chart view models hold WPF types that Mono can't load, so
    /// their history requests are not tested here.
    /// </summary>
    public class RecogniaOverlayAndUsageRecordTests
    {
        /// <summary>The configuration "Recognia" container pointing at the listener.</summary>
        private class RecogniaConfiguration : IConfigurationService
        {
            /// <summary>
            /// Both service URLs point at the listener, so every request the provider makes lands
            /// on the one handler.
            /// </summary>
            private readonly Dictionary<string, object> _recognia = new Dictionary<string, object>();

            public RecogniaConfiguration(string baseUrl)
            {
                _recognia["recogniaURL"] = baseUrl;
                _recognia["modURL"] = baseUrl;
                _recognia["clientId"] = "g";
                _recognia["clientUserId"] = "u";
                _recognia["password"] = "p";
            }

            /// <summary>
            /// Plain values come back as defaults; only GetDictionary("Recognia") answers.
            /// </summary>
            public T GetValue<T>(string key) { return default(T); }
            public void SetValue<T>(string key, T value) { }
            /// <summary>
            /// The cast through object succeeds only when T is object. Any other container name
            /// gets null.
            /// </summary>
            public IDictionary<string, T> GetDictionary<T>(string name) where T : class { return name == "Recognia" ? (IDictionary<string, T>)(object)_recognia : null; }
            public void SetDictionary<T>(string name, IDictionary<string, T> data) where T : class { }
            public void LoadCustomConfiguration(Action action) { }
        }

        /// <summary>An account service that never answers: the hand-on needs no accounts.</summary>
        private class NoAccounts : IAccountService
        {
            /// <summary>
            /// Each Execute drops its request without calling back. The usage test needs no account
            /// to be delivered.
            /// </summary>
            public void Execute(Request<object, ResponseWrapper<System.Collections.ObjectModel.ReadOnlyObservableCollection<Account>>> request) { }
            public void Execute(Request<AccountFilterRequest, ResponseWrapper<System.ComponentModel.ICollectionView>> request) { }
            public void Execute(Request<string, ResponseWrapper<Account>> request) { }
            public void Execute(Request<object, ResponseWrapper<System.Collections.ObjectModel.ReadOnlyObservableCollection<AccountGroup>>> request) { }
        }

        private class RecordingOmniture : IOmnitureService
        {
            /// <summary>
            /// Records are kept in the order they arrive, so the usage test can check publishing
            /// order as well as content.
            /// </summary>
            public readonly List<OmnitureRecord> Records = new List<OmnitureRecord>();

            public void Record(OmnitureRecord record) { Records.Add(record); }
        }

        private static RecogniaDataProvider Provider(string baseUrl)
        {
            // A new provider and service are made on each call, with the two properties set
            // directly instead of through composition.
            return new RecogniaDataProvider { RecogniaService = new RecogniaService(), ConfigurationService = new RecogniaConfiguration(baseUrl) };
        }

        /// <summary>The value of one field of a form-encoded request body.</summary>
        private static string Field(string body, string name)
        {
            // The body is split on '&' and each pair on every '='. The value is returned
            // undecoded, and a missing name makes First throw. For "a=1&trm=250", Field(body,
            // "trm") is "250".
            return body.Split('&').Select(pair => pair.Split('=')).First(pair => pair[0] == name)[1];
        }

        [Fact]
        public void SupportAndResistanceCallBackWithTheLevelsOfEveryTradingHorizon()
        {
            // Each horizon's reply carries one level priced at the horizon's term.
            using (var server = new LocalHttpServer(request =>
                "<response><header/><support_and_resistance><price>" + Field(request.Body, "trm") + "</price><type>S</type></support_and_resistance></response>"))
            {
                // The provider's error is turned into an Exception carrying its message, so a
                // failure surfaces through Await.
                var levels = LocalHttpServer.Await<List<RecogniaSupportResistance>>(done => Provider(server.BaseUrl).GetSurportResistance(
                    "AAPL", "NASDAQ", RecogniaSupportResistancePricePeriod.Daily, done.SetResult, error => done.SetException(new Exception(error.Message))));

                // The provider sends one request per trading horizon, three in all, and merges
                // them into one list for the callback.
                Assert.Equal(3, server.Requests.Count);
                // Each reply's level is priced at the trm its request carried. The sorted prices
                // therefore show the three requests carried 100, 250 and 500.
                Assert.Equal(new[] { 100.0, 250.0, 500.0 }, levels.Select(level => level.Price).OrderBy(price => price));
                // Each level is tagged with the horizon of the request that fetched it: 100 short,
                // 250 intermediate, 500 long.
                Assert.Equal(RecogniaEventTradingHorizon.ShortTerm, levels.Single(level => level.Price == 100).TradingHorizon);
                Assert.Equal(RecogniaEventTradingHorizon.IntermediateTerm, levels.Single(level => level.Price == 250).TradingHorizon);
                Assert.Equal(RecogniaEventTradingHorizon.LongTerm, levels.Single(level => level.Price == 500).TradingHorizon);
            }
        }

        [Fact]
        public void StopsCallBackWithTheLatestStopOfEveryRiskFactor()
        {
            // Each reply holds two stops: an earlier one at 1, and a later one whose lower value
            // echoes the request's rsk field.
            using (var server = new LocalHttpServer(request =>
                "<response><header/><stop><date>2024-03-14T00:00:00</date><lower>1</lower></stop>" +
                "<stop><date>2024-03-15T00:00:00</date><lower>" + Field(request.Body, "rsk") + "</lower></stop></response>"))
            {
                var stops = LocalHttpServer.Await<List<RecogniaStop>>(done => Provider(server.BaseUrl).GetStops(
                    "IBM", "NYSE", RecogniaStopPricePeriod.Daily, done.SetResult, error => done.SetException(new Exception(error.Message))));

                // The earlier stop's 1 appears in no result, so only the later stop of each reply
                // is kept, one per risk factor. The rsk values sent were 1.5, 3 and 4.5.
                Assert.Equal(new[] { 1.5, 3, 4.5 }, stops.Select(stop => stop.Lower).OrderBy(lower => lower));
                // The loose risk factor is the request that carried 4.5.
                Assert.Equal(RecogniaStopRiskFactor.Loose, stops.Single(stop => stop.Lower == 4.5).RiskFactor);
            }
        }

        [Fact]
        public void TwoOverlappingTechnicalEventFetchesForOneSymbolBothCallBackWithTheEvents()
        {
            // The replies wait until both fetches have been sent, so neither finds the other's
            // result in the cache.
            var bothSent = new ManualResetEventSlim();
            using (var server = new LocalHttpServer(request =>
            {
                // Holding each reply until both fetches are out keeps the first result from
                // reaching any cache before the second fetch asks. The ten-second cap keeps a
                // missing fetch from blocking the handler for good.
                bothSent.Wait(TimeSpan.FromSeconds(10));
                return "<data><event><id>E1</id><event_type_id>2</event_type_id></event></data>";
            }))
            {
                var provider = Provider(server.BaseUrl);
                var first = new TaskCompletionSource<List<RecogniaEvent>>();
                var second = new TaskCompletionSource<List<RecogniaEvent>>();
                // Both calls run one after the other on one worker thread. bothSent is set only
                // after both have returned, so both requests are outstanding together.
                Task.Run(() =>
                {
                    provider.GetTechnicalEvents("AAPL", first.SetResult, error => first.SetException(new Exception(error.Message)));
                    provider.GetTechnicalEvents("AAPL", second.SetResult, error => second.SetException(new Exception(error.Message)));
                    bothSent.Set();
                });

                // Both callbacks must arrive within twenty seconds, each with the single event.
                // The count of two shows each call sent its own request.
                Assert.True(Task.WaitAll(new Task[] { first.Task, second.Task }, TimeSpan.FromSeconds(20)));
                Assert.Equal("E1", first.Task.Result.Single().ID);
                Assert.Equal("E1", second.Task.Result.Single().ID);
                Assert.Equal(2, server.Requests.Count);
            }
        }

        [Fact]
        public void ACallerArrivingWhileTheLoadedEventTypesAreHandedOutIsCalledBackWithoutAnError()
        {
            // The handler returns null for every request, yet the test expects no error callback.
            using (var server = new LocalHttpServer(request => null))
            {
                var provider = Provider(server.BaseUrl);
                // A fresh RecogniaEventTypes is set before the first call.
                provider.RecogniaEventTypes = new RecogniaEventTypes();
                var walking = new ManualResetEventSlim();
                var queued = new ManualResetEventSlim();
                var errors = new List<string>();
                var second = new TaskCompletionSource<bool>();

                // The first caller's callback holds the hand-out until the second caller has come.
                provider.InitializeEventTypes(() => { walking.Set(); queued.Wait(TimeSpan.FromSeconds(10)); },
                    error => { lock (errors) errors.Add(error.Message); });
                // Once walking is set, the first caller is inside its success callback, still
                // holding the hand-out, when the second call is made.
                Assert.True(walking.Wait(TimeSpan.FromSeconds(20)));
                // The second success callback reports true and its error callback false, so the
                // one result tells which path ran. TrySetResult tolerates a later second call.
                provider.InitializeEventTypes(() => second.TrySetResult(true),
                    error => { lock (errors) errors.Add(error.Message); second.TrySetResult(false); });
                // Releasing the first callback lets the hand-out finish and reach the second
                // caller.
                queued.Set();

                Assert.True(second.Task.Wait(TimeSpan.FromSeconds(20)));
                Assert.True(second.Task.Result);
                // The loaded types stay in place, and neither caller reported an error.
                Assert.NotEmpty(provider.RecogniaEventTypes);
                lock (errors) Assert.Empty(errors);
            }
        }

        [Fact]
        public void TheChartsAndTheCalculatorsUsageRecordsReachTheOmnitureService()
        {
            // No reference to the service is kept. The test only observes what reaches the
            // recording usage service after publishing.
            var subjects = new SubjectSubscriptionService();
            var omniture = new RecordingOmniture();
            new ChartApplicationService(new UserInfo(), new NoAccounts(), new RecordingLog(), new UserConfigurationModel(), subjects)
            {
                OmnitureService = omniture
            };

            var chartRecord = new OmnitureRecord { Page = "SOLVENOR_Chart", Description = "Eraser" };
            var calculatorRecord = new OmnitureRecord { Page = "rop_probability_calculator" };
            // The chart's and the calculator's subjects are different types, published one after
            // the other.
            subjects.Publish(new ChartOmnitureSubject { OmnitureRecord = chartRecord });
            subjects.Publish(new CalculatorOmnitureSubject { OmnitureRecord = calculatorRecord });

            // The check runs straight after Publish, so both records must have arrived, in publish
            // order, before Publish returned.
            Assert.Equal(new[] { chartRecord, calculatorRecord }, omniture.Records);
        }
    }
}
