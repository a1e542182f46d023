/*
 * Keeps a session with a news server alive. Start launches an asynchronous login; each completed
 * login either schedules a retry or starts the streaming manager and a keep-alive ping service,
 * which share one sync object per session. Failures from streaming or ping run on a pool thread:
 * the session is torn down, subscribers are told through CxnStatusChanged, and a new login follows
 * a wait that Stop can end early through m_ExitSignalEvent. Subscribers may edit the event
 * arguments to cancel retries, swap connection info or change the delay. Data from the current
 * login, guarded by m_LoggeinInfoSync, feeds the public properties and the factory methods.
 */
namespace DorraNo.News.API.SlvrdInterfaceModule
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using DorraNo.IxlaNex.NewsAPI.Extension;
    using System.Net;

    #region NewsTrade

    /// <summary>
    /// Forwards connection-status and streaming-mode notifications, each carrying the caller's user
    /// token. A call to Start after Stop returns at the m_Started check, because m_Started is never
    /// cleared and the exit event is never reset.
    /// </summary>
    public class NewsTrade : IStreamingModeLocked, IConnectionStatusChanged
    {
        private TasksManager m_Tasksmgr;
        private IConnectionInfo m_CxnInfo;
        private bool m_Started;
        private object m_UserToken;
        private ILoggedinInfo m_LoggeinInfo;
        private PingService m_PingService;
        private StreamingManager m_StreamingMgr;
        private TimeSpan m_PollingInterval;
        private TimeSpan m_DrainInterval;
        /// <summary>
        /// Replaced by a fresh instance after each successful login, so retry delays start over
        /// once a session has been established.
        /// </summary>
        private RetryIntervals m_RetryIntervals = new RetryIntervals();
        /// <summary>
        /// Thirty minutes (the constructor takes days, hours, minutes, seconds), passed to every
        /// AsyncLogin call.
        /// </summary>
        private TimeSpan m_LoginTimeOut = new TimeSpan(0, 0, 30, 0);
        private EventLogger m_Logger = new EventLogger();
        /// <summary>
        /// Guards m_LoggeinInfo and m_PingServiceFailedThreshold. Readers see null before the first
        /// login and during each relogin, otherwise a complete login result.
        /// </summary>
        private object m_LoggeinInfoSync = new object();  // sync login info
        /// <summary>
        /// Read only when a PingService is built after a login, so a change through
        /// PingFailedThreshold takes effect from the next session.
        /// </summary>
        private uint m_PingServiceFailedThreshold = 6;
        private EventHandler<ConnectionStatusChangedEventArgs> m_CxnStatusChanged = null;
        private EventHandler<StreamingModeLockedEventArgs> m_StreamingModeLocked = null;
        /// <summary>
        /// Set by Stop and never reset. It also serves as the retry delay: WaitOne(interval)
        /// returns true at once when Stop has already run or runs during the wait.
        /// </summary>
        private ManualResetEvent m_ExitSignalEvent = new ManualResetEvent(false);
        private ConnectionStat m_ConnectionStat = new ConnectionStat();

        private static string Name { get { return "NewsTrade"; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cxnInfo"></param>
        /// <param name="pollingInterval">timer interval (ms) controlling polling</param>
        /// <param name="drainInterval">grace time (ms) for server drain</param>
        public NewsTrade(IConnectionInfo cxnInfo, TimeSpan pollingInterval, TimeSpan drainInterval)
            : this( cxnInfo, pollingInterval, drainInterval, null ) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cxnInfo"></param>
        /// <param name="pollingInterval">timer interval (ms) controlling polling</param>
        /// <param name="drainInterval">grace time (ms) for server drain</param>
        /// <param name="elistener">listener for event & log</param>
        public NewsTrade( IConnectionInfo cxnInfo, TimeSpan pollingInterval,
            TimeSpan drainInterval, EventListener elistener )
        {
            // The constructor only stores settings; no connection is attempted until Start.
            m_CxnInfo = cxnInfo;
            m_PollingInterval = pollingInterval;
            m_DrainInterval = drainInterval;
            
            // Null when the three-argument constructor is used.
            m_Logger.Listener = elistener; 
            m_Logger.LogVerbose( "Object is made." );
        }

        /// <summary>
        /// Event logger. The client accesses this reference to register
        /// their lister for event and log.
        /// </summary>
        public EventLogger EventsLogger { get { return m_Logger; } }

        #region Operations

        /// <summary>
        /// start the process
        /// </summary>
        /// <param name="userToken">object for the user's reference. This is simply passed back
        /// when any async event occurs<see cref="ConnectionStatusChangedEventArgs"/>
        /// <see cref="StreamingModeLockedEventArgs"/></param>
        public void Start( object userToken )
        {
            m_Logger.LogVerbose( "Object is starting." );
            // A repeated Start is ignored, and so is a Start after Stop, since m_Started stays
            // true.
            if( m_Started ) {
                m_Logger.LogVerbose( "Object is already started." );
                return;
            }

            m_UserToken = userToken;  // uesr token is passed back when async event occurs

            m_Started = true;
            // The tasks manager exists only from here on, which is why Stop checks it for null and
            // factory objects receive it only after Start.
            m_Tasksmgr = new TasksManager( m_Logger );
            InitLogin();
            m_Logger.LogVerbose( "Object is started." );
        }

        /// <summary>
        /// Logging into news server. This happens asynchronously in anoter thread, so it 
        /// does not block the caller.
        /// </summary>
        private void InitLogin()
        {
            m_Logger.LogVerbose( "Object is initializing login." );

            // Cleared before each attempt, so the properties and factories report no session while
            // relogging in, and the success path stores the new result.
            lock( m_LoggeinInfoSync ) {
                m_LoggeinInfo = null; // reset to non-login state
            }

            Login login = new Login( m_CxnInfo, m_Tasksmgr, m_Logger );
            login.Completed +=
                new EventHandler<LoginCompletedEventArgs>( LoginCompletedHanlder );
            // The Login object is passed as its own user token; OnLoginCompleted casts it back to
            // detach this handler.
            login.AsyncLogin( m_LoginTimeOut, login );
            m_Logger.LogVerbose( "Object login is initialized." );
        }


        private void LoginCompletedHanlder( object sender, LoginCompletedEventArgs e )
        {
            m_Logger.LogVerbose( "LoginCompleted event is fired." );
            // The work is moved to a pool thread because OnLoginCompleted can block for a whole
            // retry interval in WaitOne.
            AppThreadPool.Execute( new WaitCallback( OnLoginCompleted ), e );
            m_Logger.LogVerbose( "LoginCompleted event is delegated to another thread." );
        }

        /// <summary>
        /// Login attempt has completed.
        /// </summary>
        /// <param name="state"></param>
        private void OnLoginCompleted( object state )
        {
            m_Logger.LogVerbose( "LoginCompleted event handler is invoked." );

            // A zero timeout only tests whether Stop has already run; it does not wait.
            if( m_ExitSignalEvent.WaitOne( 0 ) ) {
                return; // noop. Signaled to exit, this instance is disposed already
            }

            LoginCompletedEventArgs e = (LoginCompletedEventArgs)state;
            // cast to Login is safe because LoginCompletedHanlder is subscribed to names Login
            Login login = (Login)e.UserToken;
            login.Completed -= new EventHandler<LoginCompletedEventArgs>( LoginCompletedHanlder );

            if( e.IsError ) { // it didn't connect.
                m_Logger.LogVerbose( "LoginCompleted event has error:" + e.ErrorMessage );
                m_Logger.LogError( "LoginCompleted event has error:" + e.ErrorMessage );

                // When the login result says not to retry, subscribers are told with cancelRetry
                // true and the instance stops, whatever they set in the arguments.
                bool cancelRetry = !e.ShouldRetry;
                // The event is raised synchronously, so anything a subscriber writes to
                // CancelNextAttempt, CxnInfo or NextAttemptTime is read back by the checks below.
                // The delay offered to them is NextInterval.
                ConnectionStatusChangedEventArgs args =
                    new ConnectionStatusChangedEventArgs( e.ErrorMessage, false,
                        cancelRetry, m_CxnInfo, m_RetryIntervals.NextInterval, m_UserToken );
                OnCxnStatusChanged( args );

                if( cancelRetry ) {
                    Stop();
                    m_Logger.LogInfo( "Connection has finalized." );
                    return;
                }

                if( args.CancelNextAttempt ) {
                    Stop();
                    m_Logger.LogInfo( "Application has requested to stop retry." );
                    return;
                }

                // A replacement connection info object is used by the next Login created in
                // InitLogin.
                if( !args.CxnInfo.Equals( m_CxnInfo ) ) {
                    m_Logger.LogVerbose( "Application has changed the Connection info object to :" + args.CxnInfo.ToString() );
                    m_CxnInfo = args.CxnInfo;
                }

                // Example: if CurrentInterval is 2000 and a subscriber sets NextAttemptTime to
                // 5000, the wait is 5000 ms; an untouched value that equals CurrentInterval keeps
                // 2000.
                int intervalMs = m_RetryIntervals.CurrentInterval;
                if( args.NextAttemptTime != intervalMs ) {
                    m_Logger.LogInfo( "Application has changed next retry time." );
                    intervalMs = args.NextAttemptTime;
                }

                m_Logger.LogVerbose( string.Format( "Connection next retry in {0} ms.",
                    intervalMs ) );

                // The wait is the retry delay itself; a Stop during it ends the cycle without
                // another login.
                if( m_ExitSignalEvent.WaitOne( intervalMs ) ) {
                    m_Logger.LogVerbose( "Signaled to exit." );
                    return; //  noop. This instance is disposed.
                }

                // Starts a fresh asynchronous login, whose completion re-enters this method on
                // another pool thread rather than recursing.
                InitLogin();
                return;
            }

            // connected
            m_Logger.LogInfo( "Session established successfully." );

            ILoggedinInfo lgndInfo = e;
            
            lock ( m_LoggeinInfoSync) {
                // InitLogin cleared the field before this attempt, so it is normally null here and
                // the new result is kept; an existing value is left in place.
                if( m_LoggeinInfo == null ) { // do this only once 
                    m_LoggeinInfo = lgndInfo;
                }
            }

            // reset retry intervals
            m_RetryIntervals = new RetryIntervals();  

            // One sync object per session, handed to both the streaming manager and the ping
            // service. ConnectionFailed checks its Processed flag to skip the recovery steps.
            InternalSyncObject syncObject = new InternalSyncObject();

            // ConnectionFailed stops the streaming manager but keeps it, so it is built only once,
            // with the first session's profiles and wire sources, until Stop clears the field;
            // later logins only restart it.
            if( m_StreamingMgr == null ) {

                m_StreamingMgr = new StreamingManager( m_Tasksmgr, m_Logger,
                        m_LoggeinInfo.SessionInfo.ProfilesAllowed,
                        m_PollingInterval, m_DrainInterval,
                        m_LoggeinInfo.EntitledWireSourcesInternal );

                m_StreamingMgr.StreamingModeLocked +=
                    new EventHandler<StreamingModeLockedEventArgs>( OnStreamingModeLocked );
                m_StreamingMgr.ConnectionError +=
                    new EventHandler<ConnectErrorExtEventArgs>( OnStreamingMgrConnectionError );
            }

            // Restarted with each new session's info and sync object.
            m_StreamingMgr.Start( m_LoggeinInfo.SessionInfo, syncObject );

            // keep alive ping service
            m_PingService = new PingService( m_LoggeinInfo.SessionInfo,
                m_Tasksmgr, m_Logger, (int)m_PingServiceFailedThreshold, syncObject );

            // Failed leads to ConnectionFailed on a pool thread; PingCompleted feeds each elapsed
            // time into m_ConnectionStat.
            m_PingService.Failed +=
                new EventHandler<PingFailedEventArgs>( OnPingServiceFailure );

            m_PingService.PingCompleted +=
                new EventHandler<PingTimeEventArgs>( OnPingCompleted );

            // The ping interval comes from the server's session info.
            m_PingService.Start( m_LoggeinInfo.SessionInfo.PingInterval, null );

            // Connected is reported only after streaming and ping are running; the interval comes
            // from the RetryIntervals just reset.
            ConnectionStatusChangedEventArgs connectedArgs = new ConnectionStatusChangedEventArgs( "Connected", true, false, m_CxnInfo,
                m_RetryIntervals.CurrentInterval, m_UserToken );
            OnCxnStatusChanged( connectedArgs );          
        }

        private void OnStreamingMgrConnectionError( object sender, ConnectErrorExtEventArgs e )
        {
            if( m_ExitSignalEvent.WaitOne( 0 ) ) {
                return;    // noop. Signaled to exit, this instance is disposed already
            }
            // Both failure sources end in ConnectionFailed on a pool thread, since it may wait a
            // full retry interval.
            AppThreadPool.Execute( new WaitCallback( ConnectionFailed ), e );
        }

        private void OnPingCompleted( object sender, PingTimeEventArgs e )
        {
            // Runs for every completed ping and does not check the exit signal.
            m_ConnectionStat.Update( e.Elapsed );
        }

        private void OnPingServiceFailure( object sender, PingFailedEventArgs e )
        {
            if( m_ExitSignalEvent.WaitOne( 0 ) ) {
                return;    // noop. Signaled to exit, this instance is disposed already
            }
            AppThreadPool.Execute( new WaitCallback( ConnectionFailed ), e );
        }

        private void ConnectionFailed( object state )
        {
            string errMsg;
            InternalSyncObject syncObject;

            // The argument type picks where the message and the session's sync object come from;
            // both failure types expose ErrorMessage and SyncObject.
            if( state is PingFailedEventArgs ) {
                PingFailedEventArgs e = (PingFailedEventArgs)state;
                errMsg = e.ErrorMessage;
                syncObject = e.SyncObject;
            }
            else if( state is ConnectErrorExtEventArgs ) {
                ConnectErrorExtEventArgs e = (ConnectErrorExtEventArgs)state;
                errMsg = e.ErrorMessage;
                syncObject = e.SyncObject;
            }
            else {
                // This happens only if this method is subscribed to an unknown object
                string msg = "Unknown object to ConnectionFailed():" + state.ToString();
                m_Logger.LogError( msg );
                // Any other state type is logged and rethrown on the pool thread.
                throw new Exception( msg );
            }

            // Interlocked.Exchange hands the ping service to only one caller, so a concurrent
            // fault or Stop finds null instead of detaching and stopping the same instance twice.
            PingService pingService = Interlocked.Exchange( ref m_PingService, null );
            if( pingService != null ) {
                pingService.Failed -= new EventHandler<PingFailedEventArgs>( OnPingServiceFailure );
                pingService.PingCompleted -= new EventHandler<PingTimeEventArgs>( OnPingCompleted );
                pingService.Stop();
            }

            // Ping teardown above runs for every fault; the recovery below runs only while the
            // session's sync object does not report Processed.
            if( syncObject.Processed ) { // multiple threads faulting
                return;
            }
            // Cancelling all tasks also affects tasks of search, story and top-stories objects,
            // which share this manager.
            m_Tasksmgr.CancelAll();
            StreamingManager streamingMgr = m_StreamingMgr;
            if( streamingMgr != null ) {
                // Stopped with false and left in m_StreamingMgr for reuse at the next login,
                // unlike Stop, which passes true and clears the field.
                streamingMgr.Stop( false );
            }

            // Unlike the login-failure path, retry is never forced off here, and the offered delay
            // is CurrentInterval.
            ConnectionStatusChangedEventArgs args =
                new ConnectionStatusChangedEventArgs( errMsg, false, false,
                    m_CxnInfo, m_RetryIntervals.CurrentInterval,
                    m_UserToken );

            OnCxnStatusChanged( args );

            if( args.CancelNextAttempt ) {
                Stop();
                m_Logger.LogInfo( "Application has requested to stop retry." );
                return;
            }

            int intervalMs = m_RetryIntervals.CurrentInterval;
            if( args.NextAttemptTime != intervalMs ) {
                m_Logger.LogInfo( "Application has changed next retry time." );
                intervalMs = args.NextAttemptTime;
            }

            m_Logger.LogVerbose( string.Format( "Connection next retry in {0} ms.",
                intervalMs ) );

            // If exit is signalled during the wait, Stop runs again. Its Exchange calls then
            // return null, so only task cancellation, the stat reset and the logout request
            // repeat.
            if( m_ExitSignalEvent.WaitOne( intervalMs ) ) {
                Stop();
                m_Logger.LogVerbose( "Signaled to exit." );
                return; //  noop. This instance is disposed.
            }

            // A successful relogin creates a new sync object and ping service and restarts the
            // kept streaming manager.
            InitLogin();
        }

        /// <summary>
        /// Terminate everything and drain
        /// </summary>
        public void Stop()
        {
            // Setting the exit event first makes pending retry waits return at once and turns
            // later pool-thread handlers into no-ops.
            m_Logger.LogVerbose( "Object is stopping." );

            // tell everyone to stop at this instant .. only in this object
            m_ExitSignalEvent.Set();

            // Cleared atomically, so a fault arriving later finds no streaming manager to stop.
            StreamingManager streamingMgr = Interlocked.Exchange( ref m_StreamingMgr, null );
            if( streamingMgr != null ) {
                streamingMgr.Stop( true ); 
            }

            PingService pingService = Interlocked.Exchange( ref m_PingService, null );
            if( pingService != null ) {
                m_Logger.LogVerbose( "Cancelling Ping service." );
                pingService.Failed -= new EventHandler<PingFailedEventArgs>( OnPingServiceFailure );
                pingService.PingCompleted -= new EventHandler<PingTimeEventArgs>( OnPingCompleted );
                pingService.Stop();
            }

            // Null when Start was never called.
            if( m_Tasksmgr != null ) {
                m_Logger.LogVerbose( "Cancelling all tasks manager." );
              m_Tasksmgr.CancelAll();
            }

            // Stats are reset again so a CxnStat read after Stop starts from zero.
            m_ConnectionStat.Reset();

            // release resources in server. Fire the abort, and don't wait for response
            SendLogoutMessage();

            m_Logger.LogVerbose( "Object is stopped." );
        }

        /// <summary>
        /// Stats are reset on every status change, connected or failed. Subscribers run
        /// synchronously on the calling thread, so their edits to e are visible when this returns.
        /// </summary>
        private void OnCxnStatusChanged( ConnectionStatusChangedEventArgs e )
        {
            m_ConnectionStat.Reset();

            if( m_CxnStatusChanged != null ) {
                m_CxnStatusChanged( this, e );
            }
        }

        public event EventHandler<ConnectionStatusChangedEventArgs> CxnStatusChanged
        {
            add { m_CxnStatusChanged += value; }
            remove { m_CxnStatusChanged -= value; }
        }

        /// <summary>
        /// Re-wraps the mode with this instance's user token instead of passing the streaming
        /// manager's arguments on; nothing is built when there is no subscriber.
        /// </summary>
        private void OnStreamingModeLocked( object sender, StreamingModeLockedEventArgs e )
        {
            if( m_StreamingModeLocked != null ) {
                StreamingModeLockedEventArgs args = 
                    new StreamingModeLockedEventArgs( e.Mode, m_UserToken );

                m_StreamingModeLocked( this, args );
            }
        }

        public event EventHandler<StreamingModeLockedEventArgs> StreamingModeLocked
        {
            add { m_StreamingModeLocked += value; }
            remove { m_StreamingModeLocked -= value; }
        }
        
        #endregion   // Operations

        #region Interfaces

        /// <summary>
        /// Null before the first login and during each relogin window.
        /// </summary>
        public IServerInfo ServerInfo {
            get { 
                lock( m_LoggeinInfoSync) {
                    if( m_LoggeinInfo != null ) {
                        return m_LoggeinInfo.ServerInfo;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// The external wire list. Factory objects get AllWireSources and the streaming manager
        /// gets the internal list.
        /// </summary>
        public System.Collections.Generic.List<IWireInfo> WireSources
        {
            get
            {
                lock( m_LoggeinInfoSync ) {
                    if( m_LoggeinInfo != null ) {
                        return m_LoggeinInfo.EntitledWireSourcesExternal;
                    }
                    return null;
                }
            }
        }

        public System.Collections.Generic.List<ITopicCode> TopicCodes
        {
            get
            {
                lock( m_LoggeinInfoSync ) {
                    if ( m_LoggeinInfo != null ) {
                        return m_LoggeinInfo.TopicCodes;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Takes the same lock as the login data so a set is seen by the next PingService
        /// construction.
        /// </summary>
        public uint PingFailedThreshold {
            get {
                uint threshold;
                lock( m_LoggeinInfoSync ) {
                    threshold =  m_PingServiceFailedThreshold; 
                }
                return threshold;
            }
            set {
                lock( m_LoggeinInfoSync ) {
                     m_PingServiceFailedThreshold = value;  
                }
            }
        }

        /// <summary>
        /// The session ID that will be used in all API calls
        /// </summary>
        public string SessionID {
            // Empty rather than null when there is no session.
            get {
                lock( m_LoggeinInfoSync) {
                    if( m_LoggeinInfo != null ) 
                        return m_LoggeinInfo.SessionInfo.SessionID;
                    return string.Empty;
                }
            }
        }

        public bool IsValidFilterString( string filterString )
        {
            // With no login the limit stays 0, so every string fails the check below. Example:
            // with a limit of 256, a length of 255 is valid and 256 is not.
            uint limit = 0;
            lock( m_LoggeinInfoSync ) {
                if( m_LoggeinInfo != null ) {
                    limit = m_LoggeinInfo.ServerInfo.FilterStringLengthLimit;
                }
            }

            if( filterString.Length >= limit )
                return false;

            return true;
        }

        public IConnectionStat CxnStat { 
            // SnapShot is taken, then the same live object is returned, so later pings and resets
            // change what the caller holds.
            get { m_ConnectionStat.SnapShot(); return m_ConnectionStat; } }

        /// <summary>
        /// Null before the first successful login and after Stop.
        /// </summary>
        public IStreamingManager StreamingMgr { get { return m_StreamingMgr; } }

        /// <summary>
        /// Each factory object shares the session info, tasks manager and logger. CancelAll on a
        /// fault or Stop therefore reaches its tasks. Null is returned while not logged in.
        /// </summary>
        public ISearch CreateSearchObject()
        {
            lock( m_LoggeinInfoSync ) {
                if( m_LoggeinInfo == null )
                    return null;
                return new Search( m_LoggeinInfo.SessionInfo, m_Tasksmgr, m_Logger,
                    m_LoggeinInfo.AllWireSources );
            }
        }

        public IMultiSymbolSearch CreateMultiSymbolSearchObject()
        {
            lock( m_LoggeinInfoSync ) {
                if( m_LoggeinInfo == null )
                    return null;

                return new MultiSymbolSearch( m_LoggeinInfo.SessionInfo, m_Tasksmgr,
                    m_Logger, m_LoggeinInfo.AllWireSources );
            }
        }

        public IStory CreateStoryObject()
        {
            lock( m_LoggeinInfoSync ) {
                if( m_LoggeinInfo == null ) // not inited
                    return null;
                return new Story( m_LoggeinInfo.SessionInfo, m_Tasksmgr, m_Logger );
            }
        }

        public ICodeListLookup CreateCodeListLookupObject()
        {
            // Receives this instance instead of session info, and is created even before login.
            return new CodeListLookup( this, m_Logger );
        }

        public ITopStories CreateTopStoriesObject()
        {
            lock ( m_LoggeinInfoSync ) {
                if( m_LoggeinInfo == null ) // not inited
                    return null;
                return new TopStories( m_LoggeinInfo.SessionInfo, m_Tasksmgr, m_Logger,
                    m_LoggeinInfo.AllWireSources );
            }
        }

        #endregion  // Interfaces



        #region Tasks

        /// <summary>
        /// send logoff request that happens just before abort( program exit )
        /// </summary>
        private void SendLogoutMessage()
        {
            // Called from Stop after teardown. Stop does not clear m_LoggeinInfo, so the last
            // session is logged off and ServerInfo and the other properties still answer
            // afterwards.
            try {

                ISessionInfo sessionInfo = null;

                lock( m_LoggeinInfoSync ) {
                    if( m_LoggeinInfo != null ) {
                        sessionInfo = m_LoggeinInfo.SessionInfo;
                    }
                }

                if ( sessionInfo != null ) {
                    // Send request and don't handle response
                    HttpWebRequest webRequest = 
                        (HttpWebRequest)WebRequest.Create(new Uri(LogoffURL(sessionInfo) ));                    
                    // The callback is empty and the response is never read. Exceptions from
                    // building or sending the request are swallowed by the catch below.
                    webRequest.BeginGetResponse( ar => 
                        { 
                            ;// nothing
                        }, null ); 
                }  
   
            }
            catch( Exception ) {
                // NOOP nothing
            }
        }

        private static string LogoffURL( ISessionInfo sessionInfo )
        {
            StringBuilder url = new StringBuilder();

            url.Append( sessionInfo.RequestProtocol + "://" );
            url.Append( sessionInfo.ServerHostName );
            if( !string.IsNullOrEmpty( sessionInfo.ServerPort ) ) {
                url.Append( ":" + sessionInfo.ServerPort );
            }
            url.Append( "/slvrd/logoff?" );
            url.Append( "sid=" + sessionInfo.SessionID );
            // N is the current local time in ticks, so it differs from call to call.
            url.Append( "&tick=" + DateTime.Now.Ticks.ToString() );

            return url.ToString();
        }

        #endregion Tasks
    }
    #endregion NewsTrade
}
