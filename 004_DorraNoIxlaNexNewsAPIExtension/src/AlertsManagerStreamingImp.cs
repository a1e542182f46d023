/*
 * Adapts a streaming-library alert manager to the IStreamingManager interface. Each library alert
 * is wrapped in an AlertStreamingImp when asked for. Both the manager and its alerts carry a Tag
 * that links a library object back to its wrapper. The constructor stores itself in the manager's
 * Tag, and an alert wrapper already held in an alert's Tag is reused rather than rebuilt. Slot
 * counts and UID checks pass straight through to the library manager.
 */
using System.Collections.Generic;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    internal class AlertsManagerStreamingImp : IStreamingManager
    {
        private DorraNo.IxlaNex.API.News.IAlertMgr m_AlertsMgr;

        internal AlertsManagerStreamingImp(DorraNo.IxlaNex.API.News.IAlertMgr alertsMgr)
        {
            m_AlertsMgr = alertsMgr;
            // Storing this wrapper in the library manager's Tag is what lets
            // NewsTrade.StreamingMgr find and reuse it on later calls instead of building a new
            // one.
            m_AlertsMgr.Tag = this;
        }

        #region IStreamingManager Members
        public IStreaming CreateStreamingObject()
        {
            DorraNo.IxlaNex.API.News.IAlert alert = m_AlertsMgr.CreateAlertObject();
            if (null == alert)
            {
                return null;
            }

            return new AlertStreamingImp(alert);
        }

        public IStreaming CreateStreamingObject(string uid)
        {
            DorraNo.IxlaNex.API.News.IAlert alert = m_AlertsMgr.CreateAlertObject(uid);
            if (null == alert)
            {
                return null;
            }

            // A non-null Tag is returned through the as cast. Only an alert with no Tag at all
            // gets a fresh wrapper, and that wrapper is not written back to the Tag here.
            IStreaming streaming = alert.Tag as IStreaming;
            if (null == alert.Tag)
            {
                streaming = new AlertStreamingImp(alert);
            }

            return streaming;
        }

        public IStreaming StreamingObject(string uid)
        {
            DorraNo.IxlaNex.API.News.IAlert alert = m_AlertsMgr.GetAlertObjectByUID(uid);
            if (null == alert)
            {
                return null;
            }

            // Same lookup as above. The new wrapper is not stored in the alert's Tag, so two calls
            // on an untagged alert yield two distinct wrappers.
            IStreaming streaming = alert.Tag as IStreaming;
            if (null == alert.Tag)
            {
                streaming = new AlertStreamingImp(alert);
            }

            return streaming;
        }


        public bool IsUIDInUse(string uid)
        {
            return m_AlertsMgr.UIDInUse(uid);
        }

        public bool IsUIDAllow(string uid)
        {
            return true;        // no such check in streaming mode
        }

        public bool IsSlotAvailable
        {
            get
            {
                return m_AlertsMgr.AnyAvailable;
            }
        }

        public bool IsAllSlotCleared
        {
            get
            {
                return m_AlertsMgr.AllAllowedAvailable;
            }
        }

        public uint SlotAllowed
        {
            get
            {
                return (uint)m_AlertsMgr.TotalAllowed;
            }
        }

        public uint SlotInUse
        {
            get
            {
                return (uint)m_AlertsMgr.TotalInUse;
            }
        }

        public List<IStreaming> StreamingObjects
        {
            get
            {
                // A fresh list is built on each get. Untagged alerts get a wrapper stored in their
                // Tag, so later reads return the same wrapper objects for them.
                List<IStreaming> streams = new List<IStreaming>();
                IStreaming streaming = null;
                foreach (var alert in m_AlertsMgr.GetAlertObjects())
                {
                    streaming = alert.Tag as IStreaming;
                    if (null == streaming)
                    {
                        streaming = new AlertStreamingImp(alert);
                        alert.Tag = streaming;
                    }

                    streams.Add(streaming);
                }

                return streams;
            }
        }

        public event System.EventHandler<StreamingObjectChangedEventArgs> StreamingObjectChanged;

        #endregion
    }
}
