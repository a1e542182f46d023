namespace Tellevex.Ralrivik.Commons.Reactive
{
	/// <summary>
	/// Publish/subscribe by event type over an Rx BehaviorSubject: a subscriber first gets the latest event published (or the default value), then the later ones.
	/// </summary>
	public interface IBehaviorSubjectSubscriptionService : ISubjectSubscriptionService
	{
	}
}
