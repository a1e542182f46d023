using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.IxlaNex.NewsAPI.Interface
{
    /// <summary>
    /// The news session seen by its users: the session ID, the streaming profiles and the
    /// factories of search, story, code list and top stories objects. Each factory returns null
    /// while the session is not logged in.
    /// </summary>
    public interface INewsTrade
    {
        string SessionID { get; }

        IStreamingManager StreamingMgr { get; }

        ISearch CreateSearchObject();

        IMultiSymbolSearch CreateMultiSymbolSearchObject();

        IStory CreateStoryObject();

        ICodeListLookup CreateCodeListLookupObject();

        ITopStories CreateTopStoriesObject();
    }
}
