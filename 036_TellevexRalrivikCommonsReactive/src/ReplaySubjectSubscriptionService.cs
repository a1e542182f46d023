/*
 * Keeps one ReplaySubject per event type in a lock-guarded dictionary. GetEvent creates the
 * subject on first request and returns a read-only view of it. Publish pushes into the subject
 * only if it exists, so values sent before the first GetEvent for a type are dropped. Values sent
 * after that are buffered and replayed in full to each later subscriber.
 */
using System;
using System.Collections.Generic;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using System.Reactive.Subjects;
using System.Reactive;
using System.Reactive.Linq;

namespace Tellevex.Ralrivik.Commons.Reactive
{
	[ExportService(typeof(IReplaySubjectSubscriptionService), Name = "Replay Subject Pub/Sub")]
	public class ReplaySubjectSubscriptionService : IReplaySubjectSubscriptionService
	{
		public IObservable<TEvent> GetEvent<TEvent>()
		{
			ISubject<TEvent> replaySubject;

			lock (this._lock)
			{
				if (this._subjects.ContainsKey(typeof(TEvent)))
				{
					object value;
					this._subjects.TryGetValue(typeof(TEvent), out value);
					if (value == null)
					{
						replaySubject = new ReplaySubject<TEvent>();
						this._subjects.Add(typeof(TEvent), replaySubject);
					}
					else
					{
						replaySubject = (ISubject<TEvent>)value;
					}
				}
				else
				{
					// No buffer size or time window is given, so every published value is kept for
					// the life of the service.
					replaySubject = new ReplaySubject<TEvent>();
					this._subjects.Add(typeof(TEvent), replaySubject);
				}
			}
			return replaySubject.AsObservable();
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
