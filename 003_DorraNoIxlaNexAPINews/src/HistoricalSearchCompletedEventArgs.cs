/*
 * Carries the outcome of a historical news search to event handlers: the headlines found, a count
 * for today, any error, a cancelled flag, whether another page exists, the query name and the
 * caller's token. Every value is fixed by the internal constructor and exposed only through
 * read-only properties.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary> 
    /// Event arguments passed to awaiting consumers
    /// when News completes an historical search.
    /// </summary>
    public class HistoricalSearchCompletedEventArgs : System.EventArgs
    {

        #region Member Data
		private List<IHeadline> m_Headlines;
        /// <summary>
        /// The -1 initializer is always replaced by the constructor argument.
        /// </summary>
        private int m_TodayCount = -1;
        private Exception m_Error;
        private bool m_Cancelled;
        private bool m_IsNextPageAvailable;
        private String m_Name;
        private object m_UserToken;
        #endregion
        #region Constructor

        internal HistoricalSearchCompletedEventArgs(List<IHeadline> hls, int todaycount, Exception error, bool cancelled, bool isNextPageAvailable, String name, Object usertoken)
        {
            m_Headlines = hls;
            m_TodayCount = todaycount;
            m_Error = error;
            m_Cancelled = cancelled;
            m_IsNextPageAvailable = isNextPageAvailable;
            m_Name = name;
            m_UserToken = usertoken;
        }
        #endregion
        #region Attribute Accessors
        /// <summary>
        /// Returns the same list reference the constructor received, so a handler that changes it
        /// changes what every other handler of the same args sees.
        /// </summary>
        public List<IHeadline> Headlines
        {
            get { return m_Headlines; }
        }

        public Exception Error
        {
            get { return m_Error; }
        }

        public Object UserToken
        {
            get { return m_UserToken; }
        }

        public bool Cancelled
        {
            get { return m_Cancelled; }
        }

        public bool IsNextPageAvailable
        {
            get { return m_IsNextPageAvailable; }
        }

        public int TodayCount
        {
            get { return m_TodayCount; }
        }

        /// <summary>
        /// Name of the query that produced these results.
        /// </summary>
        public String Name
        {
            get { return m_Name; }
        }

        #endregion
    }
}
