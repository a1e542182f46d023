// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the message in which the gateway delivers a reply or an update (namespace
// ActivFinancial.Middleware.System). The stand-in client builds it for each reply and update; it
// is read with the Deserialize helpers of the client.
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using ActivFinancial.Middleware;

namespace ActivFinancial.Middleware.System
{
    /// <summary>
    /// One message from the gateway: the request it answers, its status, whether it is the last
    /// part of the reply, and its body.
    /// </summary>
    public class HeapMessage
    {
        private readonly bool _isCompleteResponse;

        /// <param name="requestId">Id of the request answered; null for an update of a subscription.</param>
        /// <param name="statusCode">Status of the reply.</param>
        /// <param name="isCompleteResponse">True for the last message of a reply.</param>
        /// <param name="body">The reply parameters or the record update carried.</param>
        public HeapMessage(RequestId requestId, StatusCode statusCode, bool isCompleteResponse, object body)
        {
            RequestId = requestId;
            StatusCode = statusCode;
            _isCompleteResponse = isCompleteResponse;
            Body = body;
        }

        public RequestId RequestId { get; private set; }

        public StatusCode StatusCode { get; private set; }

        internal object Body { get; private set; }

        public bool IsCompleteResponse()
        {
            return _isCompleteResponse;
        }
    }
}
