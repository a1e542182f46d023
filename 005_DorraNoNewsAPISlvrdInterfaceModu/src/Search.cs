/*
 * Builds and runs one headline search against the server's search endpoint. Callers set the option
 * properties (date window, wire codes, filter, limits, flags). StartSearchAsync then serializes
 * them into form post data and starts a SearchTask. When the task completes, OnSearchTaskCompleted
 * parses the response into headlines, decides whether another page exists and raises
 * SearchCompleted. StartNextPageAsyn resends the same options but moves the end time back to just
 * before the last headline received. m_SearchTask, guarded by lock(this), allows only one request
 * in flight; the two date fields hold all four time modes.
 */
using System;
using System.Text;
using System.Collections.Generic;

using System.IO;

using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class Search : ISearch, IDisposable
    {
        #region Standard Code

        protected ISessionInfo m_SessionInfo;
        protected TasksManager m_TaskMgr;
        protected EventLogger m_Logger;

        /// <summary>
        /// Entitled wires passed to Headline.Parse for every response line.
        /// </summary>
        private List<IWireInfo> m_EntitledWires;

        internal Search(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger, List<IWireInfo> entitledWires)
        {
            this.m_SessionInfo = sessionInfo;
            this.m_TaskMgr = taskmgr;
            this.m_Logger = logger;
            this.m_EntitledWires = entitledWires;
            this.m_Logger.LogVerbose("Object is created.");
        }

        private bool m_Disposed = false;
        ~Search()
        {
            // Do not change this code. Put cleanup code
            // in the Dispose(bool disposing) method below
            this.Dispose(false);
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code 
            // in the Dispose(bool disposing) method below
            this.Dispose(true);
            // Use SupressFinalize in case a subclass of this type
            // implements a finalizer.
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            this.m_Disposed = true;
        }

        #endregion

        //
        // Search options
        //

        private bool m_ReturnTodaysCount = false;
        public bool ReturnTodaysCount
        {
            get { return this.m_ReturnTodaysCount; }
            set { this.m_ReturnTodaysCount = value; }
        }

        /// <summary>
        /// Sent as the request's limit. A reply with fewer headlines than this marks the last page.
        /// </summary>
        private uint m_HeadlineLimit = 64;
        public uint HeadlineLimit
        {
            get { return this.m_HeadlineLimit; }
            set { this.m_HeadlineLimit = value; }
        }

        /// <summary>
        /// Start (m_DT1) and end (m_DT2) of the time window, where MinValue means unset. Both unset
        /// is all history, both set is a range, only m_DT2 is Before, and only m_DT1 is Since; the
        /// Is* properties test exactly these combinations.
        /// </summary>
        private DateTime m_DT1 = DateTime.MinValue;
        private DateTime m_DT2 = DateTime.MinValue;

        public void ResetToAllHistory()
        {
            this.m_DT1 = DateTime.MinValue;
            this.m_DT2 = DateTime.MinValue;
        }
        public bool IsAllHistory { get { return (this.m_DT1.Equals(DateTime.MinValue) && this.m_DT2.Equals(DateTime.MinValue)); } }

        /// <summary>
        /// Orders the bounds so m_DT1 is never later than m_DT2; passing 10:00 as from and 09:00 as
        /// to stores 09:00 to 10:00. If either argument is MinValue, the result reads as Before or
        /// Since instead of a range.
        /// </summary>
        public void Range(DateTime from, DateTime to)
        {
            if (DateTime.Compare(from, to) > 0)
            {
                DateTime swap = from;
                from = to;
                to = swap;
            }
            this.m_DT1 = from;
            this.m_DT2 = to;
        }
        public bool IsInRange { get { return (!this.m_DT1.Equals(DateTime.MinValue) && !this.m_DT2.Equals(DateTime.MinValue)); } }
        /// <summary>
        /// Always copies both stored values out, even outside range mode; the return value says
        /// whether both are set.
        /// </summary>
        public bool GetRange(out DateTime from, out DateTime to)
        {
            from = this.m_DT1; to = this.m_DT2;
            return this.IsInRange;
        }

        public bool IsBefore { get { return this.m_DT1.Equals(DateTime.MinValue) && !(this.m_DT2.Equals(DateTime.MinValue)); } }
        /// <summary>
        /// The getter returns m_DT2 in any mode. The setter clears the start, so setting Before
        /// replaces any Since or range.
        /// </summary>
        public DateTime Before
        {
            get { return this.m_DT2; }
            set
            {
                this.m_DT1 = DateTime.MinValue;
                this.m_DT2 = value;
            }
        }

        public bool IsSince { get { return !this.m_DT1.Equals(DateTime.MinValue) && this.m_DT2.Equals(DateTime.MinValue); } }
        /// <summary>
        /// The getter returns m_DT1 in any mode. The setter clears the end, so setting Since
        /// replaces any Before or range.
        /// </summary>
        public DateTime Since
        {
            get { return this.m_DT1; }
            set
            {
                this.m_DT1 = value;
                this.m_DT2 = DateTime.MinValue;
            }
        }

        private bool m_ShowChainHeadlineOnly = false;
        public bool ShowChainHeadOnly
        {
            get { return this.m_ShowChainHeadlineOnly; }
            set { this.m_ShowChainHeadlineOnly = value; }
        }

        private bool m_SuppressHLineOnly = false;
        public bool SuppressHLineOnly
        {
            get
            {
                return this.m_SuppressHLineOnly;
            }
            set
            {
                this.m_SuppressHLineOnly = value;
            }
        }

        private bool m_SuppressTempStories = false;
        public bool SuppressTempStories
        {
            get
            {
                return this.m_SuppressTempStories;
            }
            set
            {
                this.m_SuppressTempStories = value;
            }
        }

        private MetaDataType m_MetaDataType = MetaDataType.FULL_METADATA;
        public MetaDataType MetaDataType
        {
            get { return this.m_MetaDataType; }
            set { this.m_MetaDataType = value; }
        }

        /// <summary>
        /// Defaults to exclude mode with no codes, which sends the exclude wire parameter with
        /// nothing appended to it.
        /// </summary>
        private bool m_IsExclude = true;
        private string m_WireCodes = "";

        /// <summary>
        /// Switches to include mode with the given codes. Codes equal ignoring case in the same
        /// mode leave the stored string and its casing unchanged.
        /// </summary>
        public void IncludeWires(string wireCodes)
        {
            if (m_IsExclude || !m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase))
            {
                m_IsExclude = false;
                m_WireCodes = wireCodes;
            }
        }
        public void ExcludeWires(string wireCodes)
        {
            if (!m_IsExclude || !m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase))
            {
                m_IsExclude = true;
                m_WireCodes = wireCodes;
            }
        }
        public bool Include { get { return !m_IsExclude; } }
        public string Wires { get { return m_WireCodes; } }


        /// <summary>
        /// Sent unchanged as the il parameter; it defaults to 1.
        /// </summary>
        private uint m_IntersetLevel = 1;
        public uint IntersetLevel
        {
            get { return this.m_IntersetLevel; }
            set
            {
                this.m_IntersetLevel = value;
            }
        }

        private string m_FilterString = "*";
        /// <summary>
        /// The value is trimmed first. An empty or whitespace-only value is stored as "*", so the
        /// filter is never empty.
        /// </summary>
        public string FilterString
        {
            get { return m_FilterString; }
            set
            {
                string filter = value.Trim();
                if (!m_FilterString.Equals(filter))
                {
                    if (string.IsNullOrEmpty(filter)) filter = "*";   // empty string not allowed -> if empty, change it to *
                    this.m_FilterString = filter;
                }
            }
        }


        // 
        // Searching
        //

        private DateTime m_LastHeadlineDateTime = DateTime.MinValue;
        /// <summary>
        /// Publish time of the last headline on the latest page. MinValue means no further page can
        /// be requested; each new search clears it.
        /// </summary>
        public bool IsNextPageAvailable { get { return !m_LastHeadlineDateTime.Equals(DateTime.MinValue); } }

        private object m_Tag = null;
        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        private string m_Name = string.Empty;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Non-null only while a request is in flight; both start methods refuse to start while it
        /// is set.
        /// </summary>
        private SearchTask m_SearchTask = null;
        /// <summary>
        /// Returns false without doing anything if a request is pending. Otherwise it clears the
        /// paging marker, builds the URL and post data from the current options, and starts the
        /// task. The user token rides on the task's Tag and comes back in the completion event.
        /// </summary>
        public bool StartSearchAsync(object userToken)
        {
            lock (this)
            {
                if (m_SearchTask != null) return false;

                this.m_LastHeadlineDateTime = DateTime.MinValue;

                StringBuilder postData = new StringBuilder();
                string url = SearchURL(postData);

                m_SearchTask = new SearchTask(m_SessionInfo, m_TaskMgr, m_Logger, url, postData.ToString());
                m_SearchTask.Completed += new EventHandler<TaskCompletedEventArgs<string>>(OnSearchTaskCompleted);
                m_SearchTask.Tag = userToken;
                m_SearchTask.Start();
            }
            return true;
        }
        /// <summary>
        /// Runs when a task finishes. Events from any task other than the current one are ignored.
        /// All state changes happen under the lock, and the public event is raised after the lock
        /// is released.
        /// </summary>
        private void OnSearchTaskCompleted(object sender, TaskCompletedEventArgs<string> e)
        {
            SearchCompletedEventArgs completedEvent = null;
            int todaysCount;

            lock (this)
            {
                if (!(sender.Equals(m_SearchTask))) return;

                this.m_LastHeadlineDateTime = DateTime.MinValue;

                // -1 tells the listener that no count was requested; 0 is the default when one was
                // requested, and the response's hit-count line can overwrite it.
                todaysCount = (this.ReturnTodaysCount) ? 0 : -1;
                if (e.ComplettionType == CompletionType.Success)
                {
                    List<IHeadline> headlines = this.ProcessResponse(e.Result, ref todaysCount);

                    // Paging rule: a short page ends paging. With a start bound, a full page
                    // continues only if its last headline is later than the start. With limit 64,
                    // 64 headlines, Since 09:00 and a last headline at 09:30, a next page is
                    // offered; a last headline at exactly 09:00 ends paging.
                    DateTime lastHeadlineDateTime = (headlines.Count > 0) ? headlines[headlines.Count - 1].PublishedDateTime : DateTime.MinValue;
                    if (headlines.Count < HeadlineLimit) this.m_LastHeadlineDateTime = DateTime.MinValue;
                    else
                    {
                        if (this.IsSince || this.IsInRange)
                        {
                            if (lastHeadlineDateTime.CompareTo(this.m_DT1) > 0) this.m_LastHeadlineDateTime = lastHeadlineDateTime;
                            else this.m_LastHeadlineDateTime = DateTime.MinValue;
                        }
                        else this.m_LastHeadlineDateTime = lastHeadlineDateTime;
                    }

                    // Success: the parsed headlines, with neither the error flag nor the cancelled
                    // flag set.
                    completedEvent = new SearchCompletedEventArgs(
                        headlines, false, false, "", this.IsNextPageAvailable, m_SearchTask.Tag, this.m_Name, todaysCount);
                }
                else if (e.ComplettionType == CompletionType.Cancelled)
                {
                    // Cancelled: empty list, cancelled flag set, plus the task's message.
                    completedEvent = new SearchCompletedEventArgs(
                        new List<IHeadline>(), false, true, e.ErrorMessage, this.IsNextPageAvailable, m_SearchTask.Tag, this.m_Name, todaysCount);
                }
                else
                {
                    // Any other completion is reported as an error with an empty list.
                    completedEvent = new SearchCompletedEventArgs(
                        new List<IHeadline>(), true, false, e.ErrorMessage, this.IsNextPageAvailable, m_SearchTask.Tag, this.m_Name, todaysCount);
                }

                // Detaching and clearing the task lets the next StartSearchAsync or
                // StartNextPageAsyn go ahead.
                m_SearchTask.Completed -= new EventHandler<TaskCompletedEventArgs<string>>(OnSearchTaskCompleted);
                m_SearchTask = null;
            }

            this.OnSearchCompleted(completedEvent);
        }

        /// <summary>
        /// Returns false if a request is pending or the previous page set no marker. Unlike
        /// StartSearchAsync it keeps m_LastHeadlineDateTime, which SearchNextPageURL needs.
        /// </summary>
        public bool StartNextPageAsyn(object userToken)
        {
            lock (this)
            {
                if (m_SearchTask != null) return false;
                if (!this.IsNextPageAvailable) return false;

                StringBuilder postData = new StringBuilder();
                string url = SearchNextPageURL(postData);

                m_SearchTask = new SearchTask(m_SessionInfo, m_TaskMgr, m_Logger, url, postData.ToString());
                m_SearchTask.Completed += new EventHandler<TaskCompletedEventArgs<string>>(OnSearchTaskCompleted);
                m_SearchTask.Tag = userToken;
                m_SearchTask.Start();

            }
            return true;
        }


        public event EventHandler<SearchCompletedEventArgs> SearchCompleted;
        /// <summary>
        /// Raised outside the lock, so subscriber code never runs while the search object is
        /// locked.
        /// </summary>
        private void OnSearchCompleted(SearchCompletedEventArgs e)
        {
            // Copy to a temporary variable to be thread-safe.
            EventHandler<SearchCompletedEventArgs> handler = this.SearchCompleted;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Clears postData, fills it with the form fields and returns only the endpoint URL. The
        /// tick field takes the current time's ticks. Booleans are sent as 1 or 0, and MetaDataType
        /// as its integer value.
        /// </summary>
        string SearchURL(StringBuilder postData)
        {
            postData.Length = 0;
            postData.Append("sid=" + m_SessionInfo.SessionID);
            postData.Append("&tick=" + DateTime.Now.Ticks.ToString());
            postData.Append((this.ReturnTodaysCount) ? "&hitct=1" : "&hitct=0");
            postData.Append("&limit=" + this.HeadlineLimit.ToString());
            postData.Append((this.ShowChainHeadOnly) ? "&scho=1" : "&scho=0");
            postData.Append((this.SuppressHLineOnly) ? "&shlo=1" : "&shlo=0");
            postData.Append((this.SuppressTempStories) ? "&sts=1" : "&sts=0");
            postData.Append("&mdtype=" + ((int)MetaDataType).ToString());
            // The include form is "&wi=" and the exclude form is "&we=AM", and the wire codes are
            // appended directly after either.
            postData.Append((Include) ? "&wi=" : "&we=AM");
            postData.Append(Wires);
            postData.Append("&il=" + this.IntersetLevel.ToString());
            string filter = this.FilterString;
            // Parentheses in the filter become '|' before it is escaped with Uri.EscapeDataString.
            filter = filter.Replace('(', '|');
            filter = filter.Replace(')', '|');
            postData.Append("&filter=" + Uri.EscapeDataString(filter));

            // Each bound is sent only when set, at minute precision, so seconds are dropped.
            if (!m_DT1.Equals(DateTime.MinValue))
            {
                postData.Append("&dtfrom=" + m_DT1.ToString("yyyyMMdd HH:mm"));
            }
            if (!m_DT2.Equals(DateTime.MinValue))
            {
                postData.Append("&dtto=" + m_DT2.ToString("yyyyMMdd HH:mm"));
            }

            StringBuilder builder = new StringBuilder();

            builder.Append(m_SessionInfo.RequestProtocol + "://");
            builder.Append(m_SessionInfo.ServerHostName);
            // The port is added only when one is configured.
            if (!string.IsNullOrEmpty(m_SessionInfo.ServerPort)) builder.Append(":" + m_SessionInfo.ServerPort);
            builder.Append("/slvrd/search");

            return builder.ToString();
        }

        /// <summary>
        /// Same fields as SearchURL except dtto. The end comes from the last received headline
        /// minus one minute instead of m_DT2, while dtfrom still keeps a Since or range start.
        /// </summary>
        string SearchNextPageURL(StringBuilder postData)
        {
            postData.Length = 0;
            postData.Append("sid=" + m_SessionInfo.SessionID);
            postData.Append("&tick=" + DateTime.Now.Ticks.ToString());
            postData.Append((this.ReturnTodaysCount) ? "&hitct=1" : "&hitct=0");
            postData.Append("&limit=" + this.HeadlineLimit.ToString());
            postData.Append((this.ShowChainHeadOnly) ? "&scho=1" : "&scho=0");
            postData.Append((this.SuppressHLineOnly) ? "&shlo=1" : "&shlo=0");
            postData.Append((this.SuppressTempStories) ? "&sts=1" : "&sts=0");
            postData.Append("&mdtype=" + ((int)MetaDataType).ToString());
            postData.Append((Include) ? "&wi=" : "&we=AM");
            postData.Append(Wires);
            postData.Append("&il=" + this.IntersetLevel.ToString());
            string filter = this.FilterString;
            filter = filter.Replace('(', '|');
            filter = filter.Replace(')', '|');
            postData.Append("&filter=" + Uri.EscapeDataString(filter));

            if (!m_DT1.Equals(DateTime.MinValue))
            {
                postData.Append("&dtfrom=" + m_DT1.ToString("yyyyMMdd HH:mm"));
            }
            if (!m_LastHeadlineDateTime.Equals(DateTime.MinValue))
            {
                // Example: a last headline published at 10:15 sends dtto "… 10:14".
                postData.Append("&dtto=" + m_LastHeadlineDateTime.AddMinutes(-1).ToString("yyyyMMdd HH:mm"));
            }

            StringBuilder builder = new StringBuilder();

            builder.Append(m_SessionInfo.RequestProtocol + "://");
            builder.Append(m_SessionInfo.ServerHostName);
            if (!string.IsNullOrEmpty(m_SessionInfo.ServerPort)) builder.Append(":" + m_SessionInfo.ServerPort);
            builder.Append("/slvrd/search");

            return builder.ToString();
        }

        /// <summary>
        /// Parses a line-per-headline reply. An empty reply yields an empty list. Unparseable lines
        /// are logged and skipped rather than failing the whole page.
        /// </summary>
        private List<IHeadline> ProcessResponse(string headlinesRaw, ref int todaysCount)
        {
            List<IHeadline> headlines = new List<IHeadline>();
            StringReader reader = new StringReader(headlinesRaw);
            string line;

            line = reader.ReadLine();

            // An optional first line holds the hit-count marker, then '|', then an integer, for
            // example "…HITCOUNT|42" sets todaysCount to 42. The line is consumed only if the
            // integer parses; otherwise it falls through and is treated as a headline. The marker
            // is read even when no count was requested.
            if (line != null && line.IndexOf("ZACM____HITCOUNT") != -1)
            {
                int index = line.IndexOf('|');
                if (index != -1)
                {
                    int parsedCount;
                    if (int.TryParse(line.Substring(index + 1), out parsedCount))
                    {
                        todaysCount = parsedCount;
                        line = reader.ReadLine();
                    }
                }
            }

            while (line != null)
            {
                IHeadline headline = Headline.Parse(line, m_EntitledWires);
                if (headline == null)
                {
                    m_Logger.LogError("Headline parsing error: " + line);
                }
                else
                {
                    headlines.Add(headline);
                }
                line = reader.ReadLine();
            }
            return headlines;
        }
    }
}
