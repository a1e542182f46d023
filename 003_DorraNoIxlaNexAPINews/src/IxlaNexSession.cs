/*
 * Keeps one client session to a server alive: it connects through a direct or HTTP-proxy
 * connector, logs in, pings, and reconnects after failures with growing delays. Start calls
 * InternalConnect, whose completion leads to OnConnect_Completed starting the message manager and
 * a Login, and OnLogin_Completed then starts the PingService; a one-shot timeout timer guards each
 * stage. Every failure path (timeouts, connect or login errors, ping failure, session error
 * messages) raises ConnectionStatusChanged through OnConnectionChanged on a pool thread. It then
 * either arms a timer that re-enters InternalConnect after NextRetry or runs SessionCleanup.
 * m_SyncLock guards the shared state, and stale callbacks are filtered by comparing the sender to
 * m_CurrentTask or the timer state to m_TimerStateID.
 */
namespace DorraNo.IxlaNex.API.News
{
    using System;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Threading;

    public class IxlaNexSession
    {
        /// <summary>
        /// Replaced by the CxnInfo carried back in status args before each scheduled retry; callers
        /// only ever receive a clone.
        /// </summary>
        private ConnectionInfo m_CxnInfo;
        private EventLogger m_EventLogger;
        private object m_SyncLock = new object();
        /// <summary>
        /// The connector or Login currently in flight, or null; completion and timeout callbacks
        /// act only while their sender still matches it.
        /// </summary>
        private object m_CurrentTask;
        /// <summary>
        /// Created on the first successful connect and restarted on each new socket; stopped on
        /// every error notification and discarded only by SessionCleanup.
        /// </summary>
        private MessageMgr m_msgMgr;
        private NetworkConnectorCompletionEventArgs m_ConnectResponse;
        private LoginEventArgs m_LoginResponse;
        private IServerInfo m_ServerInfo;
        /// <summary>
        /// One object for the whole session: ShallowCopy fills it after each login and
        /// ResetAccountNumber runs on every disconnect path, so references handed out through
        /// AccountInfo and to service objects see the current values.
        /// </summary>
        private IAccountInfoInternal m_AcctInfoInternal = new AccounttInfoInternal();
        /// <summary>
        /// A fresh token per timer; a timer callback whose state is not this exact object belongs
        /// to a replaced or disposed timer and is ignored.
        /// </summary>
        private object m_TimerStateID;
        private Timer m_Timer;
        private object m_UserToken;
        private PingService m_PingService;
        private ConnectionStat m_CxnStat = new ConnectionStat();
        /// <summary>
        /// Replaced with a fresh sequence after each successful login, so delays grow only across
        /// consecutive failures.
        /// </summary>
        private RetryIntervals m_RetryIntervals = new RetryIntervals();
        private AlertMgrImp m_AlertMgr;
        /// <summary>
        /// The login's message context; a non-empty message on it is handled in OnSessionError as a
        /// session error.
        /// </summary>
        private IMessageContext m_SessionErrorMonitor;
        /// <summary>
        /// Set by Start and cleared by Stop; pooled retry work checks it under the lock so no retry
        /// timer is armed after Stop.
        /// </summary>
        private bool m_SessionStarted;
        /// <summary>
        /// When set, the first success notification is held back until the alert manager state has
        /// been retrieved.
        /// </summary>
        private bool m_AutoRetrieveAlertManagerState;
        private EventHandler<ConnectionStatusChangedEventArgs> m_ConnectionStatusChanged;
        private int m_SessionID = SessionID.NewID;

        /// <summary>
        /// Validates first, so an invalid ConnectionInfo throws ArgumentNullException before any
        /// logger is built.
        /// </summary>
        public IxlaNexSession(ConnectionInfo cxnInfo, IEventListener customEventListener)
        {
            this.ValidateCxnInfo(cxnInfo);
            this.m_CxnInfo = cxnInfo;
            this.m_EventLogger = new EventLogger(this.m_SessionID);
            if (customEventListener == null)
            {
                // With no custom listener, events go to a file listener in the per-session default
                // folder, which needs m_CxnInfo assigned above.
                this.m_EventLogger.Listener = new DefaultEventsListener(this.GetDefaultLogFolder());
            }
            else
            {
                this.m_EventLogger.Listener = customEventListener;
            }
        }

        /// <summary>
        /// Always logs through a DefaultEventsListener; a null or empty folder falls back to the
        /// default path.
        /// </summary>
        public IxlaNexSession(ConnectionInfo cxnInfo, string logFolder)
        {
            this.ValidateCxnInfo(cxnInfo);
            this.m_CxnInfo = cxnInfo;
            this.m_EventLogger = new EventLogger(this.m_SessionID);
            if (string.IsNullOrEmpty(logFolder))
            {
                logFolder = this.GetDefaultLogFolder();
            }
            this.m_EventLogger.Listener = new DefaultEventsListener(logFolder);
        }

