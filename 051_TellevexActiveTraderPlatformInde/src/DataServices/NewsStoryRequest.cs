/*
 * Names the story whose text NewsService asks the adapter to fetch.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class NewsStoryRequest
    {
        public string StoryID { get; set; }       
        public bool IsForceUpdate { get; set; }
    }
}
