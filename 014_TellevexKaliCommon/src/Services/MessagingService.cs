/*
 * Shared publish/subscribe hub for message type T, with one lazily created instance per closed
 * type. Observers join through Subscribe and get every value passed to NotifyObservers through
 * OnNext. Disposing the returned token removes the observer again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.Kali.Common.Services
{
    /// <summary>
    /// Common class to deal with events that are required to be exchanged  between two unrelated apis and to separte then
    /// </summary>
    public sealed class MessagingService<T> : IObservable<T>
    {
        private List<IObserver<T>> observers;
        /// <summary>
        /// This is a static field in a generic class, so MessagingService&lt;int&gt; and
        /// MessagingService&lt;string&gt; hold separate instances.
        /// </summary>
        private static MessagingService<T> _inst;

        private MessagingService()
        {
            observers = new List<IObserver<T>>();
        }

        public static MessagingService<T> Instance
        {
            get
            {
                if (_inst == null)
                {
                    _inst = new MessagingService<T>();
                }
                return _inst;
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            // Duplicate observers are ignored, but each call still returns a token, and disposing
            // any of those tokens removes the single entry.
            if (!observers.Contains(observer))
                observers.Add(observer);
            return new Unsubscribe(observers, observer);
        }

        public void NotifyObservers(T s)
        {
            // The loop runs over a snapshot, so observers may unsubscribe inside OnNext; OnError
            // and OnCompleted are never called.
            foreach (IObserver<T> subscriber in observers.ToList())
                subscriber.OnNext(s);
        }

        private class Unsubscribe : IDisposable
        {
            private List<IObserver<T>> observers;
            private IObserver<T> observer;

            public Unsubscribe(List<IObserver<T>> observers, IObserver<T> observer)
            {
                this.observers = observers;
                this.observer = observer;
            }

            public void Dispose()
            {
                if (observer != null)
                    observers.Remove(observer);
            }
        }
    }
}
