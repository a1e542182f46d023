/*
 * Contract for type-keyed publish/subscribe: observe events of a type, or publish one.
 */
using System;

namespace Tellevex.Ralrivik.Commons.Reactive
{
	public interface ISubjectSubscriptionService
	{
		IObservable<TEvent> GetEvent<TEvent>();
		void Publish<TEvent>(TEvent @event);
	}
}
