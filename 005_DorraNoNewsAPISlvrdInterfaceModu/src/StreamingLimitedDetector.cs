/*
 * Checks whether the server can stream by requesting a streamingtest URL and reading one chunk of
 * at most 64 bytes. If any bytes arrive, the completion handler receives true; it receives false
 * on a failure. DetectAsync builds the URL from the session info and the ifa, then begins an async
 * request. DetectionRequestReady starts an async read, passing the response along as state.
 * DetectionDataReady closes the response, aborts the request and reports the result. CancelAsync
 * aborts the request and sets m_Cancelled so the callbacks skip the handler.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class StreamingLimitedDetector
    {
        private readonly int m_IFA;
        private ISessionInfo m_SessionInfo;
        EventLogger m_Logger;
        StreamingLimitedDetectorCompletionHandler m_CompletionHandler;
        DateTime m_StartedTime;
        HttpWebRequest m_StreamingCapableTestChannel;
        /// <summary>
        /// Set only by CancelAsync and checked in both callbacks.
        /// </summary>
        bool m_Cancelled;

        private int InitialFillingAmount { get { return m_IFA; } }

        internal StreamingLimitedDetector(ISessionInfo sessioninfo, EventLogger logger, int ifa)
        {
            m_SessionInfo = sessioninfo;
            m_Logger = logger;
            m_IFA = ifa;
        }

        /// <summary>
        /// If creating or starting the request throws, the handler is called synchronously inside
        /// DetectAsync with false. Otherwise it is called later on a callback thread.
        /// </summary>
        internal void DetectAsync(StreamingLimitedDetectorCompletionHandler handler)
        {
            m_CompletionHandler = handler;

            m_StartedTime = DateTime.Now;

            try
            {
                m_StreamingCapableTestChannel = (HttpWebRequest)WebRequest.Create(new Uri(StreamingTestURL()));
                m_StreamingCapableTestChannel.BeginGetResponse(new AsyncCallback(DetectionRequestReady), null);
            }
            catch (Exception)
            {
                m_StreamingCapableTestChannel = null;
                m_Logger.LogInfo("StreamingLimitedDetector failed to establish.");
                m_CompletionHandler(false);
            }
        }

        /// <summary>
        /// Does nothing if no request exists, for example after DetectAsync failed; in that case
        /// m_Cancelled stays false.
        /// </summary>
        internal void CancelAsync()
        {
            if (null != m_StreamingCapableTestChannel)
            {
                m_StreamingCapableTestChannel.Abort();
                m_Cancelled = true;
            }
        }

        private void DetectionRequestReady(IAsyncResult ar)
        {
            try
            {
                HttpWebResponse result = (HttpWebResponse)m_StreamingCapableTestChannel.EndGetResponse(ar);
                Stream receiveStream = result.GetResponseStream();
                byte[] buffer = new byte[64];
                // The response is passed as async state so DetectionDataReady can close it. Only
                // whether the byte count is nonzero matters, so 64 bytes is enough.
                receiveStream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(DetectionDataReady), result);
            }
            catch (Exception)
            {
                // After a cancel, exceptions from the aborted request end here, and the handler is
                // not called.
                if (m_Cancelled)
                {
                    return;
                }

                m_CompletionHandler(false);
            }
        }

        private void DetectionDataReady(IAsyncResult ar)
        {
            if (m_Cancelled)
            {
                return;
            }

            HttpWebResponse response = (HttpWebResponse)ar.AsyncState;
            Stream receiveStream = response.GetResponseStream();
            try
            {
                int receivedBytes = receiveStream.EndRead(ar);
                // Any bytes at all mean true; a read of zero bytes means false.
                bool streamingLimitedSupported = (0 < receivedBytes);

                receiveStream.Close();
                response.Close();
                m_StreamingCapableTestChannel.Abort();

                m_Logger.LogInfo(String.Format("StreamingLimitedDetector took {0} ms to complete.", (DateTime.Now - m_StartedTime).TotalMilliseconds));
                m_CompletionHandler(streamingLimitedSupported);
            }
            catch (Exception)
            {
                m_CompletionHandler(false);
            }
            finally
            {
                // Closing in finally also covers the path where EndRead threw.
                response.Close();
            }
        }

        private string StreamingTestURL()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(m_SessionInfo.RequestProtocol + "://");
            sb.Append(m_SessionInfo.ServerHostName);
            if (!String.IsNullOrEmpty(m_SessionInfo.ServerPort))
            {
                sb.Append(":" + m_SessionInfo.ServerPort);
            }
            sb.Append("/slvrd/streamingtest?");
            sb.Append("sid=" + m_SessionInfo.SessionID);
            sb.Append("&ifa=" + InitialFillingAmount.ToString());
            sb.Append("&tick=" + DateTime.Now.Ticks.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Uses the same scheme, host and port as StreamingTestURL, with the stop path and no ifa
        /// parameter.
        /// </summary>
        private string StreamingTestStopURL()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(m_SessionInfo.RequestProtocol + "://");
            sb.Append(m_SessionInfo.ServerHostName);
            if (!String.IsNullOrEmpty(m_SessionInfo.ServerPort))
            {
                sb.Append(":" + m_SessionInfo.ServerPort);
            }
            sb.Append("/slvrd/streamingteststop?");
            sb.Append("sid=" + m_SessionInfo.SessionID);
            sb.Append("&tick=" + DateTime.Now.Ticks.ToString());

            return sb.ToString();
        }
    }
}
