/*
 * Sends a story read request over a message context obtained from the message manager and turns
 * the replies into completion notifications. A start method validates the settings under a shared
 * lock, optionally sends a chunking-enable message, then sends the read request; overloads add a
 * one-shot timeout timer, a per-call callback, or both. Replies, timeout and cancellation all take
 * the same lock, and whichever ends the read detaches the handler, releases the context and clears
 * it, which makes Busy false. Completion runs on a pool thread and goes to the Completed event and
 * then to the per-call callback, each when set, with handler exceptions logged.
 */
using System;
using System.Threading;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Handle the client request for story's contens 
    /// </summary>
    class StoryReadImp:IStoryRead,IDisposable
    {        
        private IEventLogger m_Logger;
        private MessageMgr  m_MsgMgr;
        private IAccountNumber m_AcctNumber;
        private string m_ResourceID=string.Empty;
        private string m_StyleSheet="XMLNEWS";
        private bool m_ShowChain=true;
        private bool m_Disposed=false;
        private bool m_ChunkingEnabled=false;
        /// <summary>
        /// The open context for the current read; non-null means a read is in progress, and replies
        /// from any other context are ignored.
        /// </summary>
        private IMessageContext m_ReadTask=null;
        /// <summary>
        /// Guards the context, timer, callback and user token across the caller's thread, the timer
        /// thread and the reply handler; being a monitor lock it is reentrant, so the overloads can
        /// call the base start while holding it.
        /// </summary>
        private object m_SyncLock=new object();
        private object m_UserToken;
        private System.Threading.Timer m_Timer=null;
        /// <summary>
        /// One-shot: OnCompleted clears it, so with chunking only the first chunk reaches it while
        /// later chunks go only to Completed.
        /// </summary>
        private EventHandler<StoryReadCompletedEventArgs> m_CompletedCallBack=null;        
        public event EventHandler<StoryReadCompletedEventArgs> Completed;
        private object m_Tag=null;

        public StoryReadImp(IAccountNumber acctNumber,IEventLogger logger,MessageMgr msgmgr)
        {
            m_AcctNumber = acctNumber;
            m_Logger = logger;
            m_MsgMgr = msgmgr;
        }

        /// <summary>
        /// Dispose(false) only marks the object disposed; it does not touch the read context.
        /// </summary>
        ~StoryReadImp()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion


        /// <summary>
        /// Only the first explicit Dispose cancels the read, and it does so without raising a
        /// completion, so handlers are not told about a read ended by disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!m_Disposed)
            {
                if(disposing)
                {
                    Cancel(false);
                }
            }
            m_Disposed = true;
        }

        public bool ChunkingEnabled
        {
            get{return m_ChunkingEnabled;}
            set{m_ChunkingEnabled = value;}
        }

        public string ResourceID
        {
            get {return m_ResourceID;}
            set 
            {
                // Null or empty becomes empty and anything else is trimmed, so "  ABC " is stored
                // as "ABC" and whitespace alone becomes empty, which StartReadAsync rejects.
                if(string.IsNullOrEmpty(value))
                {
                    m_ResourceID = string.Empty;
                }
                else
                {
                    m_ResourceID = value.Trim();
                }
            }
        }

        public string StyleSheet
        {
            get{return m_StyleSheet;}
            set 
            {
                // Same normalisation as ResourceID; an empty value makes StartReadAsync throw.
                if(string.IsNullOrEmpty(value))
                {
                    m_StyleSheet = string.Empty;
                }
                else
                {
                    m_StyleSheet = value.Trim();
                }
            }
        }

        public bool ShowChain
        {
            get {return m_ShowChain;}
            set {m_ShowChain = value;}
        }

        /// <summary>
        /// Throws before creating anything if a read is open or a setting is empty, so a failed
        /// call leaves the previous state untouched.
        /// </summary>
        public void StartReadAsync(object userToken)
        {
            lock(m_SyncLock)
            {
                if (Busy)
                {
                    throw new BusyException("Story read is in progress.");
                }
                if(string.IsNullOrEmpty(ResourceID))
                {
                    throw new ArgumentException("No resource ID specified.");
                }
                if(string.IsNullOrEmpty(StyleSheet))
                {
                    throw new ArgumentException("No stylesheet name specified.");
                }

                m_ReadTask = m_MsgMgr.CreateMessageContext();
                m_ReadTask.NewMessage += new EventHandler<Message>(OnReadResult);
                // The chunking request goes on the same context ahead of the read request, so it
                // is sent first.
                if (ChunkingEnabled)
                {
                    EnablingChunkingMessage enableMsg = new EnablingChunkingMessage(m_AcctNumber);
                    m_ReadTask.SendMessage(enableMsg);
                }
                StoryReadMessage readMsg = new StoryReadMessage(m_AcctNumber, ResourceID, StyleSheet, ShowChain);
                m_ReadTask.Tag = readMsg;
                // Kept so that every completion args for this read, including timeout and cancel,
                // carry the caller's token.
                m_UserToken = userToken;
                m_ReadTask.SendMessage(readMsg);
            }
        }

        /// <summary>
        /// The timer is created only after the inner start returns, so if validation throws, no
        /// timer exists.
        /// </summary>
        public void StartReadAsync(object userToken, uint timedOutms)
        {
            lock(m_SyncLock)
            {
                this.StartReadAsync(userToken);
                // A period of -1 makes it fire once; with 5000 it fires after 5 seconds unless a
                // reply or cancel disposes it first.
                m_Timer = new Timer(OnStoryReadTimedOut, null, (long)timedOutms, -1L);
            }
        }

        /// <summary>
        /// Because the reply handler needs the same lock, a reply cannot complete before the
        /// callback is stored.
        /// </summary>
        public void StartReadAsync(object userToken, EventHandler<StoryReadCompletedEventArgs> callback)
        {
            lock(m_SyncLock)
            {
                this.StartReadAsync(userToken);
                m_CompletedCallBack = callback;
            }
        }

        public void StartReadAsync(object userToken,uint timedOutms, EventHandler<StoryReadCompletedEventArgs> callback)
        {
            lock(m_SyncLock)
            {
                this.StartReadAsync(userToken,timedOutms);
                m_CompletedCallBack = callback;
            }
        }

        /// <summary>
        /// The null check stops a tick that was already queued after a reply or cancel disposed the
        /// timer; a real timeout closes the context and reports a TimeoutException.
        /// </summary>
        private void OnStoryReadTimedOut(object state)
        {
            lock(m_SyncLock)
            {
                if (null == m_Timer)
                {
                    return;
                }
                m_Timer.Dispose();
                m_Timer = null;
                m_ReadTask.NewMessage -= new EventHandler<Message>(OnReadResult);
                m_ReadTask.Close();
                m_ReadTask = null;
                this.OnCompleted(new StoryReadCompletedEventArgs(new TimeoutException("Story read timed out"), false, string.Empty, ResourceID, false, false, m_UserToken));
            }
        }

        private void OnReadResult(object sender, Message e)
        {
            lock (m_SyncLock)
            {
                // Drops messages from a context that has already been replaced.
                if (!sender.Equals(m_ReadTask))
                {
                    return;
                }
                // The timer is dropped on the first message even with chunking, so the timeout
                // covers only the wait for the first reply.
                if (null != m_Timer)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }
                // A chunked story keeps its context open until the chunk marked as the end.
                if (!ChunkingEnabled || e.Error || e.End)
                {
                    m_ReadTask.NewMessage -= new EventHandler<Message>(OnReadResult);
                    m_ReadTask.Close();                
                    m_ReadTask = null;
                }
                if (e.Error)
                {
                    Exception ex;
                    // The error text is matched in this order: both substrings for a missing
                    // resource, then both for a missing stylesheet, then empty text as a
                    // connection failure, else a generic read error.
                    if (e.Data.Contains("File") && e.Data.Contains("does not exist"))
                    {
                        ex = new ResourceNotFoundErrorException(e.Data);
                    }
                    else if (e.Data.Contains("Cannot find file") && e.Data.Contains("processing"))
                    {
                        ex = new StyleSheetNotFoundErrorException(e.Data);
                    }
                    else if(string.IsNullOrEmpty(e.Data))
                    {
                        ex= new ConnectionFailureException("Network connection failed.");
                    }
                    else
                    {
                        ex = new StoryReadErrorException(e.Data);
                    }
                    this.OnCompleted(new StoryReadCompletedEventArgs(
                        ex, false,
                        string.Empty, ResourceID,
                        false, false, 
                        m_UserToken));
                }
                else
                {
                    // Begin and End are passed through so a handler can assemble chunks; without
                    // chunking one message completes the read.
                    this.OnCompleted(new StoryReadCompletedEventArgs(null, false, e.Data, ResourceID, e.Begin, e.End, m_UserToken));
                }
            }
        }

        /// <summary>
        /// Snapshots the event and callback while the caller holds the lock, clears the callback so
        /// it fires once, then invokes on the pool so handlers do not run under the lock.
        /// </summary>
        private void OnCompleted(StoryReadCompletedEventArgs e)
        {
            EventHandler<StoryReadCompletedEventArgs> copy = Completed;
            EventHandler<StoryReadCompletedEventArgs> callbackCopy = m_CompletedCallBack;
            m_CompletedCallBack = null;
            MyThreadPool.Execute((state) =>
                {
                    if (null != copy)
                    {
                        // Each handler has its own try, so an exception from the event does not
                        // stop the callback.
                        try
                        {
                            copy(this, e);
                        }
                        catch (Exception ex)
                        {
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

        /// <summary>
        /// Raises a completion with the cancelled flag set, but only when a read was actually open.
        /// </summary>
        public void Cancel()
        {
            Cancel(true);
        }

        private void Cancel(bool raiseevent)
        {
            lock(m_SyncLock)
            {
                if (null != m_Timer)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }
                if (null != m_ReadTask)
                {
                    m_ReadTask.NewMessage -= new EventHandler<Message>(OnReadResult);
                    // Cancellation disposes the context, while completion and timeout close it.
                    m_ReadTask.Dispose();
                    m_ReadTask = null;
                    if (raiseevent)
                    {
                        OnCompleted(new StoryReadCompletedEventArgs(null, true, string.Empty, ResourceID, false, false, m_UserToken));
                    }
                }
            }
        }

        public bool Busy
        {
            get
            {
                bool bRet=false;
                lock(m_SyncLock)
                {
                    // True from the start of a read until a reply (with chunking, the last
                    // chunk), timeout or cancel clears the context.
                    bRet=!(null==m_ReadTask);
                }
                return bRet;
            }
        }

        /// <summary>
        /// Free slot for the caller; the read logic never reads it and it is separate from the
        /// context's Tag, which holds the request.
        /// </summary>
        public object Tag
        {
            get
            {
                return m_Tag;
            }
            set
            {
                m_Tag = value;
            }
        }
    }
}
