/*
 * Runs one news session that first tries a streaming connection and, after repeated failures,
 * falls back to a polling connection. In either mode it exposes the same search, story, code-list,
 * top-stories and alert objects. Start builds the streaming session, and its status handler
 * forwards every change as a CxnStatusChanged event, counts failures and calls SwitchToPollingMode
 * once the count passes the threshold. The first session to connect locks the mode. Each factory
 * method dispatches on whether a streaming session is still held, so a null m_StreamingSession
 * means polling. Server info, topic codes and wires from the last successful login are shared
 * state guarded by a lock on m_LoggedinInfo.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    /// <summary>
    /// Provides both polling and streaming functionality
    /// </summary>
    public class NewsTrade : IStreamingModeLocked, IConnectionStatusChanged, Interface.INewsTrade, Interface.IServerDetails
    {
        // shared by streaming and polling
        private ConnectionInfo m_CxnInfo;

        /// <summary>
        /// Passed to the polling session as its polling interval; the streaming session does not
        /// use it.
        /// </summary>
        private TimeSpan m_PollingInterval;

        // streaming classes
        private DorraNo.IxlaNex.API.News.IxlaNexSession m_StreamingSession;
        private StreamingEventListener m_StreamingEventsListener;

        // polling classes
        private DorraNo.News.API.SlvrdInterfaceModule.NewsTrade m_PollingSession;
        private PollingEventListener m_PollingEventsListener = null;

        // to decide if we need switch over to polling mode
        private int m_ConnectionFailureCount;
        /// <summary>
        /// Handed on to the polling session; the streaming library keeps its own threshold.
        /// </summary>
        private readonly uint m_PingFailureThreshold;

        /// <summary>
        /// Set true by the first successful connection in either mode. Once it is true, streaming
        /// failures are only reported and never counted toward a switch to polling, and Mode
        /// reports a concrete mode instead of None.
        /// </summary>
        private bool m_ModeLocked;

        #region IConnectionStatusChanged

        /// <summary>
        /// The userToken is handed to the streaming session and comes back in its status events,
        /// from where it is copied into every CxnStatusChanged and StreamingModeLocked event raised
        /// for this start.
        /// </summary>
        public void Start(object userToken)
        {
            // always try streaming first
            m_StreamingSession = NewStreamingSession();
            // Subscribing before Start lets status events from the first connection attempt reach
            // the handler.
            m_StreamingSession.ConnectionStatusChanged += new EventHandler<DorraNo.IxlaNex.API.News.ConnectionStatusChangedEventArgs>(OnStreamingSessionConnectionStatusChanged);

            m_StreamingSession.Start(userToken, true);
        }

        /// <summary>
        /// Translates each streaming status event into this class's
        /// ConnectionStatusChangedEventArgs. Errors fall into three cases. StoppedException is
        /// reported as final. In a locked mode the failure is reported and the listener's cancel
        /// choice is copied back. Otherwise the failure is reported and, if not cancelled, counted;
        /// the sixth counted failure (6 &gt; 5) cancels streaming retries and switches to polling.
        /// A success refreshes the cached login data and, on the first success, locks the mode to
        /// streaming.
        /// </summary>
        private void OnStreamingSessionConnectionStatusChanged(object sender, DorraNo.IxlaNex.API.News.ConnectionStatusChangedEventArgs e)
        {
            if (null != e.Error)        // error status
            {
                if (e.Error is DorraNo.IxlaNex.API.News.StoppedException)
                {
                    // A stopped session is reported with true as the third argument, the same
                    // value the polling path uses for finalized failures. No retry decision is
                    // read back from listeners.
                    ConnectionStatusChangedEventArgs newargs = new ConnectionStatusChangedEventArgs(e.Error.Message,
                        false, true, m_CxnInfo, e.NextRetry, e.UserToken);

                    OnCxnStatusChanged(newargs);
                }
                else
                {
                    // user don't want the mode change after setting
                    if (m_ModeLocked)
                    {
                        ConnectionStatusChangedEventArgs newargs = new ConnectionStatusChangedEventArgs(e.Error.Message,
                            false, false, m_CxnInfo, e.NextRetry, e.UserToken);

                        OnCxnStatusChanged(newargs);
                        // Listeners set CancelNextAttempt during the synchronous event call, so
                        // reading it after OnCxnStatusChanged returns carries their choice back to
                        // the streaming library.
                        e.CancelRetry = newargs.CancelNextAttempt;
                        return;
                    }

                    ConnectionStatusChangedEventArgs args = new ConnectionStatusChangedEventArgs(e.Error.Message,
                        false, false, m_CxnInfo, e.NextRetry, e.UserToken);

                    OnCxnStatusChanged(args);

                    if (args.CancelNextAttempt)
                    {
                        e.CancelRetry = true;
                        return;
                    }
                    else
                    {
                        // We record the failure time and see if we need switch to polling mode
                        m_ConnectionFailureCount++;
                        // With the threshold at 5, failures one through five let streaming retry;
                        // the sixth uncancelled failure reaches this branch.
                        if (m_ConnectionFailureCount > m_PollingModeSwitchThreshold)
                        {
                            // Streaming retries are stopped through the event args, so
                            // SwitchToPollingMode only detaches the old session rather than
                            // stopping it.
                            e.CancelRetry = true;       // cancel streaming reconnection 

                            // notify user that the mode has been setup
                            OnStreamingModeLocked(new StreamingModeLockedEventArgs(StreamingMode.Polling, e.UserToken));

                            // switch to polling mode
                            SwitchToPollingMode(e.UserToken);
                        }
                    }
                }                
            }
            else        // success status, need notify user mode change
            {
                {
                    // The IServerDetails getters take the same lock, so readers never see server
                    // info, topic codes and wires from different logins.
                    lock (m_LoggedinInfo)
                    {
                        // The server's filter length limit is cached here for IsValidFilterString.
                        m_LoggedinInfo.ServerInfo = new ServerInfoImp((uint)e.ServerInfo.FilterMaxLength);
                        m_AllCodes = TopicCodeStreamingImp.Create(e.ServerInfo.AllCodes);
                        m_EntitledWires = WireInfoStreamingImp.Create(e.AccountInfo.EntitledWires);
                    }

                    // notify user streaming mode is established and enabled
                    if (!m_ModeLocked)
                    {
                        // Only the first successful connection raises StreamingModeLocked; later
                        // reconnects go straight to the Connected report below.
                        m_ModeLocked = true;
                        OnStreamingModeLocked(new StreamingModeLockedEventArgs(StreamingMode.Streaming, e.UserToken));
                    }

                    ConnectionStatusChangedEventArgs args = new ConnectionStatusChangedEventArgs("Connected",
                        true, false, m_CxnInfo, e.NextRetry, e.UserToken);

                    OnCxnStatusChanged(args);
                }
            }
        }

        #endregion


        /// <summary>
        /// Convenient construct
        /// </summary>
        /// <param name="cxnInfo">Connection information</param>
        /// <param name="pollingInterval">Polling mode polling interval. Polling mode use TimeSpan(0, 0, 0) as default reconnection timeout</param>
        /// <param name="pingFailureThreshold">Ping failure threshold</param>
        public NewsTrade(ConnectionInfo cxnInfo, TimeSpan pollingInterval, uint pingFailureThreshold)
            : this(cxnInfo, pollingInterval, pingFailureThreshold, null)
        {
        }

        /// <summary>
        /// Created with the instance, so EventsLogger is never null; the listeners built by both
        /// session builders log through it.
        /// </summary>
        private EventLogger m_Logger = new EventLogger();

        /// <summary>
        /// Events logger
        /// </summary>
        public EventLogger EventsLogger
        {
            get
            {
                return m_Logger;
            }
        }

        /// <summary>
        /// Number of counted streaming failures tolerated before falling back to polling; the
        /// switch happens when the count exceeds it.
        /// </summary>
        readonly int m_PollingModeSwitchThreshold = 5;

        /// <summary>
        /// Also serves as the lock object for all cached login data; this class never reassigns it.
        /// </summary>
        private LoggedinInfo m_LoggedinInfo = new LoggedinInfo();

        /// <summary>
        /// Full construct
        /// </summary>
        /// <param name="cxnInfo">Connection information</param>
        /// <param name="pollingInterval">Polling mode polling interval. Polling mode use TimeSpan(0, 0, 0) as default reconnection timeout</param>
        /// <param name="pingFailureThreshold">Ping failure threshold</param>
        /// <param name="elistener">Events listener</param>
        public NewsTrade(ConnectionInfo cxnInfo, TimeSpan pollingInterval, uint pingFailureThreshold, EventListener elistener)
        {
            // Each instance takes the next value of a process-wide counter, so the first NewsTrade
            // gets "1", the second "2", and so on.
            SessionID = SessionIDGenerator.NewID.ToString();
            m_CxnInfo = cxnInfo;
            m_PollingInterval = pollingInterval;
            m_PingFailureThreshold = pingFailureThreshold;
            m_Logger.Listener = elistener;
        }

        /// <summary>
        /// Stop both streaming and polling mode operation. After stop, all instance object creation relayed to this class
        /// not valid (provided that it first successfully login successfully). Any other instances relayed to this class, if
        /// valid, will be valid still
        /// </summary>
        public void Stop()
        {
            // in case no start() call
            if (null != m_StreamingSession)
            {
                // Unsubscribing first keeps status events raised while the session stops from
                // reaching this object. A new delegate instance still removes the earlier
                // subscription, since delegates compare equal by target and method.
                m_StreamingSession.ConnectionStatusChanged -= new EventHandler<DorraNo.IxlaNex.API.News.ConnectionStatusChangedEventArgs>(OnStreamingSessionConnectionStatusChanged);
                m_StreamingSession.Stop();
                m_StreamingEventsListener = null;
                m_StreamingSession = null;
            }

            if (null != m_PollingSession)
            {
                m_PollingSession.CxnStatusChanged -= OnPollingSessionCxnStatusChanged;
                m_PollingSession.Stop();
                m_PollingEventsListener = null;
                m_PollingSession = null;
            }
        }

        // Switch from streaming mode to polling mode
        private void SwitchToPollingMode(object userToken)
        {
            // Stop streaming mode
            m_StreamingSession.ConnectionStatusChanged -= new EventHandler<DorraNo.IxlaNex.API.News.ConnectionStatusChangedEventArgs>(OnStreamingSessionConnectionStatusChanged);
            // The handler is already unsubscribed, so events from the abandoned session are
            // ignored. Clearing the field is what makes Mode and every factory method take the
            // polling branch.
            m_StreamingSession = null;

            // Create polling mode
            m_PollingSession = NewPollingSession();
            // Subscribing before Start lets the polling session's first status events arrive here.
            m_PollingSession.CxnStatusChanged += new EventHandler<DorraNo.News.API.SlvrdInterfaceModule.ConnectionStatusChangedEventArgs>(OnPollingSessionCxnStatusChanged);

            // Start it
            m_PollingSession.Start(userToken);
        }

        /// <summary>
        /// Mirrors the streaming handler for the polling session. A finalized disconnect is
        /// reported as final, and any other disconnect is reported with the listeners' cancel
        /// choice copied back. No failures are counted, because there is no further mode to switch
        /// to. On success the cached login data comes from the polling session's own properties,
        /// and the first success locks the mode.
        /// </summary>
        private void OnPollingSessionCxnStatusChanged(object sender, DorraNo.News.API.SlvrdInterfaceModule.ConnectionStatusChangedEventArgs e)
        {
            if (!e.Connected)
            {
                if (e.Finalized)
                {
                    ConnectionStatusChangedEventArgs newargs = new ConnectionStatusChangedEventArgs(e.Message,
                        false, true, m_CxnInfo, e.NextAttemptTime, e.UserToken);

                    OnCxnStatusChanged(newargs);
                }
                else
                {
                    ConnectionStatusChangedEventArgs newargs = new ConnectionStatusChangedEventArgs(e.Message,
                        false, false, m_CxnInfo, e.NextAttemptTime, e.UserToken);

                    OnCxnStatusChanged(newargs);

                    e.CancelNextAttempt = newargs.CancelNextAttempt;
                }
            }
            else        // success status, need notify user mode change
            {
                lock (m_LoggedinInfo)
                {
                    m_LoggedinInfo.ServerInfo = new ServerInfoImp(m_PollingSession.ServerInfo.FilterStringLengthLimit);
                    // Unlike streaming, the topic codes and wires here are the polling session's
                    // lists, used as they are without wrapping.
                    m_AllCodes = m_PollingSession.TopicCodes;
                    m_EntitledWires = m_PollingSession.WireSources;
                }

                // notify user polling mode is established and enabled
                if (!m_ModeLocked)
                {
                    // Locking here means later polling reconnections only produce the Connected
                    // report.
                    m_ModeLocked = true;
                    OnStreamingModeLocked(new StreamingModeLockedEventArgs(StreamingMode.Polling, e.UserToken));
                }

                ConnectionStatusChangedEventArgs args = new ConnectionStatusChangedEventArgs("Connected",
                        true, false, m_CxnInfo, e.NextAttemptTime, e.UserToken);

                OnCxnStatusChanged(args);
            }
        }

        //
        //  create polling mode session and set up it
        //
        private DorraNo.News.API.SlvrdInterfaceModule.NewsTrade NewPollingSession()
        {
            // The listener gets verbose-level events with timestamps on and routes the messages
            // into the shared m_Logger.
            m_PollingEventsListener = new PollingEventListener(
                EventType.Verbose, true, m_Logger);

            DorraNo.News.API.SlvrdInterfaceModule.ConnectionInfo pollingcxn;

            // SecureProtocolScheme selects the secure variant of the polling connection info; both
            // variants take the same host, port, app and cookie fields.
            if (m_CxnInfo.SecureProtocolScheme)
            {
                pollingcxn = new DorraNo.News.API.SlvrdInterfaceModule.SecureConnectionInfo(m_CxnInfo.AppName,
                    m_CxnInfo.AppVersion, m_CxnInfo.PollingHostName, m_CxnInfo.PollingPort, m_CxnInfo.SessionCookies);
            }
            else
            {
                pollingcxn = new DorraNo.News.API.SlvrdInterfaceModule.ConnectionInfo(m_CxnInfo.AppName,
                    m_CxnInfo.AppVersion, m_CxnInfo.PollingHostName, m_CxnInfo.PollingPort, m_CxnInfo.SessionCookies);
            }

            // for polling mode, there is no default reconnection timeout
            DorraNo.News.API.SlvrdInterfaceModule.NewsTrade polling = new DorraNo.News.API.SlvrdInterfaceModule.NewsTrade(
                pollingcxn, m_PollingInterval, new TimeSpan(0, 0, 0), m_PollingEventsListener);

            // make a copy of the same settings
            polling.EventsLogger.Enabled = m_Logger.Enabled;
            // Both settings are copied once at creation; later changes to m_Logger.Enabled do not
            // reach the polling logger.
            polling.PingFailedThreshold = m_PingFailureThreshold;

            return polling;
        }

        // create streaming mode session and set it up
        private DorraNo.IxlaNex.API.News.IxlaNexSession NewStreamingSession()
        {
            // try auto proxy
            Uri proxy = null;
            // Detection asks the system default proxy about the streaming host over https. Any
            // exception is swallowed and leaves proxy null, so the session then connects directly.
            try
            {
                Uri dest = new Uri(
                    String.Format("https://{0}:{1}", m_CxnInfo.StreamingHostName, m_CxnInfo.StreamingPort));

                IWebProxy autoproxy = WebRequest.DefaultWebProxy;

                // A bypassed destination also keeps proxy null, which selects the direct
                // ConnectionInfo below.
                if (!autoproxy.IsBypassed(dest))
                {
                    proxy = autoproxy.GetProxy(dest);
                }
            }
            catch
            {
            }

            DorraNo.IxlaNex.API.News.ConnectionInfo newscxn;

            if (null == proxy)
            {
                newscxn = new DorraNo.IxlaNex.API.News.ConnectionInfo(
                    m_CxnInfo.StreamingHostName, m_CxnInfo.StreamingPort, "", "", "",
                    m_CxnInfo.AppName, m_CxnInfo.AppVersion, m_CxnInfo.SessionCookies);
            }
            else
            {
                // The proxy's host and port go in with the HttpProxy connection method; the
                // session cookies are passed in both variants.
                newscxn = new DorraNo.IxlaNex.API.News.ConnectionInfo(
                    m_CxnInfo.StreamingHostName, m_CxnInfo.StreamingPort, "", "", "",
                    m_CxnInfo.AppName, m_CxnInfo.AppVersion, proxy.Host, proxy.Port.ToString(), "", "",
                    DorraNo.IxlaNex.API.News.ConnectionMethod.HttpProxy, m_CxnInfo.SessionCookies);
            }

            // Kept in a field so that Stop drops it together with the session.
            m_StreamingEventsListener = new StreamingEventListener(m_Logger);

            DorraNo.IxlaNex.API.News.IxlaNexSession session
                = new DorraNo.IxlaNex.API.News.IxlaNexSession(newscxn, m_StreamingEventsListener);

            // Library logging is switched on at verbose level, so every message reaches
            // StreamingEventListener, which forwards it to m_Logger by level.
            session.EventLoggerConfig.Enabled = true;
            session.EventLoggerConfig.LogLvl = DorraNo.IxlaNex.API.News.LogLevel.Verbose;

            return session;
        }

        #region delegates and events

        public event EventHandler<ConnectionStatusChangedEventArgs> CxnStatusChanged;

        private void OnCxnStatusChanged(ConnectionStatusChangedEventArgs e)
        {
            // Copying the delegate to a local keeps a handler removed on another thread, between
            // the null check and the call, from causing a null reference.
            EventHandler<ConnectionStatusChangedEventArgs> evtHandler = CxnStatusChanged;
            if (null != evtHandler)
            {
                evtHandler(this, e);
            }
        }

        public event EventHandler<StreamingModeLockedEventArgs> StreamingModeLocked;

        private void OnStreamingModeLocked(StreamingModeLockedEventArgs e)
        {
            EventHandler<StreamingModeLockedEventArgs> evtHandler = StreamingModeLocked;
            if (null != evtHandler)
            {
                evtHandler(this, e);
            }
        }
        #endregion

        #region IStreamingModeLocked Members

        /// <summary>
        /// Before any successful connection this returns None. After that, a held streaming session
        /// means Streaming, and otherwise Polling.
        /// </summary>
        public StreamingMode Mode
        {
            get
            {
                if (!m_ModeLocked)
                {
                    return StreamingMode.None;
                }

                if (null != m_StreamingSession)
                {
                    return StreamingMode.Streaming;
                }
                else   // in polling mode
                {
                    return StreamingMode.Polling;
                }
            }
        }

        #endregion

        #region IServerDetails Members

        public IServerInfo ServerInfo
            {
                get
                {
                    // The getters return the cached references themselves, not copies, so a caller
                    // keeps the object from whichever login was current when it read.
                    lock (m_LoggedinInfo)
                    {
                        return m_LoggedinInfo.ServerInfo;
                    }
                }
            }

            public List<IWireInfo> WireSources
            {
                get
                {
                    lock (m_LoggedinInfo)
                    {
                        return m_EntitledWires;
                    }
                }
            }

            public List<ITopicCode> TopicCodes
            {
                get
                {
                    lock (m_LoggedinInfo)
                    {
                        return m_AllCodes;
                    }
                }
            }

            /// <summary>
            /// The limit is read under the lock. Before any login ServerInfo is null and the limit
            /// stays 0, so every string is rejected. A string must be strictly shorter than the
            /// limit: with a limit of 256, a 255-character string passes and a 256-character one
            /// fails.
            /// </summary>
            public bool IsValidFilterString(string filterString)
            {
                int length = 0;
                lock (m_LoggedinInfo)
                {
                    if (m_LoggedinInfo.ServerInfo != null)
                        length = (int)m_LoggedinInfo.ServerInfo.FilterStringLengthLimit;
                }

                if (filterString.Length >= length)
                {
                    return false;
                }

                return true;
            }
            #endregion

        #region INewsTrade Members

            public string SessionID{get; private set;}

        public IStreamingManager StreamingMgr
        {
            get
            {
                // Streaming is used whenever a streaming session is held; otherwise the polling
                // session's manager is returned, which needs a polling session to exist.
                if (null != m_StreamingSession)
                {
                    // The AlertsManagerStreamingImp constructor stores itself in the library
                    // manager's Tag. So only the first call configures and wraps the manager, and
                    // later calls reuse that wrapper.
                    IStreamingManager mgr = m_StreamingSession.GetAlertMgr().Tag as IStreamingManager;

                    if (null == mgr)
                    {
                        DorraNo.IxlaNex.API.News.IAlertMgr alertmgr = m_StreamingSession.GetAlertMgr();

                        // auto resubmit were asked. NAPI default were true
                        alertmgr.AutoResubmitOnReconnect = true;

                        // streaming back-fill disabled
                        alertmgr.BackFillOnResubmit = false;

                        mgr = new AlertsManagerStreamingImp(m_StreamingSession.GetAlertMgr());
                    }

                    return mgr;
                }
                else
                {
                    return m_PollingSession.StreamingMgr;
                }
            }
        }

        /// <summary>
        /// Returns null when the streaming library gives no search object; in polling mode the
        /// polling session's result is returned as it is. The other factory methods below follow
        /// the same pattern.
        /// </summary>
        public ISearch CreateSearchObject()
        {
            if (null != m_StreamingSession)
            {
                DorraNo.IxlaNex.API.News.IHistoricalSearch searchStreaming = m_StreamingSession.CreateHistoricalSearch();
                if (null == searchStreaming)
                {
                    return null;
                }

                return new SearchStreamingImp(searchStreaming);
            }
            else        // in polling mode
            {
                return m_PollingSession.CreateSearchObject();
            }
        }

        public IMultiSymbolSearch CreateMultiSymbolSearchObject()
        {
            if (null != m_StreamingSession)
            {
                DorraNo.IxlaNex.API.News.IMultiSymbolSearch searchStreaming = m_StreamingSession.CreateMultiSymbolSearch();
                if (null == searchStreaming)
                {
                    return null;
                }

                return new MultiSymbolSearchStreamingImp(searchStreaming);
            }
            else        // in polling mode
            {
                return m_PollingSession.CreateMultiSymbolSearchObject();
            }
        }

        public IStory CreateStoryObject()
        {
            if (null != m_StreamingSession)
            {
                DorraNo.IxlaNex.API.News.IStoryRead storyStreaming = m_StreamingSession.CreateStoryRead();

                if (null == storyStreaming)
                {
                    return null;
                }

                return new StoryStreamingImp(storyStreaming);
            }
            else        // in polling mode
            {
                return m_PollingSession.CreateStoryObject();
            }
        }

        public ICodeListLookup CreateCodeListLookupObject()
        {
            if (null != m_StreamingSession)
            {
                DorraNo.IxlaNex.API.News.ICodeListLookup codelist = m_StreamingSession.CreateCodeListLookup();

                if (null == codelist)
                {
                    return null;
                }

                return new CodelistLookupStreamingImp(codelist);
            }
            else        // in polling mode
            {
                return m_PollingSession.CreateCodeListLookupObject();
            }
        }

        public ITopStories CreateTopStoriesObject()
        {
            if (null != m_StreamingSession)
            {
                DorraNo.IxlaNex.API.News.ITopStories topstories = m_StreamingSession.CreateTopStories();

                if (null == topstories)
                {
                    return null;
                }

                return new TopStoriesStreamingImp(topstories);
            }
            else        // in polling mode
            {
                return m_PollingSession.CreateTopStoriesObject();
            }
        }

        /// <summary>
        /// Replaced as a whole on every successful login in either mode, always under the
        /// m_LoggedinInfo lock.
        /// </summary>
        private List<ITopicCode> m_AllCodes;

        /// <summary>
        /// Streaming logins fill this through WireInfoStreamingImp.Create; polling logins take the
        /// polling session's own list.
        /// </summary>
        private List<IWireInfo> m_EntitledWires;

        #endregion
    }
}
