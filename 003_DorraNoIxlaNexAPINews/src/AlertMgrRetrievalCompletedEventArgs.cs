/*
 * Reports the outcome of an alert retrieval: an error, the alerts in use, the allowed maximum and
 * the caller's token, plus counts derived from these. TotalInUse is Alerts.Count, so it and every
 * count built on it need a non-null Alerts.
 */
using System;
using System.Collections.Generic;

namespace DorraNo.IxlaNex.API.News
{
    public class AlertMgrRetrievalCompletedEventArgs : EventArgs
    {
        internal AlertMgrRetrievalCompletedEventArgs(Exception error, List<IAlert> alerts, int totalallowed, object usertoken)
        {
            m_Error = error;
            m_Alerts = alerts;
            m_TotalAllowed = totalallowed;
            m_UserToken = usertoken;
        }

        public Exception Error
        {
            get { return m_Error; }
        }

        public object UserToken
        {
            get { return m_UserToken; }
        }

        public List<IAlert> Alerts
        {
            get { return m_Alerts; }
        }

        public int TotalAllowed
        {
            get { return m_TotalAllowed; }
        }

        /// <summary>
        /// Allowed minus in use; for example, 10 allowed with 3 alerts gives 7.
        /// </summary>
        public int TotalAvailable
        {
            get { return TotalAllowed - TotalInUse; }
        }

        public int TotalInUse
        {
            get { return Alerts.Count; }
        }

        /// <summary>
        /// False whenever nothing is allowed, even with no alerts; otherwise true only when no
        /// alert is in use.
        /// </summary>
        public bool AllAllowedAvailable
        {
            get { return ((TotalAllowed == 0) ? false : (TotalInUse == 0)); }
        }

        public bool AnyAvailable
        {
            get { return (TotalAllowed == 0) ? false : (TotalAvailable != 0); }
        }

        private Exception m_Error;
        private List<IAlert> m_Alerts;
        private int m_TotalAllowed;
        private object m_UserToken;
    }
}
