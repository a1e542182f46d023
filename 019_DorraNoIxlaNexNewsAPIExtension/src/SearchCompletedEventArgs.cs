/*
 * Delivers the result of one search page to SearchCompleted handlers of ISearch: the headlines,
 * error and cancel flags, an error message, whether a further page exists, the caller's token, the
 * search name and a count of today's items. The constructor fixes all values, and read-only
 * properties expose them.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
	public class SearchCompletedEventArgs : System.EventArgs
	{
		private System.Collections.Generic.List<IHeadline> m_Headlines;
		private bool m_Error;
		private bool m_Cancelled;
		private bool m_IsNextPageAvailable;
		private string m_ErrMessage;
		private object m_UserToken;
        private string m_Name;
        private int m_TodaysCount;

		public SearchCompletedEventArgs(System.Collections.Generic.List<IHeadline> hls, bool err, bool cancelled, string errmsg, bool isNextPageAvailable, object usertoken, string name, int todaysCount)
		{
			m_Headlines = hls;
			m_Error = err;
			m_Cancelled = cancelled;
			m_IsNextPageAvailable = isNextPageAvailable;
			m_ErrMessage = errmsg;
			m_UserToken = usertoken;
            m_Name = name;
            m_TodaysCount = todaysCount;
		}

		/// <summary>
		/// Returns the list passed in, not a copy, so changes made by one handler are seen by
		/// others reading the same args.
		/// </summary>
		public System.Collections.Generic.List<IHeadline> Headlines
		{
			get
			{
				return m_Headlines;
			}
		}

		public bool Error
		{
			get
			{
				return m_Error;
			}
		}

		public string ErrMessage
		{
			get
			{
				return m_ErrMessage;
			}
		}

		public object UserToken
		{
			get
			{
				return m_UserToken;
			}
		}

        public bool Cancelled
        {
            get
            {
                return m_Cancelled;
            }
        }

        public bool IsNextPageAvailable
		{
			get
			{
				return m_IsNextPageAvailable;
			}
		}

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public int TodaysCount
        {
            get
            {
                return m_TodaysCount;
            }
        }
	}
}
