/*
 * Builds and posts subscription requests to the content gateway client and tears them down again.
 * Covered requests are streaming for one or many symbols, depth-of-book streaming, conflation
 * updates, and snapshot requests for option chains, option deliverables and filter record blocks.
 * Each request takes a fresh id from the shared `_requestCounter` and is recorded under that id,
 * in `_snapRequestIdMap`, `_optionChainRequestIdMap` or a request id list, before it is posted.
 * Unsubscribing works from cookies: it reads them from `_serviceCache` or takes them from the
 * caller, and drops a cache entry only when the gateway accepts the unsubscribe. Every method
 * except `UnSubscribeAll` does nothing while `IsConnected` is false.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using ActivFinancial.ContentPlatform.ContentGatewayApi;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using ActivFinancial.Middleware;
using ActivFinancial.Middleware.System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using ConflationParameters = ActivFinancial.ContentPlatform.ContentGatewayApi.ConflationParameters;
using GetEqualRequestParameters = ActivFinancial.ContentPlatform.ContentGatewayApi.GetEqual.RequestParameters;
using GetMultipleEqualRequestParameters = ActivFinancial.ContentPlatform.ContentGatewayApi.GetMultipleEqual.RequestParameters;

#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class ActivFinancialAdapter
    {
        /// <summary>
        /// Starts streaming of the symbol at the specified conflation level.
        /// </summary>
        /// <param name="symbol">Symbol to be subscribed.</param>
        /// <param name="conflation">Conflation level.</param>
        public void StartStreaming(string symbol, ConflationLevel conflation, bool isStreaming = true, int conflationInterval = 0, SnapMap snapMap = null)
        {
            // When disconnected the call returns silently: nothing is recorded and nothing is
            // logged.
            if (IsConnected)
            {
                var getEqualRequestParameters = new GetEqualRequestParameters();
                // The same flag combination, `(false, false, false, CallsAndPuts)`, is used by the
                // list overload, so single and multi-symbol subscriptions ask for the same request
                // blocks.
                getEqualRequestParameters.RequestBlockList = this.GetRequestBlockList(false, false, false, OptionTypes.CallsAndPuts);
                getEqualRequestParameters.ConflationParameters = this.GetConflationParameters(conflation);
                // The gateway symbol is the adapter's `_prefix` followed by the caller's symbol.
                // `StopStreaming` strips this prefix again to find cache keys.
                getEqualRequestParameters.SymbolId.Symbol = _prefix + symbol;

                // `isStreaming` picks the subscribe type: true sends `SubscribeStartFloat`, false
                // sends `SubscribeStart`.
                if (isStreaming)
                {
                    getEqualRequestParameters.SubscribeParameters.Type = SubscribeParameters.TypeEnum.SubscribeStartFloat;
                }
                else
                {
                    getEqualRequestParameters.SubscribeParameters.Type = SubscribeParameters.TypeEnum.SubscribeStart;
                }

                // Pre-increment means the first request after a counter value of 0 gets id 1. The
                // id is shared with every other request kind in this class.
                RequestId requestId = new RequestId(++_requestCounter);

                // Without a caller-supplied map, a fresh one is created that lists only this
                // symbol as streaming.
                if (snapMap == null)
                {
                    snapMap = new SnapMap { StreamingSymbolList = new List<string> { symbol } };
                }

                // The map is registered under the request id before the post, and it stays
                // registered whether or not the post succeeds.
                _snapRequestIdMap.Add(requestId, snapMap);

                // Both trace flags are re-read from configuration on each subscribe.
                // `StopStreaming` and `UpdateConflation` only read the stored values, so they
                // follow whatever the last subscribe call saw.
                _isDetailLog = ConfigLog.IsMaskEnabled(TraceMasks.MiddlewareApiCallbackDataDetail);
                _isSummaryLog = ConfigLog.IsMaskEnabled(TraceMasks.MiddlewareApiCallbackDataSummary);

                var statusCode = ContentGatewayClient.Equal.PostRequest(_contentGatewayClient, requestId, getEqualRequestParameters);
                // Success here only means the request was posted. The success trace is written
                // only when summary tracing is enabled, but failures are always logged as errors.
                if (statusCode == StatusCode.Success)
                {
                    if (_isSummaryLog)
                    {
                        CustomLog traceLog = new CustomLog(TraceMasks.MiddlewareApiCallbackDataSummary);
                        traceLog.MethodInfo = System.Reflection.MethodBase.GetCurrentMethod();
                        traceLog.Message = string.Format("Subscription is successful for symbol {0}", symbol);
                        Logger.Trace(traceLog);
                    }
                }
                else
                {
                    Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(),
                        string.Format("Subscription request failed for symbol {0} with status code: {1}", symbol, statusCode.ToString()));
                }
            }
        }

        /// <summary>
        /// Starts streaming for a list of symbols at the specified conflation level.
        /// </summary>
        /// <param name="symbolList">List of symbols to be subscribed.</param>
        /// <param name="conflation">Conflation level.</param>
        public void StartStreaming(List<string> symbolList, ConflationLevel conflation, bool isStreaming = true, int conflationInterval = 0, SnapMap snapMap = null)
        {
            // Same flow as the single-symbol overload, but it posts one `MultipleEqual` request
            // that carries every symbol.
            if (IsConnected)
            {
                // Start streaming for a single symbol if list contains only one symbol.
                if (symbolList.Count == 1)
                {
                    // A one-element list is routed to the single-symbol `Equal` request, passing
                    // along the same conflation, subscribe type and snap map.
                    StartStreaming(symbolList[0], conflation, isStreaming, 0, snapMap);
                    return;
                }

                // An empty list is not special-cased. It falls through here and posts a request
                // with an empty symbol list.
                var getMultipleEqualRequestParameters = new GetMultipleEqualRequestParameters();
                getMultipleEqualRequestParameters.RequestBlockList = this.GetRequestBlockList(false, false, false, OptionTypes.CallsAndPuts);

                getMultipleEqualRequestParameters.ConflationParameters = this.GetConflationParameters(conflation);

                List<SymbolId> symbolIdList = new List<SymbolId>();

                // Each symbol is prefixed the same way as in the single-symbol path. For example,
                // with prefix P, symbols A and B become PA and PB.
                foreach (string symbol in symbolList)
                {
                    symbolIdList.Add(new SymbolId(_prefix + symbol));
                }

                getMultipleEqualRequestParameters.SymbolIdList = symbolIdList;

                if (isStreaming)
                {
                    getMultipleEqualRequestParameters.SubscribeParameters.Type = SubscribeParameters.TypeEnum.SubscribeStartFloat;
                }
                else
                {
                    getMultipleEqualRequestParameters.SubscribeParameters.Type = SubscribeParameters.TypeEnum.SubscribeStart;
                }

                RequestId requestId = new RequestId(++_requestCounter);

                if (snapMap == null)
                {
                    // The default snap map refers to the caller's list object itself, so it is not
                    // a copy of it.
                    snapMap = new SnapMap { StreamingSymbolList = symbolList };
                }

                _snapRequestIdMap.Add(requestId, snapMap);

                _isDetailLog = ConfigLog.IsMaskEnabled(TraceMasks.MiddlewareApiCallbackDataDetail);
                _isSummaryLog = ConfigLog.IsMaskEnabled(TraceMasks.MiddlewareApiCallbackDataSummary);

                var statusCode = ContentGatewayClient.MultipleEqual.PostRequest(_contentGatewayClient, requestId, getMultipleEqualRequestParameters);
                if (statusCode == StatusCode.Success)
                {
                    if (_isSummaryLog)
                    {
                        CustomLog traceLog = new CustomLog(TraceMasks.MiddlewareApiCallbackDataSummary);
                        traceLog.MethodInfo = System.Reflection.MethodBase.GetCurrentMethod();
                        traceLog.Message = string.Format("Subscription is successful for symbols {0}", string.Join(",", symbolList.ToArray()));
                        Logger.Trace(traceLog);
                    }
                }
                else
                {
                    Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(),
                        string.Format("Subscription request failed for symbols {0} with status code: {1}", string.Join(",", symbolList.ToArray()), statusCode.ToString()));
                }
            }
        }

        /// <summary>
        /// Posts one time-conflated, floating subscription for a list of symbols. It does not take
        /// the request blocks from `GetRequestBlockList`; it builds its own single block here.
        /// </summary>
        public void StartDepthOfBookStreaming(List<string> symbolList, SnapMap snapMap = null)
        {
            if (IsConnected)
            {
                var requestBlockList = new List<RequestBlock>();
                // A single hand-built block, with flag bit 1 set and relationship id 0, makes up
                // the whole block list for this request.
                var request = new RequestBlock();
                request.Flags |= 1;
                request.RelationshipId = 0;
                requestBlockList.Add(request);

                var getMultipleEqualRequestParameters = new GetMultipleEqualRequestParameters();

                getMultipleEqualRequestParameters.RequestBlockList = requestBlockList;

                // Conflation does not come from a `ConflationLevel`. It always uses time
                // conflation, with the interval and the dynamic flag taken from the adapter's
                // `_depthOfBookConflationInterval` and `_isDynamicConflation` fields.
                getMultipleEqualRequestParameters.ConflationParameters = new ConflationParameters()
                {
                    Type = ConflationType.TimeConflation,
                    Interval = _depthOfBookConflationInterval,
                    ShouldEnableDynamicConflation = _isDynamicConflation
                };

                List<SymbolId> symbolIdList = new List<SymbolId>();

                foreach (string symbol in symbolList)
                {
                    symbolIdList.Add(new SymbolId(_prefix + symbol));
                }


                getMultipleEqualRequestParameters.SymbolIdList = symbolIdList;

                // There is no `isStreaming` option here; depth-of-book is always requested as
                // `SubscribeStartFloat`.
                getMultipleEqualRequestParameters.SubscribeParameters.Type = SubscribeParameters.TypeEnum.SubscribeStartFloat;

                _isDetailLog = ConfigLog.IsMaskEnabled(TraceMasks.MiddlewareApiCallbackDataDetail);
                _isSummaryLog = ConfigLog.IsMaskEnabled(TraceMasks.MiddlewareApiCallbackDataSummary);

                RequestId requestId = new RequestId(++_requestCounter);

                // As in `StartStreaming`, a missing snap map defaults to one naming the caller's
                // list, and it is registered before the post.
                if (snapMap == null)
                {
                    snapMap = new SnapMap { StreamingSymbolList = symbolList };
                }

                _snapRequestIdMap.Add(requestId, snapMap);

                var statusCode = ContentGatewayClient.MultipleEqual.PostRequest(_contentGatewayClient, requestId, getMultipleEqualRequestParameters);
                if (statusCode == StatusCode.Success)
                {
                    if (_isSummaryLog)
                    {
                        CustomLog traceLog = new CustomLog(TraceMasks.MiddlewareApiCallbackDataSummary);
                        traceLog.MethodInfo = System.Reflection.MethodBase.GetCurrentMethod();
                        traceLog.Message = string.Format("Subscription is successful for symbol {0}", string.Join(",", symbolList.ToArray()));
                        Logger.Trace(traceLog);
                    }
                }
                else
                {
                    Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(),
                        string.Format("Subscription request failed for symbol {0} with status code: {1}", string.Join(",", symbolList.ToArray()), statusCode.ToString()));
                }
            }
        }

        /// <summary>
        /// Unsubscribes a single symbol using a cookie supplied by the caller rather than one read
        /// from `_serviceCache`.
        /// </summary>
        public void StopDepthOfBookStreaming(string symbol, long subscriptionCookie)
        {
            if (IsConnected)
            {
                // A null or empty symbol, or a negative cookie, makes the call a no-op with
                // nothing logged.
                if (!string.IsNullOrEmpty(symbol) && subscriptionCookie >= 0)
                {
                    var symbolIdList = new List<SymbolId> { new SymbolId(_prefix + symbol) };
                    StatusCode statusCode = _contentGatewayClient.Unsubscribe(subscriptionCookie, symbolIdList);
                    if (statusCode == StatusCode.Success)
                    {
                        Logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Unsubscription request is successful for symbol {0}", symbol));
                        // Unlike `StopStreaming`, the cache entry is removed as soon as the
                        // unsubscribe succeeds, without checking `RefCount` or setting the item's
                        // state.
                        RemoveFromAdapterCache(symbol);
                    }
                    else
                    {
                        Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(),
                            string.Format("Unsubscription request failed for symbol {0} with status code: {1}", symbol, statusCode));
                    }
                }
            }
        }

        /// <summary>
        /// Stops streaming of the specified symbol.
        /// </summary>
        /// <param name="symbol">Symbol whose streaming has to stop.</param>
        public void StopStreaming(string symbol)
        {
            if (IsConnected)
            {
                // The cookie used for unsubscribing comes from the cache entry created when the
                // stream started. A symbol with no entry is ignored.
                SecurityCacheItem cacheItem = _serviceCache[symbol];
                if (cacheItem != null)
                {
                    // The unsubscribe call takes a list, so the prefixed symbol is wrapped in a
                    // one-element list.
                    List<SymbolId> symbolIdList = Enumerable.Repeat(new SymbolId(_prefix + symbol), 1).ToList();
                    StatusCode statusCode = _contentGatewayClient.Unsubscribe(cacheItem.Cookie, symbolIdList);

                    if (statusCode == StatusCode.Success)
                    {
                        if (_isSummaryLog)
                        {
                            CustomLog traceLog = new CustomLog(TraceMasks.MiddlewareApiCallbackDataSummary);
                            traceLog.MethodInfo = System.Reflection.MethodBase.GetCurrentMethod();
                            traceLog.Message = string.Format("Unsubscription request is successful for symbol {0}", symbol);
                            Logger.Trace(traceLog);
                        }

                        // The gateway unsubscribe is sent regardless of `RefCount`. The entry is
                        // marked `Unsubscribed` and removed only when `RefCount` is 0; otherwise
                        // it stays cached.
                        if (cacheItem.RefCount == 0)
                        {
                            cacheItem.State = CacheItemState.Unsubscribed;

                            RemoveFromAdapterCache(symbol);
                        }
                    }
                    else
                    {
                        // On failure the cache entry is left unchanged.
                        Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(),
                            string.Format("Unsubscription request failed for symbol {0} with status code: {1}", symbol, statusCode));
                    }
                }
            }
        }

        /// <summary>
        /// Stops streaming of the list of symbols.
        /// </summary>
        /// <param name="symbols">List of symbols to be unsubscribed.</param>
        public void StopStreaming(List<string> symbols)
        {
            if (IsConnected)
            {
                // Stop streaming if only one symbol present in the list.
                if (symbols.Count == 1)
                {
                    // A one-element list is handed to the single-symbol overload, which logs the
                    // same way.
                    StopStreaming(symbols[0]);
                    return;
                }

                // Symbols are grouped by their subscription cookie so that each cookie gets
                // exactly one `Unsubscribe` call. For example, A and B under cookie 5 and C under
                // cookie 7 give two calls: 5 with [A, B] and 7 with [C].
                Dictionary<long, List<SymbolId>> cookieSymbolMap = new Dictionary<long, List<SymbolId>>();

                foreach (string symbol in symbols)
                {
                    SecurityCacheItem cacheItem = _serviceCache[symbol];

                    // Symbols that have no cache entry are skipped and never reach the gateway.
                    if (cacheItem != null)
                    {
                        List<SymbolId> symbolList = null;
                        if (cookieSymbolMap.TryGetValue(cacheItem.Cookie, out symbolList))
                        {
                            symbolList.Add(new SymbolId(_prefix + symbol));
                        }
                        else
                        {
                            symbolList = new List<SymbolId> { new SymbolId(_prefix + symbol) };

                            cookieSymbolMap.Add(cacheItem.Cookie, symbolList);
                        }
                    }
                }

                foreach (var kvp in cookieSymbolMap)
                {
                    // Each cookie group succeeds or fails on its own, so one failed group does not
                    // stop the remaining groups from being unsubscribed.
                    StatusCode statusCode = _contentGatewayClient.Unsubscribe(kvp.Key, kvp.Value);

                    if (statusCode == StatusCode.Success)
                    {
                        if (_isSummaryLog)
                        {
                            CustomLog traceLog = new CustomLog(TraceMasks.MiddlewareApiCallbackDataSummary);
                            traceLog.MethodInfo = System.Reflection.MethodBase.GetCurrentMethod();
                            // The trace shows symbols without the gateway prefix. The error
                            // message below shows them with the prefix.
                            traceLog.Message = string.Format("Unsubscription request is successful for symbols {0}", string.Join(",", kvp.Value.Select(s => s.Symbol.Substring(_prefix.Length)).ToArray()));
                            Logger.Trace(traceLog);
                        }
                        foreach (SymbolId symbolId in kvp.Value)
                        {
                            string symbol = symbolId.Symbol;

                            // The `SymbolId` holds the prefixed name, so the prefix is removed to
                            // get back the `_serviceCache` key. For example, with prefix P, PA
                            // becomes A.
                            if (symbol.StartsWith(_prefix))
                            {
                                symbol = symbol.Substring(_prefix.Length);
                            }

                            // As in the single-symbol path, only entries whose `RefCount` is 0 are
                            // marked `Unsubscribed` and removed.
                            if (_serviceCache[symbol].RefCount == 0)
                            {
                                _serviceCache[symbol].State = CacheItemState.Unsubscribed;

                                RemoveFromAdapterCache(symbol);
                            }
                        }
                    }
                    else
                    {
                        Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(),
                            string.Format("Unsubscription request failed for symbols {0} with status code: {1}",
                                string.Join(",", kvp.Value.Select(s => s.Symbol).ToArray()), statusCode.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Updates the adapter about the conflation level change for a subscribed symbol.
        /// </summary>
        /// <param name="symbol">Symbol whose conflation has been changed.</param>
        /// <param name="cookie">Cookie corresponds to the symbol stream.</param>
        /// <param name="conflation">Conflation level.</param>
        public void UpdateConflation(string symbol, long cookie, ConflationLevel conflation)
        {
            // Changes conflation on an existing stream, identified by its cookie. The symbol is
            // used only to find the cache entry whose state is updated.
            if (IsConnected)
            {
                ActivFinancial.ContentPlatform.ContentGatewayApi.ConflationParameters conflationParameters = this.GetConflationParameters(conflation);

                // The level is turned into gateway parameters by the same
                // `GetConflationParameters` helper that `StartStreaming` uses.
                StatusCode status = _contentGatewayClient.UpdateSubscriptionConflationParameters(cookie, conflationParameters);
                if (status == StatusCode.Success)
                {
                    if (_isSummaryLog)
                    {
                        CustomLog traceLog = new CustomLog(TraceMasks.MiddlewareApiCallbackDataSummary);
                        traceLog.MethodInfo = System.Reflection.MethodBase.GetCurrentMethod();
                        traceLog.Message = "Update conflation request is successful";
                        Logger.Trace(traceLog);
                    }
                    // After a successful update the cache entry is set back to `Streaming`. On
                    // failure its state is not touched.
                    _serviceCache[symbol].State = CacheItemState.Streaming;
                }
                else
                {
                    Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Update conflation request failed status code: {0}", status.ToString()));
                }
            }
        }

        /// <summary>
        /// Delegates directly to the gateway client. There is no `IsConnected` check and no cache
        /// cleanup here.
        /// </summary>
        public void UnSubscribeAll()
        {
            _contentGatewayClient.UnsubscribeAll();
        }

        /// <summary>
        /// Requests snapshot for option chain from the middleware.
        /// </summary>
        public void GetOptionChainSnap(OptionChainRequest optionChainRequest, Action<string> callback)
        {
            // Posts a one-time `SubscribeStart` request for an option chain. It records the
            // request so it can be matched to its id, and attaches the caller's completion
            // callback to the option-chain cache entry for the request key.
            if (IsConnected)
            {
                var symbol = optionChainRequest.RequestSymbol;
                var optionType = optionChainRequest.OptionType;

                var getEqualRequestParameters = new GetEqualRequestParameters();

                // An exchange code of exactly "O" sets the future flag to false; any other code
                // sets it to true. The flag is passed to `GetRequestBlockList` along with the
                // requested option type.
                var exchangeCode = GetOptionEchangeCode(symbol);
                var isFuture = !string.Equals(exchangeCode, "O");
                getEqualRequestParameters.RequestBlockList = this.GetRequestBlockList(true, false, isFuture, optionType);

                getEqualRequestParameters.SymbolId.Symbol = _prefix + optionChainRequest.RequestSymbol;

                getEqualRequestParameters.SubscribeParameters.Type = SubscribeParameters.TypeEnum.SubscribeStart;

                RequestId requestId = new RequestId(++_requestCounter);

                // The id-to-request map is written under a lock on the map itself. The indexer
                // overwrites any existing entry for the same id.
                lock (_optionChainRequestIdMap)
                {
                    _optionChainRequestIdMap[requestId] = optionChainRequest;
                }

                // These counters are fields shared by the adapter, not per request. Starting a new
                // option-chain snap resets them, including any counts left over from an earlier
                // request.
                goodSymbols = 0;
                badSymbols = 0;

                goodSymbolsOld = 0;
                badSymbolsOld = 0;

                StatusCode statusCode = ContentGatewayClient.Equal.PostRequest(_contentGatewayClient, requestId, getEqualRequestParameters);

                // The callback is attached after the post and whatever the post's status, so it is
                // set even when the request was rejected.
                _serviceOptionChainCache[optionChainRequest.RequestKey].ResponseCompleteCallback = callback;

                if (statusCode == StatusCode.Success)
                {
                    if (_isSummaryLog)
                    {
                        CustomLog traceLog = new CustomLog(TraceMasks.MiddlewareApiCallbackDataSummary);
                        traceLog.MethodInfo = System.Reflection.MethodBase.GetCurrentMethod();
                        traceLog.Message = string.Format("Option chain snap request is successful for symbol {0} optionType {1}", symbol, optionType);
                        Logger.Trace(traceLog);
                    }
                }
                else
                {
                    Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(),
                        string.Format("Option chain snap request failed for symbol {0} with status code: {1}", symbol, statusCode.ToString()));
                }
            }
        }

        /// <summary>
        /// Requests snapshot for deliverables from the middleware.
        /// </summary>
        private void GetOptionDeliverables(string symbol)
        {
            // The symbol is sent exactly as given, without `_prefix`, so callers must pass the
            // full gateway symbol.
            if (IsConnected)
            {
                var getEqualRequestParameters = new GetEqualRequestParameters();

                // The second `GetRequestBlockList` flag is true only here, which sets these blocks
                // apart from the streaming and option-chain requests.
                getEqualRequestParameters.RequestBlockList = this.GetRequestBlockList(false, true, false, OptionTypes.CallsAndPuts);

                getEqualRequestParameters.SymbolId.Symbol = symbol;

                getEqualRequestParameters.SubscribeParameters.Type = SubscribeParameters.TypeEnum.SubscribeStart;

                RequestId requestId = new RequestId(++_requestCounter);
                // The request id is recorded under a lock on the list before posting, so the id is
                // already tracked when the post happens.
                lock (_optionDeliverablesRequestIdList)
                {
                    _optionDeliverablesRequestIdList.Add(requestId);
                }

                StatusCode statusCode = ContentGatewayClient.Equal.PostRequest(_contentGatewayClient, requestId, getEqualRequestParameters);

                if (statusCode == StatusCode.Success)
                {
                    if (_isSummaryLog)
                    {
                        CustomLog traceLog = new CustomLog(TraceMasks.MiddlewareApiCallbackDataSummary);
                        traceLog.MethodInfo = System.Reflection.MethodBase.GetCurrentMethod();
                        traceLog.Message = string.Format("Option deliverables snap request is successful for symbol {0}", symbol);
                        Logger.Trace(traceLog);
                    }
                }
                else
                {
                    Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(),
                        string.Format("Option deliverables snap request failed for symbol {0} with status code: {1}", symbol, statusCode.ToString()));
                }
            }
        }

        /// <summary>
        /// Subscribes `recordBlocks` numbered filter records for one symbol in a single
        /// `MultipleEqual` floating request. The callback is attached to the filters cache entry
        /// for that symbol.
        /// </summary>
        public void SubscribeFilters(string symbol, int recordBlocks, Action<string> callback)
        {
            if (IsConnected)
            {
                var symbolIdList = new List<SymbolId>();
                // A symbol with no dot gets ".US" appended. A symbol that already has a dot is
                // used as it is.
                var extenstion = symbol.Contains(".") ? string.Empty : ".US";
                // Ids take the form index#symbol+suffix, with indexes from 0 to `recordBlocks` -
                // 1. For example, ABC with 3 blocks gives 0#ABC.US, 1#ABC.US and 2#ABC.US. A
                // `recordBlocks` of zero or less produces an empty list. No `_prefix` is added.
                for (var i = 0; i < recordBlocks; i++)
                {
                    symbolIdList.Add(new SymbolId(string.Format("{0}#{1}{2}", i, symbol, extenstion)));
                }

                var getMultipleEqualRequestParameters = new GetMultipleEqualRequestParameters();
                // These request blocks come from `GetFiltersBlockList` rather than
                // `GetRequestBlockList`, and no conflation parameters are set.
                getMultipleEqualRequestParameters.RequestBlockList = GetFiltersBlockList();

                getMultipleEqualRequestParameters.SymbolIdList = symbolIdList;

                getMultipleEqualRequestParameters.SubscribeParameters.Type = SubscribeParameters.TypeEnum.SubscribeStartFloat;

                RequestId requestId = new RequestId(++_requestCounter);
                // The id goes into `_filtersRequestIdList` under a lock on the list, before the
                // post.
                lock (_filtersRequestIdList)
                {
                    _filtersRequestIdList.Add(requestId);
                }

                StatusCode statusCode = ContentGatewayClient.MultipleEqual.PostRequest(_contentGatewayClient, requestId, getMultipleEqualRequestParameters);

                // The cache entry is keyed by the caller's plain symbol, not the suffixed ids. The
                // callback is set whether the post succeeded or not.
                _serviceFiltersCache[symbol].ResponseCompleteCallback = callback;

                if (statusCode == StatusCode.Success)
                {
                    Logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Filters request is successful for symbol {0}", symbol));
                }
                else
                {
                    Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(),
                        string.Format("Filters request failed for symbol {0} with status code: {1}", symbol, statusCode.ToString()));
                }
            }
        }
    }
}
