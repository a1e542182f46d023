// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the callback bases through which the client hands replies, updates, conflation changes and
// connection results to the program (namespaces ...ContentGatewayApi.ClientCallbacks and
// ...ContentGatewayApi.Reconnects). The bases do nothing; the program overrides what it handles.
using ActivFinancial.Middleware;
using ActivFinancial.Middleware.System;

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks
{
    public class RealtimeResponsesCallbackAdapter
    {
        /// <summary>
        /// A reply, or part of one, to a request for one symbol.
        /// </summary>
        public virtual void OnGetEqualResponse(HeapMessage response)
        {
        }

        /// <summary>
        /// A reply, or part of one, to a request for several symbols.
        /// </summary>
        public virtual void OnGetMultipleEqualResponse(HeapMessage response)
        {
        }

        /// <summary>
        /// A change to a subscribed record.
        /// </summary>
        public virtual void OnRecordUpdate(HeapMessage update)
        {
        }
    }

    public class ConflationInfoCallbackAdapter
    {
        public virtual void OnDynamicConflationChange(DynamicConflationInfo dynamicConflationInfo)
        {
        }
    }
}

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.Reconnects
{
    /// <summary>
    /// Told by the client how a connection attempt ended that the caller did not wait for.
    /// </summary>
    public interface IReconnectPolicy
    {
        /// <summary>
        /// The attempt succeeded.
        /// </summary>
        void OnConnect();

        /// <summary>
        /// An attempt failed with errorCode; true asks for further attempts.
        /// </summary>
        bool OnConnectFailed(StatusCode errorCode);
    }
}

namespace ActivFinancial.ContentPlatform.ContentGatewayApi
{
    /// <summary>
    /// A change of the conflation interval that the gateway applies to a subscription when the
    /// client's bandwidth changes. Intervals are in milliseconds, bandwidths in bytes per second.
    /// </summary>
    public class DynamicConflationInfo
    {
        public long SubscriptionCookie { get; set; }

        public int ConflationInterval { get; set; }

        public int PreviousConflationInterval { get; set; }

        public int IdealConflationInterval { get; set; }

        public long LastClientBandwidth { get; set; }

        public long ClientBandwidthThreshold { get; set; }

        /// <summary>
        /// What caused the change.
        /// </summary>
        public string DynamicConflationTrigger { get; set; }
    }
}
