/*
 * Delivers the result of a top stories retrieval to RetrieveCompleted handlers of ITopStories: the
 * headlines, error and cancel flags, an error message and the caller's token. Values are set once
 * in the constructor and only read afterwards.
 */
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public class TopStoriesEventArgs : System.EventArgs
    {
        private System.Collections.Generic.List<IHeadline> m_Headlines;
        private bool m_Error;
        private bool m_Cancelled;
        private string m_ErrMessage;
        private object m_UserToken;

        public TopStoriesEventArgs(System.Collections.Generic.List<IHeadline> hls, bool err, bool cancelled, string errmsg, object usertoken)
        {
            m_Headlines = hls;
            m_Error = err;
            m_Cancelled = cancelled;
            m_ErrMessage = errmsg;
            m_UserToken = usertoken;
        }

        /// <summary>
        /// Hands out the list given to the constructor, so one handler's edits show in what later
        /// handlers read.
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
    }
}
