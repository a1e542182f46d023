/*
 * Fetches the user's account list over HTTP and parses the XML reply into Account and AccountGroup
 * objects, user entitlements and a cookie string, then caches the results in observable
 * collections that callers get through four IService Execute overloads. The first account-list or
 * filtered-view request made while the cache is empty sends the HTTP request, and later ones are
 * answered from the cache. The single-account and group overloads only read whatever is cached.
 * Response callbacks run under a lock on the instance, release it while the UI thread rebuilds the
 * collections and builds filtered views, and then complete the request. A sign-out or login-dialog
 * message clears the cache, so the next request fetches again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Windows.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Shared creation means one instance per container, so every importer of IAccountService reads
    /// and clears the same cached collections and filtered views.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IAccountService))]
    public class AccountService : BaseHttpService, IAccountService,
        IService<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>,
        IService<AccountFilterRequest, ResponseWrapper<ICollectionView>>,
        IService<string, ResponseWrapper<Account>>,
        IService<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>>,
        IMessagingListener
    {
        #region [ Private Members ]

        /// <summary>
        /// Kept from the constructor argument and used for most error logging in this class.
        /// </summary>
        private ILog _logger;

        #region [ String Constants ]

        /// <summary>
        /// Element names looked up in the entitlement block, each combined with PersonNamespace
        /// before lookup.
        /// </summary>
        private const string EntitlementInfoTag = "entitlementInfo";
        private const string AtpEntitlementTag = "ATP";
        private const string SolvenorEntitlementTag = "SOLVENOR";
        private const string RTQEntitlementTag = "RTQ";
        private const string OTPEntitlementTag = "mloInd";
        private const string WLPEntitlementTag = "wealthLab";
        private const string DTEntitlementTag = "dtEnabled";
        private const string EIIEntitlementTag = "EII";
        private const string DTOptedInTag = "dtOptedIn";
        private const string TimeAndSalesTag = "timeAndSales";
        
        /// <summary>
        /// Element names read from each account, indicator block and group, combined with
        /// AccountNamespace or AccountListNamespace at each lookup.
        /// </summary>
        private const string AccountTag = "account";
        private const string AccountNameTag = "accountName";
        private const string NumberTag = "number";
        private const string OLTXTypeTag = "OLTXType";
        private const string NetWorthTag = "netWorth";
        private const string AcctAuthIndTag = "acctAuthInd";
        private const string IsTradableTag = "tradable";
        private const string IsHiddenTag = "isHidden";
        private const string AccountSpreadIndicatorTag = "acctSpreadIndicator";
        private const string MultiCurrencyIndicatorTag = "multiCurrencyIndicator";
        private const string AccountIndicatorsTag = "accountIndicators";
        private const string MarginAgreeTag = "isMarginAgreementSigned";
        private const string OptionAgreeTag = "isOptionAgreementOnFile";
        private const string IsCITTag = "CIT";
        private const string OptionLevelTag = "optionLevel";
        private const string TimestampValTag = "timestamp";
        private const string MslaIndicatorTag = "mslaIndicator";
        private const string IsFriagTrustAccountTag = "isFriagTrustAccount";
        private const string IsFriagTrustPiIndicatorTag = "friagTrustPiIndicator";
        private const string IsRetirementAccountTag = "isRetirementAccount";
        private const string CostBasisTag = "costBasis";
        private const string HardToBorrowIndTag = "hard2BorrowInd";
        private const string IsLimitedMarginAccountTag = "limitedMarginAccount";
        private const string GroupTag = "group";
        private const string GroupId = "groupId";
        private const string GroupName = "displayName";
        private const string AccountNumber = "number";
        #endregion

        /// <summary>
        /// Mutable backing store for the account cache, cleared and refilled on the UI thread. A
        /// count of zero is what makes the list and filtered-view Execute methods send a new HTTP
        /// request.
        /// </summary>
        private ObservableCollection<Account> _accounts;
        /// <summary>
        /// Mutable backing store for account groups, rebuilt together with the accounts on each
        /// successful response.
        /// </summary>
        private ObservableCollection<AccountGroup> _accountGroups;
        /// <summary>
        /// Read-only wrapper over _accounts handed to callers; it reflects every later Clear and
        /// Add on the backing collection.
        /// </summary>
        private ReadOnlyObservableCollection<Account> _readOnlyAccounts;
        private ReadOnlyObservableCollection<AccountGroup> _readOnlyAccountGroups;
        /// <summary>
        /// One CollectionViewSource per distinct filter request, keyed by AccountFilterRequest
        /// equality. Every entry uses _accounts as its source, so each view follows refreshes of
        /// the cache.
        /// </summary>
        private Dictionary<AccountFilterRequest, CollectionViewSource> _filteredViews;
        /// <summary>
        /// Set once the preference PropertyChanged handler has been attached, so the handler is
        /// added at most once.
        /// </summary>
        private bool _subscribedToPreferenceChanges;

        /// <summary>
        /// XML namespaces used to qualify lookups: the person namespace for account elements and
        /// the entitlement block, the accounts namespace for fields inside accounts, groups and the
        /// status check, and the account-list namespace for the timestamp and group elements.
        /// </summary>
        private XNamespace PersonNamespace = (XNamespace)@"http://xmlns.example/ralrivik/at/cdm/person/2009/11";
        private XNamespace AccountNamespace = (XNamespace)@"http://xmlns.example/ralrivik/at/cdm/accounts/2009/11";
        private XNamespace AccountListNamespace = (XNamespace)@"http://xmlns.example/ralrivik/at/accountlist/2009/11";

        /// <summary>
        /// Thread safety: locks 'this' as dynamically determined (synchronized delegates)
        /// </summary>
        private AsyncResponseCallback<P, R> GetShuntedAction<P, R>(Action<HttpServiceContext<P, R>> action)
        {
            // Every HTTP callback runs under the same lock on this instance as the Execute
            // methods, so a response is never processed while a request is checking or reading the
            // cache, except while the UI-thread rebuild of the collections runs.
            return (HttpServiceContext<P, R> context) =>
            {
                // Uses the same monitor as the Execute methods and SendUnlocked; SendUnlocked
                // depends on this lock being held by the calling thread.
                lock (this)
                {
                    // The wrapped action may release and re-acquire the lock through SendUnlocked,
                    // which keeps the enter and exit calls balanced for this lock statement.
                    action(context);
                }
            };
        }

        #endregion

        #region [ Constructor ]

        /// <summary>
        /// MEF calls this constructor with the configuration and logger. The property imports below
        /// are set only after it returns, so the constructor must not touch them.
        /// </summary>
        [ImportingConstructor]
        public AccountService([Import] IConfiguration configuration, [Import] ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;

            // Both read-only wrappers are created once over these collections and never replaced,
            // so references handed to callers stay valid across refreshes and clears.
            _accounts = new ObservableCollection<Account>();
            _accountGroups = new ObservableCollection<AccountGroup>();
            _readOnlyAccounts = new ReadOnlyObservableCollection<Account>(_accounts);
            _readOnlyAccountGroups = new ReadOnlyObservableCollection<AccountGroup>(_accountGroups);
            _filteredViews = new Dictionary<AccountFilterRequest, CollectionViewSource>();

            // Subscribes at construction so that a sign-out message clears the cache from the
            // start.
            this.Subscribe();
        }

        #endregion

        #region [ Public Properties ]

        /// <summary>
        /// Lazy imports resolve their value on first .Value access, which happens only in request
        /// handling and response processing.
        /// </summary>
        [Import]
        public Lazy<UserConfigurationModel> UserConfigModel { get; set; }

        [Import]
        public Lazy<SessionModel> SessionModelData { get; set; }

        [Import]
        public Lazy<IGlobalPreferences> GlobalPreferences { get; set; }

        #endregion

        #region [ IService<Object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> implementation ]

        /// <summary>
        /// Returns the full account list, fetching it only when the cache is empty. For example,
        /// the first call sends the request and later calls complete at once with status OK and the
        /// same collection instance.
        /// </summary>
        public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> request)
        {
            lock (this)
            {
                // An empty cache covers both first use and the state after a sign-out clear. A
                // server reply that contains no displayable accounts also leaves the count at
                // zero, so the next call fetches again.
                if (_readOnlyAccounts.Count == 0)
                {
                    Dictionary<string, object> RequestOptions = new Dictionary<string, object>();
                    // The product version is sent as the ATVersion request option on every
                    // account-list fetch.
                    RequestOptions.Add("ATVersion", SessionModelData.Value.ProductVersion);
                    // Both the success and failure callbacks are wrapped so they run under the
                    // instance lock. The final empty string is passed as-is to the base Update.
                    Update(_endpoints["AccountListEndpoint"], request, RequestOptions, GetShuntedAction<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(ProcessAccountListAsync), GetShuntedAction<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(HandleAccountListExceptionAsync), string.Empty);
                }
                else
                {
                    // A cache hit completes with OK, while a fresh fetch completes with Success,
                    // so callers should treat both as success.
                    request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<Account>>() { Status = ResponseStatusCode.OK, Response = _readOnlyAccounts });
                }
            }

        }

        #endregion [ IService<Object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> implementation ]

        #region [ IService<AccountFilterRequest, ResponseWrapper<ICollectionView>> implementation ]

        /// <summary>
        /// Same fetch-or-cache decision as the unfiltered overload, but the reply is a filtered,
        /// sorted view over the cached accounts chosen by the request parameters.
        /// </summary>
        public void Execute(Request<AccountFilterRequest, ResponseWrapper<ICollectionView>> request)
        {
            lock (this)
            {
                if (_readOnlyAccounts.Count == 0)
                {
                    Dictionary<string, object> RequestOptions = new Dictionary<string, object>();
                    RequestOptions.Add("ATVersion", SessionModelData.Value.ProductVersion);
                    Update(_endpoints["AccountListEndpoint"], request, RequestOptions, GetShuntedAction<AccountFilterRequest, ResponseWrapper<ICollectionView>>(ProcessFilteredAccountListAsync), GetShuntedAction<AccountFilterRequest, ResponseWrapper<ICollectionView>>(HandleFilteredAccountListExceptionAsync), string.Empty);
                }
                else
                {
                    // On a cache hit the view is built or looked up directly while this lock is
                    // held, on the calling thread, unlike the callbacks, which build it on the UI
                    // thread.
                    request.InvokeComplete(new ResponseWrapper<ICollectionView>() { Status = ResponseStatusCode.OK, Response = GetFilteredView(request.RequestParams) });
                }
            }

        }

        #endregion [ IService<AccountFilterRequest, ResponseWrapper<ICollectionView>> implementation ]

        #region IService<string, ResponseWrapper<Account>> Members

        /// <summary>
        /// Looks up one cached account by number or nickname and never triggers a fetch. With an
        /// empty cache or a blank parameter the response is OK with a null account.
        /// </summary>
        public void Execute(Request<string, ResponseWrapper<Account>> request)
        {
            lock (this)
            {
                Account account = null;
                ResponseStatusCode accountStatus = ResponseStatusCode.OK;

                try
                {
                    if (_readOnlyAccounts.Count > 0 && !string.IsNullOrWhiteSpace(request.RequestParams))
                    {
                        // A number match and a nickname match count equally, and the first match
                        // in cache order wins. For example, "Trading" returns the first account
                        // whose Nickname is "Trading", even if another account's Number equals it
                        // later in the list.
                        account = _readOnlyAccounts.Where(a => a.Number.Equals(request.RequestParams) || a.Nickname.Equals(request.RequestParams)).FirstOrDefault();
                    }
                }
                catch (ArgumentNullException e)
                {
                    // Only ArgumentNullException is caught here; the response then carries status
                    // Error and a null account.
                    _logger.Error("Error processing account request", e);
                    accountStatus = ResponseStatusCode.Error;
                }

                request.InvokeComplete(new ResponseWrapper<Account>() { Status = accountStatus, Response = account });
            }
        }
        #endregion

        #region IService<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>> Members

        /// <summary>
        /// Returns the group collection without locking or fetching, so it stays empty until an
        /// account-list response for either list overload has been processed.
        /// </summary>
        public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>> request)
        {
            request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<AccountGroup>>() { Status = ResponseStatusCode.OK, Response = _readOnlyAccountGroups });
        }

        #endregion

        #region [ Data Processing ]
        
        #region [ Account List Request ]
        /// <summary>
        /// Thread safety: locks 'this'
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessAccountListAsync(HttpServiceContext<Object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> asyncContext)
        {
            // The logger-aware wrapper is used so ParseStatus can log what it finds in the reply.
            ResponseWrapper<ReadOnlyObservableCollection<Account>> response = new ResponseWrapper<ReadOnlyObservableCollection<Account>>(_logger);

            try
            {
                // Handling HTTP communications errors (may not matter here)
                HttpWebResponse wresponse = asyncContext.Context.WebResponse as HttpWebResponse;
                // Cookies are captured before the status check, so they are stored even when the
                // server reports an error.
                ExtractCookies(wresponse);
                XDocument xmlData = asyncContext.Context.XmlData;

                // A server-side error status still completes the request, but with the current
                // cache, which may be empty, instead of new data.
                if (response.ParseStatus(xmlData, AccountNamespace, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.Error)
                {
                    // Received a HttpResponseObject with error from the server
                    response.Response = _readOnlyAccounts;
                }
                else
                {
                    // Received a XML response from server 
                    XElement timestamp = xmlData.Root.Element(AccountListNamespace + TimestampValTag);
                    // The timestamp element is required. If it is missing, timestamp.Value throws and
                    // the catch below reports Error.
                    SessionModelData.Value.ConfigTime = DateTime.Parse(timestamp.Value, CultureInfo.InvariantCulture);
                    // Entitlements are written to the user configuration before accounts are
                    // parsed. If the entitlement block is missing, the failure lands in the catch
                    // below, and no accounts are stored.
                    ExtractEntitlements(xmlData);

                    // Both queries are deferred, so the XML is actually read inside the UI-thread
                    // delegate. Parse failures there, such as a non-numeric net worth, surface in
                    // BuildAccountsList's own catch and not in this method's catch.
                    IEnumerable<Account> accounts = ParseAccounts(xmlData);
                    IEnumerable<AccountGroup> accountgroups = ParseAccountGroups(xmlData);
                    // The collections are bound to views and must change on the UI thread. The
                    // lock is released for that so the UI thread can't deadlock waiting for it.
                    SendUnlocked(delegate
                    {
                        BuildAccountsList(accounts);
                        BuildAccountGroups(accountgroups);
                    });
                    response.Response = _readOnlyAccounts;
                    response.Status = ResponseStatusCode.Success;
                }

                // Success completes the request only after the collections have been rebuilt, so
                // the caller sees the new accounts in the returned collection.
                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception e)
            {
                // Any exception, including a missing timestamp, still completes the request with
                // Error and the current cache, so callers are always answered.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing accounts response", e);
                response.Status = ResponseStatusCode.Error;
                response.Response = _readOnlyAccounts;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Replaces all groups with the newly parsed ones. Enumerating the sorted query here is
        /// what actually reads the group XML.
        /// </summary>
        private void BuildAccountGroups(IEnumerable<AccountGroup> accountgroups)
        {
            if (_accountGroups != null)
            {
                _accountGroups.Clear();
                foreach (AccountGroup grp in accountgroups)
                {
                    _accountGroups.Add(grp);
                }
            }
        }

        private void ExtractEntitlements(XDocument xmlData)
        {
            // SingleOrDefault gives null when there is no entitlement block and throws when there
            // is more than one. A null block makes the following Element call throw, which the
            // calling process method reports as Error.
            XElement xEntitlement = xmlData.Descendants(PersonNamespace + EntitlementInfoTag).SingleOrDefault();
            // The product id chooses which element supplies IsActiveTrader: ATP for the ATP
            // product, SOLVENOR for any other.
            string activeTraderEntitlementElemName = SessionModelData.Value.ProductId == ProductId.ActiveTrader ? AtpEntitlementTag : SolvenorEntitlementTag;
            XElement activeTraderEntitlement = xEntitlement.Element(PersonNamespace + activeTraderEntitlementElemName);
            bool boolAtpEntitle;
            if (activeTraderEntitlement != null)
            {
                // A value that bool.TryParse rejects leaves the flag false, so "True" or "true"
                // grants the entitlement and "yes" revokes it.
                bool.TryParse(activeTraderEntitlement.Value, out boolAtpEntitle);
                UserConfigModel.Value.IsActiveTrader = boolAtpEntitle;
            }
            else
            {
                // A missing element revokes the entitlement instead of keeping the previous value.
                UserConfigModel.Value.IsActiveTrader = false;
                _logger.Error(MethodBase.GetCurrentMethod(), "Atp/SolveNor entitlement tag is missing");
            }

            // The tier is read from an element named inline rather than from a constant.
            XElement atpTierEntitlement = xEntitlement.Element(PersonNamespace + "atpTier");
            int Tier;
            if(atpTierEntitlement != null)
            {
                // A non-numeric tier becomes 0, for example "2" gives 2 and "gold" gives 0. A
                // missing element keeps the previous tier.
                int.TryParse(atpTierEntitlement.Value, out Tier);
                UserConfigModel.Value.AtpTier = Tier;
            }
            else
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "atpTier entitlement tag is missing");
            }

            // Unlike the other flags, an unparsable DT value leaves IsDTEnabled unchanged and only
            // logs the error.
            XElement xDTEnabledEntitlement = xEntitlement.Element(PersonNamespace + "DT");
            if (xDTEnabledEntitlement != null)
            {
                bool boolDT;
                bool TryResult = bool.TryParse(xDTEnabledEntitlement.Value, out boolDT);
                {
                    if (TryResult)
                    {
                        UserConfigModel.Value.IsDTEnabled = boolDT;
                    }
                    else
                    {
                        _logger.Error(MethodBase.GetCurrentMethod(), "Error Parsing DT element.");
                    }
                }
            }
            else
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "DT entitlement tag is missing.");
            }

            XElement RTQEntitlement = xEntitlement.Element(PersonNamespace + RTQEntitlementTag);
            if (RTQEntitlement != null)
            {
                bool boolRTQ;
                // An unparsable value sets the real-time quotes flag to false, while a missing
                // element keeps the previous value.
                bool.TryParse(RTQEntitlement.Value, out boolRTQ);
                UserConfigModel.Value.IsRealTimeQuotesEntitled = boolRTQ;
            }
            else
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "RTQ entitlement tag is missing");
            }

            // Read through the GetElemValue extension with Convert.ToBoolean as the converter.
            UserConfigModel.Value.IsEIIAvailible = xEntitlement.GetElemValue<bool>(PersonNamespace + EIIEntitlementTag, Convert.ToBoolean);
        }

        /// <summary>
        /// Joins the response cookies into one "name=value" string separated by semicolons, for
        /// example two cookies a=1 and b=2 give "a=1;b=2". A response with no cookies stores an
        /// empty string, and a non-HTTP response leaves NewsCookies unchanged.
        /// </summary>
        private void ExtractCookies(HttpWebResponse webResponse)
        {
            if (webResponse != null && webResponse.Cookies != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < webResponse.Cookies.Count; ++i)
                {
                    sb.Append(webResponse.Cookies[i].Name).Append("=").Append(webResponse.Cookies[i].Value);
                    // The separator goes between pairs only, so no trailing semicolon follows the
                    // last cookie.
                    if (i != webResponse.Cookies.Count - 1)
                    {
                        sb.Append(";");
                    }
                }
                UserConfigModel.Value.NewsCookies = Convert.ToString(sb);
            }
        }

        /// <summary>
        /// Builds an Account for each displayable account element anywhere in the document. Flag
        /// fields compare text case-sensitively, so "true" or "Y" sets them and "True" or "y" does
        /// not; absent text fields become empty strings.
        /// </summary>
        private IEnumerable<Account> ParseAccounts(XDocument xmlData)
        {
            return (from account in xmlData.Descendants(PersonNamespace + AccountTag)
                                             where ShowAccounts(account)
                                             select new Account
                                             {
                                                 // Number is read without a null check because
                                                 // ShowAccounts has already required the number
                                                 // element.
                                                 Number = account.Element(AccountNamespace + AccountNumber).Value,
                                                 Nickname = (account.Element(AccountNamespace + AccountNameTag) != null) ? account.Element(AccountNamespace + AccountNameTag).Value : "",
                                                 AccountType = (account.Element(AccountNamespace + OLTXTypeTag) != null) ? account.Element(AccountNamespace + OLTXTypeTag).Value : "",
                                                 AuthorizationIndicator = account.GetElemValue<int>(AccountNamespace + AcctAuthIndTag, Convert.ToInt32),
                                                 NetWorth = (account.Element(AccountNamespace + NetWorthTag) != null) ? Double.Parse(account.Element(AccountNamespace + NetWorthTag).Value, CultureInfo.InvariantCulture) : 0.0,
                                                 IsTradable = (account.Element(AccountNamespace + IsTradableTag) != null) ? account.Element(AccountNamespace + IsTradableTag).Value.Equals("true") : false,
                                                 OptionsSpreadEnabled = (account.Element(AccountNamespace + AccountSpreadIndicatorTag) != null) ? account.Element(AccountNamespace + AccountSpreadIndicatorTag).Value.Equals("Y") : false,
                                                 OptionLevel = (account.Element(AccountNamespace + OptionLevelTag) != null) ? account.Element(AccountNamespace + OptionLevelTag).Value : "",
                                                 IsMultiCurrencyEnabled = account.GetElemValue<bool>(AccountNamespace + MultiCurrencyIndicatorTag, val => val == "Y"),
                                                 Indicators = (from accIndicator in account.Descendants(AccountNamespace + AccountIndicatorsTag)
                                                               select new AccountIndicators
                                                               {
                                                                   // Indicators come from the indicator block via
                                                                   // SingleOrDefault: null when the account has none,
                                                                   // and an exception when it has more than one.
                                                                   IsMarginAgree = (accIndicator.Element(AccountNamespace + MarginAgreeTag) != null) ? accIndicator.Element(AccountNamespace + MarginAgreeTag).Value.Equals("true") : false,
                                                                   IsOptionAgree = (accIndicator.Element(AccountNamespace + OptionAgreeTag) != null) ? accIndicator.Element(AccountNamespace + OptionAgreeTag).Value.Equals("true") : false,
                                                                   IsHidden = accIndicator.GetElemValue<bool>(AccountNamespace + IsHiddenTag, val => Convert.ToBoolean(val)),
                                                                   IsFriagTrustAccount = accIndicator.Element(AccountNamespace + IsFriagTrustAccountTag) != null ? accIndicator.Element(AccountNamespace + IsFriagTrustAccountTag).Value.Equals("true") : false,
                                                                   IsRetirementAccount = accIndicator.GetElemValue<bool>(AccountNamespace + IsRetirementAccountTag, val => val == "true"),
                                                               }).SingleOrDefault(),
                                                 IsCIT = account.GetElemValue<bool>(AccountNamespace + IsCITTag, val => Convert.ToBoolean(val)),
                                                 HTBAgreeSigned = account.GetElemValue(AccountNamespace + HardToBorrowIndTag),
                                                 IsMSLAIndicator = (account.Element(AccountNamespace + MslaIndicatorTag) != null) ? account.Element(AccountNamespace + MslaIndicatorTag).Value.Equals("Y") : false,
                                                 IsFriagTrustPiIndicator = (account.Element(AccountNamespace + IsFriagTrustPiIndicatorTag) != null) ? account.Element(AccountNamespace + IsFriagTrustPiIndicatorTag).Value.Equals("Y") : false,
                                                 CostBasis = account.GetElemValue(AccountNamespace + CostBasisTag),
                                                 IsLimitedMarginAccount = account.GetElemValue<bool>(AccountNamespace + IsLimitedMarginAccountTag, Convert.ToBoolean)
                                             });
        }

        /// <summary>
        /// Builds groups from group elements, keeping only the member accounts that pass the same
        /// ShowAccounts rule as the main list, and orders the groups by display name.
        /// </summary>
        private IEnumerable<AccountGroup> ParseAccountGroups(XDocument xmlData)
        {
            IEnumerable<AccountGroup> accountGroups = from accountgroup in xmlData.Descendants(AccountListNamespace + GroupTag)
                       select new AccountGroup
                       {
                           // The group element itself is in the account-list namespace, but its
                           // id, name and member accounts are read from the accounts namespace.
                           GroupId = accountgroup.GetElemValue(AccountNamespace + GroupId),
                           GroupName = accountgroup.GetElemValue(AccountNamespace + GroupName),
                           AccountNumbers = (from acc in accountgroup.Descendants(AccountNamespace + AccountTag) 
                                             where ShowAccounts(acc) 
                                             select acc.GetElemValue(AccountNamespace + AccountNumber)).ToList()
                       };

            // OrderBy is deferred as well, so sorting and the per-group ToList happen when
            // BuildAccountGroups enumerates on the UI thread.
            return accountGroups.OrderBy((AccountGroup grp) => grp.GroupName);
        }

        private bool ShowAccounts(XElement account)
        {
            // An account is shown only if it has a number and an OLTXType of exactly "0", "5" or
            // "6". For example, type "3", or a missing type element, hides the account from both
            // the list and the groups.
            return (account.Element(AccountNamespace + AccountNumber) != null && account.Element(AccountNamespace + OLTXTypeTag) != null && ("0".Equals(account.Element(AccountNamespace + OLTXTypeTag).Value) || "5".Equals(account.Element(AccountNamespace + OLTXTypeTag).Value) || "6".Equals(account.Element(AccountNamespace + OLTXTypeTag).Value)));
        }

        /// <summary>
        /// Replaces the cached accounts with the parsed ones. A null sequence leaves the cache
        /// untouched.
        /// </summary>
        private void BuildAccountsList(IEnumerable<Account> accounts)
        {
            try
            {
                if (accounts != null)
                {
                    // The clear happens before enumeration, so an exception while reading the XML
                    // leaves only the accounts added before it; the outer catch logs it without
                    // rethrowing.
                    _accounts.Clear();
                    foreach (Account account in accounts)
                    {
                        try
                        {
                            // The entitlement is only ever set to true here, so one multi-currency
                            // account is enough, and this method never resets it to false.
                            if (account.IsMultiCurrencyEnabled && UserConfigModel != null && UserConfigModel.Value != null)
                            {
                                UserConfigModel.Value.IsMultiCurrencyEntitled = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(MethodBase.GetCurrentMethod(), "Error setting MultiCurrency Entitlement:" + ex.Message);
                        }
                        _accounts.Add(account);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(MethodBase.GetCurrentMethod(), "Error assigning retrieved accounts:" + ex.Message);
            }
        }

        /// <summary>
        /// Transport-level failure path: completes with Error and the current cache, which may be
        /// empty, without touching cookies or entitlements.
        /// </summary>
        protected void HandleAccountListExceptionAsync(HttpServiceContext<Object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving accounts");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<Account>>() { Status = ResponseStatusCode.Error, Response = _readOnlyAccounts });
        }

        #endregion

        #region [ Filtered Account List Request ]

        /// <summary>
        /// Even on failure the caller gets a view over the cached accounts, built on the UI thread
        /// with the lock released.
        /// </summary>
        private void HandleFilteredAccountListExceptionAsync(HttpServiceContext<AccountFilterRequest, ResponseWrapper<ICollectionView>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving accounts");

            asyncContext.Request.InvokeComplete(new ResponseWrapper<ICollectionView>() { Status = ResponseStatusCode.Error, Response = GetFilteredViewOnUIThread(asyncContext.Request.RequestParams) });
        }

        /// <summary>
        /// Mirrors ProcessAccountListAsync step for step, but answers with the filtered view for
        /// the request's parameters instead of the whole list.
        /// </summary>
        private void ProcessFilteredAccountListAsync(HttpServiceContext<AccountFilterRequest, ResponseWrapper<ICollectionView>> asyncContext)
        {
            ResponseWrapper<ICollectionView> response = new ResponseWrapper<ICollectionView>(_logger);

            try
            {
                // Handling HTTP communications errors (may not matter here)
                HttpWebResponse wresponse = asyncContext.Context.WebResponse as HttpWebResponse;
                ExtractCookies(wresponse);
                XDocument xmlData = asyncContext.Context.XmlData;

                // On a server error the view is still returned, filtered over whatever the cache
                // holds.
                if (response.ParseStatus(xmlData, AccountNamespace, MethodBase.GetCurrentMethod().Name) == ResponseStatusCode.Error)
                {
                    // Received a HttpResponseObject with error from the server
                    response.Response = GetFilteredViewOnUIThread(asyncContext.Request.RequestParams);
                }
                else
                {
                    // Received a XML response from server 
                    XElement timestamp = xmlData.Root.Element(AccountListNamespace + TimestampValTag);
                    SessionModelData.Value.ConfigTime = DateTime.Parse(timestamp.Value, CultureInfo.InvariantCulture);
                    ExtractEntitlements(xmlData);

                    IEnumerable<Account> accounts = ParseAccounts(xmlData);
                    IEnumerable<AccountGroup> accountgroups = ParseAccountGroups(xmlData);
                    SendUnlocked(delegate
                    {
                        BuildAccountsList(accounts);
                        BuildAccountGroups(accountgroups);
                    });
                    // The view is built only after the rebuild delegate has finished, so a newly
                    // created view starts over the fresh accounts.
                    response.Response = GetFilteredViewOnUIThread(asyncContext.Request.RequestParams);
                    response.Status = ResponseStatusCode.Success;
                }

                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing accounts response", e);
                response.Status = ResponseStatusCode.Error;
                // The catch builds the view through SendUnlocked too, so the lock must still be
                // held here, which SendUnlocked's finally ensures.
                response.Response = GetFilteredViewOnUIThread(asyncContext.Request.RequestParams);
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Runs the delegate on the UI thread with the instance lock released, so that a UI-thread
        /// Execute waiting for that lock can't deadlock against the callback.
        /// </summary>
        private void SendUnlocked(UISync.SimpleSendOrPostDelegate action)
        {
            // The caller must hold the lock on this instance, or Monitor.Exit throws. Every caller
            // runs inside a callback wrapped by GetShuntedAction.
            System.Threading.Monitor.Exit(this);
            try
            {
                UISync.Send(action);
            }
            finally
            {
                // Re-entering in finally keeps the enclosing lock statement balanced even when the
                // UI action throws.
                System.Threading.Monitor.Enter(this);
            }
        }

        /// <summary>
        /// A callback's filtered view is made on the UI thread, which later changes its collection.
        /// </summary>
        private ICollectionView GetFilteredViewOnUIThread(AccountFilterRequest rqst)
        {
            // This relies on UISync.Send having run the delegate before it returns; otherwise the
            // method would return null.
            ICollectionView view = null;
            SendUnlocked(delegate { view = GetFilteredView(rqst); });
            return view;
        }

        /// <summary>
        /// Returns a cached view for an equal filter request, or creates one over _accounts,
        /// applies the request's filter and the current sort preference, and caches it.
        /// </summary>
        private ICollectionView GetFilteredView(AccountFilterRequest rqst)
        {
            // The first call to build a view also starts listening for sort preference changes, so
            // every cached view stays sorted.
            InitializeGlobalPreferences();

            CollectionViewSource source;
            if (!_filteredViews.TryGetValue(rqst, out source))
            {
                source = new CollectionViewSource();
                source.Source = _accounts;
                // The filter calls GetFilterAction on the captured request for each item it tests,
                // so each view keeps the predicate of the request that created it.
                source.View.Filter = (object ac) =>
                {
                    return rqst.GetFilterAction().Invoke((Account)ac);
                };
                if (!_filteredViews.ContainsKey(rqst))
                {
                    _filteredViews.Add(rqst, source);
                }
                
                //set initial sort order according to user setting
                CurrentAccountSortPreference.SetSortDescriptionInCollection(source.View);
            }
            // A later call with an equal request gets this same view instance, including any sort
            // changes made since.
            return source.View;
        }

        /// <summary>
        /// Register account preference changed
        /// </summary>
        private void InitializeGlobalPreferences()
        {
            if (!_subscribedToPreferenceChanges)
            {
                // Removing before adding keeps the handler from being attached twice.
                GlobalPreferences.Value.PropertyChanged -= OnGlobalPreferencesPropertyChanged;
                GlobalPreferences.Value.PropertyChanged += OnGlobalPreferencesPropertyChanged;
                _subscribedToPreferenceChanges = true;
            }
        }

        /// <summary>
        /// Determine current record sort order
        /// Return the preference value to set the order
        /// </summary>
        private AccountSortOption CurrentAccountSortPreference
        {
            get
            {
                // Sort by name when the preference is set, otherwise by account number.
                if (GlobalPreferences.Value.SortAccountsByName)
                    return AccountSortOption.Name;

                return AccountSortOption.Number;
            }
        }

        /// <summary>
        /// Listen for change of the account sort preference.
        /// Determine if current order is different and sort it.
        /// </summary>
        private void OnGlobalPreferencesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other preference changes are ignored. A sort change re-sorts every cached filtered
            // view to the new option.
            if (e.PropertyName == "SortAccountsByName")
            {
                //determine current sort option
                AccountSortOption sortOption = CurrentAccountSortPreference;

                // set sort order for collection
                foreach (CollectionViewSource source in _filteredViews.Values)
                    sortOption.SetSortDescriptionInCollection(source.View);
            }
        }

        #endregion [ Filtered Account List Request ]

        #endregion

        #region IMessagingListener Members

        public void Subscribe()
        {
            // Listens for application state messages for as long as this shared instance exists.
            MessagingService<ApplicationStateSubject>.Instance.Subscribe(subject =>
            {
                // Either message empties the cache, so the next list or filtered-view request
                // fetches accounts again.
                if (subject.Equals(ApplicationStateSubject.User_SignedOut) || subject.Equals(ApplicationStateSubject.Redisplay_Login_Dialog))
                {
                    // Account number retrieval issue
                    // Redisplay_Login_Dialog Is seen as a workaround when account was not retrieved because account endpoint was timed out or server were not ready yet.
                    // Since we do not send another account request when creating a new OrderEntryViewModel, the new OrderEntryViewModel has no account number available

                    // Excessive requests for accounts and trades
                    // Clear cached accounts after user signed out.  This prevents the same account objects from being return after the user signs out and back in again
                    _logger.Info(string.Format("AccountsService: Clear cache"));

                    // The clear is posted to the UI thread without waiting and without taking the
                    // lock, so a request handled before it runs can still be answered from the old
                    // cache.
                    UISync.Post(delegate()
                    {
                        _accounts.Clear();
                        _accountGroups.Clear();
                    });
                }
            });
        }

        public void Unsubscribe()
        {
        }

        #endregion
    }
}
