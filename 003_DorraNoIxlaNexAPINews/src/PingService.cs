/*
 * Keeps a periodic health check on a session. Start opens a message context from the MessageMgr,
 * listens for ping replies and for inbound data, and starts a 15-second timer that fires at once.
 * Each tick sends a PingMessage with the current account number, unless inbound data arrived
 * within the last interval. Inbound data and ping replies both clear the list of outstanding
 * pings. A reply raises PingCompleted with the round-trip time. An error reply, an invalid account
 * number, or more than three unanswered pings disposes the timer and raises PingFailed. Stop
 * undoes Start and blocks until that is finished.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Provides pinging service with the NewsServer.
    /// </summary>
    internal class PingService
    {
        IMessageContext m_MessageContext; 
        Timer m_Timer;

        object m_SyncLock = new object();
        IAccountNumber m_AccountNumb;
        IEventLogger m_Logger;

        /// <summary>
        /// Pings sent since the last reply or inbound data. Its count is what the failure threshold
        /// is checked against.
        /// </summary>
        List<PingMessage> m_PingMessagesSent = new List<PingMessage>();
		MessageMgr m_msgMgr;
        /// <summary>
        /// MinValue means no inbound data has been seen yet, so OnTimer skips the recent-activity
        /// check.
        /// </summary>
        DateTime m_LastDataActivityRecorded = DateTime.MinValue;
        static readonly int m_PingInterval = 15000; //15 seconds
        /// <summary>
        /// The check is strictly greater than. With no replies, ticks at 0, 15, 30 and 45 seconds
        /// leave four pings outstanding, and the tick at 60 seconds raises PingFailed.
        /// </summary>
        static readonly int m_PingFailedThreshold = 3; //Exceeds this threshold then 'PingFailed' event will be fired

        public PingService(IAccountNumber accountNumb, IEventLogger logger)
        {
            m_Logger = logger;
            m_AccountNumb = accountNumb;
        }

		public void Start(MessageMgr msgMgr)
		{
			lock (m_SyncLock)
			{
				m_msgMgr = msgMgr;
				m_PingMessagesSent.Clear();
				m_MessageContext = m_msgMgr.CreateMessageContext();				
				m_MessageContext.NewMessage += OnNewMessage;
				m_msgMgr.InBoundDataAvailable += OnMessageMgrInBoundDataAvailable;
				// A due time of 0 makes the first ping go out right away instead of after one
				// interval.
				m_Timer = new Timer(OnTimer, null, 0, m_PingInterval);
			}
		}

	    void OnMessageMgrInBoundDataAvailable(object sender, DataActivityEventArgs e)
        {
            // The work is handed to MyThreadPool.Execute, so the event source is not held while it
            // waits for m_SyncLock.
            MyThreadPool.Execute(
                (state) =>
                {
                    lock (m_SyncLock)
                    {
                        // Drops notifications from a MessageMgr other than the current one, such
                        // as after Stop has set m_msgMgr to null.
                        if (sender != m_msgMgr)
                        {
                            return;
                        }

                        m_PingMessagesSent.Clear();
                        m_LastDataActivityRecorded = DateTime.UtcNow;
                        if (m_Timer != null)
                        {
                            // Pushes the next tick a full interval past this activity. Together
                            // with the elapsed-time check in OnTimer, no ping is sent while data
                            // keeps flowing.
                            m_Timer.Change(m_PingInterval, m_PingInterval);
                        }
                    }   
                }
            );
        }

		public void Stop()
		{
			// Teardown runs on the pool under the lock. The caller waits on this event until the
			// teardown finishes.
			var done = new ManualResetEvent(false);

			MyThreadPool.Execute(
				(state) =>
				{
					lock (m_SyncLock)
					{
						try
						{
							if (m_Timer != null)
							{
								m_Timer.Dispose();
								m_Timer = null;
							}

							m_msgMgr.InBoundDataAvailable -= OnMessageMgrInBoundDataAvailable;
						    m_msgMgr = null;

							m_MessageContext.NewMessage -= OnNewMessage;
							m_MessageContext.Close();
							m_MessageContext = null;
						}
						finally
						{
							// Set in a finally so WaitOne returns even if the teardown throws.
							done.Set();
						}
					}
				}
			);

			done.WaitOne();
		}

        #region Events

        public event EventHandler PingFailed;
        public event EventHandler<PingTimeEventArgs> PingCompleted;

        void OnPingCompleted(TimeSpan timespent)
        {
            // The handler is copied to a local before the null check and the queued call, so a
            // later unsubscribe cannot change which delegate is invoked.
            EventHandler<PingTimeEventArgs> copy = PingCompleted;
            if (copy != null)
            {
                MyThreadPool.Execute(
                    (state) =>
                    {
                        copy(this, new PingTimeEventArgs(timespent));
                    }
                );          
            }
        }

        void OnPingFailed()
        {
			// Disposing and nulling the timer stops further pings. Any tick already running sees
			// the null and returns.
			if (m_Timer != null)
			{
				m_Timer.Dispose();
				m_Timer = null;
			}

			EventHandler copy = PingFailed;
            if (copy != null)
            {
                MyThreadPool.Execute(
                    (state) =>
                    {
                        copy(this, EventArgs.Empty);
                    }
                );
            }
        }

        void OnNewMessage(object sender, Message e)
        {
            lock (m_SyncLock)
            {
                // Ignores messages from any context other than the one opened by Start.
                if (!sender.Equals(m_MessageContext))
                {
                    return;
                }

                if (e.Error)
                {
                    m_Logger.LogError(ModuleLogID.PingService, e.Data);
                    OnPingFailed();
                    return;
                }

                string data = e.Data;
                // The reply data is read as UTC ticks, the same form PingMessage sends. A value
                // that is not numeric makes long.Parse throw.
                DateTime utcSentOn = new DateTime(long.Parse(data), DateTimeKind.Utc);
                TimeSpan timespent = DateTime.UtcNow - utcSentOn;

                OnPingCompleted(timespent);

                m_Logger.LogInfo(ModuleLogID.PingService, "Ping message received - " + data + " " + m_MessageContext.ToString());
                m_Logger.LogInfo(ModuleLogID.PingService, string.Format("Ping message took {0} ms.", (int)timespent.TotalMilliseconds));

                // Any reply clears every outstanding ping, not just the one it answers, so the
                // failure count starts again from zero.
                m_PingMessagesSent.Clear();
            }
        }

        void OnTimer(object state)
        {
            lock (m_SyncLock)
            {
                if (m_Timer == null)
                {
                    return;
                }

                // Skips this tick when inbound data arrived less than one interval ago. For
                // example, data 10 seconds ago means no ping is sent.
                if (m_LastDataActivityRecorded != DateTime.MinValue)
                {
                    TimeSpan elapsedSinceLastActivity = DateTime.UtcNow - m_LastDataActivityRecorded;
                    if (elapsedSinceLastActivity.TotalMilliseconds < m_PingInterval)
                    {
                        return;
                    }
                }

                // Exceeds threshold, sesssion consider timed out.
                if (m_PingMessagesSent.Count > m_PingFailedThreshold)
                {
                    string errmsg = string.Format("Ping message failure has exceeded [{0}] times: ", m_PingFailedThreshold);
                    StringBuilder failureMessages = new StringBuilder();
                    foreach (PingMessage pm in m_PingMessagesSent)
                    {
                        if (failureMessages.Length != 0)
                        {
                            failureMessages.Append(", ");
                        }

                        failureMessages.Append(pm.PingData);
                    }

                    errmsg += failureMessages.ToString();
                    m_Logger.LogError(ModuleLogID.Error, errmsg);
                    m_Logger.LogError(ModuleLogID.PingService, errmsg);
                    OnPingFailed();
                    return;
                }

                int acctNumb;
                // A ping is sent only with a valid account number. Otherwise the session is
                // reported as failed.
                if (m_AccountNumb.IsAccountNumberValid(out acctNumb))
                {
                    PingMessage pingMsg = new PingMessage(acctNumb);
                    m_PingMessagesSent.Add(pingMsg);
                    m_MessageContext.SendMessage(pingMsg);
                    m_Logger.LogInfo(ModuleLogID.PingService, "Ping message sent - " + pingMsg.PingData + " " + m_MessageContext.ToString());
                    return;
                }

                m_Logger.LogError(ModuleLogID.PingService, "Session is invalid.");
                OnPingFailed();
            }
        }
        #endregion
    }

    /// <summary>
    /// One ping request. Its data is the creation time in UTC ticks, which the reply handler uses
    /// to measure the round-trip time.
    /// </summary>
    internal class PingMessage : IMessageElement
    {
        string m_PingData;
        int m_AccountNumb;
        DateTime m_MessageSent;

        public PingMessage(int acctNumb)
        {
            m_AccountNumb = acctNumb;
            m_MessageSent = DateTime.UtcNow;
            // Ticks are captured at construction, so the measured time includes any delay before
            // the send.
            m_PingData = m_MessageSent.Ticks.ToString();
        }

        public string PingData
        {
            get
            {
                return m_PingData;
            }
        }

        #region IMessageElement Members

        string Command
        {
            get
            {
                return "0P";
            }
        }

        public int AccountNumb
        {
            get { return m_AccountNumb; }
        }

        public QuipHeader.QuipPort Port
        {
            get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; }
        }

        public byte HeaderCommand
        {
            // Sends the byte value of the character '0', which is 48.
            get { return Convert.ToByte('0'); }
        }

        public bool SpecialFlag
        {
            get { return false; }
        }

        public byte[] Payload
        {
            // The wire text is "0P", a space, and the tick string.
            get { return Encoding.UTF8.GetBytes(Command + " " + m_PingData); }
        }

        public int ChannelID
        {
            set
            {
            }
        }

        #endregion
    }
}
