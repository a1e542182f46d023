/*
 * Fetches tax lots for a position from two HTTP endpoints, one for open lots and one for tradable
 * lots, parses each XML reply into TaxLot objects and caches them by LotsKey. Execute returns a
 * cached read-only collection unless a forced update is requested. Otherwise it passes a query
 * string to the inherited Update call, along with a processing callback and a failure callback.
 * The processing callbacks parse the reply, sort the lots newest first, refresh the caches through
 * UISync.Send and then complete the request, while the failure callbacks complete it with an
 * error. A Logout or Reset message empties all four caches, so the next request for any key goes
 * back to the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The shared creation policy gives one instance per container, so every importer of
    /// ITaxLotService shares these caches and the single message subscription.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ITaxLotService))]
    public class TaxLotService : BaseHttpService, ITaxLotService, IMessagingListener
    {
        /// <summary>
        /// This XML namespace qualifies every element name read from the open-lots reply. A name
        /// built with a different namespace matches no element, and Descendants then returns
        /// nothing.
        /// </summary>
        private XNamespace OLNamespace = "http://xmlns.example/ralrivik/at/taxlots/2011/08";
        /// <summary>
        /// This XML namespace qualifies every element name read from the tradable-lots reply,
        /// including the status that ParseStatus reads.
        /// </summary>
        private XNamespace TLNamespace = "http://xmlns.example/ralrivik/at/trade/2011/08";

        /// <summary>
        /// These are element names in the open-lots reply, each combined with OLNamespace; each
        /// taxlot element becomes one TaxLot.
        /// </summary>
        private const string TaxLotsResponseTag = "taxlot";
        private const string DisplayDateAcquiredTag = "displayDateAcquired";
        private const string EventDateResponseTag = "eventDate";
        private const string QuantityAvailableResponseTag = "quantity";
        private const string HoldingPeriodResponseTag = "term";
        private const string UnrealizedGainLossResponseTag = "unrealizedGainLoss";
        private const string PercentUnrealizedGainLossResponseTag = "percentUnrealizedGainLoss";
        private const string CostBasisResponseTag = "basis";
        private const string CostBasisPerShareResponseTag = "basisPerUnit";
        private const string ForeignCostBasisResponseTag = "foreignLotBasis";
        private const string ForeignCostBasisPerShareResponseTag = "foreignLotBasisPerShare";
        private const string ForeignUnrealizedGainLossResponseTag = "foreignNetUnrealizedGainLoss";
        private const string ForeignPercentUnrealizedGainLossResponseTag = "foreignPercentUnrealizedGainLoss";
        private const string ForeignCurrencyTag = "foreignBuyCurrCd";
        private const string OpenLotsWashLotIndTag = "washLotIndicator";

        /// <summary>
        /// These are element names in the tradable-lots reply, each combined with TLNamespace; each
        /// taxLot element becomes one TaxLot.
        /// </summary>
        private const string TLTaxLotsResponseTag = "taxLot";
        private const string TLDateAcquriedTag = "tlaAcqDate";
        private const string TLPriceAcquriedTag = "localAcqPrice";
        private const string TLQuantityAvailableResponseTag = "tlaLotQty";
        private const string TLHoldingPeriodResponseTag = "tlaTerm";
        private const string TLUnrealizedGainLossResponseTag = "tlaNetUrealGl";
        private const string TLCostBasisResponseTag = "tlaBasTot";
        private const string TLCostBasisPerShareResponseTag = "tlaBasPerShare";
        private const string TLEventIDTag = "eventId";
        private const string TLOriginatingEventIDTag = "originatingEventId";
        private const string WashSaleIndTag = "washSaleInd";
        /// <summary>
        /// Only the open-lots parser reads this element, and it reads it under OLNamespace.
        /// </summary>
        private const string IsMarkToMarketTag = "markToMarketIndicator";

        private ILog _logger;
        /// <summary>
        /// Holds the mutable open-lot collections keyed by LotsKey. A refresh clears and refills an
        /// existing collection rather than replacing it, so anything bound to it sees the change.
        /// </summary>
        private Dictionary<string, ObservableCollection<TaxLot>> _openLots;
        /// <summary>
        /// Holds the read-only wrappers handed to callers. Each wraps the _openLots collection
        /// under the same key, so a wrapper a caller already holds reflects later refills.
        /// </summary>
        private Dictionary<string, ReadOnlyObservableCollection<TaxLot>> _readOnlyOpenLots;

        /// <summary>
        /// Holds the tradable-lot collections by LotsKey, kept in step with _readOnlyTradableLots
        /// in the same way as the open-lot pair.
        /// </summary>
        private Dictionary<string, ObservableCollection<TaxLot>> _tradableLots;
        private Dictionary<string, ReadOnlyObservableCollection<TaxLot>> _readOnlyTradableLots;

        /// <summary>
        /// MEF supplies the configuration and logger, and the base class receives both. The caches
        /// start empty, and the Logout/Reset subscription is made once per instance.
        /// </summary>
        [ImportingConstructor]
        public TaxLotService([Import]IConfiguration configuration, [Import]ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
            _openLots = new Dictionary<string, ObservableCollection<TaxLot>>();
            _readOnlyOpenLots = new Dictionary<string, ReadOnlyObservableCollection<TaxLot>>();

            _tradableLots = new Dictionary<string, ObservableCollection<TaxLot>>();
            _readOnlyTradableLots = new Dictionary<string, ReadOnlyObservableCollection<TaxLot>>();

            if (this != null)
            {
                Subscribe();
            }
        }

        /// <summary>
        /// Routes on RequestType: OpenLots goes to the open-lots endpoint and every other value
        /// goes to the tradable-lots endpoint. A cache hit completes the request at once with Cache
        /// status. Otherwise the result arrives later through a processing callback or an exception
        /// handler.
        /// </summary>
        public void Execute(Kali.Common.Abstractions.Request<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>> request)
        {
            if (request.RequestParams.RequestType == TaxLotRequestType.OpenLots)
            {
                // A cache hit needs all three conditions: no forced update, the key present, and a
                // non-null value. With IsForceUpdate set, the request always goes to the server
                // even when the key is already cached.
                if (!request.RequestParams.IsForceUpdate && _readOnlyOpenLots.Keys.Contains(request.RequestParams.LotsKey) && _readOnlyOpenLots[request.RequestParams.LotsKey] != null)
                {
                    request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>()
                    {
                        Status = ResponseStatusCode.Cache,
                        Response = _readOnlyOpenLots[request.RequestParams.LotsKey]
                    });
                    // Returning here keeps Update from being called, so the request is completed
                    // only once.
                    return;
                }

                // The open-lots query sends eight parameters, copied from the request without
                // checks.
                var queryString = new Dictionary<string, object>();
                queryString.Add("ACCOUNT", request.RequestParams.AccountNumber);
                queryString.Add("QUOTE_REQUEST_ID", request.RequestParams.QuoteRequestId);
                queryString.Add("CUSIP", request.RequestParams.Cusip);
                queryString.Add("ASSET_ID", request.RequestParams.AssetId);
                queryString.Add("ACCT_TYPE_CODE", request.RequestParams.AccountType);
                queryString.Add("POSITION_TYPE_CODE", request.RequestParams.PositionType);
                queryString.Add("SYMBOL", request.RequestParams.Symbol);
                queryString.Add("FOREIGN_POSITION_IND", request.RequestParams.ForeignPositionIndex);
                // Both callbacks go to the inherited Update, which is given the endpoint from
                // _endpoints; each callback ends by calling InvokeComplete on the request.
                this.Update<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>>(this._endpoints["OpenLotsEndpoint"], request, queryString, this.ProcessOpenLotsAsync, HandleOpenLotsExceptionAsync);
            }
            else
            {
                // The tradable-lots cache hit follows the same three conditions, checked against
                // the tradable caches.
                if (!request.RequestParams.IsForceUpdate && _readOnlyTradableLots.Keys.Contains(request.RequestParams.LotsKey) && _readOnlyTradableLots[request.RequestParams.LotsKey] != null)
                {
                    request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>()
                    {
                        Status = ResponseStatusCode.Cache,
                        Response = _readOnlyTradableLots[request.RequestParams.LotsKey]
                    });
                    return;
                }

                // The tradable-lots query sends only three parameters, and the account type goes
                // under ACCT_TYPE, not ACCT_TYPE_CODE as in the open-lots query.
                var queryString = new Dictionary<string, object>();
                queryString.Add("ACCOUNT", request.RequestParams.AccountNumber);
                queryString.Add("ACCT_TYPE", request.RequestParams.AccountType);
                queryString.Add("SYMBOL", request.RequestParams.Symbol);
                this.Update<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>>(this._endpoints["TradableLotsEndpoint"], request, queryString, this.ProcessTradableLotsAsync, HandleTradableLotsExceptionAsync);
            }
        }

        /// <summary>
        /// Turns an open-lots reply into the cached collection for LotsKey and completes the
        /// request. There are three outcomes: a status error returns whatever is cached (or null),
        /// a good reply returns the cache with OK, and any exception returns null with Error.
        /// </summary>
        protected void ProcessOpenLotsAsync(HttpServiceContext<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>> asyncContext)
        {
            ResponseWrapper<ReadOnlyObservableCollection<TaxLot>> response = new ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>(_logger);
            try
            {
                var xdoc = asyncContext.Context.XmlData;
                // On an Error status the request completes with the earlier cached collection for
                // this key, if one exists, so a failed refresh still returns stale data rather
                // than nothing.
                if (response.ParseStatus(xdoc, OLNamespace, MethodInfo.GetCurrentMethod().Name) == ResponseStatusCode.Error)
                {
                    if (_readOnlyOpenLots.Keys.Contains(asyncContext.Request.RequestParams.LotsKey))
                    {
                        response.Response = _readOnlyOpenLots[asyncContext.Request.RequestParams.LotsKey];
                    }
                    else
                    {
                        response.Response = null;
                    }
                    asyncContext.Request.InvokeComplete(response);
                    return;
                }

                // Each taxlot element anywhere in the document becomes one TaxLot. Dates, numbers
                // and flags go through GetElemValue with a Convert function, and string fields are
                // read without one. If a converter throws, control passes to the catch block and
                // the whole reply fails, not just that lot.
                List<TaxLot> xmlLots = xdoc.Descendants(OLNamespace + TaxLotsResponseTag)
                                           .Select(lot => new TaxLot
                                                          {
                                                              DateAcquired = lot.GetElemValue<DateTime>(OLNamespace + DisplayDateAcquiredTag, Convert.ToDateTime),
                                                              EventDate = lot.GetElemValue<DateTime>(OLNamespace + EventDateResponseTag, Convert.ToDateTime),
                                                              QuantityAvailable = lot.GetElemValue<double>(OLNamespace + QuantityAvailableResponseTag, Convert.ToDouble),
                                                              HoldingPeriod = lot.GetElemValue(OLNamespace + HoldingPeriodResponseTag),
                                                              UnrealizedGainLoss = lot.GetElemValue<double>(OLNamespace + UnrealizedGainLossResponseTag, Convert.ToDouble),
                                                              PercentUnrealizedGainLoss = lot.GetElemValue<double>(OLNamespace + PercentUnrealizedGainLossResponseTag, Convert.ToDouble),
                                                              CostBasis = lot.GetElemValue<double>(OLNamespace + CostBasisResponseTag, Convert.ToDouble),
                                                              CostBasisPerShare = lot.GetElemValue<double>(OLNamespace + CostBasisPerShareResponseTag, Convert.ToDouble),
                                                              ForeignCostBasis = lot.GetElemValue<double>(OLNamespace + ForeignCostBasisResponseTag, Convert.ToDouble),
                                                              ForeignCostBasisPerShare = lot.GetElemValue<double>(OLNamespace + ForeignCostBasisPerShareResponseTag, Convert.ToDouble),
                                                              ForeignUnrealizedGainLoss = lot.GetElemValue<double>(OLNamespace + ForeignUnrealizedGainLossResponseTag, Convert.ToDouble),
                                                              ForeignPercentUnrealizedGainLoss = lot.GetElemValue<double>(OLNamespace + ForeignPercentUnrealizedGainLossResponseTag, Convert.ToDouble),
                                                              ForeignCurrency = lot.GetElemValue(OLNamespace + ForeignCurrencyTag),
                                                              IsMarkToMarket = lot.GetElemValue<Boolean>(OLNamespace + IsMarkToMarketTag, Convert.ToBoolean),
                                                              IsWashSale = lot.GetElemValue<Boolean>(OLNamespace + OpenLotsWashLotIndTag, Convert.ToBoolean)
                                                          }).ToList();

                if (xmlLots != null)
                {
                    // An empty reply leaves the cache as it was. A key cached earlier keeps its
                    // old lots and is returned below with OK, while an uncached key gets a null
                    // Response with OK.
                    if (xmlLots.Count > 0)
                    {
                        // Sorts newest acquisition first; lots acquired on days 3, 1 and 2 come
                        // out in the order 3, 2, 1.
                        xmlLots = xmlLots.OrderByDescending(lot => lot.DateAcquired).ToList();

                        // Every write to the two open-lot dictionaries happens inside the delegate
                        // passed to UISync.Send.
                        UISync.Send(() =>
                        {
                            if (_openLots.Keys.Contains(asyncContext.Request.RequestParams.LotsKey))
                            {
                                if (_openLots[asyncContext.Request.RequestParams.LotsKey] != null)
                                {
                                    // Clearing and re-adding keeps the same ObservableCollection
                                    // instance, which raises a Reset and then one Add per lot, so
                                    // bound views and wrappers stay attached.
                                    _openLots[asyncContext.Request.RequestParams.LotsKey].Clear();

                                    foreach (var lot in xmlLots)
                                    {
                                        _openLots[asyncContext.Request.RequestParams.LotsKey].Add(lot);
                                    }
                                }
                                else
                                {
                                    // A key mapped to null gets a new collection built from the
                                    // parsed lots.
                                    _openLots[asyncContext.Request.RequestParams.LotsKey] = new ObservableCollection<TaxLot>(xmlLots);
                                }

                                // The read-only entry is rebuilt on every refresh, but it wraps
                                // the same collection, so wrappers handed out earlier stay valid.
                                _readOnlyOpenLots[asyncContext.Request.RequestParams.LotsKey] = new ReadOnlyObservableCollection<TaxLot>(_openLots[asyncContext.Request.RequestParams.LotsKey]);
                            }
                            else
                            {
                                // On the first load for a key, both dictionaries get an entry
                                // together, so their key sets stay the same.
                                _openLots.Add(asyncContext.Request.RequestParams.LotsKey, new ObservableCollection<TaxLot>(xmlLots));
                                _readOnlyOpenLots.Add(asyncContext.Request.RequestParams.LotsKey, new ReadOnlyObservableCollection<TaxLot>(_openLots[asyncContext.Request.RequestParams.LotsKey]));
                            }
                        });
                    }
                }

                // After a good reply, the Response is the wrapper for this key if one now exists,
                // and null otherwise; the status is OK either way.
                if (_readOnlyOpenLots.Keys.Contains(asyncContext.Request.RequestParams.LotsKey))
                {
                    response.Response = _readOnlyOpenLots[asyncContext.Request.RequestParams.LotsKey];
                    response.Status = ResponseStatusCode.OK;
                }
                else
                {
                    response.Response = null;
                    response.Status = ResponseStatusCode.OK;
                }

                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception ex)
            {
                // Any exception during parsing or caching is logged and reported as Error with a
                // null Response. This differs from a status error, which returns the cached data.
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error processing OpenLots", ex);

                response.Response = null;
                response.Status = ResponseStatusCode.Error;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Follows the same flow as ProcessOpenLotsAsync, but for the tradable-lots reply,
        /// TLNamespace and the tradable caches; only the field mapping differs.
        /// </summary>
        protected void ProcessTradableLotsAsync(HttpServiceContext<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>> asyncContext)
        {
            ResponseWrapper<ReadOnlyObservableCollection<TaxLot>> response = new ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>(_logger);
            try
            {
                var xdoc = asyncContext.Context.XmlData;
                if (response.ParseStatus(xdoc, TLNamespace, MethodInfo.GetCurrentMethod().Name) == ResponseStatusCode.Error)
                {
                    if (_readOnlyTradableLots.Keys.Contains(asyncContext.Request.RequestParams.LotsKey))
                    {
                        response.Response = _readOnlyTradableLots[asyncContext.Request.RequestParams.LotsKey];
                    }
                    else
                    {
                        response.Response = null;
                    }
                    asyncContext.Request.InvokeComplete(response);
                    return;
                }

                List<TaxLot> xmlLots = (from lot in xdoc.Descendants(TLNamespace + TLTaxLotsResponseTag)
                                        select new TaxLot
                                        {
                                            // Tradable lots set PriceAcquired, EventID and
                                            // OriginatingEventID but none of the percent or
                                            // foreign-currency fields. IsWashSale is true only
                                            // when washSaleInd exists and its text is exactly
                                            // "true"; "True", "1" or a missing element all give
                                            // false.
                                            DateAcquired = lot.GetElemValue<DateTime>(TLNamespace + TLDateAcquriedTag, Convert.ToDateTime),
                                            PriceAcquired = lot.GetElemValue<double>(TLNamespace + TLPriceAcquriedTag, Convert.ToDouble),
                                            EventDate = lot.GetElemValue<DateTime>(TLNamespace + TLDateAcquriedTag, Convert.ToDateTime),
                                            QuantityAvailable = lot.GetElemValue<double>(TLNamespace + TLQuantityAvailableResponseTag, Convert.ToDouble),
                                            HoldingPeriod = lot.GetElemValue(TLNamespace + TLHoldingPeriodResponseTag),
                                            UnrealizedGainLoss = lot.GetElemValue<double>(TLNamespace + TLUnrealizedGainLossResponseTag, Convert.ToDouble),
                                            CostBasis = lot.GetElemValue<double>(TLNamespace + TLCostBasisResponseTag, Convert.ToDouble),
                                            CostBasisPerShare = lot.GetElemValue<double>(TLNamespace + TLCostBasisPerShareResponseTag, Convert.ToDouble),
                                            EventID = lot.GetElemValue(TLNamespace + TLEventIDTag),
                                            OriginatingEventID = lot.GetElemValue(TLNamespace + TLOriginatingEventIDTag),
                                            IsWashSale = lot.Element(TLNamespace + WashSaleIndTag) != null && lot.GetElemValue(TLNamespace + WashSaleIndTag) == "true"
                                        }).ToList();

                if (xmlLots != null)
                {
                    if (xmlLots.Count > 0)
                    {
                        // Sorts newest acquisition first, as for open lots.
                        xmlLots = xmlLots.OrderByDescending(lot => lot.DateAcquired).ToList();

                        // Writes to the tradable dictionaries follow the same rules as for open
                        // lots: an existing collection is refilled, a null one is replaced and a
                        // new key is added to both dictionaries.
                        UISync.Send(() =>
                        {
                            if (_tradableLots.Keys.Contains(asyncContext.Request.RequestParams.LotsKey))
                            {
                                if (_tradableLots[asyncContext.Request.RequestParams.LotsKey] != null)
                                {
                                    // Refilling in place keeps existing bindings to this
                                    // collection working.
                                    _tradableLots[asyncContext.Request.RequestParams.LotsKey].Clear();

                                    foreach (var lot in xmlLots)
                                    {
                                        _tradableLots[asyncContext.Request.RequestParams.LotsKey].Add(lot);
                                    }
                                }
                                else
                                {
                                    _tradableLots[asyncContext.Request.RequestParams.LotsKey] = new ObservableCollection<TaxLot>(xmlLots);
                                }

                                // A new wrapper is built over the same collection each time.
                                _readOnlyTradableLots[asyncContext.Request.RequestParams.LotsKey] = new ReadOnlyObservableCollection<TaxLot>(_tradableLots[asyncContext.Request.RequestParams.LotsKey]);
                            }
                            else
                            {
                                // On the first load for this key, both tradable dictionaries gain
                                // the key at the same time.
                                _tradableLots.Add(asyncContext.Request.RequestParams.LotsKey, new ObservableCollection<TaxLot>(xmlLots));
                                _readOnlyTradableLots.Add(asyncContext.Request.RequestParams.LotsKey, new ReadOnlyObservableCollection<TaxLot>(_tradableLots[asyncContext.Request.RequestParams.LotsKey]));
                            }
                        });
                    }
                }

                // As for open lots, an empty reply for an uncached key completes with OK and a
                // null Response.
                if (_readOnlyTradableLots.Keys.Contains(asyncContext.Request.RequestParams.LotsKey))
                {
                    response.Response = _readOnlyTradableLots[asyncContext.Request.RequestParams.LotsKey];
                    response.Status = ResponseStatusCode.OK;
                }
                else
                {
                    response.Response = null;
                    response.Status = ResponseStatusCode.OK;
                }

                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception ex)
            {
                // Failures in the tradable-lots reply are logged and reported as Error with no
                // cached fallback.
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error processing TradableLots", ex);

                response.Response = null;
                response.Status = ResponseStatusCode.Error;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Update calls this failure callback for open lots. It logs and completes with Error and a
        /// null Response without checking the cache, even when cached lots exist for the key.
        /// </summary>
        protected void HandleOpenLotsExceptionAsync(HttpServiceContext<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error retrieving OpenLots");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>()
            {
                Status = ResponseStatusCode.Error,
                Response = null
            });
        }

        /// <summary>
        /// This is the failure callback for tradable lots, with the same behaviour: Error, a null
        /// Response and no cache lookup.
        /// </summary>
        protected void HandleTradableLotsExceptionAsync(HttpServiceContext<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error retrieving TradableLots");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>()
            {
                Status = ResponseStatusCode.Error,
                Response = null
            });
        }

        /// <summary>
        /// Listens for ApplicationStateSubject messages; on Logout or Reset it empties all four
        /// caches so lots from the earlier session are not served from cache. All other subjects
        /// are ignored.
        /// </summary>
        public void Subscribe()
        {
            MessagingService<ApplicationStateSubject>.Instance
                .Subscribe((subject) =>
                           {
                               if (subject.Equals(ApplicationStateSubject.Logout) || subject.Equals(ApplicationStateSubject.Reset))
                               {
                                   _logger.Info(string.Format("TaxLotService: Clear cache"));
                                   // Clearing the dictionaries drops the entries but leaves the
                                   // collections themselves intact. A caller still holding a
                                   // wrapper keeps seeing the old lots, and the next request for
                                   // that key builds a new collection.
                                   _openLots.Clear();
                                   _tradableLots.Clear();
                                   _readOnlyOpenLots.Clear();
                                   _readOnlyTradableLots.Clear();
                               }
                           });
        }

        public void Unsubscribe()
        {
        }
    }
}
