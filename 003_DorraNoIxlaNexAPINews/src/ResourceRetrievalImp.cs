/*
 * Sends one named resource request through a message context created by MessageMgr and reports the
 * outcome once, through the Completed event and an optional per-call callback. A reply, a timeout
 * or Cancel each end the retrieval, and whichever runs first under m_SyncLock detaches the handler
 * and clears m_RetrieveTask and m_Timer. Any later contender then finds nothing to do, so it
 * raises no second completion. Results are delivered away from the lock through MyThreadPool.
 */
using System;
using System.Threading;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Retrieves one client resource file (for example "TopicCodeList.xml") by name. One
    /// retrieval runs at a time; it counts as busy while m_RetrieveTask is set.
    /// </summary>
    class ResourceRetrievalImp : IResourceRetrieval, IDisposable
    {
        private IEventLogger m_Logger;
        private MessageMgr m_MsgMgr;
        private IAccountNumber m_AcctNumber;
        private string m_ResourceName = string.Empty;
        private bool m_Disposed = false;
        /// <summary>
        /// Non-null exactly while a retrieval is pending; this field alone decides Busy.
        /// </summary>
        private IMessageContext m_RetrieveTask = null;
        /// <summary>
        /// Guards m_RetrieveTask, m_Timer and m_CompletedCallBack across the caller, the reply and
        /// the timer threads.
        /// </summary>
        private object m_SyncLock = new object();
        private object m_UserToken;
        /// <summary>
        /// Set only by the timed overloads; it is null when no timeout is pending.
        /// </summary>
        private System.Threading.Timer m_Timer = null;
        /// <summary>
        /// Cleared by OnCompleted, so each callback runs for at most one retrieval.
        /// </summary>
        private EventHandler<ResourceRetrievalCompletedEventArgs> m_CompletedCallBack = null;
        public event EventHandler<ResourceRetrievalCompletedEventArgs> Completed;
        private object m_Tag = null;

        public ResourceRetrievalImp(IAccountNumber acctNumber, IEventLogger logger, MessageMgr msgmgr)
        {
            m_AcctNumber = acctNumber;
            m_Logger = logger;
            m_MsgMgr = msgmgr;
        }

        ~ResourceRetrievalImp()
        {
            // Passes false, so the finalizer never calls Cancel or touches other objects.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing)
                {
                    // Cancels without raising Completed, because a disposed object reports no
                    // outcome.
                    Cancel(false);
                }
            }
            m_Disposed = true;
        }

        public string ResourceName
        {
            get { return m_ResourceName; }
            set
            {
                // Null becomes empty and blanks are trimmed; StartRetrieveAsync rejects an empty name.
                if (string.IsNullOrEmpty(value))
                {
                    m_ResourceName = string.Empty;
                }
                else
                {
                    m_ResourceName = value.Trim();
                }
            }
        }

        public void StartRetrieveAsync(object userToken)
        {
            lock (m_SyncLock)
            {
                // The checks run in order, busy first, then the name, then login, and each one
                // throws before anything is sent.
                if (Busy)
                {
                    throw new BusyException("Resource retrieval is in progress.");
                }
                if (string.IsNullOrEmpty(ResourceName))
                {
                    throw new ArgumentException("No resource name specified.");
                }
                if (!m_AcctNumber.IsAccountNumberValid())
                {
                    throw new NotLoggedInException();
                }

                m_RetrieveTask = m_MsgMgr.CreateMessageContext();
                // Attached before the send so an early reply is not missed.
                m_RetrieveTask.NewMessage += new EventHandler<Message>(OnRetrieveResult);
                ResourceRetrievalMessage msg = new ResourceRetrievalMessage(m_AcctNumber, ResourceName);
                // The request message travels on the context's Tag.
                m_RetrieveTask.Tag = msg;
                // Returned unchanged in every completion's arguments, so the caller can match the
                // outcome to its request.
                m_UserToken = userToken;
                m_RetrieveTask.SendMessage(msg);
            }
        }

        public void StartRetrieveAsync(object userToken, uint timedOutms)
        {
            lock (m_SyncLock)
            {
                // The lock is reentrant, so the nested call takes it again. Because the lock is
                // still held, the timer cannot fire before it is stored. With timedOutms = 5000,
                // the timer fires once after about five seconds, and the period of -1 stops it
                // repeating.
                StartRetrieveAsync(userToken);
                // One-shot timer, armed under the lock that sent the request.
                m_Timer = new Timer(OnRetrieveTimedOut, null, (long)timedOutms, -1L);
            }
        }

        public void StartRetrieveAsync(object userToken, EventHandler<ResourceRetrievalCompletedEventArgs> callback)
        {
            lock (m_SyncLock)
            {
                StartRetrieveAsync(userToken);
                // Stored while the lock from sending is still held; a reply must take the same
                // lock, so it cannot complete before the callback is in place.
                m_CompletedCallBack = callback;
            }
        }

        public void StartRetrieveAsync(object userToken, uint timedOutms, EventHandler<ResourceRetrievalCompletedEventArgs> callback)
        {
            lock (m_SyncLock)
            {
                StartRetrieveAsync(userToken, timedOutms);
                m_CompletedCallBack = callback;
            }
        }

        private void OnRetrieveTimedOut(object state)
        {
            lock (m_SyncLock)
            {
                // A null timer means a reply or Cancel already finished the retrieval.
                if (null == m_Timer)
                {
                    return;
                }
                m_Timer.Dispose();
                m_Timer = null;
                m_RetrieveTask.NewMessage -= new EventHandler<Message>(OnRetrieveResult);
                // The context is closed and released, so a late reply finds m_RetrieveTask null
                // and is dropped.
                m_RetrieveTask.Close();
                m_RetrieveTask = null;
                // Reports a TimeoutException with empty data and a false flag.
                OnCompleted(new ResourceRetrievalCompletedEventArgs(new TimeoutException("Resource retrieval timed out"), false, string.Empty, ResourceName, m_UserToken));
            }
        }

        private void OnRetrieveResult(object sender, Message e)
        {
            lock (m_SyncLock)
            {
                // Replies from a context already closed or replaced are ignored.
                if (!sender.Equals(m_RetrieveTask))
                {
                    return;
                }
                // A reply that arrives before the timeout stops the timer here, so
                // OnRetrieveTimedOut later finds it null and returns.
                if (null != m_Timer)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }
                m_RetrieveTask.NewMessage -= new EventHandler<Message>(OnRetrieveResult);
                m_RetrieveTask.Close();
                m_RetrieveTask = null;
                if (e.Error)
                {
                    Exception ex;
                    // Error text containing both "File" and "does not exist" becomes
                    // ResourceNotFoundErrorException, empty text becomes
                    // ConnectionFailureException, and any other text becomes a plain Exception
                    // carrying that text.
                    if (e.Data.Contains("File") && e.Data.Contains("does not exist"))
                    {
                        ex = new ResourceNotFoundErrorException(e.Data);
                    }
                    else if (string.IsNullOrEmpty(e.Data))
                    {
                        ex = new ConnectionFailureException("Network connection failed.");
                    }
                    else
                    {
                        ex = new Exception(e.Data);
                    }
                    OnCompleted(new ResourceRetrievalCompletedEventArgs(ex, false, string.Empty, ResourceName, m_UserToken));
                }
                else
                {
                    // On success the message data is returned with no error and a false flag.
                    OnCompleted(new ResourceRetrievalCompletedEventArgs(null, false, e.Data, ResourceName, m_UserToken));
                }
            }
        }

        /// <summary>
        /// Completed runs first, then the one-shot callback, both on a pool thread.
        /// </summary>
        private void OnCompleted(ResourceRetrievalCompletedEventArgs e)
        {
            // Both handlers are captured while the caller holds the lock, and the callback is
            // cleared, so a retrieval started later keeps its own callback.
            EventHandler<ResourceRetrievalCompletedEventArgs> copy = Completed;
            EventHandler<ResourceRetrievalCompletedEventArgs> callbackCopy = m_CompletedCallBack;
            m_CompletedCallBack = null;
            MyThreadPool.Execute((state) =>
                {
                    if (null != copy)
                    {
                        try
                        {
                            copy(this, e);
                        }
                        catch (Exception ex)
                        {
                            // A handler exception is logged and does not stop the callback from
                            // running.
                            m_Logger.LogError(ModuleLogID.Error, ex.Message);
                        }
                    }
                    if (null != callbackCopy)
                    {
                        try
                        {
                            callbackCopy(this, e);
                        }
                        catch (Exception ex)
                        {
                            m_Logger.LogError(ModuleLogID.Error, ex.Message);
                        }
                    }
                });
        }

        public void Cancel()
        {
            // Only the public Cancel raises Completed, with the flag set to true.
            Cancel(true);
        }

        private void Cancel(bool raiseevent)
        {
            lock (m_SyncLock)
            {
                if (null != m_Timer)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }
                // When nothing is pending, Cancel does nothing and raises no event.
                if (null != m_RetrieveTask)
                {
                    m_RetrieveTask.NewMessage -= new EventHandler<Message>(OnRetrieveResult);
                    // Cancel disposes the context here, where the reply and timeout paths call
                    // Close.
                    m_RetrieveTask.Dispose();
                    m_RetrieveTask = null;
                    if (raiseevent)
                    {
                        OnCompleted(new ResourceRetrievalCompletedEventArgs(null, true, string.Empty, ResourceName, m_UserToken));
                    }
                }
            }
        }

        public bool Busy
        {
            get
            {
                // Read under the lock, so a caller never sees a half-finished start or completion.
                lock (m_SyncLock)
                {
                    return null != m_RetrieveTask;
                }
            }
        }

        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }
    }
}
