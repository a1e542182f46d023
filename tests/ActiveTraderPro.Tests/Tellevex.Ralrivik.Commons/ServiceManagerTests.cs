/*
 * Checks that ServiceManager resolves imports and instances from whatever CompositionContainer is
 * assigned to its static Container property. The test swaps in a container built from a
 * TypeCatalog of the subscription services and EdbPreferenceService. It then resolves through
 * several ServiceManager entry points and restores the previous container in a finally block, so
 * later tests see the original.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.Ralrivik.Commons.Reactive;
using Tellevex.Ralrivik.Commons.Services.Preferences;
using Xunit;

namespace ActiveTraderPro.Tests.Ralrivik
{
    public class ServiceManagerTests
    {
        public class ChartHost
        {
            [Import(typeof(ISubjectSubscriptionService))]
            public ISubjectSubscriptionService Subjects { get; set; }

            [Import(typeof(IBehaviorSubjectSubscriptionService))]
            public IBehaviorSubjectSubscriptionService States { get; set; }
        }

        [Fact]
        public void ServicesComeFromTheContainerTheStartHandsIn()
        {
            // The final true makes the container thread-safe.
            var container = new CompositionContainer(new TypeCatalog(typeof(SubjectSubscriptionService), typeof(BehaviorSubjectSubscriptionService),
                typeof(ReplaySubjectSubscriptionService), typeof(AsyncSubjectSubscriptionService), typeof(EdbPreferenceService)), true);
            var previous = ServiceManager.Container;
            ServiceManager.Container = container;
            try
            {
                var host = new ChartHost();
                ServiceManager.SatisfyImportsOnce(host);

                Assert.IsType<SubjectSubscriptionService>(host.Subjects);
                Assert.IsType<BehaviorSubjectSubscriptionService>(host.States);
                // The exports are shared, so publisher and subscriber meet on one service.
                Assert.Same(host.Subjects, ServiceManager.GetInstance<ISubjectSubscriptionService>());
                Assert.IsType<EdbPreferenceService>(ServiceManager.GetExport<IPreferenceService>().Value);
                Assert.IsType<AsyncSubjectSubscriptionService>(ServiceManager.GetInstance<IAsyncSubjectSubscriptionService>());
            }
            finally
            {
                // Container is static, so the original is put back even when an assertion fails.
                ServiceManager.Container = previous;
            }
        }
    }
}
