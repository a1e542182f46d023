using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.News.API.SlvrdInterfaceModule
{
    /// <summary>
    /// Owns every Streaming object it creates and the single Streamer that feeds them. The Streamer
    /// exists only between Start and Stop, while the Streaming objects can outlive a non-final
    /// Stop.
    /// </summary>
    internal class StreamingManager : IStreamingModeLocked, IStreamingManager
    {
        #region Internal Fields

        /// <summary>
        /// The struct/class storing the session information.
        /// </summary>
        private ISessionInfo m_SessionInfo;

        /// <summary>
        /// The tasks manager used to create Streaming object for processing get request.
        /// </summary>
        private TasksManager m_TaskMgr;

        /// <summary>
        /// The log facility.
        /// </summary>
        private EventLogger m_Logger;

        /// <summary>
        /// The entitlement information specifying the maximum Streaming profiles can be created.
        /// </summary>
        private uint m_MaxProfilesAllowed;

        /// <summary>
        /// The object that processes streaming headline polling and creation of Headline datum object if a new
        /// headline arrives.
        /// </summary>
        private Streamer m_Streamer;

        /// <summary>
        /// The polling interval for checking new streaming headlines.
        /// </summary>
        private TimeSpan m_PollingInterval;

        /// <summary>
        /// The drain down interval of Streamer after polling record.
        /// The drain down is for Headline re-polling interval to catch late arrival records.
        /// </summary>
        private TimeSpan m_DrainInterval;

        /// <summary>
        /// The wire list entitled to user.
        /// </summary>
        private List<IWireInfo> m_EntitledWires;

        /// <summary>
        /// The collection storing the streaming object created (at most m_MaxProfilesAllowed).
        /// </summary>
        private List<Streaming> m_StreamingObjects;

        /// <summary>
        /// The synchronization object used to synchronize timer's object member access and creation/deletion in the
        /// client thread.
        /// </summary>
        private InternalSyncObject m_InternalSyncObject;

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor for this class.
        /// </summary>
        /// <param name="taskmgr">
        /// The tasks manager used to create Streaming object for processing get request.
        /// </param>
        /// <param name="logger">
        /// The log facility.
        /// </param>
        /// <param name="maxProfilesAllowed">
        /// The system entitlement of maximum profiles allowed.
        /// </param>
        /// <param name="pollingInterval">
        /// The interval at which headline is polled.
        /// </param>
        /// <param name="drainInterval">
        /// The interval that headline checking continues.
        /// </param>
        /// <param name="entitledWires">
        /// The wire list entitled by the user.
        /// </param>
        public StreamingManager(
                            TasksManager taskmgr,
                            EventLogger logger,
                            uint maxProfilesAllowed,
                            TimeSpan pollingInterval,
                            TimeSpan drainInterval,
                            List<IWireInfo> entitledWires)
        {
            m_TaskMgr = taskmgr;
            m_Logger = logger;
            m_MaxProfilesAllowed = maxProfilesAllowed;
            m_PollingInterval = pollingInterval;
            m_DrainInterval = drainInterval;
            m_EntitledWires = entitledWires;
            // The list starts with room for the entitled number of profiles. The cast to int would
            // turn a value above int.MaxValue negative, and the constructor would then throw.
            m_StreamingObjects = new List<Streaming>((int)m_MaxProfilesAllowed);

            m_Logger.LogVerbose("Object is created.");
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Starts the streaming manager.
        /// </summary>
        /// <param name="sessionInfo">
        /// The session information.
        /// </param>
        /// <param name="internalSyncObject">
        /// The object used to synchronize access timer object member and Streaming object creation/deletion.
        /// </param>
        internal void Start(
                        ISessionInfo sessionInfo,
                        InternalSyncObject internalSyncObject)
        {
            m_Logger.LogVerbose("Starting.");

            m_SessionInfo = sessionInfo;
            m_InternalSyncObject = internalSyncObject;
            // A fresh Streamer is built on every Start, so it always picks up the current session
            // and its heartbeat interval. Stop drops the old one rather than reusing it.
            m_Streamer = new Streamer(
                                m_SessionInfo,
                                m_Logger,
                                m_PollingInterval,
                                m_DrainInterval,
                                m_SessionInfo.StreamingHeartBeatExpectedInterval,
                                m_EntitledWires);
            // These subscriptions are removed again in Stop with delegates of the same target and
            // method, which delegate equality treats as equal. If the two sets of handlers stop
            // matching, the old Streamer keeps this manager alive.
            m_Streamer.ConnectionError += new System.EventHandler<ConnectErrorEventArgs>(OnStreamerConnectionError);
            m_Streamer.StreamingModeLocked += new EventHandler<StreamingModeLockedEventArgs>(OnStreamerStreamingModeLocked);
            m_Streamer.HeadlinesAvailable += new EventHandler<HeadlineAvailableEventArgs>(OnStreamerHeadlinesAvailable);
            // The Streamer is started before the Streaming objects are restarted. Headlines can
            // therefore arrive for a UID whose object has not yet been given the new session.
            m_Streamer.Start();

            // After a non-final Stop the Streaming objects kept in the list are restarted here
            // with the new session.
            foreach (Streaming streaming in m_StreamingObjects)
            {
                streaming.Start(m_SessionInfo);
            }

            m_Logger.LogVerbose("Started.");
        }

        /// <summary>
        /// Stop the streaming manager and all Streaming object.
        /// </summary>
        /// <param name="final">
        /// The false if the Streaming objects are retained, else cleared.
        /// </param>
        internal void Stop(bool final)
        {
            m_Logger.LogVerbose("Stopping.");

            // Stop can run before Start or twice in a row, so the Streamer may already be null.
            if (m_Streamer != null)
            {
                m_Streamer.Stop();
                m_Streamer.ConnectionError -= new EventHandler<ConnectErrorEventArgs>(OnStreamerConnectionError);
                m_Streamer.StreamingModeLocked -= new EventHandler<StreamingModeLockedEventArgs>(OnStreamerStreamingModeLocked);
                m_Streamer.HeadlinesAvailable -= new EventHandler<HeadlineAvailableEventArgs>(OnStreamerHeadlinesAvailable);
                m_Streamer = null;
            }

            //
            // Stop all Streaming object associated
            if (final)
            {
                // A final stop also removes this manager's handlers, so the cleared objects no
                // longer raise events back into it.
                foreach (Streaming streaming in m_StreamingObjects)
                {
                    streaming.Stop();
                    streaming.PropertyChanged -= new EventHandler(OnStreamingPropertyChanged);
                    streaming.DeleteCompleted -= new EventHandler<DeleteCompletedEventArgs>(OnStreamingDeleted);
                }

                m_StreamingObjects.Clear();
            }
            else
            {
                // A non-final stop keeps the objects and their handlers so a later Start can
                // resume them.
                foreach (Streaming streaming in m_StreamingObjects)
                {
                    streaming.Stop();
                }
            }

            m_Logger.LogVerbose("Stopped.");
        }

        #endregion

        #region Streamer Event Handling

        /// <summary>
        /// The handling method for streaming headline available event.
        /// </summary>
        /// <param name="sender">
        /// The sender of this event.
        /// </param>
        /// <param name="e">
        /// The event arguments containing new headlines in map looks up by Streaming object UID.
        /// </param>
        private void OnStreamerHeadlinesAvailable(
                object sender,
                HeadlineAvailableEventArgs e)
        {
            m_Logger.LogVerbose("New streaming headlines:" + e.Headlines.Count.ToString());
            foreach(KeyValuePair<string,List<IHeadline>> item in e.Headlines)
            {
    
                string uid = item.Key;
                // The UID lookup ignores case, matching IsUIDInUse. Headlines for a UID with no
                // live object, for example one just deleted, are dropped without a log entry.
                Streaming queue = StreamingObjectInternal(uid);
                if (null != queue)
                {
                    queue.OnStreamingReady(item.Value);
                    string msg = string.Format("Dispatched {0} headlines to stream object: {1}",
                                                item.Value.Count.ToString(), uid);
                    m_Logger.LogVerbose(msg);
                }
            }
        }

        /// <summary>
        /// The Streamer event on stream deemed locked.  This event triggers stop of streaming manager.
        /// </summary>
        /// <param name="sender">
        /// The sender of this event.
        /// </param>
        /// <param name="e">
        /// The event argument includes the reason of stream locked.
        /// </param>
        private void OnStreamerStreamingModeLocked(
                                object sender,
                                StreamingModeLockedEventArgs e)
        {
            // The lock event is passed on unchanged. With no subscriber it is only logged as a
            // warning and nothing else reacts to it.
            if (StreamingModeLocked != null)
            {
                //
                // Fire event handler as is.
                m_Logger.LogVerbose("Fire event handler.");
                StreamingModeLocked(this, e);
            }
            else
            {
                m_Logger.LogWarning("No event handler");
            }
        }

        /// <summary>
        /// The event handler for streaming mode locked event from streamer.
        /// </summary>
        public event System.EventHandler<StreamingModeLockedEventArgs> StreamingModeLocked;

        /// <summary>
        /// The event handler for invalid session or lost connection from streamer.
        /// </summary>
        /// <param name="sender">
        /// The sender of this event.
        /// </param>
        /// <param name="e">
        /// The event argument includes the reason of the streamer connection error event.
        /// </param>
        private void OnStreamerConnectionError(
                                                    object sender,
                                                    ConnectErrorEventArgs e)
        {
            if (ConnectionError != null)
            {
                //
                // Fire event handler with the internal sync object.
                m_Logger.LogVerbose("Fire event handler.");
                // Subscribers receive the sync object along with the error so they can serialise
                // their reaction with creation and deletion.
                ConnectionError(this, new ConnectErrorExtEventArgs(e, m_InternalSyncObject));
            }
            else
            {
                m_Logger.LogWarning("No event handler");
            }
        }

        /// <summary>
        /// The internal event handler for invalid session or lost connection.
        /// </summary>
        internal event System.EventHandler<ConnectErrorExtEventArgs> ConnectionError;

        #endregion

        #region Streaming Profile Management Methods

        /// <summary>
        /// Create Streaming object with automatically assigned uid.
        /// </summary>
        /// <returns>
        /// The Streaming object created.
        /// </returns>
        /// <remarks>
        /// The uid is internally generated to ensure the unique identity.
        ///</remarks>
        public IStreaming CreateStreamingObject()
        {
            // A new GUID string makes a clash with existing UIDs practically impossible, but the
            // overload below still checks for one.
            Guid uid = Guid.NewGuid();
            return CreateStreamingObject(uid.ToString());
        }

        /// <summary>
        /// Create Streaming object with the given UID.
        /// </summary>
        /// <param name="uid">
        /// The UID associated with the Streaming object.
        /// </param>
        /// <returns>
        /// The Streaming object created.
        /// </returns>
        /// <remarks>
        /// The given UID must be unique.
        ///</remarks>
        public IStreaming CreateStreamingObject(string uid)
        {
            //
            // Make sure the user has not reach the maximum profile allowed.
            if (IsSlotAvailable == false)
            {
                m_Logger.LogError("No more streaming object slot available.");
                return null;
            }

            //
            // Check the uid is not in use.
            if (IsUIDInUse(uid) == true)
            {
                m_Logger.LogError("Requesting streaming uid [" + uid + "] is already in use.");
                return null;
            }

            Streaming streaming = new Streaming(m_TaskMgr, m_Logger);
            streaming.UID = uid; 
            streaming.PropertyChanged += new EventHandler(OnStreamingPropertyChanged);
            streaming.DeleteCompleted += new EventHandler<DeleteCompletedEventArgs>(OnStreamingDeleted);
            // The object is added to the list before Start and before the Created event, so
            // subscribers and headline dispatch can already find it.
            m_StreamingObjects.Add(streaming);

            // If the manager has not been started yet, m_SessionInfo is still null here.
            streaming.Start(m_SessionInfo);

            OnStreamingObjectChanged(streaming, StreamingObjectChangedType.Created);

            m_Logger.LogVerbose("Streaming object created.");

            return streaming;
        }

        /// <summary>
        /// The handling method for event DeleteCompleted raised by the Streaming object.
        /// </summary>
        /// <param name="sender">
        /// The Streaming object that raised this event.
        /// </param>
        /// <param name="e">
        /// The event argument includes 
        /// 1. if the delete was successfully/failed for the Streaming object to be removed.
        /// 2. the UID of the streaming object to be deleted.
        /// </param>
        private void OnStreamingDeleted(
                                    object sender,
                                    DeleteCompletedEventArgs e)
        {
            // The object is removed only when the delete succeeded. On failure it stays in the
            // list and keeps its slot.
            if (e.Error == false)
            {
                // The cast assumes the sender is a Streaming, which holds because this handler is
                // attached only in CreateStreamingObject.
                Streaming streaming = (Streaming)sender;
                streaming.PropertyChanged -= new EventHandler(OnStreamingPropertyChanged);
                streaming.DeleteCompleted -= new EventHandler<DeleteCompletedEventArgs>(OnStreamingDeleted);
                m_StreamingObjects.Remove(streaming);
                OnStreamingObjectChanged(streaming, StreamingObjectChangedType.Deleted);
                m_Logger.LogVerbose("Streaming object [" + e.UID + "] deleted.");
            }
            else
            {
                m_Logger.LogError("Delete streaming object [" + e.UID + "] requested, but failed:" + e.ErrMessage);
            }
        }

        /// <summary>
        /// The handling method for event PropertyChanged fired by the Streaming object.  
        /// </summary>
        /// <param name="sender">
        /// The Streaming object that raised this event.
        /// </param>
        /// <param name="e">
        /// The event arguments indicating the object's property has changed.
        /// </param>
        private void OnStreamingPropertyChanged(
                                    object sender,
                                    EventArgs e)
        {
            OnStreamingObjectChanged((IStreaming)sender, StreamingObjectChangedType.Property);
        }

        /// <summary>
        /// Retrieve the Streaming object with the given uid.
        /// Use with caution as there is a chance to get wrong information about the objects when used in other thread context.
        /// </summary>
        /// <param name="uid">
        /// The streaming object uid.
        /// </param>
        /// <returns>
        /// The Streaming object with the given uid, null if not found.
        /// </returns>
        /// <remarks>
        /// Please note there is a chance the session is terminated before this method is returned.
        /// </remarks>
        private Streaming StreamingObjectInternal(string uid)
        {
            foreach (Streaming streaming in m_StreamingObjects)
            {
                // The comparison ignores case, so the lookup finds the same object whatever casing
                // the server uses.
                if (streaming.UID.Equals(uid, StringComparison.OrdinalIgnoreCase))
                {
                    return streaming;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieve the Streaming object with the given uid.
        /// </summary>
        /// <param name="uid">
        /// The streaming object uid.
        /// </param>
        /// <returns>
        /// The Streaming object with the given uid, null if not found.
        /// Can be used for other thread context.
        /// </returns>
        /// <remarks>
        /// Please note there is a chance the session is terminated before this method is returned.
        /// </remarks>
        public IStreaming StreamingObject(string uid)
        {
            return StreamingObjectInternal(uid);
        }

        /// <summary>
        /// Check if a UID has been used by any streaming objects already created.
        /// </summary>
        /// <param name="uid">
        /// The UID requested.
        /// </param>
        /// <returns>
        /// True if the UID is in use, false otherwise.
        /// </returns>
        public bool IsUIDInUse(string uid)
        {
            foreach (Streaming streaming in m_StreamingObjects)
            {
                if (streaming.UID.Equals(uid, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if a UID is allow to use, is reserved for future and not in use.
        /// To prevent undesirable action to streaming service, the number shall preceed with
        /// ASCII alphabetical letter.
        /// 
        /// </summary>
        /// <param name="uid">
        /// The UID requested.
        /// </param>
        /// <returns>
        /// True if the UID is allowed to be used, false otherwise.
        /// </returns>
        /// <remarks>
        /// This method is reserved for future.
        /// If two web service are throwing the same ID at the API, the API needs to
        /// allow aliasing by suggesting a prefix or suffix that would be used to separate the streaming feeds coming back from
        /// application A and B.
        /// </remarks>
        public bool IsUIDAllow(string uid)
        {
            // Every UID is accepted, including null and empty strings.
            return true;
        }

        /// <summary>
        /// Check if a slot is available for streaming object creation.
        /// </summary>
        public bool IsSlotAvailable
        {
            get
            {
                // The check is for inequality rather than less-than. It relies on the list never
                // growing past the maximum, which CreateStreamingObject ensures. With a maximum of
                // 0, the first creation makes the count 1, and the property then reports true
                // forever.
                return ((m_MaxProfilesAllowed != m_StreamingObjects.Count));
            }
        }

        /// <summary>
        /// Check if all slot has been cleared.
        /// </summary>
        public bool IsAllSlotCleared
        {
            get
            {
                return (0 == m_StreamingObjects.Count);
            }
        }

        /// <summary>
        /// Retrieve number of streaming profile slot available.
        /// </summary>
        public uint SlotAllowed
        {
            get
            {
                // Unsigned subtraction: if the count ever exceeds the maximum, the result wraps to
                // a very large number instead of going negative. For example, with a maximum of 2
                // and a count of 3, it wraps to uint.MaxValue.
                return (m_MaxProfilesAllowed - SlotInUse);
            }
        }

        /// <summary>
        /// Retrieve the number of slot used
        /// </summary>
        public uint SlotInUse
        {
            get
            {
                return (uint)m_StreamingObjects.Count;
            }
        }

        /// <summary>
        /// Retrieve the list of Streaming objects managed.
        /// Can be used for other thread context.
        /// </summary>
        public List<IStreaming> StreamingObjects
        {
            get
            {
                // A new list is returned each time, so callers can enumerate it while objects are
                // added or removed. The Streaming objects themselves are shared, not copied.
                return new List<IStreaming>(m_StreamingObjects.OfType<IStreaming>());
            }
        }

        #endregion

        #region StreamingObjectChanged Event

        /// <summary>
        /// Raised when a streaming object has a property changed or created/deleted.
        /// </summary>
        /// <param name="streamingChanged">
        /// The Streaming object that was updated.
        /// </param>
        /// <param name="type">
        /// The StreamingObjectChangetype indicating if a property of a streaming object has changed,
        /// or created, or deleted.
        /// </param>
        private void OnStreamingObjectChanged(IStreaming streamingChanged, StreamingObjectChangedType type)
        {
            // The event is raised on the thread that caused the change, which may be the
            // Streamer's thread.
            if (StreamingObjectChanged != null)
            {
                StreamingObjectChangedEventArgs arg = new StreamingObjectChangedEventArgs(streamingChanged, type);
                StreamingObjectChanged(this, arg);
            }
        }

        /// <summary>
        /// Raised when a streaming object has a property changed or created/deleted.
        /// </summary>
        public event EventHandler<StreamingObjectChangedEventArgs> StreamingObjectChanged;

        #endregion

        #region URL Building Methods

        /// <summary>
        /// Build the DeleteAllProfiles URL for web service request.
        /// </summary>
        /// <param name="postData">
        /// The string buffer building the POST content.
        /// </param>
        /// <returns>
        /// The url for the search web service.
        /// </returns>
        /// <remarks>
        /// DeleteAllProfiles Web Service only returns the response XML encoding in UTF-8
        /// </remarks>
        private string DeleteAllProfilesURL(StringBuilder postData)
        {
            //
            // Construct request data.
            //
            // Clear the last request data.
            postData.Length = 0;

            //
            // sid
            postData.Append("sid=" + m_SessionInfo.SessionID);

            //
            // tick
            postData.Append("&tick=" + DateTime.Now.Ticks.ToString());

            //
            // Construct server URL
            StringBuilder sb = new StringBuilder();

            sb.Append(m_SessionInfo.RequestProtocol + "://");
            sb.Append(m_SessionInfo.ServerHostName);
            if (!string.IsNullOrEmpty(m_SessionInfo.ServerPort))
            {
                sb.Append(":" + m_SessionInfo.ServerPort);
            }
            sb.Append("/slvrd/profilesdelete");
            return sb.ToString();
        }

        #endregion
    }
}
