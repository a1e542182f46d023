/*
 * Reads one story asynchronously by resource ID, with style sheet and chain options, and reports
 * the text through StoryCompleted with StoryCompletedEventArgs. CancelRead is the matching cancel
 * call.
 */
using System;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface IStory : System.IDisposable
    {
        string ResourceID
        {
            set;
            get;
        }

        string StyleSheet
        {
            set;
            get;
        }

        bool ShowChain
        {
            set;
            get;
        }

        bool ReadStoryAsync(string rid, object userToken);

        event System.EventHandler<StoryCompletedEventArgs> StoryCompleted;

        void CancelRead();

        object Tag
        {
            set;
            get;
        }

    }
}
