/*
 * Runs a headline source on a thread-pool thread and re-raises its events to subscribers, with
 * itself as the sender. Start resets the shared events and launches Run. Run creates a
 * HeadlinePoller with a failure threshold of 3, announces polling mode, starts it, and waits until
 * Stop signals exit or the source reports a connection error. In either case the source is
 * stopped; on error, Run announces Failed mode and forwards the stored error arguments. Stop
 * blocks until Run has finished.
 */
using System;
using System.Threading;
using System.Collections.Generic;


using DorraNo.IxlaNex.NewsAPI;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal sealed class Streamer
    {
        private static TimeSpan DetectionTimeOut
        { get { return new TimeSpan(0, 0, 0, 5); } }

        // Set a limit for Silverdome client
        private static int InitialFillingAmount
        { get { return 2048; } }

        // With how many failures the connection will be treated as be terminated.
        private static uint FailureThreashold
        { get { return 3; } }

        public Streamer(ISessionInfo sessionInfo, EventLogger logger, TimeSpan pollingInterval, TimeSpan drainInterval,
                        TimeSpan streamingHeartBeatExpectedInterval, List<IWireInfo> entitledWires)
        {
            m_SessionInfo = sessionInfo;
            m_Logger = logger;
            m_PollingInterval = pollingInterval;
            m_DrainInterval = drainInterval;
            m_StreamingHeartBeatExpectedInterval = streamingHeartBeatExpectedInterval;
            m_EntitledWires = entitledWires;
        }
        private ISessionInfo m_SessionInfo;
        private TimeSpan   m_PollingInterval;
        private TimeSpan   m_DrainInterval;
        private TimeSpan   m_StreamingHeartBeatExpectedInterval;
        private HeadlineSource m_HeadlineSource;
        private List<IWireInfo> m_EntitledWires;
        private EventLogger m_Logger;

        /// <summary>
        /// Resets all three events, so a restart after an earlier run does not see stale signals.
        /// </summary>
        public void Start()
        {
            m_CxnErrorEvent.Reset();
            m_MustExitNow.Reset();
            m_HasExited.Reset();

            AppThreadPool.Execute(Run, null);
        }

        public void Stop()
        {
            m_MustExitNow.Set();
            // Returns only after Run's finally has set m_HasExited. Start resets that event and
            // only Run sets it, so Stop must follow Start; before any Start the event is unset and
            // this wait does not return.
            m_HasExited.WaitOne();
        }

        private ManualResetEvent m_MustExitNow = new ManualResetEvent(false);
        private ManualResetEvent m_HasExited   = new ManualResetEvent(false);

        private void Run(object state)
        {
            m_Logger.LogInfo("Streamer thread is running.");

            // Only the polling source is used, with the fixed threshold of three consecutive
            // failures.
            m_HeadlineSource = new HeadlinePoller(m_SessionInfo, m_Logger, m_PollingInterval, FailureThreashold, m_EntitledWires);

            try
            {
                m_HeadlineSource.HeadlinesAvailable += OnHeadlinesAvailable;
                m_HeadlineSource.ConnectionError    += OnConnectionError;

                m_Logger.LogInfo("Streamer running in polling mode.");
                OnStreamingModeLocked(StreamingMode.Polling);
                m_HeadlineSource.Start();

                WaitHandle[] WaitHandles = new WaitHandle[]
                {
                    m_MustExitNow, // first handle for the must dead here
                    m_CxnErrorEvent
                };

                // Index 0 is exit and index 1 is a connection error; exit wins when both are set.
                int signaled = WaitHandle.WaitAny(WaitHandles);
                
                m_HeadlineSource.Stop();
                
                // The error is forwarded only after the source has been stopped, using the
                // arguments stored by OnConnectionError.
                if (1 == signaled)
                {
                    OnStreamingModeLocked(StreamingMode.Failed);

                    if (ConnectionError != null)
                        ConnectionError(this, m_CxnError_e);

                }
            }
            finally
            {
                // Handlers are removed on every exit path, so the old source keeps no
                // subscriptions once a later Start creates a new one.
                m_HeadlineSource.HeadlinesAvailable -= OnHeadlinesAvailable;
                m_HeadlineSource.ConnectionError    -= OnConnectionError;

                m_HasExited.Set();

                m_Logger.LogInfo("Streamer thread has exited.");
            }
        }

        private void OnHeadlinesAvailable(object sender, HeadlineAvailableEventArgs e)
        {
            if (HeadlinesAvailable != null)
                HeadlinesAvailable(this, e);
        }

        // Stream several news of the user's interested wires from the server
        public event EventHandler<HeadlineAvailableEventArgs> HeadlinesAvailable;

        private ManualResetEvent      m_CxnErrorEvent = new ManualResetEvent(false);
        private ConnectErrorEventArgs m_CxnError_e;

        private void OnConnectionError(object sender, ConnectErrorEventArgs e)
        {
            // The arguments are stored before the event is set, so Run finds them already in place
            // when it wakes.
            m_CxnError_e = e;
            m_CxnErrorEvent.Set();
        }

        public event EventHandler<ConnectErrorEventArgs> ConnectionError;

        private void OnStreamingModeLocked(StreamingMode mode)
        {
            if (StreamingModeLocked != null)
                StreamingModeLocked(this, new StreamingModeLockedEventArgs(mode, null));
        }

        public event EventHandler<StreamingModeLockedEventArgs> StreamingModeLocked;
    }
}
