/*
 * A task that fetches the list of wire sources. Start enqueues it on TasksManager, which posts
 * session data to a URL chosen by the syntax flag, then calls End with the raw response. End
 * checks a three-character status and parses the pipe-separated entries into a tree of WireInfo.
 * It reports the result through OnComplete. When a request fails while the flag is false, it
 * switches to the old syntax and enqueues itself again instead of reporting. Cancel reports
 * Cancelled with no result.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using DorraNo.IxlaNex.NewsAPI.Extension;

#endregion

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Wire sources retrieval command.
    /// </summary>
    internal class WireSourcesRetrieval : ITaskExt<List<IWireInfo>>
    {
        #region Fields

        private ISessionInfo        m_SessionInfo;

        private TasksManager        m_TaskMgr;

        private EventLogger         m_Logger;

        /// <summary>
        /// Selects both the endpoint in URL and the body in PostData. Switch2OldSyntax can only set
        /// it back to true.
        /// </summary>
        private bool                m_UseOldSyntax          = true;

        #endregion

        #region Constructors and Destructor


        public WireSourcesRetrieval(ISessionInfo sessionInfo, TasksManager taskmgr, EventLogger logger)
            : base(logger)
        {
            m_Logger = logger;

            m_SessionInfo = sessionInfo;

            m_TaskMgr = taskmgr;
            m_Logger.LogVerbose("Object is created.");
        }

        #endregion

        #region Methods

        public override void Start()
        {
            m_Logger.LogVerbose("Starting.");

            // Returns at once; the request is sent later, when this task reaches the head of the
            // queue.
            m_TaskMgr.Enqueue(this);

            m_Logger.LogVerbose("Started.");
        }

        public override void Stop()
        {
            m_Logger.LogVerbose("Stopping.");

            // Only removes the task from the queue. Stop itself raises no completion.
            m_TaskMgr.Cancel(this);

            m_Logger.LogVerbose("Stopped.");
        }

        public override bool Begin()
        {
            base.Begin();

            m_Logger.LogVerbose("Begin() is invoked.");

            //Subclass may check resource problem and return false to indicate unable to proceed right now...
            Began = true;

            return true;
        }

        public override void End(CompletionType type, string typedata)
        {
            base.End(type, typedata);

            m_Logger.LogVerbose("End() is invoked.");
            m_Logger.LogVerbose("Completed with: " + type.ToString());
            m_Logger.LogVerbose("Response: " + typedata);

            TaskCompletedEventArgs<List<IWireInfo>> e;
            if (type == CompletionType.Success)
            {
                m_Logger.LogVerbose("Completed successfully.");

                try
                {
                    m_Logger.LogVerbose("Parsing response.");

                    // Expects a three-character status, one separator, then the data. For example,
                    // "200|a|b" gives status "200" and data "a|b". Text shorter than four
                    // characters throws, and the catch reports it as a parse failure.
                    string statusCode = typedata.Substring(0, 3);
                    string rawSourcesResponse = typedata.Substring(4);
                    m_Logger.LogInfo("Responded status: " + statusCode);
                    if (statusCode.Equals("200"))
                    {
                        List<IWireInfo> sources = ProcessResponse(rawSourcesResponse);
                        e = new TaskCompletedEventArgs<List<IWireInfo>>(type, sources, "");
                        m_Logger.LogInfo("Response parsed successfully.");
                    }
                    else
                    {
                        m_Logger.LogError("Completed with: " + statusCode);
                        // Any status other than 200 is reported as TaskError, with the rest of the
                        // text as the message.
                        e = new TaskCompletedEventArgs<List<IWireInfo>>(CompletionType.TaskError, null, rawSourcesResponse);
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.LogError("Wire parsing exception: " + ex.Message);
                    m_Logger.LogError("Failed to parse response.");
                    e = new TaskCompletedEventArgs<List<IWireInfo>>(CompletionType.TaskError, null, "Failed to parse wire respnse.");
                }
            }
            else
            {
                #region issue new syntax
                // Because the flag is set to true before restarting, at most one retry happens.
                // The retry is a fresh enqueue at the tail of the queue.
                if(!UseOldSyntax)
                {
                    m_Logger.LogInfo("Re-issue old wire retrieval command");
                    Switch2OldSyntax();
                    Start();
                    return;
                }
                #endregion

                m_Logger.LogError("Completed with: " + type.ToString());
                // Passes the manager's completion type through, with its error text as the
                // message.
                e = new TaskCompletedEventArgs<List<IWireInfo>>(type, null, typedata);
            }

            OnComplete(e);
        }

        public override void Cancel()
        {
            m_Logger.LogVerbose("Cancel() is invoked.");

            TaskCompletedEventArgs<List<IWireInfo>> e = new TaskCompletedEventArgs<List<IWireInfo>>(CompletionType.Cancelled, null, "Cancelled.");

            OnComplete(e);
        }
        #endregion

        #region Properites
        /// <summary>
        /// For subclass to decide the url to request.
        /// </summary>
        public override string URL
        {
            get
            {
                string url;
                if(UseOldSyntax)
                {
                    url = string.Format(
                        "{0}://{1}:{2}/slvrd/wires",
                        m_SessionInfo.RequestProtocol,
                        m_SessionInfo.ServerHostName,
                        m_SessionInfo.ServerPort);
                }
                else
                {
                    url = string.Format(
                        "{0}://{1}:{2}/slvrd/quip",
                        m_SessionInfo.RequestProtocol,
                        m_SessionInfo.ServerHostName,
                        m_SessionInfo.ServerPort);
                }

                return url;
            }
        }

        public override string PostData
        {
            get
            {
                string postdata;
                if(UseOldSyntax)
                {
                    // The tick value makes each request body differ.
                    postdata = string.Format(
                        "sid={0}&tick={1}",
                        m_SessionInfo.SessionID,
                        DateTime.Now.Ticks);
                }
                else
                {
                    // EscapeDataString turns the space into %20, so the command is sent as
                    // y%20-iuv.
                    string cmd = "y -iuv";
                    postdata = string.Format(
                        "sid={0}&cmd={1}&acctnumb=1&tick={2}",
                        m_SessionInfo.SessionID,
                        Uri.EscapeDataString(cmd),
                        DateTime.Now.Ticks);
                }

                return postdata;
            }
        }

        private bool UseOldSyntax
        {
            get { return m_UseOldSyntax; }
            set { m_UseOldSyntax = value; }
        }
        #endregion

        protected void Switch2OldSyntax()
        {
            UseOldSyntax = true;
        }

        #region ITask Interface
        /// <summary>
        /// The base's UIDString makes each instance's name distinct in logs.
        /// </summary>
        public override string Name { get { return "WireSourcesRetrieval-" + UIDString; } }

        /// <summary>
        /// DoTask logs this, so the log shows the request URL.
        /// </summary>
        public override string Description { get { return URL; } }

        #endregion        

        private List<IWireInfo> ProcessResponse(string response)
        {
            List<IWireInfo> sources = new List<IWireInfo>();

            #region splitting fields
            // Empty pieces are dropped. At least six must remain: the first five are header
            // fields, the sixth is the MAXWIRES= field, and each later field is one wire line.
            string[] fields = response.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> fieldList = new List<string>(fields);
            if (fieldList.Count < 6)
            {
                m_Logger.LogError("Wire response has less than 6 fields.");
                throw new Exception("Invalid wire sources response.");
            }

            // Drops the five header fields. The MAXWIRES field is then dropped as well, so its
            // count is not used.
            fieldList.RemoveRange(0, 5);
            string maxaltchars = "MAXWIRES=";
            fieldList[0].Remove(0, maxaltchars.Length);
            fieldList.RemoveRange(0, 1);
            #endregion

            #region processing wire source data
            foreach (string wireline in fieldList)
            {
                string srcline = wireline;
                try
                {
                    #region splitting src data
                    // A line looks like "caps:BB...", with the base code in the two characters
                    // after the first colon.
                    int ci = wireline.IndexOf(':');
                    string basewirecode = wireline.Substring(ci + 1, 2);

                    string code = basewirecode;
                    string displaycode = basewirecode;
                    bool parenthood = false; //if there is ... child

                    // An underscore after the base code marks a child entry. For
                    // "5,1:AB_CD_EF:..." the colon is at 3, so the base is "AB", the code is "CD"
                    // at 7, the display code is "EF" at 10, and ci moves to 12. A base entry only
                    // moves ci past its code, to 6 in that example.
                    if ('_'.Equals(wireline[ci + 3]))
                    {
                        code = wireline.Substring(ci + 4, 2);
                        displaycode = wireline.Substring(ci + 7, 2);
                        ci += 9; //jump to provider svc
                        parenthood = true;
                    }
                    else
                    {
                        ci += 3;
                    }

                    string provsvc = string.Empty;
                    if (wireline[ci].Equals(':'))
                    {
                        // Reads exactly 16 characters after the colon; a shorter line throws here.
                        provsvc = wireline.Substring(ci + 1, 16);
                    }

                    string description = string.Empty;
                    int descriptionStart = wireline.IndexOf(' ', ci);
                    if (-1 != descriptionStart)
                    {
                        // The description is everything after the first space at or after ci.
                        description = wireline.Substring(descriptionStart + 1); //ignore leading space if any...
                    }

                    // The part before the first colon is comma-separated. Both the first and
                    // second values must parse as integers; a nonzero second value means entitled,
                    // so "5,1" is entitled and "5,0" is not.
                    string caps = wireline.Substring(0, wireline.IndexOf(':'));
                    string[] capsvalues = caps.Split(new char[] { ',' });

                    int maxpackagesize = int.Parse(capsvalues[0]);
                    bool entitled = !int.Parse(capsvalues[1]).Equals(0);

                    string extdisplaycode = displaycode;
                    // A colon in the description splits it. For example, "XYZ:Some wire" gives an
                    // extended display code of "XYZ" and a description of "Some wire".
                    int colonindex = description.IndexOf(':');
                    if (-1 != colonindex)
                    {
                        extdisplaycode = description.Substring(0, colonindex);
                        description = description.Remove(0, colonindex + 1);
                    }
                    #endregion

                    WireInfo newsrc = new WireInfo();

                    newsrc.Code = code;
                    newsrc.DisplayCode = displaycode;
                    newsrc.ExtDisplayCode = extdisplaycode;
                    newsrc.Description = description;
                    newsrc.ProviderSvc = provsvc;
                    newsrc.Entitled = entitled;

                    // A child is attached to a base found among the entries parsed so far, so its
                    // base line must come earlier. If no base is found, baseInfo is null and the
                    // Children access throws.
                    if (parenthood)
                    {
                        //find the base, bond and insert...
                        IWireInfo baseInfo;
                        // Wraps the same sources list, so no copy is made.
                        new WireSources(sources).FindBaseWireInfo(basewirecode, out baseInfo);
                        newsrc.BaseWireInfo = baseInfo;
                        baseInfo.Children.Add(newsrc);
                    }
                    else
                    {
                        sources.Add(newsrc);
                    }
                }
                catch (Exception)
                {
                    m_Logger.LogError("Error parsing wire response line: " + srcline);
                    // After the line is logged, the exception reaches End's catch, which reports
                    // TaskError.
                    throw; //definitely an error so don't swallow it
                }
            }
            #endregion

            return sources;
        }
    }
}
