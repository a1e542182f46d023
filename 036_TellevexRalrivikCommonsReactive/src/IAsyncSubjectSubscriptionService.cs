namespace Tellevex.Ralrivik.Commons.Reactive
{
	/// <summary>
	/// Publish/subscribe by event type over an Rx AsyncSubject: a subscriber gets only the last event published before the subject completes.
	/// </summary>
	public interface IAsyncSubjectSubscriptionService : ISubjectSubscriptionService
	{
	}
}
