/*
 * Runs one server request that fetches news headlines for several ticker symbols at once, then
 * hands the headlines back grouped by symbol. Callers set the search options first (headline
 * limit, days back, metadata type, wire include or exclude list, and a required symbol filter),
 * then call StartSearchAsync. That call turns the options and session info into POST data and a
 * URL and starts a MultiSymbolSearchTask. The current task field is shared with the completion
 * handler under a lock, which allows only one search at a time. On completion the handler parses
 * the raw text with ProcessResponse, wraps the outcome in event args with error and cancel flags,
 * clears the task and raises Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorraNo.IxlaNex.NewsAPI.Interface;
using DorraNo.IxlaNex.NewsAPI.Extension;
using System.IO;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    internal class MultiSymbolSearch : IMultiSymbolSearch, IDisposable
    {
        #region "Declartions"

        protected ISessionInfo m_SessionInfo;
        protected TasksManager m_TaskMgr;
        protected EventLogger m_Logger;
        /// <summary>
        /// Passed to Headline.Parse for every headline line of a response.
        /// </summary>
        private List<IWireInfo> m_EntitledWires;

        private bool m_Disposed = false;

        /// <summary>
        /// Defaults: no days back, a limit of one headline, and exclude mode with an empty wire
        /// list.
        /// </summary>
        private uint m_DaysBack = 0;
        private uint m_HeadlineLimit = 1;
        private bool m_IsExclude = true;
        /// <summary>
        /// Appended as is to the POST data, right after the include or exclude parameter.
        /// </summary>
        private string m_WireCodes = "";
        private MetaDataType m_MetaDataType = MetaDataType.FULL_METADATA;
        private string m_FilterString = "";
        private object m_Tag = null;
        private string m_Name = string.Empty;
        /// <summary>
        /// Non-null only while a search is running; StartSearchAsync refuses to start while it is
        /// set, and completions from any other task are ignored.
        /// </summary>
        private MultiSymbolSearchTask m_MultiSymbolSearchTask = null;
        #endregion


        #region " Constructor and Destructor"
        internal MultiSymbolSearch(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger, List<IWireInfo> entitledWires)
        {
            m_SessionInfo = sessionInfo;
            m_TaskMgr = taskmgr;
            m_Logger = logger;
            m_EntitledWires = entitledWires;
            m_Logger.LogVerbose("Object is created.");
        }

        ~MultiSymbolSearch()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only flips the disposed flag, once; later calls change nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_Disposed == false)
            {
                m_Disposed = true;
            }
        }
        #endregion


        #region "Public properties"

        public uint HeadlineLimit
        {
            get
            {
                return m_HeadlineLimit;
            }
            set
            {
                m_HeadlineLimit = value;
            }
        }

        public uint DaysBack
        {
            get
            {
                return m_DaysBack;
            }
            set
            {
                m_DaysBack = value;
            }
        }

        public MetaDataType MetaDataType
        {
            get
            {
                return m_MetaDataType;
            }
            set
            {
                m_MetaDataType = value;
            }
        }

        /// <summary>
        /// Switches to include mode and stores the codes. When the object is already in include
        /// mode and the codes differ only in letter case, the stored string is kept.
        /// </summary>
        public void IncludeWires(string wireCodes)
        {
            if (m_IsExclude || !(m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase)))
            {
                m_IsExclude = false;
                m_WireCodes = wireCodes;
            }
        }

        /// <summary>
        /// Mirror of IncludeWires for exclude mode, with the same case-insensitive check.
        /// </summary>
        public void ExcludeWires(string wireCodes)
        {
            if (!(m_IsExclude) || !(m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase)))
            {
                m_IsExclude = true;
                m_WireCodes = wireCodes;
            }
        }

        public bool Include
        {
            get { return !m_IsExclude; }
        }

        public string Wires
        {
            get { return m_WireCodes; }
        }

        public string FilterString
        {
            get { return m_FilterString; }
            // Normalises and validates the symbol list, for example " /ibm  /msft /ibm " becomes
            // "/IBM  /MSFT /IBM", splits on whitespace, drops the empty token, checks each token
            // starts with "/", removes the repeat and stores "/IBM /MSFT". Null, blank or any
            // token without "/" throws, and m_FilterString stays unchanged.
            set
            {
                if (value != null)
                {
                    value = value.Trim().ToUpper();
                }

                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("FilterString cannot be empty or null.");
                }

                List<string> filter = new List<string>();
                // Split() with no arguments splits on any whitespace, so runs of spaces yield
                // empty tokens, which are skipped here.
                foreach (string filt in value.Split())
                {
                    if (!string.IsNullOrEmpty(filt))
                    {
                        filter.Add(filt);
                    }
                }

                //Validating filter
                foreach (string filt in filter)
                {
                    if (!filt.StartsWith("/"))
                    {
                        throw new ArgumentException(filt + " is not a ticker symbol.");
                    }
                }

                filter = new List<string>(filter.Distinct());
                StringBuilder cleanFilter = new StringBuilder();
                filter.ForEach(t =>
                {
                    if (cleanFilter.Length > 0)
                    {
                        cleanFilter.Append(' ');
                    }
                    cleanFilter.Append(t);
                });
                m_FilterString = cleanFilter.ToString();
            }
        }

        public object Tag
        {
            get
            {
                return m_Tag;
            }
            set
            {
                m_Tag = value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        #endregion



        #region "Public methods"

        /// <summary>
        /// Returns false without doing anything if a search is pending or no filter was set;
        /// otherwise starts the task and returns true. userToken rides on the task's Tag and comes
        /// back in the completion args.
        /// </summary>
        public bool StartSearchAsync(object userToken)
        {
            lock (this)
            {
                if (m_MultiSymbolSearchTask != null)
                {
                    return false;
                }

                if (String.IsNullOrEmpty(m_FilterString))
                {
                    return false;
                }

                StringBuilder postData = new StringBuilder();
                // Fills postData as a side effect and returns only the URL, so postData is
                // complete only after this call.
                string miltiSymbolSearchURL = MultiSymbolSearchURL(postData);
                m_MultiSymbolSearchTask = new MultiSymbolSearchTask(m_SessionInfo, m_TaskMgr, m_Logger, miltiSymbolSearchURL, postData.ToString());
                // Subscribed before Start so that a fast completion still reaches the handler.
                m_MultiSymbolSearchTask.Completed += new EventHandler<TaskCompletedEventArgs<string>>(OnMultiSymbolSearchTaskCompleted);
                m_MultiSymbolSearchTask.Tag = userToken;
                m_MultiSymbolSearchTask.Start();
            }
            return true;
        }
        /// <summary>
        /// Success yields the parsed dictionary. A parse exception yields an empty dictionary with
        /// the first flag set and a fixed message. Cancellation sets the second flag, and any other
        /// outcome sets the first flag with the task's error message.
        /// </summary>
        private void OnMultiSymbolSearchTaskCompleted(object sender, TaskCompletedEventArgs<string> e)
        {
            MultiSymbolSearchCompletedEventArgs multiSymbolSearchCompleteddArgs = null;

            lock (this)
            {
                if (!(sender.Equals(m_MultiSymbolSearchTask)))
                {
                    return;
                }
                if (e.ComplettionType == CompletionType.Success)
                {
                    try
                    {
                        Dictionary<string, List<IHeadline>> headlines = ProcessResponse(e.Result);
                        multiSymbolSearchCompleteddArgs = new MultiSymbolSearchCompletedEventArgs(headlines, false, false, "", m_MultiSymbolSearchTask.Tag, m_Name);
                    }
                    catch
                    {
                        multiSymbolSearchCompleteddArgs = new MultiSymbolSearchCompletedEventArgs(new Dictionary<string, List<IHeadline>>(), true, false, "Failed to parse multi symbol search response.", m_MultiSymbolSearchTask.Tag, m_Name);
                    }
                }
                else if (e.ComplettionType == CompletionType.Cancelled)
                {
                    multiSymbolSearchCompleteddArgs = new MultiSymbolSearchCompletedEventArgs(new Dictionary<string, List<IHeadline>>(), false, true, e.ErrorMessage, m_MultiSymbolSearchTask.Tag, m_Name);
                }
                else
                {
                    multiSymbolSearchCompleteddArgs = new MultiSymbolSearchCompletedEventArgs(new Dictionary<string, List<IHeadline>>(), true, false, e.ErrorMessage, m_MultiSymbolSearchTask.Tag, m_Name);
                }

                // Unhooking and clearing the field lets a new search start; Completed is raised
                // after the lock is released, so handlers run without it held.
                m_MultiSymbolSearchTask.Completed -= new EventHandler<TaskCompletedEventArgs<string>>(OnMultiSymbolSearchTaskCompleted);
                m_MultiSymbolSearchTask = null;
            }
            OnMultiSymbolSearchCompleted(multiSymbolSearchCompleteddArgs);

        }

        private void OnMultiSymbolSearchCompleted(MultiSymbolSearchCompletedEventArgs e)
        {
            if (Completed != null)
            {
                Completed(this, e);
            }
        }

        public event EventHandler<MultiSymbolSearchCompletedEventArgs> Completed;

        #endregion



        #region "Private methods"
        private string MultiSymbolSearchURL(StringBuilder postData)
        {
            postData.Length = 0;
            postData.Append("sid=" + m_SessionInfo.SessionID);
            postData.Append("&tick=" + DateTime.Now.Ticks.ToString());

            postData.Append("&limit=" + HeadlineLimit.ToString());
            postData.Append("&daysback=" + DaysBack.ToString());
            postData.Append("&mdtype=" + ((int)MetaDataType).ToString());
            // Include mode writes "&wi=" before the codes; exclude mode writes "&we=AM" before
            // them.
            postData.Append(Include ? "&wi=" : "&we=AM");
            postData.Append(Wires);
            // EscapeDataString turns the spaces between symbols into %20.
            postData.Append("&symbols=" + Uri.EscapeDataString(FilterString));

            StringBuilder url = new StringBuilder();

            url.Append(m_SessionInfo.RequestProtocol + "://");
            url.Append(m_SessionInfo.ServerHostName);
            if (!String.IsNullOrEmpty(m_SessionInfo.ServerPort))
            {
                url.Append(":" + m_SessionInfo.ServerPort);
            }
            url.Append("/slvrd/multisymbolsearch");

            return url.ToString();
        }
        /// <summary>
        /// The response is line based: a line starting with "/" opens a symbol section keyed by its
        /// first token, and later lines are headlines for it. For example "/IBM 2", "h1", "h2",
        /// "/MSFT", "h3" gives {"/IBM": [h1, h2], "/MSFT": [h3]}. Blank lines are skipped, and
        /// headline lines before the first symbol line are discarded.
        /// </summary>
        private Dictionary<string, List<IHeadline>> ProcessResponse(string headlinesRaw)
        {
            Dictionary<string, List<IHeadline>> headlinesBySymbol = new Dictionary<string, List<IHeadline>>();
            string symbol = null;
            List<IHeadline> headlines = new List<IHeadline>();
            StringReader tickerData = new StringReader(headlinesRaw);
            string line = tickerData.ReadLine();
            while (line != null)
            {
                line = line.Trim();
                if (!(String.IsNullOrEmpty(line)))
                {
                    if (line.StartsWith("/"))
                    {
                        // A section whose symbol is already present is dropped, so the first
                        // section for a symbol wins.
                        if (!(String.IsNullOrEmpty(symbol)) && !(headlinesBySymbol.ContainsKey(symbol)))
                        {
                            headlinesBySymbol.Add(symbol, headlines);
                        }
                        symbol = null;
                        headlines = new List<IHeadline>();
                        string[] symbolDetail = line.Split();
                        symbol = symbolDetail[0];
                    }
                    else
                    {
                        IHeadline headline = Headline.Parse(line, m_EntitledWires);
                        // Lines that Headline.Parse cannot read are logged and skipped, so a
                        // section can end up empty.
                        if (headline == null)
                        {
                            m_Logger.LogError("Headline parsing error: " + line);
                        }
                        else
                        {
                            headlines.Add(headline);
                        }
                    }
                }
                line = tickerData.ReadLine();
            }
            // The last section has no following symbol line to flush it, so it is added here.
            if (!(String.IsNullOrEmpty(symbol)))
            {
                headlinesBySymbol.Add(symbol, headlines);
            }
            return headlinesBySymbol;
        }
        #endregion
    }
}
