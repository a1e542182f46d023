/*
 * Identifies the story to mark as read; NewsService matches on StoryID only.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class MarkStoryRequest
    {
        public string SearchKey { get; set; }
        public string StoryID { get; set; }
    }
}
