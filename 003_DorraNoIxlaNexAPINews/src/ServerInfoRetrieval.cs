/*
 * Requests server parameters for an account over a message context and reports them once through
 * Completed as a ServerInfoRetrievalEventArgs. Retrieve subscribes and sends the request. The
 * reply is a '|'-separated list of KEY=VALUE entries. OnNewMessage reads MAXPROFILES, MAXDISKDAYS
 * and TZ from it, filling in defaults for the last two. OnCompleted always unsubscribes and closes
 * the context, whether the call succeeded or failed, and Cancel ends the exchange early. All of
 * this runs under m_SyncLock.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Parsed server parameters. The failure paths set zero values and an empty time zone, and an
    /// error message marks the result as a failure.
    /// </summary>
    internal class ServerInfoRetrievalEventArgs : EventArgs
    {
        string m_ServerTimeZoneName;
        int m_HistoricalDepth;
        int m_QueryMaxLength;
        string m_ErrMsg;
        public ServerInfoRetrievalEventArgs(string servertimezone, int historicaldepth, int querymaxlength, string errmsg)
        {
            m_ServerTimeZoneName = servertimezone;
            m_HistoricalDepth = historicaldepth;
            m_QueryMaxLength = querymaxlength;
            m_ErrMsg = errmsg;
        }

        public string ServerTimeZone
        {
            get
            {
                return m_ServerTimeZoneName;
            } 
        }

        public int HistoricalDepth
        {
            get
            {
                return m_HistoricalDepth;
            } 
        }

        public int QueryMaxLength
        {
            get
            {
                return m_QueryMaxLength;
            }   
        }

        public string ErrMessage
        {
            get
            {
                return m_ErrMsg;
            }  
        }

        public bool IsError
        {
            get
            {
                return !string.IsNullOrEmpty(m_ErrMsg);
            }   
        }
    }

    internal class ServerInfoRetrieval : IMessageElement
    {
        IMessageContext m_MessageContext;
        object m_SyncLock = new object();

        string m_CommandData;
        int m_AcctNumb;

        public ServerInfoRetrieval(int acctNumb)
        {
            m_AcctNumb = acctNumb;
            // The request body is just the account number as decimal text. For example, account 42
            // gives the payload "V 42".
            m_CommandData = m_AcctNumb.ToString();
        }

        public void Retrieve(IMessageContext msgContext)
        {
            lock (m_SyncLock)
            {
                m_MessageContext = msgContext;
                // Subscribes before sending so a quick reply is not missed.
                m_MessageContext.NewMessage += OnNewMessage;
                m_MessageContext.SendMessage(this);
            }
        }

        public void Cancel()
        {
            lock (m_SyncLock)
            {
                if (m_MessageContext != null)
                {
                    m_MessageContext.NewMessage -= OnNewMessage;
                    m_MessageContext.Close();
                    m_MessageContext = null;
                }
            }
        }

        void OnNewMessage(object sender, Message e)
        {
            lock (m_SyncLock)
            {
                // A reply that arrives after Cancel or completion finds a null context and is
                // ignored.
                if (m_MessageContext == null)
                {
                    return;
                }

                if (e.Error)
                {
                    // Any error reply gets the fixed network failure text, whatever data it
                    // carries.
                    OnCompleted(new ServerInfoRetrievalEventArgs("", 0, 0, "Network connection failed."));                    
                    return;
                }
                
                // e.Data format => MAXPROFILES=3199|TZ=Eastern Standard Time|MAXDISKDAYS=90 
                try
                {
                    List<string> parameters = new List<string>(e.Data.Split(new char[]{'|'}, StringSplitOptions.RemoveEmptyEntries));
                    
                    // Find returns the first entry with each prefix and null if none match.
                    // Duplicates after the first are ignored.
                    string maxprofiles = parameters.Find((s)=>{return s.StartsWith("MAXPROFILES=");});                    
                    string maxdiskdays = parameters.Find((s)=>{return s.StartsWith("MAXDISKDAYS=");});
                    string timezone = parameters.Find((s)=>{return s.StartsWith("TZ=");});              
      
                    int historicaldepth;
                    // A missing or non-numeric MAXDISKDAYS falls back to 90. Splitting on '='
                    // takes the text between the first and second '='.
                    if (string.IsNullOrEmpty(maxdiskdays) || !int.TryParse(maxdiskdays.Split(new char[]{'='})[1], out historicaldepth))
                    {
                        historicaldepth = 90;
                    }

                    // Without a TZ entry the name defaults to "Eastern Standard Time".
                    if (string.IsNullOrEmpty(timezone))
                    {
                        timezone = "TZ=Eastern Standard Time";
                    }
                    string timezonename = timezone.Split(new char[]{'='})[1];

                    // MAXPROFILES has no default. If it is missing or not a number, this line
                    // throws and the catch reports the raw reply. For example,
                    // "MAXPROFILES=10|TZ=X" gives time zone "X", depth 90 and query maximum 10.
                    OnCompleted(new ServerInfoRetrievalEventArgs(timezonename, historicaldepth, int.Parse(maxprofiles.Split(new char[]{'='})[1]), ""));
                }
                catch (Exception)
                {
                    // The whole reply text becomes the error message, so IsError is true whenever
                    // the reply is non-empty.
                    OnCompleted(new ServerInfoRetrievalEventArgs("", 0, 0, e.Data));
                }
            }
        }

        #region Events

        public event EventHandler<ServerInfoRetrievalEventArgs> Completed;
        void OnCompleted(ServerInfoRetrievalEventArgs e)
        {
            // Unlike authentication, the context is closed on success as well, so each instance
            // handles one request.
            m_MessageContext.NewMessage -= OnNewMessage;
            m_MessageContext.Close();
            m_MessageContext = null;

            if (Completed != null)
            {
                Completed(this, e);
            } 
        }
        #endregion

        #region IMessageElement Members

        string Command
        {
            get
            {
                return "V";
            }
        }

        public int AccountNumb
        {
            // Echoes the account number passed to the constructor.
            get { return m_AcctNumb; }
        }

        public QuipHeader.QuipPort Port
        {
            get { return QuipHeader.QuipPort.ADMIN_SERV_UDP_PORT; }
        }

        public byte HeaderCommand
        {
            get { return 0; } // Not use
        }

        public bool SpecialFlag
        {
            get { return false; } // Not use
        }

        public byte[] Payload
        {
            get
            {
                return Encoding.UTF8.GetBytes(Command + " " + m_CommandData);
            }
        }

        /// <summary>
        /// The assigned value is discarded.
        /// </summary>
        public int ChannelID
        {
            set
            {
            }
        }
        #endregion
    }
}
