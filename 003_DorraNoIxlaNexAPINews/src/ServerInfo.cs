/*
 * Holds server-wide settings fixed at construction: filter maximum length, historical depth, time
 * zone name, and the lists of all wires and all topic codes. There are no setters, but the two
 * list properties return the stored list references, so every reader sees changes made through
 * them.
 */
using System.Collections.Generic;


namespace DorraNo.IxlaNex.API.News
{
    internal class ServerInfo : IServerInfo
    {
        /// <summary>
        /// Stores both lists as passed, without copying them.
        /// </summary>
        public ServerInfo(int maxlength, int depth, string timezonename, List<IWireInfo> allwires, List<ITopicCode> allcodes)
        {
            m_FilterMaxLength = maxlength;
            m_HistoricalDepth = depth;
            m_ServerTimeZoneName = timezonename;
            m_AllWires = allwires;
            m_AllCodes = allcodes;
        }

        #region IServerInfo Members

        public int FilterMaxLength
        {
            get { return m_FilterMaxLength; }
        }

        public int HistoricalDepth
        {
            get { return m_HistoricalDepth; }
        }

        public string ServerTimeZoneName
        {
            get { return m_ServerTimeZoneName; }
        }

        public System.Collections.Generic.List<IWireInfo> AllWires
        {
            get { return m_AllWires; }
        }

        public System.Collections.Generic.List<ITopicCode> AllCodes
        {
            get { return m_AllCodes; }
        }

        #endregion

        #region private members

        private int m_FilterMaxLength;
        private int m_HistoricalDepth;
        private string m_ServerTimeZoneName;
        private List<IWireInfo> m_AllWires;
        private List<ITopicCode> m_AllCodes;

        #endregion
    }
}
