using System;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Story Read retrieval (see IResourceRetrieval for base retrieval methods)
    /// </summary>
    public interface IStoryRead : IDisposable
    {
        // indicate whether the retrieved story should be cut into chunks if its size is larger than 
        // 8k. Useful for multi-media story. (Default is no cut)
        bool ChunkingEnabled { get; set;}
        
        // ID of the story to retrieve
        string ResourceID { get; set;}
        
        // set the StyleSheet for NewsML parsing
        string StyleSheet { get; set;}

        // indicate whether previous releases of stories should be also retrieved (default is true)
        bool ShowChain { get; set;}

        // start the retrieve operation
        void StartReadAsync(object userToken);
        /// <summary>
        /// Timeout is in milliseconds and unsigned; ResourceID should be set before the read
        /// starts.
        /// </summary>
        void StartReadAsync(object userToken, UInt32 timedOutms);
        /// <summary>
        /// The callback receives StoryReadCompletedEventArgs, the same argument type as the
        /// Completed event.
        /// </summary>
        void StartReadAsync(object userToken, EventHandler<StoryReadCompletedEventArgs> callback);
        /// <summary>
        /// ChunkingEnabled, StyleSheet and ShowChain shape the read, so set them before starting;
        /// Busy reports whether a read is still running.
        /// </summary>
        void StartReadAsync(object userToken, UInt32 timedOutms, EventHandler<StoryReadCompletedEventArgs> callback);

        // event for callback
        event EventHandler<StoryReadCompletedEventArgs> Completed;

        // cancel a retrieval operation   
        void Cancel();

        // indicate whether there is a retrieval operation in action 
        bool Busy { get; }

        // user-define data (not used by the lib)
        object Tag { get; set; }
    }
}
