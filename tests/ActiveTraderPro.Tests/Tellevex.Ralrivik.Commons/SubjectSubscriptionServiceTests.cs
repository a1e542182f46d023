/*
 * Contrasts the three subscription services by what a subscriber receives of events published
 * before and after it subscribes. Plain subjects give only later events, behavior subjects also
 * give the latest earlier one, and replay subjects give every event since the event type was first
 * requested.
 */
using System;
using System.Collections.Generic;
using Tellevex.Ralrivik.Commons.Reactive;
using Xunit;

namespace ActiveTraderPro.Tests.Ralrivik
{
    public class SubjectSubscriptionServiceTests
    {
        private class ChartChanged
        {
            public string Symbol;
        }

        private static List<string> Listen(ISubjectSubscriptionService service)
        {
            var seen = new List<string>();
            // Each GetEvent call makes a new subscription; a null event is recorded as null rather
            // than throwing.
            service.GetEvent<ChartChanged>().Subscribe(change => seen.Add(change == null ? null : change.Symbol));
            return seen;
        }

        [Fact]
        public void SubscribersGetWhatIsPublishedAfterThey()
        {
            var service = new SubjectSubscriptionService();
            // Published before anyone listens, so no subscriber ever sees it.
            service.Publish(new ChartChanged { Symbol = "EARLY" });
            var first = Listen(service);
            var second = Listen(service);
            service.Publish(new ChartChanged { Symbol = "IBM" });

            Assert.Equal(new[] { "IBM" }, first);
            Assert.Equal(new[] { "IBM" }, second);
        }

        [Fact]
        public void ALateBehaviorSubscriberGetsTheLatestEvent()
        {
            var service = new BehaviorSubjectSubscriptionService();
            service.Publish(new ChartChanged { Symbol = "IBM" });
            service.Publish(new ChartChanged { Symbol = "AAPL" });

            Assert.Equal(new[] { "AAPL" }, Listen(service));
            // Before anything is published a subscriber gets the default value.
            var other = new List<int>();
            service.GetEvent<int>().Subscribe(other.Add);
            Assert.Equal(new[] { 0 }, other);
        }

        [Fact]
        public void ALateReplaySubscriberGetsEveryEventSinceTheFirstRequest()
        {
            var service = new ReplaySubjectSubscriptionService();
            // Nothing has requested ChartChanged yet, so this event is not kept for replay.
            service.Publish(new ChartChanged { Symbol = "DROPPED" });
            var first = Listen(service);
            service.Publish(new ChartChanged { Symbol = "IBM" });
            service.Publish(new ChartChanged { Symbol = "AAPL" });

            // The second listener subscribes after both events and still receives them in publish
            // order.
            Assert.Equal(new[] { "IBM", "AAPL" }, Listen(service));
            Assert.Equal(new[] { "IBM", "AAPL" }, first);
        }
    }
}
