using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// base interface for all retrieval calls (StoryRead, TopStories...) 
    /// </summary>
    public interface IResourceRetrieval : IDisposable
    {
        // the name of the resource to retrieve (i.e. 00006120.T2)
        string ResourceName { get; set;}

        // start the retrieve operation
        void StartRetrieveAsync(object userToken);
        /// <summary>
        /// Timeout is in milliseconds as an unsigned value, so a negative duration cannot be
        /// passed.
        /// </summary>
        void StartRetrieveAsync(object userToken, UInt32 timedOutms);
        /// <summary>
        /// This overload takes a callback for completion in addition to the Completed event
        /// declared below.
        /// </summary>
        void StartRetrieveAsync(object userToken, EventHandler<ResourceRetrievalCompletedEventArgs> callback);
        /// <summary>
        /// Combines a millisecond timeout with a completion callback; ResourceName should be set
        /// before starting, and Busy reports whether a retrieval is still running.
        /// </summary>
        void StartRetrieveAsync(object userToken, UInt32 timedOutms, EventHandler<ResourceRetrievalCompletedEventArgs> callback);

        // event for callback
        event EventHandler<ResourceRetrievalCompletedEventArgs> Completed;

        // cancel a retrieval operation   
        void Cancel();

        // indicate whether there is a retrieval operation in action
        bool Busy { get; }

        // user-define data (not used by the lib)
        object Tag { get; set;}
    }
}
