/*
 * Supplies account data by fetching an account list once from the "MockAccountListEndpoint"
 * endpoint, caching it, and answering later requests from that cache. The list request starts the
 * HTTP call only while the cache is empty. The success and error callbacks are each wrapped so
 * they run under the same lock on this object that both Execute methods take, so cache updates and
 * cache reads do not interleave. The success path copies response cookies and entitlement flags
 * into the shared user and session models, then rebuilds the account collection from the XML.
 * Single-account lookups only find something after a list request has filled the cache.
 */
using System;
using System.Security;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Net;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices.Services
{
    /// <summary>
    /// Interacts with ATSApp REST web service in order to get account list information for a given user.
    /// </summary>
    [Export(typeof(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices.IAccountService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MockAccountService : BaseHttpService, DataServices.IAccountService
    {
        #region Xml Data tags
        /// <summary>
        /// Local element names; each is combined with one of the XNamespace fields below, so a
        /// lookup matches only when both the namespace and the exact, case-sensitive name agree.
        /// </summary>
        const string EntitlementInfoTag = "entitlementInfo";
        const string AtpEntitlementTag = "ATP";
        const string SolvenorEntitlementTag = "SOLVENOR";
        const string RTQEntitlementTag = "RTQ";
        const string OTPEntitlementTag = "mloInd";
        const string WLPEntitlementTag = "wealthLab";
        const string DTEntitlementTag = "dtEnabled";
        const string DTOptedInTag = "dtOptedIn";
        const string TimeAndSalesTag = "timeAndSales";
        const string AccountTag = "account";
        const string AccountNameTag = "accountName";
        const string NumberTag = "number";
        const string OLTXTypeTag = "OLTXType";
        const string NetWorthTag = "netWorth";
        const string AcctAuthIndTag = "acctAuthInd";
        const string IsTradableTag = "tradable";
        const string IsHiddenTag = "isHidden";
        const string AccountSpreadIndicatorTag = "acctSpreadIndicator";
        const string MultiCurrencyIndicatorTag = "multiCurrencyIndicator";
        const string AccountIndicatorsTag = "accountIndicators";
        const string MarginAgreeTag = "isMarginAgreementSigned";
        const string OptionAgreeTag = "isOptionAgreementOnFile";
        const string IsCITTag = "CIT";
        const string OptionLevelTag = "optionLevel";
        const string TimestampValTag = "timestamp";
        const string MslaIndicatorTag = "mslaIndicator";
        const string IsFriagTrustAccountTag = "isFriagTrustAccount";
        const string IsFriagTrustPiIndicatorTag = "friagTrustPiIndicator";
        const string CostBasisTag = "costBasis";
        #endregion

        #region Private fields
        ILog _logger;
        /// <summary>
        /// Mutable backing store; it is cleared and refilled in place rather than replaced, so the
        /// read-only wrapper below and every consumer already holding it see the new accounts.
        /// </summary>
        ObservableCollection<Account> _accounts;
        /// <summary>
        /// Live read-only view over _accounts; every response in this class returns this same
        /// instance, fault responses included, so callers receive a collection even when loading
        /// failed.
        /// </summary>
        ReadOnlyObservableCollection<Account> _readOnlyAccounts;

        #endregion



        /// <summary>
        /// Returns a callback that forces cache to be used in a thread safe manner i.e. locks the
        /// response from reaching back up to client until cache has been updated.
        /// </summary>
        /// <typeparam name="P">Type of parameter value in the request.  Not used here</typeparam>
        /// <typeparam name="R">Type of object being cached.  We need this to determine
        /// which cache to update</typeparam>
        /// <param name="action">Action method we'll call to update the cache</param>
        /// <returns>Call back that will run our action method and ensure the update cache call
        /// completes before the call back actually responds.</returns>
        AsyncResponseCallback<P, R> GetShuntedAction<P, R>(Action<HttpServiceContext<P, R>> action)
        {
            // The returned delegate takes the lock only when the HTTP layer invokes it, not when
            // it is created, so wrapping happens in Execute but locking happens at callback time.
            // Monitor locks are reentrant, so a callback on a thread that already holds the lock
            // still proceeds.
            return context =>
            {
                //On a background thread we'll need to force cache to be used in a thread safe manner.  
                lock (this)
                {
                    action(context);  //This is an Asynceous call so we need to lock till cache is setup.
                }
            };

        }

        /// <summary>
        /// Entitlement info and account elements are looked up in this namespace, while per-account
        /// fields and the response status use AccountNamespace and the timestamp uses
        /// AccountListNamespace; putting a tag under a different namespace makes its lookup return
        /// null.
        /// </summary>
        XNamespace PersonNamespace = "http://xmlns.tradingplatform.example/ralrivik/at/cdm/person/2009/11";
        XNamespace AccountNamespace = "http://xmlns.tradingplatform.example/ralrivik/at/cdm/accounts/2009/11";
        XNamespace AccountListNamespace = "http://xmlns.tradingplatform.example/ralrivik/at/accountlist/2009/11";

        /// <summary>
        /// MEF calls this constructor with the imported configuration and logger; the property
        /// imports below are set after construction, so they are not available here.
        /// </summary>
        [ImportingConstructor]
        public MockAccountService([Import]IConfiguration configuration, [Import]ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
            _accounts = new ObservableCollection<Account>();
            // Wrapping once here keeps a single read-only instance for the service's lifetime.
            _readOnlyAccounts = new ReadOnlyObservableCollection<Account>(_accounts);
            // Subscribing depends on the runtime object implementing the messaging listener
            // interface, which the class declaration here does not list.
            if (this is Abstractions.IMessagingListener)
            {
                (this as Abstractions.IMessagingListener).Subscribe();
            }
        }

        /// <summary>
        /// Lazy, so the user configuration model is resolved only when the response callback first
        /// reads Value.
        /// </summary>
        [Import]
        public Lazy<UserConfigurationModel> UserConfigModel { get; set; }

        [Import]
        public Lazy<SessionModel> SessionModelData { get; set; }

        /// <summary>
        /// Requests a list of account from service and returns an obserable collection of accounts to consumer.
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> request)
        {
            lock (this)
            {
                // An empty cache triggers a fetch. A successful response with zero qualifying
                // accounts leaves the cache empty, so the next call fetches again.
                if (_readOnlyAccounts.Count == 0)
                {
                    //Get account list from ATSApp Service.
                    Dictionary<string, object> serviceParameters = new Dictionary<string, object>();
                    // Success and error callbacks both go through GetShuntedAction so they run
                    // under this object's lock; the request is completed by whichever callback
                    // runs, not here.
                    base.Update(
                        _endpoints["MockAccountListEndpoint"],
                        request,
                        serviceParameters,
                       GetShuntedAction<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(ProcessAccountListAsync),
                        GetShuntedAction<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(HandleAccountListExceptionAsync),
                        "");

                }
                else
                {
                    // Cached path: completes synchronously while still holding the lock, with OK
                    // status rather than the Success status that the fetch path sets.
                    request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<Account>>(null)
                    {
                        Status = ResponseStatusCode.OK,
                        Response = _readOnlyAccounts
                    });
                }
            }
        }


        /// <summary>
        /// Requests an account by it's number identified by the request parameter.
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<string, ResponseWrapper<Account>> request)
        {
            lock (this)
            {
                // These defaults mean an empty cache, a blank or whitespace parameter, or no match
                // all complete with OK and a null Account, not a fault.
                Account account = null;
                ResponseStatusCode status = ResponseStatusCode.OK;
                if (_readOnlyAccounts.Count != 0 && !String.IsNullOrWhiteSpace(request.RequestParams))
                {
                    try
                    {
                        // Matches on account number or nickname with case-sensitive ordinal
                        // Equals. If one account's nickname equals another's number, the one
                        // earlier in list order wins.
                        account = _readOnlyAccounts.Where(a => a.Number.Equals(request.RequestParams) || a.Nickname.Equals(request.RequestParams)).FirstOrDefault();
                    }
                    catch (ArgumentNullException ex)
                    {
                        // Only ArgumentNullException is turned into a Fault status here; any other
                        // exception propagates to the caller.
                        _logger.Error("Error processing account request", ex);
                        status = ResponseStatusCode.Fault;
                    }
                }

                request.InvokeComplete(new ResponseWrapper<Account>(null)
                {
                    Status = status,
                    Response = account
                });
            }
        }



        public void Execute(Request<AccountFilterRequest, ResponseWrapper<ICollectionView>> request)
        {
            // Filtered views are not served by this service; any caller gets NotSupportedException
            // immediately.
            throw new NotSupportedException();
        }

        #region Shunt methods

        //This method does the heavy lifting to build the account list from the response provided by the API.

        /// <summary>
        /// Background thread handler for processing account list from the service.  HttpService calls back on the a new thread.
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessAccountListAsync(HttpServiceContext<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> asyncContext)
        {
            // One response object carries the outcome of every branch below, and each exit path
            // sets its Response to the shared read-only collection.
            ResponseWrapper<ReadOnlyObservableCollection<Account>> state = new ResponseWrapper<ReadOnlyObservableCollection<Account>>(_logger);
            try
            {
                // Handle the cookie for the website session
                HttpWebResponse webResponse = asyncContext.Context.WebResponse as HttpWebResponse;
                // Cookies are joined as name=value pairs separated by semicolons, with no trailing
                // separator. For cookies a=1 and b=2 the string is "a=1;b=2"; zero cookies give an
                // empty string.
                StringBuilder cookie = new StringBuilder();
                if (webResponse != null)
                {
                    for (int i = 0; i < webResponse.Cookies.Count; i++)
                    {
                        cookie.Append(webResponse.Cookies[i].Name);
                        cookie.Append("=");
                        cookie.Append(webResponse.Cookies[i].Value);
                        if (i != webResponse.Cookies.Count - 1)
                        {
                            cookie.Append(";");
                        }
                    }

                    // Stored only when the response is an HttpWebResponse; otherwise the previous
                    // NewsCookies value stays.
                    UserConfigModel.Value.NewsCookies = Convert.ToString(cookie);
                }

                XDocument data = asyncContext.Context.XmlData;

                // A Fault status ends processing before any model or cache update, and the client
                // receives whatever accounts were cached before, possibly none.
                if (state.ParseStatus(data, AccountNamespace, System.Reflection.MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.Fault)
                {
                    state.Response = _readOnlyAccounts;
                    asyncContext.Request.InvokeComplete(state);
                    return;
                }
                // Verify status is successful before parsing remaining account details
                XElement timestampElement = data.Root.Element(AccountListNamespace + TimestampValTag);
                // Parsed with the invariant culture so the timestamp format does not depend on the
                // machine's regional settings. A missing timestamp element throws here and ends in
                // the catch block with a Fault.
                SessionModelData.Value.ConfigTime = DateTime.Parse(timestampElement.Value, CultureInfo.InvariantCulture);

                // SingleOrDefault throws if the document has more than one entitlementInfo
                // element. A missing element gives null, which makes the next Element call throw;
                // both cases reach the catch block.
                XElement entitlementInfo = data.Descendants(PersonNamespace + EntitlementInfoTag).SingleOrDefault();


                // Set ATP entitlement to true or false to determine permission to view entitled accounts
                String productEntitlementTag = (SessionModelData.Value.ProductId == ProductId.ActiveTrader) ? AtpEntitlementTag : SolvenorEntitlementTag;
                // ActiveTrader sessions read the ATP tag and any other product reads the SOLVENOR
                // tag, but either result is stored in IsActiveTrader.
                XElement entAtpElem = entitlementInfo.Element(PersonNamespace + productEntitlementTag);
                if (entAtpElem != null)
                {

                    bool isActiveTrader;
                    // bool.TryParse accepts "true" or "True" but not "1" or "Y"; any value it
                    // rejects leaves isActiveTrader false, and that false is stored.
                    bool.TryParse(entAtpElem.Value, out isActiveTrader);
                    UserConfigModel.Value.IsActiveTrader = isActiveTrader;

                }
                else
                {
                    UserConfigModel.Value.IsActiveTrader = false;
                    _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Atp/SolveNor entitlement tag is missing");
                }

                // Parse and store ATP Tier which requests real time quotes from Edge if present
                XElement entAtpTier = entitlementInfo.Element(PersonNamespace + "atpTier");
                if (entAtpTier != null)
                {
                    int tier;
                    // A non-numeric tier makes TryParse yield 0, which is stored; a missing
                    // element leaves AtpTier untouched.
                    int.TryParse(entAtpTier.Value, out tier);
                    UserConfigModel.Value.AtpTier = tier;
                }
                else
                {
                    _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "atpTier entitlement tag is missing");
                }

                XElement entDT = entitlementInfo.Element(PersonNamespace + "DT");
                if (entDT != null)
                {
                    bool isDTEnabled;
                    // Unlike the other flags, IsDTEnabled is written only when parsing succeeds,
                    // so an unparsable or missing DT element keeps its earlier value.
                    if (bool.TryParse(entDT.Value, out isDTEnabled))
                        UserConfigModel.Value.IsDTEnabled = isDTEnabled;
                    else
                        _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error Parsing DT element.");
                }
                else // If the element header comes null then we can safely assume DT is not present
                {
                    _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "DT entitlement tag is missing.");
                }

                XElement entRealTimeQuotes = entitlementInfo.Element(PersonNamespace + RTQEntitlementTag);
                if (entRealTimeQuotes != null)
                {
                    bool isEntitled;
                    // An unparsable RTQ value stores false, while a missing element leaves the
                    // earlier value in place.
                    bool.TryParse(entRealTimeQuotes.Value, out isEntitled);
                    UserConfigModel.Value.IsRealTimeQuotesEntitled = isEntitled;
                }
                else
                {
                    _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "RTQ entitlement tag is missing");
                }

                // Only account elements that have a number and an OLTX type equal to "0", "5" or
                // "6" are kept; others are dropped silently. The query is deferred, so none of the
                // parsing below runs until the foreach loop enumerates it.
                IEnumerable<Account> accounts = (from account in data.Descendants(PersonNamespace + AccountTag)
                                                 where account.Element(AccountNamespace + NumberTag) != null && account.Element(AccountNamespace + OLTXTypeTag) != null
                                                            && ( "0".Equals(account.Element(AccountNamespace + OLTXTypeTag).Value) || "5".Equals(account.Element(AccountNamespace + OLTXTypeTag).Value) || "6".Equals(account.Element(AccountNamespace + OLTXTypeTag).Value))
                                                 select new Account
                                                 {
                                                     // Text flags compare case-sensitively: tradable and
                                                     // the indicator agreements need exactly "true", and
                                                     // spread, MSLA and trust PI need exactly "Y";
                                                     // anything else, or a missing element, gives false.
                                                     // NetWorth parses with the invariant culture, so
                                                     // "1234.56" reads as 1234.56 and a malformed value
                                                     // throws during enumeration. Indicators is null when
                                                     // an account has no accountIndicators descendant and
                                                     // throws when it has more than one.
                                                     Number = account.Element(AccountNamespace + NumberTag).Value,
                                                     Nickname = account.Element(AccountNamespace + AccountNameTag) != null ?
                                                                account.Element(AccountNamespace + AccountNameTag).Value : "",
                                                     AccountType = account.Element(AccountNamespace + OLTXTypeTag) != null ?
                                                                account.Element(AccountNamespace + OLTXTypeTag).Value : "",
                                                     AuthorizationIndicator = account.GetElemValue(AccountNamespace + AcctAuthIndTag, Convert.ToInt32),
                                                     NetWorth = account.Element(AccountNamespace + NetWorthTag) != null ? double.Parse(account.Element(AccountNamespace + NetWorthTag).Value, CultureInfo.InvariantCulture) : 0.0,
                                                     IsTradable = account.Element(AccountNamespace + IsTradableTag) != null ? account.Element(AccountNamespace + IsTradableTag).Value.Equals("true") : false,
                                                     OptionsSpreadEnabled = account.Element(AccountNamespace + AccountSpreadIndicatorTag) != null ? account.Element(AccountNamespace + AccountSpreadIndicatorTag).Value.Equals("Y") : false,
                                                     OptionLevel = account.Element(AccountNamespace + OptionLevelTag) != null ? account.Element(AccountNamespace + OptionLevelTag).Value : "",
                                                     IsMultiCurrencyEnabled = account.GetElemValue(AccountNamespace + MultiCurrencyIndicatorTag, val => val == "Y"),
                                                     Indicators = account.Descendants(AccountNamespace + AccountIndicatorsTag).Select(accIndicator => new AccountIndicators
                                                     {
                                                         IsMarginAgree = accIndicator.Element(AccountNamespace + MarginAgreeTag) != null ?
                                                                                accIndicator.Element(AccountNamespace + MarginAgreeTag).Value.Equals("true") : false,

                                                         IsOptionAgree = accIndicator.Element(AccountNamespace + OptionAgreeTag) != null ?
                                                                               accIndicator.Element(AccountNamespace + OptionAgreeTag).Value.Equals("true") : false,

                                                         IsHidden = accIndicator.GetElemValue(AccountNamespace + IsHiddenTag, val => Convert.ToBoolean(val)),
                                                         IsFriagTrustAccount = accIndicator.Element(AccountNamespace + IsFriagTrustAccountTag) != null ?
                                                                               accIndicator.Element(AccountNamespace + IsFriagTrustAccountTag).Value.Equals("true") : false
                                                     }).SingleOrDefault(),

                                                     IsCIT = account.GetElemValue(AccountNamespace + IsCITTag, val => Convert.ToBoolean(val)),
                                                     IsMSLAIndicator = account.Element(AccountNamespace + MslaIndicatorTag) != null ? account.Element(AccountNamespace + MslaIndicatorTag).Value.Equals("Y") : false,
                                                     IsFriagTrustPiIndicator = account.Element(AccountNamespace + IsFriagTrustPiIndicatorTag) != null ? account.Element(AccountNamespace + IsFriagTrustPiIndicatorTag).Value.Equals("Y") : false,
                                                     CostBasis = account.GetElemValue(AccountNamespace + CostBasisTag)

                                                 });


                if (accounts != null)
                {
                    // Clearing happens before enumeration, so an exception partway through the
                    // query leaves only the accounts added so far. The catch block then returns
                    // that partial collection with a Fault status.
                    _accounts.Clear();
                    foreach (Account account in accounts)
                    {
                        // Any single multi-currency account sets the user-level flag to true;
                        // nothing here sets it back to false when no account qualifies.
                        if (account.IsMultiCurrencyEnabled)
                        {
                            UserConfigModel.Value.IsMultiCurrencyEntitled = true;
                        }

                        _accounts.Add(account);
                    }
                }

                state.Response = _readOnlyAccounts;
                // The fetch path reports Success, whereas the cached path in Execute reports OK.
                state.Status = ResponseStatusCode.Success;
                asyncContext.Request.InvokeComplete(state);
            }
            catch (Exception ex)
            {
                _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error processing accounts response", ex);
                // Every exception from the cookie handling through the parsing lands here; the
                // client still gets a response, with Fault status and the current cache contents.
                state.Status = ResponseStatusCode.Fault;
                state.Response = _readOnlyAccounts;
                asyncContext.Request.InvokeComplete(state);
            }
        }


        /// <summary>
        /// Exception Handler for background call to process account list.
        /// Logs the error and completes the request with a fault status.
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void HandleAccountListExceptionAsync(HttpServiceContext<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> asyncContext)
        {
            // Runs for failures reported by the HTTP layer, not for parse errors. The cache is
            // left untouched, so a later list request fetches again if the cache is still empty.
            _logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), "Error retrieving accounts");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<Account>>(null)
            {
                Status = ResponseStatusCode.Fault,
                Response = _readOnlyAccounts
            });
        }
        #endregion


        public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>> request)
        {
            // Account groups are not served by this service; callers get NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
