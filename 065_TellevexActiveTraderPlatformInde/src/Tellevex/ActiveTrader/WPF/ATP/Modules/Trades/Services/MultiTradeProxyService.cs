/*
 * Splits a batch of trades by account number and sends each account's trades to the imported
 * ITradeService as its own request. It completes the caller once every account has answered.
 * requestInflightCount holds the number of pending account requests, and while it is above zero
 * both entry points answer new calls Failed at once. The MultiTradeItem entry point pulls the
 * trade out of each item, runs the trade-list path on this same instance and returns the caller's
 * items with the batch status. Instances are not shared, so the busy check applies per importing
 * object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Trades.Services
{
    [Export(typeof(IMultiTradeProxyService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MultiTradeProxyService : IMultiTradeProxyService,
      IService<List<Trade>, ResponseWrapper<List<Trade>>>,
      IService<List<MultiTradeItem>, ResponseWrapper<List<MultiTradeItem>>>
    {
        ILog _logger;
        /// <summary>
        /// Request and wrapper of the trade batch being dispatched; replaced only when a call
        /// passes the busy check, and completed by the last account reply.
        /// </summary>
        Request<List<Trade>, ResponseWrapper<List<Trade>>> _request;
        Request<List<MultiTradeItem>, ResponseWrapper<List<MultiTradeItem>>> _requestMultiTrade;
        ResponseWrapper<List<Trade>> _responseWrapper;
        ResponseWrapper<List<MultiTradeItem>> _responseWrapperMultiTrade;

        ITradeService _multiTradeService;
        int requestInflightCount = 0;

        [ImportingConstructor]
        public MultiTradeProxyService([Import]ILog logger, [Import] ITradeService tradeService)
        {
            _logger = logger;
            _multiTradeService = tradeService;
        }

        public void Execute(Request<List<Trade>, ResponseWrapper<List<Trade>>> request)
        {
            // These fields are set after the busy check, so a rejected call leaves the
            // wrapper and request of the running batch untouched.
            int undispatched = 0;

            try
            {
                if (requestInflightCount > 0)
                {
                    ResponseWrapper<List<Trade>> busyWrapper = new ResponseWrapper<List<Trade>>(_logger);
                    busyWrapper.Response = null;
                    busyWrapper.Status = ResponseStatusCode.Failed;
                    request.InvokeComplete(busyWrapper);
                    return;
                }

                _request = request;
                _responseWrapper = new ResponseWrapper<List<Trade>>(_logger);

                // Each account is uniqe and can be populated on a separate thread
                Dictionary<string, List<Trade>> payloads = request.RequestParams.GroupBy(trade => trade.AccountData.Number).ToDictionary(
                                      group => group.Key,
                                      group => group.ToList<Trade>()
                                    );

                // An empty trade list yields no groups and is answered Failed. A trade with null
                // AccountData throws inside the GroupBy and is answered Failed from the catch.
                if (requestInflightCount == 0 && payloads != null && payloads.Count > 0)
                {
                    // The count is set to the full group count before any dispatch, so a reply
                    // that arrives inside Invoke cannot bring it to zero early. With three
                    // accounts, the third reply takes it from 1 to 0 and completes the caller.
                    requestInflightCount = payloads.Count;
                    // Counts groups not yet handed to the service, so the catch can take them off.
                    // If Invoke throws on the second of three, undispatched is 2 and the count
                    // drops from 3 to 1, leaving the first reply to complete the caller.
                    undispatched = payloads.Count;
                    foreach (string key in payloads.Keys)
                    {
                        Request<List<Trade>, ResponseWrapper<List<Trade>>> requestTrade =
                            new Request<List<Trade>, ResponseWrapper<List<Trade>>>(
                                    payloads[key],
                                    new Action<Response<List<Trade>, ResponseWrapper<List<Trade>>>>(OnMultiTradeResponseComplete)
                                );
                        requestTrade.Invoke((IService<List<Trade>, ResponseWrapper<List<Trade>>>)_multiTradeService);
                        undispatched--;
                    }
                }
                else
                {
                    _responseWrapper.Response = null;
                    _responseWrapper.Status = ResponseStatusCode.Failed;
                    request.InvokeComplete(_responseWrapper);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged; sub-requests never dispatched are dropped from the count
                // and the request is completed Failed once nothing is left pending.
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                // Only an exception raised after this request became the current batch touches the
                // shared count, so a throw from the busy reply cannot complete another caller's
                // batch.
                if (object.ReferenceEquals(_request, request))
                {
                    // Locks the same wrapper the replies lock, so this adjustment and the reply
                    // decrements do not interleave.
                    lock (_responseWrapper)
                    {
                        _responseWrapper.Status = ResponseStatusCode.Failed;
                        requestInflightCount -= undispatched;
                        if (requestInflightCount == 0)
                        {
                            _responseWrapper.Response = null;
                            request.InvokeComplete(_responseWrapper);
                        }
                    }
                }
            }

        }

        public void Execute(Request<List<MultiTradeItem>, ResponseWrapper<List<MultiTradeItem>>> requestMultiTrade)
        {
            // An overlapping call is answered Failed before the fields of the running batch are
            // replaced, so that batch still completes its own caller.
            if (requestInflightCount > 0)
            {
                ResponseWrapper<List<MultiTradeItem>> busyWrapper = new ResponseWrapper<List<MultiTradeItem>>(_logger);
                busyWrapper.Response = null;
                busyWrapper.Status = ResponseStatusCode.Failed;
                requestMultiTrade.InvokeComplete(busyWrapper);
                return;
            }

            _requestMultiTrade = requestMultiTrade;
            _responseWrapperMultiTrade = new ResponseWrapper<List<MultiTradeItem>>(_logger);

            List<Trade> trades = new List<Trade>();
            foreach(MultiTradeItem mti in requestMultiTrade.RequestParams)
            {
                trades.Add(mti.TradeItem);
            }

            Request<List<Trade>, ResponseWrapper<List<Trade>>> requestTrade =
                new Request<List<Trade>, ResponseWrapper<List<Trade>>>(
                        trades,
                        new Action<Response<List<Trade>, ResponseWrapper<List<Trade>>>>(OnMultiTradeMultiTradeItemResponseComplete)
                    );
            // Runs through this instance's trade-list Execute, so the trades are split by account
            // there and the busy check and count apply.
            requestTrade.Invoke((IService<List<Trade>, ResponseWrapper<List<Trade>>>)this);
        }

        void OnMultiTradeMultiTradeItemResponseComplete(Response<List<Trade>, ResponseWrapper<List<Trade>>> response)
        {
            lock (_responseWrapperMultiTrade)
            {
                // The status comes from the inner trade batch, including Failed when that batch
                // was rejected or threw.
                _responseWrapperMultiTrade.Status = response.Result.Status;
                // The caller gets back its own item list, not the trade list built from it.
                _responseWrapperMultiTrade.Response = _requestMultiTrade.RequestParams;
                _requestMultiTrade.InvokeComplete(_responseWrapperMultiTrade);
            }
        }

        void OnMultiTradeResponseComplete(Response<List<Trade>, ResponseWrapper<List<Trade>>> response)
        {
            lock (_responseWrapper)
            {
                // Only update error state once...
                if (_responseWrapper.Status != response.Result.Status && _responseWrapper.Status != ResponseStatusCode.Failed)
                {
                    _responseWrapper.Status = response.Result.Status;
                }

                // Replies Success, Failed, Success leave the status Failed, since a Failed status
                // is never replaced; the caller is completed with its original trade list by the
                // last pending reply.
                requestInflightCount--;
                if (requestInflightCount == 0)
                {
                    _responseWrapper.Response = _request.RequestParams;
                    _request.InvokeComplete(_responseWrapper);
                }
            }
        }

    }
}
