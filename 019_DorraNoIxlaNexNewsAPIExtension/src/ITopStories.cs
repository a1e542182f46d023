/*
 * Fetches top stories asynchronously and reports through RetrieveCompleted with
 * TopStoriesEventArgs. CancelAsync is the matching cancel call.
 */
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public interface ITopStories : System.IDisposable
    {
        bool RetrieveAsync(object userToken);

        void CancelAsync();
        
        object Tag
        {
            get;
            set;
        }
        
        event System.EventHandler<TopStoriesEventArgs> RetrieveCompleted;
    }
}
