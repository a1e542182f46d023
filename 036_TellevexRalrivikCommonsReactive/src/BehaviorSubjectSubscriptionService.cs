/*
 * Keeps one BehaviorSubject per event type in a lock-guarded dictionary that both methods may
 * fill. GetEvent returns a read-only view whose subscribers get the current value at once, then
 * each new value after it. Publish creates the subject when it is missing and sets its current
 * value.
 */
using System;
using System.Collections.Generic;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;

namespace Tellevex.Ralrivik.Commons.Reactive
{
    [ExportService(typeof(IBehaviorSubjectSubscriptionService), Name = "Behavior Subject Pub/Sub")]
    public class BehaviorSubjectSubscriptionService : IBehaviorSubjectSubscriptionService
    {
        public IObservable<TEvent> GetEvent<TEvent>()
        {
            ISubject<TEvent> behaviorSubject;

            lock (this._lock)
            {
                if (this._subjects.ContainsKey(typeof(TEvent)))
                {
                    object value;
                    this._subjects.TryGetValue(typeof(TEvent), out value);
                    if (value == null)
                    {
                        behaviorSubject = new BehaviorSubject<TEvent>(default(TEvent));
                        this._subjects.Add(typeof(TEvent), behaviorSubject);
                    }
                    else
                    {
                        behaviorSubject = (ISubject<TEvent>)value;
                    }
                }
                else
                {
                    // The subject is seeded with default(TEvent), so a subscriber that arrives
                    // before any Publish first receives that default: null for a reference type,
                    // or 0 for an int.
                    behaviorSubject = new BehaviorSubject<TEvent>(default(TEvent));
                    this._subjects.Add(typeof(TEvent), behaviorSubject);
                }
            }
            return behaviorSubject.AsObservable();
        }

        public void Publish<TEvent>(TEvent @event)
        {
            object subject;

            lock (this._lock)
            {
                // Unlike the other services, Publish creates the subject first, so a value sent
                // before any GetEvent becomes the current value that later subscribers receive.
                if (!this._subjects.TryGetValue(typeof(TEvent), out subject))
                {
                    subject = new BehaviorSubject<TEvent>(default(TEvent));
                    this._subjects.Add(typeof(TEvent), subject);
                }
            }
            ((ISubject<TEvent>)subject).OnNext(@event);
        }

        /// <summary>
        /// Guards only the dictionary. OnNext is called after the lock is released, so subscriber
        /// callbacks run without it held.
        /// </summary>
        readonly object _lock = new object();
        readonly Dictionary<Type, object> _subjects = new Dictionary<Type, object>();
    }
}
