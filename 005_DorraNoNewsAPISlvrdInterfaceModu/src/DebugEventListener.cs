/*
 * Event listener that passes its event selection and timestamp flag to the base class and writes
 * nothing for any message.
 */
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    public class DebugEventListener : EventListener
    {
        public DebugEventListener(EventType events, bool timestamp) : base(events, timestamp) { }

        protected override void WriteLine(string eventmsg)
        {
        }
    }
}
