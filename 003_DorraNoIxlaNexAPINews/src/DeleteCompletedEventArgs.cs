/*
 * Hands back to whoever started a delete the stored Error, the UID of the item and the token
 * passed in, so that one handler can match results to requests.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    public class DeleteCompletedEventArgs : EventArgs
    {
        internal DeleteCompletedEventArgs(Exception error, string uid, object usertoken)
        {
            m_Error = error;
            m_UID = uid;
            m_UserToken = usertoken;
        }

        public Exception Error
        {
            get { return m_Error; }
        }

        public string UID
        {
            get { return m_UID; }
        }

        public object UserToken
        {
            get { return m_UserToken; }
        }

        private Exception m_Error;
        private string m_UID;
        private object m_UserToken;
    }
}
