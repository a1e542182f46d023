/*
 * Drives the options calculator view model end to end against a local HTTP listener. The view
 * model is composed from the real services, with a configuration that points every service at the
 * listener; a probability reply is served, and the tests check the request body and the
 * probabilities the view model derives. The apply command runs on a pool thread while the test
 * blocks, with a time limit, on a PropertyChanged notification. For dates after today the expected
 * values come from the same calculator engine built from the reply's parameters, not from fixed
 * numbers. Further tests cover a failed reply, volatility formatting under a comma locale and a
 * failed options summary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ActiveTraderPro.Tests.Ralrivik;
using Tellevex.OptionsCalculator.BusinessLogic.Services;
using Tellevex.OptionsCalculator.BusinessLogic.ViewModels;
using Tellevex.OptionsCalculator.Common.Services;
using Tellevex.OptionsCalculator.Services;
using Tellevex.Ralrivik.Commons;
using Xunit;

namespace ActiveTraderPro.Tests.OptionsCalculator
{
    public class OptionsCalculatorTests
    {
        // The engine's inputs of a probforexpirations reply: underlying XYZ at 100, volatility 30 %.
        private const string Parameters = @"<parameters period='1' periodProbability='1'>
  <underlying symbol='XYZ' lastTrade='100' volatility='30' />
  <symbols />
  <charts><chart id='2' type='PriceProbability'><seriesCollection>
    <series id='1' seriesType='Price' type='110' />
  </seriesCollection></chart></charts>
</parameters>";

        /// <summary>
        /// Computed once when the class loads. The same value feeds the reply's second points, the
        /// evaluation date and the engine lookups, so they all agree.
        /// </summary>
        private static readonly DateTime In30Days = DateTime.Today.AddDays(30);

        /// <summary>A reply with one point per target on today (the rows the view model reads first).</summary>
        private static string ProbabilityReply(params double[] targets)
        {
            // Series i+1 has the target as its type, with y = 40 + 20i today and 30 + 20i at 30
            // days. Targets 110 and 95 give 40 and 30 for 110, and 60 and 50 for 95.
            // InvariantCulture keeps dots and ISO-style dates whatever the machine locale is.
            string series = string.Concat(targets.Select((t, i) => string.Format(CultureInfo.InvariantCulture,
                "<series id='{0}' type='{1}'><point x='{2:yyyy-MM-dd}' y='{3}' /><point x='{4:yyyy-MM-dd}' y='{5}' /></series>",
                i + 1, t, DateTime.Today, 40 + i * 20, In30Days, 30 + i * 20)));
            // The errors element has a count of 0, and Parameters is appended so the view model
            // can load the engine from the reply.
            return "<ft><chartData><errors count='0' /><underlying symbol='XYZ' lastTrade='100' /><charts><chart id='2' type='PriceProbability'><seriesCollection>"
                   + series + "</seriesCollection></chart></charts>" + Parameters + "</chartData></ft>";
        }

        private static double EngineChanceAbove(double price)
        {
            // Uses the same engine and inputs the view model gets from the reply, so the expected
            // 30-day values are computed, not hard-coded.
            return new DalbeBex.Calculator.Calculator(XElement.Parse(Parameters)).GetResult(2, 1, In30Days, price);
        }

        /// <summary>The configuration "Option" container with every service URL at the listener.</summary>
        private class OptionConfiguration : IConfigurationService
        {
            /// <summary>
            /// Maps each service key to baseUrl plus "/" plus the key, so every request path names
            /// the service it was meant for.
            /// </summary>
            private readonly Dictionary<string, object> _option = new Dictionary<string, object>();

            public OptionConfiguration(string baseUrl)
            {
                foreach (var key in new[] { "chartservice", "probforexpirationsservice", "analytics", "expirationbyunderlying", "charthistory", "quoteservice", "optionssummaryservice" })
                    _option[key] = baseUrl + "/" + key;
            }

            public T GetValue<T>(string key) { return default(T); }
            public void SetValue<T>(string key, T value) { }
            /// <summary>
            /// Only the "Option" dictionary exists, and every other name gives null. The double
            /// cast succeeds only when T is object; any other T for "Option" throws
            /// InvalidCastException.
            /// </summary>
            public IDictionary<string, T> GetDictionary<T>(string name) where T : class { return name == "Option" ? (IDictionary<string, T>)(object)_option : null; }
            public void SetDictionary<T>(string name, IDictionary<string, T> data) where T : class { }
            public void LoadCustomConfiguration(Action action) { }
        }

        /// <summary>The embedded calculator as Option Analytics gets it from the container.</summary>
        private static OptionsCalculatorAtpViewModel ComposeViewModel(string baseUrl)
        {
            // Real services, composed as the application does, except the configuration, which is
            // supplied below as an instance.
            var catalog = new TypeCatalog(typeof(OptionsCalculatorAtpViewModel), typeof(DalbeBexServices), typeof(ActiveQuoteServices),
                typeof(DynamicCalculatorServices), typeof(XmlDataExtractor), typeof(DataValidationServices), typeof(IsolatedStorageLogger));
            // The true argument makes the container thread-safe; the command later runs on a pool
            // thread.
            var container = new CompositionContainer(catalog, true);
            container.ComposeExportedValue<IConfigurationService>(new OptionConfiguration(baseUrl));
            return container.GetExportedValue<OptionsCalculatorAtpViewModel>();
        }

        /// <summary>Applies the targets and waits until the reply has reached the view model.</summary>
        private static void Apply(OptionsCalculatorAtpViewModel vm)
        {
            var updated = new ManualResetEventSlim();
            // The handler is attached before the command is queued, so the notification can't be
            // raised before anyone listens.
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == "ProbabilitiesUpdated") updated.Set(); };
            // Executed on a pool thread so that this thread can block on the event.
            ThreadPool.QueueUserWorkItem(_ => vm.ApplyCommand.Execute());
            // Twenty seconds bounds the wait, so a reply that never arrives fails the test instead
            // of hanging it.
            Assert.True(updated.Wait(TimeSpan.FromSeconds(20)), "The probability reply did not reach the view model.");
        }

        [Fact]
        public void OneTargetPriceGivesTheEnginesChanceAboveAndBelow()
        {
            // Every request, whatever its path, gets the reply for a single target of 110.
            using (var server = new LocalHttpServer(r => ProbabilityReply(110)))
            {
                var vm = ComposeViewModel(server.BaseUrl);
                vm.Symbol = "XYZ";
                vm.FirstTarget = 110;
                Apply(vm);

                // Single also proves that one apply made exactly one request.
                var request = server.Requests.Single();
                Assert.Equal("POST", request.Method);
                Assert.Equal("/probforexpirationsservice", request.PathAndQuery);
                // The symbol XYZ goes in three times, colon-separated.
                Assert.Contains("symbols=XYZ:XYZ:XYZ&", request.Body);
                Assert.Contains("chartSeriesValues=110&", request.Body);
                // Today's row of the reply.
                Assert.Equal(40, vm.ProbabilityAboveTarget);
                // Below is 100 minus above: 100 - 40 = 60.
                Assert.Equal(60, vm.ProbabilityBelowTarget);

                // Moving the evaluation date is computed locally by the engine loaded from the reply.
                vm.EvaluationDate = In30Days;
                vm.EvaluationDateChangeCommand.Execute();

                double above = EngineChanceAbove(110);
                // The reply gave 30 for this date, which is outside 5 to 25, so passing this range
                // shows the value came from the engine and not from the reply's second point.
                Assert.InRange(above, 5, 25);
                Assert.Equal(above, vm.ProbabilityAboveTarget, 6);
                Assert.Equal(100 - above, vm.ProbabilityBelowTarget, 6);
                // Only one row is flagged as the target date, and it is the evaluation date.
                var row = vm.ProbabilitiesForExpirations.Single(p => p.IsTargetDate);
                Assert.Equal(In30Days, row.ExpirationDate);
                Assert.Equal(above, row.ProbAboveUpperTargetPrice, 6);
            }
        }

        [Fact]
        public void TwoTargetPricesGiveTheChanceBetweenThem()
        {
            // Series 1 is target 110 and series 2 is target 95, so today's values are 40 above 110
            // and 60 above 95.
            using (var server = new LocalHttpServer(r => ProbabilityReply(110, 95)))
            {
                var vm = ComposeViewModel(server.BaseUrl);
                vm.Symbol = "XYZ";
                vm.FirstTarget = 95;
                vm.SecondTarget = 110;
                Apply(vm);

                // The upper target goes first, whatever order they were typed in.
                Assert.Contains("chartSeriesValues=110;95&", server.Requests.Single().Body);
                // TargetPrice1 ends up with the higher target and TargetPrice2 with the lower,
                // though they were entered the other way round.
                Assert.Equal(110, vm.TargetPrice1);
                Assert.Equal(95, vm.TargetPrice2);
                // Today: 40 % above 110 (series 110), 100 - 60 = 40 % below 95 (series 95), 20 % between.
                Assert.Equal(40, vm.ProbabilityAboveTarget);
                Assert.Equal(40, vm.ProbabilityBelowTarget);
                Assert.Equal(20, vm.ProbabilityBetwTargets, 6);

                vm.EvaluationDate = In30Days;
                vm.EvaluationDateChangeCommand.Execute();

                // At 30 days, above comes from the 110 target, below is 100 minus the 95 target's
                // chance, and between is the difference of the two chances.
                Assert.Equal(EngineChanceAbove(110), vm.ProbabilityAboveTarget, 6);
                Assert.Equal(100 - EngineChanceAbove(95), vm.ProbabilityBelowTarget, 6);
                Assert.Equal(EngineChanceAbove(95) - EngineChanceAbove(110), vm.ProbabilityBetwTargets, 6);
                // Positive because the chance above 95 is greater than the chance above 110.
                Assert.True(vm.ProbabilityBetwTargets > 0);
            }
        }

        [Fact]
        public void FailedReplyLeavesNoProbabilities()
        {
            // The handler returns null for every request, and the test expects the view model to
            // report its data as unavailable.
            using (var server = new LocalHttpServer(r => null))
            {
                var vm = ComposeViewModel(server.BaseUrl);
                vm.Symbol = "XYZ";
                vm.FirstTarget = 110;
                var failed = new ManualResetEventSlim();
                // This test waits on IsProbCalcDataAvailable instead of ProbabilitiesUpdated,
                // since no probabilities are expected.
                vm.PropertyChanged += (s, e) => { if (e.PropertyName == "IsProbCalcDataAvailable") failed.Set(); };
                ThreadPool.QueueUserWorkItem(_ => vm.ApplyCommand.Execute());

                Assert.True(failed.Wait(TimeSpan.FromSeconds(20)));
                Assert.False(vm.IsProbCalcDataAvailable);
            }
        }

        [Fact]
        public void CustomVolatilityIsSentWithADotInACommaLocale()
        {
            using (var server = new LocalHttpServer(r => ProbabilityReply(110)))
            {
                var vm = ComposeViewModel(server.BaseUrl);
                vm.Symbol = "XYZ";
                vm.FirstTarget = 110;
                // de-DE writes 25.5 as "25,5", so any culture-dependent formatting would show up
                // in the body.
                vm.CustomVolatility = 25.5;
                var updated = new ManualResetEventSlim();
                vm.PropertyChanged += (s, e) => { if (e.PropertyName == "ProbabilitiesUpdated") updated.Set(); };
                // The user's locale writes 25.5 as "25,5".
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // The culture is changed only on the pool thread that runs the command. It is
                    // restored in finally because pool threads are reused by later work items.
                    var culture = Thread.CurrentThread.CurrentCulture;
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    try { vm.ApplyCommand.Execute(); }
                    finally { Thread.CurrentThread.CurrentCulture = culture; }
                });
                Assert.True(updated.Wait(TimeSpan.FromSeconds(20)), "The probability reply did not reach the view model.");

                // The body must carry the invariant form, framed by & on both sides so that a
                // partial match can't pass.
                Assert.Contains("&volatility=25.5&", server.Requests.Single().Body);
            }
        }

        [Fact]
        public void FailedOptionsSummaryCallsBackWithNull()
        {
            using (var server = new LocalHttpServer(r => null))
            {
                // Built directly with its two dependencies instead of through the container.
                var oltx = new OltxServices { IsolatedStorageLogger = new IsolatedStorageLogger(), ConfigurationService = new OptionConfiguration(server.BaseUrl) };

                // A server error must still answer the account, or its row waits for ever.
                var reply = LocalHttpServer.Await<string>(done => oltx.GetOptionsSummuryForAccount(done.SetResult, "12345678"));

                Assert.Null(reply);
                // The account number goes in the ACCOUNT query parameter of the options summary
                // path.
                Assert.StartsWith("/optionssummaryservice?ACCOUNT=12345678&", server.Requests.Single().PathAndQuery);
            }
        }
    }
}
