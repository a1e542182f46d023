namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions
{
    /// <summary>
    /// A part that listens to the application's messages (MessagingService subjects): Subscribe
    /// registers its observers, Unsubscribe drops them.
    /// </summary>
    public interface IMessagingListener
    {
        void Subscribe();

        void Unsubscribe();
    }
}
