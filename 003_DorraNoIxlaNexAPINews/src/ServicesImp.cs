/*
 * Holds the helper types behind account-scoped news requests, their results and their timing.
 * WiresRetrieval sends a wire-list command through an IMessageContext and listens for its
 * NewMessage event. On one error reply it resends the older command form. A reply is parsed into a
 * tree of IWireInfo base wires and children, then delivered through Completed as
 * WiresRetrievalEventArgs, which derives the entitled subset. ConnectionStat collects response
 * times under a lock and publishes them to readers only through SnapShot. MyThreadPool hands
 * callbacks to the .NET ThreadPool, and TopicCode and CodeListEventArgs carry topic-code trees and
 * their results.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// Message element whose payload is the given command text, sent to the news server UDP port
    /// with header command 0 and no special flag.
    /// </summary>
    internal class AlertControlMessage : IMessageElement
    {
        private String m_Command;
        private IAccountNumber m_AccountNumb;

        public AlertControlMessage(IAccountNumber acctNumber, String cmd)
        {
            this.m_AccountNumb = acctNumber;
            this.m_Command = cmd;
        }

        public int AccountNumb
        {
            // Reads the account number from the IAccountNumber passed to the constructor on each
            // access, so a null account object fails here rather than at construction.
            get { return this.m_AccountNumb.AccountNumber; }
        }

        public QuipHeader.QuipPort Port
        {
            get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; }
        }

        public byte HeaderCommand
        {
            get { return 0; }
        }

        public bool SpecialFlag
        {
            get { return false; }
        }

        public byte[] Payload
        {
            get
            {
                // Encodes the command string as UTF-8 on every read, so each call returns a new
                // array.
                return (System.Text.Encoding.UTF8.GetBytes(this.m_Command));
            }
        }

        public int ChannelID
        {
            // The channel assigned by the sender is ignored; this element keeps no channel.
            set { }
        }
    }
    /// <summary>
    /// Event data for checking a uid: handlers set InUse to true to report the uid as taken, and it
    /// stays false if no handler does.
    /// </summary>
    internal class AlertUidValidatingEventArgs : EventArgs
    {
        private bool m_InUse;
        private string m_Uid;

        internal AlertUidValidatingEventArgs(string uid)
        {
            m_Uid = uid;
        }
        internal bool InUse
        {
            get { return m_InUse; }
            set { m_InUse = value; }
        }
        internal string Uid
        {
            get { return m_Uid; }
        }
    }
    /// <summary>
    /// Accumulates response-time samples under m_SyncObject. The public properties return only the
    /// values copied by the last SnapShot, so readers see one consistent set rather than values
    /// changing mid-read.
    /// </summary>
    internal class ConnectionStat : IConnectionStat
    {
        long m_SamplesCount;

        internal void Reset()
        {
            lock (m_SyncObject)
            {
                m_StartedTime = DateTime.Now;
                // TimeSpan.MaxValue in m_Fastest marks that no sample has arrived yet; Update
                // tests for it to treat the next sample as the first.
                m_Fastest = TimeSpan.MaxValue;
                m_Slowest = TimeSpan.MaxValue;
                m_Average = TimeSpan.MaxValue;
                m_Last = TimeSpan.MaxValue;
                m_TotalElapsed = TimeSpan.Zero;

                m_SamplesCount = 0;
            }
        }
        internal void Update(TimeSpan elapsed)
        {
            lock (m_SyncObject)
            {
                // The count and total are updated before the average so that the division below
                // includes the current sample.
                m_SamplesCount++;
                m_TotalElapsed += elapsed;
                m_Last = elapsed;

                // First sample after construction or Reset: fastest, slowest and average all take
                // this one value, and no division is done.
                if (m_Fastest == TimeSpan.MaxValue)
                {
                    m_Fastest = elapsed;
                    m_Slowest = elapsed;
                    m_Average = elapsed;
                }
                else
                {
                    if (m_Fastest > elapsed)
                    { m_Fastest = elapsed; }
                    if (m_Slowest < elapsed)
                    { m_Slowest = elapsed; }

                    // The average is the running total divided by the count, truncated to whole
                    // milliseconds; e.g. samples of 100 ms and 251 ms give 351 / 2 = 175.5, stored
                    // as 175 ms.
                    m_Average = new TimeSpan(0, 0, 0, 0, (int)(m_TotalElapsed.TotalMilliseconds / m_SamplesCount));
                }
            }
        }

        #region IConnectionStat Members

        DateTime m_StartedTime = DateTime.Now;
        TimeSpan m_Fastest = TimeSpan.MaxValue;
        TimeSpan m_Slowest = TimeSpan.MaxValue;
        TimeSpan m_Average = TimeSpan.MaxValue;
        TimeSpan m_Last = TimeSpan.MaxValue;
        TimeSpan m_TotalElapsed = TimeSpan.Zero;

        object m_SyncObject = new object();

        /// <summary>
        /// Returns the uptime captured by the last SnapShot, not a live value.
        /// </summary>
        public TimeSpan UpTime
        {
            get { return m_snapshotUpdateTime; }
        }
        public TimeSpan FastestResponseTime
        {
            get { return m_snapshotFastest; }
        }
        public TimeSpan SlowestResponseTime
        {
            get { return m_snapshotSlowest; }
        }
        public TimeSpan AverageResponseTime
        {
            get { return m_snapshotAverage; }
        }
        public TimeSpan LastResponseTime
        {
            get { return m_snapshotLast; }
        }
        /// <summary>
        /// Snapshot fields start at TimeSpan.MinValue, so every property reads MinValue until
        /// SnapShot is first called.
        /// </summary>
        TimeSpan m_snapshotUpdateTime = TimeSpan.MinValue;
        TimeSpan m_snapshotFastest = TimeSpan.MinValue;
        TimeSpan m_snapshotSlowest = TimeSpan.MinValue;
        TimeSpan m_snapshotAverage = TimeSpan.MinValue;
        TimeSpan m_snapshotLast = TimeSpan.MinValue;

        /// <summary>
        /// Copies the live statistics into the snapshot fields under the same lock Update uses, so
        /// no snapshot mixes values from before and after a sample. Before any sample the copied
        /// timings are TimeSpan.MaxValue.
        /// </summary>
        public void SnapShot()
        {
            lock (m_SyncObject)
            {
                // Uptime is measured from construction or the last Reset, whichever came later.
                m_snapshotUpdateTime = DateTime.Now - m_StartedTime;
                m_snapshotFastest = m_Fastest;
                m_snapshotSlowest = m_Slowest;
                m_snapshotAverage = m_Average;
                m_snapshotLast = m_Last;
            }
        }
        #endregion
    }

    internal class MyThreadPool
    {
        /// <summary>
        /// A dedicated background thread, started on construction, that runs the given loop method
        /// with this object as its argument. ProcessWork stores a callback and signals the event,
        /// and WaitForWork blocks on that event until then.
        /// </summary>
        class MyThread
        {
            ManualResetEvent m_WorkReady = new ManualResetEvent(false);
            WaitCallback m_WorkCallback = null;
            Object m_WorkState = null;

            internal MyThread(WaitCallback run)
            {
                Thread thrd = new Thread(new ParameterizedThreadStart(run));
                thrd.IsBackground = true;

                // Passing this lets the started method cast its argument back to MyThread and
                // reach its event and work fields.
                thrd.Start((Object)this);
            }

            internal void WaitForWork()
            {
                m_WorkReady.WaitOne();
            }
            internal void DoWork()
            {
                // Runs the stored callback with its state. The fields are cleared and the event
                // reset afterwards, so a later WaitForWork blocks until the next ProcessWork.
                m_WorkCallback((Object)m_WorkState);

                m_WorkCallback = null;
                m_WorkState = null;
                m_WorkReady.Reset();
            }
            internal void ProcessWork(WaitCallback callback, Object state)
            {
                // Callback and state are stored before the event is set, so a thread released by
                // WaitOne finds both in place.
                m_WorkCallback = callback;
                m_WorkState = state;

                m_WorkReady.Set();
            }
        }

        #region Thread Pool is static member of this class

        static MyThreadPool()
        {
            MakeThreads();
        }

        private static void MakeThreads()
        {
        }

        #endregion Thread Pool is static member of this class

        private static void ThreadActivatedTimeUpdate()
        {
        }

        /// <summary>
        /// Queues the callback on the shared .NET ThreadPool; it runs on a pool thread at some
        /// later time, and this method returns without waiting.
        /// </summary>
        internal static void LongLiveThreadExecute(WaitCallback callback, Object state)
        {
            ThreadPool.QueueUserWorkItem(callback, state);
        }
		internal static void LongLiveThreadExecute(WaitCallback callback)
        {
            LongLiveThreadExecute(callback, null);
        }
        /// <summary>
        /// Same queuing as LongLiveThreadExecute: the callback runs asynchronously on a .NET
        /// ThreadPool thread.
        /// </summary>
        internal static void Execute(WaitCallback callback, Object state)
        {
            ThreadPool.QueueUserWorkItem(callback, state);
        }
        internal static void Execute(WaitCallback callback)
        {
            Execute(callback, null);
        }

        /// <summary>
        /// Handles a single work item for one MyThread: it blocks until work is signalled, runs it
        /// once and then returns.
        /// </summary>
        private static void PoolHeart(Object state)
        {
            MyThread MT = (MyThread)state;

            MT.WaitForWork();
            MT.DoWork();
        }
    }
    /// <summary>
    /// Result of a wire retrieval. EntitledWires is computed in the constructor only when there is
    /// no error message; otherwise it stays null and IsError is true.
    /// </summary>
    internal class WiresRetrievalEventArgs : EventArgs
    {
        List<IWireInfo> m_AllWires;
        List<IWireInfo> m_EntitledWires;
        string m_ErrMsg;

        public WiresRetrievalEventArgs(List<IWireInfo> allwires, string errmsg)
        {
            m_AllWires = allwires;
            m_ErrMsg = errmsg;
            if (string.IsNullOrEmpty(m_ErrMsg))
            {
                m_EntitledWires = ParseEntitledWires(m_AllWires);
            }
        }
        public List<IWireInfo> AllWires { get { return m_AllWires; } }
        public List<IWireInfo> EntitledWires { get { return m_EntitledWires; } }
        public string ErrMessage { get { return m_ErrMsg; } }
        public bool IsError { get { return !string.IsNullOrEmpty(m_ErrMsg); } }

        //
        // do the job that the server stopped from a while ago.
        //
        private List<IWireInfo> ParseEntitledWires(List<IWireInfo> allwires)
        {
            // The filtering below removes entries from the list returned by WireSources.Clone, so
            // the list in allwires keeps its entries and AllWires still reports every wire.
            List<IWireInfo> lstwis = WireSources.Clone(allwires);

            if (lstwis.Count != 0)
            {
                // Both loops run from the last index down, so RemoveAt does not shift the entries
                // still to be visited.
                for (int i = lstwis.Count - 1; i >= 0; i--)
                {
                    if (!lstwis[i].Entitled)
                    {
                        #region not entitled, kick it off.
                        if (lstwis[i].Children.Count != 0)
                        {
                            for (int j = lstwis[i].Children.Count - 1; j >= 0; j--)
                            {
                                if (!lstwis[i].Children[j].Entitled)
                                { lstwis[i].Children.RemoveAt(j); }
                            }
                        }

                        // A non-entitled base wire survives only if at least one entitled child
                        // remains. E.g. a parent with children entitled as (false, true) keeps one
                        // child and stays, and one with (false, false) is removed along with them.
                        if (lstwis[i].Children.Count == 0)
                        { lstwis.RemoveAt(i); }
                        #endregion not entitled, kick it off.
                    }
                    else
                    {
                        #region entitled, kick out all children that isn't entitled.
                        // An entitled base wire is always kept, even if all its children are
                        // removed.
                        if (lstwis[i].HasChildren)
                        {
                            for (int j = lstwis[i].Children.Count - 1; j >= 0; j--)
                            {
                                if (!lstwis[i].Children[j].Entitled)
                                { lstwis[i].Children.RemoveAt(j); }
                            }
                        }
                        #endregion entitled, kick out all children that isn't entitled.
                    }
                }
            }

            return lstwis;
        }
    }

    /// <summary>
    /// Runs one wire-list request over a message context. All state changes happen under
    /// m_SyncLock, so a reply arriving during Retrieve or Cancel waits until that call is done.
    /// </summary>
    internal class WiresRetrieval
    {
        IMessageContext m_MessageContext;
        int m_AcctNumb;
        IEventLogger m_Logger;
        object m_SyncLock = new object();
        /// <summary>
        /// Allows one retry with the older command. It is never set back to true, so after one
        /// fallback on this instance any later error reply fails at once.
        /// </summary>
        bool m_TryOldCommand = true;

        public WiresRetrieval(int acctNumb, IEventLogger logger)
        {
            m_AcctNumb = acctNumb;
            m_Logger = logger;
        }
        public void Retrieve(IMessageContext msgContext)
        {
            lock (m_SyncLock)
            {
                m_MessageContext = msgContext;
                // The handler is subscribed before the message is sent, so a reply that arrives
                // right away is not missed.
                m_MessageContext.NewMessage += new EventHandler<Message>(OnNewMessage);

                WiresRetrievalMessage wiresmsg = new WiresRetrievalMessage(m_AcctNumb);
                // The outgoing message is kept in the context's Tag; the retry replaces it with
                // the old-command message.
                m_MessageContext.Tag = wiresmsg;
                m_MessageContext.SendMessage(wiresmsg);
            }
        }
        public void Cancel()
        {
            lock (m_SyncLock)
            {
                if (m_MessageContext != null)
                {
                    // A new delegate built from the same target and method compares equal, so this
                    // removes the handler added in Retrieve.
                    m_MessageContext.NewMessage -= new EventHandler<Message>(OnNewMessage);
                    m_MessageContext.Close();
                    m_MessageContext = null;
                }
            }
        }
        private void OnNewMessage(object sender, Message e)
        {
            lock (m_SyncLock)
            {
                // A reply that arrives after Cancel or completion finds the context cleared and is
                // ignored.
                if (m_MessageContext == null)
                { return; }

                m_Logger.LogInfo(ModuleLogID.WireRetrieval, e.Data);

                if (e.Error)
                {
                    if (m_TryOldCommand)
                    {
                        m_TryOldCommand = false;
                        m_Logger.LogInfo(ModuleLogID.WireRetrieval, "Re-issue old wire retrieval command");
                        OldWiresRetrievalMessage oldmsg = new OldWiresRetrievalMessage(m_AcctNumb);
                        m_MessageContext.Tag = oldmsg;
                        m_MessageContext.SendMessage(oldmsg);
                    }
                    else // error
                    { OnCompleted(new WiresRetrievalEventArgs(null, "Network connection failed.")); }
                }
                else
                {
                    // parse process the data.
                    List<IWireInfo> wires = null;
                    // Any exception while parsing a malformed reply is swallowed and reported as
                    // "No wires", the same result as a null list.
                    try
                    { wires = ProcessResponse(e.Data); }
                    catch (Exception)
                    { wires = null; }
                    if (wires == null)
                    { OnCompleted(new WiresRetrievalEventArgs(null, "No wires")); }
                    else
                    { OnCompleted(new WiresRetrievalEventArgs((List<IWireInfo>)wires, "")); }
                }
            }
        }
        /// <summary>
        /// Skips the first five '|'-separated fields of the raw reply and parses everything after
        /// the fifth '|'. If fewer separators are present, IndexOf returns -1 and the search starts
        /// over from the beginning of the string.
        /// </summary>
        public static List<IWireInfo> ProcessResponse(string responseRaw)
        {
            int i = responseRaw.IndexOf('|');
            i = responseRaw.IndexOf('|', i + 1);
            i = responseRaw.IndexOf('|', i + 1);
            i = responseRaw.IndexOf('|', i + 1);
            i = responseRaw.IndexOf('|', i + 1);

            String strData = responseRaw.Substring(i + 1);
            return ParseWires(strData);
        }
        /// <summary>
        /// Builds the wire tree from '|'-separated entries. Each entry holds credentials, then ':',
        /// the two-character base wire, an optional child part "_WW_DD", an optional ':' followed
        /// by a 16-character provider service, and a description after the first space. E.g.
        /// "1,1,0:nw_6t_ab desc" gives a child with code 6t and display code ab under base nw, 1
        /// user, entitled, not modifiable, description desc.
        /// </summary>
        public static List<IWireInfo> ParseWires(string response)
        {
            List<IWireInfo> wis = new List<IWireInfo>();

            // RemoveEmptyEntries drops empty fields made by adjacent or trailing '|' characters.
            string[] data = response.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            List<String> lstdata = new List<string>(data);

            //
            // we stop here at this moment, news docs wants to know who has sent 'MAXWIRES=' tag of account attribute.
            // 
            const string strmaxwires = "MAXWIRES=";
            lstdata[0].Remove(0, strmaxwires.Length);
            // The first field is taken off the list, so only wire entries are looped over below.
            lstdata.RemoveRange(0, 1);

            //
            // how far am i from this?
            // it is because news server perform the deep search and cache the result on business
            //
            foreach (String d in lstdata)
            {
                int icolon = d.IndexOf(':');

                //
                // strBaseWire = e.g. nw:6t -> nw is base wire number.
                //
                string strBaseWire = d.Substring(icolon + 1, 2);
                string strWireNumb = strBaseWire,
                    strDisplayCode = strBaseWire;
                // icolon now points just past the two-character base wire code, where a '_' marks
                // a child entry.
                icolon = icolon + 3;

                bool bChild = d[icolon].Equals('_');
                if (bChild)
                {
                    strWireNumb = d.Substring(icolon + 1, 2);
                    strDisplayCode = d.Substring(icolon + 4, 2);
                    // Moves past the "_WW_DD" child part, so icolon points at the optional ':'
                    // provider marker or at what follows.
                    icolon += 6;
                }

                string strProviderService = string.Empty;
                if (d[icolon].Equals(':'))
                {
                    strProviderService = d.Substring(icolon + 1, 16);
                }

                string strDescription = string.Empty;
                // The description search starts at icolon, so spaces inside the codes or
                // credentials before it are not found.
                int i = d.IndexOf(' ', icolon);
                if (-1 != i)
                {
                    strDescription = d.Substring(i + 1); // tear off space
                }

                // parse credentials: 1,0,1:
                // first is '# of users'. second is "user name" entitled or not. third is "user modify" flag.
                string strCredent = d.Substring(0, d.IndexOf(':'));
                string[] perm = strCredent.Split(new char[] { ',' });

                // int.Parse throws on a non-numeric or missing field; that exception reaches
                // OnNewMessage and becomes a "No wires" result.
                int iNumb = int.Parse(perm[0]);
                bool bEntitled = (!int.Parse(perm[1]).Equals(0));
                bool bModify = (!int.Parse(perm[2]).Equals(0));

                string strExtDescode = strDisplayCode;
                // A ':' inside the description splits off an extended display code; without one,
                // the extended code equals the display code.
                int iExtDescode = strDescription.IndexOf(':');
                if (-1 != iExtDescode)
                {
                    strExtDescode = strDescription.Substring(0, iExtDescode);
                    strDescription = strDescription.Remove(0, iExtDescode + 1);
                }

                WireInfoImp nwi = new WireInfoImp();
                nwi.Code = strWireNumb;
                nwi.DisplayCode = strDisplayCode;
                nwi.ExtDisplayCode = strExtDescode;
                nwi.Description = strDescription.Trim();
                nwi.ProviderSvc = strProviderService;
                nwi.Entitled = bEntitled;
                nwi.Users = (uint)iNumb;
                nwi.AllowUsersModify = bModify;
                // New entries start checked exactly when they are entitled.
                nwi.Checked = nwi.Entitled;

                if (bChild)
                {
                    IWireInfo baseinfo = null;
                    // A child attaches only to a base wire already in wis, so base entries must
                    // come before their children. A child whose base is not found is dropped.
                    if (WireSources.FindBaseWireInfo(wis, strBaseWire, out baseinfo))
                    {
                        nwi.BaseWireInfo = baseinfo;
                        baseinfo.Children.Add(nwi);
                    }
                }
                else
                {
                    wis.Add(nwi);
                }
            }
            return wis;
        }

        #region implement WiresRetrievalCompletedEventHandler Event
        public event EventHandler<WiresRetrievalEventArgs> Completed;
        /// <summary>
        /// Called from OnNewMessage while m_SyncLock is held. It unsubscribes and closes the
        /// context before raising Completed, so no further replies reach this instance.
        /// </summary>
        void OnCompleted(WiresRetrievalEventArgs e)
        {
            // close message context
            m_MessageContext.NewMessage -= new EventHandler<Message>(OnNewMessage);
            m_MessageContext.Close();
            m_MessageContext = null;

            if (Completed != null)
            { Completed(this, e); }
        }
        #endregion implement WiresRetrievalCompletedEventHandler Event
    }
    /// <summary>
    /// Request for the wire list of an account: the payload is the command, a space and the account
    /// number in decimal, e.g. "y -iuv 1234".
    /// </summary>
    internal class WiresRetrievalMessage : IMessageElement
    {
        protected int m_AcctNumb;
        protected string m_CommandData;

        public WiresRetrievalMessage(int acctNumber)
        {
            m_AcctNumb = acctNumber;
            m_CommandData = m_AcctNumb.ToString();
        }
        /// <summary>
        /// Overridden by OldWiresRetrievalMessage to send the older form of the command.
        /// </summary>
        protected virtual string Command
        {
            get { return "y -iuv"; }
        }

        #region IMessageElement Members

        public int AccountNumb
        {
            get { return m_AcctNumb; }
        }
        public QuipHeader.QuipPort Port
        {
            get { return QuipHeader.QuipPort.NEWS_SERV_UDP_PORT; }
        }
        public byte HeaderCommand
        {
            get { return 0; }
        }
        public bool SpecialFlag
        {
            get { return false; }
        }
        public byte[] Payload
        {
            get { return System.Text.Encoding.UTF8.GetBytes(this.Command + ' ' + m_CommandData); }
        }
        public int ChannelID { set { } }
        #endregion IMessageElement Members
    }
    /// <summary>
    /// Fallback request used by WiresRetrieval after an error reply; identical except for the
    /// command text.
    /// </summary>
    internal class OldWiresRetrievalMessage : WiresRetrievalMessage
    {
        public OldWiresRetrievalMessage(int acctNumber)
            : base(acctNumber)
        { }
        protected override string Command
        {
            get { return "y -iu"; }
        }
    }
    /// <summary>
    /// Topic code node with a code, a description, a free-form Tag and a list of child codes.
    /// </summary>
    internal class TopicCode : ITopicCode
    {
        string m_Code;
        string m_Description;
        object m_Tag;
        List<ITopicCode> m_Children = new List<ITopicCode>();

        public TopicCode(string code, string description)
        {
            m_Code = code;
            m_Description = description;
        }
        #region ITopicCode Members
        public string Code
        {
            get { return m_Code; }
            // Setters are internal, so outside this assembly code and description are read-only.
            internal set { m_Code = value; }
        }
        public string Description
        {
            get { return m_Description; }
            internal set { m_Description = value; }
        }
        public bool HasChildren
        {
            get { return m_Children.Count != 0; }
        }
        /// <summary>
        /// Returns the live list, so callers add and remove children on it directly.
        /// </summary>
        public List<ITopicCode> Children
        {
            get { return m_Children; }
        }

        /// <summary>
        /// MemberwiseClone shares the child list reference, so the clone is given its own list
        /// before the children are copied into it.
        /// </summary>
        public ITopicCode Clone()
        {
            TopicCode tc = (TopicCode)this.MemberwiseClone();
            tc.m_Children = new List<ITopicCode>();
            // Each child is cloned through its own Clone, so the copy is deep down the whole tree,
            // while the Tag object itself is shared by reference.
            foreach (ITopicCode child in m_Children)
            { tc.Children.Add(child.Clone()); }
            return tc;
        }

        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }
        #endregion ITopicCode Members
    }

    /// <summary>
    /// Completion data for a topic-code list request: the list, an error, a cancellation flag and
    /// the caller's token, all fixed at construction.
    /// </summary>
    public class CodeListEventArgs : EventArgs
    {
        List<ITopicCode> m_CodeList;
        Exception m_Error;
        bool m_Cancelled;
        object m_UserToken;

        #region Constructor
        internal CodeListEventArgs(List<ITopicCode> cls, Exception err, bool cancelled, object usertoken)
        {
            m_CodeList = cls;
            m_Error = err;
            m_Cancelled = cancelled;
            m_UserToken = usertoken;
        }
        #endregion Constructor

        #region Properties
        public List<ITopicCode> CodeList
        {
            get { return m_CodeList; }
        }
        public Exception Error
        {
            get { return m_Error; }
        }
        public object UserToken
        {
            get { return m_UserToken; }
        }
        public bool Cancelled
        {
            get { return m_Cancelled; }
        }
        #endregion Properties
    }
}