        /// <summary>
        /// Empty strings are rejected the same as null, each with an ArgumentNullException naming
        /// the field; proxy name and port are required only for HttpProxy.
        /// </summary>
        private void ValidateCxnInfo(ConnectionInfo cxnInfo)
        {
            if (cxnInfo == null)
            {
                throw new ArgumentNullException("cxnInfo");
            }
            if (string.IsNullOrEmpty(cxnInfo.ServerName))
            {
                throw new ArgumentNullException("cxnInfo.ServerName");
            }
            if (string.IsNullOrEmpty(cxnInfo.ServerPort))
            {
                throw new ArgumentNullException("cxnInfo.ServerPort");
            }
            if (cxnInfo.CxnMethod == ConnectionMethod.HttpProxy)
            {
                if (string.IsNullOrEmpty(cxnInfo.ProxyServerName))
                {
                    throw new ArgumentNullException("cxnInfo.ProxyServerName");
                }
                if (string.IsNullOrEmpty(cxnInfo.ProxyServerPort))
                {
                    throw new ArgumentNullException("cxnInfo.ProxyServerPort");
                }
            }
        }

        /// <summary>
        /// Builds LocalApplicationData\company\app\server-SessionN, preferring the configured
        /// AppName over the API name. Characters in the pattern, such as ':', '*', '?' and '|', are
        /// stripped from each part; for example, server "news:8080" in session 3 yields a folder
        /// ending in \news8080-Session3.
        /// </summary>
        private string GetDefaultLogFolder()
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string pattern = "[\\/:*?\"<>|]";
            string appName = Regex.Replace(APIInfo.Name, pattern, "");
            if (!string.IsNullOrEmpty(this.m_CxnInfo.AppName))
            {
                appName = Regex.Replace(this.m_CxnInfo.AppName, pattern, "");
            }
            string companyName = Regex.Replace(APIInfo.CompanyName, pattern, "");
            string serverName = Regex.Replace(this.m_CxnInfo.ServerName, pattern, "");
            return string.Concat(new object[] { folderPath, @"\", companyName, @"\", appName, @"\", serverName, "-Session", this.m_SessionID });
        }

        /// <summary>
        /// Returns the session's logger itself through its configuration interface, so settings
        /// changed there apply to this session's logging.
        /// </summary>
        public IEventLoggerConfig EventLoggerConfig
        {
            get
            {
                return this.m_EventLogger;
            }
        }

        public void Start(object usertoken)
        {
            this.Start(usertoken, false);
        }

        /// <summary>
        /// Does nothing if already started, so repeated calls keep the first token and flag. It
        /// returns once the connect attempt is launched, and the outcome arrives later through
        /// ConnectionStatusChanged. An unsupported ConnectionMethod, or a non-numeric port with
        /// Direct, throws from here via MakeNetworkConnector.
        /// </summary>
        public void Start(object usertoken, bool autoRetrieveAlertManagerState)
        {
            lock (this.m_SyncLock)
            {
                if (!this.m_SessionStarted)
                {
                    this.m_SessionStarted = true;
                    // Clears any task left from an earlier run so its late completion no longer
                    // matches.
                    this.m_CurrentTask = null;
                    this.m_UserToken = usertoken;
                    this.m_AutoRetrieveAlertManagerState = autoRetrieveAlertManagerState;
                    this.InternalConnect();
                }
            }
        }

        /// <summary>
        /// Runs the teardown on a pool thread and blocks the caller until it finishes. The event is
        /// set in finally, so the wait ends even if cleanup throws. On a session that is not
        /// started it just returns after the round trip.
        /// </summary>
        public void Stop()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            MyThreadPool.Execute(state =>
            {
                lock (this.m_SyncLock)
                {
                    try
                    {
                        if (this.m_SessionStarted)
                        {
                            this.m_SessionStarted = false;
                            this.SessionCleanup();
                        }
                    }
                    finally
                    {
                        done.Set();
                    }
                }
            });
            done.WaitOne();
        }

