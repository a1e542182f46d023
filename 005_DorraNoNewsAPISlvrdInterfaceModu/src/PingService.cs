/*
 * Sends pings periodically on a worker thread. Start queues PingServiceWorkerThread on
 * AppThreadPool; each round creates a Ping, waits up to one interval for its callback or the exit
 * signal, checks the reply against ids sent since the last match, raises PingCompleted and naps
 * out the rest of the interval. When unmatched ids reach the threshold, the loop ends and Failed
 * is raised. m_NotStartedSignalEvent is set while idle, and m_ExitSignalEvent tells the worker to
 * leave. PingServiceUIDMgr only numbers instances for their log names.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Threading;
using DorraNo.IxlaNex.NewsAPI.Extension;


namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class PingServiceUIDMgr
    {
        /// <summary>
        /// Each read returns the current counter value and then advances it (0, 1, 2, ...). The
        /// lock keeps two threads from reading the same value.
        /// </summary>
        internal static uint GetUID
        {
            get
            {
                uint uid = 0;
                lock (m_GlobalUIDSync)
                {
                    uid = m_GlobalUID++;
                }
                return uid;
            }
        }
        private static uint m_GlobalUID = 0;
        private static object m_GlobalUIDSync = new object();
        
    }

    internal class PingService
    {
        
        #region Constructors

        internal PingService(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger, int failedThreshold, InternalSyncObject internalSyncObject)
        {
            // failedThreshold is used here only as the list's initial capacity; the same value
            // later caps how many unmatched ids may pile up.
            m_SentMessages = new List<string>(failedThreshold);
            m_SessionInfo       = sessionInfo;
            m_FailedThreshold   = failedThreshold; 
            m_TasksMgr          = taskmgr;
            m_Logger            = logger;
            m_InternalSyncObject = internalSyncObject;

            m_Name             = "PingService-" + PingServiceUIDMgr.GetUID.ToString();
        }

        internal void Start(System.TimeSpan pingInterval, object userToken)
        {
            m_Logger.LogVerbose("Starting.");
            
            // WaitOne(0) tests without blocking. If the event is unset, a worker is still running,
            // so a second Start is ignored and the first userToken and interval stay in effect.
            if(!m_NotStartedSignalEvent.WaitOne(0))
            {
                m_Logger.LogVerbose("Already Started.");
                return;
            }

            m_UserToken = userToken;

            m_Logger.LogVerbose("Delegate another thread to handle the job.");
            // Both events are reset before the worker is queued. A Stop that arrives at once then
            // sees the service as running, and an exit signal left from an earlier Stop does not
            // end the new worker straight away.
            m_NotStartedSignalEvent.Reset();
            m_ExitSignalEvent.Reset();
            AppThreadPool.Execute(new WaitCallback(this.PingServiceWorkerThread), pingInterval);

            m_Logger.LogVerbose("Started");
        }

        private void PingServiceWorkerThread(object state)
        {
            System.TimeSpan pingInterval = (System.TimeSpan)state;
            try
            {
                do
                {
                    //
                    // Start timer for 'wait-after-completed' calculation
                    //
                    System.DateTime start = System.DateTime.Now;

                    //
                    // Create a ping task
                    //
                    Ping ping = new Ping(m_SessionInfo, m_TasksMgr, m_Logger);
                    // The id is recorded before the ping is sent. It stays in the list until a
                    // reply matches any recorded id, which clears them all.
                    m_SentMessages.Add(ping.PingMessage);

                    WaitHandle[] handles = null;
                    ManualResetEvent respondedEvent = new ManualResetEvent(false);
                    TaskCompletedEventArgs<IPingResponse> response = null;

                    // The callback runs on whichever thread completes the ping. It stores e in the
                    // captured local before setting the event, so response is already assigned
                    // when WaitAny returns index 0.
                    ping.AsyncStart(delegate(object sender, TaskCompletedEventArgs<IPingResponse> e)
                    {
                        response = e;
                        respondedEvent.Set();
                    });

                    handles = new WaitHandle[] { respondedEvent, m_ExitSignalEvent };

                    //
                    // Obtain a response or timeout to wait
                    //
                    int signaled = WaitHandle.WaitAny(handles, pingInterval);

                    //
                    // Response received, or timeout waited
                    //
                    if (signaled == 0)
                    {
                        //
                        // Response received
                        //
                        m_Logger.LogVerbose("Responded.");
                        // On success, the id is the text from index 4 onward. For example, '200
                        // 12345' gives the id '12345'.
                        if (response.ComplettionType == CompletionType.Success)
                        {
                            string webresp = response.Result.Message;
                            webresp.Substring(0, 3);
                            string responseId = webresp.Substring(4);

                            // A match clears every pending id, which resets the failure count to
                            // zero. A reply that matches no id leaves the list growing toward the
                            // threshold.
                            if (-1 == m_SentMessages.IndexOf(responseId))
                            {
                                m_Logger.LogError(m_Name + " failed to find PingID:" + responseId);
                            }
                            else
                            {
                                m_SentMessages.Clear();
                            }
                        }
                        else
                        {
                            m_Logger.LogError(ping.Name + " failed.");
                        }
                    }
                    else if (signaled == 1)
                    {
                        //
                        // Exit signaled
                        //
                        m_Logger.LogInfo(m_Name + " signaled to exit.");
                        // Breaking here skips OnFailed below, because m_ExitSignalEvent is set.
                        break;
                    }
                    else if (signaled == WaitHandle.WaitTimeout)
                    {
                        //
                        // Timed out
                        //
                        m_Logger.LogError(m_Name + " timed out.");
                        //
                        // terminate the ping task if it's still time out.
                        //
                        ping.Cancel();
                    }
                    else
                    {
                        m_Logger.LogError(m_Name + " unknown error: WaitAny returns: " + signaled.ToString());
                        //
                        // terminate the ping task
                        //
                        ping.Cancel();
                    }

                    // The count is checked after this round's id was added. With a threshold of 3
                    // and no matching replies, the third round ends the loop; with a threshold of
                    // 1, the first round without a match ends it.
                    if (m_SentMessages.Count >= m_FailedThreshold)
                    {
                        //
                        // Threshold reached
                        //
                        m_Logger.LogWarning(string.Format("{0} failure threshold {1} has reached.", m_Name, m_FailedThreshold));
                        break;
                    }

                    //
                    // Ping completed
                    //
                    System.TimeSpan elapsed = System.DateTime.Now - start;
                    // This fires on every round that reaches it, including failed and timed-out
                    // pings. elapsed covers everything from creating the ping to handling its
                    // outcome.
                    OnPingCompleted(elapsed);


                    //
                    // Wait after ping completed
                    //
                    elapsed = System.DateTime.Now -start;
                    System.TimeSpan span = new System.TimeSpan(0,0,0);
                    // Example: with a 30 s interval and a round that took 2 s, the nap is 28 s. A
                    // timed-out round has already used the full interval, so its nap is zero.
                    if (pingInterval > elapsed)
                    {
                        span = pingInterval - elapsed;
                    }


                    m_Logger.LogInfo(string.Format("{0} is taking a nap - {1}ms.", m_Name, span.TotalMilliseconds));

                    // Waiting on the exit event instead of sleeping lets Stop cut the nap short.
                    if (m_ExitSignalEvent.WaitOne(span))
                    {
                        m_Logger.LogInfo("Signaled to exit.");
                        break;
                    }
                } while (true);

                // The exit event can be unset here only after the threshold break, so only that
                // exit raises Failed.
                if (m_ExitSignalEvent.WaitOne(0) == false)
                {
                    OnFailed(string.Format("{0} failure threshold {1} has reached.", m_Name, m_FailedThreshold));
                }
            }
            finally
            {
                // Runs even if the loop throws. It marks the service idle, so Start can run again
                // and a blocked Stop returns.
                m_NotStartedSignalEvent.Set();
            }
        }

        /// <summary>
        /// Blocks the caller until the worker's finally block sets m_NotStartedSignalEvent, so Stop
        /// returns only after the loop has exited.
        /// </summary>
        internal void Stop()
        {
            m_Logger.LogVerbose ("Stopping");

            if (m_NotStartedSignalEvent.WaitOne(0))
            {
                m_Logger.LogVerbose("Has not started");
                return ;
            }

            m_Logger.LogVerbose("Signal to stop");
            m_ExitSignalEvent.Set();

            m_Logger.LogVerbose("Waiting for exited");
            m_NotStartedSignalEvent.WaitOne();

            m_Logger.LogVerbose("Stopped");
        }

        #endregion 

        #region Events

        private void OnFailed(string errmsg)
        {
            if (Failed != null)
            {
                Failed(this, new PingFailedEventArgs(errmsg, m_UserToken, m_InternalSyncObject));
            }
        }

        internal event EventHandler<PingFailedEventArgs> Failed;

        private void OnPingCompleted(System.TimeSpan elapsed)
        {
            if (PingCompleted != null)
            { 
                PingCompleted(this, new PingTimeEventArgs(elapsed));
            }
        }

        internal event EventHandler<PingTimeEventArgs> PingCompleted;

#endregion

        #region Private Properties
        
        private string  Name
        {
            get
            {
                return m_Name;
            }
        }

#endregion


        #region Members
        private ISessionInfo            m_SessionInfo;
        private TasksManager            m_TasksMgr;
        private EventLogger             m_Logger;
        private ManualResetEvent        m_ExitSignalEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set means no worker is running. Start resets it, and the worker's finally block sets it
        /// again.
        /// </summary>
        private ManualResetEvent        m_NotStartedSignalEvent = new ManualResetEvent(true); // Set initial value to True

        private int                     m_FailedThreshold;
        private List<string>            m_SentMessages;
        private object                  m_UserToken;

        private InternalSyncObject      m_InternalSyncObject;
        private string                  m_Name;



        #endregion
    }
}
