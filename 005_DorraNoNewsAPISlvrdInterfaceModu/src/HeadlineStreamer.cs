/*
 * Keeps a streaming HTTP channel open to the server on a worker thread, replaces it when it fails
 * or ends, and watches heartbeats from a separate thread-pool monitor. Each loop iteration builds
 * a StreamingChannel on the stream URL and waits on the exit signal, the no-heartbeat event,
 * channel ready and channel failed. When the channel reports ready it calls StreamingChannelReady,
 * which launches HeartBeatMonitor. OnGotHeartBeat refreshes the shared time keeper that the
 * monitor reads, and the monitor sets the no-heartbeat event once heartbeats stop. Each
 * iteration's finally stops the monitor before the next channel starts, and failures are counted
 * across iterations until the limit ends the thread.
 */
using System;
using System.Text;
using System.Threading;
using System.Net;
using System.Collections.Generic;
using System.Linq;


using DorraNo.IxlaNex.NewsAPI;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class HeadlineStreamer : HeadlineSource
    {
        internal HeadlineStreamer(ISessionInfo sessioninfo, EventLogger logger, TimeSpan drainInterval,
                                TimeSpan streamingHeartbeatExpectedInterval, uint failedLimit, int ifa,
                                List<IWireInfo> entitledWires)
            : base(logger)
        {
            m_SessionInfo = sessioninfo;
            m_DrainInterval = drainInterval;
            m_StreamingHeartBeatExpectedInterval = streamingHeartbeatExpectedInterval;
            m_FailedLimit                        = failedLimit;
            m_IFA                                = ifa;
            m_EntitledWires                      = entitledWires;

            m_Logger.LogVerbose("Object created.");
        }
        private ISessionInfo m_SessionInfo;
        private TimeSpan   m_DrainInterval;
        private TimeSpan   m_StreamingHeartBeatExpectedInterval;
        private uint       m_FailedLimit; 
        private List<IWireInfo> m_EntitledWires;
        /// <summary>
        /// Counts channel restarts within a run. OnInit resets it, and it is compared with
        /// m_FailedLimit after every iteration; with a limit of 3, the third failed or
        /// heartbeat-lost channel ends the loop and reports an error.
        /// </summary>
        private int                m_StreamingFailureCount;
        /// <summary>
        /// Sent to the server as the ifa query value and also passed to each new StreamingChannel.
        /// </summary>
        private int                m_IFA = 0;


        private EventWaitHandle m_MustExitNow = new ManualResetEvent(false);
        private EventWaitHandle m_HasExited   = new ManualResetEvent(false);

        /// <summary>
        /// HeartBeatMonitor sets this when heartbeats stop. It is reset at the start of each
        /// iteration and whenever a monitor starts, so a stale signal from an earlier channel
        /// cannot end the next wait.
        /// </summary>
        private ManualResetEvent  m_StreamingChannelNoHeartBeatEvent   = new ManualResetEvent(false);
        private ManualResetEvent  m_HeartBeatMonitorMustExitNow        = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled, meaning no monitor is running, so SignalAndWaitHeartBeatMonito2Stop
        /// does nothing before the first monitor has started.
        /// </summary>
        private ManualResetEvent  m_HeartBeatMonitorStopped            = new ManualResetEvent(true);

        /// <summary>
        /// Shared state: OnGotHeartBeat updates it as heartbeats arrive, and the monitor thread
        /// reads LastUpdated to measure the gap.
        /// </summary>
        private UpdatableTimeKeeper  m_StreamingChannelHeartBeartTimeKeeper = new UpdatableTimeKeeper();
     
        protected override List<IWireInfo> EntitledWires
        {
            get { return m_EntitledWires;}
        }

        protected override void SetMustExitNowEvent()
        { m_MustExitNow.Set(); }

        protected override void WaitForHasExitedEvent()
        { m_HasExited.WaitOne(); }

        internal override void OnInit() 
        {
            base.OnInit();

            // Interlocked.Exchange writes the zero atomically, so the reset is done as a single
            // operation with respect to other threads.
            Interlocked.Exchange(ref m_StreamingFailureCount, 0);
        }

        private int InitialFillingAmount { get { return m_IFA; } }

        protected override void Run(object state)
        {
            try
            {
                m_Logger.LogInfo("Streaming channel worker thread running.");

                do
                {
                    try
                    {
                        ManualResetEvent          ChannelReady  = new ManualResetEvent(false);
                        ManualResetEvent          ChannelFailed = new ManualResetEvent(false);
                        m_StreamingChannelNoHeartBeatEvent.Reset();
                        // A new channel is built on every iteration; by this point the previous
                        // one has already been stopped.
                        StreamingChannel          StreamingCxn  = new StreamingChannel(m_Logger, InitialFillingAmount);

                        // ProcessHeadlines receives the stream data, and StreamingChannelReady is
                        // the callback that starts heartbeat monitoring.
                        StreamingCxn.Start(StreamingURL(), ChannelReady, ChannelFailed, new StreamingChannelDataHandler(ProcessHeadlines),
                                           StreamingChannelReady);

                        // The array order fixes the meaning of the index WaitAny returns. The
                        // lowest signaled index wins, so an exit request takes precedence over
                        // every channel event.
                        WaitHandle[] WaitHandles = new WaitHandle[]
                        {
                            m_MustExitNow,
                            m_StreamingChannelNoHeartBeatEvent,
                            ChannelReady,
                            ChannelFailed
                        };

                        int signaled = WaitHandle.WaitAny(WaitHandles);

                        if (0 == signaled) // m_MustExitNow
                        {
                            StreamingCxn.Stop();
                            m_Logger.LogInfo("Got signal to exit.");
                            m_Logger.LogVerbose("stop streaming channel.");
                            return; // done, exit.
                        }

                        if (2 == signaled)
                        {
                            StreamingCxn.Stop();
                            string error = "Session expired.";
                            m_Logger.LogWarning(error);
                            OnConnectionError(error);
                            return;
                        }
                        if (3 == signaled) // ChannelFailed
                        {
                            // Logs the channel's own error text before stopping it, then counts
                            // one failure.
                            m_Logger.LogError(StreamingCxn.ErrorMessage);
                            StreamingCxn.Stop();
                            m_StreamingFailureCount++;
                        }
                        else // it's done here, restart a new one
                        {
                            // NOTICE! due the protocol bug, we can not terminate this quietly,
                            // we have to shutdown and then start a new Streaming channel. It involves
                            // check and decision-making overhead.

                            StreamingCxn.Stop();
                            // Index 1, the lost-heartbeat case, also lands here. It is counted as
                            // a failure just like a channel error, so the channel is rebuilt until
                            // the limit is reached.
                            m_StreamingFailureCount++;
                        }
                    }
                    finally
                    {
                        // Runs on every iteration, including the early returns. No monitor is left
                        // watching a stopped channel, and the next channel gets a fresh monitor.
                        SignalAndWaitHeartBeatMonito2Stop();
                    }
                } while (m_StreamingFailureCount < m_FailedLimit);

                // Reached only once the failure count has reached the limit; both early-return
                // paths skip this report.
                string error2 = string.Format("HeadlineStreamer has been failed {0} times.", m_StreamingFailureCount);

                m_Logger.LogError(error2);

                OnConnectionError(error2);
            }
            finally
            {
                // Set in the outer finally, so WaitForHasExitedEvent returns however Run ends.
                m_HasExited.Set();

                m_Logger.LogInfo("HeadlineStreamer worker thread exited.");
            }
        }

        /// <summary>
        /// Runs when the channel reports ready. The monitor runs on the application thread pool,
        /// which leaves Run free to keep waiting on its handles.
        /// </summary>
        private void StreamingChannelReady(object sender, EventArgs e)
        {
            // now start the heart beat monitor .. and this is on thread pool ...
            AppThreadPool.Execute(HeartBeatMonitor, null);
        }

        internal override void OnGotHeartBeat()
        {
            // The gap since the previous heartbeat is computed only for the log line; Update then
            // restarts the measurement from now.
            TimeSpan timeSince = DateTime.Now - m_StreamingChannelHeartBeartTimeKeeper.LastUpdated;
            m_Logger.LogInfo("Got heart beat on streaming channel, last heart beat was on " + m_StreamingChannelHeartBeartTimeKeeper.LastUpdated.ToString("hh:mm:ss.FFF") + " delta:" + ((int)timeSince.TotalMilliseconds).ToString() + " ms");
            m_StreamingChannelHeartBeartTimeKeeper.Update();
        }


        private void SignalAndWaitHeartBeatMonito2Stop()
        {
            // A zero timeout tests the event without blocking: if it is signaled, no monitor is
            // running and there is nothing to stop.
            if (!m_HeartBeatMonitorStopped.WaitOne(0))
            {
                m_HeartBeatMonitorMustExitNow.Set();
                
                // Blocks until the monitor's finally sets the stopped event, which happens on
                // every exit path of the monitor.
                m_HeartBeatMonitorStopped.WaitOne();

                // Left signaled, so the next call does not wait unless a new monitor has been
                // started.
                m_HeartBeatMonitorMustExitNow.Reset(); // don't toggle on here we want to run it again...
            }
        }

        private void HeartBeatMonitor(object state)
        {
            try
            {
                m_Logger.LogInfo("Streaming channel heart beat monitor worker thread running.");

                // Marks a monitor as running, so SignalAndWaitHeartBeatMonito2Stop will signal it
                // and wait for it.
                m_HeartBeatMonitorStopped.Reset();

                m_HeartBeatMonitorMustExitNow.Reset();

                m_StreamingChannelNoHeartBeatEvent.Reset();

                // Restarts the clock when the monitor starts, so the wait for the first heartbeat
                // is measured from now rather than from an earlier channel.
                m_StreamingChannelHeartBeartTimeKeeper.Update();

                // wait a few more seconds ...
                TimeSpan timeOutExtension = new TimeSpan(0, 0, 0, 30); 
                
                // Failure is declared once the gap exceeds the expected interval plus 30 seconds.
                // With an expected interval of 60 seconds, a gap over 90 seconds triggers it, and
                // it is noticed at the next 5-second check, so detection takes up to about 95
                // seconds.
                TimeSpan timeSinceHeartBeat;
                do
                {
                    // Use 5 seconds as the check period
                    if (m_HeartBeatMonitorMustExitNow.WaitOne(new TimeSpan(0, 0, 0, 5)))
                    {
                        m_Logger.LogInfo("Got signal to exit.");
                        return; 
                    }

                    // Recomputed at each check; a heartbeat arriving in between moves LastUpdated
                    // forward and shrinks the gap.
                    timeSinceHeartBeat = (DateTime.Now - m_StreamingChannelHeartBeartTimeKeeper.LastUpdated);
                    
                    // only when MUST_HAVE_HEART_BEAT_WITHIN is elapsed, we assert failure
                    if (timeSinceHeartBeat > (m_StreamingHeartBeatExpectedInterval + timeOutExtension))
                    {
                        m_Logger.LogError(string.Format("Streaming channel did not get a heart beat for {0} seconds.",
                                                        timeSinceHeartBeat));
                        m_Logger.LogInfo("Last heart beat was on " + m_StreamingChannelHeartBeartTimeKeeper.LastUpdated.ToString("hh:mm:ss.FFF") + " delta:" + ((int)timeSinceHeartBeat.TotalMilliseconds).ToString() + " ms");
                        // not told to exit and no heart beat for a while ...
                        m_StreamingChannelNoHeartBeatEvent.Set();
                        // Exits right after signaling; Run then wakes on index 1 and replaces the
                        // channel.
                        break;
                    }
                } while (true);
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed so the thread-pool callback ends normally;
                // the finally still marks the monitor as stopped.
                m_Logger.LogError("Streaming channel heart beat monitor worker thread catches exception : " + e.Message);
            }
            finally
            {
                // Set on every exit path, so a waiting SignalAndWaitHeartBeatMonito2Stop never
                // blocks forever.
                m_HeartBeatMonitorStopped.Set();

                m_Logger.LogInfo("Streaming channel heart beat monitor worker thread exited.");
            }
        }

        private void TellServerToShutdownStreamingChannel()
        {
            try
            {
                HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(new Uri(StreamingStopURL()));

                Request.BeginGetResponse(ar => { }, null);
            }
            catch (Exception)
            {
            }
        }

        private string StreamingURL()
        {
            StringBuilder SB = new StringBuilder();
            SB.Append(m_SessionInfo.RequestProtocol + "://");
            SB.Append(m_SessionInfo.ServerHostName);
            if (!string.IsNullOrEmpty(m_SessionInfo.ServerPort))
            {
                SB.Append(":" + m_SessionInfo.ServerPort);
            }
            SB.Append("/slvrd/streaming?");
            SB.Append("sid=" + m_SessionInfo.SessionID);
            // The drain value is sent in whole milliseconds: a 1.5-second interval sends 1500, and
            // any fraction of a millisecond is dropped by the cast.
            SB.Append("&drain=" + ((uint)m_DrainInterval.TotalMilliseconds).ToString());
            SB.Append("&ifa=" + InitialFillingAmount.ToString());
            SB.Append("&tick="  + DateTime.Now.Ticks.ToString());

            return SB.ToString();
        }

        /// <summary>
        /// Uses the same base address and session id as StreamingURL, but targets the streamingstop
        /// path and carries no drain or ifa values.
        /// </summary>
        private string StreamingStopURL()
        {
            StringBuilder SB = new StringBuilder();
            SB.Append(m_SessionInfo.RequestProtocol + "://");
            SB.Append(m_SessionInfo.ServerHostName);
            if (!string.IsNullOrEmpty(m_SessionInfo.ServerPort))
            {
                SB.Append(":" + m_SessionInfo.ServerPort);
            }
            SB.Append("/slvrd/streamingstop?");
            SB.Append("sid=" + m_SessionInfo.SessionID);
            SB.Append("&tick=" + DateTime.Now.Ticks.ToString());

            return SB.ToString();
        }
    }
}
