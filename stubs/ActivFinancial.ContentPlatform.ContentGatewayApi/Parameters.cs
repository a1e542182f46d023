// Stand-in for an outside library: the ActivFinancial content gateway API and middleware. Here:
// the parameters of requests and replies (namespaces ActivFinancial.ContentPlatform.ContentGatewayApi,
// .GetEqual and .GetMultipleEqual).
using System.Collections.Generic;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using ActivFinancial.Middleware;

namespace ActivFinancial.ContentPlatform.ContentGatewayApi
{
    /// <summary>
    /// A reply: the subscription it opened (its cookie) and one block per record found.
    /// </summary>
    public abstract class RealtimeResponseParameters
    {
        protected RealtimeResponseParameters()
        {
            ResponseBlockList = new List<ResponseBlock>();
        }

        public long SubscriptionCookie { get; set; }

        public List<ResponseBlock> ResponseBlockList { get; set; }

        internal static StatusCode CopyFrom(RealtimeResponseParameters source, RealtimeResponseParameters target)
        {
            if (source == null || target == null)
            {
                return StatusCode.Failure;
            }

            target.SubscriptionCookie = source.SubscriptionCookie;
            target.ResponseBlockList = new List<ResponseBlock>(source.ResponseBlockList ?? new List<ResponseBlock>());
            return StatusCode.Success;
        }
    }
}

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.GetEqual
{
    /// <summary>
    /// A request for one symbol.
    /// </summary>
    public class RequestParameters
    {
        public RequestParameters()
        {
            SymbolId = new SymbolId();
            RequestBlockList = new List<RequestBlock>();
            ConflationParameters = new ConflationParameters();
            SubscribeParameters = new SubscribeParameters();
        }

        public SymbolId SymbolId { get; set; }

        public IList<RequestBlock> RequestBlockList { get; set; }

        public ConflationParameters ConflationParameters { get; set; }

        public SubscribeParameters SubscribeParameters { get; set; }
    }

    public class ResponseParameters : RealtimeResponseParameters
    {
    }
}

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.GetMultipleEqual
{
    /// <summary>
    /// A request for several symbols.
    /// </summary>
    public class RequestParameters
    {
        public RequestParameters()
        {
            SymbolIdList = new List<SymbolId>();
            RequestBlockList = new List<RequestBlock>();
            ConflationParameters = new ConflationParameters();
            SubscribeParameters = new SubscribeParameters();
        }

        public IList<SymbolId> SymbolIdList { get; set; }

        public IList<RequestBlock> RequestBlockList { get; set; }

        public ConflationParameters ConflationParameters { get; set; }

        public SubscribeParameters SubscribeParameters { get; set; }
    }

    public class ResponseParameters : RealtimeResponseParameters
    {
    }
}
