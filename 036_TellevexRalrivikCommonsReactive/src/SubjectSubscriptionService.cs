/*
 * Keeps one plain Subject per event type in a lock-guarded dictionary shared by GetEvent and
 * Publish. GetEvent creates the subject on first request. Publish forwards a value only to
 * observers subscribed at that moment, and does nothing when no GetEvent for the type has run yet.
 */
using System;
using System.Collections.Generic;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;

namespace Tellevex.Ralrivik.Commons.Reactive
{
	[ExportService(typeof(ISubjectSubscriptionService), Name = "Subject Pub/Sub")]
	public class SubjectSubscriptionService : ISubjectSubscriptionService
	{
		public IObservable<TEvent> GetEvent<TEvent>()
		{
			ISubject<TEvent> subject;

			lock (this._lock)
			{
				if (this._subjects.ContainsKey(typeof(TEvent)))
				{
					object value;
					this._subjects.TryGetValue(typeof(TEvent), out value);
					if (value == null)
					{
						subject = new Subject<TEvent>();
						this._subjects.Add(typeof(TEvent), subject);
					}
					else
					{
						subject = (ISubject<TEvent>)value;
					}
				}
				else
				{
					subject = new Subject<TEvent>();
					this._subjects.Add(typeof(TEvent), subject);
				}
			}
			// AsObservable stops callers from casting the result back to the subject and
			// publishing through it directly.
			return subject.AsObservable();
		}

		public void Publish<TEvent>(TEvent @event)
		{
			object subject;

			bool found;

			lock (this._lock)
			{
				found = this._subjects.TryGetValue(typeof(TEvent), out subject);
			}
			if (found)
			{
				((ISubject<TEvent>)subject).OnNext(@event);
			}
		}

		readonly object _lock = new object();
		readonly Dictionary<Type, object> _subjects = new Dictionary<Type, object>();
	}
}
