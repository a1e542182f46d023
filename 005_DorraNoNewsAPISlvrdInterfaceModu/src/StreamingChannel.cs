/*
 * Reads a long-lived HTTP response as a stream of newline-delimited headline text and hands
 * complete batches to a data handler. Start stores the URL, two wait handles and two callbacks,
 * then queues StreamingChannelRun, which begins an async request. HttpRequestReady calls the ready
 * callback and starts reading, and HttpDataStreamReady keeps the read loop going by issuing the
 * next BeginRead. The stream begins with a three-character status and one separator character,
 * followed by m_IFA filler characters that are discarded, and then the headline data. Stop and
 * every callback share m_Lock and m_Stopped, so once stopped, pending callbacks return without
 * acting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net;
using System.IO;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class StreamingChannel
    {
        /// <summary>
        /// Holds the text of the last failure, read through ErrorMessage. Status 420 and failures
        /// in HttpRequestReady set only an event and leave this unchanged.
        /// </summary>
        string m_ErrorMsg = String.Empty;

        string m_StreamingChannelURL;
        EventWaitHandle m_SessionExpiredEvent;
        EventWaitHandle m_ChannelErrorEvent;

        StreamingChannelDataHandler m_NewDataHandler;
        EventHandler m_StreamingChannelReady;

        EventLogger m_Logger;

        /// <summary>
        /// Starts true, so callbacks that run before Start return at once. Start clears it and Stop
        /// sets it.
        /// </summary>
        bool m_Stopped = true;

        object m_Lock = new object();

        HttpWebRequest m_HttpRequest;
        HttpWebResponse m_HttpResponse;
        Stream m_HttpDataStream;
        /// <summary>
        /// The raw receive buffer is reused by every BeginRead. Decoded text collects in the
        /// builder below across reads until a delimiter arrives.
        /// </summary>
        byte[] m_StreamingRxBuffer = new byte[1024 * 8];
        StringBuilder m_StreamingDataBuffer = new StringBuilder(1024 * 16);

        /// <summary>
        /// These two flags track the status and filler prefix phases. Each is set once and never
        /// cleared in this class.
        /// </summary>
        bool m_IFAProcessed;
        bool m_StatusCodeProcessed;
        readonly int m_IFA;

        private static string HeadlineDelimiter { get { return "\n"; } }
        private int InitialFillingAmount { get { return m_IFA; } }

        /// <summary>
        /// ifa is the number of filler characters to discard after the status prefix.
        /// </summary>
        internal StreamingChannel(EventLogger logger, int ifa)
        {
            m_Logger = logger;
            m_IFA = ifa;
        }

        /// <summary>
        /// sessionExpiredEvent is set for status 420; channelErrorEvent is set for any other
        /// failure or when the stream closes. streamingChannelReady is invoked once the response
        /// stream is open.
        /// </summary>
        internal void Start(string streamingchannelURL, EventWaitHandle sessionExpiredEvent, EventWaitHandle channelErrorEvent, StreamingChannelDataHandler datahandler, EventHandler streamingChannelReady)
        {
            m_StreamingChannelURL = streamingchannelURL;
            m_SessionExpiredEvent = sessionExpiredEvent;
            m_ChannelErrorEvent = channelErrorEvent;
            m_NewDataHandler = datahandler;
            m_StreamingChannelReady = streamingChannelReady;

            m_Stopped = false;

            AppThreadPool.Execute(new WaitCallback(StreamingChannelRun), null);
        }

        /// <summary>
        /// Taking the lock keeps Stop from interleaving with a callback. Aborting makes pending
        /// async work complete, and those callbacks then see m_Stopped and return.
        /// </summary>
        internal void Stop()
        {
            lock (m_Lock)
            {
                m_Stopped = true;

                if (null != m_HttpRequest)
                {
                    m_HttpRequest.Abort();
                    m_HttpRequest = null;
                }

                if (null != m_HttpResponse)
                {
                    m_HttpResponse.Close();
                    m_HttpResponse = null;
                }

                if (null != m_HttpDataStream)
                {
                    m_HttpDataStream.Close();
                    m_HttpDataStream = null;
                }
            }
        }

        internal string ErrorMessage
        {
            get { return m_ErrorMsg; }
        }

        private void StreamingChannelRun(object state)
        {
            lock (m_Lock)
            {
                if (m_Stopped)
                {
                    return;
                }
                try
                {
                    // Creation or BeginGetResponse failures are reported synchronously through the
                    // catch block below.
                    m_HttpRequest = (HttpWebRequest)WebRequest.Create(m_StreamingChannelURL);
                    m_HttpRequest.BeginGetResponse(new AsyncCallback(HttpRequestReady), null);
                }
                catch (Exception e)
                {
                    m_ErrorMsg = e.Message;
                    m_Logger.LogError(m_ErrorMsg);
                    if (null != m_HttpRequest)
                    {
                        m_HttpRequest.Abort();
                        m_HttpRequest = null;
                    }
                    m_ChannelErrorEvent.Set();
                }
            }
        }

        private void HttpRequestReady(IAsyncResult ar)
        {
            lock (m_Lock)
            {
                if (m_Stopped)
                {
                    return;
                }
                try
                {
                    // The ready callback runs under m_Lock, before the first read is issued.
                    m_HttpResponse = (HttpWebResponse)m_HttpRequest.EndGetResponse(ar);
                    m_HttpDataStream = m_HttpResponse.GetResponseStream();
                    m_StreamingChannelReady(this, null);
                    m_HttpDataStream.BeginRead(m_StreamingRxBuffer, 0, m_StreamingRxBuffer.Length, new AsyncCallback(HttpDataStreamReady), null);
                }
                catch (Exception e)
                {
                    string errormsg = "Streaming channel error.";

                    if (e is WebException)
                    {
                        WebException we = (WebException)e;
                        if (null != we.Response)
                        {
                            we.Response.Close();
                        }
                        // RequestCanceled comes from Abort during Stop, so it is logged and not
                        // reported as a channel error.
                        if (WebExceptionStatus.RequestCanceled == we.Status)
                        {
                            m_Logger.LogInfo("Streaming channel is canceled.");
                            return;
                        }
                        errormsg = "Streaming channel error:" + we.Status.ToString();
                    }

                    m_Logger.LogError(errormsg);
                    m_ChannelErrorEvent.Set();
                }
            }
        }

        private void HttpDataStreamReady(IAsyncResult ar)
        {
            lock (m_Lock)
            {
                if (m_Stopped)
                {
                    return;
                }
                try
                {
                    // A read of zero bytes means the server closed the stream, which is treated as
                    // a channel error.
                    int bytesRead = m_HttpDataStream.EndRead(ar);
                    if (0 == bytesRead)
                    {
                        string errormsg = "Streaming channel is closed.";
                        m_Logger.LogInfo(errormsg);
                        m_ErrorMsg = errormsg;
                        m_ChannelErrorEvent.Set();
                        return;
                    }
                    m_Logger.LogVerbose(String.Format("Streaming channel received {0} bytes.", bytesRead));

                    string readsofar = Encoding.UTF8.GetString(m_StreamingRxBuffer, 0, bytesRead);
                    m_StreamingDataBuffer.Append(readsofar);

                    if (!m_StatusCodeProcessed)
                    {
                        // For example, if the buffer holds "200\nxyz", the status is "200" and the
                        // first four characters are removed. With fewer than four characters
                        // buffered, another read is issued first.
                        if (4 <= m_StreamingDataBuffer.Length)
                        {
                            m_StatusCodeProcessed = true;
                            String statusCode = m_StreamingDataBuffer.ToString(0, 3);
                            m_StreamingDataBuffer.Remove(0, 4);
                            m_Logger.LogVerbose("Responded status: " + statusCode);

                            if (!statusCode.Equals("200"))
                            {
                                // Once the status has been processed, only "200" lets reading
                                // continue.
                                m_HttpDataStream.Close();
                                // Status 420 signals an expired session; any other non-200 status
                                // closes the stream and sets the channel error event.
                                if("420".Equals(statusCode))
                                {
                                    m_SessionExpiredEvent.Set();
                                }
                                else
                                {
                                    m_ErrorMsg = "Responded status: " + statusCode;
                                    m_ChannelErrorEvent.Set();
                                }
                                m_Logger.LogError("Responded status: " + statusCode);
                                return;
                            }
                        }
                        else
                        {
                            m_Logger.LogVerbose("Read more read data from the streaming channel.");
                            m_HttpDataStream.BeginRead(m_StreamingRxBuffer, 0, m_StreamingRxBuffer.Length, new AsyncCallback(HttpDataStreamReady), null);
                            return;
                        }
                    }

                    if (!m_IFAProcessed)
                    {
                        // For example, with ifa 2048 and 1500 characters buffered, another read is
                        // issued. Once 2048 or more are buffered, the first 2048 are removed and
                        // the remainder is kept.
                        if (m_StreamingDataBuffer.Length >= InitialFillingAmount)
                        {
                            m_Logger.LogInfo("Recieved IFA.");
                            m_IFAProcessed = true;
                            m_StreamingDataBuffer.Remove(0, InitialFillingAmount);
                        }
                        else
                        {
                            m_Logger.LogVerbose("Read more read data from the streaming channel.");
                            m_HttpDataStream.BeginRead(m_StreamingRxBuffer, 0, m_StreamingRxBuffer.Length, new AsyncCallback(HttpDataStreamReady), null);
                            return;
                        }
                    }

                    // For example, with buffer "a\nb\nc", lastDelimiter is 3 and toProcess is
                    // "a\nb". The buffer keeps "\nc", and the leading newline is later dropped by
                    // Trim. A partial last line waits for more data.
                    int lastDelimiter = m_StreamingDataBuffer.ToString().LastIndexOf(HeadlineDelimiter);

                    if (-1 != lastDelimiter)
                    {
                        m_Logger.LogInfo("Recieved new line(s).");

                        string toProcess = m_StreamingDataBuffer.ToString(0, lastDelimiter);

                        m_StreamingDataBuffer.Remove(0, lastDelimiter);

                        // The handler runs on the callback thread while m_Lock is held.
                        m_NewDataHandler(toProcess.Trim());
                    }

                    m_Logger.LogVerbose("Read more read data from the streaming channel.");
                    m_HttpDataStream.BeginRead(m_StreamingRxBuffer, 0, m_StreamingRxBuffer.Length, new AsyncCallback(HttpDataStreamReady), null);
                }
                catch (Exception e)
                {
                    // Any other exception stores its message and sets the channel error event; no
                    // further read is issued.
                    m_ErrorMsg = e.Message;
                    m_ChannelErrorEvent.Set();
                }
            }
        }
    }
}