        /// <summary>
        /// Called with m_SyncLock held, from Start and OnTime2Retry. It dismantles what is left of
        /// a previous connection (error monitor, ping service, socket) before creating a new
        /// connector.
        /// </summary>
        private void InternalConnect()
        {
            if (this.m_SessionErrorMonitor != null)
            {
                this.m_SessionErrorMonitor.NewMessage -= new EventHandler<Message>(this.OnSessionError);
                this.m_SessionErrorMonitor.Close();
                this.m_SessionErrorMonitor = null;
            }
            if (this.m_PingService != null)
            {
                this.m_PingService.Stop();
                this.m_PingService.PingCompleted -= new EventHandler<PingTimeEventArgs>(this.OnPingCompleted);
                this.m_PingService.PingFailed -= new EventHandler(this.OnPingServiceFailed);
                this.m_PingService = null;
            }
            if (this.m_ConnectResponse != null)
            {
                if (this.m_ConnectResponse.Connector != null)
                {
                    // Both directions are shut down before Close so the old socket is released
                    // ahead of the new attempt.
                    this.m_ConnectResponse.Connector.Shutdown(SocketShutdown.Both);
                    this.m_ConnectResponse.Connector.Close();
                }
                this.m_ConnectResponse = null;
            }
            INetworkConnector task = MakeNetworkConnector(this.m_CxnInfo, this.m_EventLogger);
            task.Completed += new EventHandler<NetworkConnectorCompletionEventArgs>(this.OnConnect_Completed);
            this.m_CurrentTask = task;
            task.ConnectAsyn(null);
            this.m_TimerStateID = new object();
            // One-shot timer (period Infinite): if the connect has not completed within
            // ConnectTimedOut, OnConnectTimedOut cancels it.
            this.m_Timer = new Timer(new TimerCallback(this.OnConnectTimedOut), this.m_TimerStateID, this.ConnectTimedOut, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a timer thread. The state check drops callbacks from a timer that has already
        /// been disposed or replaced, for example when the connect completed just before the timer
        /// fired.
        /// </summary>
        private void OnConnectTimedOut(object state)
        {
            lock (this.m_SyncLock)
            {
                if (state == this.m_TimerStateID)
                {
                    this.m_Timer.Dispose();
                    this.m_Timer = null;
                    this.m_TimerStateID = null;
                    INetworkConnector currentTask = this.m_CurrentTask as INetworkConnector;
                    // After Cancel, m_CurrentTask is cleared, so any late completion from this
                    // connector no longer matches and is ignored.
                    currentTask.Cancel();
                    this.m_CurrentTask = null;
                    // The notification runs on a pool thread outside this lock, so user handlers
                    // are not called from within this locked block; the lock is taken again only
                    // to arm the retry timer.
                    MyThreadPool.Execute(delegate (object s) {
                        ConnectionStatusChangedEventArgs args = this.OnConnectionChanged(new ConnectionException("Connect timed out."), false);
                        if (!args.CancelRetry)
                        {
                            lock (this.m_SyncLock)
                            {
                                // Checked again because Stop may have run while the handlers
                                // executed; without it a retry timer could restart a stopped
                                // session.
                                if (this.m_SessionStarted)
                                {
                                    this.m_CxnInfo = args.CxnInfo;
                                    this.m_TimerStateID = new object();
                                    // Waits args.NextRetry milliseconds, as the handlers left it,
                                    // before OnTime2Retry reconnects.
                                    this.m_Timer = new Timer(new TimerCallback(this.OnTime2Retry), this.m_TimerStateID, args.NextRetry, Timeout.Infinite);
                                }
                            }
                        }
                        else
                        {
                            // A handler set CancelRetry, so the session releases its resources
                            // instead of retrying.
                            this.SessionCleanup();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Fires once after the retry delay and starts a new connect under the lock, unless the
        /// timer was superseded or cleanup disposed it.
        /// </summary>
        private void OnTime2Retry(object state)
        {
            lock (this.m_SyncLock)
            {
                if (state == this.m_TimerStateID)
                {
                    this.m_Timer.Dispose();
                    this.m_Timer = null;
                    this.m_TimerStateID = null;
                    this.InternalConnect();
                }
            }
        }

        private void OnConnect_Completed(object sender, NetworkConnectorCompletionEventArgs e)
        {
            lock (this.m_SyncLock)
            {
                // Ignores completions from a connector that is no longer current. A Canceled
                // status is dropped because the timeout or cleanup that cancelled it handles the
                // outcome.
                if (this.m_CurrentTask == sender)
                {
                    // Whether the connect succeeded or failed, its timeout timer is no longer
                    // needed.
                    if (this.m_Timer != null)
                    {
                        this.m_Timer.Dispose();
                        this.m_Timer = null;
                        this.m_TimerStateID = null;
                    }
                    if (e.Status != NetworkConnectionStatus.Canceled)
                    {
                        if (e.Status == NetworkConnectionStatus.Connected)
                        {
                            // Kept so the socket can be shut down on reconnect or cleanup.
                            this.m_ConnectResponse = e;
                            if (this.m_msgMgr == null)
                            {
                                this.m_msgMgr = new MessageMgr(this.m_EventLogger);
                            }
                            // The message manager is reused across reconnects and bound to the new
                            // socket each time.
                            this.m_msgMgr.Start(this.m_ConnectResponse.Connector);
                            Login task = new Login(this.m_CxnInfo, this.m_EventLogger);
                            task.Completed += new EventHandler<LoginEventArgs>(this.OnLogin_Completed);
                            this.m_CurrentTask = task;
                            // The login runs over the message manager; its outcome arrives in
                            // OnLogin_Completed, guarded by a LoginTimedOut timer.
                            task.LoginAsync(this.m_msgMgr, null);
                            this.m_TimerStateID = new object();
                            this.m_Timer = new Timer(new TimerCallback(this.OnLoginTimedOut), this.m_TimerStateID, this.LoginTimedOut, Timeout.Infinite);
                        }
                        else
                        {
                            // A failed connect (neither Connected nor Canceled) notifies with the
                            // connector's message and then retries unless a handler cancels.
                            MyThreadPool.Execute(delegate (object s) {
                                ConnectionStatusChangedEventArgs args = this.OnConnectionChanged(new ConnectionException(e.Message), false);
                                if (!args.CancelRetry)
                                {
                                    lock (this.m_SyncLock)
                                    {
                                        if (this.m_SessionStarted)
                                        {
                                            this.m_CxnInfo = args.CxnInfo;
                                            this.m_TimerStateID = new object();
                                            this.m_Timer = new Timer(new TimerCallback(this.OnTime2Retry), this.m_TimerStateID, args.NextRetry, Timeout.Infinite);
                                        }
                                    }
                                }
                                else
                                {
                                    this.SessionCleanup();
                                }
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OnConnectTimedOut for the login stage: it cancels the Login, notifies, then
        /// retries or cleans up.
        /// </summary>
        private void OnLoginTimedOut(object state)
        {
            lock (this.m_SyncLock)
            {
                if (state == this.m_TimerStateID)
                {
                    this.m_Timer.Dispose();
                    this.m_Timer = null;
                    this.m_TimerStateID = null;
                    Login currentTask = this.m_CurrentTask as Login;
                    currentTask.Cancel();
                    this.m_CurrentTask = null;
                    MyThreadPool.Execute(delegate (object s) {
                        ConnectionStatusChangedEventArgs args = this.OnConnectionChanged(new ConnectionException("Login timed out."), false);
                        if (!args.CancelRetry)
                        {
                            lock (this.m_SyncLock)
                            {
                                if (this.m_SessionStarted)
                                {
                                    this.m_CxnInfo = args.CxnInfo;
                                    this.m_TimerStateID = new object();
                                    this.m_Timer = new Timer(new TimerCallback(this.OnTime2Retry), this.m_TimerStateID, args.NextRetry, Timeout.Infinite);
                                }
                            }
                        }
                        else
                        {
                            this.SessionCleanup();
                        }
                    });
                }
            }
        }

        private void OnLogin_Completed(object sender, LoginEventArgs e)
        {
            lock (this.m_SyncLock)
            {
                // Ignores stale Login completions; on success it records the login results, and on
                // failure it classifies the error as final or retryable.
                if (this.m_CurrentTask == sender)
                {
                    if (this.m_Timer != null)
                    {
                        this.m_Timer.Dispose();
                        this.m_Timer = null;
                        this.m_TimerStateID = null;
                    }
                    if (!e.IsError)
                    {
                        this.m_LoginResponse = e;
                        this.m_ServerInfo = this.m_LoginResponse.ServerInfo;
                        // Copied into the existing account object rather than replacing it, so
                        // holders of AccountInfo see the new values.
                        this.m_AcctInfoInternal.ShallowCopy(this.m_LoginResponse.AcctInfo);
                        this.m_SessionErrorMonitor = e.MsgContext;
                        this.m_SessionErrorMonitor.NewMessage += new EventHandler<Message>(this.OnSessionError);
                        // A successful login restarts the back-off sequence.
                        this.m_RetryIntervals = new RetryIntervals();
                        // The success notification goes out before pinging starts; the ping
                        // service is created only if the session is still started once the
                        // handlers return.
                        MyThreadPool.Execute(delegate (object s) {
                            this.OnConnectionChanged(null, false);
                            lock (this.m_SyncLock)
                            {
                                if (this.m_SessionStarted)
                                {
                                    this.m_PingService = new PingService(this.m_AcctInfoInternal, this.m_EventLogger);
                                    this.m_PingService.PingCompleted += new EventHandler<PingTimeEventArgs>(this.OnPingCompleted);
                                    this.m_PingService.PingFailed += new EventHandler(this.OnPingServiceFailed);
                                    this.m_PingService.Start(this.m_msgMgr);
                                }
                            }
                        });
                    }
                    else
                    {
                        string errMessage = e.ErrMessage;
                        // ShouldStop may add an error code prefix to errMessage, which
                        // StoppedException then carries.
                        bool shouldStop = ShouldStop(ref errMessage);
                        Exception err = null;
                        if (shouldStop)
                        {
                            err = new StoppedException(errMessage);
                        }
                        else
                        {
                            err = new ConnectionException(e.ErrMessage);
                        }
                        this.m_EventLogger.LogError(ModuleLogID.Error, err.Message);
                        MyThreadPool.Execute(s => {
                            // For a final error CancelRetry starts true and cleanup follows
                            // whatever the handlers set; otherwise the handlers decide between
                            // cleanup and retry.
                            ConnectionStatusChangedEventArgs args = this.OnConnectionChanged(err, shouldStop);
                            if (!shouldStop)
                            {
                                if (args.CancelRetry)
                                {
                                    this.SessionCleanup();
                                }
                                else
                                {
                                    lock (this.m_SyncLock)
                                    {
                                        if (this.m_SessionStarted)
                                        {
                                            this.m_CxnInfo = args.CxnInfo;
                                            this.m_TimerStateID = new object();
                                            this.m_Timer = new Timer(new TimerCallback(this.OnTime2Retry), this.m_TimerStateID, args.NextRetry, Timeout.Infinite);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                this.SessionCleanup();
                            }
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Classifies a server error text as final. Texts already starting with one of the four
        /// listed codes return true unchanged. Three known texts are rewritten with a code prefix;
        /// for example, "Invalid password." becomes "ERROR 102: Invalid password.". Anything else
        /// returns false and is left as is. It expects a non-null text.
        /// </summary>
        private static bool ShouldStop(ref string errmsg)
        {
            if (((errmsg.StartsWith("ERROR 100:") || errmsg.StartsWith("ERROR 102:")) || errmsg.StartsWith("ERROR 101:")) || errmsg.StartsWith("ERROR 105:"))
            {
                return true;
            }
            if (errmsg.Equals("Invalid password."))
            {
                errmsg = "ERROR 102: Invalid password.";
                return true;
            }
            // Matches any text ending in this phrase, whatever user name precedes it, and keeps
            // the whole text after the prefix.
            if (errmsg.EndsWith("is not a valid user name."))
            {
                errmsg = "ERROR 102: " + errmsg;
                return true;
            }
            if (errmsg.Equals("User account no longer valid."))
            {
                errmsg = "ERROR 105: User account no longer valid.";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Feeds each ping round-trip time into the statistics exposed by ConnectionStat, without
        /// taking m_SyncLock.
        /// </summary>
        private void OnPingCompleted(object sender, PingTimeEventArgs e)
        {
            this.m_CxnStat.Update(e.Elapsed);
        }

        /// <summary>
        /// Statistics are reset even for a stale sender; the rest runs only if the sender is still
        /// the current ping service.
        /// </summary>
        private void OnPingServiceFailed(object sender, EventArgs e)
        {
            this.m_CxnStat.Reset();
            lock (this.m_SyncLock)
            {
                if (this.m_PingService == sender)
                {
                    this.m_PingService.Stop();
                    this.m_PingService.PingCompleted -= new EventHandler<PingTimeEventArgs>(this.OnPingCompleted);
                    this.m_PingService.PingFailed -= new EventHandler(this.OnPingServiceFailed);
                    this.m_PingService = null;
                    // The error monitor belongs to the lost connection, so it is closed here; the
                    // socket is left for InternalConnect or SessionCleanup to shut down.
                    if (this.m_SessionErrorMonitor != null)
                    {
                        this.m_SessionErrorMonitor.NewMessage -= new EventHandler<Message>(this.OnSessionError);
                        this.m_SessionErrorMonitor.Close();
                        this.m_SessionErrorMonitor = null;
                    }
                    this.m_AcctInfoInternal.ResetAccountNumber();
                    MyThreadPool.Execute(delegate (object s) {
                        // Ping loss is reported as a DisconnectedException and always counts as
                        // retryable.
                        ConnectionStatusChangedEventArgs args = this.OnConnectionChanged(new DisconnectedException("Pings failed."), false);
                        if (!args.CancelRetry)
                        {
                            lock (this.m_SyncLock)
                            {
                                if (this.m_SessionStarted)
                                {
                                    this.m_CxnInfo = args.CxnInfo;
                                    this.m_TimerStateID = new object();
                                    this.m_Timer = new Timer(new TimerCallback(this.OnTime2Retry), this.m_TimerStateID, args.NextRetry, Timeout.Infinite);
                                }
                            }
                        }
                        else
                        {
                            this.SessionCleanup();
                        }
                    });
                }
            }
        }

        private void OnSessionError(object sender, Message e)
        {
            lock (this.m_SyncLock)
            {
                // Acts only on a non-empty message from the current error monitor; the monitor is
                // closed first, so one error is handled per login.
                if (sender == this.m_SessionErrorMonitor && !string.IsNullOrEmpty(e.Data))
                {
                    this.m_SessionErrorMonitor.NewMessage -= new EventHandler<Message>(this.OnSessionError);
                    this.m_SessionErrorMonitor.Close();
                    this.m_SessionErrorMonitor = null;
                    if (this.m_PingService != null)
                    {
                        this.m_PingService.Stop();
                        this.m_PingService.PingCompleted -= new EventHandler<PingTimeEventArgs>(this.OnPingCompleted);
                        this.m_PingService.PingFailed -= new EventHandler(this.OnPingServiceFailed);
                        this.m_PingService = null;
                    }
                    this.m_AcctInfoInternal.ResetAccountNumber();
                    string errmsg = e.Data;
                    // Classified like a failed login: a final error skips the retry and goes to
                    // cleanup.
                    bool shouldStop = ShouldStop(ref errmsg);
                    Exception err = null;
                    if (shouldStop)
                    {
                        err = new StoppedException(e.Data);
                    }
                    else
                    {
                        err = new ConnectionException(errmsg);
                    }
                    MyThreadPool.Execute(delegate (object s) {
                        ConnectionStatusChangedEventArgs args = this.OnConnectionChanged(err, shouldStop);
                        if (!shouldStop)
                        {
                            if (args.CancelRetry)
                            {
                                this.SessionCleanup();
                            }
                            else
                            {
                                lock (this.m_SyncLock)
                                {
                                    if (this.m_SessionStarted)
                                    {
                                        this.m_CxnInfo = args.CxnInfo;
                                        this.m_TimerStateID = new object();
                                        this.m_Timer = new Timer(new TimerCallback(this.OnTime2Retry), this.m_TimerStateID, args.NextRetry, Timeout.Infinite);
                                    }
                                }
                            }
                        }
                        else
                        {
                            this.SessionCleanup();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Releases everything the session owns in order: alert manager, pending timer, in-flight
        /// connector or login, ping service, error monitor, message manager, socket, then a default
        /// log listener. Each step skips what is already gone, so a second call finds nothing left
        /// to release. It takes m_SyncLock itself, so pool-thread callers need not hold it, and the
        /// lock is reentrant for callers that already do.
        /// </summary>
        private void SessionCleanup()
        {
            lock (this.m_SyncLock)
            {
                this.m_AcctInfoInternal.ResetAccountNumber();
                if (this.m_AlertMgr != null)
                {
                    this.m_AlertMgr.Shutdown();
                    this.m_AlertMgr = null;
                }
                if (this.m_Timer != null)
                {
                    this.m_Timer.Dispose();
                    this.m_Timer = null;
                    this.m_TimerStateID = null;
                }
                if (this.m_CurrentTask is INetworkConnector)
                {
                    INetworkConnector currentTask = (INetworkConnector)this.m_CurrentTask;
                    currentTask.Cancel();
                    this.m_CurrentTask = null;
                }
                if (this.m_CurrentTask is Login)
                {
                    Login login = (Login)this.m_CurrentTask;
                    login.Cancel();
                    this.m_CurrentTask = null;
                }
                if (this.m_PingService != null)
                {
                    this.m_PingService.Stop();
                    this.m_PingService.PingCompleted -= new EventHandler<PingTimeEventArgs>(this.OnPingCompleted);
                    this.m_PingService.PingFailed -= new EventHandler(this.OnPingServiceFailed);
                    this.m_PingService = null;
                }
                if (this.m_SessionErrorMonitor != null)
                {
                    this.m_SessionErrorMonitor.NewMessage -= new EventHandler<Message>(this.OnSessionError);
                    this.m_SessionErrorMonitor.Close();
                    this.m_SessionErrorMonitor = null;
                }
                if (this.m_msgMgr != null)
                {
                    this.m_msgMgr.Stop();
                    this.m_msgMgr = null;
                }
                if (this.m_ConnectResponse != null)
                {
                    if (this.m_ConnectResponse.Connector != null)
                    {
                        this.m_ConnectResponse.Connector.Shutdown(SocketShutdown.Both);
                        this.m_ConnectResponse.Connector.Close();
                    }
                    this.m_ConnectResponse = null;
                }
                // Only a DefaultEventsListener is disposed, which covers the ones the constructors
                // create; other IEventListener implementations stay open.
                if (this.m_EventLogger.Listener is DefaultEventsListener)
                {
                    this.m_EventLogger.Listener.Dispose();
                    this.m_EventLogger.Listener = null;
                }
            }
        }

        /// <summary>
        /// Holds the value from the last successful login; null before the first one.
        /// </summary>
        public IServerInfo ServerInfo
        {
            get
            {
                IServerInfo info;
                lock (this.m_SyncLock)
                {
                    info = this.m_ServerInfo;
                }
                return info;
            }
        }

        /// <summary>
        /// Returns the same internal object every time; its contents change on login and
        /// disconnect.
        /// </summary>
        public IAccountInfo AccountInfo
        {
            get
            {
                IAccountInfo info;
                lock (this.m_SyncLock)
                {
                    info = this.m_AcctInfoInternal;
                }
                return info;
            }
        }

        public IConnectionStat ConnectionStat
        {
            get
            {
                return this.m_CxnStat;
            }
        }

        /// <summary>
        /// Returns null unless the session is started and a message manager exists, which happens
        /// only after the first successful connect.
        /// </summary>
        public IStoryRead CreateStoryRead()
        {
            IStoryRead read;
            lock (this.m_SyncLock)
            {
                read = this.m_SessionStarted ? ((this.m_msgMgr != null) ? new StoryReadImp(this.m_AcctInfoInternal, this.m_EventLogger, this.m_msgMgr) : null) : null;
            }
            return read;
        }

        public IHistoricalSearch CreateHistoricalSearch()
        {
            IHistoricalSearch search;
            lock (this.m_SyncLock)
            {
                search = this.m_SessionStarted ? ((this.m_msgMgr != null) ? new HistoricalSearchImp(this.m_AcctInfoInternal, this.m_EventLogger, this.m_AcctInfoInternal.EntitledWiresInternal, this.m_msgMgr) : null) : null;
            }
            return search;
        }

        /// <summary>
        /// Creates the alert manager once and returns that instance until SessionCleanup shuts it
        /// down; returns null when not started or before the first connect.
        /// </summary>
        public IAlertMgr GetAlertMgr()
        {
            IAlertMgr m_AlertMgr;
            lock (this.m_SyncLock)
            {
                if (this.m_SessionStarted && (this.m_msgMgr != null))
                {
                    if (this.m_AlertMgr == null)
                    {
                        this.m_AlertMgr = new AlertMgrImp();
                        this.m_AlertMgr.Startup(this.m_AcctInfoInternal, this.m_EventLogger, this.m_AcctInfoInternal.EntitledWiresInternal, this.m_msgMgr);
                    }
                    m_AlertMgr = this.m_AlertMgr;
                }
                else
                {
                    m_AlertMgr = null;
                }
            }
            return m_AlertMgr;
        }

        public IResourceRetrieval CreateResourceRetrieval()
        {
            IResourceRetrieval retrieval;
            lock (this.m_SyncLock)
            {
                retrieval = this.m_SessionStarted ? new ResourceRetrievalImp(this.m_AcctInfoInternal, this.m_EventLogger, this.m_msgMgr) : null;
            }
            return retrieval;
        }

        public ITopStories CreateTopStories()
        {
            ITopStories stories;
            lock (this.m_SyncLock)
            {
                stories = this.m_SessionStarted ? new TopStoriesImp(this.m_AcctInfoInternal, this.m_EventLogger, this.m_AcctInfoInternal.EntitledWiresInternal, this.m_msgMgr) : null;
            }
            return stories;
        }

        public ICodeListLookup CreateCodeListLookup()
        {
            ICodeListLookup lookup;
            lock (this.m_SyncLock)
            {
                // Unlike the other factories, this one receives the session itself rather than the
                // account info and message manager.
                lookup = this.m_SessionStarted ? new CodelistLookupImp(this, this.m_EventLogger) : null;
            }
            return lookup;
        }

        public IMultiSymbolSearch CreateMultiSymbolSearch()
        {
            IMultiSymbolSearch search;
            lock (this.m_SyncLock)
            {
                search = this.m_SessionStarted ? new MultiSymbolSearchImp(this, this.m_EventLogger) : null;
            }
            return search;
        }

        public object Tag { get; set; }

        /// <summary>
        /// Returns a clone, so edits by the caller do not reach the session's settings.
        /// </summary>
        public ConnectionInfo CxnInfo
        {
            get
            {
                return (ConnectionInfo)this.m_CxnInfo.Clone();
            }
        }

        /// <summary>
        /// Builds and publishes one status notification and returns the args so callers can read
        /// the handlers' retry decision. On error it draws the next back-off interval and stops the
        /// message manager; on success NextRetry is -1. With auto retrieval on and no alert manager
        /// yet, the event is deferred until alert state arrives, and no resubmit happens on that
        /// path. Handler exceptions are logged and swallowed.
        /// </summary>
        private ConnectionStatusChangedEventArgs OnConnectionChanged(Exception err, bool cancelRetry)
        {
            int nextRetry = -1;
            if (err != null)
            {
                // Drawn before the handlers run, so the default delay grows with each consecutive
                // failure; see RetryIntervals.
                nextRetry = this.m_RetryIntervals.NextInterval;
                lock (this.m_SyncLock)
                {
                    if (this.m_msgMgr != null)
                    {
                        this.m_msgMgr.Stop();
                    }
                }
            }
            // Named userToken but holds the event args, which also serve as the token for alert
            // state retrieval.
            ConnectionStatusChangedEventArgs userToken = new ConnectionStatusChangedEventArgs(err, this.m_UserToken, this.m_CxnInfo, nextRetry, cancelRetry, this.m_ServerInfo, this.m_AcctInfoInternal);
            if (err == null)
            {
                if (this.m_AutoRetrieveAlertManagerState && (this.m_AlertMgr == null))
                {
                    IAlertMgr mgr = this.GetAlertMgr();
                    if (mgr != null)
                    {
                        mgr.Completed += new EventHandler<AlertMgrRetrievalCompletedEventArgs>(this.Alertmgr_CompletedInternal);
                        // The args travel as the retrieval's user token so
                        // Alertmgr_CompletedInternal can raise them later.
                        mgr.RetrieveAsync(userToken);
                        return userToken;
                    }
                }
                this.Try2ResubmitAllAlerts();
            }
            // Copied to a local so a concurrent unsubscribe cannot null the delegate between the
            // check and the call.
            EventHandler<ConnectionStatusChangedEventArgs> eh = this.m_ConnectionStatusChanged;
            if (eh != null)
            {
                try
                {
                    eh(this, userToken);
                }
                catch (Exception exception)
                {
                    this.m_EventLogger.LogError(ModuleLogID.Error, exception.Message);
                }
            }
            return userToken;
        }

        /// <summary>
        /// After a reconnect, reissues every alert when the manager's AutoResubmitOnReconnect is
        /// set, temporarily applying BackFillOnResubmit for the update and then restoring the
        /// alert's own flag. A failure on one alert is logged and the loop moves on. GetAlertMgr
        /// creates a manager if none exists yet, so this call can start one.
        /// </summary>
        private void Try2ResubmitAllAlerts()
        {
            IAlertMgr alertMgr = this.GetAlertMgr();
            if ((alertMgr != null) && alertMgr.AutoResubmitOnReconnect)
            {
                foreach (IAlert alert in alertMgr.GetAlertObjects())
                {
                    try
                    {
                        bool backFillEnabled = alert.BackFillEnabled;
                        alert.BackFillEnabled = alertMgr.BackFillOnResubmit;
                        alert.UpdateAsync(null);
                        alert.BackFillEnabled = backFillEnabled;
                    }
                    catch (Exception exception)
                    {
                        this.m_EventLogger.LogError(ModuleLogID.Error, exception.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself, so it runs once per retrieval, then raises ConnectionStatusChanged
        /// with the args that OnConnectionChanged deferred. If the session no longer yields an
        /// alert manager, the deferred notification is dropped.
        /// </summary>
        private void Alertmgr_CompletedInternal(object sender, AlertMgrRetrievalCompletedEventArgs e)
        {
            IAlertMgr mgr = this.GetAlertMgr();
            if (mgr != null)
            {
                mgr.Completed -= new EventHandler<AlertMgrRetrievalCompletedEventArgs>(this.Alertmgr_CompletedInternal);
                ConnectionStatusChangedEventArgs userToken = (ConnectionStatusChangedEventArgs)e.UserToken;
                EventHandler<ConnectionStatusChangedEventArgs> eh = this.m_ConnectionStatusChanged;
                if (eh != null)
                {
                    try
                    {
                        eh(this, userToken);
                    }
                    catch (Exception exception)
                    {
                        this.m_EventLogger.LogError(ModuleLogID.Error, exception.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Add and remove lock on the session instance through MethodImplOptions.Synchronized,
        /// separately from m_SyncLock.
        /// </summary>
        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.m_ConnectionStatusChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.m_ConnectionStatusChanged -= value;
            }
        }

        /// <summary>
        /// Only HttpProxy and Direct are supported; any other method throws
        /// NotImplementedException. For Direct the port text must parse as an integer, or int.Parse
        /// throws FormatException.
        /// </summary>
        private static INetworkConnector MakeNetworkConnector(ConnectionInfo cxnInfo, IEventLogger logger)
        {
            if (cxnInfo.CxnMethod == ConnectionMethod.HttpProxy)
            {
                return new HttpProxyConnector(cxnInfo, logger);
            }
            if (cxnInfo.CxnMethod != ConnectionMethod.Direct)
            {
                throw new NotImplementedException(cxnInfo.CxnMethod.ToString());
            }
            return new DirectConnector(cxnInfo.ServerName, int.Parse(cxnInfo.ServerPort), logger);
        }

        public int ID
        {
            get
            {
                return this.m_SessionID;
            }
        }

        /// <summary>
        /// Connect timeout in milliseconds: 0x7530 is 30000, i.e. 30 seconds.
        /// </summary>
        private int ConnectTimedOut
        {
            get
            {
                return 0x7530;
            }
        }

        /// <summary>
        /// Login timeout in milliseconds: 0xea60 is 60000, i.e. one minute.
        /// </summary>
        private int LoginTimedOut
        {
            get
            {
                return 0xea60;
            }
        }
    }
}
