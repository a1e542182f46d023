/*
 * Sends alert-related SOAP and XML requests through the base class's Update call and turns the
 * replies into shared collections of alerts, alert destinations and price triggers. Each Execute
 * overload puts a request body into a message map, picks an endpoint and passes a success handler
 * and a failure handler. Most of those handlers are wrapped by GetShuntedAction, so they run under
 * the same lock that the locking overloads hold. Initialize must run before background work
 * starts: it subscribes to connection, upgrade and application-state messages, requests accounts
 * for the streaming adapter and starts the EDB polling timer. Most collection changes are deferred
 * through UISync.Post.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Data service that provides operations to retrieve alert related data
    /// using REST requests
    /// </summary>
    [Export(typeof(IInitializeDataService))]
    [Export(typeof(IAlertService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AlertService : BaseHttpService, IAlertService, IInitializeDataService, IMessagingListener
    {
        /// <summary>
        /// XML namespace of the FASUB subscription service. The set-alert and destination handlers
        /// build every element name they look up from it, so reply elements in any other namespace
        /// produce no matches.
        /// </summary>
        readonly XNamespace _namespace = "http://xmlns.tellevex.com/brokerage/fens/service/FASUB/2006-06";

        private readonly ILog _logger;
        private readonly IConfiguration _config;

        private const int InitialHistoricAlertPayload = 100;
        /// <summary>
        /// Upper bound used to split the remaining historic alerts into follow-up requests. Each
        /// range runs from its start to start plus this value inclusive, so a full range covers 201
        /// messages, for example 101 to 301.
        /// </summary>
        private const int MaxHistoricAlertPayload = 200;
        /// <summary>
        /// 1,680,000 milliseconds. Initialize passes it as the timer period with a due time of
        /// zero, so the first poll runs at once and the next one follows after this interval.
        /// </summary>
        private const int EdbPollingInterval = 30 * 56 * 1000; // 28 minutes
        private const string ResponseTag = "CreateCustomerSubscriptionResponse";
        private const string ResultCodeTag = "ResultCode";
        private const string SubscriptionsTag = "Subscriptions";
        private const string SubscriptionTag = "Subscription";
        private const string CodeTag = "Code";
        private const string ParametersTag = "Parameters";
        private const string ParameterTag = "Parameter";
        private const string DestinationsTag = "SubscriptionDestinations";
        private const string DestinationTag = "Destination";
        private const string NameTag = "Name";
        private const string AddressTag = "Address";
        private const string TypeTag = "Type";
        private const string FormatTag = "Format";
        /// <summary>
        /// Envelope prefix shared by the set-alert and get-destinations bodies. Those callers join
        /// it with the header, body and closing tags in a fixed order through one String.Format
        /// call.
        /// </summary>
        private const string SoapEnvOpen = "<?xml version='1.0' encoding='UTF-8'?>\r\n                            <soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' \r\n                            xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>";
        private const string SoapEnvClose = "</soapenv:Envelope>";
        private const string SoapHeaderOpen = "<soapenv:Header>";
        private const string SoapHeaderClose = "</soapenv:Header>";
        private const string SoapBodyOpen = "<soapenv:Body>";
        private const string SoapBodyClose = "</soapenv:Body>";
        private const string EDBAlertDateFormat = "yyyy-MMM-dd HH:mm:ss";

        // PriceTrigger constants
        private const string TriggersEndpoint = "PriceTriggerEndpoint";
        /// <summary>
        /// Sent verbatim as REQUEST_XML and never passed through String.Format, so its single-brace
        /// ${...} tokens stay in the text as written; this class performs no substitution on them.
        /// The body asks for one page of up to 100 active triggers in descending order, and no
        /// further pages are requested.
        /// </summary>
        private const string GetTriggersRequestTemplate = "<?xml version='1.0'?>\r\n                <soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' \r\n                xmlns:prin='http://xmlns.tellevex.com/institutional/common/headers/2010/12/PrincipalIdentity' \r\n                xmlns:ser='http://xmlns.tellevex.com/common/headers/2005/12/ServiceCallContext' \r\n                xmlns:prod='http://xmlns.tellevex.com/institutional/common/headers/2010/12/ProductIdentity' \r\n                xmlns:ser1='http://xmlns.tellevex.com/common/headers/2005/12/ServiceProcessingDirectives'>\r\n                      <soapenv:Header>\r\n                                <ser1:ServiceProcessingDirectives \r\n                                    xmlns:ns2='http://xmlns.tellevex.com/institutional/common/headers/2011/08/PrincipalIdentity' \r\n                                    xmlns:ns3='http://xmlns.tellevex.com/institutional/common/headers/2011/08/ProductIdentity' \r\n                                    xmlns:ns4='http://xmlns.tellevex.com/common/headers/2005/12/ServiceCallContext' \r\n                                    xmlns:ns5='http://xmlns.tellevex.com/common/headers/2005/12/ServiceProcessingDirectives' \r\n                                    xmlns:ns6='http://xmlns.tellevex.com/common/headers/2007/05/ServicePerformanceInfo'>\r\n                                  <ser1:TimeoutMillis>3000000</ser1:TimeoutMillis>\r\n                                  <ser1:ReturnPerfStats>false</ser1:ReturnPerfStats>\r\n                                  <ser1:MockUpdate>false</ser1:MockUpdate>\r\n                                </ser1:ServiceProcessingDirectives>\r\n                           <prin:PrincipalIdentity>\r\n                                  <prin:requestorId>${rt.az.lid}</prin:requestorId>\r\n                                  <prin:authMethod>Basic</prin:authMethod>\r\n                                  <prin:principalDomain>Retail</prin:principalDomain>\r\n                                  <prin:requestorType>Standard</prin:requestorType>\r\n                                  <prin:principalRole>Owner</prin:principalRole>\r\n                            </prin:PrincipalIdentity>\r\n                        <ser:ServiceCallContext/>\r\n                            <prod:ProductIdentity>\r\n                                  <prod:appId>YOUR_APP_ID</prod:appId>\r\n                                  <prod:productId>ACTIVETRADER</prod:productId>\r\n                            </prod:ProductIdentity>\r\n                      </soapenv:Header>\r\n                            <soapenv:Body>\r\n                                   <getTriggers xmlns='http://xmlns.tellevex.com/institutional/eca/2011/11/message/FWATriggers'>\r\n\t                                   <status>active</status>\r\n\t                                   <pageSize>100</pageSize>\r\n\t                                   <orderType>descending</orderType>\r\n\t                               </getTriggers>\r\n                            </soapenv:Body>\r\n                    </soapenv:Envelope>";
        private const string GetTriggersResponseElement = "getTriggersResponse";
        private const string TriggersElement = "triggers";
        private const string TriggerElement = "trigger";
        /// <summary>
        /// Holds exactly one empty triggerId element, which the delete overload replaces with one
        /// element per id. If that placeholder text changed, the Replace call would find nothing
        /// and the request would carry no ids.
        /// </summary>
        private const string DeleteTriggersRequestTemplate = "<?xml version='1.0'?>\r\n                <soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/'\r\n                xmlns:prin='http://xmlns.tellevex.com/institutional/common/headers/2010/12/PrincipalIdentity' \r\n                xmlns:ser='http://xmlns.tellevex.com/common/headers/2005/12/ServiceCallContext' \r\n                xmlns:prod='http://xmlns.tellevex.com/institutional/common/headers/2010/12/ProductIdentity' \r\n                xmlns:ser1='http://xmlns.tellevex.com/common/headers/2005/12/ServiceProcessingDirectives'>\r\n                <soapenv:Header>\r\n                    <prin:PrincipalIdentity>\r\n                        <prin:requestorId>${rt.az.lid}</prin:requestorId>\r\n                        <prin:authMethod>Basic</prin:authMethod>\r\n                        <prin:principalDomain>Retail</prin:principalDomain>\r\n                        <prin:requestorType>Standard</prin:requestorType>\r\n                        <prin:principalRole>Owner</prin:principalRole>\r\n                    </prin:PrincipalIdentity>\r\n                    <ser:ServiceCallContext/>\r\n                    <prod:ProductIdentity>\r\n                        <prod:appId>YOUR_APP_ID</prod:appId>\r\n                        <prod:productId>ACTIVETRADER</prod:productId>\r\n                    </prod:ProductIdentity>\r\n                    <ser1:ServiceProcessingDirectives/>\r\n                </soapenv:Header>\r\n                <soapenv:Body>\r\n                    <deleteTriggers xmlns='http://xmlns.tellevex.com/institutional/eca/2011/11/message/FWATriggers'>\r\n                        <triggerIds>\r\n\t\t                    <triggerId></triggerId>\r\n\t                    </triggerIds>\r\n                    </deleteTriggers>\r\n                </soapenv:Body>\r\n            </soapenv:Envelope>";
        /// <summary>
        /// Compared with the Code returned in a set-alert confirmation to decide whether the new
        /// subscription is also added to the price-trigger collection.
        /// </summary>
        private const string AlertCodePriceTrigger = "PRICETRIGGER";
        /// <summary>
        /// Formatted with the as-of date as {0}. The doubled braces come out as single braces, so
        /// the sent text contains ${rt.az.lid} and ${rt.az.acm} literally. An empty as-of string
        /// yields an empty AS_OF_DATE element.
        /// </summary>
        private const string RequestEdbAlertXmlTemplate = "<?xml version='1.0'?><ATP_GET_EMERGENCY_ALERTS_REQUEST>\r\n                                                                        <CUSTOMER_ID>${{rt.az.lid}}</CUSTOMER_ID>\r\n                                                                        <AS_OF_DATE>{0}</AS_OF_DATE>\r\n                                                                        <ACM_TEXT>${{rt.az.acm}}</ACM_TEXT>\r\n                                                                        </ATP_GET_EMERGENCY_ALERTS_REQUEST>";
        /// <summary>
        /// Destination cache filled by ProcessGetAlertDestinationsAsync. The same list instance is
        /// handed to callers and read when building set-alert bodies, where only entries with
        /// IsSelected are included.
        /// </summary>
        private readonly List<AlertDestination> _alertDestinations;
        private readonly SetAlertHelper _setAlertHelper;
        /// <summary>
        /// Gate that lets a single historical reply start a paging round.
        /// ProcessHistoricalAlertsAsync sets it, and OnHistoricalAlertsComplete clears it once the
        /// outstanding count drops below one.
        /// </summary>
        private bool _historicRequestInProgress = false;
        /// <summary>
        /// True from sending the destinations request until its success or failure handler runs;
        /// while set, a second fetch is not sent.
        /// </summary>
        private volatile bool _destinationsRequestInFlight = false;
        /// <summary>
        /// The price-trigger flags are read under _priceTriggersLock in Execute but written by
        /// handlers running under the service lock; volatile makes each write visible to other
        /// threads.
        /// </summary>
        private volatile bool _priceTriggersRequestInFlight = false;
        /// <summary>
        /// Becomes true once the first getTriggers reply has been handled, whether or not parsing
        /// succeeded. From then on Execute answers from the collection, and set-alert confirmations
        /// start adding price triggers to it.
        /// </summary>
        private volatile bool _priceTriggersRetrieved = false;

        /// <summary>
        /// Alerts with the newest first, because CacheAlert inserts at index 0.
        /// OnAccountRequestComplete hands this same collection to the streaming adapter and the
        /// mock adapter, and callers see it through the read-only wrapper, which reflects every
        /// change.
        /// </summary>
        private readonly ObservableCollection<Alert> _alertCollection;
        private readonly ReadOnlyObservableCollection<Alert> _readOnlyAlertCollection;
        private readonly ObservableCollection<PriceTrigger> _priceTriggerCollection;
        private readonly ReadOnlyObservableCollection<PriceTrigger> _readOnlyPriceTriggerCollection;
        /// <summary>
        /// Price-trigger requests that arrived while a fetch was in flight. They are completed by
        /// the handlers of that fetch instead of triggering another request.
        /// </summary>
        private readonly List<Request<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>>> _pendingPriceTriggerRequests
            = new List<Request<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>>>();
        private readonly object _priceTriggersLock = new object();
        /// <summary>
        /// Holds the most recent follow-up request created by the paging work item; each loop
        /// iteration overwrites it.
        /// </summary>
        private Request<HistoricalAlertRequest, ResponseWrapper<bool>> _historicalRequest = null;
        /// <summary>
        /// Count of historical requests still expected. It is raised when a paging round is
        /// scheduled and lowered by OnHistoricalAlertsComplete.
        /// </summary>
        private int _totalRequestCount = 0;
        /// <summary>
        /// Accounts passed to AlertParser when parsing historical alerts. It stays null until
        /// OnAccountRequestComplete receives a fresh or cached success status.
        /// </summary>
        private ReadOnlyObservableCollection<Account> _accounts;
        /// <summary>
        /// Created stopped; only Initialize starts it and FinalizeService stops it again. Its
        /// callback runs on a thread-pool thread.
        /// </summary>
        private readonly Timer _edbAlertsPollingTimer;
        /// <summary>
        /// Static, so every instance of the class shares one as-of point. It changes only when an
        /// EDB reply carries a date, and RequestEDBAlerts uses it for the next poll; while it is
        /// null the request goes out with an empty date.
        /// </summary>
        private static DateTime? _edbAsOfDateTime;

        /// <summary>
        /// Wraps a response handler so that it runs while holding the service lock.
        /// </summary>
        private AsyncResponseCallback<P, R> GetShuntedAction<P, R>(Action<HttpServiceContext<P, R>> action)
        {
            // The returned callback takes lock(this), the same monitor the set-alert, destinations
            // and delete-trigger overloads hold while sending. A wrapped handler therefore never
            // runs at the same time as those overloads or another wrapped handler. The
            // price-trigger Execute uses the separate _priceTriggersLock.
            return context =>
            {
                lock (this)
                {
                    action(context);
                }
            };
        }

        /// <summary>
        /// MEF Lazy import: the instance is resolved on the first .Value access, not at
        /// construction.
        /// </summary>
        [Import]
        public Lazy<ITibcoStreamer> StreamingAdapter { get; set; }

        [Import]
        public Lazy<IMockAlertAdapter> MockAdapter { get; set; }

        [Import]
        public Lazy<IAccountService> AccountService { get; set; }

        [Import]
        public SessionModel SessionModelData { get; set; }

        [Import]
        public Lazy<IConfigLog> ConfigLog { get; set; }

        [Import]
        public Lazy<IGlobalPreferences> GlobalPreferences { get; set; }

        /// <summary>
        /// Last known state of each streaming source, seeded by SubscribeConnectionStateChange. The
        /// connection-state handler compares each new state with the stored one to decide whether
        /// to raise a system alert.
        /// </summary>
        private readonly Dictionary<MessageSubject.ConnectionSource, ConnectionState> _connectionInfo = new Dictionary<MessageSubject.ConnectionSource, ConnectionState>();
        /// <summary>
        /// True until the first EDB reply is processed; alerts in that first reply are cached but
        /// not broadcast.
        /// </summary>
        private bool _isEdbAlertHistoricalRequest = true;

        /// <summary>
        /// Namespace of the trigger elements read by ParseTriggersResponseXml. It matches the
        /// getTriggers and deleteTriggers namespace used in the two request templates.
        /// </summary>
        readonly XNamespace _fwaTriggesNamespace = "http://xmlns.tellevex.com/institutional/eca/2011/11/message/FWATriggers";

        [ImportingConstructor]
        public AlertService(
            [Import]IConfiguration configuration,
            [Import]ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
            _config = configuration;
            _alertDestinations = new List<AlertDestination>();
            _setAlertHelper = new SetAlertHelper();
            _alertCollection = new ObservableCollection<Alert>();
            // Both wrappers are created once over the live collections, so every caller receives
            // the same read-only view.
            _readOnlyAlertCollection = new ReadOnlyObservableCollection<Alert>(_alertCollection);
            _priceTriggerCollection = new ObservableCollection<PriceTrigger>();
            _readOnlyPriceTriggerCollection = new ReadOnlyObservableCollection<PriceTrigger>(_priceTriggerCollection);
            // Because both due time and period are Timeout.Infinite, the timer does not fire until
            // Change is called.
            _edbAlertsPollingTimer = new Timer((state) => EDBAlertPollingTimerCallback(state), null, Timeout.Infinite, Timeout.Infinite);

            // Registered at construction, before Initialize. Each price alert message is handled
            // under _priceTriggersLock, the lock the price-trigger Execute holds while deciding
            // whether to fetch or park.
            MessagingService<PriceAlertSubject>.Instance.Subscribe(alert =>
            {
                lock (_priceTriggersLock)
                {
                    ProcessPriceAlert(alert);
                }
            });
        }

        #region Execute Functions

        /// <summary>
        /// Sets the specified alert
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<SetAlertRequest, ResponseWrapper<AlertSubscriptionConfirmation>> request)
        {
            // Held while the body is built and Update is called, so a wrapped destinations handler
            // cannot append to _alertDestinations while the loop below reads it.
            lock (this)
            {
                // replyTo stays empty, so the SOAP header is sent with no content.
                var replyTo = string.Empty;
                var httpMessageMap = new Dictionary<string, object>();

                //Build the XML:
                StringBuilder sb = new StringBuilder();

                // Body layout: one Subscription with code ATBTALERTS and three named parameters,
                // an empty per-subscription Destinations element, then a request-level
                // Destinations list built from the cached destinations.
                sb.Append("<CreateCustomerSubscription xmlns=\"http://xmlns.tellevex.com/brokerage/fens/service/FASUB/2006-06\">");
                sb.Append("<Subscriptions>");
                sb.Append("<Subscription>");
                sb.Append("<Code>ATBTALERTS</Code>");
                sb.Append("<Parameters>");

                // Symbol is upper-cased using the current culture. The type parameter is the code
                // GetAlertTypeString finds for the enum value, and the value is appended using
                // StringBuilder's default formatting for its type.
                sb.Append("<Parameter name=\"symbol\">").Append(request.RequestParams.Symbol.ToUpper()).Append("</Parameter>");
                sb.Append("<Parameter name=\"type\">").Append(GetAlertTypeString(request.RequestParams.AlertType)).Append("</Parameter>");
                sb.Append("<Parameter name=\"value\">").Append(request.RequestParams.AlertValue).Append("</Parameter>");

                sb.Append("</Parameters>");
                sb.Append("<Active>1</Active>");
                sb.Append("<Destinations>");
                sb.Append("</Destinations>");
                sb.Append("</Subscription>");

                sb.Append("</Subscriptions><Destinations>");

                string end = "</Destinations></CreateCustomerSubscription>";

                // Only destinations already cached by the get-destinations request can be added.
                // If that request has not completed, or no destination is selected, the
                // Destinations element is sent empty.
                if (_alertDestinations != null)
                {
                    //Alert Destination loop
                    foreach (var destination in _alertDestinations)
                    {
                        if (destination.IsSelected)
                        {
                            sb.Append("<Destination><Address>").Append(destination.Address);
                            sb.Append("</Address><Name>").Append(destination.Name);
                            sb.Append("</Name><Type>").Append(destination.DestinationType);
                            sb.Append("</Type><Format>").Append(destination.Format).Append("</Format></Destination>");
                        }
                    }
                }

                sb.Append(end);

                // Order: envelope open, header open, reply-to (empty here), header close, body
                // open, body, body close, envelope close.
                string postString = String.Format("{0}{1}{2}{3}{4}{5}{6}{7}",
                            SoapEnvOpen, SoapHeaderOpen, replyTo, SoapHeaderClose,
                            SoapBodyOpen, sb.ToString(), SoapBodyClose, SoapEnvClose);

                // The full SOAP text reaches Update in the message map under this key; each of the
                // other overloads uses its own key.
                httpMessageMap.Add("AlertSOAPBody", postString);

                Update(_endpoints["SetAlertEndpoint"],
                    request,
                    httpMessageMap,
                    GetShuntedAction<SetAlertRequest, ResponseWrapper<AlertSubscriptionConfirmation>>(ProcessSetAlertConfirmationAsync),
                    GetShuntedAction<SetAlertRequest, ResponseWrapper<AlertSubscriptionConfirmation>>(HandleSetAlertConfirmationExceptionAsync));
            }
        }

        /// <summary>
        /// Gets the alert destinations
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<object, ResponseWrapper<List<AlertDestination>>> request)
        {
            lock (this)
            {
                // Fetches only when nothing is cached and no fetch is outstanding. Every other
                // call completes immediately with SuccessDataCached and the list as it stands,
                // including a call that arrives while the first fetch is still in flight, when the
                // list may still be empty.
                if (_alertDestinations.Count == 0 && !_destinationsRequestInFlight)
                {
                    _destinationsRequestInFlight = true;
                    var replyTo = string.Empty;

                    var getDestinationsBody = "<GetDestinations xmlns=\"http://xmlns.tellevex.com/brokerage/fens/service/FASUB/2006-06\"><Subscriptions><Subscription><Code>ATBTALERTS</Code></Subscription></Subscriptions></GetDestinations>";
                    var httpMessageMap = new Dictionary<string, object>();

                    var postString = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}",
                        SoapEnvOpen, SoapHeaderOpen, replyTo, SoapHeaderClose,
                        SoapBodyOpen, getDestinationsBody, SoapBodyClose, SoapEnvClose);

                    httpMessageMap.Add("GetAlertSOAPBody", postString);

                    Update(_endpoints["GetAlertDestinationsEndpoint"],
                        request,
                        httpMessageMap,
                        GetShuntedAction<object, ResponseWrapper<List<AlertDestination>>>(ProcessGetAlertDestinationsAsync),
                        GetShuntedAction<object, ResponseWrapper<List<AlertDestination>>>(HandleGetAlertDestinationsExceptionAsync));
                }
                else
                {
                    // Returns the live list, not a copy, so the caller sees entries added later
                    // and shares the instance read when building set-alert bodies.
                    request.InvokeComplete(new ResponseWrapper<List<AlertDestination>>()
                    {
                        Status = ResponseStatusCode.SuccessDataCached,
                        Response = _alertDestinations
                    });
                }
            }
        }

        /// <summary>
        /// Requests a range of historical alerts
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<HistoricalAlertRequest, ResponseWrapper<bool>> request)
        {
            // Unlike the set-alert and destinations bodies, this GetAlerts element goes into the
            // map without a SOAP envelope, and this overload takes no lock; its wrapped handlers
            // still run under the service lock. From and to are sent as given, for example 101 and
            // 301.
            var httpMessageMap = new Dictionary<string, object>();
            StringBuilder sb = new StringBuilder();
            sb.Append("<GetAlerts xmlns='");
            sb.Append("http://xmlns.tellevex.com/");
            sb.Append("brokerage/fens/service/");
            sb.Append("ALERTS/2009-09'>");
            sb.Append("<MsgIndexFrom>");
            sb.Append(request.RequestParams.MessageFrom.ToString());
            sb.Append("</MsgIndexFrom><MsgIndexTo>");
            sb.Append(request.RequestParams.MessageTo.ToString());
            sb.Append("</MsgIndexTo></GetAlerts>");

            httpMessageMap.Add("GetHistAlertsSoapBody", sb.ToString());

            Update(_endpoints["HistoricalAlertEndpoint"],
                request,
                httpMessageMap,
                GetShuntedAction<HistoricalAlertRequest, ResponseWrapper<bool>>(ProcessHistoricalAlertsAsync),
                GetShuntedAction<HistoricalAlertRequest, ResponseWrapper<bool>>(HandleHistoricalAlertsExceptionAsync));
        }

        /// <summary>
        /// Completes synchronously with the read-only wrapper; later changes made by CacheAlert and
        /// the streaming adapter show through it.
        /// </summary>
        public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<Alert>>> request)
        {
            request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<Alert>>
            {
                Status = ResponseStatusCode.SuccessDataReady,
                Response = _readOnlyAlertCollection
            });
        }

        /// <summary>
        /// Gets EDB alerts according to the dateAsOf parameter
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<string, ResponseWrapper<bool>> request)
        {
            // The request parameter is the as-of text produced by RequestEDBAlerts; an empty
            // string leaves AS_OF_DATE empty.
            var httpMessageMap = new Dictionary<string, object>
            {
                {"REQUEST_XML", string.Format(RequestEdbAlertXmlTemplate, request.RequestParams)}
            };

            Update(_endpoints["GetEdbPassthroEndpoint"],
                request,
                httpMessageMap,
                GetShuntedAction<string, ResponseWrapper<bool>>(ProcessGetEDBAlertsAsync),
                GetShuntedAction<string, ResponseWrapper<bool>>(HandleGetEDBAlertsExceptionAsync));
        }

        public void Execute(Request<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>> request)
        {
            // Three cases under one lock: a fetch in flight parks the caller, no handled reply yet
            // starts a fetch, and otherwise the cached collection is returned.
            lock (_priceTriggersLock)
            {
                if (_priceTriggersRequestInFlight)
                {
                    // A parked caller is completed by GetTriggersResponseAsync or
                    // HandleGetPriceTriggersExceptionAsync when the outstanding fetch ends.
                    _pendingPriceTriggerRequests.Add(request);
                    return;
                }

                // Stays false after a transport failure, because the exception handler never sets
                // it, so the next call sends the fetch again.
                if (!_priceTriggersRetrieved)
                {
                    _priceTriggersRequestInFlight = true;

                    var httpMessageMap = new Dictionary<string, object>
                    {
                        {"REQUEST_XML", GetTriggersRequestTemplate}
                    };

                    Update(_endpoints[TriggersEndpoint],
                        request,
                        httpMessageMap,
                        GetShuntedAction<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>>(GetTriggersResponseAsync),
                        GetShuntedAction<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>>(HandleGetPriceTriggersExceptionAsync));
                }
                else
                {
                    // The same read-only wrapper returned after a fetch. Price alerts, set-alert
                    // confirmations and deletes keep changing the collection underneath it.
                    request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>
                    {
                        Status = ResponseStatusCode.SuccessDataCached,
                        Response = _readOnlyPriceTriggerCollection
                    });
                }
            }
        }

        /// <summary>
        /// Deletes the specified PriceTriggers
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<List<string>, ResponseWrapper<bool>> request)
        {
            lock (this)
            {
                var sb = new StringBuilder();
                // Each id becomes its own element followed by a newline; ids 7 and 9, for example,
                // replace the placeholder with two triggerId elements holding 7 and 9. An empty
                // list replaces it with nothing, leaving an empty triggerIds element.
                foreach (string triggerId in request.RequestParams)
                {
                    sb.AppendLine(string.Format("<triggerId>{0}</triggerId>", triggerId));
                }
                string deleteTriggerRequestXml = DeleteTriggersRequestTemplate.Replace("<triggerId></triggerId>", sb.ToString());

                var httpMessageMap = new Dictionary<string, object>
                {
                    {"REQUEST_XML", deleteTriggerRequestXml}
                };

                Update(_endpoints[TriggersEndpoint],
                    request,
                    httpMessageMap,
                    GetShuntedAction<List<string>, ResponseWrapper<bool>>(DeletePriceTriggersResponseAsync),
                    GetShuntedAction<List<string>, ResponseWrapper<bool>>(HandleDeletePriceTriggersExceptionAsync));
            }
        }
        #endregion

        #region IInitializeDataService Members

        /// <summary>
        /// Stops streaming and polling for alerts.
        /// </summary>
        public void FinalizeService()
        {
            try
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), "Disposing alerts service");
                // Reading .Value resolves the import if nothing has resolved it yet, then the
                // adapter is finalized.
                if (StreamingAdapter.Value != null)
                {
                    StreamingAdapter.Value.FinalizeService();
                }

                if (_connectionInfo != null)
                {
                    // With the map empty, the connection-state handler skips its switch because it
                    // requires Count > 0, so no availability alerts are raised after finalizing.
                    _connectionInfo.Clear();
                }

                // Stops EDB polling; Initialize restarts it with a due time of zero.
                _edbAlertsPollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Subscribes to state changes, requests the accounts and starts polling for EDB alerts.
        /// </summary>
        /// <param name="properties"></param>
        public bool Initialize(ConfigurationDictionary properties)
        {
            try
            {
                // SubscribeConnectionStateChange uses Dictionary.Add, so a second Initialize on
                // the same instance throws on the seeded keys unless FinalizeService has cleared
                // them. The catch below logs that exception, the remaining steps are skipped, and
                // true is still returned.
                SubscribeConnectionStateChange();
                SubcribeUpgradeAlert();
                Subscribe();

                // The account callback hands the accounts to the streaming adapter, so streaming
                // alerts are set up only after the account service answers.
                var accountRequest = new Request<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>>(null, OnAccountRequestComplete);
                accountRequest.Invoke(AccountService.Value);

                // A due time of 0 runs the first EDB poll at once on a thread-pool thread, then
                // again every EdbPollingInterval milliseconds.
                _edbAlertsPollingTimer.Change(0, EdbPollingInterval);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
            }

            // Returns true in every case; failures show only in the log.
            return true;
        }

        #region Request/Response Handlers

        private void HandleDeletePriceTriggersExceptionAsync(HttpServiceContext<List<string>, ResponseWrapper<bool>> asyncContext)
        {
            // On transport failure the local collection is left untouched, so the triggers stay
            // listed.
            _logger.Error(MethodBase.GetCurrentMethod(), "Error deleting Price Triggers.");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
            {
                Status = ResponseStatusCode.SystemError,
                Response = false
            });
        }

        /// <summary>
        /// Handles the response that should be the result of a delete
        /// Subscription request.
        /// </summary>
        /// <param name="asyncContext"></param>
        private void DeletePriceTriggersResponseAsync(HttpServiceContext<List<string>, ResponseWrapper<bool>> asyncContext)
        {
            var response = new ResponseWrapper<bool>(_logger);

            try
            {
                // The reply content is not inspected: any delivered response counts as success.
                // The caller is completed first, then the ids are removed from the local
                // collection.
                HandleDeletePriceTriggersResponse(response);
                asyncContext.Request.InvokeComplete(response);
                RemovePriceTriggersFromCollection(asyncContext.Request.RequestParams);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error deleting Price Triggers", e);

                response.Status = ResponseStatusCode.SystemError;
                response.Response = false;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        private void HandleGetPriceTriggersExceptionAsync(HttpServiceContext<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving Price Triggers.");
            // One error response object is shared by the original caller and every parked caller.
            var errorResponse = new ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>
            {
                Status = ResponseStatusCode.SystemError,
                Response = null
            };
            asyncContext.Request.InvokeComplete(errorResponse);

            List<Request<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>>> parked;
            // The parked list is copied and cleared under _priceTriggersLock and completed outside
            // it, so those callbacks run without the lock held. A request arriving now starts a
            // fresh fetch, because _priceTriggersRetrieved is still false.
            lock (_priceTriggersLock)
            {
                _priceTriggersRequestInFlight = false;
                parked = _pendingPriceTriggerRequests.ToList();
                _pendingPriceTriggerRequests.Clear();
            }
            foreach (var request in parked)
            {
                request.InvokeComplete(errorResponse);
            }
        }

        private void GetTriggersResponseAsync(HttpServiceContext<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>> asyncContext)
        {
            var response = new ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>(_logger);

            try
            {
                // Parsing appends to the service's own collection and returns its read-only
                // wrapper, so every caller receives the same shared view.
                ReadOnlyObservableCollection<PriceTrigger> collection = ParseTriggersResponseXml(asyncContext.Context.XmlData);

                response.Status = ResponseStatusCode.SuccessDataReady;
                response.Response = collection;
                asyncContext.Request.InvokeComplete(response);

                // Parked callers are completed with the same response as the original caller.
                foreach (var request in _pendingPriceTriggerRequests)
                {
                    request.InvokeComplete(response);
                }
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving Price Triggers.", e);
                response.Status = ResponseStatusCode.SystemError;
                response.Response = null;
                asyncContext.Request.InvokeComplete(response);
                foreach (var request in _pendingPriceTriggerRequests)
                {
                    request.InvokeComplete(response);
                }
            }
            finally
            {
                // Runs after both a parsed reply and an unparsable one; from then on Execute
                // serves the collection from cache. A transport failure handled by
                // HandleGetPriceTriggersExceptionAsync leaves _priceTriggersRetrieved false
                // instead.
                _priceTriggersRequestInFlight = false;
                _priceTriggersRetrieved = true;
            }
        }

        /// <summary>
        /// Handles the response from a Set Alert Request
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessSetAlertConfirmationAsync(HttpServiceContext<SetAlertRequest, ResponseWrapper<AlertSubscriptionConfirmation>> asyncContext)
        {
            var alertSubConf = new AlertSubscriptionConfirmation();
            var response = new ResponseWrapper<AlertSubscriptionConfirmation>(_logger);

            try
            {
                var xDoc = asyncContext.Context.XmlData;

                // Single throws unless exactly one CreateCustomerSubscriptionResponse element
                // exists in the FASUB namespace; that exception ends in the catch and the caller
                // gets SystemError.
                var responseElement = xDoc.Descendants(XName.Get(ResponseTag, _namespace.ToString())).Single();

                // A missing ResultCode element makes Element return null and the ToString call
                // throw, which also ends in the catch.
                if (responseElement != null && !string.IsNullOrEmpty(responseElement.Element(_namespace + ResultCodeTag).ToString()))
                {
                    alertSubConf.ResultCode = responseElement.Element(_namespace + ResultCodeTag).Value;
                    alertSubConf.Code = responseElement.Element(_namespace + SubscriptionsTag).Element(_namespace + SubscriptionTag).Element(_namespace + CodeTag).Value;
                    // Id is the text of the first Parameter under the first Subscription, taken by
                    // position. The named fields below use Single on the name attribute, so
                    // symbol, type, value, createdAt and updatedAt must each occur exactly once,
                    // or the caller gets SystemError.
                    alertSubConf.Id = responseElement.Element(_namespace + SubscriptionsTag).Element(_namespace + SubscriptionTag).Element(_namespace + ParametersTag).Element(_namespace + ParameterTag).Value;
                    alertSubConf.Symbol = responseElement.Descendants(_namespace + ParameterTag).Single<XElement>(x => x.Attribute("name").Value == "symbol").Value;
                    alertSubConf.Type = responseElement.Descendants(_namespace + ParameterTag).Single<XElement>(x => x.Attribute("name").Value == "type").Value;
                    alertSubConf.Value = responseElement.Descendants(_namespace + ParameterTag).Single<XElement>(x => x.Attribute("name").Value == "value").Value;
                    alertSubConf.CreatedAt = responseElement.Descendants(_namespace + ParameterTag).Single<XElement>(x => x.Attribute("name").Value == "createdAt").Value;
                    alertSubConf.UpdatedAt = responseElement.Descendants(_namespace + ParameterTag).Single<XElement>(x => x.Attribute("name").Value == "updatedAt").Value;
                    response.Status = ResponseStatusCode.SuccessDataReady;
                    response.Response = alertSubConf;
                    // A trigger is added only after triggers have been loaded; before that nothing
                    // is added here, and the getTriggers fetch fills the collection instead. The
                    // add is deferred through UISync.Post.
                    if (AlertCodePriceTrigger.Equals(alertSubConf.Code) && _priceTriggersRetrieved)
                    {
                        UISync.Post(() =>
                        {
                            _priceTriggerCollection.Add(new PriceTrigger(alertSubConf));
                        });
                    }
                }
                else
                {
                    response.Status = ResponseStatusCode.SystemError;
                    response.Response = null;
                }

                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing Set Alert Confirmation response", e);
                response.Status = ResponseStatusCode.SystemError;
                response.Response = null;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Handles set alert exceptions
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void HandleSetAlertConfirmationExceptionAsync(HttpServiceContext<SetAlertRequest, ResponseWrapper<AlertSubscriptionConfirmation>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving Set Alert confirmation");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<AlertSubscriptionConfirmation>
            {
                Status = ResponseStatusCode.SystemError,
                Response = null
            });
        }

        /// <summary>
        /// Processes the response results from the asynchronous database call
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessGetAlertDestinationsAsync(HttpServiceContext<object, ResponseWrapper<List<AlertDestination>>> asyncContext)
        {
            try
            {
                var xDoc = asyncContext.Context.XmlData;

                var destinationTag = _namespace + DestinationTag;
                var nameTag = _namespace + NameTag;
                var addressTag = _namespace + AddressTag;
                var typeTag = _namespace + TypeTag;
                var formatTag = _namespace + FormatTag;

                // Every Destination element in the FASUB namespace becomes one entry, and a
                // missing child element leaves its property at the default. Entries are appended
                // to the cache, which was empty when the request was sent.
                var destinationTags = xDoc.Descendants(destinationTag);

                foreach (var destination in destinationTags)
                {
                    var alertDestination = new AlertDestination();

                    if (destination.Element(nameTag) != null)
                    {
                        alertDestination.Name = destination.Element(nameTag).Value;
                    }
                    if (destination.Element(addressTag) != null)
                    {
                        alertDestination.Address = destination.Element(addressTag).Value;
                    }
                    if (destination.Element(typeTag) != null)
                    {
                        alertDestination.DestinationType = destination.Element(typeTag).Value;
                    }
                    if (destination.Element(formatTag) != null)
                    {
                        alertDestination.Format = destination.Element(formatTag).Value;
                    }

                    _alertDestinations.Add(alertDestination);
                }

                // If the reply has no Destination elements the cache stays empty, so the next
                // Execute call sends the request again.
                asyncContext.Request.InvokeComplete(new ResponseWrapper<List<AlertDestination>>
                {
                    Status = ResponseStatusCode.SuccessDataReady,
                    Response = _alertDestinations
                });
            }
            catch (Exception e)
            {
                // Entries parsed before the failure stay in the cache and are returned with
                // SystemError. The cache is then non-empty, so later calls get them as cached data
                // without a refetch.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing Get Alert destination response", e);

                //if we have some data then return it regardless
                asyncContext.Request.InvokeComplete(new ResponseWrapper<List<AlertDestination>>
                {
                    Status = ResponseStatusCode.SystemError,
                    Response = _alertDestinations
                });
            }
            finally
            {
                // Cleared on every path, so a later call that finds the cache empty can fetch
                // again.
                _destinationsRequestInFlight = false;
            }
        }

        protected void HandleGetAlertDestinationsExceptionAsync(HttpServiceContext<object, ResponseWrapper<List<AlertDestination>>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving Alert Destinations");
            // Clearing the flag lets the next call retry; the cache is returned as it stands,
            // usually empty.
            _destinationsRequestInFlight = false;

            asyncContext.Request.InvokeComplete(new ResponseWrapper<List<AlertDestination>>
            {
                Status = ResponseStatusCode.SystemError,
                Response = _alertDestinations
            });
        }

        /// <summary>
        /// Processes the response results from the asynchronous database call
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessHistoricalAlertsAsync(HttpServiceContext<HistoricalAlertRequest, ResponseWrapper<bool>> asyncContext)
        {
            try
            {
                var alertResults = new List<Alert>();
                var config = ConfigLog.Value;
                // When the Alerts trace mask is enabled, the whole reply XML is traced before
                // parsing.
                if (config.IsMaskEnabled(TraceMasks.Alerts))
                {
                    CustomLog log = new CustomLog(TraceMasks.Alerts);
                    log.MethodInfo = (MethodBase.GetCurrentMethod());
                    log.Message = asyncContext.Context.XmlData.ToString();
                    Logger.Trace(log);
                }
                // The returned count is used as the index of the last message: count minus the
                // number of alerts just parsed is what remains to be fetched.
                var count = AlertParser.ParseAlertCollection(asyncContext.Context.XmlData, alertResults, SessionModelData, _accounts, _logger);
                // ProcessHistoricalAlerts caches the alerts and returns true for any non-null
                // list, so paging is considered for every parsed reply; the in-progress flag below
                // limits this to one round.
                if (ProcessHistoricalAlerts(alertResults))
                {
                    if (!_historicRequestInProgress)
                    {
                        _historicRequestInProgress = true;
                        var remaining = count - alertResults.Count;
                        _totalRequestCount++;

                        if (remaining > 0)
                        {
                            var previousPayloadLastIndex = alertResults.Count + 1;
                            var requestQueue = new Queue<HistoricalAlertRequest>();
                            while (remaining > 0)
                            {
                                //set the "to" value which the minimum of (actual messages left or the message max)
                                var to = (remaining > MaxHistoricAlertPayload) ? previousPayloadLastIndex + MaxHistoricAlertPayload : count;
                                requestQueue.Enqueue(new HistoricalAlertRequest
                                {
                                    MessageFrom = previousPayloadLastIndex,
                                    MessageTo = to
                                });

                                // Subtracts the inclusive size of the range just queued. The last
                                // range ends at count, which brings remaining to exactly zero and
                                // ends the loop.
                                remaining -= (to - previousPayloadLastIndex + 1);
                                previousPayloadLastIndex = to + 1;
                            }

                            _logger.Debug(String.Format("Pending requests = {0}", _totalRequestCount.ToString()));
                            // The counter has now been raised by one for this reply plus the
                            // number of queued requests, for example 1 + 3 in the case above.
                            _totalRequestCount += requestQueue.Count;

                            // The follow-ups are sent from a thread-pool work item, so this
                            // handler returns while they go out one after another. Each reply
                            // comes back through this same handler, where the set in-progress flag
                            // prevents another paging round.
                            ThreadPool.QueueUserWorkItem(state =>
                            {
                                while (requestQueue.Count > 0)
                                {
                                    var historicalRequestParams = requestQueue.Dequeue();
                                    _historicalRequest = new Request<HistoricalAlertRequest, ResponseWrapper<bool>>(historicalRequestParams, OnHistoricalAlertsComplete);
                                    _historicalRequest.Invoke(this);
                                }
                            });
                        }
                    }
                }

                // The caller is told success once the payload is cached and any paging is
                // scheduled; follow-up requests report separately through
                // OnHistoricalAlertsComplete.
                asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
                {
                    Status = ResponseStatusCode.SuccessDataReady,
                    Response = true
                });
            }
            catch (NullReferenceException ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
                {
                    Status = ResponseStatusCode.SystemError,
                    Response = false
                });
            }
            catch (InvalidCastException ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
                {
                    Status = ResponseStatusCode.SystemError,
                    Response = false
                });
            }
            catch (ArgumentNullException ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
                {
                    Status = ResponseStatusCode.SystemError,
                    Response = false
                });
            }
            catch (ArgumentOutOfRangeException ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
                {
                    Status = ResponseStatusCode.SystemError,
                    Response = false
                });
            }
            catch (FormatException ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
                {
                    Status = ResponseStatusCode.SystemError,
                    Response = false
                });
            }
            catch (OverflowException ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
                {
                    Status = ResponseStatusCode.SystemError,
                    Response = false
                });
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
                {
                    Status = ResponseStatusCode.SystemError,
                    Response = false
                });
            }
        }

        protected void HandleHistoricalAlertsExceptionAsync(HttpServiceContext<HistoricalAlertRequest, ResponseWrapper<bool>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving historical alerts");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
            {
                Status = ResponseStatusCode.SystemError,
                Response = false
            });
        }

        /// <summary>
        /// Process the response from the EDB alert request.
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessGetEDBAlertsAsync(HttpServiceContext<string, ResponseWrapper<bool>> asyncContext)
        {
            try
            {
                var xDoc = asyncContext.Context.XmlData;
                DateTime? dateAsOf;
                List<Alert> edbAlerts = new List<Alert>();
                // A failed parse is only logged; processing continues with whatever alerts and
                // date the parser did produce.
                if (!AlertParser.ParseEDBAlert(xDoc, edbAlerts, out dateAsOf))
                    _logger.Error(MethodBase.GetCurrentMethod(), "ParseEDBAlert failed");

                // The previous as-of time is kept when the reply carries no date, so the next poll
                // asks from the same point.
                if (dateAsOf.HasValue)
                    _edbAsOfDateTime = dateAsOf;

                if (edbAlerts != null)
                {
                    _logger.Info(MethodBase.GetCurrentMethod(), string.Format("Received {0} EDB alert(s).", edbAlerts.Count));

                    //Send messages to the UI
                    var educationAlert = new EducationAlertSubject();
                    // The two subject objects are reused for every alert, with State replaced
                    // before each notification.
                    var systemAlert = new SystemAlertSubject();
                    foreach (var alert in edbAlerts)
                    {
                        // Every EDB alert is cached, but only replies after the first broadcast
                        // system or education alerts; alerts of other types are only cached.
                        CacheAlert(alert);

                        if (!_isEdbAlertHistoricalRequest)
                        {
                            if (alert.AlertType == AlertTypes.SYSTEM_ALERT)
                            {
                                systemAlert.State = alert;
                                MessagingService<SystemAlertSubject>.Instance.NotifyObservers(systemAlert);
                            }
                            else if (alert.AlertType == AlertTypes.EDUCATION_ALERT)
                            {
                                educationAlert.State = alert;
                                MessagingService<EducationAlertSubject>.Instance.NotifyObservers(educationAlert);
                            }
                        }
                    }

                    // Cleared after the first processed reply, whatever it contained, so every
                    // later poll broadcasts.
                    _isEdbAlertHistoricalRequest = false;
                    asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
                    {
                        Status = ResponseStatusCode.SuccessDataReady,
                        Response = true
                    });
                }
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing EDB alert response", e);

                asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
                {
                    Status = ResponseStatusCode.SystemError,
                    Response = false
                });
            }
        }

        protected void HandleGetEDBAlertsExceptionAsync(HttpServiceContext<string, ResponseWrapper<bool>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving EDB Alerts");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<bool>
            {
                Status = ResponseStatusCode.SystemError,
                Response = false
            });
        }
        #endregion

        private string GetAlertTypeString(SetAlertHelper.PriceAlertTypes priceAlertType)
        {
            // Finds the entry whose Key equals the requested enum value and returns its Code for
            // the type parameter.
            return _setAlertHelper.PriceAlertTypeList.Where(t => t.Key == priceAlertType).FirstOrDefault().Code;
        }

        /// <summary>
        /// Runs under _priceTriggersLock from the constructor's subscription. When an alert's
        /// MessageId yields a trigger id, the trigger with that id is removed. When no id can be
        /// extracted the result is null, which matches only triggers whose TriggerId is null.
        /// </summary>
        private void ProcessPriceAlert(PriceAlertSubject alertSubject)
        {
            var state = alertSubject.State;
            if (!(state is Alert))
            {
                return;
            }

            var alert = (Alert)state;
            var triggerId = ExtractPriceTriggerId(alert.MessageId);

            var matchingTrigger = _priceTriggerCollection.Where(t => t.TriggerId == triggerId).FirstOrDefault();

            if (matchingTrigger != null)
            {
                // The search runs on the calling thread; the removal is deferred through
                // UISync.Post.
                UISync.Post(() => _priceTriggerCollection.Remove(matchingTrigger));
            }
        }

        /// <summary>
        /// Returns the text between the second dot and the next dash. For PT.X.42-Y the second dot
        /// is at index 4 and the dash at index 7, so Substring(5, 2) gives 42. Null is returned for
        /// null or empty input, a missing PT. prefix, no second dot (IndexOf gives -1, so
        /// startIndex is 0) or no dash.
        /// </summary>
        private static string ExtractPriceTriggerId(string messageId)
        {
            if (string.IsNullOrEmpty(messageId) || !messageId.StartsWith("PT."))
            {
                return null;
            }

            int startIndex = messageId.IndexOf('.', 3) + 1;
            int endIndex = messageId.IndexOf('-', startIndex);
            if (startIndex < 1 || endIndex < 1)
            {
                return null;
            }

            return messageId.Substring(startIndex, endIndex - startIndex);
        }

        /// <summary>
        /// All removals are deferred through UISync.Post as one batch. An id not in the collection
        /// gives null from FirstOrDefault, and Remove(null) returns false, so unknown ids are
        /// ignored.
        /// </summary>
        private void RemovePriceTriggersFromCollection(IEnumerable<string> triggerIds)
        {
            UISync.Post(() =>
            {
                foreach (string triggerId in triggerIds)
                {
                    var foundPriceTrigger = _priceTriggerCollection.FirstOrDefault(p => p.TriggerId.Equals(triggerId));
                    _priceTriggerCollection.Remove(foundPriceTrigger);
                }
            });
        }

        /// <summary>
        /// Handles a successful delete Price Trigger response.
        /// </summary>
        /// <param name="responseWrapper"></param>
        private void HandleDeletePriceTriggersResponse(ResponseWrapper<bool> responseWrapper)
        {
            // Always reports success without looking at the reply content.
            responseWrapper.Status = ResponseStatusCode.SuccessDataReady;
            responseWrapper.Response = true;
        }

        /// <summary>
        /// Maps the service's operatorCd strings to the enum by exact, case-sensitive match. Any
        /// other code gives null, which leaves the trigger without an operator.
        /// </summary>
        private PriceTriggerOperators? CastOperatorCd(string operatorCd)
        {
            switch (operatorCd)
            {
                case "lessThan":
                    return PriceTriggerOperators.LessThan;
                case "greaterThan":
                    return PriceTriggerOperators.GreaterThan;
                case "52weekHighLow":
                    return PriceTriggerOperators.FiftyTwoWeekHighLow;
                case "50dayMovingAverage":
                    return PriceTriggerOperators.FiftyDayMovingAverage;
                case "20dayMovingAverage":
                    return PriceTriggerOperators.TwentyDayMovingAverage;
                case "TwoHundredDayMovingAverage":
                    return PriceTriggerOperators.TwoHundredDayMovingAverage;
                case "lessThanPercent":
                    return PriceTriggerOperators.LessThanPercent;
                case "greaterThanPercent":
                    return PriceTriggerOperators.GreaterThanPercent;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Parses the response from a getTriggers request.
        /// </summary>
        /// <param name="xDoc"></param>
        private ReadOnlyObservableCollection<PriceTrigger> ParseTriggersResponseXml(XDocument xDoc)
        {
            // Reads only trigger elements under getTriggersResponse and triggers in the
            // FWATriggers namespace. The collection is appended to, not cleared.
            var priceTriggers = xDoc.Descendants(_fwaTriggesNamespace + GetTriggersResponseElement).Elements(_fwaTriggesNamespace + TriggersElement).Elements(_fwaTriggesNamespace + TriggerElement);

            foreach (var priceTrigger in priceTriggers)
            {
                var trigger = new PriceTrigger();

                // Each child is optional; a missing element leaves that property at its default.
                var value = priceTrigger.Element(_fwaTriggesNamespace + "value");
                if (value != null)
                {
                    // The invariant culture makes 12.5 parse as 12.5 whatever the user's locale.
                    // Non-numeric text throws, and GetTriggersResponseAsync then reports
                    // SystemError.
                    trigger.Price = Convert.ToDouble(value.Value, System.Globalization.CultureInfo.InvariantCulture);
                }

                var triggerId = priceTrigger.Element(_fwaTriggesNamespace + "triggerId");
                if (triggerId != null)
                {
                    trigger.TriggerId = triggerId.Value;
                }

                var currency = priceTrigger.Element(_fwaTriggesNamespace + "currencyCd");
                if (currency != null)
                {
                    trigger.Currency = currency.Value;
                }

                var status = priceTrigger.Element(_fwaTriggesNamespace + "status");
                if (status != null)
                {
                    trigger.Status = status.Value;
                }

                var symbol = priceTrigger.Element(_fwaTriggesNamespace + "symbolCd");
                if (symbol != null)
                {
                    trigger.Symbol = symbol.Value;
                }

                var priceOperatorCd = priceTrigger.Element(_fwaTriggesNamespace + "operatorCd");
                if (priceOperatorCd != null)
                {
                    trigger.PriceTriggerOperator = CastOperatorCd(priceOperatorCd.Value);
                }

                // Added directly, unlike the collection changes deferred through UISync.Post. This
                // runs on whatever thread delivers the getTriggers reply, under the service lock.
                _priceTriggerCollection.Add(trigger);
            }

            return _readOnlyPriceTriggerCollection;
        }

        /// <summary>
        /// Polls for EDB alerts
        /// </summary>
        private void RequestEDBAlerts()
        {
            // Empty until an EDB reply has supplied an as-of date. After that, ToString is called
            // without a culture, so the month abbreviation follows the current culture.
            string asOfDate = string.Empty;
            if (_edbAsOfDateTime.HasValue)
            {
                asOfDate = _edbAsOfDateTime.Value.ToString(EDBAlertDateFormat);
            }

            _logger.Debug(MethodBase.GetCurrentMethod(), "Requesting EDB alerts.");
            // There is no completion callback; ProcessGetEDBAlertsAsync and
            // HandleGetEDBAlertsExceptionAsync handle the outcome and call InvokeComplete on this
            // request.
            var request = new Request<string, ResponseWrapper<bool>>(asOfDate, null);

            request.Invoke(this);
        }

        /// <summary>
        /// Caches each alert in order and returns true for any non-null list, including an empty
        /// one. Only a null list returns false, which skips paging in ProcessHistoricalAlertsAsync.
        /// </summary>
        private bool ProcessHistoricalAlerts(List<Alert> alerts)
        {
            var MarketClosed = false;
            if (alerts != null)
            {
                _logger.Info(MethodBase.GetCurrentMethod(), string.Format("Received {0} historical alert(s).", alerts.Count));

                foreach (var alert in alerts)
                {
                    CacheAlert(alert);
                }

                MarketClosed = true;
            }
            else
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Received null list of historical alerts.");
            }

            return MarketClosed;
        }

        private void CacheAlert(Alert alert)
        {
            // Skips alerts flagged as display-data-only and alerts the collection's Contains check
            // already finds. The check runs on the calling thread; the insert at index 0 is
            // deferred through UISync.Post.
            if (alert.SystemFlag != Alert.DisplayAlertDataOnly && !_alertCollection.Contains(alert))
            {
                UISync.Post(() =>
                {
                    _alertCollection.Insert(0, alert);
                    // Trade alerts also update partial-execution details across the collection
                    // through AlertParser, after the new alert has been inserted.
                    if (alert.DisplayCategory == AlertDisplayCategories.Trade)
                    {
                        AlertParser.UpdatePartialExecutionInfo(alert, _alertCollection);
                    }
                });
            }
        }

        /// <summary>
        /// Subscribes to connection state changes and raises system alerts on transitions.
        /// </summary>
        private void SubscribeConnectionStateChange()
        {
            // All three sources start as Arbitrating, so a first Dead report raises an unavailable
            // alert while a first Live report raises nothing. Dictionary.Add throws if a key is
            // already present.
            _connectionInfo.Add(MessageSubject.ConnectionSource.Alert, ConnectionState.Arbitrating);
            _connectionInfo.Add(MessageSubject.ConnectionSource.News, ConnectionState.Arbitrating);
            _connectionInfo.Add(MessageSubject.ConnectionSource.Quote, ConnectionState.Arbitrating);

            MessagingService<ConnectionStateSubject>.Instance.Subscribe(subject =>
           {
               var message = string.Empty;

               // Once FinalizeService has cleared the map the handler does nothing. Sources other
               // than the three cases pass through the switch without a message.
               if (_connectionInfo != null && _connectionInfo.Count > 0)
               {
                   switch (subject.Source)
                   {
                       case MessageSubject.ConnectionSource.Quote:
                           // An alert is raised only on a change: Dead to Live gives available,
                           // and any non-Dead state to Dead gives unavailable. Arbitrating then
                           // Live is silent, Live then Dead reports unavailable, and Dead then
                           // Live reports available. The new state is stored every time.
                           if (subject.State == ConnectionState.Live && _connectionInfo[MessageSubject.ConnectionSource.Quote] == ConnectionState.Dead)
                           {
                               message = "Streaming Quotes are available";
                           }
                           else if (subject.State == ConnectionState.Dead && _connectionInfo[MessageSubject.ConnectionSource.Quote] != ConnectionState.Dead)
                           {
                               message = "Streaming Quotes are unavailable";
                           }
                           _connectionInfo[MessageSubject.ConnectionSource.Quote] = subject.State;
                           break;
                       case MessageSubject.ConnectionSource.Alert:
                           if (subject.State == ConnectionState.Live && _connectionInfo[MessageSubject.ConnectionSource.Alert] == ConnectionState.Dead)
                           {
                               message = "Streaming Alerts are available";
                           }
                           else if (subject.State == ConnectionState.Dead && _connectionInfo[MessageSubject.ConnectionSource.Alert] != ConnectionState.Dead)
                           {
                               message = "Streaming Alerts are unavailable";
                           }
                           _connectionInfo[MessageSubject.ConnectionSource.Alert] = subject.State;
                           break;
                       case MessageSubject.ConnectionSource.News:
                           if (subject.State == ConnectionState.Live && _connectionInfo[MessageSubject.ConnectionSource.News] == ConnectionState.Dead)
                           {
                               message = "Streaming News is available";
                           }
                           else if (subject.State == ConnectionState.Dead && _connectionInfo[MessageSubject.ConnectionSource.News] != ConnectionState.Dead)
                           {
                               message = "Streaming News is unavailable";
                           }
                           _connectionInfo[MessageSubject.ConnectionSource.News] = subject.State;
                           break;
                   }
               }

               if (!string.IsNullOrEmpty(message))
               {
                   CreateSystemAlert(message);
               }
           });
        }

        /// <summary>
        /// Creates a type INTERNAL alert with the passed in message.
        /// </summary>
        /// <param name="message"></param>
        private void CreateSystemAlert(string message)
        {
            // PublisherTimeStamp uses the session's DratefenTime when it has a value and midnight
            // today otherwise. A fresh Guid gives each internal alert its own MessageId.
            var alert = new Alert()
            {
                IsHistorical = false,
                MessageType = "INTERNAL",
                DisplayData = message,
                PublisherTimeStamp = SessionModelData.DratefenTime.HasValue ? SessionModelData.DratefenTime.Value : DateTime.Today,
                MessageId = Guid.NewGuid().ToString()
            };

            // Cached first, then broadcast to observers as a SystemAlertSubject.
            CacheAlert(alert);
            SystemAlertSubject subject = new SystemAlertSubject();
            subject.State = alert;
            MessagingService<SystemAlertSubject>.Instance.NotifyObservers(subject);
        }

        /// <summary>
        /// A call back function to retrieve EDB alerts
        /// </summary>
        /// <param name="state"></param>
        private void EDBAlertPollingTimerCallback(object state)
        {
            RequestEDBAlerts();
        }

        #endregion

        #region IMessagingListener
        /// <summary>
        /// Reconnect to anything we need
        /// </summary>
        private void Reconnect()
        {
            if (StreamingAdapter.Value != null)
            {
                StreamingAdapter.Value.Reconnect();
            }
        }

        private void Disconnect()
        {
            if (StreamingAdapter.Value != null)
            {
                StreamingAdapter.Value.Disconnect();
            }
        }

        private void OnAccountRequestComplete(Response<object, ResponseWrapper<ReadOnlyObservableCollection<Account>>> response)
        {
            try
            {
                // Fresh and cached account results both count as success; any other status leaves
                // _accounts null and neither adapter initialized.
                if (response.Result.Status == ResponseStatusCode.SuccessDataReady || response.Result.Status == ResponseStatusCode.SuccessDataCached)
                {
                    _accounts = response.Result.Response;
                    // The streaming adapter receives the same alert collection this service
                    // exposes.
                    StreamingAdapter.Value.Initialize(_alertCollection, _accounts);

                    bool useMockService = false;
                    var dictionary = _config.GetDictionary("AlertsService");
                    var mockService = string.Empty;
                    if (dictionary != null)
                    {
                        // The mock adapter is initialized only when the AlertsService section has
                        // a MockService value that parses as true and the imported adapter is a
                        // MockAlertAdapter. A missing section, a missing key or an unparsable
                        // value leaves it off.
                        if (dictionary.TryGetValue<string>("MockService", out mockService) && bool.TryParse(mockService, out useMockService))
                        {
                            if (useMockService && MockAdapter.Value is MockAlertAdapter)
                            {
                                (MockAdapter.Value as MockAlertAdapter).Initialize(_alertCollection, _accounts);
                            }
                        }
                    }
                }
                else
                {
                    _logger.Debug(MethodBase.GetCurrentMethod(), "No accounts received.");
                }
            }
            catch (Exception e)
            {
                // A failure while setting up the adapters is published to observers as a Dead
                // state for ConnectionSource.Alerts, then logged.
                var message = new ConnectionStateSubject() { State = ConnectionState.Dead, Source = MessageSubject.ConnectionSource.Alerts };
                MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(message);
                _logger.Error(MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Called when an IService has completed the request.
        /// </summary>
        /// <param name="response"></param>
        private void OnHistoricalAlertsComplete(Response<HistoricalAlertRequest, ResponseWrapper<bool>> response)
        {
            // Each completed follow-up lowers the count. Below one, the count resets to zero and
            // the in-progress flag clears, so the next historical reply can start a new paging
            // round.
            _totalRequestCount--;
            if (_totalRequestCount < 1)
            {
                _historicRequestInProgress = false;
                _totalRequestCount = 0;
            }
            _logger.Debug(String.Format("Pending requests = {0}", _totalRequestCount.ToString()));
            _logger.Info(response.Result.Status == ResponseStatusCode.SuccessDataReady ? "Historical alerts recieved." : "Failed to retrieve historical alerts.");
        }


        /// <summary>
        /// Called during the creation of the IDataService.
        /// Implement this method to perform subscription to MessagingService
        /// observables.
        /// </summary>
        public void Subscribe()
        {
            // Reconnects the streaming adapter when the application-state subject equals
            // DratefenServiceReconnectReady; other states are ignored.
            MessagingService<ApplicationStateSubject>.Instance.Subscribe(subject =>
           {
               if (ApplicationStateSubject.DratefenServiceReconnectReady == subject)
               {
                   Reconnect();
               }
           });
        }

        /// <summary>
        /// Called during the removal of the IDataService.
        /// Implement this method to perform unsubscription
        /// to MessagingService observables.
        /// </summary>
        public void Unsubscribe()
        {
        }

        /// <summary>
        /// Subscription to UpgradeAlert
        /// </summary>
        private void SubcribeUpgradeAlert()
        {
            MessagingService<UpgradeAlertSubject>.Instance.Subscribe(subject =>
            {
                // Check if there is a new upgrade alert
                if (GlobalPreferences.Value.AlertTriggerDateTime != subject.AlertTriggerDateTime)
                {
                    // Save upgrade information
                    GlobalPreferences.Value.RollOutPercent = Convert.ToDouble(subject.State);
                    GlobalPreferences.Value.AlertTriggerDateTime = subject.AlertTriggerDateTime;
                    RequestUpgradeService();
                }
            });

            // Check if we should request for the upgrade information
            if ((GlobalPreferences.Value.LastUpgradeRequestDate == DateTime.MinValue)
                || (SessionModelData.DratefenTime.HasValue && ((SessionModelData.DratefenTime.Value - GlobalPreferences.Value.LastUpgradeRequestDate).TotalDays >= 1)))
            {
                // A request is also made at start-up when none was ever recorded, or when the
                // session time is at least one day past the last request; 1.5 days qualifies and
                // 0.9 does not. Without a session time, only the never-requested case applies.
                RequestUpgradeService();
            }
        }

        private void RequestUpgradeService()
        {
            // The attempt time is recorded even when the user is not selected. With no session
            // time, MinValue is stored, so the start-up check requests again next time.
            GlobalPreferences.Value.LastUpgradeRequestDate = SessionModelData.DratefenTime.HasValue ? SessionModelData.DratefenTime.Value : DateTime.MinValue;

            // check if the user is chosen in the roll out
            if (GlobalPreferences.Value.RollOutPercent > 0)
            {
                var random = new Random();
                // Random.Next(0, 100) returns 0 to 99, so a RollOutPercent of 25 selects the 25
                // values 0 to 24, and 100 or more always selects. A new draw is made on every
                // call.
                var randomValue = random.Next(0, 100);
                if (randomValue < GlobalPreferences.Value.RollOutPercent)
                {
                    var request = new Request<object, ResponseWrapper<string>>(null, OnUpgradeAlertRequestComplete);
                    request.Invoke(this);
                }
            }
        }

        private void OnUpgradeAlertRequestComplete(Response<object, ResponseWrapper<string>> response)
        {
            // Any status other than SystemError is treated as success.
            if (response.Result.Status != ResponseStatusCode.SystemError)
            {
                GlobalPreferences.Value.UpgradeInfo = response.Result.Response;
                // With the percentage at zero, RequestUpgradeService sends nothing until a new
                // upgrade notice stores a new percentage.
                GlobalPreferences.Value.RollOutPercent = 0;

                // Update registry
                var modifyRegistry = new ModifyRegistry(_logger);
                // The values are written through ModifyRegistry. If a RemindMe value exists, both
                // it and RemindMeStoredDate are deleted.
                modifyRegistry.Write("NEW_PACKAGE_AVAILABLE_ON_WEB", "TRUE");
                modifyRegistry.Write("NEW_PACKAGE_AVAILABLE_ON_DISK", "FALSE");
                // if the user has chosen remind me then we need to delete these keys
                if (modifyRegistry.Read("RemindMe") != null)
                {
                    modifyRegistry.DeleteKey("RemindMe");
                    modifyRegistry.DeleteKey("RemindMeStoredDate");
                }
            }
            else
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Retrieving Upgrade Information Failed.");
            }
        }

        /// <summary>
        /// Gets upgrade information
        /// </summary>
        /// <param name="request"></param>
        public void Execute(Request<object, ResponseWrapper<string>> request)
        {
            // Sends an empty message map. Unlike most other overloads, the handlers are passed
            // unwrapped, so they run without taking the service lock.
            Dictionary<string, object> httpMessageMap = new Dictionary<string, object>();

            Update(_endpoints["UpgradeAlertEndpoint"],
                request,
                httpMessageMap,
                ProcessUpgradeAlertAsync,
                HandleUpgradeAlertExceptionAsync);
        }

        /// <summary>
        /// Processes the response for upgrade alert operation
        /// </summary>
        /// <param name="asyncContext">Asynchronous context</param>
        protected void ProcessUpgradeAlertAsync(HttpServiceContext<object, ResponseWrapper<string>> asyncContext)
        {
            // The whole reply document is returned as its XML text; a null document gives
            // SystemError.
            var response = new ResponseWrapper<string>(null);

            try
            {
                var xDoc = asyncContext.Context.XmlData;
                if (xDoc != null)
                {
                    response.Status = ResponseStatusCode.SuccessDataReady;
                    response.Response = xDoc.ToString();
                }
                else
                {
                    response.Status = ResponseStatusCode.SystemError;
                    response.Response = null;
                }
                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing Set Alert Confirmation response", e);
                response.Status = ResponseStatusCode.SystemError;
                response.Response = null;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Handles upgrade alert exceptions
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void HandleUpgradeAlertExceptionAsync(HttpServiceContext<object, ResponseWrapper<string>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving UpgradeAlert");
            // Only Status is set; Response keeps its default value.
            asyncContext.Request.InvokeComplete(new ResponseWrapper<string>(null)
            {
                Status = ResponseStatusCode.SystemError,
            });
        }

        #endregion
    }
}
