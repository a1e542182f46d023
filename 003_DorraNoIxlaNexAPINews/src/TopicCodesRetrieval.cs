/*
 * Fetches the news service's topic code list. Retrieve subscribes to the message context's
 * NewMessage event and sends this object as the request. The reply is parsed from XML into
 * TopicCode objects, and OnCompleted then unsubscribes, closes the context and raises Completed.
 * Error replies and unparseable XML both end with an empty list and an empty error message, so
 * Completed never reports an error. Cancel detaches and closes the context, after which a late
 * reply is dropped; m_SyncLock serialises Retrieve, Cancel and reply handling.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Result of a topic code retrieval; IsError is true only when the error message is non-empty.
    /// </summary>
    internal class TopicCodesRetrievalEventArgs : EventArgs
    {
        private List<ITopicCode> m_AllTopicCodes;
        private String m_ErrMsg;

        public TopicCodesRetrievalEventArgs(List<ITopicCode> allTopicCodes, String errmsg)
        {
            m_AllTopicCodes = allTopicCodes;
            m_ErrMsg = errmsg;
        }

        public List<ITopicCode> AllTopicCodes
        {
            get { return m_AllTopicCodes; }
        }

        public String ErrMessage
        {
            get { return m_ErrMsg; }
        }

        public bool IsError
        {
            get
            {
                return (!String.IsNullOrEmpty(m_ErrMsg));
            }
        }
    }

    internal class TopicCodesRetrieval : IMessageElement
    {
        #region Member Data
        IMessageContext m_MessageContext;

        private String m_CommandData;
        private int m_AcctNumb;

        private Object m_SyncLock = new Object();
        private IEventLogger m_Logger;
        #endregion
        #region Constructor

        public TopicCodesRetrieval(int acctNumb, IEventLogger logger)
        {
            m_Logger = logger;
            m_AcctNumb = acctNumb;
            m_CommandData = m_AcctNumb.ToString();
        }
        #endregion

        #region Public Member Functions

        public void Retrieve(IMessageContext msgContext)
        {
            lock (m_SyncLock)
            {
                // Storing the context before subscribing, under the lock that OnNewMessage also
                // takes, makes sure a reply handler finds m_MessageContext set.
                m_MessageContext = msgContext;
                m_MessageContext.NewMessage += new EventHandler<Message>(OnNewMessage);
                m_MessageContext.SendMessage(this);
            }
        }

        public void Cancel()
        {
            lock (m_SyncLock)
            {
                if (m_MessageContext != null)
                {
                    // Removing through a new delegate works because C# matches delegates by target
                    // and method, not by instance.
                    m_MessageContext.NewMessage -= new EventHandler<Message>(OnNewMessage);
                    m_MessageContext.Close();
                    m_MessageContext = null;
                }                 
            }
        }

        private void OnNewMessage(object sender, Message e)
        {
            lock (m_SyncLock)
            {
                // Reply data is logged before the cancellation check, so replies that arrive after
                // Cancel are still logged.
                m_Logger.LogInfo(ModuleLogID.TopicCodesRetrieval, e.Data);

               if (m_MessageContext == null)
                {
                    //Cancelled
                    return;
                }
                // An error reply still completes with an empty list and an empty error, so Login
                // sees success with no topic codes.
                if (e.Error == true)
                {
                    List<ITopicCode> allTopicCodes = new List<ITopicCode>();
                    OnCompleted(new TopicCodesRetrievalEventArgs(allTopicCodes, ""));
                    return;
                }

                List<ITopicCode> topicCodes = ProcessResponse(e.Data);
                OnCompleted(new TopicCodesRetrievalEventArgs(topicCodes, ""));
            }
        }

        /// <summary>
        /// Expects a root element whose every child has CodeName and Description elements, and
        /// creates one TopicCode per child. Any exception, such as malformed XML or a missing
        /// element, is swallowed, and the codes added before the failure are returned. Example: if
        /// the second of three children lacks Description, the result holds one code.
        /// </summary>
        private static List<ITopicCode> ProcessResponse(String response) 
        {
            List<ITopicCode> tc = new List<ITopicCode>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the parser does not fetch external resources such as DTDs or
                // entities that the response refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(response);
                XmlElement rootNode = xmlDoc.DocumentElement;

                foreach (XmlNode childNode in rootNode.ChildNodes)
                {
                    String codename = childNode["CodeName"].InnerText;
                    String description = childNode["Description"].InnerText;
                    TopicCode itc = new TopicCode(codename, description);
                    tc.Add(itc);
                }
            }
            catch (Exception)
            {
            }
           
            return tc;
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised when news Topic codes retrieval has completed.
        /// </summary>
        public event EventHandler<TopicCodesRetrievalEventArgs> Completed;

        /// <summary>
        /// Called under m_SyncLock only after OnNewMessage has checked that m_MessageContext is
        /// non-null; Completed handlers run while the lock is held.
        /// </summary>
        private void OnCompleted(TopicCodesRetrievalEventArgs e)
        {
            m_MessageContext.NewMessage -= new EventHandler<Message>(OnNewMessage);
            m_MessageContext.Close();
            m_MessageContext = null;
           
            if (Completed != null)
            {
                Completed(this, e);
            }
        }

        #endregion
        #region IMessageElement Members

        private String Command
        {
            get
            {
                return "F";
            }
        }

        public int AccountNumb
        {
            get
            {
                return m_AcctNumb;
            }
        }

        public QuipHeader.QuipPort Port
        {
            get
            {
                return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT;
            }
        }

        public byte HeaderCommand
        {
            get
            {
                return 0;
            }
        }

        public bool SpecialFlag
        {
            get
            {
                return false;
            }
        }

        public byte[] Payload
        {
            get
            {
                String commandData = "client/TopicCodeList.xml";
                // The request is always "F client/TopicCodeList.xml" whatever the account.
                // ASCIIEncoding.UTF8 is the inherited static UTF-8 encoding, not ASCII.
                return System.Text.ASCIIEncoding.UTF8.GetBytes(Command + " " + commandData);
            }
        }

        public int ChannelID
        {
            // The channel ID is discarded; this request does not use it.
            set
            {
                //ignored!!!
            }
        }

        #endregion
    }
}
