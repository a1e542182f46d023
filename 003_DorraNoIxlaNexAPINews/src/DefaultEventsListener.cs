/*
 * Adds nothing to EventsListener; it only passes the log folder through to the base constructor.
 */
namespace DorraNo.IxlaNex.API.News
{
    internal class DefaultEventsListener:EventsListener
    {
        
        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="logFolder">The Log Folder</param>
        public DefaultEventsListener(string logFolder):base(logFolder)
        {
       
        }
        


    }
}
