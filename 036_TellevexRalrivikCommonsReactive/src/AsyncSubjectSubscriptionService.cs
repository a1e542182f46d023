/*
 * Keeps one AsyncSubject per event type in a lock-guarded dictionary. GetEvent creates the subject
 * on first request and returns a read-only view of it. Publish pushes into the subject only if it
 * already exists, so a type must be requested before it is published or the value is dropped.
 */
using System;
using System.Collections.Generic;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;


namespace Tellevex.Ralrivik.Commons.Reactive
{
	[ExportService(typeof(IAsyncSubjectSubscriptionService), Name = "Asynchronous Subject Pub/Sub")]
	public class AsyncSubjectSubscriptionService : IAsyncSubjectSubscriptionService
	{
		public IObservable<TEvent> GetEvent<TEvent>()
		{
			ISubject<TEvent> asyncSubject;

			lock (this._lock)
			{
				if (this._subjects.ContainsKey(typeof(TEvent)))
				{
					object value;
					this._subjects.TryGetValue(typeof(TEvent), out value);
					if (value == null)
					{
						asyncSubject = new AsyncSubject<TEvent>();
						this._subjects.Add(typeof(TEvent), asyncSubject);
					}
					else
					{
						asyncSubject = (ISubject<TEvent>)value;
					}
				}
				else
				{
					asyncSubject = new AsyncSubject<TEvent>();
					this._subjects.Add(typeof(TEvent), asyncSubject);
				}
			}
			return asyncSubject.AsObservable();
		}

		public void Publish<TEvent>(TEvent @event)
		{
			object subject;

			bool found;
			lock (this._lock)
			{
				found = this._subjects.TryGetValue(typeof(TEvent), out subject);
			}

			// Calling OnCompleted right after OnNext makes this value the subject's single result,
			// which goes to current subscribers and is replayed to later ones. Any further Publish
			// for the same type then has no effect.
			if (found)
			{
				((ISubject<TEvent>)subject).OnNext(@event);
				((ISubject<TEvent>)subject).OnCompleted();
			}
		}

		readonly object _lock = new object();
		readonly Dictionary<Type, object> _subjects = new Dictionary<Type, object>();
	}
}
