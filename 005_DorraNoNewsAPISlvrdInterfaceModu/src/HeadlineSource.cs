/*
 * Turns a raw block of text into lists of headlines keyed by alert name, and raises
 * HeadlinesAvailable with the result. Subclasses supply the entitled wires, the worker loop Run
 * and the exit signalling. Start calls OnInit and then queues Run on the app thread pool.
 * ProcessHeadlines calls OnGotHeartBeat first, then parses line by line, and finally passes the
 * map to OnProcessHeadlines, which raises the event only if the map has entries. Failures to
 * connect are reported through ConnectionError.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DorraNo.IxlaNex.NewsAPI.Extension;
using System.IO;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal abstract class HeadlineSource
    {
        internal event EventHandler<HeadlineAvailableEventArgs> HeadlinesAvailable;

        internal event EventHandler<ConnectErrorEventArgs> ConnectionError;

        /// <summary>
        /// A tab separates the alert name from the headline text in each raw line.
        /// </summary>
        protected static char SourceNameMarker { get { return '\t'; } }

        protected EventLogger m_Logger;

        protected abstract List<IWireInfo> EntitledWires { get; }

        internal HeadlineSource(EventLogger logger)
        {
            m_Logger = logger;
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread. When no handler is attached, only a
        /// warning is logged and the headlines are dropped.
        /// </summary>
        protected void OnHeadlinesAvailable(HeadlineAvailableEventArgs e)
        {
            if (null != HeadlinesAvailable)
            {
                m_Logger.LogVerbose("Fire event handler.");
                HeadlinesAvailable(this, e);
            }
            else
            {
                m_Logger.LogWarning("No event handler");
            }
        }

        protected void OnConnectionError(string errmsg)
        {
            if (null != ConnectionError)
            {
                m_Logger.LogVerbose("Fire event handler.");
                ConnectionError(this, new ConnectErrorEventArgs(errmsg, null));
            }
            else
            {
                m_Logger.LogWarning("No event handler");
            }
        }

        internal virtual void OnGotHeartBeat() { }

        /// <summary>
        /// Raises the event only when at least one alert name has a headline. Exceptions thrown by
        /// handlers are caught and logged here, so they do not reach the caller of
        /// ProcessHeadlines.
        /// </summary>
        internal virtual void OnProcessHeadlines(Dictionary<String, List<IHeadline>> headlines)
        {
            if (0 < headlines.Count)
            {
                try
                {
                    HeadlineAvailableEventArgs e = new HeadlineAvailableEventArgs(headlines);
                    OnHeadlinesAvailable(e);
                }
                catch (Exception e)
                {
                    m_Logger.LogError(e.Message);
                }
            }
        }

        internal void ProcessHeadlines(String headlinesRaw)
        {
            Dictionary<String, List<IHeadline>> headlineMap = new Dictionary<String, List<IHeadline>>();

            // The heartbeat hook runs for every raw block, even one that holds no headlines.
            OnGotHeartBeat();

            StringReader reader = new StringReader(headlinesRaw);

            String line = reader.ReadLine();

            while (null != line)
            {
                line = line.Trim();

                // Blank lines and lines that are exactly "heartbeat" after trimming carry no
                // headline and are skipped.
                if (line.Equals(String.Empty) || line.Equals("heartbeat"))
                {
                    line = reader.ReadLine();
                    continue;
                }

                // Only the first tab counts. For example, "AlertA\tX\tY" gives alert name "AlertA"
                // and headline text "X\tY".
                int alertNameIndex = line.IndexOf(SourceNameMarker);

                if (-1 == alertNameIndex)
                {
                    m_Logger.LogInfo("Headline doesn't contain alert name: " + line);
                    line = reader.ReadLine();
                    continue;
                }

                String alertName = line.Substring(0, alertNameIndex).Trim();
                String headlineRawString = line.Substring(alertNameIndex + 1).Trim();

                IHeadline hl = Headline.Parse(headlineRawString, EntitledWires);

                // A null result from parsing means the line is logged with its alert name and
                // skipped. The rest of the block is still processed.
                if (null == hl)
                {
                    m_Logger.LogError(String.Format("Headline parsing error (for alert name [{0}]): {1}", alertName, line));
                    line = reader.ReadLine();
                    continue;
                }

                List<IHeadline> headlineList;

                // Headlines sharing an alert name are grouped into one list, in the order they
                // appear in the block.
                if (!headlineMap.ContainsKey(alertName))
                {
                    headlineList = new List<IHeadline>();
                    headlineMap.Add(alertName, headlineList);
                }
                else
                {
                    headlineList = headlineMap[alertName];
                }

                headlineList.Add(hl);

                line = reader.ReadLine();
            }

            // The map may be empty here; OnProcessHeadlines decides whether to raise the event.
            OnProcessHeadlines(headlineMap);
        }

        protected abstract void SetMustExitNowEvent();
        protected abstract void WaitForHasExitedEvent();

        internal virtual void OnInit() { }

        internal virtual void Start()
        {
            m_Logger.LogVerbose("Starting");

            OnInit();

            // Run executes on a pool thread, so Start returns without waiting for it.
            AppThreadPool.Execute(new WaitCallback(Run), null);

            m_Logger.LogVerbose("Started");
        }

        internal virtual void Stop()
        {
            m_Logger.LogVerbose("Stopping");

            // Stop only signals the run loop to exit; it does not block until the loop has
            // finished.
            SetMustExitNowEvent();

            m_Logger.LogVerbose("Stopped");
        }

        protected abstract void Run(object state);
    }
}
