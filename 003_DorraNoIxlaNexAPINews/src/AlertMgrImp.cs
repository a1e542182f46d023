/*
 * Keeps the session's list of alert objects and the heartbeat that keeps them alive, with all
 * shared state guarded by m_SyncLock. Startup must run first: it stores the account, logger, wires
 * and MessageMgr, opens a heartbeat context and starts a timer that fires at once and then every
 * minute. MessageMgr state changes start or stop that timer. RetrieveAsync sends one retrieval
 * request; its reply builds m_AlertIDMgr and the alert list, and completion is reported on
 * MyThreadPool to the Completed event and to a one-shot callback. Until that reply arrives the
 * capacity properties report nothing allowed, and alerts leave the list when they report their
 * delete completed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace DorraNo.IxlaNex.API.News
{
    internal class AlertMgrImp : IAlertMgr
    {
        #region private fields

        /// <summary>
        /// Period of the heartbeat timer in milliseconds, so 60000 means one tick per minute; the
        /// timers are created with a due time of 0, so the first tick comes without delay.
        /// </summary>
        private const int HeartBeatInterval = 60000;

        /// <summary>
        /// Alerts known to this manager, added from the retrieval reply or by CreateAlertObject; it
        /// is read and changed only under m_SyncLock, and callers only ever receive copies of it.
        /// </summary>
        private List<Alert> m_AlertObjects = new List<Alert>();
        private List<IWireInfo> m_EntitledWires;
        private IEventLogger m_Logger;
        private MessageMgr m_MsgMgr;
        private IAccountNumber m_AcctNumber;
        /// <summary>
        /// Null until the first successful retrieval reply, which is why the count properties fall
        /// back to 0, true or false.
        /// </summary>
        private AlertIDMgr m_AlertIDMgr;
        /// <summary>
        /// Null whenever heartbeats are stopped; OnHeartBeatTimer checks it, so a tick already
        /// queued when the timer was disposed sends nothing.
        /// </summary>
        private Timer m_HeartBeatTimer;
        private IMessageContext m_HeartBeatTask;
        /// <summary>
        /// Non-null only while a retrieval request is outstanding; RetrieveAsync treats that as
        /// busy.
        /// </summary>
        private IMessageContext m_RetrieveTask;
        /// <summary>
        /// Set once a reply without error has been processed; later RetrieveAsync calls answer from
        /// the list instead of the network.
        /// </summary>
        private bool m_Retrieved;
        private object m_UserToken;
        /// <summary>
        /// Per-request callback, cleared by OnRetrieveCompleted so that it fires at most once.
        /// </summary>
        private EventHandler<AlertMgrRetrievalCompletedEventArgs> m_CompletedCallBack;
        private object m_SyncLock = new Object();
        #endregion

        #region public methods

        /// <summary>
        /// Both flags start false, and nothing in this class reads them.
        /// </summary>
        public AlertMgrImp()
        {
            BackFillOnResubmit = false;
            AutoResubmitOnReconnect = false;
        }

        #endregion

        #region public methods

        /// <summary>
        /// start the alert object manager
        /// </summary>
        internal void Startup(IAccountNumber acctNumber, IEventLogger logger,
                                List<IWireInfo> entitledWires, MessageMgr msgmgr)
        {
            // Startup must run before any member that sends messages or checks m_AcctNumber, since
            // those fields are unset until here.
            m_AcctNumber = acctNumber;
            m_Logger = logger;
            m_EntitledWires = entitledWires;
            m_MsgMgr = msgmgr;

            // A dedicated context carries every global heartbeat; its replies go to
            // OnHearBeatResponse, which ignores them.
            m_HeartBeatTask = m_MsgMgr.CreateMessageContext();
            m_HeartBeatTask.NewMessage += OnHearBeatResponse;

            m_MsgMgr.StateChanged += new EventHandler<StateChangedEventArgs>(OnMsgMgrStateChanged);
            // A due time of 0 runs the first heartbeat check immediately, then one every
            // HeartBeatInterval.
            m_HeartBeatTimer = new Timer(OnHeartBeatTimer, null, 0, HeartBeatInterval);
        }

        /// <summary>
        /// shutdown the service
        /// </summary>
        internal void Shutdown()
        {
            // Shutdown does its work on MyThreadPool and blocks the caller on this event until
            // that work ends.
            var done = new ManualResetEvent(false);
            MyThreadPool.Execute((state) =>
            {
                // The finally sets the event even if a step throws, so the WaitOne below cannot
                // wait forever on a failed cleanup.
                try
                {
                //query all drain out
                lock (m_SyncLock)
                {
                    // The timer is disposed and nulled first, under the lock, so no heartbeat goes
                    // out while the drains are being stopped.
                    if (m_HeartBeatTimer != null)
                    {
                        m_HeartBeatTimer.Dispose();
                        m_HeartBeatTimer = null;
                    }

                    // The stop-all-drains message is sent only when at least one alert is
                    // Streaming and the account is valid.
                    if (AnyStreaming() && m_AcctNumber.IsAccountNumberValid())
                    {
                        StopAllDrainsMessage msg = new StopAllDrainsMessage(m_AcctNumber);
                        var context = m_MsgMgr.CreateMessageContext();
                        if (context != null)
                        {
                            context.SendMessage(msg);

                            //wait 10ms, if there is aytnhing wrong during the write, the socket would be disposed.
                            //hence the no message would be sent to server
                            Thread.Sleep(10);
                        }
                        //end of query all drain out
                    }



                    // The heartbeat context is detached, closed and nulled, so a second pass
                    // through this block skips it.
                    if (m_HeartBeatTask != null)
                    {
                        m_HeartBeatTask.NewMessage -= OnHearBeatResponse;
                        m_HeartBeatTask.Close();
                        m_HeartBeatTask = null;
                    }

                    // Unsubscribing stops a later state change from creating a new timer after
                    // shutdown.
                    m_MsgMgr.StateChanged -= OnMsgMgrStateChanged;
                }
                }
                finally
                {
                    done.Set();
                }
            });

            // Returns only after the pool work item has set done.
            done.WaitOne();
        }


        private void OnMsgMgrStateChanged(object sender, StateChangedEventArgs e)
        {
            // The timer change runs on MyThreadPool under m_SyncLock, after this handler has
            // already returned.
            MyThreadPool.Execute((state) =>
            {
                lock (m_SyncLock)
                {
                    // Started creates a timer that fires at once; any other state disposes the
                    // timer and nulls the field, so a pending OnHeartBeatTimer returns early.
                    if (e.Started)
                    {
                        m_HeartBeatTimer = new Timer(OnHeartBeatTimer, null, 0, HeartBeatInterval);
                    }
                    else
                    {
                        if (m_HeartBeatTimer != null)
                        {
                            m_HeartBeatTimer.Dispose();
                            m_HeartBeatTimer = null;
                        }
                    }
                }
            });

        }
        /// <summary>
        /// heartbeat response is not meant to be handled
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DorraNo.IxlaNex.API.News.Message"/> instance containing the event data.</param>
        private void OnHearBeatResponse(Object sender, Message e)
        {

        }


        /// <summary>
        /// send out heart beat 
        /// </summary>
        /// <param name="state"></param>
        private void OnHeartBeatTimer(Object state)
        {
            // The lock makes the null check and the send one step against Shutdown and state
            // changes.
            lock (m_SyncLock)
            {
                if (m_HeartBeatTimer == null)
                {
                    return;
                }
                ProcessHeartBeatRequest();
            }
        }

        /// <summary>
        /// send out the heart beat request
        /// </summary>
        private void ProcessHeartBeatRequest()
        {
            // Monitor locks are reentrant, so taking m_SyncLock again while OnHeartBeatTimer holds
            // it does not block.
            lock (m_SyncLock)
            {

                // Nothing is sent for an invalid account or for an empty list.
                if (!m_AcctNumber.IsAccountNumberValid())
                {
                    return;
                }

                if (m_AlertObjects.Count == 0)
                {
                    return;
                }

                //
                //check whether any alert is still connecting, then only streaming alerts get a heart beat
                //
                if (AnyActiveNotStreaming())
                {
                    // Reached when any alert is Active: each Streaming alert sends its own
                    // heartbeat and no global one goes out. For alerts in states Streaming and
                    // Active only the first sends one, while two Streaming alerts get a single
                    // global message below.
                    foreach (var it in m_AlertObjects)
                    {
                        if (it.State == AlertState.Streaming)
                        {
                            it.SendHeartBeatMessage();
                        }
                    }

                    return;
                }


                //send the global heartbeat
                GlobalHeartbeatMessage msg = new GlobalHeartbeatMessage(m_AcctNumber, false);
                // Sent on the heartbeat context opened in Startup.
                m_HeartBeatTask.SendMessage(msg);
            }
        }


        /// <summary>
        /// Determalens whether there is active alert youbject that not streaming.
        /// </summary>
        /// <remarks>
        /// A special case when not all alerts are streaming, we check for each active alert object.
        /// otherwise there no reason to check except during the last heartbeat there are at least one alert not streaming.
        /// </remarks>
        /// <returns></returns>
        private bool AnyActiveNotStreaming()
        {
            // Returns true as soon as one alert is in state Active; no other state counts, and an
            // empty list gives false.
            foreach (var it in m_AlertObjects)
            {
                if (AlertState.Active == it.State)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Determalens whether there is streaming alert youbject.
        /// </summary>
        /// <returns></returns>
        private bool AnyStreaming()
        {
            // True as soon as one alert is Streaming; Shutdown uses it to decide whether drains
            // need stopping.
            foreach (var it in m_AlertObjects)
            {
                if (AlertState.Streaming == it.State)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Allalens whether All alert object are streaming. 
        /// </summary>
        /// <returns></returns>
        private bool AllAlertStreaming()
        {
            // Stops at the first alert that is not Streaming; an empty list gives true.
            foreach (var it in m_AlertObjects)
            {
                if (AlertState.Streaming != it.State)
                {
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Determalens whether the uid is currently in use.
        /// </summary>
        /// <param name="uid">The UID to be validated.</param>
        /// <returns>True if the uid is alrteady in use.</returns>
        public bool UIDInUse(string uid)
        {
            // Linear scan under the lock; it also answers the alerts' UidValidating requests.
            lock (m_SyncLock)
            {
                foreach (var it in m_AlertObjects)
                {
                    if (it.UID.Equals(uid))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Generate a new UID for alert.
        /// </summary>
        /// <returns>A uid.</returns>
        public string NewAlertObjectUID()
        {
            // A new GUID in its standard hyphenated form; CreateAlertObject still checks the
            // result against the list.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Get all the AlertObject that are in use.
        /// </summary>
        /// <returns>All the AlertObject.</returns>
        public List<IAlert> GetAlertObjects()
        {
            lock (m_SyncLock)
            {
                // ConvertAll builds a new list, so callers can iterate it while alerts are added
                // or removed.
                return m_AlertObjects.ConvertAll(delegate(Alert a) { return (IAlert)a; });
            }
        }

        /// <summary>
        /// query the given uid alert object information
        /// </summary>
        /// <returns>Null if an alert object for the specifed UID does not exist yet.</returns>
        public IAlert GetAlertObjectByUID(string uid)
        {
            lock (m_SyncLock)
            {
                // The first alert whose UID matches is returned; null means none matched.
                foreach (var it in m_AlertObjects)
                {
                    if (it.UID.Equals(uid))
                    {
                        return it;
                    }
                }

                return null;
            }
        }


        /// <summary>
        /// Create an alert object with the specified UID
        /// </summary>
        /// <exception> UIDAlreadyInUseException will be thrown if there already a alert object with the specified UID.</exception>
        /// <exception> OutOfAlertException will be thrown if there no more alert object avaliable.</exception>
        /// <param name="uid">the UID for new alert object.</param>
        /// <returns>The IAlert interface for the new object created.</returns>
        public IAlert CreateAlertObject(String uid)
        {
            // The duplicate check comes before the capacity check, so a used UID throws
            // UIDAlreadyInUseException even when no alerts are left.
            lock (m_SyncLock)
            {
                //
                // Throw exception if there are already alert object with the same uid exist.
                //
                if (GetAlertObjectByUID(uid) != null)
                {
                    throw new UIDAlreadyInUseException(uid);
                }


                //
                // Throw exception if there are no more object avaliable
                //
                if (AnyAvailable == false)
                {
                    // AnyAvailable stays false until a retrieval reply has created m_AlertIDMgr,
                    // so creating an alert before RetrieveAsync completes throws here.
                    throw new OutOfAlertException("There are not any more alert objects allowed.");
                }


                //
                // create and populate
                //
                Alert alert = new Alert(m_AlertIDMgr, m_AcctNumber, m_Logger, m_EntitledWires, m_MsgMgr, AlertIDMgr.InvalidProfileID);
                // With these handlers a completed delete removes the alert from the list, and its
                // UID checks are answered against the other alerts.
                alert.HighestPriorityDeleteCompleted += new EventHandler<DeleteCompletedEventArgs>(OnAlertDeleteCompleted);
                alert.UidValidating += OnAlertUidValidating;
                // The handlers are attached before the UID is assigned, so any UidValidating this
                // assignment raises is answered by UIDInUse while the new alert is not yet in the
                // list.
                alert.UID = uid;

                // The alert is visible to lookups and heartbeats only from here on.
                m_AlertObjects.Add(alert);

                return alert;
            }
        }


        /// <summary>
        /// Create an alert object with a auto generated UID
        /// </summary>
        /// <exception> UIDAlreadyInUseException will be thrown if there already a alert object with the specified UID.</exception>
        /// <returns>The IAlert interface for the new object created.</returns>
        public IAlert CreateAlertObject()
        {
            // Same path with a GUID-based UID, so UIDAlreadyInUseException would need a GUID
            // collision.
            return CreateAlertObject(NewAlertObjectUID());
        }


        /// <summary>
        /// Query the number of alert object configured for this session.
        /// </summary>
        /// <returns>The number of maximum alert available.</returns>
        public int TotalAllowed
        {
            get
            {
                lock (m_SyncLock)
                {
                    // Zero until a retrieval reply has created m_AlertIDMgr; TotalAvailable and
                    // TotalInUse use the same fallback.
                    if (m_AlertIDMgr == null)
                    {
                        return 0;
                    }

                    return m_AlertIDMgr.TotalAllowed;
                }
            }
        }

        /// <summary>
        /// Query the total number of alert object that are still available.
        /// </summary>
        /// <returns>How many alert object could still be created.</returns>
        public int TotalAvailable
        {
            get
            {

                lock (m_SyncLock)
                {
                    if (m_AlertIDMgr == null)
                    {
                        return 0;
                    }

                    return m_AlertIDMgr.StillAvailableCount;
                }
            }
        }

        /// <summary>
        /// Query the total number of alert object that are in use.
        /// </summary>
        /// <returns>How many alert object are currently in use.</returns>
        public int TotalInUse
        {
            get
            {
                lock (m_SyncLock)
                {
                    if (m_AlertIDMgr == null)
                    {
                        return 0;
                    }

                    return m_AlertIDMgr.InUseCount;
                }
            }
        }


        /// <summary>
        /// It is a good time to get cancellation data if all alert object are removed.
        /// </summary>
        /// <returns></returns>
        public bool AllAllowedAvailable
        {
            get
            {
                lock (m_SyncLock)
                {
                    if (m_AlertIDMgr == null)
                    {
                        // With no AlertIDMgr yet nothing is in use, so this reports true.
                        return true;
                    }

                    return (0 == m_AlertIDMgr.InUseCount);
                }
            }
        }


        /// <summary>
        /// At least one more alert object could be created.
        /// </summary>
        /// <returns>True is more alert object could be created.</returns>
        public bool AnyAvailable
        {
            get
            {
                lock (m_SyncLock)
                {
                    if (m_AlertIDMgr == null)
                    {
                        return false;
                    }

                    // True while the AlertIDMgr still has at least one free slot; 0 free gives
                    // false.
                    return !(0 == m_AlertIDMgr.StillAvailableCount);
                }
            }
        }


        /// <summary>
        /// Asynchronously retrieve all the alert objects for this Session Object.
        /// </summary>
        /// <remarks>
        /// This function is valid after the first retrival is done.  NewEdgeSession could have more than one AlertObject.
        /// </remarks>
        /// <param name="userToken">A user token for the RetrieveCompletd event.</param>
        public void RetrieveAsync(object userToken)
        {
            // No per-call callback is given, so only the Completed event is raised.
            RetrieveAsync(userToken, null);
        }

        /// <summary>
        /// Asynchronously retrieve all the alert objects for this Session Object.
        /// </summary>
        /// <remarks>
        /// This function is valid after the first retrival is done.  NewEdgeSession could have more than one AlertObject.
        /// </remarks>
        /// <param name="userToken">A user token for the RetrieveCompletd event.</param>
        public void RetrieveAsync(object userToken, EventHandler<AlertMgrRetrievalCompletedEventArgs> callback)
        {
            // Retrieval goes over the network until one reply succeeds; after that every call is
            // answered from the list.
            lock (m_SyncLock)
            {

                //if we already retrieved alerts
                if (m_Retrieved)
                {
                    // This cached answer passes alerts.Count as the count, while a network reply
                    // passes TotalAllowed; with 2 alerts of 5 allowed, the first completion
                    // carries 5 and later cached ones carry 2.
                    List<IAlert> alerts = m_AlertObjects.ConvertAll(delegate(Alert a) { return (IAlert)a; });


                    m_CompletedCallBack = callback;
                    // Even the cached answer goes through OnRetrieveCompleted, so it arrives on
                    // MyThreadPool rather than inside this call.
                    OnRetrieveCompleted(new AlertMgrRetrievalCompletedEventArgs(null, alerts, alerts.Count, userToken));
                    return;
                }


                //
                // check is it busy now
                // 
                if (m_RetrieveTask != null)
                {
                    // Only one request may be outstanding; m_RetrieveTask is cleared when its
                    // reply arrives.
                    throw new BusyException("Retrieve is in progress.");
                }

                // The account is checked before any field changes, so a call that throws leaves no
                // callback or context behind.
                if (!m_AcctNumber.IsAccountNumberValid())
                {
                    throw new NotLoggedInException();
                }


                m_CompletedCallBack = callback;

                m_RetrieveTask = m_MsgMgr.CreateMessageContext();
                // The handler is attached before SendMessage, so a fast reply is not missed.
                m_RetrieveTask.NewMessage += OnAlertObjectsRestriveal;

                var cmd = new AlertObjectsRetrievalMessage(m_AcctNumber);

                // The command stays on the context's Tag until the reply handler clears it.
                m_RetrieveTask.Tag = cmd;
                m_UserToken = userToken;
                m_RetrieveTask.SendMessage(cmd);
            }
        }
        #endregion

        /// <summary>
        /// callback
        /// </summary>
        /// <param name="e"></param>
        private void OnRetrieveCompleted(AlertMgrRetrievalCompletedEventArgs e)
        {
            // Completed and the callback are copied, and the callback field cleared, while the
            // caller holds m_SyncLock; the callback fires once, and later subscriptions do not
            // affect this completion.
            EventHandler<AlertMgrRetrievalCompletedEventArgs> copy = Completed;
            var callbackCopy = m_CompletedCallBack;
            m_CompletedCallBack = null;

            // Handlers run on MyThreadPool, not on the thread that holds m_SyncLock. An exception
            // from either one is logged through LogError and swallowed, and the event always runs
            // before the callback.
            MyThreadPool.Execute((state) =>
            {
                if (copy != null)
                {
                    try
                    {
                        copy(this, e);
                    }
                    catch (Exception callbackException)
                    {
                        m_Logger.LogError(ModuleLogID.Error, callbackException.Message);
                    }
                }
                if (callbackCopy != null)
                {
                    try
                    {
                        callbackCopy(this, e);
                    }
                    catch (Exception callbackException)
                    {
                        m_Logger.LogError(ModuleLogID.Error, callbackException.Message);
                    }
                }
            });
        }

        public event EventHandler<AlertMgrRetrievalCompletedEventArgs> Completed;

        /// <summary>
        /// Reply handling is moved to MyThreadPool and done under m_SyncLock.
        /// </summary>
        private void OnAlertObjectsRestriveal(Object sender, Message e)
        {
            MyThreadPool.Execute((state) =>
            {

                lock (m_SyncLock)
                {
                    // A message from any context other than the current retrieval is ignored,
                    // which also drops anything arriving after that context was cleared.
                    if (!sender.Equals(m_RetrieveTask))
                    {
                        return;
                    }

                    //
                    // remove the event handle
                    // 
                    m_RetrieveTask.NewMessage -= OnAlertObjectsRestriveal;
                    // The context is torn down before the reply is examined, so even an error
                    // reply ends the busy state and allows another RetrieveAsync.
                    m_RetrieveTask.Close();
                    m_RetrieveTask.Tag = null;
                    m_RetrieveTask = null;


                    //
                    // check for eror
                    //
                    if (e.Error == true)
                    {
                        // On error m_Retrieved stays false, so the next RetrieveAsync goes to the
                        // network again; the caller gets an empty list, a count of 0 and an
                        // exception built from the reply text.
                        ConnectionFailureException exce = new ConnectionFailureException(e.Data);
                        OnRetrieveCompleted(new AlertMgrRetrievalCompletedEventArgs(exce, new List<IAlert>(), 0, m_UserToken));
                        return;
                    }


                    //
                    // process the response
                    //
                    m_Retrieved = true;
                    // Parsing builds m_AlertIDMgr and adds the listed alerts; the completion then
                    // reports TotalAllowed as its count.
                    ProcessAlertObjectsResponse(e.Data);
                    var alerts = m_AlertObjects.ConvertAll<IAlert>(delegate(Alert a) { return a; });

                    OnRetrieveCompleted(new AlertMgrRetrievalCompletedEventArgs(null, alerts, m_AlertIDMgr.TotalAllowed, m_UserToken));
                }
            });
        }

        /// <summary>
        /// The reply has a first line whose text after '=' is the number of alerts allowed,
        /// followed by one line per alert in use.
        /// </summary>
        private void ProcessAlertObjectsResponse(string response)
        {
            StringReader reader = new StringReader(response);

            //first line tell how many alert object are allowed
            var line = reader.ReadLine();
            // Takes the segment after the first '=' and trims it, so a first line ending in "= 5"
            // gives 5; a missing first line, a line without '=' or a non-numeric count throws.
            int AlertAllowed = int.Parse(line.Split(new[] { '=' })[1].Trim());
            // A fresh AlertIDMgr is built from the parsed count and shared with every alert parsed
            // below.
            m_AlertIDMgr = new AlertIDMgr(1, AlertAllowed);

            //rest the line would be alert objects in used, parse them one by one
            line = reader.ReadLine();
            while (line != null)
            {

                // Each remaining line is parsed against the new AlertIDMgr; lines for which
                // Alert.Parse returns null are skipped.
                var alert = Alert.Parse(line, m_AlertIDMgr, m_AcctNumber, m_Logger, m_EntitledWires, m_MsgMgr);
                if (alert != null)
                {
                    // Parsed alerts get the same delete and UID handlers as those made by
                    // CreateAlertObject.
                    alert.HighestPriorityDeleteCompleted += new EventHandler<DeleteCompletedEventArgs>(OnAlertDeleteCompleted);
                    alert.UidValidating += OnAlertUidValidating;
                    m_AlertObjects.Add(alert);
                }

                line = reader.ReadLine();
            }
        }

        /// <summary>
        /// the true delete is happened.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAlertDeleteCompleted(Object sender, DeleteCompletedEventArgs e)
        {
            // Runs when an alert finishes its delete: both handlers are detached and the alert
            // leaves the list, so UID lookups and heartbeats no longer see it.
            lock (m_SyncLock)
            {
                Alert alert = (sender as Alert);
                alert.HighestPriorityDeleteCompleted -= OnAlertDeleteCompleted;
                alert.UidValidating -= OnAlertUidValidating;

                m_AlertObjects.Remove(alert);
            }
        }


        /// <summary>
        /// Alert is asking for a validation..not the query cmd.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAlertUidValidating(Object sender, AlertUidValidatingEventArgs e)
        {
            // UIDInUse takes m_SyncLock itself, so the answer is computed against the list under
            // the lock.
            e.InUse = UIDInUse(e.Uid);
        }

        #region public properties

        /// <summary>
        /// AlertObjectManager put a tag for it's need.
        /// For now, since one AlertObjectManager correlate to one session, it could hold session specific data.
        /// </summary>
        public object Tag { get; set; }


        /// <summary>
        /// When someone want to resubmit a query ,whether we should include backfill
        /// By default is false
        /// </summary>
        public bool BackFillOnResubmit { get; set; }

        /// <summary>
        /// Whether we should resubmit all the alert object when it detects a reconnection.
        /// By default is false
        /// </summary>
        public bool AutoResubmitOnReconnect { get; set; }
        #endregion

    }
}
