/*
 * Holds limits reported by the server: the history depth, the server time-zone name, and a filter
 * string length limit that is reported net of command overhead.
 */
using System;


using DorraNo.IxlaNex.NewsAPI;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    public class ServerInfo : IServerInfo
    {
        public ServerInfo(uint depth, string zonename, uint limit) 
        {
            m_HistoricalDepth = depth;
            m_ServerTimeZoneName = zonename;
            m_FilterStringLengthLimit = limit;
        }

        /// <summary>
        /// These initial values are always overwritten by the constructor.
        /// </summary>
        private uint m_HistoricalDepth = 60;
        private string m_ServerTimeZoneName = String.Empty;
        private uint m_FilterStringLengthLimit;
        public  uint HistoricalDepth { get { return m_HistoricalDepth; } }
        public  string ServerTimeZoneName { get { return m_ServerTimeZoneName; } }
        public uint FilterStringLengthLimit
        {
            get
            {
                // Subtracts the 300-character overhead, floored at zero so the unsigned result
                // cannot wrap; 9216 gives 8916, while 200 gives 0.
                if (m_FilterStringLengthLimit >= CommandOverHeadLength)
                    return m_FilterStringLengthLimit - CommandOverHeadLength;
                else
                    return 0;
            }
        }
        private static uint CommandOverHeadLength = 300; // 100 for the command, 200 for the prety printing.
    }
}
