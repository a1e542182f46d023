using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    // This enum determines of a StreamingEvent occurred when Streaming is paused or restarted
    public enum StreamingStateSubject
    {
        /// <summary>
        /// Explicit values keep Pause and Restart stable if the enum is stored or compared as an
        /// integer.
        /// </summary>
        Pause = 0, Restart = 1
    }

    public enum StreamingActions
    {
        Subscribe, Unsubscribe
    }
}
