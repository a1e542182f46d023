/*
 * Keeps one news-alert profile in step with a server over a text control protocol, then streams
 * its matching headlines. The constructor borrows a numeric profile ID from AlertIDMgr and opens a
 * message context from MessageMgr. UpdateAsync, DeleteAsync, SuspendAsync and StartStreamingAsync
 * build short command strings, send them and record the pending TransactState. Replies come back
 * through OnAlertMessageHandler, which either matches an acknowledgement word and finishes the
 * pending transaction, or splits the text into headline lines and raises AlertReady. Parse
 * rebuilds an Alert from the layout that BuildUpdateCommand writes. Only one transaction may be
 * pending at a time, message handling runs under m_SyncLock, and every event is raised on
 * MyThreadPool with handler exceptions logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace DorraNo.IxlaNex.API.News
{
    /// <summary>
    /// A filter profile whose settings live both here and on the server. Property setters mark it
    /// dirty, and the async methods push changes, delete it, suspend it or start streaming it.
    /// Dispose, a confirmed delete or a local delete each give the borrowed ID back to AlertIDMgr.
    /// </summary>
    internal class Alert : IAlert, IDisposable
    {
        /// <summary>
        /// A valid alertID means the profile already exists on the server, so that exact ID must be
        /// borrowed and CopyOnServer starts true. InvalidProfileID asks AlertIDMgr for any free ID
        /// and leaves CopyOnServer false, so the first update adds the profile. Both paths throw
        /// OutOfAlertException when no ID can be had, before any message context is created.
        /// </summary>
        public Alert(
            AlertIDMgr alertIDMgr, 
            IAccountNumber acctNumber, 
            IEventLogger logger, 
            List<IWireInfo> entitledWires,
            MessageMgr msgmgr, 
            int alertID)
        {
            m_AlertIDMgr = alertIDMgr;
            m_AcctNumber = acctNumber;
            m_Logger = logger;
            m_EntitledWires = entitledWires;
            m_MsgMgr = msgmgr;

            if (AlertIDMgr.InvalidProfileID != alertID)
            {
                if (!m_AlertIDMgr.BorrowID(alertID))
                {
                    throw new OutOfAlertException("There are not any more alert channels left.");
                }

                m_AlertID = alertID;
                m_CopyOnServer = true;
            }
            else
            {
                m_CopyOnServer = false;
                m_AlertID = m_AlertIDMgr.BorrowID();
                if (AlertIDMgr.InvalidProfileID == m_AlertID)
                {
                    throw new OutOfAlertException("There are not any more alert channels left.");
                }
            }

            // OnAlertMessageHandler drops any message whose sender is not this context, so every
            // alert needs its own context from MessageMgr.
            m_MessageContext = m_MsgMgr.CreateMessageContext();
            m_MessageContext.NewMessage += OnAlertMessageHandler;
        }

        /// <summary>
        /// The finalizer passes false, so it only returns the borrowed ID and leaves the message
        /// context alone.
        /// </summary>
        ~Alert()
        {
            Dispose(false);
        }

        /// <summary>
        /// The message context is unhooked and disposed only on an explicit Dispose. The ID is
        /// returned on both paths and then marked invalid, so a later call cannot return it twice.
        /// Once m_Disposed is true (also set by a completed delete) nothing further is released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing)
                {
                    if (null != m_MessageContext)
                    {
                        m_MessageContext.NewMessage -= OnAlertMessageHandler;
                        m_MessageContext.Dispose();
                        m_MessageContext = null;
                    }
                }

                if (AlertIDMgr.InvalidProfileID != m_AlertID)
                {
                    m_AlertIDMgr.ReturnID(m_AlertID);
                    m_AlertID = AlertIDMgr.InvalidProfileID;
                }
            }
            m_Disposed = true;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The acknowledgement replies ProcessAckMessage waits for. The match is an exact,
        /// case-sensitive string equality against the whole message data.
        /// </summary>
        private static readonly string ADDOKID = "ADD_OK";
        private static readonly string CHANGEOKID = "CHANGE_OK";
        private static readonly string INACTIVEOKID = "INACTIVE_OK";
        private static readonly string DELETEOKID = "DELETE_OK";

        private List<IWireInfo> m_EntitledWires;
        private IEventLogger m_Logger;
        private MessageMgr m_MsgMgr;
        private IAccountNumber m_AcctNumber;
        /// <summary>
        /// Guards message handling, heartbeats and the start of every transaction. The update
        /// callback built in StartStreamingAsync also takes it.
        /// </summary>
        private object m_SyncLock = new object();
        private AlertIDMgr m_AlertIDMgr;
        /// <summary>
        /// True once the server holds this profile: either it was built with an existing ID, or an
        /// ADD_OK/CHANGE_OK came back. When false, DeleteAsync and SuspendAsync finish locally and
        /// StartStreamingAsync sends an update first.
        /// </summary>
        private bool m_CopyOnServer;
        private IMessageContext m_MessageContext;
        private int m_AlertID;
        /// <summary>
        /// Set by any real property change. StartStreamingAsync treats a dirty profile like one
        /// missing from the server and updates it before streaming.
        /// </summary>
        private bool m_PropertyDirty;
        /// <summary>
        /// Stamped by every PropertyDirty assignment. UpdateAsync copies it into
        /// m_LastTimePropertiesUpdated when it sends. For example, an update sent at T1 records T1.
        /// If ShowAll changes at T2 before the ack, the stamps differ and the profile stays dirty.
        /// </summary>
        private DateTime m_LastTimePropertiesModified = DateTime.UtcNow;
        private DateTime m_LastTimePropertiesUpdated = DateTime.UtcNow;
        private bool m_Disposed;

        #region Filter Properties

        /// <summary>
        /// Defaults: exclude mode with no wire codes, filter "*", no relevance item (-1), and a
        /// fresh GUID string as UID.
        /// </summary>
        private bool m_IsExclude = true;
        private string m_WireCodes = "";
        private bool m_BackFillEnabled;
        private bool m_ShowAll;
        private bool m_HLineTagOnly;
        private bool m_SuppressHLineOnly;
        private bool m_SuppressTempStories;
        private MetaDataType m_MetaData = MetaDataType.MT_SYMBOLS_AND_CODES;
        private uint m_IntersetLevel = 1;
        private string m_FilterString = "*";
        private int m_Relevance = -1;
        private string m_UID = Guid.NewGuid().ToString();

        #endregion

        #region Tag Property

        /// <summary>
        /// Caller data only, never sent to the server and never marked dirty.
        /// </summary>
        private object m_Tag;

        #endregion

        #region StateChanged

        /// <summary>
        /// Handlers run on a pool thread, not on the thread that changed State, which often holds
        /// m_SyncLock. An exception from a handler is logged, not rethrown.
        /// </summary>
        private void OnStateChanged(AlertState oldstate, AlertState newstate)
        {
            EventHandler<AlertStateChangedEventArgs> copy = StateChanged;
            if (null != copy)
            {
                MyThreadPool.Execute(delegate
                {
                    try
                    {
                        copy(this, new AlertStateChangedEventArgs(oldstate, newstate));
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                });
            }
        }

        #endregion

        #region ReadOnly Property

        /// <summary>
        /// Set by Parse for server profiles whose UID starts with the character of code 1. While
        /// true, every filter setter, DeleteAsync, UpdateAsync and SuspendAsync throw
        /// PropertyReadOnlyException.
        /// </summary>
        private bool m_ReadOnly;

        #endregion

        #region Transaction

        /// <summary>
        /// The token passed to the pending Delete/Update/Suspend call, echoed back in its completed
        /// event args.
        /// </summary>
        private object m_UserToken;
        /// <summary>
        /// The single pending transaction. Each async method throws BusyException unless this is
        /// None, and an ack or error resets it to None.
        /// </summary>
        private TransactionState m_LastTransaction = TransactionState.None;

        #region TransactStateChanged

        /// <summary>
        /// Same pattern as OnStateChanged: a copied delegate invoked on a pool thread, with
        /// exceptions logged.
        /// </summary>
        private void OnTransactStateChanged(TransactionState oldstate, TransactionState newstate)
        {
            EventHandler<TransactionStateChangedEventArgs> copy = TransactStateChanged;
            if (null != copy)
            {
                MyThreadPool.Execute(delegate
                {
                    try
                    {
                        copy(this, new TransactionStateChangedEventArgs(oldstate, newstate));
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                });
            }
        }

        #endregion

        #endregion

        #region Delete Transaction

        /// <summary>
        /// The per-call callback is taken and its field cleared before the work is queued, so a
        /// later DeleteAsync can install its own. On the pool thread the internal high-priority
        /// handlers run first, then public subscribers, then the per-call callback. Each has its
        /// own try, so one failing handler does not stop the rest.
        /// </summary>
        private void OnDeleteCompleted(DeleteCompletedEventArgs e)
        {
            EventHandler<DeleteCompletedEventArgs> copy = DeleteCompleted;
            EventHandler<DeleteCompletedEventArgs> copyHighPriority = HighestPriorityDeleteCompleted;
            EventHandler<DeleteCompletedEventArgs> callbackCopy = m_DeleteCompletedCallBack;
            m_DeleteCompletedCallBack = null;
            MyThreadPool.Execute(delegate
            {
                // high priority callback
                if (null != copyHighPriority)
                {
                    try
                    {
                        copyHighPriority(this, e);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }

                // common callback
                if (null != copy)
                {
                    try
                    {
                        copy(this, e);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }

                // async pattern callback
                if (null != callbackCopy)
                {
                    try
                    {
                        callbackCopy(this, e);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            });
        }

        #region HighestPriorityDeleteCompleted

        /// <summary>
        /// Internal subscribers here are always called before DeleteCompleted subscribers for the
        /// same deletion.
        /// </summary>
        internal event EventHandler<DeleteCompletedEventArgs> HighestPriorityDeleteCompleted;

        #endregion

        #region DeleteCompleted

        public event EventHandler<DeleteCompletedEventArgs> DeleteCompleted;

        /// <summary>
        /// Set by DeleteAsync and consumed once by OnDeleteCompleted.
        /// </summary>
        private EventHandler<DeleteCompletedEventArgs> m_DeleteCompletedCallBack;

        #endregion

        #endregion

        #region Update Transaction

        /// <summary>
        /// Like OnDeleteCompleted without a high-priority tier. StartStreamingAsync puts its
        /// continuation in the per-call slot through UpdateAsync.
        /// </summary>
        private void OnUpdateCompleted(UpdateCompletedEventArgs e)
        {
            EventHandler<UpdateCompletedEventArgs> copy = UpdateCompleted;
            EventHandler<UpdateCompletedEventArgs> callback = m_UpdateCompletedCallBack;
            m_UpdateCompletedCallBack = null;
            MyThreadPool.Execute(delegate
            {
                // common callback
                if (null != copy)
                {
                    try
                    {
                        copy(this, e);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }

                // async pattern callback
                if (null != callback)
                {
                    try
                    {
                        callback(this, e);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            });
        }

        #region UpdateCompleted

        public event EventHandler<UpdateCompletedEventArgs> UpdateCompleted;

        /// <summary>
        /// Consumed once by OnUpdateCompleted, which clears it before queueing.
        /// </summary>
        private EventHandler<UpdateCompletedEventArgs> m_UpdateCompletedCallBack;
        #endregion

        #endregion

        #region Suspend Transaction

        #region SuspendCompleted

        public event EventHandler<SuspendCompletedEventArgs> SuspendCompleted;

        private EventHandler<SuspendCompletedEventArgs> m_SuspendCompletedCallBack;
        /// <summary>
        /// Raised both for a server INACTIVE_OK and for a local suspend of a profile never sent to
        /// the server. The per-call callback is cleared here.
        /// </summary>
        private void OnSuspendCompleted(SuspendCompletedEventArgs e)
        {
            EventHandler<SuspendCompletedEventArgs> copy = SuspendCompleted;
            EventHandler<SuspendCompletedEventArgs> callbackCopy = m_SuspendCompletedCallBack;
            m_SuspendCompletedCallBack = null;
            MyThreadPool.Execute(delegate
            {
                // common callback
                if (null != copy)
                {
                    try
                    {
                        copy(this, e);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }

                // async pattern callback
                if (null != callbackCopy)
                {
                    try
                    {
                        callbackCopy(this, e);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            });
        }

        #endregion

        #endregion

        #region Alert Ready

        /// <summary>
        /// Carries either parsed headlines or an error with an empty list. Unlike the transaction
        /// events it has no per-call callback, only subscribers.
        /// </summary>
        private void OnAlertReady(AlertEventArgs e)
        {
            EventHandler<AlertEventArgs> copy = AlertReady;
            MyThreadPool.Execute(delegate
            {
                // common callback
                if (null != copy)
                {
                    try
                    {
                        copy(this, e);
                    }
                    catch (Exception ex)
                    {
                        m_Logger.LogError(ModuleLogID.Error, ex.Message);
                    }
                }
            });
        }

        #region    AlertReady

        public event EventHandler<AlertEventArgs> AlertReady;

        #endregion


        /// <summary>
        /// Token from StartStreamingAsync, put into every AlertReady args. It is separate from
        /// m_UserToken, so a transaction does not overwrite it.
        /// </summary>
        object m_AlertUserToken;
        /// <summary>
        /// True while StartStreamingAsync waits for its preliminary update. StopStreaming clears
        /// it, and the update callback then does nothing, so the stream is not started.
        /// </summary>
        bool m_bStartStreamingInitState = false;

        #endregion

        #region Private Methods

        /// <summary>
        /// For ID 42 this gives "K 42|". The reply DELETE_OK is handled in ProcessAckMessage.
        /// </summary>
        private string BuildDeleteCommand()
        {
            return string.Format("K {0}|", m_AlertID);
        }
        /// <summary>
        /// Builds the add/change command. For IntersetLevel 1, FilterString "(IBM)", ID 42, wantAck
        /// true, active and not streaming, the head is "&amp;1 |IBM| !42| 0 0". Optional items,
        /// wire codes and the quoted UID follow.
        /// </summary>
        private string BuildUpdateCommand(bool wantAck, bool active)
        {
            //You add a new alert with the following control message, where nnnnn is your profile number:
            //&L f Profile text !nnnnn | ["HL-The New York Times-Elec"]
            //&N f Profile text !nnnnn E
            //&S f Profile text !xxxx E

            StringBuilder sb = new StringBuilder(12040);
            sb.Append("&");
            sb.Append(IntersetLevel.ToString());
            sb.Append(" ");
            // Parentheses travel as '|'. Parse turns the pipes back into '(' and ')' alternately.
            sb.Append(FilterString.Replace('(', '|').Replace(')', '|'));
            sb.Append(" !");
            // A doubled "!!" marks backfill. Parse steps back over it and detects it with
            // StartsWith("!!").
            if (BackFillEnabled)
            {
                sb.Append("!");
            }
            sb.Append(m_AlertID.ToString());
            if (wantAck)
            {
                sb.Append("|");
            }

            // "I" after the ID (or after its ack marker) sends the profile as inactive.
            if (!active)
            {
                sb.Append("I");
            }
            // The trailer matches the start-streaming and stop-streaming commands, so an update
            // sent while streaming keeps the stream running.
            if (this.State == AlertState.Streaming)
            {
                sb.Append(" 80 DI");
            }
            else
            {
                sb.Append(" 0 0");
            }

            // Items are collected with a leading space each, so the Trim below drops only the
            // first one. For example, " A1 T1" is written as " (A1 T1". No closing parenthesis is
            // added.
            StringBuilder sbItems = new StringBuilder(64);
            if (ShowAll)
            {
                sbItems.Append(" A1");
            }

            if (SuppressHLineOnly)
            {
                sbItems.Append(" H1");
            }

            if (SuppressTempStories)
            {
                sbItems.Append(" T1");
            }

            if (HLineTagOnly)
            {
                sbItems.Append(" P1");
            }

            // MT_SYMBOLS_ONLY goes out as B7, and Parse maps a B7 back to value 2. Any other enum
            // value is sent as its number, and 0 is left out.
            int meta = (int)MetaData;
            if (MetaData == MetaDataType.MT_SYMBOLS_ONLY)
            {
                meta = 7;
            }
            if (0 != meta)
            {
                sbItems.Append(" B");
                sbItems.Append(meta.ToString());
            }

            // -1 sends nothing, 0 sends "R+", and 1 to 9 send "R1" to "R9". The Relevance setter
            // clamps to that range, so Parse only needs to read one character.
            if (Relevance >= 0)
            {
                if (0 == Relevance)
                {
                    sbItems.Append(" R+");
                }
                else
                {
                    sbItems.Append(" R" + Relevance.ToString());
                }
            }

            if (sbItems.Length > 0)
            {
                sb.Append(" ");
                sb.Append("(");
                sb.Append(sbItems.ToString().Trim());
            }

            IWireInfo am;
            // "]" before the codes means exclude and "[" means include, the same reading Parse
            // applies. With no codes of its own, a profile entitled to the "AM" wire gets "] AM".
            if (!string.IsNullOrEmpty(m_WireCodes))
            {
                sb.Append(" ");
                sb.Append(m_IsExclude ? "] " : "[ ");
                sb.Append(this.m_WireCodes);
            }
            else if (WireSources.FindWireInfo(
                    m_EntitledWires,
                    "AM",
                    out am))
            {
                sb.Append(" ");
                sb.Append("] AM");
            }

            sb.Append(" ");
            // Double quotes in the UID become commas, because Parse finds the UID between the last
            // two '"' characters of the definition.
            sb.Append(string.Format("\"{0}\"", this.UID.Replace('"', ',')));

            return sb.ToString();
        }
        /// <summary>
        /// For ID 42 this gives "!42| i". The reply INACTIVE_OK completes the suspend.
        /// </summary>
        private string BuildSuspendCommand()
        {
            return string.Format("!{0}| i", m_AlertID);
        }
        /// <summary>
        /// "!42 80 DI", or "!!42 80 DI" when backfill is on. The heartbeats send the form without
        /// the extra "!".
        /// </summary>
        private string BuildStartStreamingCommand()
        {
            StringBuilder command = new StringBuilder(24);
            command.AppendFormat("!{0} 80 DI", m_AlertID);
            if (BackFillEnabled)
            {
                command.Insert(0, "!");
            }
            return command.ToString();
        }
        /// <summary>
        /// "!42 0 0", the same trailer BuildUpdateCommand uses when not streaming.
        /// </summary>
        private string BuildStopStreamingCommand()
        {
            return string.Format("!{0} 0 0", m_AlertID);
        }

        /// <summary>
        /// Work is queued, then done under m_SyncLock. Messages after disposal or from another
        /// context are dropped. An error message goes to HandleError and a matching ack to
        /// ProcessAckMessage. Anything else, even while a transaction is pending, is read line by
        /// line as headlines. Lines that fail to parse are logged and skipped, and one AlertReady
        /// carries the rest, which may be an empty list.
        /// </summary>
        private void OnAlertMessageHandler(object sender, Message e)
        {
            MyThreadPool.Execute(delegate(Object state)
            {
                lock (m_SyncLock)
                {
                    if (m_Disposed)
                    {
                        return;
                    }

                    // After a delete the context field is null, but m_Disposed was set in the same
                    // step, so the check above returns first.
                    if (!sender.Equals(m_MessageContext))
                    {
                        return; // not my message
                    }

                    if (e.Error)
                    {
                        HandleError(e);
                        return;
                    }

                    if (ProcessAckMessage(e.Data))
                    {
                        return;
                    }

                    List<IHeadline> headlines = new List<IHeadline>();
                    StringReader sr = new StringReader(e.Data);
                    string line = sr.ReadLine();
                    while (null != line)
                    {
                        IHeadline headline = Headline.Parse(line, m_EntitledWires, m_Logger);
                        if (null == headline)
                        {
                            m_Logger.LogError(ModuleLogID.HeadlineError,
                                "Headline parsing error: " + line);
                        }
                        else
                        {
                            headlines.Add(headline);
                        }
                        line = sr.ReadLine(); ;
                    }

                    OnAlertReady(new AlertEventArgs(headlines, null, UID, m_AlertUserToken));
                }
            });
        }
        /// <summary>
        /// Empty data means the network link failed. Otherwise the server text becomes a
        /// QueryErrorException. A streaming alert is told through AlertReady, and the pending
        /// transaction, if any, is reset to None and completed with the same error. State itself is
        /// not changed here.
        /// </summary>
        private void HandleError(Message e)
        {
            Exception error;
            if (string.IsNullOrEmpty(e.Data))
            {
                error = new ConnectionFailureException("Network connection failed.");
            }
            else
            {
                error = new QueryErrorException(e.Data);
            }

            if (AlertState.Streaming == this.State)
            {
                OnAlertReady(new AlertEventArgs(new List<IHeadline>(), error, UID, m_AlertUserToken));
            }

            // The delete, update and suspend branches below are mutually exclusive, since
            // TransactState holds one value.
            if (TransactionState.None == this.TransactState) return;

            if (TransactionState.Deleting == this.TransactState)
            {
                this.TransactState = TransactionState.None;
                OnDeleteCompleted(new DeleteCompletedEventArgs(
                    error, UID, m_UserToken
                    ));
                return;
            }

            if (TransactionState.Updating == this.TransactState)
            {
                this.TransactState = TransactionState.None;
                OnUpdateCompleted(new UpdateCompletedEventArgs(
                    error, UID, m_UserToken
                    ));
                return;
            }

            if (TransactionState.Suspending == this.TransactState)
            {
                this.TransactState = TransactionState.None;
                OnSuspendCompleted(new SuspendCompletedEventArgs(
                    error, UID, m_UserToken
                    ));
            }
        }

        /// <summary>
        /// Returns true only when the reply is the acknowledgement for the pending transaction. Any
        /// other reply returns false and is then treated as headline data.
        /// </summary>
        private bool ProcessAckMessage(string response)
        {
            if (TransactionState.None == this.TransactState) return false;
            if (TransactionState.Deleting == this.TransactState)
            {
                // Same teardown as the local path in DeleteAsync: the context is closed, the ID
                // returned and the alert marked disposed, so later messages and calls are refused.
                if (response.Equals(DELETEOKID))
                {
                    TransactState = TransactionState.None;
                    m_MessageContext.NewMessage -= OnAlertMessageHandler;
                    m_MessageContext.Close();
                    m_MessageContext = null;
                    m_AlertIDMgr.ReturnID(m_AlertID);
                    m_AlertID = AlertIDMgr.InvalidProfileID;
                    m_Disposed = true;
                    OnDeleteCompleted(new DeleteCompletedEventArgs(
                        null, UID, m_UserToken
                        ));
                    return true;
                }
            }
            else if (TransactionState.Updating == this.TransactState)
            {
                // ADD_OK answers the first send of a new profile and CHANGE_OK answers a later
                // one. Either way the server now holds it.
                if (response.Equals(CHANGEOKID) || response.Equals(ADDOKID))
                {
                    TransactState = TransactionState.None;
                    CopyOnServer = true;
                    if (m_LastTimePropertiesUpdated.Equals(m_LastTimePropertiesModified))
                    {
                        PropertyDirty = false;
                    }
                    // The completion is only queued, so its handlers, including the
                    // StartStreamingAsync continuation, run after the deferred heartbeat below is
                    // sent.
                    OnUpdateCompleted(new UpdateCompletedEventArgs(
                        null, UID, m_UserToken
                        ));
                    // SendHeartBeatMessage sets this flag when a heartbeat falls during an update.
                    // The heartbeat goes out once the update is acknowledged.
                    if (m_NeedToSendHeartBeatASAP)
                    {
                        m_NeedToSendHeartBeatASAP = false;
                        AlertControlMessage message = new AlertControlMessage(
                            m_AcctNumber,
                            string.Format("!{0} 80 DI", m_AlertID)
                            );

                        m_MessageContext.SendMessage(message);
                    }
                    return true;
                }
            }
            else if (TransactionState.Suspending == this.TransactState)
            {
                if (response.Equals(INACTIVEOKID))
                {
                    TransactState = TransactionState.None;
                    // The field is assigned directly, so StateChanged is not raised for this
                    // change.
                    m_State = AlertState.Inactive;
                    OnSuspendCompleted(new SuspendCompletedEventArgs(
                        null, UID, m_UserToken
                        ));
                    return true;
                }
            }

            return false;
        }

        #endregion

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns the first run of digits in the string. For example, "!!42| 0 0" gives 42 and "K
        /// 7|" gives 7. No digit gives InvalidProfileID, and a run too long for int makes int.Parse
        /// throw.
        /// </summary>
        internal static int ExtractAlertID(string control)
        {
            int alertID = AlertIDMgr.InvalidProfileID;
            StringBuilder protid = new StringBuilder(10);
            for (int i = 0; i < control.Length; i++)
            {
                if (char.IsDigit(control, i))
                {
                    while (i < control.Length)
                    {
                        if (!char.IsDigit(control[i]))
                        {
                            break;
                        }
                        protid.Append(control[i]);
                        i++;
                    }

                    break;
                }
            }

            if (0 != protid.Length)
            {
                alertID = int.Parse(protid.ToString());
            }

            return alertID;
        }

        /// <summary>
        /// Reads a definition shaped like BuildUpdateCommand output plus an active status. For
        /// example, &amp;1 |IBM| !42| 0 0 (A1 R3 ] AM "my-uid" A gives UID my-uid, active status A,
        /// filter "&amp;1 |IBM|", control "!42| 0 0 (A1 R3 ] AM", excluded wire AM, ID 42, ShowAll,
        /// relevance 3, interest level 1 and FilterString "(IBM)". Any exception disposes the
        /// partly built alert and returns null.
        /// </summary>
        internal static Alert Parse(
            string definition,
            AlertIDMgr streamingIDMgr,
            IAccountNumber acctNumber,
            IEventLogger logger,
            List<IWireInfo> entitledWires,
            MessageMgr msgmgr
            )
        {

            Alert alert = null;
            try
            {
                // The UID is the text between the last two double quotes, and everything after the
                // closing quote is the active status.
                int uidEndIndex = definition.LastIndexOf('"');
                int uidBeginIndex = definition.LastIndexOf('"', uidEndIndex - 1) + 1; //uidEndIndex - 1 => search for " start from 2 character before the current " (included)
                string profileUID = definition.Substring(
                    uidBeginIndex,
                    uidEndIndex - uidBeginIndex
                    ).Trim();

                string activeStatus = definition.Substring(
                    uidEndIndex + 1
                    ).Trim();

                // The last '!' before the UID starts the control part. If the character before it
                // is also '!', the index steps back so the backfill mark stays in the control
                // message.
                int profile_text_index = definition.LastIndexOf('!', uidBeginIndex - 1);
                if (definition[profile_text_index - 1] == '!') {
                    profile_text_index--;
                }

                // The -1 drops the space between the filter text and the control part.
                string filterString = definition.Substring(0, profile_text_index - 1).Trim();

                string controlMessage = definition.Substring(
                    profile_text_index,
                    uidBeginIndex - profile_text_index - 1
                    ).Trim();

                bool readOnly = false;
                // Compares with the character of code 1, not the digit '1'. Such a UID marks a
                // read-only profile and loses its first six characters. A shorter one becomes
                // empty, which makes the UID setter below throw, so Parse returns null.
                if (profileUID.Length > 0 && 1 == profileUID[0])
                {
                    readOnly = true;
                    if (profileUID.Length >= 6)
                    {
                        profileUID = profileUID.Remove(0, 6);
                    }
                    else
                    {
                        profileUID = string.Empty;
                    }
                }

                #region Parse Wire Codes
                string wirecodes = string.Empty;
                bool includes = true;
                // The last bracket starts the wire list, and a leading "]" means exclude;
                // SetWireCodes takes that as its exclude argument. With no bracket, the filter
                // items below run to the end of the control message.
                int filters_index = controlMessage.LastIndexOfAny(new char[] { '[', ']' });
                if (-1 != filters_index)
                {
                    string wireList = controlMessage.Substring(filters_index).Trim();
                    wirecodes = wireList.Replace("]", "").Replace("[", "").Trim();
                    includes = wireList.StartsWith("]");
                }
                else
                {
                    filters_index = controlMessage.Length;
                }
                #endregion

                #region Parse the alert ID
                // Only the final character matters, an 'A' in either case. Anything else,
                // including an empty status, gives Inactive.
                bool fAlertState = activeStatus.EndsWith("A",
                    StringComparison.OrdinalIgnoreCase
                    );

                int workID = ExtractAlertID(controlMessage);
                bool backfill = controlMessage.StartsWith("!!");
                #endregion

                #region Parse filter items
                bool show_all = false;
                bool hline_only = false;
                bool no_temp = false;
                bool user_hl_tag_only = false;
                MetaDataType metadata = MetaDataType.MT_NONE;
                int relevance = -1;
                // The items lie between '(' and the wire list. Each flag is found by substring
                // search anywhere in that span.
                int filter_items_index = controlMessage.IndexOf('(');
                if (-1 != filter_items_index)
                {
                    string filters = controlMessage.Substring(filter_items_index, filters_index - filter_items_index);
                    show_all = (-1 != filters.IndexOf("A1",
                        StringComparison.OrdinalIgnoreCase));
                    user_hl_tag_only = (-1 != filters.IndexOf("P1",
                        StringComparison.OrdinalIgnoreCase));
                    hline_only = (-1 != filters.IndexOf("H1",
                        StringComparison.OrdinalIgnoreCase));
                    no_temp = (-1 != filters.IndexOf("T1",
                        StringComparison.OrdinalIgnoreCase));
                    // Only the single character after the first 'B' is read. A 7 is mapped back to
                    // 2, mirroring the send side, and a non-digit leaves MT_NONE.
                    int bIndex = filters.IndexOf("B", StringComparison.OrdinalIgnoreCase);
                    if (-1 != bIndex)
                    {
                        char bValue = filters[bIndex + 1];
                        if (char.IsDigit(bValue))
                        {
                            int metanumber = int.Parse(new string(bValue, 1));
                            if (7 == metanumber)
                            {
                                metanumber = 2;
                            }

                            metadata = (MetaDataType)metanumber;
                        }
                    }

                    // The character after the first 'R': '+' gives 0, a digit gives that value,
                    // and anything else gives -1.
                    int rIndex = filters.IndexOf("R", StringComparison.OrdinalIgnoreCase);
                    if (-1 != rIndex)
                    {
                        char rValue = filters[rIndex + 1];
                        if (rValue == '+')
                        {
                            relevance = 0;
                        }
                        else if (char.IsDigit(rValue))
                        {
                            relevance = int.Parse(new string(rValue, 1));
                        }
                        else
                        {
                            relevance = -1;
                        }
                    }
                }
                #endregion

                char[] parenthesis = new char[] { '(', ')' };
                StringBuilder sb = new StringBuilder(filterString);
                int pileIndex = filterString.IndexOf('|');
                int pileNumber = 0;
                while (-1 != pileIndex)
                {
                    // Pipes are replaced in turn with '(' then ')'. For example, "&1 |a| or |b|"
                    // becomes "&1 (a) or (b)". Indexes come from the unchanged filterString, which
                    // is safe because each replacement keeps the length.
                    sb.Replace('|', parenthesis[pileNumber % 2], pileIndex, 1);
                    if (pileIndex != filterString.Length - 1)
                    {
                        pileIndex = filterString.IndexOf('|', pileIndex + 1);
                    }
                    else
                    {
                        pileIndex = -1;
                    }
                    pileNumber++;
                }

                uint interest = 0;
                // The character after '&' is the interest level, one digit only, or 0 if it is not
                // a digit. Remove(0, 2) then drops both characters.
                if (char.IsDigit(filterString[1]))
                {
                    interest = uint.Parse(new string(filterString[1], 1));
                }
                sb.Remove(0, 2);

                // A constructor failure, such as the ID already being borrowed, lands in the catch
                // and yields null.
                alert = new Alert(
                    streamingIDMgr,
                    acctNumber,
                    logger,
                    entitledWires,
                    msgmgr,
                    workID);

                // The setters run before ReadOnly is set, because each throws on a read-only
                // alert. UidValidating has no subscribers yet, so the UID is not checked for
                // clashes here. PropertyDirty is cleared last because each setter marked it.
                alert.SetWireCodes(wirecodes, includes);
                alert.BackFillEnabled = backfill;
                alert.ShowAll = show_all;
                alert.HLineTagOnly = user_hl_tag_only;
                alert.SuppressHLineOnly = hline_only;
                alert.SuppressTempStories = no_temp;
                alert.MetaData = metadata;
                alert.IntersetLevel = interest;
                alert.FilterString = sb.ToString().Trim();
                alert.Relevance = relevance;
                alert.UID = profileUID;
                alert.ReadOnly = readOnly;
                alert.State = fAlertState ? AlertState.Active : AlertState.Inactive;
                alert.PropertyDirty = false;
            }
            catch (Exception)
            {
                if (null != alert)
                {
                    alert.Dispose();
                }

                alert = null;
            }

            return alert;
        }

        /// <summary>
        /// Queued and run under the lock. It sends only for a live, streaming alert with a valid
        /// account. With no transaction pending it sends "!id 80 DI". During an update it defers
        /// that to ProcessAckMessage. During a delete or suspend nothing is sent.
        /// </summary>
        internal void SendHeartBeatMessage()
        {
            MyThreadPool.Execute(delegate
            {
                lock (m_SyncLock)
                {
                    if (m_Disposed)
                    {
                        return;
                    }

                    if (State != AlertState.Streaming)
                    {
                        return;
                    }

                    if (!m_AcctNumber.IsAccountNumberValid())
                    {
                        return;
                    }

                    if (TransactState == TransactionState.None)
                    {
                        AlertControlMessage message = new AlertControlMessage(
                            this.m_AcctNumber,
                            string.Format("!{0} 80 DI", m_AlertID
                            ));
                        m_MessageContext.SendMessage(message);
                    }
                    else if (TransactionState.Updating == TransactState)
                    {
                        m_NeedToSendHeartBeatASAP = true;
                    }
                }
            });
        }

        private bool m_NeedToSendHeartBeatASAP;
        #endregion

        #region IAlert Members

        #region Property properties

        internal bool CopyOnServer
        {
            get { return m_CopyOnServer; }
            set { m_CopyOnServer = value; }
        }

        /// <summary>
        /// Every assignment, clearing included, restamps the modification time that the update ack
        /// compares.
        /// </summary>
        internal bool PropertyDirty
        {
            get { return m_PropertyDirty; }
            set
            {
                m_PropertyDirty = value;
                m_LastTimePropertiesModified = DateTime.UtcNow;
            }
        }

        #endregion

        #region Wire Include and Exclude Methods

        /// <summary>
        /// Switches to include mode. It changes nothing, not even the dirty flag, when already
        /// including the same codes, compared case-insensitively.
        /// </summary>
        public void IncludeWireCodes(string wireCodes)
        {
            if (ReadOnly)
            {
                throw new PropertyReadOnlyException(ToString());
            }

            if (m_IsExclude || !m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase))
            {
                m_IsExclude = false;
                m_WireCodes = wireCodes;
                PropertyDirty = true;
            }
        }

        /// <summary>
        /// Mirror of IncludeWireCodes for exclude mode.
        /// </summary>
        public void ExcludeWireCodes(string wireCodes)
        {
            if (ReadOnly)
            {
                throw new PropertyReadOnlyException(ToString());
            }

            if (!m_IsExclude || !m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase))
            {
                m_IsExclude = true;
                m_WireCodes = wireCodes;
                PropertyDirty = true;
            }
        }

        public bool Include
        {
            get { return !m_IsExclude; }
        }

        public string WireCodes
        {
            get { return m_WireCodes; }
        }

        /// <summary>
        /// Used by Parse. Unlike the public methods it compares the codes case-sensitively and
        /// takes the exclude flag directly.
        /// </summary>
        private void SetWireCodes(string wireCodes, bool exclude)
        {
            if (ReadOnly)
            {
                throw new PropertyReadOnlyException(ToString());
            }

            if (m_IsExclude != exclude || !m_WireCodes.Equals(wireCodes))
            {
                this.m_WireCodes = wireCodes;
                m_IsExclude = exclude;
                PropertyDirty = true;
            }
        }

        #endregion

        /// <summary>
        /// The filter setters from here on share one pattern: throw when ReadOnly, and mark dirty
        /// only when the value really changes, so assigning the same value leaves the profile
        /// clean.
        /// </summary>
        public bool BackFillEnabled
        {
            get { return m_BackFillEnabled; }
            set
            {
                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_BackFillEnabled)
                {
                    m_BackFillEnabled = value;
                    PropertyDirty = true;
                }
            }
        }

        public bool ShowAll
        {
            get { return m_ShowAll; }
            set
            {
                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_ShowAll)
                {
                    m_ShowAll = value;
                    PropertyDirty = true;
                }
            }
        }

        public bool HLineTagOnly
        {
            get { return m_HLineTagOnly; }
            set
            {
                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_HLineTagOnly)
                {
                    m_HLineTagOnly = value;
                    PropertyDirty = true;
                }
            }
        }

        public bool SuppressHLineOnly
        {
            get { return m_SuppressHLineOnly; }
            set
            {
                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_SuppressHLineOnly)
                {
                    m_SuppressHLineOnly = value;
                    PropertyDirty = true;
                }
            }
        }

        public bool SuppressTempStories
        {
            get { return m_SuppressTempStories; }
            set
            {
                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_SuppressTempStories)
                {
                    m_SuppressTempStories = value;
                    PropertyDirty = true;
                }
            }
        }

        /// <summary>
        /// BuildUpdateCommand sends MT_SYMBOLS_ONLY as 7 and leaves out a value of 0.
        /// </summary>
        public MetaDataType MetaData
        {
            get { return m_MetaData; }
            set
            {
                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_MetaData)
                {
                    m_MetaData = value;
                    PropertyDirty = true;
                }
            }
        }

        /// <summary>
        /// Written as the character after '&amp;' in the update command. Parse reads back only one
        /// digit.
        /// </summary>
        public uint IntersetLevel
        {
            get { return m_IntersetLevel; }
            set
            {
                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value != m_IntersetLevel)
                {
                    m_IntersetLevel = value;
                    PropertyDirty = true;
                }
            }
        }

        /// <summary>
        /// The value is trimmed, and blank text becomes "*". A null value throws from Trim before
        /// any change is made.
        /// </summary>
        public string FilterString
        {
            get { return m_FilterString; }
            set
            {
                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                string newvalue = value.Trim();
                if (string.IsNullOrEmpty(newvalue))
                {
                    newvalue = "*";
                }

                if (!m_FilterString.Equals(newvalue))
                {
                    m_FilterString = newvalue;
                    PropertyDirty = true;
                }
            }
        }

        /// <summary>
        /// Clamped to -1..9. For example, 15 is stored as 9 and -5 as -1, so the command always
        /// carries at most one digit.
        /// </summary>
        public int Relevance
        {
            get { return m_Relevance; }
            set
            {
                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                int boundvalue = value;
                if (boundvalue < -1)
                {
                    boundvalue = -1;
                }
                else if (boundvalue > 9)
                {
                    boundvalue = 9;
                }

                if (boundvalue != m_Relevance)
                {
                    m_Relevance = boundvalue;
                    PropertyDirty = true;
                }
            }
        }

        /// <summary>
        /// Setting the current value returns before any checks. An empty value throws.
        /// UidValidating handlers run synchronously on the caller's thread and can reject a UID
        /// already in use by setting InUse.
        /// </summary>
        public string UID
        {
            get { return this.m_UID; }
            set
            {
                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (value == this.m_UID)
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("UID cannot be empty or null.",
                        "UID");
                }

                EventHandler<AlertUidValidatingEventArgs> copy = UidValidating;
                if (null != copy)
                {
                    AlertUidValidatingEventArgs e = new AlertUidValidatingEventArgs(value);
                    copy(this, e);
                    if (e.InUse)
                    {
                        throw new UIDAlreadyInUseException(value);
                    }
                }

                m_UID = value;
                PropertyDirty = true;
            }
        }

        /// <summary>
        /// Lets the owner veto a UID that another alert holds.
        /// </summary>
        internal event EventHandler<AlertUidValidatingEventArgs> UidValidating;

        public object Tag
        {
            get { return m_Tag; }
            set
            {
                m_Tag = value;
            }
        }

        #region StateChanged

        public event EventHandler<AlertStateChangedEventArgs> StateChanged;

        #endregion

        /// <summary>
        /// The internal setter raises StateChanged only on a real change. Some paths in this class
        /// assign m_State directly and raise nothing.
        /// </summary>
        public AlertState State
        {
            get { return m_State; }
            internal set
            {
                if (value != m_State)
                {
                    AlertState oldstate = m_State;
                    m_State = value;
                    OnStateChanged(oldstate, value);
                }
            }
        }

        private AlertState m_State = AlertState.Inactive;

        /// <summary>
        /// Settable only inside the assembly, and it is not itself guarded by the read-only check.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_ReadOnly;
            }
            internal set
            {
                m_ReadOnly = value;
            }
        }

        #region Transaction

        #region TransactStateChanged

        public event EventHandler<TransactionStateChangedEventArgs> TransactStateChanged;

        #endregion

        /// <summary>
        /// Raises TransactStateChanged on every real change, including the brief Suspending step of
        /// a local suspend.
        /// </summary>
        public TransactionState TransactState
        {
            get { return m_LastTransaction; }
            internal set
            {
                if (value != m_LastTransaction)
                {
                    TransactionState oldstate = m_LastTransaction;
                    m_LastTransaction = value;
                    OnTransactStateChanged(oldstate, value);
                }
            }
        }

        #endregion

        #region Delete Transaction

        public void DeleteAsync(object userToken)
        {
            DeleteAsync(userToken, null);
        }

        /// <summary>
        /// Checks run in this order: disposed, read-only, busy, streaming, not logged in. A profile
        /// never sent to the server is torn down locally and completed at once with the caller's
        /// token. Otherwise "K id|" is sent, and ProcessAckMessage or HandleError finishes the
        /// transaction.
        /// </summary>
        public void DeleteAsync(object userToken, EventHandler<DeleteCompletedEventArgs> callback)
        {
            lock (m_SyncLock)
            {

                if (m_Disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (TransactState != TransactionState.None)
                {
                    throw new BusyException(TransactState.ToString() + " operation in progress.");
                }

                if (m_State == AlertState.Streaming)
                {
                    throw new InvalidOperationException("Cannot delete while streaming.");
                }

                if (!m_AcctNumber.IsAccountNumberValid())
                {
                    throw new NotLoggedInException();
                }

                if (!CopyOnServer)
                {
                    m_AlertIDMgr.ReturnID(m_AlertID);
                    m_AlertID = AlertIDMgr.InvalidProfileID;
                    m_MessageContext.NewMessage -= OnAlertMessageHandler;
                    m_MessageContext.Close();
                    m_MessageContext = null;
                    m_Disposed = true;

                    m_DeleteCompletedCallBack = callback;
                    OnDeleteCompleted(new DeleteCompletedEventArgs(
                        null, UID, userToken
                        ));
                    return;
                }

                m_DeleteCompletedCallBack = callback;
                this.TransactState = TransactionState.Deleting;
                m_UserToken = userToken;
                string message = BuildDeleteCommand();
                AlertControlMessage alert_message = new AlertControlMessage(
                    m_AcctNumber,
                    message
                    );
                m_MessageContext.SendMessage(alert_message);
            }
        }
        #endregion

        #region Update Transaction

        public void UpdateAsync(object userToken)
        {
            UpdateAsync(userToken, null);
        }

        /// <summary>
        /// Always asks for an ack. Active and Streaming both count as active. The modification
        /// stamp is copied after sending, so changes made before the ack keep the profile dirty.
        /// </summary>
        public void UpdateAsync(object userToken, EventHandler<UpdateCompletedEventArgs> callback)
        {
            lock (m_SyncLock)
            {
                if (m_Disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (TransactState != TransactionState.None)
                {
                    throw new BusyException(TransactState.ToString() + " operation in progress.");
                }

                if (!m_AcctNumber.IsAccountNumberValid())
                {
                    throw new NotLoggedInException();
                }

                m_UpdateCompletedCallBack = callback;
                this.TransactState = TransactionState.Updating;
                m_UserToken = userToken;
                string message = BuildUpdateCommand(true, State != AlertState.Inactive);
                AlertControlMessage alert_message = new AlertControlMessage(
                    m_AcctNumber,
                    message
                    );
                m_MessageContext.SendMessage(alert_message);

                m_LastTimePropertiesUpdated = m_LastTimePropertiesModified;
            }
        }

        #endregion

        #region Suspend Transaction

        public void SuspendAsync(object userToken)
        {
            SuspendAsync(userToken, null);
        }

        /// <summary>
        /// Streaming alerts cannot be suspended. Suspending is set before the CopyOnServer test, so
        /// a local suspend raises TransactStateChanged to Suspending and back to None. It also
        /// assigns m_State directly, without StateChanged, before completing.
        /// </summary>
        public void SuspendAsync(object userToken, EventHandler<SuspendCompletedEventArgs> callback)
        {
            lock (m_SyncLock)
            {
                if (m_Disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                if (ReadOnly)
                {
                    throw new PropertyReadOnlyException(ToString());
                }

                if (TransactState != TransactionState.None)
                {
                    throw new BusyException(TransactState.ToString() + " operation in progress.");
                }

                if (m_State == AlertState.Streaming)
                {
                    throw new InvalidOperationException("Cannot delete while streaming.");
                }

                if (!m_AcctNumber.IsAccountNumberValid())
                {
                    throw new NotLoggedInException();
                }

                m_SuspendCompletedCallBack = callback;
                TransactState = TransactionState.Suspending;
                m_UserToken = userToken;
                if (!CopyOnServer)
                {
                    m_State = AlertState.Inactive;
                    m_SuspendCompletedCallBack = callback;
                    TransactState = TransactionState.None;
                    OnSuspendCompleted(new SuspendCompletedEventArgs(
                        null, UID, m_UserToken
                        ));
                    return;
                }

                string message = BuildSuspendCommand();
                AlertControlMessage alert_message = new AlertControlMessage(
                    m_AcctNumber,
                    message
                    );
                m_MessageContext.SendMessage(alert_message);
            }
        }

        #endregion

        #region Start/Stop Streaming Transaction

        /// <summary>
        /// An alert missing from the server or with unsaved changes is first sent with UpdateAsync.
        /// Its callback, run later under the lock, sets Streaming and sends the start command on
        /// success, or reports the error through AlertReady. Any ReadOnly or busy check in
        /// UpdateAsync then applies. Otherwise streaming starts at once. Re-entering m_SyncLock
        /// from UpdateAsync is allowed because Monitor locks are reentrant.
        /// </summary>
        public void StartStreamingAsync(object userToken)
        {
            lock (m_SyncLock)
            {
                if (m_Disposed)
                {
                    throw new ObjectDisposedException(ToString());
                }

                if (TransactionState.None != TransactState)
                {
                    throw new BusyException(TransactState.ToString() + " operation in progress.");
                }

                if (!m_AcctNumber.IsAccountNumberValid())
                {
                    throw new NotLoggedInException();
                }

                this.m_AlertUserToken = userToken;


                if (!CopyOnServer || PropertyDirty)
                {
                    m_bStartStreamingInitState = true;
                    EventHandler<UpdateCompletedEventArgs> cb_updateAsyncer = delegate(object sender, UpdateCompletedEventArgs e)
                    {
                        lock (m_SyncLock)
                        {
                            // Cleared by StopStreaming while the update was in flight, which
                            // cancels the pending start.
                            if (m_bStartStreamingInitState == false)
                                return;

                            if (e.Error == null)
                            {
                                this.State = AlertState.Streaming;
                                string message = BuildStartStreamingCommand();
                                AlertControlMessage alert_message = new AlertControlMessage(
                                    m_AcctNumber,
                                    message
                                    );

                                m_MessageContext.SendMessage(alert_message);
                            }
                            else
                            {
                                OnAlertReady(new AlertEventArgs(
                                    new List<IHeadline>(), e.Error, UID, m_AlertUserToken
                                    ));
                            }
                        }
                    };

                    UpdateAsync(null, cb_updateAsyncer);
                    return;
                }

                this.State = AlertState.Streaming;
                string start_command = BuildStartStreamingCommand();
                AlertControlMessage start_message = new AlertControlMessage(
                    m_AcctNumber,
                    start_command
                    );

                m_MessageContext.SendMessage(start_message);
            }
        }

        /// <summary>
        /// Not streaming yet only cancels any pending start from StartStreamingAsync. Otherwise
        /// State goes back to Active and "!id 0 0" is sent. Unlike the other commands, the account
        /// is not checked first.
        /// </summary>
        public void StopStreaming()
        {
            lock (m_SyncLock)
            {
                if (m_Disposed)
                {
                    throw new ObjectDisposedException("Alert:" + UID);
                }

                if (m_State != AlertState.Streaming)
                {
                    this.m_bStartStreamingInitState = false;
                    return;
                }

                this.State = AlertState.Active;
                string message = BuildStopStreamingCommand();
                AlertControlMessage alert_message = new AlertControlMessage(
                    m_AcctNumber,
                    message
                    );

                m_MessageContext.SendMessage(alert_message);
            }
        }

        #endregion

        #endregion

        #region Object overrides

        /// <summary>
        /// Used as the message of the read-only, disposed and similar exceptions thrown above.
        /// </summary>
        public override string ToString()
        {
            return "Alert:" + UID;
        }

        #endregion
    }
}
