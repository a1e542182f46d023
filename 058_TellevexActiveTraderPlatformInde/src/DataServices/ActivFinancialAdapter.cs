/*
 * Adapts the ActivFinancial content gateway for streaming quotes and tracks the connection state.
 * Initialize reads the "ActivFinancialAdapter" configuration into credentials, up to two gateway
 * URLs, ping intervals and reconnect timeouts. It then calls ConfigureConflation, and only when
 * its result is true does it build the ContentGatewayClient with its callbacks and reconnect
 * policy and start its thread. Connect needs that client and policy, so Initialize must come
 * first; Finalize tears both down in reverse. The conflation intervals are shared state:
 * ConfigureConflation, the public properties and the constructor's message subscription all write
 * them.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using ActivFinancial.Application;
    using ActivFinancial.ContentPlatform.ContentGatewayApi;
    using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
    using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
    using ActivFinancial.ContentPlatform.ContentGatewayApi.Reconnects;
    using ActivFinancial.Middleware;
    using ActivFinancial.Middleware.Application;
    using ActivFinancial.Middleware.System;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.Services;
    using Tellevex.Kali.Common.Util;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    public partial class ActivFinancialAdapter
    {
        #region Constants
        /// <summary>
        /// These are the IDs of the Activ Financial relationships that we request to get options as part of an OptionChain.
        /// </summary>
        private const int RELATIONSHIP_ID_8000 = 8000;
        /// <summary>
        /// Each of the standard, mini and jumbo kinds has a plain ID and an NBBO-named ID (137/139,
        /// 138/140, 142/143). The values do not follow kind order, so refer to them by name rather
        /// than by arithmetic on the numbers.
        /// </summary>
        private const int RELATIONSHIP_ID_STANDARD_OPTION = 137;
        private const int RELATIONSHIP_ID_NBBO_STANDARD_OPTION = 139;
        private const int RELATIONSHIP_ID_MINI_OPTION = 138;
        private const int RELATIONSHIP_ID_NBBO_MINI_OPTION = 140;
        private const int RELATIONSHIP_ID_JUMBO_OPTION = 142;
        private const int RELATIONSHIP_ID_NBBO_JUMBO_OPTION = 143;

        /// <summary>
        /// ContractType field specifies the type of the Option Contract. The following are valid values for this field:
        /// </summary>
        private const int ContractTypeNormal = 0;
        /// <summary>
        /// Contract type codes run from 0 to 19 without gaps. The Mini and Jumbo groups repeat the
        /// adjustment, spinoff, merger and percentage variants at offsets of 10 and 15. For
        /// example, MiniMerger is 3 + 10 = 13 and JumboMerger is 3 + 15 = 18.
        /// </summary>
        private const int ContractTypeAdjustment = 1;
        private const int ContractTypeSpinoff = 2;
        private const int ContractTypeMerger = 3;
        private const int ContractTypePercentage = 4;
        private const int ContractTypeCreditDefault = 5;
        private const int ContractTypeFixedReturn = 6;
        private const int ContractTypeBinary = 7;
        private const int ContractTypeDelayedStart = 8;
        private const int ContractTypeRange = 9;
        private const int ContractTypeMini = 10;
        private const int ContractTypeMiniAdjustment = 11;
        private const int ContractTypeMiniSpinoff = 12;
        private const int ContractTypeMiniMerger = 13;
        private const int ContractTypeMiniPercentage = 14;
        private const int ContractTypeJumbo = 15;
        private const int ContractTypeJumboAdjustment = 16;
        private const int ContractTypeJumboSpinoff = 17;
        private const int ContractTypeJumboMerger = 18;
        private const int ContractTypeJumboPercentage = 19;

        /// <summary>
        /// Security codes are single-letter strings, so a comparison matches only the exact case
        /// shown.
        /// </summary>
        private const string SecurityCodeMutualFund = "M";
        private const string SecurityCodeIndex = "I";

        // Field IDs //
        private const int FID_FPS_STATS_ISSUES_ADVANCING = 5206;
        /// <summary>
        /// The market statistics IDs sit in separate blocks. Issue counts are 5206 to 5208 with
        /// their total at 5214, and new highs and lows are 5212 and 5213. Volume has its total at
        /// 5216, with advancing, declining and unchanged at 5217 to 5219.
        /// </summary>
        private const int FID_FPS_STATS_ISSUES_DECLINING = 5207;
        private const int FID_FPS_STATS_ISSUES_UNCHANGED = 5208;
        private const int FID_FPS_STATS_TOTAL_ISSUES = 5214;
        private const int FID_FPS_STATS_NEW_HIGHS = 5212;
        private const int FID_FPS_STATS_NEW_LOW = 5213;
        private const int FID_FPS_STATS_VOL_ADVANCING = 5217;
        private const int FID_FPS_STATS_VOLUME_DECLINING = 5218;
        private const int FID_FPS_STATS_VOLUME_UNCHANGED = 5219;
        private const int FID_FPS_STATS_TOTAL_VOL = 5216;
        private const int FID_FPS_ACTIVITY_DATE_LAST = 5000;
        private const int FID_FPS_ACTIVITY_TIME_LAST = 5001;
        private const int FID_FPS_PREVIOUS_TRADE = 1360;
        private const int FID_FPS_LOAD_PERCENT = 5383;
        private const int FID_FPS_STOCK_DIV_RATE = 5396;
        private const int FID_FPS_TRADE_VOL_TOTAL = 5224;
        private const int FID_FPS_OFFICIAL_CODE = 5389;
        private const int FID_FLI_NUMBER = 3002;
        private const int FID_FPS_FLI = 5100;
        private const int FID_FPS_SC_CODE = 5203;
        private const int FID_FPS_ISSUER_DESC = 5101;
        private const int FID_CASH_DIVIDEND_EX_DATE = 1369;
        private const int FID_FPS_SEDOL = 15332;
        private const int FID_FPS_PRIMARY_EXCHANGE = 5417;
        private const int FID_PREVIOUS_TRADE_TIME = 1359;
        private const int FID_SUDSIDIZED_7_DAY_YIELD_DATE = 1406;
        private const int FID_TOTAL_CASH_DIVIDEND_DISTRIBUTION = 1366;
        private const int FID_CASH_DIVIDEND_PAYMENT_DATE = 1367;
        private const int FID_SUDSIDIZED_7_DAY_YIELD = 1405;
        private const int FID_FPS_30_DAY_SEC_YIELD = 5362;
        private const int FID_FPS_OPTION_TYPES = 5609;
        private const int FID_INIT_FILTER_SORT_FIELD = 5036;
        private const int FID_INIT_FILTER_SYMBOL = 5046;
        /// <summary>
        /// 5000 and 5001 each appear under two names, as the activity date and time and as the
        /// filter date and time. A switch statement over these constants cannot use both names as
        /// case labels, because the values would be duplicates.
        /// </summary>
        private const int FID_INIT_FILTER_DATE = 5000;
        private const int FID_INIT_FILTER_TIME = 5001;
        private const int FID_FPS_SYMBOL = 5220;
        private const int FID_FBSI_SYMBOL = 5233;
        /// <summary>
        /// The option analytics fields form one contiguous block. The greeks are 5429 to 5433,
        /// intrinsic and time value are 5434 and 5435, and implied volatility bid, ask and mid are
        /// 5436 to 5438.
        /// </summary>
        private const int FID_DELTA = 5429;
        private const int FID_GAMMA = 5430;
        private const int FID_VEGA = 5431;
        private const int FID_THETA = 5432;
        private const int FID_RHO = 5433;
        private const int FID_INTRINSIC_VALUE = 5434;
        private const int FID_TIME_VALUE = 5435;
        private const int FID_IVBID = 5436;
        private const int FID_IVASK = 5437;
        private const int FID_IVMID = 5438;
        private const int FID_FUTURE_GROUP = 5606;
        private const int FID_UNDERLYING_SYMBOL = 5515;
        private const int FID_PE_RATIO_DILUTED = 1440;
        private const int FID_DIVIDEND_NATIVE = 5610;
        private const int FID_DIVIDEND_CURRENCY_NATIVE = 5611;
        /// <summary>
        /// The GICS code is 5608, and its breakdown from sector down to sub-industry follows as
        /// 5613 to 5616.
        /// </summary>
        private const int FID_FPS_GICS = 5608;
        private const int FID_FPS_SECTOR = 5613;
        private const int FID_FPS_INDUSTRY_GROUP = 5614;
        private const int FID_FPS_INDUSTRY = 5615;
        private const int FID_FPS_SUB_INDUSTRY = 5616;
        #endregion

        #region Symbols/strings
        /// <summary>
        /// Dates use month first, two-digit month and day, and a four-digit year, so parsing needs
        /// this exact pattern.
        /// </summary>
        private const string DateFormat = "MM/dd/yyyy";
        /// <summary>
        /// These exchange suffixes include their leading dot, so they compare directly against the
        /// end of a symbol.
        /// </summary>
        private const string EXCHANGE_TO = ".TO";
        private const string EXCHANGE_V = ".V";
        private const string FLI_CANADIAN_4 = "4";
        private const string DELIM_COND_CODE = "~";
        private const string EXCH_NASDAQ_Q = "Q";
        private const string FLI_2 = "2";
        private const string CompositeExchangeCode = "O";
        #endregion

        #region Private Fields

        // Configuration
        private bool _conflationDisabled = false;
        /// <summary>
        /// Each interval starts at zero. ConfigureConflation sets all three from configuration, and
        /// the public properties and the constructor's subscription can overwrite them later.
        /// </summary>
        private int _normalConflationInterval;
        private int _optionChainConflationInterval;
        private int _depthOfBookConflationInterval;
        private int _socketPingInterval;
        private int _tunnelingPingInterval;
        /// <summary>
        /// The dynamic conflation flag is filled by bool.TryParse in Initialize, so an unparseable
        /// value leaves it false.
        /// </summary>
        private bool _isDynamicConflation = false;
        /// <summary>
        /// Both reconnect timeouts are read in Initialize, and an empty configured value gives 0.
        /// </summary>
        private int _breakReconnectTimeout = 0;
        private int _failReconnectTimeout = 0;

        // Activ Financial //
        private List<string> _urls = new List<string>();
        /// <summary>
        /// When the key is missing, Initialize sets the prefix and service ID to an empty string
        /// rather than leaving them null.
        /// </summary>
        private string _prefix;
        private string _userId;
        private string _password;
        private string _serviceId;
        /// <summary>
        /// Initialize creates the client only when its checks pass, and Finalize sets it back to
        /// null. Connect after Finalize therefore needs a fresh Initialize first.
        /// </summary>
        private ContentGatewayClient _contentGatewayClient;
        /// <summary>
        /// The policy supplies the URL to connect to and the connect-failed timeout, and its
        /// ConnectionStateSubject backs IsConnected. Finalize detaches it from the client but
        /// leaves this field set.
        /// </summary>
        private ActivCustomReconnectPolicy _customReconnectPolicy;
        /// <summary>
        /// Connect builds a new set of connection parameters on each call that finds the adapter
        /// disconnected.
        /// </summary>
        private ConnectParameters _connectionParameters;
        /// <summary>
        /// Holds the session data from the request in Connect. Its SessionId becomes the user ID
        /// when both the user ID and the password are blank.
        /// </summary>
        private ActivData _activData;

        // Market Data //
        private CacheCollection<SecurityCacheItem> _serviceCache;
        /// <summary>
        /// These caches are the instances passed to the constructor, so the caller and the adapter
        /// share the same collections.
        /// </summary>
        private CacheCollection<OptionsCacheItem> _serviceOptionChainCache;
        private CacheCollection<FilterCacheItem> _serviceFiltersCache;
        private CacheCollection<DepthOfBookCacheItem> _serviceDepthOfBookCache;

        // Logging //
        private bool _isSummaryLog;
        private bool _isDetailLog;

        // Other //
        private Dictionary<int, string> _fieldIdToNameMap;
        private Dictionary<string, FliDetails> _fliNumToSCCodeMap;
        private Dictionary<string, FliDetails> _SCCode3ToSCCodeMap;
        private Dictionary<string, string> _financialStatIndMap;
        private Dictionary<string, CurrencyDetails> _currencyDetailsMap;
        private Dictionary<string, string> _currencyCodeToUnicodeMap;
        private Dictionary<string, ExchangeDetails> _exchangeDetailsMap;

        /// <summary>
        /// Fixed sets of field IDs. Marking them readonly stops the array from being replaced but
        /// does not stop its elements from being changed.
        /// </summary>
        private readonly int[] _fieldsThatAlwaysUpdate = new int[] { 5, 6, 9, 0, 1, 4, 52, 51 };
        private readonly int[] _extendedHoursFieldsThatUpdate = new int[] { 12, 15, 16 };

        // Rollover field Map //
        private readonly Dictionary<int, int> _rolloverFieldMap = new Dictionary<int, int>()
        {
            { 12, FID_FPS_PREVIOUS_TRADE },
            { 0, 652 },
            { 5, 653 },
            { 52, 658 },
            { 51, 657 }
        };
        /// <summary>
        /// Matches a letter followed by word characters, a slash, one or more word characters, a
        /// dot and a run of letters, anchored at both ends.
        /// </summary>
        private System.Text.RegularExpressions.Regex _optionSymbolPattern	= new System.Text.RegularExpressions.Regex("^[A-Za-z]\\w*/\\w+\\.[A-Za-z]+$", RegexOptions.Compiled);
        /// <summary>
        /// Matches one digit, a '#', word characters, then any single character (the dot is
        /// unescaped) and a run of letters.
        /// </summary>
        private System.Text.RegularExpressions.Regex _filterSymbolPattern   = new System.Text.RegularExpressions.Regex("^[0-9]#\\w*.[A-Za-z]+$", RegexOptions.Compiled);
        private string[] _tradingExchagesCTA = new string[] { "A", "AO", "N" };

        private List<string> _invalidSymbols = new List<string>();
        private List<RequestId> _filtersRequestIdList = new List<RequestId>();
        private List<RequestId> _optionDeliverablesRequestIdList = new List<RequestId>();

        // Cache Collections //
        private CacheCollection<AdapterCacheItem> _requestSymbolCache = new CacheCollection<AdapterCacheItem>();
        private CacheCollection<AdapterCacheItem> _responseKeyCache = new CacheCollection<AdapterCacheItem>();

        // Lookup Maps //
        private Dictionary<RequestId, SnapMap> _snapRequestIdMap = new Dictionary<RequestId,SnapMap>();
        private Dictionary<RequestId, OptionChainRequest> _optionChainRequestIdMap = new Dictionary<RequestId, OptionChainRequest>();
        private Dictionary<string, string> _tradingHaltCodeMapCTA;
        private Dictionary<string, string> _tradingHaltCodeMapNasdaq;

        private long _requestCounter = 0;

        #region For Diagnostic functions
        private int goodSymbols = 0;
        private int badSymbols = 0;
        private int goodSymbolsOld = 0;
        private int badSymbolsOld = 0;
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// The four caches are stored by reference. The conflation message subscription is
        /// registered here, once for each adapter instance.
        /// </summary>
        public ActivFinancialAdapter(CacheCollection<SecurityCacheItem> cacheCollection, CacheCollection<OptionsCacheItem> optionCacheCollection, CacheCollection<DepthOfBookCacheItem> depthOfBookCacheCollection, CacheCollection <FilterCacheItem> filterCacheCollection)
        {
            // Fills the [Import] properties (Configuration, Logger, ActivSessionService,
            // ConfigLog, GlobalPreferences) from the container. This must happen before Initialize
            // or ConfigureConflation use them.
            AttributedModelServices.SatisfyImportsOnce(Tellevex.Kali.Common.Util.ClassFactory.Container, this);
            _serviceCache = cacheCollection;
            _serviceOptionChainCache = optionCacheCollection;
            _serviceFiltersCache = filterCacheCollection;
            _serviceDepthOfBookCache = depthOfBookCacheCollection;
            // 13 is only the starting capacity, so the list is empty at this point.
            ValidConflationIntervals = new List<int>(13);
            PopulateMaps();
            // Only positive rates overwrite an interval, so zero or negative values keep the
            // current setting. For example, a message with TradeConflationRate 0 and
            // OptionChainConflationRate 500 changes only the option chain interval.
            MessagingService<ConflationRateSubject>.Instance.Subscribe(subject =>
            {
                if (subject.TradeConflationRate > 0)
                {
                    _normalConflationInterval = subject.TradeConflationRate;
                }

                if (subject.OptionChainConflationRate > 0)
                {
                    _optionChainConflationInterval = subject.OptionChainConflationRate;
                }

                if (subject.DepthOfBookConflationRate > 0)
                {
                    _depthOfBookConflationInterval = subject.DepthOfBookConflationRate;
                }
            });
        }

        #endregion        

        #region MEF Bindings
        [Import]
        public Tellevex.Kali.Common.Abstractions.IConfiguration Configuration { get; set; }

        [Import]
        public Tellevex.Kali.Common.Abstractions.ILog Logger { get; set; }

        [Import]
        public IActivSessionService ActivSessionService { get; set; }

        [Import]
        public Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions.IConfigLog ConfigLog { get; set; }


        /// <summary>
        /// Lazy defers resolving the preferences until ConfigureConflation first reads .Value.
        /// </summary>
        [Import]
        public Lazy<IGlobalPreferences> GlobalPreferences { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// These properties read and write the same fields as the message subscription, with no
        /// range check.
        /// </summary>
        public int NormalConflationInterval { get { return _normalConflationInterval; } set { _normalConflationInterval = value; } }
        public int DepthOfBookConflationInterval { get { return _depthOfBookConflationInterval; } set { _depthOfBookConflationInterval = value; } }
        public int OptionChainConflationInterval { get { return _optionChainConflationInterval; } set { _optionChainConflationInterval = value; } }
        #endregion        

        #region Public Methods
        /// <summary>
        /// Each missing configuration key is logged at debug level and sets the result to false.
        /// The client is built only when the result is still true at the end.
        /// </summary>
        public bool Initialize()
        {
            bool result = true;
            string val;

            var adapterConfig = Configuration.GetDictionary("ActivFinancialAdapter");
            _conflationDisabled = false;

            if (adapterConfig.TryGetValue("userId", out val))
            {
                _userId = val;
            }
            else
            {
                Logger.Debug("No UserId specified");
                result = false;
            }

            // Cleared so that calling Initialize again does not add duplicate URLs.
            _urls.Clear();
            var url1host = string.Empty;
            var url1port = string.Empty;
            var serviceMessagePath = string.Empty;

            // URLs are built only when a "Service" path is configured. Without it, _urls stays
            // empty and no message is logged.
            if (adapterConfig.TryGetValue("Service", out serviceMessagePath))
            {
                if (adapterConfig.TryGetValue("url1host", out url1host) &&
                    adapterConfig.TryGetValue("url1port", out url1port))
                {
                    // Joins host, port and service path without adding anything else. For example,
                    // host "H", port "P" and Service "/S" give "H:P/S".
                    val = string.Format("{0}:{1}{2}", url1host, url1port, serviceMessagePath);
                    if (!string.IsNullOrEmpty(val)) _urls.Add(val);
                }
                else
                {
                    Logger.Debug("No url1host or url1port specified");
                    result = false;
                }

                url1host = string.Empty;
                url1port = string.Empty;

                // The second URL reuses the url1host and url1port variables to hold the url2
                // values.
                if (adapterConfig.TryGetValue("url2host", out url1host) &&
                    adapterConfig.TryGetValue("url2port", out url1port))
                {
                    val = string.Format("{0}:{1}{2}", url1host, url1port, serviceMessagePath);
                    if (!string.IsNullOrEmpty(val)) _urls.Add(val);
                }
                else
                {
                    Logger.Debug("No url2host or url2port specified");
                    result = false;
                }
            }

            if (adapterConfig.TryGetValue("password", out val))
            {
                _password = val;
            }
            else
            {
                Logger.Debug("No password specified");
                result = false;
            }

            if (adapterConfig.TryGetValue("serviceId", out val))
            {
                _serviceId = val;
            }
            else
            {
                Logger.Debug("No serviceId specified");
                _serviceId = "";
                result = false;
            }

            if (adapterConfig.TryGetValue("prefix", out val))
            {
                _prefix = val;
            }
            else
            {
                Logger.Debug("No prefix specified");
                _prefix = "";
                result = false;
            }

            if (adapterConfig.TryGetValue("socketPingInterval", out val))
            {
                // An empty value gives 0. A non-numeric value makes Convert.ToInt32 throw a
                // FormatException, which is not caught inside Initialize.
                _socketPingInterval = string.IsNullOrEmpty(val) ? 0 : Convert.ToInt32(val);
            }
            else
            {
                Logger.Debug("No socketPingInterval specified");
                result = false;
            }

            if (adapterConfig.TryGetValue("tunnelingPingInterval", out val))
            {
                _tunnelingPingInterval = string.IsNullOrEmpty(val) ? 0 : Convert.ToInt32(val);
            }
            else
            {
                Logger.Debug("No tunnelingPingInterval specified");
                result = false;
            }

            result = ConfigureConflation();

            if (adapterConfig.TryGetValue("dynamicConflation", out val))
            {
                // bool.TryParse writes false into the field when the text is not "true" or "false"
                // (in any case).
                bool.TryParse(val, out _isDynamicConflation);
            }
            else
            {
                Logger.Debug("No dynamicConflation specified");
                result = false;
            }

            if (adapterConfig.TryGetValue("breakReconnectTimeout", out val))
            {
                _breakReconnectTimeout = string.IsNullOrEmpty(val) ? 0 : Convert.ToInt32(val);
            }
            else
            {
                Logger.Debug("No breakReconnectTimeout specified");
                result = false;
            }

            if (adapterConfig.TryGetValue("failReconnectTimeout", out val))
            {
                _failReconnectTimeout = string.IsNullOrEmpty(val) ? 0 : Convert.ToInt32(val);
            }
            else
            {
                Logger.Debug("No failReconnectTimeout specified");
                result = false;
            }           

            if (result)
            {
                var settings = new Settings();
                // A heartbeat is set only for positive intervals. Otherwise the Settings object
                // keeps its own default.
                if (_socketPingInterval > 0)
                {
                    settings.RouterServiceSettings.HeartbeatInterval = _socketPingInterval;
                }
                if (_tunnelingPingInterval > 0)
                {
                    settings.RouterServiceSettings.HeartbeatIntervalHttpT2 = _tunnelingPingInterval;
                }

                // The callbacks and the reconnect policy all receive this adapter, and they are
                // attached before StartThread, so they are already in place when the application
                // thread starts.
                _contentGatewayClient = new ContentGatewayClient(new ActivApplication(settings));
                _contentGatewayClient.RealtimeResponsesCallback = new RealTimeResponsesCallback(this);
                _contentGatewayClient.ConflationInfoCallback = new ConflationInfoCallback(this);
                _customReconnectPolicy = new ActivCustomReconnectPolicy(this);
                _contentGatewayClient.ReconnectPolicy = _customReconnectPolicy;
                _contentGatewayClient.Application.StartThread();
            }
            else
            {
                Logger.Error(MethodBase.GetCurrentMethod(), "Error initializing Activ Financial adapter");
            }

            return result;
        }

        /// <summary>
        /// Reads "ConflationSettings" from GlobalSettings.Windows and splits it on ';'. It takes
        /// the first entry that contains the DefaultFrequency text anywhere, removes the
        /// "frequency:" prefix and splits the rest on ','. The three values go to depth of book,
        /// option chain and normal, in that order.
        /// </summary>
        public bool ConfigureConflation()
        {
            ConfigurationDictionary configDict = null;
            string conflationSettings = string.Empty;
            
            if (configDict == null)
            {
                configDict = Configuration.GetDictionary("GlobalSettings.Windows");
            }

            configDict.TryGetValue("ConflationSettings", out conflationSettings);
            // When the setting is missing or empty, all three intervals keep their current values.
            if (!string.IsNullOrEmpty(conflationSettings))
            {
                string[] settings = conflationSettings.Split(new char[] { ';' });
                // eg: ConflaitonSetting: (min): 2200, 1450, 1500          
                List<string> values = settings.FirstOrDefault(s => s.Contains(GlobalPreferences.Value.DefaultFrequency)).

                                   Replace(string.Format("{0}:", GlobalPreferences.Value.DefaultFrequency), string.Empty).Trim().Split(new char[] { ',' }).ToList();

                // Convert.ToInt32 accepts the leading spaces left after splitting on ',', so "
                // 1450" parses as 1450.
                DepthOfBookConflationInterval = Convert.ToInt32(values[0]);
                OptionChainConflationInterval = Convert.ToInt32(values[1]);
                NormalConflationInterval = Convert.ToInt32(values[2]);
            }
            // Returns true on every path that does not throw.
            return true;
        }

        /// <summary>
        /// Detaches the callbacks and the reconnect policy first, so no callback reaches this
        /// adapter while it is being torn down.
        /// </summary>
        public bool Finalize()
        {
            if (_contentGatewayClient != null)
            {
                _contentGatewayClient.ReconnectPolicy = null;
                _contentGatewayClient.RealtimeResponsesCallback = null;
                _contentGatewayClient.ConflationInfoCallback = null;

                // Unsubscribing, disconnecting and the Disconnected notification happen only when
                // the policy reports Connected.
                if (IsConnected)
                {
                    UnSubscribeAll();
                    Disconnect();

                    var connectionStateSubject = new ConnectionStateSubject { Source = ConnectionSource.Quotes, State = Kali.Common.Abstractions.ConnectionState.Disconnected };
                    MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(connectionStateSubject);
                }

                // PostDiesToThreads signals the application threads to stop, and
                // WaitForThreadsToExit blocks until they have stopped. Only then is the client
                // released.
                _contentGatewayClient.Application.PostDiesToThreads();
                _contentGatewayClient.Application.WaitForThreadsToExit();
                _contentGatewayClient = null;
            }

            return true;
        }

        /// <summary>
        /// Returns true at once, and the connection attempt runs on a background task. Success or
        /// failure shows up only through the reconnect policy and the log.
        /// </summary>
        public bool Connect()
        {
            if (!IsConnected)
            {
                _connectionParameters = new ConnectParameters();

                Task.Factory.StartNew(() =>
                {
                    // The callback runs with the result of the request invoked through
                    // ActivSessionService, and it fills the connection parameters before
                    // connecting.
                    new Request<object, ActivData>(null, result =>
                    {
                        try
                        {
                            _connectionParameters.UserId = _userId;
                            _connectionParameters.Password = _password;
                            _connectionParameters.Url = _customReconnectPolicy.CurrentUrl;
                            _connectionParameters.ServiceId = _serviceId;

                            if (result.Result != null)
                            {
                                _activData = result.Result;

                                // Session logon applies only when both credentials are blank, with
                                // LogonFlags 2 and the session ID used as the user ID.
                                if (string.IsNullOrWhiteSpace(_userId) && string.IsNullOrWhiteSpace(_password))
                                {
                                    _connectionParameters.LogonFlags = 2;
                                    _connectionParameters.UserId = _activData.SessionId;
                                }
                            }

                            Logger.Debug(MethodBase.GetCurrentMethod(), string.Format("Connecting to streaming quotes.  ID: {0}", _connectionParameters.UserId));
                            // The first attempt uses the policy's connect-failed timeout.
                            var status = _contentGatewayClient.Connect(_connectionParameters, _customReconnectPolicy.ConnectFailedReconnectTimeout);

                            if (status == StatusCode.Success)
                            {
                                _customReconnectPolicy.OnConnect();
                            }
                            else
                            {
                                // After OnConnectFailed, CurrentUrl is read again, so the single
                                // retry uses whatever URL the policy now reports, with a timeout
                                // of 0.
                                _customReconnectPolicy.OnConnectFailed(status);
                                _connectionParameters.Url = _customReconnectPolicy.CurrentUrl;
                                status = _contentGatewayClient.Connect(_connectionParameters, 0);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(MethodBase.GetCurrentMethod(), ex);
                        }
                    }).Invoke(ActivSessionService);
                });
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the adapter was connected and the gateway reports Success.
        /// Otherwise it returns false, including when it was never connected. Exceptions are
        /// logged, not thrown.
        /// </summary>
        public bool Disconnect()
        {
            var result = false;

            try
            {
                if (IsConnected && _contentGatewayClient != null)
                {
                    var status = _contentGatewayClient.Disconnect();

                    if (StatusCode.Success.Equals(status))
                    {
                        Logger.Info(MethodBase.GetCurrentMethod(), "Streaming quotes disconnected");
                        result = true;
                    }
                    else
                    {
                        Logger.Error(MethodBase.GetCurrentMethod(), "Error disconnecting streaming quotes");
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(MethodBase.GetCurrentMethod(), ex);
            }

            return result;
        }

        public bool IsConnected
        {
            // Returns false before Initialize has created the policy.
            get { return _customReconnectPolicy != null && _customReconnectPolicy.ConnectionStateSubject.State == ConnectionState.Connected; }
        }
        #endregion

        /// <summary>
        /// Created empty in the constructor.
        /// </summary>
        internal List<int> ValidConflationIntervals { get; set; }
    }
}
