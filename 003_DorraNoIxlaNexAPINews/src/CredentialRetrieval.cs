/*
 * Requests an account's days-to-expire and access level over the admin UDP port and reports the
 * reply through the Completed event. Retrieve subscribes to the context's NewMessage event and
 * sends this object as the message. The reply handler parses the reply, then unsubscribes, closes
 * the context and clears it. Cancel does the same teardown without raising Completed. All three
 * paths share one lock, and a null context marks the request as finished.
 */
using System;
using System.Text;

namespace DorraNo.IxlaNex.API.News {
	internal class CredentialRetrievalEventArgs : EventArgs {
		#region attributes
		private int m_Days2Expire;
		private int m_AccessLevel;
		private String m_ErrMsg;
		#endregion

		public CredentialRetrievalEventArgs(int days2expire, int accesslevel, String errmsg) {
			m_Days2Expire = days2expire;
			m_AccessLevel = accesslevel;
			m_ErrMsg = errmsg;
		}

		#region properties
		public int Days2Expire { get { return m_Days2Expire; } }
		public int AccessLevel { get { return m_AccessLevel; } }
		public String ErrMessage { get { return m_ErrMsg; } }
		public bool IsError { get { return !String.IsNullOrEmpty(m_ErrMsg); } }
		#endregion
	}


	internal class CredentialRetrieval : IMessageElement {
		#region attributes
		private IMessageContext m_MessageContext = null;
		private String m_CommandData;
		private int m_AcctNumb;
		#endregion

		private Object m_SyncLock = new Object();

		public CredentialRetrieval(int acctNumb) {
			m_AcctNumb = acctNumb;

			// An account number of -1 is sent as the literal text 65535. Any other value,
			// including other negatives, is sent as its decimal text, so Payload becomes "i 65535"
			// or, for example, "i 1234".
			if (m_AcctNumb == -1) {
				m_CommandData = "65535";
			}
			else {
				m_CommandData = m_AcctNumb.ToString();
			}

		}

		#region public methods
		public void Retrieve(IMessageContext msgContext) {
			lock (m_SyncLock) {
				m_MessageContext = msgContext;
				// The handler is attached before SendMessage is called, so a reply raised during
				// the send still reaches OnNewMessage.
				m_MessageContext.NewMessage += new EventHandler<Message>(OnNewMessage);
				m_MessageContext.SendMessage(this);
			}
		}

		public void Cancel() {
			lock(m_SyncLock) {
				if (m_MessageContext != null) {
					m_MessageContext.NewMessage -= new EventHandler<Message>(OnNewMessage);
					m_MessageContext.Close();
					m_MessageContext = null;
				}
			}
		}
		private void OnNewMessage(object sender, Message e) {
			lock (m_SyncLock) {
				// A reply that arrives after Cancel or after completion finds the context null and
				// is dropped.
				if (m_MessageContext == null) 
					return;
					
				if (e.Error) {
					OnCompleted(new CredentialRetrievalEventArgs(0, -1, "Network connection failed."));
					return;
				}

				// valid data [duration]|[accesslevel]
				// invalid data [message]
				try {
					// For example, "30|2" gives Days2Expire 30 and AccessLevel 2. A reply with no
					// second part or with non-numeric parts throws, and the catch reports the raw
					// reply text as the error with AccessLevel -1.
					string[] elem = e.Data.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
					OnCompleted(new CredentialRetrievalEventArgs(int.Parse(elem[0]), int.Parse(elem[1]), ""));
				}
				catch (Exception ) {
					OnCompleted(new CredentialRetrievalEventArgs(0, -1, e.Data));
				}
			}
		}

		#region events
		/// <summary>
		/// Event handler for retrieving credentials has completed
		/// </summary>
		public event EventHandler<CredentialRetrievalEventArgs> Completed;

		private void OnCompleted(CredentialRetrievalEventArgs e) {
			// Teardown comes before Completed is raised, so a request completes at most once and
			// another Retrieve is needed to ask again.
			m_MessageContext.NewMessage -= new EventHandler<Message>(OnNewMessage);
			m_MessageContext.Close();
			m_MessageContext = null;
			if (Completed != null) {
				Completed(this, e);
			}
		}
		#endregion  // events

		#endregion //public methods

		#region properties

		// retrieve n of user
		private String Command { get { return "i"; } }
		public int AccountNumb { get { return m_AcctNumb; } }
		public QuipHeader.QuipPort Port { get { return QuipHeader.QuipPort.ADMIN_SERV_UDP_PORT; } }
		public byte HeaderCommand { get { return (byte)0; } }
		public bool SpecialFlag { get { return false; } }
		public byte[] Payload { get { return System.Text.Encoding.UTF8.GetBytes(Command + " " + m_CommandData); } }
		public int ChannelID { set { } }
		#endregion
	}
}
