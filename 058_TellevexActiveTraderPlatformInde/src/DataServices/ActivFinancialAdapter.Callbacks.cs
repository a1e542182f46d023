/*
 * Handles real-time responses from the ActivFinancial content gateway for the adapter, and holds
 * static lookup tables and small detail types. Get-equal and multiple-get-equal responses are
 * validated, deserialized and handed to ProcessResponse. Any failure or exception in these
 * handlers is logged and not thrown. Record updates are deserialized into one reused RecordUpdate
 * and matched to adapter cache items through the response key cache. Each update is then either
 * applied to depth-of-book or quote fields once the item's snapshot is complete, or queued per
 * symbol until then. Trade events also build a TimeAndSale entry on the quote, and updates that no
 * quote item follows can be routed to the service filters cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public partial class ActivFinancialAdapter
    {
        /// <summary>
        /// Static table shared by all adapter instances that maps one code string to another; some
        /// entries map a code to itself, such as "W" to "W", while others differ, such as "A" to
        /// "AO".
        /// </summary>
        static Dictionary<string, string> _fpsToActivExchangeCodeMap = new Dictionary<string, string>
        {
            { "A", "AO" },
            { "B", "BO" },
            { "W", "W" },
            { "C2", "C2" },
            { "I", "Y" },
            { "P", "PO" },
            { "X", "XO" },
            { "Z", "BT" },
            { "O", "O" },
            { "Q", "Q" }
        };

        // Field id lists used for Depth of Book
        static List<int> _bidDepthOfBookBidFieldList = new List<int>
        {
            80, 88, 91, 97, 106, 618, 624, 630, 636, 642, 1008, 1012, 1016, 1020, 1024, 1028, 1032, 1036, 1040, 1044, 1048, 1052,
            1056, 1060, 1064
        };
        /// <summary>
        /// Like the bid and size lists for the same side, this list holds 25 field ids, so the
        /// three bid-side lists have matching lengths.
        /// </summary>
        static List<int> _bidDepthOfBookParticipantFieldList = new List<int>
        {
            983, 984, 985, 986, 987, 988, 989, 990, 991, 992, 1010, 1014, 1018, 1022, 1026, 1030, 1034, 1038, 1042, 1046, 1050,
            1054, 1058, 1062, 1066
        };
        /// <summary>
        /// Third bid-side list, also 25 ids long; in every depth-of-book list here the last fifteen
        /// ids rise in steps of four.
        /// </summary>
        static List<int> _bidDepthOfBookSizeFieldList = new List<int>
        {
            82, 90, 96, 99, 105, 620, 626, 632, 638, 644, 1011, 1015, 1019, 1023, 1027, 1031, 1035, 1039, 1043, 1047, 1051, 1055,
            1059, 1063, 1067
        };

        /// <summary>
        /// Ask-side lists mirror the bid-side ones in shape, three lists of 25 ids each, and no id
        /// appears in both a bid-side and an ask-side list.
        /// </summary>
        static List<int> _askDepthOfBookBidFieldList = new List<int>
        {
            84, 92, 95, 101, 110, 621, 627, 633, 639, 645, 1068, 1072, 1076, 1080, 1084, 1088, 1092, 1096, 1100, 1104, 1108, 1112,
            1116, 1120, 1124
        };
        /// <summary>
        /// Holds 25 ids like every other depth-of-book list, with its first ten running from 993 to
        /// 1002, directly after the bid-side participant run of 983 to 992.
        /// </summary>
        static List<int> _askDepthOfBookParticipantFieldList = new List<int>
        {
            993, 994, 995, 996, 997, 998, 999, 1000, 1001, 1002, 1070, 1074, 1078, 1082, 1086, 1090, 1094, 1098, 1102, 1106, 1110, 1114,
            1118, 1122, 1126
        };
        static List<int> _askDepthOfBookSizeFieldList = new List<int>
        {
            86, 94, 100, 103, 109, 623, 629, 635, 641, 647, 1071, 1075, 1079, 1083, 1087, 1091, 1095, 1099, 1103, 1107, 1111, 1115,
            1119, 1123, 1127
        };

        /// <summary>
        /// Property holder of three strings with no logic or validation; every property is null
        /// until assigned.
        /// </summary>
        internal class FliDetails
        {
            public string FliNumber { get; set; }
            public string SCCode { get; set; }
            public string EntityType { get; set; }
        }

        /// <summary>
        /// Pairs two currency codes with a double Divisor; the type performs no division itself,
        /// and Divisor is 0 until set.
        /// </summary>
        internal class CurrencyDetails
        {
            public string MinorCurrencyCode { get; set; }
            public string MajorCurrencyCode { get; set; }
            public double Divisor { get; set; }
        }

        /// <summary>
        /// Holds four string values for one exchange, all null until assigned, with no behavior of
        /// its own.
        /// </summary>
        internal class ExchangeDetails
        {
            public string ExchangeCode { get; set; }
            public string FMDCode { get; set; }
            public string ExchangeName { get; set; }
            public string ExchangeShortName { get; set; }
        }

        public partial class RealTimeResponsesCallback : ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks.RealtimeResponsesCallbackAdapter
        {
            private const int MAX_FIELDNAME_LENGTH = 35;
            /// <summary>
            /// Single RecordUpdate reused by every OnRecordUpdate call. Each deserialize overwrites
            /// it, so its contents are valid only until the next update arrives.
            /// </summary>
            ActivFinancial.ContentPlatform.ContentGatewayApi.Common.RecordUpdate
               _recordUpdate = new ActivFinancial.ContentPlatform.ContentGatewayApi.Common.RecordUpdate();
            /// <summary>
            /// Reused field iterator, re-initialized with the current FieldData before each pass,
            /// both for depth-of-book fields and for the trade checks.
            /// </summary>
            ActivFinancial.ContentPlatform.ContentGatewayApi.Common.FieldListValidator _fieldListValidator =
                new ActivFinancial.ContentPlatform.ContentGatewayApi.Common.FieldListValidator();
            /// <summary>
            /// Shared text buffer for detail logging, reused across ticks and cache items rather
            /// than allocated per call.
            /// </summary>
            StringBuilder logBuilder = new StringBuilder();
            /// <summary>
            /// Owning adapter; every callback reaches the gateway client, the caches, the log flags
            /// and the Logger through this reference.
            /// </summary>
            private ActivFinancialAdapter _afAdapter;

            public RealTimeResponsesCallback(ActivFinancialAdapter afAdapter)
            {
                _afAdapter = afAdapter;
            }

            /// <summary>
            /// Validates the response and deserializes it into a new ResponseParameters using the
            /// adapter's gateway client. The result goes to ProcessResponse only on Success; an
            /// invalid response, a failed deserialize or any exception is logged, and the callback
            /// returns normally.
            /// </summary>
            public override void OnGetEqualResponse(ActivFinancial.Middleware.System.HeapMessage response)
            {
                try
                {
                    if (ActivFinancial.ContentPlatform.ContentGatewayApi.ContentGatewayClient.IsValidResponse(response))
                    {
                        ActivFinancial.ContentPlatform.ContentGatewayApi.GetEqual.ResponseParameters responseParms =
                            new ActivFinancial.ContentPlatform.ContentGatewayApi.GetEqual.ResponseParameters();
                        ActivFinancial.Middleware.StatusCode status = ActivFinancial.ContentPlatform.ContentGatewayApi.ContentGatewayClient.Equal.Deserialize(_afAdapter._contentGatewayClient, response, responseParms);

                        if (status == ActivFinancial.Middleware.StatusCode.Success)
                        {
                            ProcessResponse(response, responseParms);
                        }
                        else
                        {
                            _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), string.Format("Failed to de-serialize GetEqualResponse: {0}", status));
                        }
                    }
                    else
                    {
                        _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), string.Format("Not a valid response - Status code = {0}",
                                response.StatusCode.ToString()));

                        return;
                    }

                }
                catch (Exception e)
                {
                    _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), "Error processing OnGetEqualResponse", e);
                }
            }

            /// <summary>
            /// Same flow as OnGetEqualResponse, but with the MultipleEqual deserializer and its own
            /// parameter type, which is passed on to ProcessResponse.
            /// </summary>
            public override void OnGetMultipleEqualResponse(ActivFinancial.Middleware.System.HeapMessage response)
            {
                try
                {
                    if (ActivFinancial.ContentPlatform.ContentGatewayApi.ContentGatewayClient.IsValidResponse(response))
                    {
                        ActivFinancial.ContentPlatform.ContentGatewayApi.GetMultipleEqual.ResponseParameters responseParms =
                            new ActivFinancial.ContentPlatform.ContentGatewayApi.GetMultipleEqual.ResponseParameters();
                        ActivFinancial.Middleware.StatusCode status = ActivFinancial.ContentPlatform.ContentGatewayApi.ContentGatewayClient.MultipleEqual.Deserialize(
                            _afAdapter._contentGatewayClient, response, responseParms);

                        if (status == ActivFinancial.Middleware.StatusCode.Success)
                        {
                            ProcessResponse(response, responseParms);
                        }
                        else
                        {
                            _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), string.Format("Failed to de-serialize GetMultipleEqualResponse: {0}", status));
                        }
                    }
                    else
                    {
                        _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), string.Format("Not a valid response - Status code = {0}",
                                response.StatusCode.ToString()));
                        return;
                    }
                }
                catch (Exception e)
                {
                    _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), "Error processing OnGetMultipleEqualResponse", e);
                }
            }

            /// <summary>
            /// Routes one streaming update to every adapter cache item that follows its symbol.
            /// Items are found by a direct lookup on the update's symbol or, failing that, through
            /// GetResponseKeys, which maps a secondary key back to the key each item is stored
            /// under.
            /// </summary>
            public override void OnRecordUpdate(ActivFinancial.Middleware.System.HeapMessage update)
            {
                // Holds the update's symbol for every instrument type, not only options, and is
                // reassigned to the original filter symbol in the filter path at the end.
                string optionSymbol = string.Empty;
                List<string> responseKeys = new List<string>();
                List<AdapterCacheItem> eqCacheList = new List<AdapterCacheItem>();

                try
                {
                    AdapterCacheItem eqCache;
                    // Deserializes into the shared _recordUpdate; on any status other than Success
                    // nothing is routed and only an error is logged.
                    ActivFinancial.Middleware.StatusCode status = ActivFinancial.ContentPlatform.ContentGatewayApi.Common.RecordUpdateHelper.Deserialize(_afAdapter._contentGatewayClient, update, _recordUpdate);
                    if (status == ActivFinancial.Middleware.StatusCode.Success)
                    {
                        optionSymbol = _recordUpdate.SymbolId.Symbol;
                        // A direct hit means the symbol is itself a cache key and yields exactly
                        // one item; on a miss the symbol is treated as a secondary response key.
                        if (!_afAdapter._responseKeyCache.TryGetValue(optionSymbol, out eqCache))
                        {
                            responseKeys = GetResponseKeys(optionSymbol);
                            // When no cache item maps this key, the list stays empty and control
                            // falls through to the filter check after the item loop.
                            if (responseKeys.Count > 0)
                            {
                                foreach (string responseKey in responseKeys)
                                {
                                    AdapterCacheItem fullSymbolCache;

                                    if (!_afAdapter._responseKeyCache.TryGetValue(responseKey, out fullSymbolCache))
                                    {
                                        // It is possible for ticks to arrive after the quote status == false but before the stream is unsubscribed, 
                                        // therefore we might not find the full symbol in the response cache, This is okay.
                                        if (_afAdapter._isSummaryLog)
                                        {
                                            CustomLog log = new CustomLog(TraceMasks.Debug);
                                            log.MethodInfo = MethodBase.GetCurrentMethod();
                                            log.Message = string.Format("Symbol {0} already unsubscribed", optionSymbol);
                                            _afAdapter.Logger.Trace(log);
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        eqCacheList.Add(fullSymbolCache);
                                    }
                                }

                                // Keys were found, but every one has already left the cache, so
                                // the update is dropped here; unlike the no-key case, this return
                                // also skips the filter path.
                                if (eqCacheList.Count == 0)
                                {
                                    return;
                                }
                            }
                        }
                        else
                        {
                            eqCacheList.Add(eqCache);
                        }

                        // Items are handled in turn. The inner try has no catch, so an exception
                        // on one item goes to the outer catch and the remaining items get no
                        // update.
                        foreach (var cacheItem in eqCacheList)
                        {
                            var quote = cacheItem.Quote;
                            try
                            {
                                // Only start processing updates after the snapshot response has been completely processed.
                                if (cacheItem.State == AdapterCacheState.SnapshotComplete)
                                {
                                    if (_afAdapter._isDetailLog)
                                    {
                                        // Clearing starts a fresh log entry for this item; the
                                        // closing text is appended after the state branch.
                                        logBuilder.Clear();
                                        logBuilder.AppendLine(string.Format("Tick received for symbol: {0}, response key: {1}, event type: {2}",
                                        cacheItem.Quote.Security.Symbol, optionSymbol, _recordUpdate.EventType.ToString()));
                                    }

                                    // Depth-of-book handling needs both the RealtimeDOB event type
                                    // and initialized book data; a RealtimeDOB update for an item
                                    // whose book is not yet initialized falls through to the quote
                                    // field branches instead.
                                    if (ActivFinancial.ContentPlatform.ContentGatewayApi.Consts.EventTypeEnum.RealtimeDOB.Equals(_recordUpdate.EventType) &&
                                        cacheItem.DepthOfBookData.IsInitialized)
                                    {
                                        _fieldListValidator.Initialize(_recordUpdate.FieldData);

                                        // Applies every field of the update in turn, then
                                        // recomputes the color groups once for the whole batch
                                        // rather than once per field.
                                        foreach (ActivFinancial.ContentPlatform.ContentGatewayApi.Common.FieldListValidator.Field field in _fieldListValidator)
                                        {
                                            UpdateDepthOfBook(cacheItem.DepthOfBookData, field);
                                        }

                                        cacheItem.DepthOfBookData.UpdateColorGroups();
                                    }
                                    else if (_afAdapter._optionSymbolPattern.IsMatch(optionSymbol)) // Ticks for Option quotes
                                    {
                                        // The option flag passed to ProcessFieldData depends only
                                        // on the option symbol pattern; every other symbol takes
                                        // the false branch.
                                        ProcessFieldData(_recordUpdate.FieldData, optionSymbol, cacheItem.Quote, true);
                                    }
                                    else
                                    {
                                        // Ticks for Stock and Index quotes.
                                        ProcessFieldData(_recordUpdate.FieldData, optionSymbol, cacheItem.Quote, false);
                                    }
                                }
                                else
                                {
                                    // Cache the tick arriving before the snapshot response is processed.
                                    // A separate update instance is used so later updates do not overwrite the cached field data.
                                    ActivFinancial.ContentPlatform.ContentGatewayApi.Common.RecordUpdate cachedUpdate =
                                        new ActivFinancial.ContentPlatform.ContentGatewayApi.Common.RecordUpdate();
                                    ActivFinancial.ContentPlatform.ContentGatewayApi.Common.RecordUpdateHelper.Deserialize(_afAdapter._contentGatewayClient, update, cachedUpdate);
                                    // Queued ticks are grouped under the update's symbol in
                                    // arrival order; for example, two early ticks for one symbol
                                    // give a list of two FieldData entries, oldest first.
                                    if (cacheItem.StreamingDataDict.ContainsKey(optionSymbol))
                                    {
                                        cacheItem.StreamingDataDict[optionSymbol].Add(cachedUpdate.FieldData);
                                    }
                                    else
                                    {
                                        cacheItem.StreamingDataDict.Add(optionSymbol, new List<ActivFinancial.ContentPlatform.ContentGatewayApi.Common.FieldData>()
                                    {
                                        cachedUpdate.FieldData
                                    });
                                    }

                                    if (_afAdapter._isDetailLog)
                                    {
                                        logBuilder.AppendLine(string.Format("Caching tick for symbol {0}:, response key: {1}", cacheItem.Quote.Security.Symbol, optionSymbol));
                                    }
                                }

                                // Closes and emits the detail entry for both the applied case and
                                // the queued case.
                                if (_afAdapter._isDetailLog)
                                {
                                    logBuilder.Append(string.Format("Tick end for symbol {0}", cacheItem.Quote.Security.Symbol));
                                    var log = new CustomLog(TraceMasks.TimingInfo);
                                    log.MethodInfo = MethodBase.GetCurrentMethod();
                                    log.Message = logBuilder.ToString();
                                    _afAdapter.Logger.Trace(log);
                                }

                                 // Process time and sale tick updates.
                                // There is always processing of time and sales for each quote irrispective of showTimeAndSale flag.
                                if (ActivFinancial.ContentPlatform.ContentGatewayApi.Consts.EventTypeEnum.IncrementalStockTrade.Equals(_recordUpdate.EventType)
                                    || ActivFinancial.ContentPlatform.ContentGatewayApi.Consts.EventTypeEnum.RealtimeStockTrade.Equals(_recordUpdate.EventType)
                                    || ActivFinancial.ContentPlatform.ContentGatewayApi.Consts.EventTypeEnum.IncrementalOptionTrade.Equals(_recordUpdate.EventType)
                                    || ActivFinancial.ContentPlatform.ContentGatewayApi.Consts.EventTypeEnum.IncrementalOptionSalesCondition.Equals(_recordUpdate.EventType))
                                {
                                    // Re-initialized because the validator may already have been
                                    // walked for depth-of-book fields; IsExtendedHoursTick reads
                                    // the trade fields through it.
                                    _fieldListValidator.Initialize(_recordUpdate.FieldData);
                                    var isExtendedHoursTick = IsExtendedHoursTick(_fieldListValidator);
                                    var isOptionSalesCondition = ActivFinancial.ContentPlatform.ContentGatewayApi.Consts.EventTypeEnum.
                                        IncrementalOptionSalesCondition == _recordUpdate.EventType;

                                    // The TimeAndSale takes its price, size and date from the
                                    // quote, not from the tick's fields, so it shows what the
                                    // quote holds at this point. This block runs whatever the
                                    // item's state, so a queued tick's fields are not yet on the
                                    // quote.
                                    var timeAndSaleInfo = new TimeAndSale(isExtendedHoursTick, isOptionSalesCondition);
                                    // Extended-hours trades read the Extended values and regular
                                    // trades the Last values, so one entry never mixes the two.
                                    if (isExtendedHoursTick)
                                    {
                                        timeAndSaleInfo.Price = cacheItem.Quote.ExtendedLastPrice;
                                        timeAndSaleInfo.Size = cacheItem.Quote.ExtendedLastSize;
                                    }
                                    else
                                    {
                                        timeAndSaleInfo.Price = cacheItem.Quote.LastPrice;
                                        timeAndSaleInfo.Size = cacheItem.Quote.LastSize;
                                    }

                                    // Option sales-condition events get no date and no tick trend;
                                    // for the others, GetTickTrend works from the quote's current
                                    // ask and bid.
                                    if (!isOptionSalesCondition)
                                    {
                                        timeAndSaleInfo.Date = isExtendedHoursTick ? cacheItem.Quote.ExtendedLastDateTime : cacheItem.Quote.LastDateTime;
                                        timeAndSaleInfo.Tick = timeAndSaleInfo.GetTickTrend(cacheItem.Quote.AskPrice, cacheItem.Quote.BidPrice);
                                    }

                                    cacheItem.Quote.TimeAndSaleInfo = timeAndSaleInfo;

                                    if (_afAdapter._isDetailLog)
                                    {
                                        var log = new CustomLog(TraceMasks.TimingInfo);
                                        log.MethodInfo = MethodBase.GetCurrentMethod();
                                        logBuilder.Clear();
                                        logBuilder.Append(string.Format("Time And Sale Tick for {0}",
                                          cacheItem.Quote.Security.Symbol));
                                        logBuilder.Append(string.Format(" {0} {1} {2} ",
                                         cacheItem.Quote.LastPrice,
                                         cacheItem.Quote.LastSize,
                                         cacheItem.Quote.LastTimeNoMeridiem));
                                        log.Message = logBuilder.ToString();
                                        _afAdapter.Logger.Trace(log);
                                    }
                                }
                            }
                            finally
                            {
                                // The quote read at the start of this item is disposed when the
                                // item is done, whether it was processed, queued or threw.
                                if (quote != null)
                                {
                                    quote.Dispose();
                                }
                            }
                        }

                        // The list is empty here only when no cache item maps the symbol, directly
                        // or through a secondary key. Filter updates are therefore handled only
                        // for symbols that the quote cache does not follow.
                        if (eqCacheList.Count == 0 && _afAdapter._filterSymbolPattern.IsMatch(optionSymbol))
                        {
                            // The raw stream symbol is kept as streamKey before optionSymbol is
                            // rewritten to the original filter symbol, which is the key for the
                            // filters cache.
                            var streamKey = optionSymbol;
                            optionSymbol = GetOriginalFilterSymbol(optionSymbol);
                            var cacheItem = _afAdapter._serviceFiltersCache[optionSymbol];
                            if (cacheItem != null)
                            {
                                ProcessFiltersFieldData(_recordUpdate.FieldData, cacheItem, streamKey, true);
                            }
                        }
                    }
                    else
                    {
                        _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), string.Format("Failed to de-serialize update response: {0}", status));
                    }
                }
                catch (Exception ex)
                {
                    // The message, a fixed header and the stack trace are logged as three separate
                    // entries, and the exception is not rethrown to the caller.
                    _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), "Error processing OnRecordUpdate", ex);
                    _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), "Exception Stack Trace");
                    _afAdapter.Logger.Error(MethodBase.GetCurrentMethod(), ex.StackTrace);
                }
            }

            /// <summary>
            /// Scans a list copy of the response key cache for items whose ResponseKeysMap has the
            /// given key among its values and also has an entry at 0, then returns each such entry
            /// at 0. For example, an item mapped {0: "ABC", 1: "ABC.X"} makes
            /// GetResponseKeys("ABC.X") return ["ABC"]. An item lacking key 0 is skipped even when
            /// the value matches, and several matching items give several keys, possibly repeated.
            /// </summary>
            private List<string> GetResponseKeys(string responseKey)
            {
                return _afAdapter._responseKeyCache.ToList()
                        .Where(cache => cache.ResponseKeysMap.Values.Contains(responseKey) && cache.ResponseKeysMap.ContainsKey(0))
                        .Select(cache => cache.ResponseKeysMap[0]).ToList();
            }
        }
    }
}
