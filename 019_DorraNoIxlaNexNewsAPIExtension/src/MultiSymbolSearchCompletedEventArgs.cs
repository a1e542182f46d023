/*
 * Delivers the result of a multi-symbol search to Completed handlers: headlines grouped in a
 * dictionary by string key, error and cancel flags, an error message, the caller's token and the
 * search name. Headlines offers the same items as one flat list, built from the dictionary on
 * first use.
 */
using System.Collections.Generic;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public class MultiSymbolSearchCompletedEventArgs : System.EventArgs
    {
        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IHeadline>> m_HeadlinesExt;
        /// <summary>
        /// Null until Headlines is first read, then holds the flattened list for later reads.
        /// </summary>
        private System.Collections.Generic.List<IHeadline> m_Headlines;
        private bool m_Error;
        private string m_ErrMessage;
        private bool m_Cancelled;
        private object m_UserToken;
        private string m_Name;

        public MultiSymbolSearchCompletedEventArgs(
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IHeadline>> hls, 
            bool err, bool cancelled, string errmsg, 
            object usertoken,
            string name)
        {
            m_HeadlinesExt = hls;
            m_Error = err;
            m_ErrMessage = errmsg;
            m_Cancelled = cancelled;
            m_UserToken = usertoken;
            m_Name = name;
        }

        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<IHeadline>> HeadlinesExt
        {
            get
            {
                return m_HeadlinesExt;
            }
        }

        public System.Collections.Generic.List<IHeadline> Headlines
        {
            get
            {
                // The list is built once and cached. Later changes to the dictionary's lists do
                // not show in it, and changes a caller makes to the returned list persist. The
                // dictionary must not be null at this point, because the loop reads it.
                if (m_Headlines == null)
                {
                    m_Headlines = new List<IHeadline>();

                    // Order follows the dictionary's enumeration, so the items from one key stay
                    // together. Keys with empty lists add nothing.
                    foreach (KeyValuePair<string, List<IHeadline>> kvp in m_HeadlinesExt)
                    {
                        if (kvp.Value.Count > 0)
                        {
                            m_Headlines.AddRange(kvp.Value);
                        }
                    }

                }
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

        public string Name
        {
            get
            {
                return m_Name;
            }
        }
    }
}
