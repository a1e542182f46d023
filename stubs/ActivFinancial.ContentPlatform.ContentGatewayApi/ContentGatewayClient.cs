// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the client of the content gateway (namespace ActivFinancial.ContentPlatform.ContentGatewayApi).
// The gateway is a market-data host that is not rebuilt: Connect reports it as unreachable, and
// every call that needs a connection fails with StatusCode.Failure. Replies that reach the program
// some other way (a test builds them) are read with the Deserialize helpers as the gateway's would be.
using System;
using System.Collections.Generic;
using ActivFinancial.Application;
using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Reconnects;
using ActivFinancial.Middleware;
using ActivFinancial.Middleware.System;

namespace ActivFinancial.ContentPlatform.ContentGatewayApi
{
    public enum ClientState
    {
        /// <summary>
        /// No session with a gateway: the only state this client can be in.
        /// </summary>
        Disconnected
    }

    public class ContentGatewayClient
    {
        public ContentGatewayClient(ActivApplication application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }
            Application = application;
            ServiceLocation = string.Empty;
        }

        public ActivApplication Application { get; private set; }

        public RealtimeResponsesCallbackAdapter RealtimeResponsesCallback { get; set; }

        public ConflationInfoCallbackAdapter ConflationInfoCallback { get; set; }

        public IReconnectPolicy ReconnectPolicy { get; set; }

        public ClientState State
        {
            get { return ClientState.Disconnected; }
        }

        /// <summary>
        /// Url of the gateway last connected to.
        /// </summary>
        public string ServiceLocation { get; private set; }

        /// <summary>
        /// Logs on to the gateway at parameters.Url. The gateway cannot be reached from here, so
        /// the result is always Failure. With a timeout of 0 the caller does not wait for the
        /// result, so it is also handed to the reconnect policy's OnConnectFailed, on the
        /// application's thread.
        /// </summary>
        public StatusCode Connect(ConnectParameters parameters, int timeout)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            ServiceLocation = parameters.Url ?? string.Empty;
            const StatusCode status = StatusCode.Failure;

            var policy = ReconnectPolicy;
            if (timeout == 0 && policy != null)
            {
                Application.Post(() => policy.OnConnectFailed(status));
            }
            return status;
        }

        public StatusCode Disconnect()
        {
            return StatusCode.Failure;
        }

        public StatusCode GetContentGatewayInfo(ContentGatewayInfo contentGatewayInfo)
        {
            return StatusCode.Failure;
        }

        public StatusCode Unsubscribe(long subscriptionCookie, IList<SymbolId> symbolIdList)
        {
            return StatusCode.Failure;
        }

        public StatusCode UnsubscribeAll()
        {
            return StatusCode.Failure;
        }

        public StatusCode UpdateSubscriptionConflationParameters(long subscriptionCookie, ConflationParameters conflationParameters)
        {
            return StatusCode.Failure;
        }

        /// <summary>
        /// True for a message whose status is Success.
        /// </summary>
        public static bool IsValidResponse(HeapMessage message)
        {
            return message != null && message.StatusCode == StatusCode.Success;
        }

        /// <summary>
        /// Requests for one symbol.
        /// </summary>
        public static class Equal
        {
            /// <summary>
            /// Sends a request; it needs a connected client, so here it fails.
            /// </summary>
            public static StatusCode PostRequest(ContentGatewayClient client, RequestId requestId, GetEqual.RequestParameters requestParameters)
            {
                return StatusCode.Failure;
            }

            /// <summary>
            /// Reads the reply that a message carries into responseParameters. Fails for a
            /// message that carries anything else.
            /// </summary>
            public static StatusCode Deserialize(ContentGatewayClient client, HeapMessage message, GetEqual.ResponseParameters responseParameters)
            {
                return RealtimeResponseParameters.CopyFrom(message != null ? message.Body as GetEqual.ResponseParameters : null, responseParameters);
            }
        }

        /// <summary>
        /// Requests for several symbols.
        /// </summary>
        public static class MultipleEqual
        {
            public static StatusCode PostRequest(ContentGatewayClient client, RequestId requestId, GetMultipleEqual.RequestParameters requestParameters)
            {
                return StatusCode.Failure;
            }

            public static StatusCode Deserialize(ContentGatewayClient client, HeapMessage message, GetMultipleEqual.ResponseParameters responseParameters)
            {
                return RealtimeResponseParameters.CopyFrom(message != null ? message.Body as GetMultipleEqual.ResponseParameters : null, responseParameters);
            }
        }
    }

    /// <summary>
    /// Where and as whom to log on. LogonFlags 2 logs on with a session id in UserId instead of a
    /// password.
    /// </summary>
    public class ConnectParameters
    {
        public string Url { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public string ServiceId { get; set; }

        public int LogonFlags { get; set; }
    }

    public enum ConflationType
    {
        None,
        Snapshot,
        TimeConflation
    }

    /// <summary>
    /// How often updates of a subscription may be sent, in milliseconds.
    /// </summary>
    public class ConflationParameters
    {
        public ConflationType Type { get; set; }

        public int Interval { get; set; }

        public bool ShouldEnableDynamicConflation { get; set; }
    }

    /// <summary>
    /// What the gateway tells of itself after logon.
    /// </summary>
    public class ContentGatewayInfo
    {
        public ContentGatewayInfo()
        {
            ConflationInfo = new ConflationInfo();
            SystemInfo = new SystemInfo();
            Version = string.Empty;
        }

        public ConflationInfo ConflationInfo { get; private set; }

        public SystemInfo SystemInfo { get; private set; }

        public string Version { get; private set; }
    }

    /// <summary>
    /// The conflation the gateway offers.
    /// </summary>
    public class ConflationInfo
    {
        public ConflationInfo()
        {
            ConflationIntervalList = new List<int>();
            ConflationTypeList = new List<ConflationType>();
        }

        public List<int> ConflationIntervalList { get; private set; }

        public List<ConflationType> ConflationTypeList { get; private set; }

        public bool IsDynamicConflationAvailable { get; private set; }
    }

    public class SystemInfo
    {
        public SystemInfo()
        {
            ComputerName = string.Empty;
            SystemName = string.Empty;
            MiddlewareVersion = string.Empty;
        }

        public string ComputerName { get; private set; }

        public string SystemName { get; private set; }

        public string MiddlewareVersion { get; private set; }
    }
}
