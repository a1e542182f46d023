/*
 * Polls the server's streaming endpoint over HTTP on a worker thread and hands each headline
 * payload to the base class's ProcessHeadlines. Each cycle builds a fresh URL from the session and
 * waits for either the response or the exit signal. It then reads a three-character status from
 * the start of the body. A 200 clears the consecutive-failure count, 420 reports an expired
 * session and ends the thread, and any other status or any exception counts as a failure. Reaching
 * the failure limit reports a connection error. The base class drives the poller through
 * SetMustExitNowEvent, WaitForHasExitedEvent and Run.
 */
using System;
using System.Threading;
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;


using DorraNo.IxlaNex.NewsAPI;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class HeadlinePoller : HeadlineSource
    {
        internal HeadlinePoller(ISessionInfo sessioninfo, EventLogger logger, TimeSpan pollingInterval,
                              uint failedLimit, List<IWireInfo> entitledWires)
            : base(logger)
        {
            m_SessionInfo = sessioninfo;
            m_PollingInterval = pollingInterval;
            m_FailedLimit = failedLimit;

            m_EntitledWires = entitledWires;

            m_Logger.LogVerbose("Object created.");
        }
        private ISessionInfo m_SessionInfo;
        private TimeSpan   m_PollingInterval;
        /// <summary>
        /// This is compared with &gt;= after each cycle. With a limit of 3, the third consecutive
        /// failure ends polling; a limit of 0 ends it after the first cycle whatever that cycle's
        /// result.
        /// </summary>
        private uint       m_FailedLimit; // With how many failures    the connection will be treated as be terminated.
        private List<IWireInfo> m_EntitledWires;

        /// <summary>
        /// This is a manual-reset event, so once set it stays set. Both the WaitAny inside a cycle
        /// and the interval wait in the loop condition therefore see it.
        /// </summary>
        private EventWaitHandle m_MustExitNow = new ManualResetEvent(false);
        /// <summary>
        /// This stays set after Run ends, so later calls to WaitForHasExitedEvent return at once.
        /// </summary>
        private EventWaitHandle m_HasExited   = new ManualResetEvent(false);

        protected override List<IWireInfo> EntitledWires
        {
            get { return m_EntitledWires; }
        }

        protected override void SetMustExitNowEvent()
        { m_MustExitNow.Set(); }

        protected override void WaitForHasExitedEvent()
        { m_HasExited.WaitOne(); }

        protected override void Run(object state)
        {
            try
            {
                uint FailedCount;

                FailedCount = 0;

                // The event is created once per thread and reset at the top of each cycle, so a
                // completion from the previous request cannot satisfy the next wait.
                ManualResetEvent PollCompletedEvent = new ManualResetEvent(false);

                m_Logger.LogVerbose("Polling channel worker thread running.");

                do
                {
                    try
                    {
                        PollCompletedEvent.Reset();

                        HttpWebRequest Request;

                        Request = (HttpWebRequest)WebRequest.Create(new Uri(PollingURL()));

                        // The callback only signals the event. EndGetResponse is called on this
                        // thread after the wait, so response errors are thrown here and handled by
                        // the catch below.
                        IAsyncResult Async = Request.BeginGetResponse(ar =>
                                 {
                                     PollCompletedEvent.Set();
                                 }, null);

                        // Index 0 is poll completion and index 1 is the exit signal. When both are
                        // set, WaitAny returns the lower index, so a finished response is still
                        // processed before the thread exits.
                        if (WaitHandle.WaitAny(new WaitHandle[] { PollCompletedEvent, m_MustExitNow }) == 0)
                        {
                            // Let's process this Poll respond .
                            HttpWebResponse Response;
                            string ResponseString;
                            string Status;
                            string ResultData;

                            // process the result...
                            Response = (HttpWebResponse)Request.EndGetResponse(Async);

                            ResponseString = new StreamReader(Response.GetResponseStream()).ReadToEnd();
                            Response.Close();

                            // The body is a three-character status, one separator character, then
                            // the data; "200 abc" gives Status "200" and ResultData "abc". A body
                            // shorter than four characters makes Substring throw, and the catch
                            // counts that as a failure.
                            Status    = ResponseString.Substring(0, 3);
                            ResultData= ResponseString.Substring(4).Trim();

                            m_Logger.LogVerbose("Responded status: " + Status);

                            if (Status.Equals("200"))
                            {
                                // reset the failed Count
                                FailedCount = 0;

                                // An empty 200 response is still a successful poll; it just has
                                // nothing to deliver.
                                if (!string.IsNullOrEmpty(ResultData))
                                    ProcessHeadlines(ResultData);
                            }
                            else if (Status.Equals("420"))
                            {
                                // Session is not valid, exit the thread
                               OnConnectionError("Session expired.");
                                // This returns without reaching the failure-limit check; the
                                // finally still sets m_HasExited.
                                return;
                            }
                            else
                            {
                                // make this into failed Count treatment.
                                FailedCount++;
                            }
                        }
                        else
                        {
                            m_Logger.LogInfo("Got signal to exit.");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        // For HTTP error statuses, WebException carries the error response, and
                        // closing it releases the connection before the next poll.
                        WebException we = e as WebException;
                        if (null != we && null != we.Response)
                        {
                            we.Response.Close();
                        }

                        FailedCount++;

                        m_Logger.LogError(string.Format("Polling channel error occurred {0} times.", FailedCount));
                    }

                    // The check runs after every cycle, and a 200 zeroes the count first, so only
                    // consecutive failures add up. Below the limit, the loop condition waits one
                    // polling interval on m_MustExitNow, and a set signal ends the loop without
                    // another poll.
                    if (FailedCount >= m_FailedLimit)
                    {
                        string error = string.Format("Polling channel has been failed {0} times.", FailedCount);

                        m_Logger.LogError(error);

                        OnConnectionError(error);
                        // Leaves the loop without the interval wait; the finally then marks the
                        // thread as exited.
                        break;
                    }

                    // Let's wait Polling Interval first...
                } while (!m_MustExitNow.WaitOne(m_PollingInterval));
            }
            finally
            {
                // This is set in the finally, so WaitForHasExitedEvent returns after every way out
                // of Run, including the early returns.
                m_HasExited.Set();

                m_Logger.LogVerbose("Polling channel worker thread exited.");
            }
        }

        private string PollingURL()
        {
            StringBuilder SB = new StringBuilder();
            SB.Append(m_SessionInfo.RequestProtocol + "://");
            SB.Append(m_SessionInfo.ServerHostName);
            // The port is appended only when one is given; otherwise the protocol default applies.
            if (!string.IsNullOrEmpty(m_SessionInfo.ServerPort))
            {
                SB.Append(":" + m_SessionInfo.ServerPort);
            }
            SB.Append("/slvrd/streaming?");
            SB.Append("sid=" + m_SessionInfo.SessionID);
            SB.Append("&cwd=1");
            // The tick value changes between calls, so successive polling URLs differ.
            SB.Append("&tick=" + DateTime.Now.Ticks.ToString());

            return SB.ToString();
        }
    }
}
