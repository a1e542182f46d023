/*
 * Sends a conditional trade to the passthrough endpoint and writes the XML reply back onto the
 * same ConditionalTrade object the caller passed in. Execute builds the request XML and hands
 * Update a reply callback and a failure callback chosen by IsReplace. For requests that are not
 * replacements, ProcessConditionalTradeResponseAsync maps the reply and
 * HandleConditionalTradeExceptionAsync reports a failed call. Every branch of these methods ends
 * in InvokeComplete on the request. Reply records are matched to OrderList entries purely by
 * position.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using System.Xml.Xsl;
    using BusinessObjects;
    using Extensions;
    using Tellevex.Kali.Common.Abstractions;

    public partial class TradeService : BaseHttpService, ITradeService
    {
        /// <summary>
        /// Filled by MEF composition through the Import attribute; the Lazy wrapper defers creating
        /// the SessionModel until Value is first read.
        /// </summary>
        [Import]
        public Lazy<SessionModel> SessionModelData { get; set; }

        /// <summary>
        /// Failures before the call goes out are not rethrown. An empty template, or any exception
        /// while building or sending, completes the request at once with ERROR and echoes the
        /// original RequestParams as Response.
        /// </summary>
        public void Execute(Request<ConditionalTrade, ResponseWrapper<ConditionalTrade>> request)
        {
            var additionalParams = new Dictionary<string, object>();
            try
            {
                string template = GetRequestTemplate(request.RequestParams);
                // A null or empty template counts as a failure to build the request and is handled
                // by the else branch.
                if (!string.IsNullOrEmpty(template))
                {
                    // The template reaches Update under the REQUEST_XML key of the extra
                    // parameters.
                    additionalParams.Add("REQUEST_XML", template);
                    // IsReplace only picks which reply and failure callbacks run; the endpoint and
                    // parameters are the same either way.
                    if (!request.RequestParams.IsReplace) {
                        Update(_endpoints["MauiPassthroughEndpoint"], request, additionalParams, ProcessConditionalTradeResponseAsync, HandleConditionalTradeExceptionAsync, "");
                    }
                    else {
                        Update(_endpoints["MauiPassthroughEndpoint"], request, additionalParams, ProcessConditionalTradeReplaceAsync, HandleConditionalTradeReplaceExceptionAsync, "");
                    }
                }
                else
                {
                    request.InvokeComplete(new ResponseWrapper<ConditionalTrade>(null) { Status = ResponseStatusCode.ERROR, ErrorMessage = "Error Processing Request", Response = request.RequestParams });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error Processing Request", ex);
                request.InvokeComplete(new ResponseWrapper<ConditionalTrade>(null) { Status = ResponseStatusCode.ERROR, ErrorMessage = "Error Processing Request", Response = request.RequestParams });
            }
        }

        /// <summary>
        /// A MAUI-level ERROR drops the Response and resets the trade state of the first two
        /// entries. Otherwise each ORDER_RECORD is copied onto the matching OrderList entry, and
        /// the wrapper carries the updated trade with SUCCESS.
        /// </summary>
        protected void ProcessConditionalTradeResponseAsync(HttpServiceContext<ConditionalTrade, ResponseWrapper<ConditionalTrade>> asyncContext)
        {
            var responseWrapper = new ResponseWrapper<ConditionalTrade>(_logger);
            try
            {
                var conditionalTrade = asyncContext.Request.RequestParams;
                var xml = asyncContext.Context.XmlData;

                // The ERROR result takes this branch; any other result goes on to per-record
                // parsing.
                if (responseWrapper.ParseMauiStatus(xml, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.ERROR)
                {
                    responseWrapper.Response = null;
                    // This requires OrderList to hold at least two entries. With fewer, indexing
                    // throws and the catch below reports ERROR.
                    AssignTradeState(conditionalTrade.OrderList[0].TradeItem);
                    AssignTradeState(conditionalTrade.OrderList[1].TradeItem);
                }
                else
                {
                    // SingleOrDefault yields null when a record lacks BASE_ORDER or the status
                    // element, so those fields fall back to empty strings. It throws if a record
                    // holds more than one such element, which ends in the catch. Severity maps
                    // empty to SUCCESS, "E" to ERROR and any other code, for example "W", to
                    // WARNING.
                    var errors = from orderRecord in xml.Descendants("ORDER_RECORD")
                                 let baseOrder = orderRecord.Descendants("BASE_ORDER").Select(order => order).SingleOrDefault()
                                 let orderStatus = orderRecord.Descendants(OrderRequestStatusTag).Select(order => order).SingleOrDefault()
                                 let errorSeverity = orderStatus != null ? orderStatus.GetElemValue(OrderErrorSeverityTag) : string.Empty
                                 select new
                                 {
                                     // TradeState is read from the whole reply, not from this
                                     // record. Every record therefore gets the same value, or an
                                     // empty string when the reply is not a success node.
                                     OrderNumber = baseOrder != null ? baseOrder.GetElemValue("ORDER_NUM") : string.Empty,
                                     Status = baseOrder != null ? baseOrder.GetElemValue(Response_IndTag) : string.Empty,
                                     DollarValues = orderRecord.Descendants(DollarValuesResponseTag).Select(dollarValues => new { TotalCost = dollarValues.GetElemValue<double>("TOTAL_COST", Convert.ToDouble), NetProceeds = dollarValues.GetElemValue<double>("NET_PROCEEDS", Convert.ToDouble), EstimatedCommission = dollarValues.GetElemValue<double>("EST_COMMISSIONS", Convert.ToDouble) }).SingleOrDefault(),
                                     DataError = orderStatus != null ? orderStatus.GetElemValue(OrderErrorTextTag) : string.Empty,
                                     ErrorSeverity = string.IsNullOrEmpty(errorSeverity) ? ResponseStatusCode.SUCCESS : (errorSeverity == "E" ? ResponseStatusCode.ERROR : ResponseStatusCode.WARNING),
                                     TradeState = xml.IsMauiSuccessNode() ? xml.GetTradeState() : string.Empty
                                 };

                    // ToList runs the query once. Descendants returns records in document order,
                    // which is what ties record n to OrderList[n].
                    var orders = errors.ToList();

                    // With no records nothing on the trade changes, yet the reply is still
                    // reported as SUCCESS below.
                    if (orders.Count > 0)
                    {
                        // DollarValues is null when the record has no dollar-values element;
                        // such a leg keeps the figures it held before this reply.
                        conditionalTrade.OrderList[0].TradeItem.OrderNumber = orders[0].OrderNumber;
                        if (orders[0].DollarValues != null)
                        {
                            conditionalTrade.OrderList[0].TradeItem.TotalCost = orders[0].DollarValues.TotalCost;
                            conditionalTrade.OrderList[0].TradeItem.NetProceeds = orders[0].DollarValues.NetProceeds;
                            conditionalTrade.OrderList[0].TradeItem.EstimatedCommission = orders[0].DollarValues.EstimatedCommission;
                        }
						// StatusMessage and TradeRequestStatus are always overwritten. A record
						// without a status element therefore clears the message to an empty string
						// and marks the entry SUCCESS.
						conditionalTrade.OrderList[0].TradeItem.StatusMessage = orders[0].DataError;
						conditionalTrade.OrderList[0].TradeItem.TradeRequestStatus = orders[0].ErrorSeverity;
                        // "V" maps to Verify and "A" to Confirm. Because TradeState comes from the
                        // whole reply, every updated entry lands in the same state.
                        if ("V".Equals(orders[0].TradeState))
                        {
                            conditionalTrade.OrderList[0].TradeItem.TradeState = Trade.TradeOperationType.Verify;
                        }
                        else if ("A".Equals(orders[0].TradeState))
                        {
                            conditionalTrade.OrderList[0].TradeItem.TradeState = Trade.TradeOperationType.Confirm;
                        }
                        else
                        {
                            // Default in the event of unforseen response code
                            AssignTradeState(conditionalTrade.OrderList[0].TradeItem);
                        }

                        // The second and third entries are filled the same way only when the reply
                        // has that many records. Records past the third are ignored. More records
                        // than OrderList entries makes indexing throw into the catch.
                        if (orders.Count >= 2)
                        {
                            conditionalTrade.OrderList[1].TradeItem.OrderNumber = orders[1].OrderNumber;
                            if (orders[1].DollarValues != null)
                            {
                                conditionalTrade.OrderList[1].TradeItem.TotalCost = orders[1].DollarValues.TotalCost;
                                conditionalTrade.OrderList[1].TradeItem.NetProceeds = orders[1].DollarValues.NetProceeds;
                                conditionalTrade.OrderList[1].TradeItem.EstimatedCommission = orders[1].DollarValues.EstimatedCommission;
                            }
							conditionalTrade.OrderList[1].TradeItem.StatusMessage = orders[1].DataError;
							conditionalTrade.OrderList[1].TradeItem.TradeRequestStatus = orders[1].ErrorSeverity;
                            if ("V".Equals(orders[1].TradeState))
                            {
                                conditionalTrade.OrderList[1].TradeItem.TradeState = Trade.TradeOperationType.Verify;
                            }
                            else if ("A".Equals(orders[1].TradeState))
                            {
                                conditionalTrade.OrderList[1].TradeItem.TradeState = Trade.TradeOperationType.Confirm;
                            }
                            else
                            {
                                // Default in the event of unforseen response code
                                AssignTradeState(conditionalTrade.OrderList[1].TradeItem);
                            }
                        }
                        if (orders.Count >= 3)
                        {
                            conditionalTrade.OrderList[2].TradeItem.OrderNumber = orders[2].OrderNumber;
                            if (orders[2].DollarValues != null)
                            {
                                conditionalTrade.OrderList[2].TradeItem.TotalCost = orders[2].DollarValues.TotalCost;
                                conditionalTrade.OrderList[2].TradeItem.NetProceeds = orders[2].DollarValues.NetProceeds;
                                conditionalTrade.OrderList[2].TradeItem.EstimatedCommission = orders[2].DollarValues.EstimatedCommission;
                            }
							conditionalTrade.OrderList[2].TradeItem.StatusMessage = orders[2].DataError;
							conditionalTrade.OrderList[2].TradeItem.TradeRequestStatus = orders[2].ErrorSeverity;
                            if ("V".Equals(orders[2].TradeState))
                            {
                                conditionalTrade.OrderList[2].TradeItem.TradeState = Trade.TradeOperationType.Verify;
                            }
                            else if ("A".Equals(orders[2].TradeState))
                            {
                                conditionalTrade.OrderList[2].TradeItem.TradeState = Trade.TradeOperationType.Confirm;
                            }
                            else
                            {
                                // Default in the event of unforseen response code
                                AssignTradeState(conditionalTrade.OrderList[2].TradeItem);
                            }
                        }
                    }
                    // SUCCESS covers the whole reply even when single entries carry ERROR or
                    // WARNING. Per-entry problems show only in each entry's TradeRequestStatus and
                    // StatusMessage.
                    responseWrapper.Status = ResponseStatusCode.SUCCESS;
                    responseWrapper.Response = conditionalTrade;
                }
                // Both branches complete here. The ERROR branch only clears Response, so Status is
                // whatever the wrapper holds after ParseMauiStatus.
                asyncContext.Request.InvokeComplete(responseWrapper);
            }
            catch (Exception ex)
            {
                // Any failure while mapping is reported as ERROR with no Response. Entries updated
                // before the failure keep their new values, since they live on the caller's own
                // ConditionalTrade.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing conditional trade response", ex);
                responseWrapper.Status = ResponseStatusCode.ERROR;
                responseWrapper.Response = null;
                asyncContext.Request.InvokeComplete(responseWrapper);
            }
        }


        /// <summary>
        /// This is the failure callback for requests that are not replacements. Unlike the error
        /// paths in Execute, it neither echoes RequestParams nor sets ErrorMessage, and it logs no
        /// exception.
        /// </summary>
        protected void HandleConditionalTradeExceptionAsync(HttpServiceContext<ConditionalTrade, ResponseWrapper<ConditionalTrade>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error in conditional trade request");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<ConditionalTrade>(null) { Status = ResponseStatusCode.ERROR, Response = null });
        }
  }
}
