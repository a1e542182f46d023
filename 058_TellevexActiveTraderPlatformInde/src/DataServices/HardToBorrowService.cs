/*
 * Looks up short-sale locate data for one account and symbol through an XML passthrough endpoint
 * and keeps a per-symbol cache of the parsed results. Execute first serves a cached response if it
 * is younger than the refresh time. Otherwise it fills the request XML template and hands it to
 * the base class's Update. Update calls back into ProcessHardToBorrowAsync with the reply or into
 * HandleHardToBorrowExceptionAsync on failure. The reply callback parses the reply, completes the
 * request, refreshes the cache and then drops stale entries. The cache dictionary is shared
 * between calls and callbacks, and each read or write of it in those methods is made under a lock
 * on the service instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Exported as one shared instance, so every importer uses the same cache.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHardToBorrowService))]
    public class HardToBorrowService : BaseHttpService, IHardToBorrowService
    {
        #region Constants

        /// <summary>
        /// Element names looked up in the reply XML by ProcessHardToBorrowAsync.
        /// </summary>
        private const string SecurityDataTag = "SECURITY_DATA";
        private const string SymbolTag = "SYMBOL";
        private const string LocateDetailTag = "LOCATE_DETAIL";
        private const string QuanityAvailableTag = "QTY_AVAILABLE";
        private const string InterestRateTag = "INTREST_RATE";
        private const string H2BIndicatorTag = "HTB_IND";
        private const string StatusTag = "STATUS";
        private const string ErrorTextTag = "ERROR_TEXT";
        private const string ErrorSeverityTag = "ERROR_SEVERITY";
        private const string ErrorCodeTag = "ERROR_CODE";

        /// <summary>
        /// Filled by string.Format in Execute: {0} is the session's product code, {1} the escaped
        /// account number and {2} the escaped symbol. The doubled braces are format escapes, so the
        /// XML that is sent contains single braces at those points. LOCATE_CNT of 1 matches the
        /// single subscripted account and symbol pair.
        /// </summary>
        private const string REQUEST_XML_TEMPLATE =
            @"<?xml version='1.0' encoding='UTF-8'?>
                                                        <ECALOC_REQUEST>
                                                            <PSL_VIEW>ECALOC.VIEW</PSL_VIEW>
                                                            <REQUESTOR_ID>${{rt.az.lid}}</REQUESTOR_ID>
                                                            <PRODUCT_ID>{0}</PRODUCT_ID>
                                                            <MESSAGE_TYPE>IOA</MESSAGE_TYPE>
                                                            <PORTAL_ID>${{rt.az.lid}}</PORTAL_ID>
                                                            <GROUP_ID>${{rt.az.lid}}</GROUP_ID>
                                                            <LOCATE_CNT>1</LOCATE_CNT>
                                                            <ACCT_NUM SUBSCR='[0]'>{1}</ACCT_NUM>
                                                            <SEC_ID_TYPE SUBSCR='[0]'>S</SEC_ID_TYPE>
                                                            <SYMBOL SUBSCR='[0]'>{2}</SYMBOL>
                                                        </ECALOC_REQUEST>";
        #endregion

        private ILog _logger;
        /// <summary>
        /// Keyed by the symbol returned in the reply, not the requested one; each item holds the
        /// last response and the Environment.TickCount reading taken when its reply was processed.
        /// </summary>
        private Dictionary<string, HTBCacheItem> _hardToBorrowCache;
        /// <summary>
        /// Maximum age in milliseconds for a cached response to be reused, and the cutoff for
        /// purging entries.
        /// </summary>
        private int _refreshTime;

        [ImportingConstructor]
        public HardToBorrowService([Import] IConfiguration configuration, [Import]ILog logger)
            : base(configuration, logger)
        {
            this._logger = logger;
            _hardToBorrowCache = new Dictionary<string, HTBCacheItem>();
            // Refresh defaults to 60000 ms when the key is missing or empty. An unparseable value
            // makes int.TryParse write 0, and with no HardToBorrowService section the field also
            // stays 0, so no cached entry of non-negative age passes the check in Execute.
            var htbConfig = configuration.GetDictionary("HardToBorrowService");
            if (htbConfig != null)
            {
                string refreshTime;
                htbConfig.TryGetValue("Refresh", out refreshTime);
                if(string.IsNullOrEmpty(refreshTime))
                    this._refreshTime = 60000;
                else
                    int.TryParse(refreshTime, out this._refreshTime);
            }
        }
        /// <summary>
        /// Resolved on first use; Execute reads the product code from it to fill the request
        /// template.
        /// </summary>
        [Import]
        public Lazy<SessionModel> SessionModelData { get; set; }

        #region IHardToBorrowService implementation

        public void Execute(Kali.Common.Abstractions.Request<HardToBorrowRequest, ResponseWrapper<HardToBorrowResponse>> request)
        {
            string symbol = request.RequestParams.Symbol;
            // The lock keeps the cache lookup and the dispatch of a new request together, against
            // the cache writes and purges made in the reply callback.
            lock (this)
            {
                if (_hardToBorrowCache.ContainsKey(symbol))
                {
                    var entry = _hardToBorrowCache[symbol];
                    // Age is the difference of two Environment.TickCount readings. Example: stored
                    // at 5,000,000 and asked at 5,030,000 with a 60000 refresh gives age 30000, so
                    // the cached response is returned with Cached status and no request is sent.
                    if (entry != null && entry.Response != null &&
                        (Environment.TickCount - entry.TimeStamp) < _refreshTime)
                    {
                        request.InvokeComplete(new ResponseWrapper<HardToBorrowResponse>(null)
                        {
                            Status = ResponseStatusCode.Cached,
                            Response = entry.Response
                        });
                        return;
                    }
                }
                // SecurityElement.Escape replaces XML special characters in the account number and
                // symbol so they can't alter the template's markup.
                var parameters = new Dictionary<string, object> {
                    {
                        "REQUEST_XML",
                        string.Format(REQUEST_XML_TEMPLATE, this.SessionModelData.Value.MauiProductCode,
                            SecurityElement.Escape(request.RequestParams.AccountNumber), SecurityElement.Escape(symbol))
                    }
                };
                // Sends through the endpoint registered under MauiPassthroughEndpoint in the base
                // class's table, with the parse and failure callbacks below.
                Update(_endpoints["MauiPassthroughEndpoint"], request, parameters,
                    ProcessHardToBorrowAsync, HandleHardToBorrowExceptionAsync);
            }
        }

        protected void ProcessHardToBorrowAsync(HttpServiceContext<HardToBorrowRequest, ResponseWrapper<HardToBorrowResponse>> asyncContext)
        {
            var wrapper = new ResponseWrapper<HardToBorrowResponse>(this._logger);
            try
            {
                var xml = asyncContext.Context.XmlData;
                // Taken before parsing so the cache stamp and the stale-entry cutoff below use the
                // same moment.
                var timestamp = Environment.TickCount;
                // A non-success reply status skips parsing and returns an empty response for the
                // requested symbol.
                if (wrapper.ParseMauiStatus(xml, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.Success)
                {
                    // SingleOrDefault throws when the reply has more than one STATUS element, and
                    // the catch then completes the request with null. A severity of E marks an
                    // error.
                    var status = (from statusElement in xml.Descendants(StatusTag)
                                  select new
                                  {
                                      ErrorText = statusElement.GetElemValue(ErrorTextTag),
                                      ErrorCode = statusElement.GetElemValue(ErrorCodeTag),
                                      IsError = statusElement.GetElemValue(ErrorSeverityTag) == "E"
                                  }).SingleOrDefault();
                    // With no STATUS element or an error severity, the reply falls through to an
                    // empty response that is not cached.
                    if (status != null && !status.IsError)
                    {
                        // Symbol and indicator come from the first LOCATE_DETAIL. Quantity and
                        // rate use SingleOrDefault over the LOCATE_DETAIL elements that contain
                        // them. Each is null when no such element exists or its text is empty, and
                        // it throws when more than one LOCATE_DETAIL carries it. Rate is parsed
                        // with the invariant culture, so 2.5 reads as 2.5 in any locale.
                        var response = new HardToBorrowResponse(
                                             (from sec in xml.Descendants(LocateDetailTag)
                                              select sec.Element(SecurityDataTag).GetElemValue(SymbolTag)).FirstOrDefault(),
                                             (from element in xml.Descendants(LocateDetailTag)
                                              where element.Element(QuanityAvailableTag) != null
                                              select
                                                  string.IsNullOrEmpty(element.Element(QuanityAvailableTag).Value) ?
                                                    (int?)null : int.Parse(element.Element(QuanityAvailableTag).Value)).SingleOrDefault(),
                                             (from element in xml.Descendants(LocateDetailTag)
                                              where element.Element(InterestRateTag) != null
                                              select
                                                  string.IsNullOrEmpty(element.Element(InterestRateTag).Value) ?
                                                      (double?)null : double.Parse(element.Element(InterestRateTag).Value, CultureInfo.InvariantCulture)).SingleOrDefault(),
                                             (from sec in xml.Descendants(LocateDetailTag)
                                              select sec.GetElemValue(H2BIndicatorTag)).FirstOrDefault());
                        wrapper.Response = response;
                        // A reply without a symbol is still returned to the caller but is not
                        // cached.
                        if (!String.IsNullOrEmpty(response.Symbol))
                        {
                            lock (this)
                            {
                                // An existing item is updated in place; otherwise a new item is
                                // added under the reply's symbol.
                                if (_hardToBorrowCache.ContainsKey(response.Symbol))
                                {
                                    _hardToBorrowCache[response.Symbol].Response = response;
                                    _hardToBorrowCache[response.Symbol].TimeStamp = timestamp;
                                }
                                else
                                {
                                    _hardToBorrowCache[response.Symbol] = new HTBCacheItem(response, timestamp);
                                }
                            }
                        }
                    }
                    else
                    {
                        wrapper.Response =
                            new HardToBorrowResponse(asyncContext.Request.RequestParams.Symbol, null, null, string.Empty);
                    }
                }                
                else
                {
                    wrapper.Response = new HardToBorrowResponse(asyncContext.Request.RequestParams.Symbol, null, null, string.Empty);
                }
                // The caller is completed before the stale purge below runs.
                asyncContext.Request.InvokeComplete(wrapper);
                //Remove stale items in the cache
                lock (this)
                {
                    // ToList copies the matching entries first, so the dictionary is not modified
                    // while Where enumerates it. Example: with a 60000 refresh, an entry stamped
                    // 1,000,000 is removed when this reply's timestamp is 1,070,000, since 70000
                    // exceeds 60000. The entry just written has age 0 and stays.
                    _hardToBorrowCache.Where(response => ((timestamp - response.Value.TimeStamp) > _refreshTime)).ToList().ForEach(response =>
                    {
                        _hardToBorrowCache.Remove(response.Key);
                    });
                }
            }
            catch (Exception ex)
            {
                // Any parse or callback failure completes the request with null rather than a
                // wrapper, so callers must handle a null result.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing HardToBorrow service response", ex);
                asyncContext.Request.InvokeComplete(null);
            }
        }

        /// <summary>
        /// Called when the request itself fails; like the parse error path, it completes with null.
        /// </summary>
        protected void HandleHardToBorrowExceptionAsync(HttpServiceContext<HardToBorrowRequest, ResponseWrapper<HardToBorrowResponse>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error in HardToBorrow service request");
            asyncContext.Request.InvokeComplete(null);
        }

        #endregion
    }

    /// <summary>
    /// Mutable so ProcessHardToBorrowAsync can refresh Response and TimeStamp of an existing entry;
    /// TimeStamp is an Environment.TickCount reading in milliseconds.
    /// </summary>
    class HTBCacheItem
    {
        public HTBCacheItem(HardToBorrowResponse response, int timeStamp)
        {
            Response = response;
            TimeStamp = timeStamp;
        }
        public HardToBorrowResponse Response { get; set; }
        public int TimeStamp { get; set; }
    }
}
