/*
 * Carries a map from alert name to that name's parsed headlines to handlers of a headline event.
 * The constructor stores the given dictionary, and Headlines returns that same dictionary.
 */
using System;
using System.Collections.Generic;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class HeadlineAvailableEventArgs : System.EventArgs
    {
        private Dictionary<string, List<IHeadline>> m_HeadlinesMap;

        public HeadlineAvailableEventArgs(Dictionary<string, List<IHeadline>> hlmap)
        {
            m_HeadlinesMap = hlmap;
        }

        public Dictionary<string, List<IHeadline>> Headlines
        {
            get
            {
                return m_HeadlinesMap;
            }
        }
    }
}
