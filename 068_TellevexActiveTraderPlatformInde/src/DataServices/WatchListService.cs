/*
 * Keeps one shared in-memory set of watch lists in step with a remote service over HTTP. A load
 * request fetches and parses the XML list only when the cache is empty and no fetch is running;
 * otherwise it answers at once with the cached read-only view. Modify requests post an XML edit
 * document. On a success response they apply the same change locally and raise
 * WatchListsChangedEvent. Callbacks change the collection through UISync under the same lock the
 * Execute methods take, and connection-state messages clear the cache so the next load refetches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System.Xml.Linq;
using System.Reflection;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Input for a modify call: the list to act on and the operation to perform. Delete reads only
    /// the list's SequenceId, while Add and Edit serialize its name and items.
    /// </summary>
    public class WatchListRequest
    {
        public WatchList WatchList { get; set; }

        public WatchListOperationType Operation { get; set; }
    }

    /// <summary>
    /// Exported as the IWatchListService contract with a shared creation policy, so MEF gives every
    /// importer the same instance and therefore the same cache.
    /// </summary>
    [Export(typeof(IWatchListService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WatchListService : BaseHttpService, IWatchListService, IService<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>, IService<WatchListRequest, ResponseWrapper<bool>>, IMessagingListener
    {
        /// <summary>
        /// Element names in the list response, combined with Namespace when parsing. Some of them
        /// also name elements in the outgoing edit documents, where they are used without a
        /// namespace.
        /// </summary>
        private const string watchListTag = "Watchlist";
        private const string uniqueIdTag = "sequenceId";
        private const string wlNameTag = "name";
        private const string wlItemTag = "symbol";
        private const string symbolTag = "code";
        private const string quantityTag = "quantity";
        private const string purchasePriceTag = "purchase";
        private const string noteTag = "note";

        /// <summary>
        /// Names read from the modify response, which is searched without a namespace. acctName and
        /// acctId also name elements in the edit documents.
        /// </summary>
        private const string accountTag = "Account";
        private const string positionTag = "Position";
        private const string accountIdTag = "acctId";
        private const string accountNameTag = "acctName";
        private const string seqTag = "seq";
        private const string errorAttribute = "ERROR";

        private const string watchListRespTag = "WatchlistResp";

        /// <summary>
        /// Namespace that qualifies every element name looked up in the list response.
        /// </summary>
        private XNamespace Namespace = "http://xmlns.example/ralrivik/at/watchlist/2009/12";

        private ILog _logger;

        private ObservableCollection<WatchList> _watchLists;

        /// <summary>
        /// Read-only wrapper over _watchLists that reflects later additions and removals, so an
        /// instance handed out earlier stays current.
        /// </summary>
        private ReadOnlyObservableCollection<WatchList> _readOnlyWatchLists;

        /// <summary>
        /// Set when a fetch starts and cleared by its success or failure callback. Together with an
        /// empty cache, it decides whether Execute starts another fetch.
        /// </summary>
        private volatile bool _watchlistItemsInFlight = false;

        /// <summary>
        /// Raised only after a successful modify, with the read-only collection as sender.
        /// </summary>
        public event EventHandler WatchListsChangedEvent;

        [ImportingConstructor]
        public WatchListService([Import] IConfiguration configuration, [Import] ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
            _watchLists = new ObservableCollection<WatchList>();
            // The wrapper must sit over this exact collection instance, because all later changes
            // go to _watchLists while callers only ever receive _readOnlyWatchLists.
            _readOnlyWatchLists = new ReadOnlyObservableCollection<WatchList>(_watchLists);
            Subscribe();
        }

        /// <summary>
        /// Example: the first call with an empty cache sets the flag and starts a fetch. A second
        /// call before the response arrives returns Cached with the still-empty view, which fills
        /// in once the fetch completes. After lists exist, every call returns Cached.
        /// </summary>
        public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> request)
        {
            lock (this)
            {
                if (_readOnlyWatchLists.Count == 0 && _watchlistItemsInFlight == false)
                {
                    _watchlistItemsInFlight = true;
                    Dictionary<string, object> parameters = new Dictionary<string, object>();

                    // No parameters are sent. ProcessWatchListAsync handles a response, and
                    // HandleWatchListListExceptionAsync handles a failed request.
                    Update(_endpoints["WatchListEndpoint"], request, parameters, ProcessWatchListAsync, HandleWatchListListExceptionAsync);
                }
                else
                {
                    request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<WatchList>>(null)
                    {
                        Status = ResponseStatusCode.Cached,
                        Response = _readOnlyWatchLists
                    });
                }
            }
        }

        /// <summary>
        /// Builds the XMLDATA parameter for the chosen operation and posts it to the modify
        /// endpoint. An operation other than Add, Delete or Edit sends no XMLDATA. A request
        /// without a watch list is answered at once with Cached and false, and no call is made.
        /// </summary>
        public void Execute(Request<WatchListRequest, ResponseWrapper<bool>> request)
        {
            lock (this)
            {
                if (request.RequestParams.WatchList != null)
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();

                    switch (request.RequestParams.Operation)
                    {
                        case WatchListOperationType.Add:
                            parameters.Add("XMLDATA", BuildAddXMLRequestString(request.RequestParams.WatchList));
                            break;
                        case WatchListOperationType.Delete:
                            parameters.Add("XMLDATA", BuildDeleteXMLRequestString(request.RequestParams.WatchList.SequenceId));
                            break;
                        case WatchListOperationType.Edit:
                            parameters.Add("XMLDATA", BuildEditXMLRequestString(request.RequestParams.WatchList));
                            break;

                    }

                    Update(_endpoints["WatchListModifyEndpoint"],
                           request,
                           parameters,
                           ProcessWatchListModifyAsync,
                           HandleWatchListListModifyExceptionAsync);
                }
                else
                {
                    request.InvokeComplete(new ResponseWrapper<bool>(null)
                    {
                        Status = ResponseStatusCode.Cached,
                        Response = false
                    });
                }
            }
        }

        /// <summary>
        /// ParseWatchListResponse returns a lazy query, so the XML is actually read when the
        /// foreach inside the posted delegate enumerates it. Lists are appended in name order to
        /// the existing collection. The caller then receives Succeeded with the shared view, and
        /// only after that is the in-flight flag cleared.
        /// </summary>
        protected void ProcessWatchListAsync(HttpServiceContext<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> asyncContext)
        {

            try
            {
                var watchlists = ParseWatchListResponse(asyncContext.Context.XmlData);

                UISync.Post(() =>
                {
                    lock (this)
                    {
                        foreach (var item in watchlists)
                        {
                            _watchLists.Add(item);
                        }

                        asyncContext.Request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<WatchList>>(null)
                        {
                            Status = ResponseStatusCode.Succeeded,
                            Response = _readOnlyWatchLists
                        });

                        // If the response held no lists, the cache stays empty, so the next load
                        // request fetches again.
                        _watchlistItemsInFlight = false;
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing watchlist response", ex);
                
                // On failure the caller still receives the shared view, possibly empty, marked
                // Failed.
                asyncContext.Request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<WatchList>>(null)
                {
                    Status = ResponseStatusCode.Failed,
                    Response = _readOnlyWatchLists
                });

                _watchlistItemsInFlight = false;
            }
        }

        /// <summary>
        /// Maps each Watchlist element that has a sequenceId child to a WatchList and skips the
        /// rest; a missing name becomes an empty string. Each symbol element with a code child
        /// becomes an item. A missing quantity or purchase becomes 0 and a missing note becomes
        /// empty. The item's SequenceId is the parent list's id, and its SymbolSequenceId is the
        /// item's own sequenceId. Lists are ordered by Name with the default string comparer.
        /// </summary>
        private IOrderedEnumerable<WatchList> ParseWatchListResponse(XDocument xmlData)
        {
            return xmlData.Descendants(Namespace + watchListTag)
                                      .Where(watchlist => watchlist.Element(Namespace + uniqueIdTag) != null)
                                      .Select(watchlist => new WatchList()
                                      {
                                          SequenceId = watchlist.Element(Namespace + uniqueIdTag).Value,
                                          Name = watchlist.Element(Namespace + wlNameTag) != null ? watchlist.Element(Namespace + wlNameTag).Value : String.Empty,
                                          WatchListItems = new ObservableCollection<WatchListItem>(watchlist.Descendants(Namespace + wlItemTag)
                                                                                                            .Where(watchListItem => watchListItem.Element(Namespace + symbolTag) != null)
                                                                                                            .Select(watchListItem => new WatchListItem()
                                                                                                            {
                                                                                                                Symbol = watchListItem.Element(Namespace + symbolTag).Value,
                                                                                                                Quantity = watchListItem.Element(Namespace + quantityTag) != null ? Double.Parse(watchListItem.Element(Namespace + quantityTag).Value) : 0,
                                                                                                                PurchasePrice = watchListItem.Element(Namespace + purchasePriceTag) != null ? Double.Parse(watchListItem.Element(Namespace + purchasePriceTag).Value) : 0,
                                                                                                                Notes = watchListItem.Element(Namespace + noteTag) != null ? watchListItem.Element(Namespace + noteTag).Value : String.Empty,
                                                                                                                SequenceId = watchlist.Element(Namespace + uniqueIdTag).Value,
                                                                                                                SymbolSequenceId = watchListItem.Element(Namespace + uniqueIdTag).Value
                                                                                                            }).ToList().OrderBy(item =>
                                                                                                            {
                                                                                                                // Items are ordered by SymbolSequenceId as a number,
                                                                                                                // not as text. TryParse writes 0 when parsing fails,
                                                                                                                // replacing this initial value, so a non-numeric id
                                                                                                                // sorts as 0. For example, ids "12", "3" and "x"
                                                                                                                // come out as "x", "3", "12".
                                                                                                                long parsedValue = Int64.MinValue;
                                                                                                                Int64.TryParse(item.SymbolSequenceId, out parsedValue);
                                                                                                                return parsedValue;
                                                                                                            }))
                                      }).OrderBy(wl => wl.Name);
        }

        /// <summary>
        /// Clears the in-flight flag before completing, so a load request made from the completion
        /// callback finds an empty cache with no fetch running and starts a new one.
        /// </summary>
        protected void HandleWatchListListExceptionAsync(HttpServiceContext<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving watchlist");
            _watchlistItemsInFlight = false;

            asyncContext.Request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<WatchList>>(null)
            {
                Status = ResponseStatusCode.Failed,
                Response = _readOnlyWatchLists
            });
        }

        /// <summary>
        /// Runs its whole check-and-update step through UISync.Send. The lock is held only while it
        /// reads the response and changes _watchLists; the caller is completed and
        /// WatchListsChangedEvent raised after the lock is released. The inner catch completes and
        /// returns, so the later completion code is skipped on that path, and the outer catch
        /// handles exceptions that escape the Send call.
        /// </summary>
        protected void ProcessWatchListModifyAsync(HttpServiceContext<WatchListRequest, ResponseWrapper<bool>> asyncContext)
        {

            try
            {
                UISync.Send(() =>
                {
                    bool isError = false;

                    lock (this)
                    {
                        try
                        {
                            XDocument xmlData = asyncContext.Context.XmlData;

                            if (xmlData != null)
                            {
                                // The response root is looked up without the namespace, and
                                // SingleOrDefault throws when more than one WatchlistResp element
                                // exists, which lands in the inner catch. Any ERROR value other
                                // than "0" counts as failure.
                                XElement rootNode = xmlData.Descendants(watchListRespTag).SingleOrDefault();

                                isError = (rootNode.GetAttrValue(errorAttribute) != "0");
                            }
                            else
                            {
                                isError = true;
                            }

                            // Only Delete and Add change _watchLists here; a successful Edit
                            // leaves the collection as it is.
                            if (!isError)
                            {
                                if (asyncContext.Request.RequestParams.Operation == WatchListOperationType.Delete)
                                {
                                    // Matches on SequenceId. If no local list matches, Remove
                                    // receives null and the collection is unchanged.
                                    var watchListToDelete = _watchLists.Where(w => w.SequenceId == asyncContext.Request.RequestParams.WatchList.SequenceId).FirstOrDefault();
                                    _watchLists.Remove(watchListToDelete);

                                }
                                else if (asyncContext.Request.RequestParams.Operation == WatchListOperationType.Add)
                                {
                                    // The server's account id becomes the new list's SequenceId,
                                    // found by matching acctName to the list name. Example: a list
                                    // named Tech with a response Account whose acctName is Tech
                                    // and acctId is 42 gets SequenceId 42. Without a match, the id
                                    // from the request is kept.
                                    string accountId = asyncContext.Request.RequestParams.WatchList.SequenceId;
                                    XElement account = xmlData.Descendants(accountTag).FirstOrDefault(x => x.Element(accountNameTag).Value == asyncContext.Request.RequestParams.WatchList.Name);

                                    if (account != null && account.Element(accountIdTag) != null)
                                    {
                                        accountId = account.Element(accountIdTag).Value;
                                    }

                                    // The request's own WatchList object is changed and added to
                                    // the cache, not a copy of it.
                                    var watchListToAdd = asyncContext.Request.RequestParams.WatchList;
                                    watchListToAdd.SequenceId = accountId;
                                    _watchLists.Add(watchListToAdd);

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(MethodBase.GetCurrentMethod(), "Error processing watchlist response", ex);
                            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null)
                            {
                                Status = ResponseStatusCode.Failed,
                                Response = false
                            });
                            return;
                        }
                    }

                    // Reached with isError set when the ERROR attribute was not "0" or no XML came
                    // back.
                    if (isError)
                    {
                        asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null)
                        {
                            Status = ResponseStatusCode.Failed,
                            Response = false
                        });
                    }
                    else
                    {
                        asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null)
                        {
                            Status = ResponseStatusCode.Succeeded,
                            Response = true
                        });

                        // The event fires after the caller's completion, with the read-only view
                        // as sender and empty event args.
                        if (WatchListsChangedEvent != null)
                        {
                            WatchListsChangedEvent(_readOnlyWatchLists, EventArgs.Empty);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing watchlist response", ex);

                asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null)
                {
                    Status = ResponseStatusCode.Failed,
                    Response = false
                });
            }
        }

        /// <summary>
        /// Called when the modify request itself fails; it completes with Failed and false and
        /// leaves _watchLists unchanged.
        /// </summary>
        protected void HandleWatchListListModifyExceptionAsync(HttpServiceContext<WatchListRequest, ResponseWrapper<bool>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving watchlist");

            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>(null)
            {
                Status = ResponseStatusCode.Failed,
                Response = false
            });
        }

        /// <summary>
        /// Produces a single-line EditWatchlist document with tran "add", the list name, a zero
        /// cash balance and one position per item. Notes are percent-escaped, so "a b&amp;c" is
        /// sent as "a%20b%26c", and a null note becomes an empty element. No id is sent; the id
        /// comes back in the response.
        /// </summary>
        private string BuildAddXMLRequestString(WatchList watchList)
        {
            XDocument xmlDoc = new XDocument(
                    new XElement("EditWatchlist",
                        new XAttribute("tran", "add"),
                        new XElement(accountNameTag, watchList.Name),
                        new XElement("cashBalance", 0),
                        watchList.WatchListItems.Select(item => new XElement(
                                "position",
                                    new XElement(wlItemTag, item.Symbol),
                                    new XElement(quantityTag, item.Quantity),
                                    new XElement(purchasePriceTag, item.PurchasePrice),
                                    new XElement(noteTag, (item.Notes != null ? Uri.EscapeDataString(item.Notes) : String.Empty)),
                                    new XElement("watch", "N")
                            ))
                        )
                );

            return xmlDoc.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Same shape as the add document, but with tran "edit" and an acctId element carrying the
        /// list's SequenceId ahead of the name.
        /// </summary>
        private string BuildEditXMLRequestString(WatchList watchList)
        {
            XDocument xmlDoc = new XDocument(
                    new XElement("EditWatchlist",
                        new XAttribute("tran", "edit"),
                        new XElement(accountIdTag, watchList.SequenceId),
                        new XElement(accountNameTag, watchList.Name),
                        new XElement("cashBalance", 0),
                        watchList.WatchListItems.Select(item => new XElement("position",
                                new XElement(wlItemTag, item.Symbol),
                                new XElement(quantityTag, item.Quantity),
                                new XElement(purchasePriceTag, item.PurchasePrice),
                                new XElement(noteTag, (item.Notes != null ? Uri.EscapeDataString(item.Notes) : String.Empty)),
                                new XElement("watch", "N")
                            ))
                        )
                );

            return xmlDoc.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Delete sends only the list's id and a fixed listType value, with nothing about the
        /// items.
        /// </summary>
        private string BuildDeleteXMLRequestString(string sequenceId)
        {
            XDocument xmlDoc = new XDocument(
                new XElement("EditWatchlist",
                    new XAttribute("tran", "delete"),
                    new XElement(accountIdTag, sequenceId),
                    new XElement("listType", "ATP")
                )
            );

            return xmlDoc.ToString(SaveOptions.DisableFormatting);
        }


        /// <summary>
        /// Clearing on both Connected and Disconnected empties the cache. The next load Execute
        /// then finds Count 0 and fetches again if no fetch is running, and the read-only view
        /// reports the removal to its observers.
        /// </summary>
        public void Subscribe()
        {
            MessagingService<ApplicationStateSubject>.Instance
                                               .Subscribe((subject) =>
                                               {
                                                   if (subject.Equals(ApplicationStateSubject.Connected) ||
                                                       subject.Equals(ApplicationStateSubject.Disconnected))
                                                   {
                                                       _watchLists.Clear();
                                                   }
                                               });
        }


        public void Unsubscribe()
        {
            
        }
    }
}
