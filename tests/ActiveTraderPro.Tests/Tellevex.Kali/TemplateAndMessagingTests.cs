/*
 * Tests the template engine's placeholder forms: a plain key, a list index, a property path, a
 * null value and an absent key. It also tests per-subscriber delivery in MessagingService<int>,
 * including a duplicate subscription and unsubscribing by disposal.
 */
using System;
using System.Collections.Generic;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Xunit;

namespace ActiveTraderPro.Tests.Kali
{
    public class TemplateAndMessagingTests
    {
        private class Account
        {
            public string Number { get; set; }
        }

        [Fact]
        public void TheTemplateEngineFillsKeysIndexesAndProperties()
        {
            var values = new Dictionary<string, object>
            {
                { "ID", "u1" },
                { "LEGS", new List<string> { "A", "B" } },
                { "ACCOUNT", new Account { Number = "X123" } },
                { "NONE", null }
            };

            // Placeholders sit between @ signs. LEGS[1] indexes the list to B and ACCOUNT.Number
            // reads the property. A null value and a key missing from the dictionary both become
            // empty text.
            string text = new SimpleTemplateEngine().ProcessTemplate("id=@ID@&leg=@LEGS[1]@&acc=@ACCOUNT.Number@&n=@NONE@&m=@MISSING@", values);

            Assert.Equal("id=u1&leg=B&acc=X123&n=&m=", text);
        }

        private class Collector : IObserver<int>
        {
            public readonly List<int> Seen = new List<int>();
            public void OnNext(int value) { Seen.Add(value); }
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }

        [Fact]
        public void MessagesReachEachSubscriberOnceUntilItUnsubscribes()
        {
            var first = new Collector();
            var second = new Collector();
            IDisposable firstSubscription = MessagingService<int>.Instance.Subscribe(first);
            // Subscribing the same observer again must not double its deliveries; the returned
            // handle is dropped.
            MessagingService<int>.Instance.Subscribe(first);
            IDisposable secondSubscription = MessagingService<int>.Instance.Subscribe(second);

            MessagingService<int>.Instance.NotifyObservers(1);
            // Disposing the first handle removes the observer fully, although it was subscribed
            // twice, so it sees only 1.
            firstSubscription.Dispose();
            MessagingService<int>.Instance.NotifyObservers(2);
            secondSubscription.Dispose();
            // After both disposals, 3 reaches nobody.
            MessagingService<int>.Instance.NotifyObservers(3);

            Assert.Equal(new[] { 1 }, first.Seen);
            Assert.Equal(new[] { 1, 2 }, second.Seen);
        }
    }
}
