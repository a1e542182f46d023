using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Top stories retrieval (see IResourceRetrieval for base retrieval methods)
    /// </summary>
    public interface ITopStories : IDisposable
    {
        // start the retrieve operation
        void RetrieveAsync(object userToken);
        /// <summary>
        /// Timeout is in milliseconds and unsigned, so zero is the smallest value accepted.
        /// </summary>
        void RetrieveAsync(object userToken, UInt32 timedOutms);
        void RetrieveAsync(object userToken, EventHandler<TopStoriesCompletedEventArgs> callback);
        /// <summary>
        /// Combines a millisecond timeout with a completion callback whose arguments match the
        /// Completed event.
        /// </summary>
        void RetrieveAsync(object userToken, UInt32 timedOutms, EventHandler<TopStoriesCompletedEventArgs> callback);

        // cancel a retrieval operation   
        void Cancel();
        
        // indicate whether there is a retrieval operation in action
        bool Busy { get; }

        // user-define data (not used by the lib)
        object Tag { get; set;}

        // event for callback
        event EventHandler<TopStoriesCompletedEventArgs> Completed;
    }
}
