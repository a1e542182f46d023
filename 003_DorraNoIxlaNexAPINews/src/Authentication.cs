/*
 * Builds a login request from the connection settings, sends it over a message context, and turns
 * the single reply into an AuthenticationEventArgs raised through Completed. Authenticate
 * subscribes to the context's NewMessage and sends the request. OnNewMessage reads the reply, and
 * OnCompleted unsubscribes and clears the stored context. On success the open context is handed to
 * the event receiver through MsgContext; on failure it is closed. Cancel can end the exchange
 * first, after which a late reply is ignored because the stored context is null. Every step runs
 * under m_SyncLock, including the Completed handlers.
 */
using System;
using System.Text;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Result of one authentication attempt. A success carries the parsed account number and an
    /// empty error text. Each failure path uses -1 as the account number and puts the reason in the
    /// error text.
    /// </summary>
    internal class AuthenticationEventArgs: EventArgs
    {
        int m_AcctNumb;
        string m_ErrMsg;
        ConnectionInfo m_CxnInfo;
        IMessageContext m_MessageContext;

        public AuthenticationEventArgs(ConnectionInfo cxninfo, int acctNumb, string errmsg)
        {
            m_CxnInfo = cxninfo;
            m_AcctNumb = acctNumb;
            m_ErrMsg = errmsg;
        }

        public int AcctNumb
        {
            get
            {
                return m_AcctNumb;
            }
        }

        public ConnectionInfo CxnInfo
        {
            get
            {
                return m_CxnInfo;
            }
        }

        public string ErrMessage
        {
            get
            {
                return m_ErrMsg;
            }
        }

        /// <summary>
        /// The error text is the only signal of failure: OnNewMessage passes "" on success, so a
        /// null or empty message counts as success.
        /// </summary>
        public bool IsError
        {
            get
            {
                return !string.IsNullOrEmpty(m_ErrMsg);
            }
        }

        /// <summary>
        /// Set only by Authentication.OnCompleted, and only on success. On failure it stays null
        /// because that context has already been closed.
        /// </summary>
        public IMessageContext MsgContext
        {
            get
            {
                return m_MessageContext;
            }  

            internal set
            {
                m_MessageContext = value;
            }                  
        }
    }

    internal class Authentication : IMessageElement
    {
        IMessageContext m_MessageContext;        
        /// <summary>
        /// Built once in the constructor and reused on every send through Payload.
        /// </summary>
        string m_AuthenticationData;

        object m_SyncLock = new object();
        ConnectionInfo m_CxnInfo;

        public Authentication(ConnectionInfo cxnInfo)
        {
            m_CxnInfo = cxnInfo;

            // Example: with user "u", password "p", no new password, app name "A", app version "1"
            // and no cookie, this produces "u,p -V# " followed by APIInfo.Version, "/",
            // APIInfo.Name, then "-A-1". A non-empty NewPassword adds ",<new password>" after the
            // password, and a non-empty SessionCookie adds " -C <cookie>" at the end.
            StringBuilder authdata = new StringBuilder(256);
            authdata.Append(cxnInfo.UserName);
            authdata.Append(",");
            authdata.Append(cxnInfo.Password);            
            if (!string.IsNullOrEmpty(cxnInfo.NewPassword))
            {
                authdata.Append(",");
                authdata.Append(cxnInfo.NewPassword);
            }

            authdata.Append(" -V# ");
            authdata.Append(APIInfo.Version);
            authdata.Append("/");
            authdata.Append(APIInfo.Name);
            authdata.Append("-");
            authdata.Append(cxnInfo.AppName);
            authdata.Append("-");
            authdata.Append(cxnInfo.AppVersion);

            if (!string.IsNullOrEmpty(cxnInfo.SessionCookie))
            {
                authdata.Append(" -C ");
                authdata.Append(cxnInfo.SessionCookie);
            }

            m_AuthenticationData = authdata.ToString();
        }

        public void Authenticate(IMessageContext msgContext)
        {
            lock (m_SyncLock)
            {
                m_MessageContext = msgContext;                
                // The handler is attached before SendMessage, so a reply that arrives during or
                // right after the send still finds a subscriber.
                m_MessageContext.NewMessage += OnNewMessage;
                m_MessageContext.SendMessage(this);
            }          
        }

        public void Cancel()
        {
            lock (m_SyncLock)
            {
                // After Cancel the context is null, so OnNewMessage returns early and Completed is
                // never raised for this attempt.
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
            int acctNumb;

            lock (m_SyncLock)
            {
                if (m_MessageContext == null)
                {
                    return;
                }

                if (e.Error)
                {
                    // An error message with no data is reported with a fixed network failure text,
                    // so IsError is still true.
                    if (string.IsNullOrEmpty(e.Data))
                    {
                        OnCompleted(new AuthenticationEventArgs(m_CxnInfo, -1, "Network connection failed."));
                    }
                    else
                    {
                        OnCompleted(new AuthenticationEventArgs(m_CxnInfo, -1, e.Data));
                    }

                    return;
                }       

                // A reply that does not start with digits is treated as a failure, and its whole
                // text becomes the error message.
                if (ExtractAccountNumber(e.Data, out acctNumb))
                {
                    OnCompleted(new AuthenticationEventArgs(m_CxnInfo, acctNumb, ""));
                    return;
                }

                OnCompleted(new AuthenticationEventArgs(m_CxnInfo, -1, e.Data));
            }
        }

        bool ExtractAccountNumber(string data, out int acctNumb)
        {
            StringBuilder acctNumbStr = new StringBuilder();
            // Only the leading run of digits is kept. "1234 OK" gives 1234. "OK" gives an empty
            // string, so TryParse returns false. A digit run beyond the int range also makes
            // TryParse return false.
            foreach (char c in data)
            {
                if (!char.IsDigit(c))
                {
                    break;
                }

                acctNumbStr.Append(c);
            }

            if (int.TryParse(acctNumbStr.ToString(), out acctNumb))
            {
                return true;
            }
            else 
            {
                return false;
            }
        }

        #region Events

        public event EventHandler<AuthenticationEventArgs> Completed;
        /// <summary>
        /// Runs inside the caller's lock. Unsubscribing here means at most one reply is handled per
        /// Authenticate call.
        /// </summary>
        void OnCompleted(AuthenticationEventArgs e)
        {
            m_MessageContext.NewMessage -= OnNewMessage;

            if (e.IsError)
            {
                // A failed attempt closes the context. A successful one leaves it open and passes
                // it to the receiver through MsgContext.
                m_MessageContext.Close();
            }
            else
            {
                e.MsgContext = m_MessageContext;
            }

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
                return "U";
            }
        }

        public int AccountNumb
        {
            // This element always reports -1 as its account number.
            get { return -1; }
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
                // The wire text is the command letter, a space, and the authentication string
                // built in the constructor.
                return Encoding.UTF8.GetBytes(Command + " " + m_AuthenticationData);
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
