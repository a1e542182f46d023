/*
 * Fetches one top-stories list over the message channel and reports it once as parsed headlines.
 * RetrieveAsync sends a fixed command on a new message context. The request then ends in one of
 * three ways: the reply arrives through OnProcessResult, the timer fires OnTimedOut, or the caller
 * calls Cancel. Whichever path gets m_SyncLock first closes the context and raises the completion.
 * A non-null m_TopStoriesTask is the busy state, and every path clears it, so a late reply from an
 * old context is ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace DorraNo.IxlaNex.API.News
{
	internal class TopStoriesImp : ITopStories
	{
        object m_SyncLock = new object();
        public TopStoriesImp(IAccountNumber acctNumber, IEventLogger logger, List<IWireInfo> entitledWires, MessageMgr msgmgr)
		{
			m_AcctNumber = acctNumber;
			m_Logger = logger;
			m_EntitledWires = entitledWires;
            m_MsgMgr = msgmgr;
		}

		/// <summary>
		/// Throws instead of queueing when a request is already open or the account number is not
		/// valid. Otherwise it sends the request and returns without waiting.
		/// </summary>
		public void RetrieveAsync( object userToken )
		{
			lock (m_SyncLock)
			{
                if (Busy)
                {
                    throw new BusyException("TopStories is in progress.");
                }

                if (!m_AcctNumber.IsAccountNumberValid())
                {
                    throw new NotLoggedInException();
                }

                string commandline = BuildTopStoriesCommand();

                // The handler is attached before the message is sent, so it is already in place
                // when the reply arrives.
                m_TopStoriesTask = m_MsgMgr.CreateMessageContext();
                m_TopStoriesTask.NewMessage += OnProcessResult;

                TopStoriesMessage msgTopStories = new TopStoriesMessage(m_AcctNumber, commandline);
                m_TopStoriesTask.Tag = msgTopStories;
                m_UserToken = userToken;
                m_TopStoriesTask.SendMessage(msgTopStories);
            }
		}

        public void RetrieveAsync(object userToken, uint timedOutms)
        {
            lock (m_SyncLock)
            {
                RetrieveAsync(userToken);

                // A one-shot timer. It needs no state because OnTimedOut reads the token from
                // m_UserToken.
                m_Timer = new Timer(OnTimedOut, null, timedOutms, Timeout.Infinite);
            }
        }

        public void RetrieveAsync(object userToken, EventHandler<TopStoriesCompletedEventArgs> callback)
        {
            lock (m_SyncLock)
            {
                RetrieveAsync(userToken);
                // The callback is stored after the send while the lock is still held.
                // OnProcessResult takes the same lock on a pool thread, so the reply cannot
                // complete before the callback is set.
                m_CompletedCallBack = callback;
            }
        }

        public void RetrieveAsync(object userToken, uint timedOutms, EventHandler<TopStoriesCompletedEventArgs> callback)
        {
            lock (m_SyncLock)
            {
                RetrieveAsync(userToken, timedOutms);
                m_CompletedCallBack = callback;
            }
        }

        /// <summary>
        /// Ends the request with an empty list and a TimeoutException. The context is unsubscribed
        /// and closed, so a reply that comes later is dropped.
        /// </summary>
        private void OnTimedOut(object state)
        {
            lock (m_SyncLock)
            {
                // A null timer means the reply or a Cancel already finished the request.
                if (m_Timer == null) return;

                //
                // This should avoid unnecessary race condition 
                // with m_Timer.Dispose() later due to OnProcessResult getting called.
                //
                m_Timer.Dispose();
                m_Timer = null;

                m_TopStoriesTask.NewMessage -= OnProcessResult;
                m_TopStoriesTask.Close();
                m_TopStoriesTask = null;

                List<IHeadline> headlines = new List<IHeadline>();
                OnCompleted(new TopStoriesCompletedEventArgs(headlines, new TimeoutException("Retrieval timed out"), false, m_UserToken));
            }
        }

		private string BuildTopStoriesCommand()
		{
			return "F top_stories/FI_TOP_INVESTING";
		}

		private void OnProcessResult(object sender, Message e)
		{
            // The work runs on a pool thread, where it waits for m_SyncLock like every other path.
            MyThreadPool.Execute( state => 
                {
                    lock (m_SyncLock)
                    {
                        // Drops a reply from a context that timed out, was cancelled or was
                        // replaced. With no request open, m_TopStoriesTask is null and Equals
                        // returns false.
                        if (!sender.Equals(m_TopStoriesTask)) return;

                        if (m_Timer != null)
                        {
                            m_Timer.Dispose();
                            m_Timer = null;
                        }

                        m_TopStoriesTask.NewMessage -= OnProcessResult;
                        m_TopStoriesTask.Close();
                        m_TopStoriesTask = null;

                        // An error with no text is treated as a lost connection; an error with
                        // text becomes the QueryErrorException message.
                        if (e.Error)
                        {
                            Exception error;
                            if (string.IsNullOrEmpty(e.Data))
                            {
                                error = new ConnectionFailureException("Network connection failed.");
                            }
                            else
                            {
                                error = new QueryErrorException(e.Data);
                            }
                            OnCompleted(new TopStoriesCompletedEventArgs(new List<IHeadline>(), error, false, m_UserToken));
                        }
                        else
                        {
                            List<IHeadline> headlines = ProcessResponse(e.Data);
                            OnCompleted(new TopStoriesCompletedEventArgs(headlines, null, false, m_UserToken));
                        }
                    }
                }
            );
		}

		/// <summary>
		/// Reads the reply line by line, one headline per line. A line that Headline.Parse rejects
		/// is logged and skipped, so the list can be shorter than the reply, and an empty reply
		/// gives an empty list.
		/// </summary>
		private List<IHeadline> ProcessResponse( string rawheadline )
		{
			List<IHeadline> headlines = new List<IHeadline>();
			StringReader headlineStream = new StringReader(rawheadline);
			String line = headlineStream.ReadLine();
			while (line != null)
			{
				IHeadline headline = Headline.Parse(line, m_EntitledWires, m_Logger);
				if (headline == null)
				{
					m_Logger.LogError(ModuleLogID.HeadlineError, "Headline parsing error: " + line);
				}
				else
				{
					headlines.Add(headline);
				}
				line = headlineStream.ReadLine();
			}
			return headlines;
		}

		/// <summary>
		/// Stops any timer. Only when a request is open does it close the context and complete with
		/// Cancelled set and no headlines.
		/// </summary>
		public void Cancel()
		{
			lock (m_SyncLock)
			{
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }

                if (m_TopStoriesTask != null)
                {
                    m_TopStoriesTask.NewMessage -= OnProcessResult;
                    m_TopStoriesTask.Close();
                    m_TopStoriesTask = null;

                    OnCompleted(new TopStoriesCompletedEventArgs(new List<IHeadline>(), null, true, m_UserToken));
                }
            }
		}

		/// <summary>
		/// True from the send until the request completes, times out or is cancelled.
		/// </summary>
		public Boolean Busy
		{
			get
			{
				bool busy;
				lock (m_SyncLock)
				{
					busy = (null != m_TopStoriesTask);
				}
                return busy;
			}
		}
        public object Tag { get; set; }

		public event EventHandler<TopStoriesCompletedEventArgs> Completed;

		/// <summary>
		/// Always called with m_SyncLock held. It copies the event and the callback and clears the
		/// callback so it fires only once. Both run on a pool thread, event first, and any
		/// exception they throw is logged.
		/// </summary>
		private void OnCompleted(TopStoriesCompletedEventArgs e)
		{
            EventHandler<TopStoriesCompletedEventArgs> copy = Completed;
            EventHandler<TopStoriesCompletedEventArgs> callbackCopy = m_CompletedCallBack;
            m_CompletedCallBack = null;

            MyThreadPool.Execute(state =>
                {
                    if (copy != null)
                    {
                        try
                        {
                            copy(this, e);
                        }
                        catch (Exception ex)
                        {
                            m_Logger.LogError(ModuleLogID.Error, ex.Message);
                        }
                    }

                    if (callbackCopy != null)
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
                }
            );
		}

		#region IDisposable Members

		~TopStoriesImp()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// An explicit Dispose cancels an open request, which raises a cancelled completion; the
		/// finalizer path only marks the object disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_Disposed)
			{
				if (disposing)
					Cancel();

				m_Disposed = true;
			}
		}

		#endregion

        private List<IWireInfo> m_EntitledWires;
        private IEventLogger m_Logger;
		private MessageMgr m_MsgMgr;
		private IAccountNumber m_AcctNumber;
		/// <summary>
		/// Context of the open request; it is non-null exactly while Busy is true.
		/// </summary>
		private IMessageContext m_TopStoriesTask;
		private object m_UserToken;
		private Timer m_Timer;
        private EventHandler<TopStoriesCompletedEventArgs> m_CompletedCallBack;

		private bool m_Disposed = false;
	}
}
