/*
 * Builds the subscription requests this adapter sends to the content gateway: the request blocks
 * for option chains, option deliverables, plain quotes and filters, conflation settings and the
 * relationship id for each option kind. It also tears down filter subscriptions by rebuilding the
 * per-block symbol ids and calling Unsubscribe with the cookie held in `_serviceFiltersCache`, and
 * releases entries in the reference-counted `_requestSymbolCache` and `_responseKeyCache`. The
 * block builders read only their arguments and the class's constants and fields, and each call
 * returns a new list. GetRequestBlockList calls GetRelationshipIdForOption to pick the id of its
 * option chain block.
 */
using System;
using System.Collections.Generic;
using ActivFinancial.ContentPlatform.ContentGatewayApi;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using System.Linq;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using ActivFinancial.Middleware;
using System.Reflection;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali;
using Tellevex.Kali.Common.Abstractions;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Diagnostics;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class ActivFinancialAdapter
    {
        #region Methods

        /// <summary>
        /// Unsubscribes adapter from the filters of a symbol
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <param name="recordBlocks">Number of record blocks</param>
        public void UnsubscribeFilters(string symbol, int recordBlocks)
        {
            // When not connected nothing is sent and the filter cache item keeps its current
            // state.
            if (IsConnected)
            {
                List<SymbolId> symbolIdList = new List<SymbolId>();

                // A symbol with no dot gets ".US" appended; a symbol that already has a dot is
                // used as it stands.
                string exchangeCode = symbol.Contains(".") ? string.Empty : ".US";
                for (int i = 0; i < recordBlocks; i++)
                {
                    // Each record block gets its own id of the form "<block>#<symbol><exchange>",
                    // so "ABC" with recordBlocks 3 yields "0#ABC.US", "1#ABC.US" and "2#ABC.US"; a
                    // recordBlocks of zero or less leaves the list empty.
                    symbolIdList.Add(new SymbolId(string.Format("{0}#{1}{2}", i, symbol, exchangeCode)));
                }

                FilterCacheItem cacheItem = _serviceFiltersCache[symbol];

                if (cacheItem != null)
                {

                    // The cookie stored on the cache item is passed to Unsubscribe along with all
                    // block ids in one call.
                    StatusCode status = _contentGatewayClient.Unsubscribe(cacheItem.Cookie, symbolIdList);

                    if (status == StatusCode.Success)
                    {
                        Logger.Debug(MethodBase.GetCurrentMethod(), "Unsubscription request is successful for symbol " + symbol);
                        // The item is marked unsubscribed only on success; on any other status its
                        // state is left as it was and the failure is only logged.
                        cacheItem.State = CacheItemState.Unsubscribed;
                    }
                    else
                    {
                        Logger.Error(MethodBase.GetCurrentMethod(), "Unsubscription request failed for symbol " + symbol + " with status code: " + status.ToString());
                    }
                }
            }
        }

        
        /// <summary>
        /// Returns the exchange code for an option symbol.
        /// symbol.US for USA equities
        /// symbol.O for US Options
        /// </summary>
        internal string GetOptionEchangeCode(string symbol)
        {
            // "O" is returned for any symbol without a usable dot suffix.
            string exchangeCode = "O";
            if (symbol.Contains("."))
            {
                // The search starts at index 1, so a dot at index 0 is skipped; ".ABC" finds no
                // dot and keeps "O".
                int dotIndex = symbol.IndexOf(".", 1);
                if (dotIndex != -1)
                {
                    // Everything after the first dot found is upper-cased and returned, so "ABC.x"
                    // gives "X" and "A.B.C" gives "B.C".
                    exchangeCode = symbol.Substring(dotIndex + 1).ToUpper();
                }
            }

            return exchangeCode;
        }

        /// <summary>
        /// The three branches are exclusive and checked in order: needOptionChain wins over
        /// needOptionDeliverables, and when both are false the quote blocks are built.
        /// isChainForExchange and optionType are used only in the option chain branch.
        /// </summary>
        private IList<RequestBlock> GetRequestBlockList(bool needOptionChain, bool needOptionDeliverables = false,
           bool isChainForExchange = false, OptionTypes optionType = OptionTypes.Standard)
        {
            RequestBlock block;
            IList<RequestBlock> blockList = new List<RequestBlock>();

            if (needOptionChain)
            {
                //option chain block request
                List<int> optionChainBlockFids = new List<int>
                                                     {
                                                         5,
                                                         6,
                                                         0,
                                                         1,
                                                         52,
                                                         51,
                                                         280,
                                                         753,
                                                         301,
                                                         156,
                                                         158,
                                                         54,
                                                         134,
                                                         35,
                                                         329,
                                                         55,
                                                         362,
                                                         12,
                                                         16,
                                                         15,
                                                         22,
                                                         18,
                                                         FID_UNDERLYING_SYMBOL,
                                                         FID_INTRINSIC_VALUE,
                                                         FID_TIME_VALUE
                                                     };
                // The chain block asks for full data plus bid/ask on the listed fields, under the
                // relationship id chosen from the option type and whether the chain is per
                // exchange.
                block = new RequestBlock
                            {
                                Flags = RequestBlock.Full | RequestBlock.BidAsk,
                                FieldIdList = optionChainBlockFids,
                                RelationshipId = GetRelationshipIdForOption(isChainForExchange, optionType)
                            };
                blockList.Add(block);

                //NTC2 field request
                List<int> ntc2Fields = new List<int>
                                                   {
                                                       250,
                                                       257,
                                                       279,
                                                       355,
                                                       613, //NTC2 ARRIVAL
                                                       481, //Underlying change
                                                       258
                                                   };
                // Relationship 108 is requested here with Full flags and an explicit field list;
                // the quote branch requests the same id with only BidAsk set.
                block = new RequestBlock
                            {
                                Flags = RequestBlock.Full,
                                FieldIdList = ntc2Fields,
                                RelationshipId = 108
                            };
                blockList.Add(block);

                //Minimum fields request
                List<int> minimumFields = new List<int>
                                              {
                                                  248,
                                                  355,
                                                  481, // Underlying change
                                              };

                // This relationship 107 block has the same fields and flags as the one built for
                // option deliverables, so chain requests also carry the deliverable fields.
                block = new RequestBlock
                            {
                                Flags = RequestBlock.Full,
                                FieldIdList = minimumFields,
                                RelationshipId = 107
                            };
                blockList.Add(block);
            }
            else if (needOptionDeliverables)
            {
                //Minimum fields request
                List<int> minimumFields = new List<int>
                                              {
                                                  248,
                                                  355,
                                                  481, // Underlying change
                                              };

                // For deliverables this single block is the whole request list.
                block = new RequestBlock
                            {
                                Flags = RequestBlock.Full,
                                FieldIdList = minimumFields,
                                RelationshipId = 107
                            };
                blockList.Add(block);
            }
            else
            {
                //Block request for Quote (RELATIONSHIP_ID_QUOTE)
                block = new RequestBlock();
                // A default-constructed block gets BidAsk OR'ed into whatever flags it starts with
                // and no field list is assigned.
                block.Flags |= RequestBlock.BidAsk;
                block.RelationshipId = 0;
                blockList.Add(block);

                List<int> quoteBlockFids = new List<int> 
                                                    {
                                                        1347
                                                    };
                //Block request for Limit Up/Down - 1347 (RELATIONSHIP_ID_FIELD)
                block = new RequestBlock
                            {
                                Flags = RequestBlock.Full,
                                FieldIdList = quoteBlockFids,
                                RelationshipId = 119
                            };
                // Only field 1347 is requested under relationship 119.
                blockList.Add(block);

                //Block request for Market Center (RELATIONSHIP_ID_TELLEVEX_NTC)
                block = new RequestBlock();
                // Relationships 115, 108, 105, 106 and RELATIONSHIP_ID_8000 are each added the
                // same way: a default block with BidAsk OR'ed in and no field list.
                block.Flags |= RequestBlock.BidAsk;
                block.RelationshipId = 115;
                blockList.Add(block);

                //Block request for NTC2 (RELATIONSHIP_ID_NTC2)
                block = new RequestBlock();
                block.Flags |= RequestBlock.BidAsk;
                block.RelationshipId = 108;
                blockList.Add(block);

                //Block request for Activ Derived (RELATIONSHIP_ID_ACTIV_DERIVED)
                block = new RequestBlock();
                block.Flags |= RequestBlock.BidAsk;
                block.RelationshipId = 105;
                blockList.Add(block);

                //Block request for NDH (RELATIONSHIP_ID_NDH)
                block = new RequestBlock();
                block.Flags |= RequestBlock.BidAsk;
                block.RelationshipId = 106;
                blockList.Add(block);

                //Block request for Derived (RELATIONSHIP_ID_DERIVED)
                block = new RequestBlock();
                block.Flags |= RequestBlock.BidAsk;
                block.RelationshipId = RELATIONSHIP_ID_8000;
                blockList.Add(block);

                //Block request for Greeks and fundamentals
                List<int> greekFids = new List<int>
                                          {
                                              FID_DELTA,
                                              FID_GAMMA,
                                              FID_VEGA,
                                              FID_THETA,
                                              FID_RHO,
                                              FID_IVBID,
                                              FID_IVASK,
                                              FID_IVMID,
                                              FID_INTRINSIC_VALUE,
                                              FID_TIME_VALUE,
                                              FID_DIVIDEND_NATIVE,
                                              FID_DIVIDEND_CURRENCY_NATIVE,
                                              FID_FPS_SECTOR, FID_FPS_INDUSTRY_GROUP, FID_FPS_INDUSTRY, FID_FPS_SUB_INDUSTRY
                                          };

                // The Greeks and fundamentals block uses relationship 8001 with Full flags;
                // FID_INTRINSIC_VALUE and FID_TIME_VALUE also appear in the option chain field
                // list.
                int relationshipId = 8001;
                block = new RequestBlock
                            {
                                Flags = RequestBlock.Full,
                                FieldIdList = greekFids,
                                RelationshipId = relationshipId
                            };
                // The quote branch returns seven blocks in a fixed order.
                blockList.Add(block);
            }

            return blockList;
        }

        /// <summary>
        /// Returns one block, under relationship 0, holding every filter field.
        /// </summary>
        private IList<RequestBlock> GetFiltersBlockList()
        {
            RequestBlock block;
            IList<RequestBlock> blockList = new List<RequestBlock>();

            List<int> filterFids = new List<int>
                                       {
                                           5000,
                                           5001
                                       };

            // Each pass adds a symbol field and a sort field offset by i, so ContractTypeMini
            // passes add two fields each: with a count of 2 the list gains FID_INIT_FILTER_SYMBOL,
            // FID_INIT_FILTER_SORT_FIELD, FID_INIT_FILTER_SYMBOL + 1 and
            // FID_INIT_FILTER_SORT_FIELD + 1 after 5000 and 5001.
            for (int i = 0; i < ContractTypeMini; i++)
            {
                filterFids.Add(FID_INIT_FILTER_SYMBOL + i);
                filterFids.Add(FID_INIT_FILTER_SORT_FIELD + i);
            }

            //Block request for filters
            block = new RequestBlock
            {
                Flags = RequestBlock.Full,
                FieldIdList = filterFids,
                RelationshipId = 0
            };
            blockList.Add(block);

            return blockList;
        }

        private ConflationParameters GetConflationParameters(ConflationLevel conflation)
        {
            // The defaults set here are returned unchanged when conflation is disabled or the
            // level is neither Normal nor OptionChain; Interval is not set on that path.
            ConflationParameters conflationParam = new ConflationParameters();
            conflationParam.Type = ConflationType.None;
            conflationParam.ShouldEnableDynamicConflation = false;

            // When _conflationDisabled is set, every level falls back to no conflation.
            if (!_conflationDisabled)
            {
                switch (conflation)
                {
                    case ConflationLevel.Normal:
                        {
                            // Normal and OptionChain both use snapshot conflation and the same
                            // dynamic setting; they differ only in the interval field they read.
                            conflationParam.Type = ConflationType.Snapshot;
                            conflationParam.Interval = _normalConflationInterval;
                            conflationParam.ShouldEnableDynamicConflation = _isDynamicConflation;
                        }
                        break;
                    case ConflationLevel.OptionChain:
                        {
                            conflationParam.Type = ConflationType.Snapshot;
                            conflationParam.Interval = _optionChainConflationInterval;
                            conflationParam.ShouldEnableDynamicConflation = _isDynamicConflation;
                        }
                        break;
                }
            }

            return conflationParam;
        }
        /// <summary>
        /// Drops one reference for the symbol; the response key entry is removed only once no
        /// references remain.
        /// </summary>
        private void RemoveFromAdapterCache(string symbol)
        {
            AdapterCacheItem requestCacheItem;
            if (_requestSymbolCache.TryGetValue(symbol, out requestCacheItem))
            {
                // The reference is released before the count is checked, so the first check after
                // the last holder sees zero.
                requestCacheItem.RemoveRef();
                // The symbol key is removed from the request cache whatever the count left on the
                // item.
                _requestSymbolCache.Remove(symbol);

                if (requestCacheItem.RefCount == 0)
                {
                    // Only the first entry of ResponseKeysMap is removed from the response key
                    // cache.
                    string responseKey = requestCacheItem.ResponseKeysMap[0];
                    _responseKeyCache.Remove(responseKey);
                    // The trace entry is written only when summary logging is on.
                    if (_isSummaryLog)
                    {
                        CustomLog log = new CustomLog(TraceMasks.CONTENT_SERVICES);
                        log.MethodInfo = MethodInfo.GetCurrentMethod();
                        log.Message = "Adapter cache removed for symbol " + symbol;
                        Logger.Trace(log);
                    }
                }
            }
        }
        /// <summary>
        /// Per-exchange chains get the exchange relationship of the option type, and all other
        /// chains get its NBBO relationship.
        /// </summary>
        private int GetRelationshipIdForOption(bool isChainForExchange, OptionTypes optionType)
        {
            int relationshipId = 0;

            switch (optionType)
            {
                case OptionTypes.Standard:
                    if (isChainForExchange)
                    {
                        relationshipId = RELATIONSHIP_ID_STANDARD_OPTION;
                    }
                    else
                    {
                        //need NBBO Request
                        relationshipId = RELATIONSHIP_ID_NBBO_STANDARD_OPTION;
                    }
                    break;
                case OptionTypes.Mini:
                    if (isChainForExchange)
                    {
                        relationshipId = RELATIONSHIP_ID_MINI_OPTION;
                    }
                    else
                    {
                        //need NBBO Request
                        relationshipId = RELATIONSHIP_ID_NBBO_MINI_OPTION;
                    }
                    break;
                case OptionTypes.Jumbo:
                    if (isChainForExchange)
                    {
                        relationshipId = RELATIONSHIP_ID_JUMBO_OPTION;
                    }
                    else
                    {
                        //need NBBO Request
                        relationshipId = RELATIONSHIP_ID_NBBO_JUMBO_OPTION;
                    }
                    break;
                default:
                    // Any option type other than Standard, Mini or Jumbo is handled like Standard.
                    relationshipId = isChainForExchange ? RELATIONSHIP_ID_STANDARD_OPTION : RELATIONSHIP_ID_NBBO_STANDARD_OPTION;
                    break;
            }

            return relationshipId;
        }
        #endregion Methods
    }
}
