/*
 * Holds order data in two classes made only of settable properties, with no logic or checks
 * between them. OrderRequest names one order and its account, with flags, a request type and a
 * payload. CancelOrderRequest groups several order statuses with one cancel operation type.
 */
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Trade = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class OrderRequest
    {
        public string AccountNumber { get; set; }
        public string OrderNumber { get; set; }
        public string FBSIOrderNumber { get; set; }
        public bool NeedExecution { get; set; }
        public bool IsForceUpdate { get; set; }
        public string FBSICusipId { get; set; }
        public string BrokerageAccountType { get; set; }
        public string SecId { get; set; }
        public bool IsMutualFund { get; set; }
        public bool IsEquity { get; set; }
        public bool IsOption { get; set; }
        public RequestType OrderRequestType { get; set; }
        public string LinkedOrderNumber { get; set; }
        /// <summary>
        /// Typed as object, so any value fits and a reader must cast it to the type it expects.
        /// </summary>
        public object Payload { get; set; }
    }

    public class CancelOrderRequest
    {
        /// <summary>
        /// Starts as null until assigned, since no list is created here.
        /// </summary>
        public List<OrderStatus> Orders { get; set; }
        public Trade.TradeOperationType CancelOperation { get; set; }
        public bool IsSOP { get; set; }
        public bool IsSOC { get; set; }
    }
}
