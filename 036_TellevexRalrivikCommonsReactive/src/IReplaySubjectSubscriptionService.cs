namespace Tellevex.Ralrivik.Commons.Reactive
{
	/// <summary>
	/// Publish/subscribe by event type over an Rx ReplaySubject: a subscriber first gets every event published since the first request for that type, then the later ones.
	/// </summary>
	public interface IReplaySubjectSubscriptionService : ISubjectSubscriptionService
	{
	}
}
