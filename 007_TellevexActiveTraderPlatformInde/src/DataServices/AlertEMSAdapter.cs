/*
 * Streams alert messages from a TIBCO EMS queue into an alerts queue and keeps that connection
 * alive. Initialize reads the SSL target host from configuration, builds the AlertsQueue, and
 * sends the user-agreement and account-registration requests. It then requests connection
 * credentials keyed by a per-PC identifier, and a successful credential reply calls Connect.
 * Connect applies SSL settings and queues ConnectionThreadCallback on the thread pool, which
 * creates the connection, session, queue consumer and listeners and then starts delivery. Messages
 * arrive in OnMessage, which acknowledges display-only and too-old alerts and hands the rest to
 * the AlertsQueue; connection failures arrive in OnException, which marks the stream disconnected
 * and arms a one-shot reconnect timer. The streaming state sits behind a static lock that
 * OnMessage also holds, and each change is published to observers through ConnectionStateSubject.
 */
using System;
using System.Threading;
using System.Xml.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using TIBCO.EMS;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;

using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Exported as the shared ITibcoStreamer. It also serves three request types through its
    /// IService implementations: credential lookup by a string id, the user agreement with no
    /// payload, and account registration by a string. Each Execute overload picks its endpoint and
    /// callbacks by the request's generic signature.
    /// </summary>
    [Export(typeof(ITibcoStreamer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AlertEMSAdapter : BaseHttpService, ITibcoStreamer, TIBCO.EMS.IMessageListener, TIBCO.EMS.IExceptionListener,
        IService<string, ResponseWrapper<ConnectionCredential>>, IService<object, ResponseWrapper<Boolean>>, IService<string, ResponseWrapper<Boolean>>
    {
        /// <summary>
        /// Created by the composition container with the configuration and logger that the base
        /// service also receives.
        /// </summary>
        [ImportingConstructor]
        internal AlertEMSAdapter(IConfiguration configuration, ILog logger) : base(configuration, logger)
        {
            _logger = logger;
            _configuration = configuration;
            // Built with infinite due time and period, so the timer stays idle until
            // InitiateReconnect arms it.
            _reconnectTimer = new Timer(new TimerCallback(ReconnectTimerCallback), null, Timeout.Infinite, Timeout.Infinite);
            // The subject starts as Disconnected, so observers see a defined state before any
            // connect attempt.
            ConnectionStateSubject = new ConnectionStateSubject { Source = MessageSubject.ConnectionSource.Alerts, State = Kali.Common.Abstractions.ConnectionState.Disconnected };
        }

        #region Autowired Properties / Fields

        /// <summary>
        /// These imports are Lazy, so each Value is resolved only on first use: preferences in
        /// GetEmsId, the session model in Initialize, and the trace configuration in OnMessage.
        /// </summary>
        [Import]
        public Lazy<IAlertPreferences> AlertPreferences { get; set; }

        [Import]
        public Lazy<SessionModel> SessionModelData { get; set; }

        [Import]
        public Lazy<IConfigLog> ConfigLog { get; set; }

        #endregion

        #region AlertEMSAdapterExtension Implementation
        /// <summary>
        /// Static lock that guards the streaming state and serializes OnMessage; the state setter
        /// runs NotifyConnectionStatusChange while holding it.
        /// </summary>
        private static object _lockObject = new Object();
        /// <summary>
        /// Held only around Connection.Close calls in the reconnect and disconnect paths.
        /// </summary>
        private static object _connectionLock = new Object();      // monitor

        private string _serverUrl;                      // tibco ssl
        private Connection _connection;
        private Session _session;
        private Destination _destination;
        private MessageConsumer _messageConsumer;

        private System.Threading.Timer _reconnectTimer;
        /// <summary>
        /// Read and written only through StreamingConnectionState, so every change passes through
        /// the lock and is published.
        /// </summary>
        private StreamingState _streamingConnectionState;
        private ConnectionCredential _credential;
        /// <summary>
        /// Retry count and delay in milliseconds, both handed to the EMS ConnectionFactory in
        /// ConnectionThreadCallback.
        /// </summary>
        private int _tibcoReconnectAttemptCount = 4;
        private int _tibcoReconnectAttemptDelay = 5000;
        /// <summary>
        /// Due time of the local one-shot reconnect timer: 60000 ms, one minute after a failed
        /// connect or an EMS exception.
        /// </summary>
        private int _localReconnectAttemptDelay = 60000;
        private AlertsQueue _alertQueue;

        private ILog _logger;
        private IConfiguration _configuration;

        private string _sslTargetHostname;
        private string _sslIdentity;
        private string _sslPassword;
        private ArrayList _sslTrusted = new ArrayList();

        private ATPMessage _atpMessage;
        /// <summary>
        /// Startup time taken from the session model; while it is null, OnMessage applies no age
        /// filter.
        /// </summary>
        private DateTime? _startupTimeStamp;
        /// <summary>
        /// Midnight at the start of the startup day. Alerts stamped earlier than this are
        /// acknowledged and discarded.
        /// </summary>
        private DateTime? _alertTooOldTime;

        #region Xml Data Parsing members

        /// <summary>
        /// Element names for the credential reply, rebuilt from the tag constants on each
        /// ProcessConnectionCredentialnAsync call.
        /// </summary>
        XName _subscriptionResponseXName;
        XName _activationStatusXName;
        XName _userIdXName;
        XName _passwordXName;
        XName _serverURLXName;
        XName _connectionDestinationXName;
        XName _pendingMessageXName;
        XName _missingMessageXName;

        #endregion

        #region AlertEMSAdpater data members

        /// <summary>
        /// Layout of the JMS_FENS_ORIGINAL_TMSP property: date and time joined by dashes and dots,
        /// ending in microseconds, parsed with the invariant culture.
        /// </summary>
        const string DateFormat = "yyyy-MM-dd-HH.mm.ss.ffffff";

        const string ActivationStatusTag = "RTM_ACTIVATION_STATUS";
        const string UserIdTag = "RTM_USERID";
        const string PasswordTag = "RTM_PASSWORD";
        const string ServerURLTag = "RTM_SERVER_URL";
        const string ConnectionDestinationTag = "RTM_DESTINATION";
        const string PendingMessageTag = "RTM_PENDING_MSG";
        const string MissingMessageTag = "RTM_MISSING_MSG";

        const string SubscriptionResponseTag = "RTM_ACTIVATE_SUBSCRIPTION_RESPONSE";
        /// <summary>
        /// Agreement and registration replies carry an ERROR_CODE attribute on a RESULT element,
        /// and only the string "0" counts as success.
        /// </summary>
        const string ResultResponseTag = "RESULT";
        const string ErrorCodeTag = "ERROR_CODE";
        const string ResponseSuccessCode = "0";

        #endregion


        /// <summary>
        /// Credential request. The EMS id travels as the GUIDVAL parameter to the EMSLoginEndpoint,
        /// and the parsed reply or the failure reaches the request's completion action through the
        /// two callbacks.
        /// </summary>
        public void Execute(Request<string, ResponseWrapper<ConnectionCredential>> request)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("GUIDVAL", request.RequestParams.ToString());
            Update(_endpoints["EMSLoginEndpoint"], request, parameters,
                new AsyncResponseCallback<string, ResponseWrapper<ConnectionCredential>>(ProcessConnectionCredentialnAsync),
                        new AsyncResponseCallback<string, ResponseWrapper<ConnectionCredential>>(HandleConnectionCredentialExceptionAsync), "");
        }

        /// <summary>
        /// User-agreement request. It sends no parameters, and ProcessUserAgreementAsync judges the
        /// reply.
        /// </summary>
        public void Execute(Request<object, ResponseWrapper<Boolean>> request)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            Update(_endpoints["UserAgreementEndpoint"], request, parameters,
                new AsyncResponseCallback<object, ResponseWrapper<Boolean>>(ProcessUserAgreementAsync),
                        new AsyncResponseCallback<object, ResponseWrapper<Boolean>>(HandleUserAgreementExceptionAsync), "");
        }

        /// <summary>
        /// Account registration. The request payload, a string of account numbers, is sent as the
        /// ACCOUNTS parameter.
        /// </summary>
        public void Execute(Request<string, ResponseWrapper<Boolean>> request)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("ACCOUNTS", request.RequestParams);
            Update(_endpoints["AlertAccountsEndpoint"], request, parameters,
                new AsyncResponseCallback<string, ResponseWrapper<Boolean>>(ProcessAccountRegistrationAsync),
                        new AsyncResponseCallback<string, ResponseWrapper<Boolean>>(HandleAccountRegistrationExceptionAsync), "");
        }

        /// <summary>
        /// Starts the service. The queue is created before any request, so it exists by the time a
        /// credential reply leads through Connect to OnMessage. The credential request goes out
        /// last because its completion triggers Connect. If targetEndpoint is missing, the method
        /// returns before creating the queue or sending any request.
        /// </summary>
        public void Initialize(ObservableCollection<Alert> alertCollection, ReadOnlyObservableCollection<Account> accounts)
        {
            // Only targetEndpoint is read from the AlertEMSAdapter section, and it becomes the SSL
            // target host name used in Connect.
            ConfigurationDictionary settings = _configuration.GetDictionary("AlertEMSAdapter");

            if (!settings.TryGetValue<String>(
                "targetEndpoint",
                out _sslTargetHostname))
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), "AlertEMSAdapter.targetEndpoint configuration entry missing!");
                return;
            }

            _alertQueue = new AlertsQueue(_logger, alertCollection, accounts);

            // No completion action is supplied, so the agreement result is not consumed here.
            Request<object, ResponseWrapper<bool>> agreementRequest = new Request<object, ResponseWrapper<bool>>(null, null);
            agreementRequest.Invoke(this);

            string accountList;
            // Registration is skipped for a null or empty list. Otherwise the account numbers are
            // concatenated with no separator, so accounts 123 and 456 are sent as "123456".
            if (accounts != null && accounts.Count > 0)
            {
                accountList = string.Join("", accounts.Select(acc => acc.Number));
                RegisterAccounts(accountList);
            }

            // Stable per machine: it reuses the EMS id stored for this PC's registry id, or
            // creates one.
            string GUIDVAL = GetEmsId();

            // On OK, the credential goes straight to Connect. Any other status marks the stream
            // Disconnected, which notifies observers if the state actually changes.
            Request<string, ResponseWrapper<ConnectionCredential>> request = new Request<string, ResponseWrapper<ConnectionCredential>>(GUIDVAL,
                new Action<Response<string, ResponseWrapper<ConnectionCredential>>>(response =>
                {
                    if (response.Result.Status == ResponseStatusCode.OK)
                    {
                        Connect(response.Result.Response);
                    }
                    else
                    {
                        _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error retrieving connection credentials");
                        StreamingConnectionState = StreamingState.Disconnected;
                    }
                }));
            request.Invoke(this);

            // The startup time is read only after the credential request has been sent. Until it
            // is set, or if DratefenTime has no value, OnMessage skips the age filtering.
            _startupTimeStamp = SessionModelData.Value.DratefenTime;
            if (_startupTimeStamp.HasValue)
            {
                // Example: a startup time of 09:30 gives a cutoff of 00:00 on that same day.
                _alertTooOldTime = new DateTime(_startupTimeStamp.Value.Year, _startupTimeStamp.Value.Month, _startupTimeStamp.Value.Day, 0, 0, 0);
            }
        }

        /// <summary>
        /// Shuts down the alert queue, then disconnects only when the state is Connected, so an
        /// attempt still in the Connecting state is left alone. Exceptions are logged, not thrown.
        /// </summary>
        public void FinalizeService()
        {
            try
            {
                _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), "Disposing alerts adapter");

                if (_alertQueue != null)
                {
                    _alertQueue.Shutdown();
                }
                if (IsConnected())
                {
                    DoDisconnect();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), string.Empty, ex);
            }
        }

        #region Session Members

        /// <summary>
        /// Maps the per-PC id to an EMS user id kept in the alert preferences' dictionary. If the
        /// dictionary holds PC id P mapped to U, U is returned; otherwise a new GUID is generated,
        /// added under P and returned.
        /// </summary>
        private string GetEmsId()
        {
            string rtmUserId;

            // Get the unique PC ID to use as the key
            string emsPcId = GetEmsPcId();

            //Get the dictionary from the preferences.
            Dictionary<string, string> emsIdDictionary = AlertPreferences.Value.EMSUserIdList;

            // The whole id dictionary is logged only when debug logging is on.
            if (_logger.IsDebugEnabled)
            {
                StringBuilder sb = new StringBuilder("EMS IDs: ");
                foreach (KeyValuePair<string, string> entry in emsIdDictionary)
                {
                    sb.Append("  Key = " + entry.Key + "  value = ").AppendLine(entry.Value);
                }
                _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), sb.ToString());
            }

            if (emsIdDictionary.ContainsKey(emsPcId))
            {
                rtmUserId = emsIdDictionary[emsPcId];
            }
            else
            {
                rtmUserId = Guid.NewGuid().ToString();
                emsIdDictionary.Add(emsPcId, rtmUserId);
            }
            _logger.Info(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("EMS ID: {0} for PC ID: {1}", rtmUserId, emsPcId));


            return rtmUserId;
        }

        /// <summary>
        /// Reads the PC id from the current user's registry and writes a new GUID there when the
        /// value is missing or blank. If registry access throws, a fresh GUID is returned without
        /// being stored, so a later call may produce a different id, and GetEmsId would then pair
        /// it with a new EMS user id.
        /// </summary>
        private string GetEmsPcId()
        {
            string emsUserRegistryKey = "EmsPcId";
            string emsPcId = string.Empty;
            try
            {
                // CreateSubKey opens the key when it exists and creates it otherwise, with write
                // access for the SetValue below.
                RegistryKey rkAtpRegSpot = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Dratefen Investments\ActiveTraderPro", RegistryKeyPermissionCheck.ReadWriteSubTree);
                emsPcId = (string)rkAtpRegSpot.GetValue(emsUserRegistryKey);

                if (string.IsNullOrWhiteSpace(emsPcId))
                {
                    emsPcId = Guid.NewGuid().ToString();
                    rkAtpRegSpot.SetValue(emsUserRegistryKey, emsPcId, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                emsPcId = Guid.NewGuid().ToString();
                _logger.Error(MethodInfo.GetCurrentMethod(), ex);
            }

            return emsPcId;
        }

        #endregion

        #region Reconnect Members

        /// <summary>
        /// Runs on a timer thread once the reconnect delay has elapsed. It acts only when the
        /// stream is neither connected nor connecting: listeners are detached, the old connection
        /// is closed under the connection lock, and then Reconnect starts a new connection.
        /// </summary>
        private void ReconnectTimerCallback(object state)
        {
            if (!IsConnected() && (StreamingConnectionState != StreamingState.Connecting))
            {
                DisposeOldListeners();

                if (_connection != null)
                {
                    lock (_connectionLock)
                    {
                        _connection.Close();
                    }
                }

                Reconnect();
            }
            else
            {
                _logger.Warn(System.Reflection.MethodBase.GetCurrentMethod(), "Ignoring reconnect. Connection already in progress");
            }
        }

        #endregion

        #region Listener Implementation

        /// <summary>
        /// Detaches this object as message and exception listener, so a stale consumer or
        /// connection stops calling back. Errors from the consumer, such as one that is already
        /// closed, are logged at debug level and ignored. The exception listener is cleared only on
        /// a connection that is still open.
        /// </summary>
        private void DisposeOldListeners()
        {
            // Setting to null removes reference to object and also undefines where 
            // the object it was referring to was in memory.   They
            // are allocated in memory at the native layer of .NET
            // and do therefore require special memory disposal.

            if (_messageConsumer != null)
            {
                try
                {
                    if (_messageConsumer.MessageListener != null)
                    {
                        _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), "Dispose old message listeners");
                        _messageConsumer.MessageListener = null;
                    }
                }
                catch (IllegalStateException ex)
                {
                    _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message);
                }
                catch (Exception ex)
                {
                    _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), ex.Message);
                }
            }
            if ((_connection != null) && !_connection.IsClosed && (_connection.ExceptionListener != null))
            {
                _logger.Info(System.Reflection.MethodBase.GetCurrentMethod(), "Dispose old exception listeners");
                _connection.ExceptionListener = null;
            }
        }

        #endregion

        #region Connection Implementation

        /// <summary>
        /// Queues the blocking connect on the thread pool unless the stream is already connected or
        /// connecting. Success is returned in every case; the real outcome shows up later in
        /// StreamingConnectionState.
        /// </summary>
        private ReturnStatus DoConnect()
        {
            if (IsConnected() || (StreamingConnectionState == StreamingState.Connecting))
            {
                _logger.Warn(System.Reflection.MethodBase.GetCurrentMethod(), "Already connected or attempting to connect.");
            }
            else
            {
                _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), "Initiating connection...");
                if (!ThreadPool.QueueUserWorkItem(new WaitCallback(ConnectionThreadCallback)))
                {
                    _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Could not create new thread for ems connection...");
                }
            }
            return ReturnStatus.Success;
        }

        /// <summary>
        /// Must run after the consumer and connection exist. The state becomes Connecting here, and
        /// a change from Disconnected to Connecting is not published.
        /// </summary>
        private void CreateListeners()
        {
            DisposeOldListeners();

            StreamingConnectionState = StreamingState.Connecting;
            // Listeners are attached before _connection.Start, so messages and exceptions have a
            // handler from the moment delivery begins.
            _messageConsumer.MessageListener = this;
            _connection.ExceptionListener = this;
            _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), "Create message and exception listeners");
        }

        /// <summary>
        /// Thread callback to handle lengthy blocking connection call.
        /// </summary>
        /// <param name="stateInfo"></param>
        private void ConnectionThreadCallback(Object stateInfo)
        {
            try
            {
                // THIS IS THE PART THAT TAKES A LONG TIME (relatively speaking)
                // SO DO THIS ON A SEPARATE THREAD!!!!
                ConnectionFactory connectionFactory = new ConnectionFactory();
                // The server URL comes from the credential, and the SSL settings were applied
                // through the static EMSSSL calls in Connect.
                connectionFactory.SetServerUrl(_serverUrl);
                connectionFactory.SetReconnAttemptCount(_tibcoReconnectAttemptCount);
                connectionFactory.SetReconnAttemptDelay(_tibcoReconnectAttemptDelay);
                _connection = connectionFactory.CreateConnection(_credential.UserId, _credential.Password);
                // Explicit client acknowledgement: messages are acknowledged one at a time through
                // Message.Acknowledge, as OnMessage does for display-only and too-old alerts.
                _session = _connection.CreateSession(false, Session.EXPLICIT_CLIENT_DUPS_OK_ACKNOWLEDGE);
                _logger.Info(System.Reflection.MethodBase.GetCurrentMethod(), "Connecting to Streaming Alerts Service..." +
                        ((_session == null) ? "" : " Session ID:" + _session.SessID.ToString()));
                // The destination name from the credential is opened as a queue, and a single
                // consumer reads it.
                _destination = _session.CreateQueue(_credential.Destination);
                _messageConsumer = _session.CreateConsumer(_destination);

                // Create the message and exception listeners for the consumer and connection
                CreateListeners();

                // Start the session's message delivery
                _connection.Start();
                // Reached only after Start returns; this change publishes Connected to observers.
                StreamingConnectionState = StreamingState.Connected;
                _logger.Debug("EMS streaming connection established." +
                        ((_session == null) ? "" : " Session ID:" + _session.SessID.ToString()));
            }
            catch (Exception ex)
            {
                // Signal back the status as a disconnect.
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), string.Empty, ex);
                if (IsConnected())
                {
                    DoDisconnect();
                }
                // Any failure in the steps above leaves the stream Disconnected and arms the
                // one-minute reconnect timer.
                StreamingConnectionState = StreamingState.Disconnected;

                // Try to reconnect a bit later
                InitiateReconnect();
            }

        }

        /// <summary>
        /// Arms the timer as one-shot: it is due in _localReconnectAttemptDelay ms with period -1,
        /// so it fires once per arming. Calling again before it fires restarts the wait.
        /// </summary>
        private void InitiateReconnect()
        {
            try
            {
                _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), "Initiating reconnect timer...");
                _reconnectTimer.Change(_localReconnectAttemptDelay, -1);
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), string.Empty, ex);
            }
        }

        /// <summary>
        /// Queues the blocking close on the thread pool when connected and otherwise only logs.
        /// Returns Success in every case.
        /// </summary>
        private ReturnStatus DoDisconnect()
        {
            try
            {
                if (IsConnected())
                {
                    _logger.Info(System.Reflection.MethodBase.GetCurrentMethod(), "Disconnecting from Streaming Alerts Service..." +
                            ((_session == null) ? "" : " Session ID:" + _session.SessID.ToString()));
                    if (!ThreadPool.QueueUserWorkItem(new WaitCallback(DisconnectionThreadCallback)))
                    {
                        _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Could not create new thread for ems disconnect...");
                    }
                }
                else
                {
                    _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), "Already disconnected from Streaming Alerts Service.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), string.Empty, ex);
            }
            return ReturnStatus.Success;
        }

        /// <summary>
        /// Marks the stream Disconnected before the blocking close, so IsConnected turns false at
        /// once and later disconnect calls do nothing. The connection reference is dropped
        /// afterwards, so the next connect builds a new connection.
        /// </summary>
        private void DisconnectionThreadCallback(Object stateInfo)
        {
            try
            {
                {
                    StreamingConnectionState = StreamingState.Disconnected;
                    DisposeOldListeners();
                    if (_connection != null)
                    {
                        lock (_connectionLock)
                        {
                            _connection.Close();     // Blocking
                        }
                    }
                    _connection = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), string.Empty, ex);
            }
        }

        /// <summary>
        /// Shared subject whose Source is Alerts. Its State is updated in place and sent to
        /// observers on each published change.
        /// </summary>
        public ConnectionStateSubject ConnectionStateSubject { get; private set; }

        /// <summary>
        /// Called from the state setter while the state lock is held. It maps streaming states onto
        /// the two-valued observer state: Connected publishes Connected, while Disconnected and
        /// Connecting both publish Disconnected. Example: a normal connect goes from Disconnected
        /// to Connecting, which is not published, and then to Connected, which is.
        /// </summary>
        private void NotifyConnectionStatusChange(StreamingState oldState, StreamingState newState)
        {
            Logger.Info(System.Reflection.MethodBase.GetCurrentMethod(), "Alerts: new status = " + newState +
                    ((_session == null) ? "" : "; Session ID:" + _session.SessID.ToString()));

            if ((oldState == StreamingState.Disconnected) && (newState == StreamingState.Connecting))
                return;

            switch (newState)
            {
                case StreamingState.Connected:
                    ConnectionStateSubject.State = ConnectionState.Connected;
                    MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(ConnectionStateSubject);
                    break;
                case StreamingState.Disconnected:
                case StreamingState.Connecting:
                    ConnectionStateSubject.State = ConnectionState.Disconnected;
                    MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(ConnectionStateSubject);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends the account list as a registration request with no completion action.
        /// </summary>
        private void RegisterAccounts(string accountListString)
        {
            Request<string, ResponseWrapper<Boolean>> request = new Request<string, ResponseWrapper<bool>>(accountListString, null);
            request.Invoke(this);
        }
        #endregion
        #endregion

        #region IStreamingAdapter Implementation

        /// <summary>
        /// Connects to the streaming server specified by the server url.
        /// </summary>
        /// <param name="credential">Server URL, user ID, password and destination of the connection</param>
        /// <returns>ReturnStatus</returns>
        public ReturnStatus Connect(ConnectionCredential credential)
        {
            // Stays Fail only when an exception is thrown before a status is chosen; such
            // exceptions are logged at debug level and swallowed.
            ReturnStatus status = ReturnStatus.Fail;
            try
            {

                // Kept for ConnectionThreadCallback, which reads the user, password and
                // destination from it on the pool thread.
                _credential = credential;
                _serverUrl = _credential.ServerURL;

                EMSSSLFileStoreInfo fileInfo = new EMSSSLFileStoreInfo();

                // Each trusted certificate file listed in _sslTrusted is added to the file store.
                for (int i = 0; i < _sslTrusted.Count; i++)
                {
                    String certificateFile = (String)_sslTrusted[i];
                    fileInfo.SetSSLTrustedCertificate(certificateFile);
                }

                if (_sslTargetHostname != null)
                {
                    EMSSSL.SetTargetHostName(_sslTargetHostname);
                }

                if (_sslIdentity != null)
                {
                    if (_sslPassword == null)
                    {

                        Console.WriteLine("Error: " +
                                          "must specify -ssl_password" +
                                          " if identity is set");
                        Environment.Exit(-1);
                    }
                    fileInfo.SetSSLClientIdentity(_sslIdentity);
                    fileInfo.SetSSLPassword(_sslPassword.ToCharArray());
                }

                // SSL settings go through static EMSSSL calls, so they are in place before the
                // connection factory is created on the pool thread.
                EMSSSL.SetCertificateStoreType(
                   EMSSSLStoreType.EMSSSL_STORE_TYPE_FILE,
                   fileInfo);

                // A credential reply or call that arrives while connected or connecting returns
                // Success without starting another attempt.
                if (!IsConnected() && (StreamingConnectionState != StreamingState.Connecting))
                {
                    status = DoConnect();
                }
                else
                {
                    _logger.Warn(System.Reflection.MethodBase.GetCurrentMethod(), "Already connected or attempting to connect...");
                    status = ReturnStatus.Success;
                }

            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message);
            }
            return status;
        }

        /// <summary>
        /// Disconnect from the streaming server.  Does not throw or return any exceptions.
        /// Will change the connection state to disconnect on success or failure of disconnect.
        /// </summary>
        /// <returns></returns>
        public ReturnStatus Disconnect()
        {
            // Only a Connected stream is disconnected; a Connecting or Disconnected stream returns
            // Success untouched.
            if (IsConnected())
            {
                return DoDisconnect();
            }
            return ReturnStatus.Success;
        }

        /// <summary>
        /// Reconnect to the streaming server using the most recent configuration information.
        /// </summary>
        /// <returns></returns>
        public ReturnStatus Reconnect()
        {
            // Uses the credential and server URL stored by the most recent Connect.
            _logger.Info(System.Reflection.MethodBase.GetCurrentMethod(), "Reconnecting...");

            return DoConnect();
        }

        /// <summary>
        /// Returns the state of the connection. 
        /// </summary>
        public StreamingState StreamingConnectionState
        {
            get
            {
                lock (_lockObject)
                {
                    return _streamingConnectionState;
                }
            }

            // Equal values are ignored, so observers hear only real changes. The old and new
            // states are captured and notified inside the lock.
            private set
            {
                if (_streamingConnectionState != value)
                {
                    lock (_lockObject)
                    {
                        StreamingState oldState = _streamingConnectionState;
                        _streamingConnectionState = value;
                        NotifyConnectionStatusChange(oldState, _streamingConnectionState);
                    }
                }
            }
        }

        /// <summary>
        /// True only in the Connected state. Connecting counts as not connected, which is why
        /// callers also check for Connecting.
        /// </summary>
        public bool IsConnected()
        {
            return (StreamingConnectionState == StreamingState.Connected);
        }

        #endregion


        #region IMessageListener Members
        /// <summary>
        /// OnMessage callback.  
        /// </summary>
        /// <param name="message"></param>
        public void OnMessage(TIBCO.EMS.Message message)
        {
            // Holds the state lock for the whole message, so messages are handled one at a time
            // and state changes wait for the current message to finish.
            lock (_lockObject)
            {
                try
                {
                    // Only text messages carry alerts. Anything else is logged and skipped without
                    // acknowledgement.
                    if (message as TextMessage == null)
                    {
                        _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), "Invalid TIBCO alert sent");
                        return;
                    }
                    // When the data-log trace mask is on, the raw message is traced before any
                    // filtering.
                    if (ConfigLog.Value.IsMaskEnabled(TraceMasks.DATALOG))
                    {
                        CustomLog dataLog = new CustomLog(TraceMasks.DATALOG);
                        dataLog.MethodInfo = MethodInfo.GetCurrentMethod();
                        dataLog.Message = message.ToString();
                        Logger.Trace(dataLog);
                    }

                    bool isDrop = false;
                    bool acknowledgedMsg = false;

                    // onetime alert, ack only
                    if (message.PropertyExists("JMS_FENS_DIS_FLAG") && message.GetIntProperty("JMS_FENS_DIS_FLAG") == Alert.DisplayAlertDataOnly)
                    {
                        // A display-only alert is acknowledged at once. It can still be queued
                        // below unless its timestamp is earlier than the startup time.
                        acknowledgedMsg = true;
                        message.Acknowledge();
                    }
                    // drop this if over x days old
                    if (message.PropertyExists("JMS_FENS_ORIGINAL_TMSP") && _startupTimeStamp != null)
                    {
                        // The age filter applies only when this property exists and the startup
                        // time is known. A timestamp that fails to parse is logged, and the
                        // message is then queued as if fresh.
                        string strDmsTmsp = message.GetStringProperty("JMS_FENS_ORIGINAL_TMSP");
                        DateTime? dmsTimeStamp = null;
                        try
                        {
                            dmsTimeStamp = DateTime.ParseExact(strDmsTmsp, DateFormat, CultureInfo.InvariantCulture);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn(System.Reflection.MethodBase.GetCurrentMethod(), "JMS_FENS_ORIGINAL_TMSP: ", ex);
                        }
                        if (dmsTimeStamp != null)
                        {
                            // Three bands, taking a startup time of 09:30 and a cutoff of 00:00
                            // that day. An alert stamped 23:00 the day before is acknowledged if
                            // needed and discarded. One stamped 08:00 is marked as a drop and
                            // queued, or discarded if it was already acknowledged as display-only.
                            // One stamped 10:00 is queued normally.
                            if (dmsTimeStamp < _alertTooOldTime)
                            {
                                if (!acknowledgedMsg)
                                {
                                    message.Acknowledge();
                                }
                                return;
                            }
                            else if (dmsTimeStamp < _startupTimeStamp)
                            {
                                isDrop = true;
                                if (acknowledgedMsg)
                                {
                                    return;
                                }
                            }
                        }
                    }
                    // The message timestamp, text and drop flag go to the alert queue. The wrapper
                    // is kept in a field and replaced for each message.
                    _atpMessage = new ATPMessage(message.Timestamp, ((TextMessage)message).Text, isDrop);
                    _alertQueue.ReceivedAlert(_atpMessage);
                }
                catch (Exception ex)
                {
                    _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), string.Empty, ex);
                }
            }
        }

        #endregion

        #region IExceptionListener Members
        /// <summary>
        /// The EMS library calls this when the connection fails. The state drops to Disconnected,
        /// which is published, and the one-shot timer schedules a fresh connect.
        /// </summary>
        public void OnException(EMSException exception)
        {
            _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), string.Empty, exception);
            StreamingConnectionState = StreamingState.Disconnected;
            InitiateReconnect();
        }
        #endregion

        #region Asynchronous calls 

        /// <summary>
        /// Parses the credential reply. Each RTM_ACTIVATE_SUBSCRIPTION_RESPONSE element anywhere in
        /// the document fills the fields it contains, so later elements overwrite earlier values
        /// and absent children leave fields unset. A document with no matching element still
        /// completes as OK with an empty credential; only a null document or an exception completes
        /// as FAIL.
        /// </summary>
        protected void ProcessConnectionCredentialnAsync(HttpServiceContext<string, ResponseWrapper<ConnectionCredential>> asyncContext)
        {
            ConnectionCredential responseEntity = new ConnectionCredential();
            try
            {
                XDocument doc = asyncContext.Context.XmlData;

                this._subscriptionResponseXName = XName.Get(SubscriptionResponseTag);
                this._activationStatusXName = XName.Get(ActivationStatusTag);
                this._userIdXName = XName.Get(UserIdTag);
                this._passwordXName = XName.Get(PasswordTag);
                this._serverURLXName = XName.Get(ServerURLTag);
                this._connectionDestinationXName = XName.Get(ConnectionDestinationTag);
                this._pendingMessageXName = XName.Get(PendingMessageTag);
                this._missingMessageXName = XName.Get(MissingMessageTag);

                if (doc != null)
                {
                    var subscription = from subscribeResult in doc.Descendants(this._subscriptionResponseXName)
                                       select subscribeResult;
                    foreach (XElement element in subscription)
                    {
                        if (element.Element(this._activationStatusXName) != null) responseEntity.ActivationStatus = element.Element(this._activationStatusXName).Value;
                        if (element.Element(this._userIdXName) != null) responseEntity.UserId = element.Element(this._userIdXName).Value;
                        if (element.Element(this._passwordXName) != null) responseEntity.Password = element.Element(this._passwordXName).Value;
                        if (element.Element(this._serverURLXName) != null) responseEntity.ServerURL = element.Element(this._serverURLXName).Value;
                        if (element.Element(this._connectionDestinationXName) != null) responseEntity.Destination = element.Element(this._connectionDestinationXName).Value;
                        if (element.Element(this._pendingMessageXName) != null) responseEntity.PendingMessage = element.Element(this._pendingMessageXName).Value;
                        if (element.Element(this._missingMessageXName) != null) responseEntity.MissingMessage = element.Element(this._missingMessageXName).Value;
                    }
                    _logger.Info(MethodInfo.GetCurrentMethod(),
                        string.Format("EMS connection credentials - Pending messages: {0}, URL: {1}, Destination: {2}", responseEntity.PendingMessage, responseEntity.ServerURL, responseEntity.Destination));
                    asyncContext.Request.InvokeComplete(new ResponseWrapper<ConnectionCredential>() { Status = ResponseStatusCode.OK, Response = responseEntity });
                }
                else
                {
                    _logger.Error(MethodInfo.GetCurrentMethod(), "Error retreiving connection credentials");
                    asyncContext.Request.InvokeComplete(new ResponseWrapper<ConnectionCredential>() { Status = ResponseStatusCode.FAIL, Response = responseEntity });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error retreiving connection credentials", ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<ConnectionCredential>() { Status = ResponseStatusCode.FAIL, Response = responseEntity });
            }
        }

        /// <summary>
        /// Failure path of the credential request. It completes with FAIL and a null credential,
        /// which the action in Initialize turns into a Disconnected state.
        /// </summary>
        protected void HandleConnectionCredentialExceptionAsync(HttpServiceContext<string, ResponseWrapper<ConnectionCredential>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error retreiving connection credentials");

            asyncContext.Request.InvokeComplete(new ResponseWrapper<ConnectionCredential>() { Status = ResponseStatusCode.FAIL, Response = null });
        }

        /// <summary>
        /// Reads ERROR_CODE from the first RESULT element. The status is OK whenever a document is
        /// present, and the Boolean carries the verdict: "0" gives true, while any other code or no
        /// RESULT element gives false. A RESULT without ERROR_CODE throws on Value and completes as
        /// FAIL through the catch.
        /// </summary>
        protected void ProcessUserAgreementAsync(HttpServiceContext<object, ResponseWrapper<Boolean>> asyncContext)
        {
            try
            {
                XDocument doc = asyncContext.Context.XmlData;
                string resultValue = string.Empty;
                if (doc != null)
                {
                    resultValue = (from resultNode in doc.Descendants(ResultResponseTag)
                                   select resultNode.Attribute(ErrorCodeTag).Value).FirstOrDefault();

                    if (!string.IsNullOrEmpty(resultValue) && resultValue.Equals(ResponseSuccessCode))
                    {
                        asyncContext.Request.InvokeComplete(new ResponseWrapper<Boolean>() { Status = ResponseStatusCode.OK, Response = true });
                    }
                    else
                    {
                        asyncContext.Request.InvokeComplete(new ResponseWrapper<Boolean>() { Status = ResponseStatusCode.OK, Response = false });
                    }
                }
                else
                {
                    asyncContext.Request.InvokeComplete(new ResponseWrapper<Boolean>() { Status = ResponseStatusCode.FAIL, Response = false });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), string.Empty, ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<Boolean>() { Status = ResponseStatusCode.FAIL, Response = false });
            }
        }

        /// <summary>
        /// Failure path of the agreement request: it completes with FAIL and false.
        /// </summary>
        protected void HandleUserAgreementExceptionAsync(HttpServiceContext<object, ResponseWrapper<Boolean>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Unable to process user agreement");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<Boolean>() { Status = ResponseStatusCode.FAIL, Response = false });
        }

        /// <summary>
        /// Applies the same RESULT and ERROR_CODE rules as ProcessUserAgreementAsync to the account
        /// registration reply.
        /// </summary>
        protected void ProcessAccountRegistrationAsync(HttpServiceContext<string, ResponseWrapper<Boolean>> asyncContext)
        {
            try
            {
                XDocument doc = asyncContext.Context.XmlData;
                string resultValue = string.Empty;
                if (doc != null)
                {
                    resultValue = (from resultNode in doc.Descendants(ResultResponseTag)
                                   select resultNode.Attribute(ErrorCodeTag).Value).FirstOrDefault();

                    if (!string.IsNullOrEmpty(resultValue) && resultValue.Equals(ResponseSuccessCode))
                    {
                        asyncContext.Request.InvokeComplete(new ResponseWrapper<Boolean>() { Status = ResponseStatusCode.OK, Response = true });
                    }
                    else
                    {
                        asyncContext.Request.InvokeComplete(new ResponseWrapper<Boolean>() { Status = ResponseStatusCode.OK, Response = false });
                    }
                }
                else
                {
                    asyncContext.Request.InvokeComplete(new ResponseWrapper<Boolean>() { Status = ResponseStatusCode.FAIL, Response = false });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), string.Empty, ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<Boolean>() { Status = ResponseStatusCode.FAIL, Response = false });
            }
        }

        /// <summary>
        /// Failure path of account registration: it completes with FAIL and false.
        /// </summary>
        protected void HandleAccountRegistrationExceptionAsync(HttpServiceContext<string, ResponseWrapper<Boolean>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Accounts registration failed");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<Boolean>() { Status = ResponseStatusCode.FAIL, Response = false });
        }
        #endregion
    }
}
