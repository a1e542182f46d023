/*
 * Handles Activ content-gateway responses for the adapter's real-time callback and routes each
 * response block into the adapter's caches, using the request id to pick the path. Option-chain
 * requests build OptionLeg entries and option-root data, deliverables requests update matching
 * option roots, and filter requests fill FilterCacheItem lists through ProcessFiltersFieldData.
 * All other requests go through the per-symbol AdapterCacheItem, which holds snapshot blocks until
 * the security type is known. When a response is complete, the request id is taken out of its
 * tracking collection and the waiting cache item is finished: callbacks fire, quotes are shared
 * with the SecurityCacheItem, cached ticks are replayed and the SnapMap is released.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using ActivFinancial.ContentPlatform.ContentGatewayApi;
using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using ActivFinancial.Middleware;
using ActivFinancial.Middleware.FieldTypes;
using ActivFinancial.Middleware.System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class ActivFinancialAdapter
    {
        public partial class RealTimeResponsesCallback : RealtimeResponsesCallbackAdapter
        {
            #region Private methods

            /// <summary>
            /// This is a callback events handler which is called on response arrival
            /// </summary>
            /// <param name="response">The response</param>
            /// <param name="responseParameters">The response parameters</param>
            private void ProcessResponse(HeapMessage response, RealtimeResponseParameters responseParameters)
            {
                // clientSymbol and responseKey are declared outside the loop, so after it ends
                // they still hold the last block's values; the completion logic below relies on
                // that clientSymbol (it stays empty if the list had no blocks).
                string clientSymbol = string.Empty;
                string responseKey = string.Empty;
                // The subscription cookie is the same for every block in the response, so it is
                // read once and stored on whichever cache item a relationship-0 block belongs to.
                long cookie = responseParameters.SubscriptionCookie;

                foreach (ResponseBlock responseBlock in responseParameters.ResponseBlockList)
                {
                    // Requested symbols may carry the adapter's prefix; it is stripped so the
                    // symbol matches the cache keys, e.g. with prefix "X" the symbol "XABC"
                    // becomes "ABC".
                    clientSymbol = responseBlock.RequestedKey.Symbol.ToString();
                    if (clientSymbol.StartsWith(_afAdapter._prefix))
                    {
                        clientSymbol = clientSymbol.Substring(_afAdapter._prefix.Length);
                    }
                    // responseKey is the key the gateway actually resolved, which can differ from
                    // the requested symbol; it is used to detect several requested symbols that
                    // resolve to the same key.
                    responseKey = responseBlock.ResponseKey.Symbol;
                    int relationshipId = responseBlock.RelationshipId;

                    // Invalid blocks skip all cache updates and go to the else branch, which only
                    // records the failure.
                    if (responseBlock.IsValidResponse())
                    {
                        #region OPRA Equity Options
                        // Request ids are checked in a fixed order (option chain, option
                        // deliverables, filters, then everything else), so an id found in an
                        // earlier collection is never handled by a later branch.
                        if (_afAdapter._optionChainRequestIdMap.ContainsKey(response.RequestId))
                        {
                            var request = _afAdapter._optionChainRequestIdMap[response.RequestId];
                            OptionsCacheItem cacheItem = null;
                            // The chain cache item is found through the request's RequestKey; if
                            // the request entry is null, cacheItem stays null and the block is
                            // ignored.
                            if (request != null) cacheItem = _afAdapter._serviceOptionChainCache[request.RequestKey];

                            if (cacheItem != null)
                            {
                                // Blocks under any of these six relationship ids are treated as
                                // individual option contracts and may become legs of the chain.
                                if (responseBlock.RelationshipId == RELATIONSHIP_ID_STANDARD_OPTION
                                    || responseBlock.RelationshipId == RELATIONSHIP_ID_NBBO_STANDARD_OPTION
                                    || responseBlock.RelationshipId == RELATIONSHIP_ID_MINI_OPTION
                                    || responseBlock.RelationshipId == RELATIONSHIP_ID_NBBO_MINI_OPTION
                                    || responseBlock.RelationshipId == RELATIONSHIP_ID_JUMBO_OPTION
                                    || responseBlock.RelationshipId == RELATIONSHIP_ID_NBBO_JUMBO_OPTION)
                                {
                                    // Exchange has to be converted before it can be checked for in the option's symbol
                                    string exchange = _afAdapter.GetOptionEchangeCode(clientSymbol);
                                    // added decides whether this contract counts toward
                                    // goodSymbols or badSymbols, which are logged at the end of
                                    // the method.
                                    bool added = false;

                                    // Only contracts whose response symbol ends with "." plus the
                                    // mapped exchange code are kept; contracts listed on other
                                    // exchanges are counted as ignored.
                                    if (responseBlock.ResponseKey.Symbol.EndsWith(String.Format(".{0}", MapFPSExchangeCodeToActivExchangeCode(exchange))))
                                    {
                                        OptionLeg optionLeg = new OptionLeg();

                                        // UsEquityOptionHelper parses the response symbol into
                                        // root, expiration, put/call type and strike, which feed
                                        // both the leg and the contract string.
                                        UsEquityOptionHelper oih = new UsEquityOptionHelper(responseBlock.ResponseKey.Symbol);

                                        ActivFinancial.Middleware.FieldTypes.Date dt = oih.ExpirationDate;
                                        optionLeg.ExpirationDate = new DateTime(dt.Year, dt.Month, dt.Day);

                                        // Test to see if the option expiration date is equal to or beyond the current date.
                                        // If not then leave this option out of the option chain.
                                        if (DateTime.Today.CompareTo(optionLeg.ExpirationDate) <= 0)
                                        {
                                            // The contract string is "-" + root + two-digit year +
                                            // two-digit month + two-digit day + P or C + strike;
                                            // options expiring today still pass, since CompareTo
                                            // returns 0 for equal dates.
                                            StringBuilder sb = new StringBuilder();
                                            sb.Append("-");
                                            sb.Append(oih.Root);
                                            // Substring(2) on the four-digit year leaves its last
                                            // two digits.
                                            sb.Append(dt.Year.ToString().Substring(2));
                                            sb.Append(dt.Month.ToString("00"));
                                            sb.Append(dt.Day.ToString("00"));
                                            // The put/call letter is chosen by comparing the
                                            // enum's string name, so any type other than the put
                                            // value is written as a call.
                                            sb.Append(oih.OptionType.ToString().Equals("OptionTypePut") ? "P" : "C");
                                            sb.Append(oih.StrikePrice);

                                            // The same string is used as the leg's Contract and
                                            // the option quote's symbol, which ties the leg to its
                                            // quote.
                                            optionLeg.Contract = sb.ToString();
                                            optionLeg.Strike = oih.StrikePrice.Double;
                                            optionLeg.SubType = oih.OptionType.ToString().Equals("OptionTypePut") ? "Put" : "Call";
                                            optionLeg.ContractRoot = oih.Root;

                                            // The root comes from roots already held in the chain
                                            // cache item; if none is found, the leg keeps its
                                            // default IsAdjustedOption value.
                                            optionLeg.Root = cacheItem.GetOptionRoot(oih.Root);

                                            if (optionLeg.Root != null)
                                            {
                                                optionLeg.IsAdjustedOption = CheckIsAdjustedOption(optionLeg.Root.ContractType);
                                            }

                                            // Each chain leg is built as a single-contract leg
                                            // with a buy ratio of 1.
                                            optionLeg.BuyRatio = 1;

                                            // A fresh Quote is made per leg and filled from this
                                            // block's field data; the true argument marks it as an
                                            // option quote.
                                            Quote optionQuote = new Quote();
                                            optionQuote.Security.Symbol = sb.ToString();
                                            optionQuote.Security.Type = SecurityType.Option;
                                            optionLeg.OptionQuote = optionQuote;

                                            ProcessFieldData(responseBlock.FieldData, String.Empty, optionQuote, true);

                                            cacheItem.OptionChain.Add(optionLeg);

                                            added = true;
                                        }
                                    }

                                    // Every block under the option relationship ids is counted
                                    // once, as good if a leg was added and as ignored if the
                                    // exchange or expiration check rejected it.
                                    if (added)
                                    {
                                        _afAdapter.goodSymbols++;
                                    }
                                    else
                                    {
                                        _afAdapter.badSymbols++;
                                    }
                                }
                                else if (108 == responseBlock.RelationshipId
                                    || 107 == responseBlock.RelationshipId)
                                {
                                    // Blocks under relationship ids 107 or 108 carry data for an
                                    // option root, looked up by the response symbol and handed to
                                    // UpdateOptionRootAndDeliverables together with the
                                    // relationship id.
                                    var optionRoot = cacheItem.GetOptionRoot(responseBlock.ResponseKey.Symbol);
                                    UpdateOptionRootAndDeliverables(responseBlock.FieldData, optionRoot, responseBlock.RelationshipId, responseBlock.ResponseKey.Symbol);
                                }
                            }
                        }
                        else if (_afAdapter._optionDeliverablesRequestIdList.Contains(response.RequestId))
                        {
                            // The root key is the part of the symbol before the first '.', e.g.
                            // "ABC.X" gives "ABC".
                            var keySymbol = clientSymbol.Substring(0, clientSymbol.IndexOf('.'));

                            // The same root key can appear in more than one cached chain, so every
                            // matching root is updated.
                            var optionRoots = (from opts in _afAdapter._serviceOptionChainCache.Values
                                        from root in opts.OptionRoots
                                        where (root.Key.Equals(keySymbol))
                                        select root.Value)
                                        .Distinct().ToList();

                            // Distinct keeps a root object that appears in several chains from
                            // being updated more than once; null roots are skipped.
                            foreach (var optionRoot in optionRoots)
                            {
                                if (optionRoot != null)
                                {
                                    UpdateOptionRootAndDeliverables(responseBlock.FieldData, optionRoot, responseBlock.RelationshipId, null);
                                }
                            }
                        }
                        #endregion  OPRA Equity Options
                        #region Filters
                        else if (_afAdapter._filtersRequestIdList.Contains(response.RequestId))
                        {
                            // The full Activ filter symbol is kept for the FilterQuoteItems, while
                            // clientSymbol is converted to the shorter key used by
                            // _serviceFiltersCache.
                            var filterRequestSymbol = clientSymbol;
                            clientSymbol = GetOriginalFilterSymbol(clientSymbol);

                            // The result is null-checked before use, so a filter response with no
                            // matching cache entry is dropped.
                            FilterCacheItem filterQuoteCache = _afAdapter._serviceFiltersCache[clientSymbol];

                            if(filterQuoteCache != null)
                            {
                                // The cookie is saved before the field data is processed, and
                                // isUpdate is false because this path handles the initial
                                // response.
                                filterQuoteCache.Cookie = cookie;
                                ProcessFiltersFieldData(responseBlock.FieldData, filterQuoteCache, filterRequestSymbol, false);
                            }
                        }
                        #endregion Filters
                        #region "support existing sec, snap sec and snap or"
                        else
                        {
                            // TryGetValue leaves either item null when the symbol is not cached,
                            // and later steps check for null before using them.
                            SecurityCacheItem cacheItem;
                            _afAdapter._serviceCache.TryGetValue(clientSymbol, out cacheItem);
                            DepthOfBookCacheItem depthOfBook;
                            _afAdapter._serviceDepthOfBookCache.TryGetValue(clientSymbol, out depthOfBook);

                            // Relationship 0 blocks store the subscription cookie: on table 57 it
                            // goes to the depth-of-book item if one exists, and otherwise to the
                            // security cache item.
                            if (relationshipId == 0)
                            {
                                if (responseBlock.ResponseKey.TableNumber == 57 && depthOfBook != null)
                                {
                                    depthOfBook.Cookie = cookie;
                                }
                                else if (cacheItem != null)
                                {
                                    cacheItem.Cookie = cookie;
                                }
                            }

                            // Each requested symbol gets an AdapterCacheItem on first sight, so
                            // the steps below can assume one exists.
                            AdapterCacheItem adapterCacheItem;
                            if (!_afAdapter._requestSymbolCache.TryGetValue(clientSymbol, out adapterCacheItem))
                            {
                                adapterCacheItem = new AdapterCacheItem(clientSymbol);
                                _afAdapter._requestSymbolCache.Add(clientSymbol, adapterCacheItem);
                            }

                            // Blocks are processed only when the symbol is not the item's alias;
                            // once a symbol is aliased to a shared item, its blocks only have
                            // their response keys recorded.
                            if (clientSymbol != adapterCacheItem.AliasSymbol)
                            {
                                if (relationshipId == RELATIONSHIP_ID_8000 || relationshipId == 0)    // basic responses for composite symbols
                                {
                                    if (relationshipId == 0)
                                    {
                                        // If a different requested symbol already resolved to the
                                        // same response key, this symbol is pointed at that
                                        // existing AdapterCacheItem and marked as its alias, so
                                        // both share one quote.
                                        if (_afAdapter._responseKeyCache.ContainsKey(responseKey))
                                        {
                                            _afAdapter._requestSymbolCache[clientSymbol] = _afAdapter._responseKeyCache[responseKey];
                                            _afAdapter._requestSymbolCache[clientSymbol].AliasSymbol = clientSymbol;
                                            // continue skips this block's processing and its
                                            // ResponseKeysMap entry, because the shared item
                                            // already has them from the first symbol.
                                            continue;
                                        }

                                        // The first symbol to resolve a response key is registered
                                        // here, so later symbols with the same key find it.
                                        _afAdapter._responseKeyCache.Add(responseKey, _afAdapter._requestSymbolCache[clientSymbol]);
                                    }

                                    if (adapterCacheItem.State == AdapterCacheState.None)    // First subsequent snapshot response for NBBO
                                    {
                                        ProcessResponseBlock(adapterCacheItem.Quote, responseBlock);
                                    }
                                    else
                                    {
                                        #region Existing functionality
                                        // Table 57 blocks build a depth-of-book snapshot; they are
                                        // applied only when a depth-of-book cache item exists for
                                        // the symbol.
                                        if (responseBlock.ResponseKey.TableNumber == 57)
                                        {
                                            if (depthOfBook != null)
                                            {
                                                depthOfBook.State = CacheItemState.Streaming;
                                                adapterCacheItem.State = ActivFinancialAdapter.AdapterCacheState.SnapshotComplete;

                                                // The validator is loaded with this block's fields;
                                                // field 1146 supplies the row count and field 1147
                                                // the column count, each 0 when the field has no
                                                // value.
                                                _fieldListValidator.Initialize(responseBlock.FieldData);
                                                FieldListValidator.Field field = _fieldListValidator.GetField(1146);
                                                int rowCount = (field.FieldType != null ? (int)((ActivFinancial.Middleware.FieldTypes.UInt)field.FieldType).Value : 0);

                                                field = _fieldListValidator.GetField(1147);
                                                int columnCount = (field.FieldType != null ? (int)((ActivFinancial.Middleware.FieldTypes.UInt)field.FieldType).Value : 0);

                                                // A new DepthOfBook replaces any previous one and is
                                                // sized before cells are written, so each later
                                                // field update lands inside the grid.
                                                adapterCacheItem.DepthOfBookData = new DepthOfBook(clientSymbol);
                                                adapterCacheItem.DepthOfBookData.Initialize(rowCount, columnCount);

                                                foreach (FieldListValidator.Field fieldDobTab in _fieldListValidator)
                                                {
                                                    UpdateDepthOfBook(adapterCacheItem.DepthOfBookData, fieldDobTab);
                                                }
                                                // Color groups are recomputed only after every field
                                                // has been applied, so they reflect the whole book.
                                                adapterCacheItem.DepthOfBookData.UpdateColorGroups();
                                            }
                                        }
                                        else if (SetSecurityTypeAndScCode(adapterCacheItem.Quote, responseBlock))
                                        {
                                            // Once SetSecurityTypeAndScCode succeeds, the type is
                                            // known and buffered blocks can be applied to the
                                            // quote.
                                            adapterCacheItem.State = ActivFinancialAdapter.AdapterCacheState.TypeIdentified;

                                            // Buffered blocks are replayed in arrival order before
                                            // the current block, then cleared so they are not
                                            // applied twice.
                                            if (adapterCacheItem.SnapResponseBlockList.Count > 0)
                                            {
                                                foreach (ResponseBlock block in adapterCacheItem.SnapResponseBlockList)
                                                {
                                                    ProcessResponseBlock(adapterCacheItem.Quote, block);
                                                }
                                                adapterCacheItem.SnapResponseBlockList.Clear();
                                            }

                                            // The block that identified the type is itself
                                            // processed last, after the earlier buffered ones.
                                            ProcessResponseBlock(adapterCacheItem.Quote, responseBlock);
                                        }
                                        else
                                        {
                                            // Cache response blocks until the first 2204 response block is processed.
                                            // This is because we need to get the Security Type before we know where to store the quote item.
                                            adapterCacheItem.SnapResponseBlockList.Add(responseBlock);
                                        }
                                        #endregion Existing functionality
                                    }
                                }
                                else
                                {
                                    // Blocks under other relationship ids are applied at once
                                    // while the item is still in state None, and buffered
                                    // otherwise until the basic block identifies the type.
                                    if (adapterCacheItem.State == AdapterCacheState.None)
                                    {
                                        ProcessResponseBlock(adapterCacheItem.Quote, responseBlock);
                                    }
                                    else
                                    {
                                        // These buffered blocks are flushed by the type-identified
                                        // branch above when a later basic block arrives.
                                        adapterCacheItem.SnapResponseBlockList.Add(responseBlock);
                                    }
                                }
                            }

                            // Cache the ResponseKey
                            if (!adapterCacheItem.ResponseKeysMap.ContainsKey(relationshipId))
                            {
                                // Only the first response key seen per relationship id is kept;
                                // the key under relationship 0 is later used to convert the
                                // quote's timestamps.
                                adapterCacheItem.ResponseKeysMap.Add(relationshipId, responseKey);
                            }
                        }
                        #endregion "support existing sec, snap sec and snap or"
                    }
                    else
                    {
                        // A symbol is marked invalid only when its basic (relationship 0) block
                        // fails; the completion step then gives it a placeholder quote.
                        if (0 == relationshipId)
                        {
                            _afAdapter._invalidSymbols.Add(clientSymbol);
                        }

                        // For filter requests the cache entry is flagged invalid instead of being
                        // removed, so callers can still see it.
                        if (_afAdapter._filtersRequestIdList.Contains(response.RequestId))
                        {
                            clientSymbol = GetOriginalFilterSymbol(clientSymbol);
                            var cacheItem = _afAdapter._serviceFiltersCache[clientSymbol];

                            if (cacheItem != null)
                            {
                                cacheItem.IsValidSymbol = false;
                            }
                        }
                    }
                }

                // Completion work runs once per complete response, after all of its blocks have
                // been applied above.
                if (response.IsCompleteResponse())
                {
                    // For option chains, the request id is removed, the invalid mark on
                    // clientSymbol (taken from the last block) is cleared, and then the chain's
                    // completion callback runs.
                    if (_afAdapter._optionChainRequestIdMap.ContainsKey(response.RequestId))
                    {
                        var request = _afAdapter._optionChainRequestIdMap[response.RequestId];
                        if (_afAdapter._isSummaryLog)
                        {
                            var log = new CustomLog(TraceMasks.PriceServer);
                            log.MethodInfo = MethodBase.GetCurrentMethod();
                            log.Message = string.Format("Option snap response complete for symbol {0} optionType {1}",
                                request.RequestSymbol, request.OptionType);
                            _afAdapter.Logger.Trace(log);
                        }

                        // Removal is done under a lock on the map so it is serialized with any
                        // other code that locks the same object.
                        lock (_afAdapter._optionChainRequestIdMap)
                        {
                            _afAdapter._optionChainRequestIdMap.Remove(response.RequestId);
                        }

                        if (_afAdapter._invalidSymbols.Contains(clientSymbol))
                        {
                            _afAdapter._invalidSymbols.Remove(clientSymbol);
                        }

                        // The callback runs after the request id is removed, so the request is no
                        // longer tracked by the time the callback starts.
                        _afAdapter._serviceOptionChainCache[request.RequestKey].ResponseCompleteCallback(request.RequestKey);
                    }
                    else if (_afAdapter._optionDeliverablesRequestIdList.Contains(response.RequestId))
                    {
                        // Deliverables responses need no finishing step beyond logging and
                        // dropping the request id.
                        if (_afAdapter._isSummaryLog)
                        {
                            var log = new CustomLog(TraceMasks.PriceServer);
                            log.MethodInfo = MethodBase.GetCurrentMethod();
                            log.Message = string.Format("Option deliverables response complete for symbol {0}", clientSymbol);
                            _afAdapter.Logger.Trace(log);
                        }

                        // Locks on the list itself, in the same way as the option-chain map above.
                        lock (_afAdapter._optionDeliverablesRequestIdList)
                        {
                            _afAdapter._optionDeliverablesRequestIdList.Remove(response.RequestId);
                        }
                    }
                    else if (_afAdapter._filtersRequestIdList.Contains(response.RequestId))
                    {
                        // The filter request id is released and the item switched to Streaming
                        // only if a cache entry exists for the symbol, and the completion callback
                        // fires after that.
                        var cacheItem = _afAdapter._serviceFiltersCache[clientSymbol];

                        if (cacheItem != null)
                        {
                            lock (_afAdapter._filtersRequestIdList)
                            {
                                _afAdapter._filtersRequestIdList.Remove(response.RequestId);
                            }

                            // Streaming is set before the callback runs, so the callback sees the
                            // final state.
                            cacheItem.State = CacheItemState.Streaming;
                            cacheItem.ResponseCompleteCallback(clientSymbol);
                        }
                    }
                    else if (_afAdapter._snapRequestIdMap.ContainsKey(response.RequestId))
                    {
                        // A snap request can cover several streaming symbols, and each one is
                        // finished from its own AdapterCacheItem and SecurityCacheItem.
                        SnapMap map = _afAdapter._snapRequestIdMap[response.RequestId];
                        List<string> symbolList = map.StreamingSymbolList;

                        AdapterCacheItem adapterCacheItem = null;
                        SecurityCacheItem cacheItem = null;
                        // TryGetValue sets both out variables on every pass, so results from one
                        // symbol never carry over to the next.
                        foreach (string streamingSymbol in symbolList)
                        {
                            _afAdapter._requestSymbolCache.TryGetValue(streamingSymbol, out adapterCacheItem);
                            _afAdapter._serviceCache.TryGetValue(streamingSymbol, out cacheItem);

                            if (cacheItem != null)
                            {
                                // An invalid symbol gets a placeholder quote holding only its
                                // symbol and a type, and is moved to StreamingSnapshot so it is
                                // not left pending.
                                if (_afAdapter._invalidSymbols.Contains(streamingSymbol))
                                {
                                    cacheItem.QuoteItem.Quote = new Quote
                                    {
                                        Security = new Security
                                        {
                                            Type = (SecurityType)ContractTypeJumboAdjustment,
                                            Symbol = streamingSymbol
                                        }
                                    };
                                    cacheItem.State = CacheItemState.StreamingSnapshot;
                                }
                                else
                                {
                                    // After this branch the SecurityCacheItem and AdapterCacheItem
                                    // hold the same Quote instance: an existing quote takes the
                                    // snapshot data and becomes the shared one, and otherwise the
                                    // adapter's quote is handed over.
                                    if (cacheItem.QuoteItem.Quote != null)
                                    {
                                        cacheItem.QuoteItem.Quote.CopyFrom(adapterCacheItem.Quote);
                                        adapterCacheItem.Quote = cacheItem.QuoteItem.Quote;
                                    }
                                    else
                                    {
                                        cacheItem.QuoteItem.Quote = adapterCacheItem.Quote;
                                    }

                                    cacheItem.State = !cacheItem.NeedStreaming ? (CacheItemState)AdapterCacheState.SnapshotComplete : CacheItemState.StreamingSnapshot;
                                    // The adapter item is marked SnapshotComplete so later blocks
                                    // for it no longer count as first snapshots.
                                    adapterCacheItem.State = AdapterCacheState.SnapshotComplete;

                                    // Reference the same Quote object of the AdapterCacheItem on the actual SecurityCacheItem.
                                    adapterCacheItem.AddRef();

                                    // The option check is made once per symbol and passed to
                                    // ProcessFieldData for each cached tick.
                                    bool isOption = _afAdapter._optionSymbolPattern.IsMatch(streamingSymbol);

                                    // Process the cached Ticks.
                                    foreach (string key in adapterCacheItem.StreamingDataDict.Keys)
                                    {
                                        // Ticks held during the snapshot are replayed per response
                                        // key onto the shared quote, so updates that arrived
                                        // before completion still reach it.
                                        if (_afAdapter._isDetailLog)
                                        {
                                            logBuilder.Clear();
                                            logBuilder.AppendLine(string.Format("Processing cached ticks for symbol: {0}, response key: {1}", streamingSymbol, key));
                                        }

                                        // Each field list is applied in the order it was stored
                                        // under its key.
                                        foreach (FieldData fieldData in adapterCacheItem.StreamingDataDict[key])
                                        {
                                            ProcessFieldData(fieldData, key, adapterCacheItem.Quote, isOption);
                                        }

                                        if (_afAdapter._isDetailLog)
                                        {
                                            logBuilder.Append(string.Format("Cached ticks end for symbol: {0}, response key: {1}", streamingSymbol, key));
                                        }
                                    }

                                    string cachedResponseKey;
                                    // Timestamps are converted using the relationship-0 response
                                    // key, when one was recorded.
                                    if (adapterCacheItem.ResponseKeysMap.TryGetValue(0, out cachedResponseKey))
                                    {
                                        ConvertTimeStamp(cacheItem.QuoteItem.Quote, cachedResponseKey);
                                    }

                                    // Cached ticks are cleared once replayed, so a later
                                    // completion cannot apply them again.
                                    adapterCacheItem.StreamingDataDict.Clear();
                                }
                            }
                            else if (adapterCacheItem != null)
                            {
                                // Symbols with no SecurityCacheItem are treated as depth-of-book
                                // subscriptions, and the snapshot's bid and ask books are copied
                                // to the depth-of-book cache item.
                                DepthOfBookCacheItem depthOfBook = _afAdapter._serviceDepthOfBookCache[streamingSymbol];
                                if (depthOfBook != null && adapterCacheItem.DepthOfBookData != null)
                                {
                                    depthOfBook.DepthOfBookData.AskDepthOfBook = adapterCacheItem.DepthOfBookData.AskDepthOfBook;
                                    depthOfBook.DepthOfBookData.BidDepthOfBook = adapterCacheItem.DepthOfBookData.BidDepthOfBook;
                                    depthOfBook.DepthOfBookData.IsInitialized = adapterCacheItem.DepthOfBookData.IsInitialized = true;
                                }

                                // The item is marked complete and referenced even when no
                                // depth-of-book data was copied.
                                adapterCacheItem.State = AdapterCacheState.SnapshotComplete;
                                // Reference the same Quote object of the AdapterCacheItem on the actual SecurityCacheItem.
                                adapterCacheItem.AddRef();
                            }
                        }

                        // Locking the map serializes these fields with any other code that locks
                        // the same SnapMap.
                        lock (map)
                        {
                            // The streaming side is finished; the overall response is marked
                            // complete only if polling has no pending requests as well.
                            map.StreamingPendingCount = 0;
                            if (null != map.Response && map.PollingPendingCount == 0)
                                map.Response.RequestComplete = true;
                            _afAdapter._snapRequestIdMap.Remove(response.RequestId);
                        }
                    }
                }
                // Option counts are logged only when they changed since the last log, then saved
                // as the new baseline, so repeated responses do not repeat the same line.
                if (_afAdapter.goodSymbols != _afAdapter.goodSymbolsOld || _afAdapter.badSymbols != _afAdapter.badSymbolsOld)
                {
                    _afAdapter.Logger.Debug(String.Format("======= OPTION COUNTS:  Good={0}  Ignored={1}", _afAdapter.goodSymbols, _afAdapter.badSymbols));
                    _afAdapter.goodSymbolsOld = _afAdapter.goodSymbols;
                    _afAdapter.badSymbolsOld = _afAdapter.badSymbols;
                }
            }

            /// <summary>
            /// Reads filter results from one field list into filterQuoteCache.FilterItems: each
            /// position-based symbol FID is one slot, and its sort value, valuation date and time
            /// travel with it. On the initial snapshot (isUpdate false) slots are added until the
            /// first empty symbol. On updates, existing slots found by activSymbol and FID are
            /// changed or removed, and unseen ones are added. Changes are collected first and then
            /// applied together through UISync.
            /// </summary>
            private void ProcessFiltersFieldData(FieldData fieldData, FilterCacheItem filterQuoteCache, string activSymbol, bool isUpdate)
            {
                // The shared validator is reinitialized with this field list before any field
                // lookups.
                _fieldListValidator.Initialize(fieldData);

                //valuation date & time are outside of the scope of symbols they operate on. They are separate FIDs shared for all symbols.
                DateTime valuationDate = DateTime.MinValue;
                string valuationTime = null;
                // Valuation date and time are read once and applied to every slot in this message.
                if (_fieldListValidator.IsFieldPresent(FID_INIT_FILTER_DATE))
                {
                    var field = _fieldListValidator.GetField(FID_INIT_FILTER_DATE);
                    // If parsing fails, valuationDate falls back to DateTime.MinValue, which later
                    // checks treat as "no date".
                    DateTime.TryParse(GetActivFieldValue(field), CultureInfo.InvariantCulture, DateTimeStyles.None, out valuationDate);
                }

                if (_fieldListValidator.IsFieldPresent(FID_INIT_FILTER_TIME))
                {
                    var field = _fieldListValidator.GetField(FID_INIT_FILTER_TIME);
                    valuationTime = GetActivFieldValue(field);
                }

                // Changes go into separate lists first, so FilterItems is not changed while slots
                // are being matched against it.
                var toAdd = new List<FilterQuoteItem>();
                var toRemove = new List<FilterQuoteItem>();

                //iterate across the returned FIDs. If they are not available, iterate across the expected symbols. This ensures
                //that cached FilterQuoteItem list contains the full expected list.
                for (int index = 0; index < ContractTypeMini; index++)
                {
                    // Slot n uses the symbol FID FID_INIT_FILTER_SYMBOL + n and the sort FID
                    // FID_INIT_FILTER_SORT_FIELD + n, so slot 3 uses each base plus 3.
                    int fieldId = FID_INIT_FILTER_SYMBOL + index;
                    int sortFieldValuefieldId = FID_INIT_FILTER_SORT_FIELD + index;
                    double sortFieldValue = 0;

                    // Slots missing from the message are skipped, and on an update that leaves
                    // their cached items unchanged.
                    if (_fieldListValidator.IsFieldPresent(fieldId))
                    {
                        var field = _fieldListValidator.GetField(fieldId);
                        string symbol = GetActivFieldValue(field);

                        if (_fieldListValidator.IsFieldPresent(sortFieldValuefieldId))
                        {
                            var sortField = _fieldListValidator.GetField(sortFieldValuefieldId);
                            // If the sort value is missing or fails to parse, it stays 0.
                            double.TryParse(GetActivFieldValue(sortField), out sortFieldValue);
                        }

                        // The initial snapshot adds every non-empty slot without checking existing
                        // items.
                        if (!isUpdate)
                        {
                            //if the symbol is empty on the initial snapshot, stop reading further symbols.
                            if (string.IsNullOrEmpty(symbol))
                            {
                                // Slots after the first empty symbol are not read on the initial
                                // snapshot.
                                break;
                            }

                            //if the filter item isn't already there, add it.
                            toAdd.Add(new FilterQuoteItem() { ActivFilterSymbol = activSymbol, QuoteSymbol = symbol, FieldId = fieldId, SortFieldValue = sortFieldValue, Date = valuationDate, Time = valuationTime });
                        }
                        else
                        { 
                            //retrieve the associated quote item
                            var filterQuoteItems = filterQuoteCache.FilterItems;
                            // Items are matched on both the Activ filter symbol and the FID, so
                            // each slot of each filter maps to at most the first matching item.
                            var filterItem = filterQuoteItems.FirstOrDefault(item => item.ActivFilterSymbol == activSymbol && item.FieldId == fieldId);

                            //if the filter item is already there, update it. If symbol is empty, remove the filter quote item
                            if (filterItem != null && filterItem.QuoteSymbol != symbol)
                            {
                                // If the symbol is unchanged, nothing is updated, including the
                                // sort value. A new non-empty symbol replaces the old one, and an
                                // empty symbol removes the item.
                                if (!string.IsNullOrEmpty(symbol))
                                {
                                    filterItem.QuoteSymbol = symbol;
                                    filterItem.SortFieldValue = sortFieldValue;

                                    // Date and time overwrite the stored values only when this
                                    // message carried them, so older values survive partial
                                    // updates.
                                    if (valuationDate != DateTime.MinValue)
                                    {
                                        filterItem.Date = valuationDate;
                                    }

                                    if (!string.IsNullOrEmpty(valuationTime))
                                    {
                                        filterItem.Time = valuationTime;
                                    }
                                }
                                else
                                {
                                    // Removal is deferred to the batch below.
                                    toRemove.Add(filterItem);
                                }
                            }
                            //if the filter item isn't already there, add it
                            else if (filterItem == null)
                            {
                                // A slot seen for the first time in an update is added with its
                                // symbol and sort value, and with date and time only when present.
                                var newFilterItem = new FilterQuoteItem() { ActivFilterSymbol = activSymbol, QuoteSymbol = symbol, FieldId = fieldId, SortFieldValue = sortFieldValue };

                                if (valuationDate != DateTime.MinValue)
                                {
                                    newFilterItem.Date = valuationDate;
                                }

                                if (!string.IsNullOrEmpty(valuationTime))
                                {
                                    newFilterItem.Time = valuationTime;
                                }

                                toAdd.Add(newFilterItem);
                            }
                        }
                     }
                }

                //bulk update the collection, send it to UI layer
                Action updateFilterCollectionAction = () => {

                    // Removals run before additions inside one delegate, so the collection is
                    // changed in a single batch.
                    foreach (var toRemoveItem in toRemove)
                    {
                        filterQuoteCache.FilterItems.Remove(toRemoveItem);
                    }

                    foreach (var newFilterItem in toAdd)
                    {
                        filterQuoteCache.FilterItems.Add(newFilterItem);
                    }
                };

                // Updates go through UISync.Post and the initial snapshot through UISync.Send,
                // each running the same batch delegate.
                if (isUpdate)
                {
                    UISync.SimpleSendOrPostDelegate myDelegate = new UISync.SimpleSendOrPostDelegate(() => { updateFilterCollectionAction(); });
                    UISync.Post(myDelegate);
                }
                else
                {
                    UISync.SimpleSendOrPostDelegate myDelegate = new UISync.SimpleSendOrPostDelegate(() => { updateFilterCollectionAction(); });
                    UISync.Send(myDelegate);
                }

            }
            #endregion Private methods

            #region Get/set
            /// <summary>
            /// Turns an Activ filter symbol into its cache key by dropping the first two characters
            /// and, when present, a trailing ".US".
            /// </summary>
            private string GetOriginalFilterSymbol(string activFilterSymbol)
            {
                // For "XYABC.US" (length 8) the count is 3, giving "ABC"; for "XYABC" (length 5)
                // the count is 3 and Substring(2, 3) also gives "ABC".
                int postfixLength = (activFilterSymbol.EndsWith(".US") ? activFilterSymbol.Length - 5 : activFilterSymbol.Length - 2);
                return activFilterSymbol.Substring(2, postfixLength);
            }
            #endregion Get/set
        }
    }
}
