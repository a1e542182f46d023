using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using System.Reflection;
using System.Reactive.Linq;
using Tellevex.Kali.Common.Services;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary> 
    /// Fascade to TradingProfile service<br />
    /// Support caching responses. Cache will be use instead of making the new request.
    /// Implement <see cref="IService{String, ResponseWrapper{TradingProfileData}}"/> to work with MessagingService.
    /// This will be more appropriately handled with <see cref="IObservable{T}"/>
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ITradingProfileService))]
    public class TradingProfileService : BaseHttpService, ITradingProfileService, IService<string, ResponseWrapper<TradingProfileData>>, IMessagingListener
    {
        #region Constants
        private const string Rest81CdTag = "rest81Cd";
        private const string Rest81DescriptionTag = "rest81Description";
        #endregion
        #region Dependency Import 
        [Import]
        public Lazy<SessionModel> SessionModel { get; set; }
        #endregion
        /// <summary>
        /// Keyed by account number; filled only from successful responses and emptied on Logout or
        /// Invalid.
        /// </summary>
        private Dictionary<string, TradingProfileData> _tradingProfileData;
        private ILog _logger;

        // Cause lock must be put in Synchronized context.
        private BaseHttpService.AsyncResponseCallback<P, R> GetShuntedAction<P, R>
                                    (Action<BaseHttpService.HttpServiceContext<P, R>> action)
        {
            // Wraps a completion callback so it runs under the lock on this instance; both the
            // success and error handlers go through it, so cache writes from concurrent responses
            // do not interleave.
            return delegate(BaseHttpService.HttpServiceContext<P, R> context)
            {
                lock (this)
                {
                    action(context);
                }
            };
        }

        /// <summary>
        /// Every element looked up in the response, including status, is qualified with this
        /// namespace.
        /// </summary>
        private XNamespace TradeProfileNameSpace = "http://xmlns.tellevex.com/ralrivik/at/tradeprofile/2011/12";

        /// <summary>
        /// Construct a TradeProfileService instance
        /// </summary>
        /// <param name="configuration">Configuration of this service module</param>
        /// <param name="logger">Logger of this service module</param>
        [ImportingConstructor]
        public TradingProfileService(
            [Import] IConfiguration configuration,
            [Import] ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
            _tradingProfileData = new Dictionary<string, TradingProfileData>();
            this.Subscribe();
        }

        /// <summary>
        /// Execution point of the service call.
        /// The caller must be asynchronized. This method will not return result.
        /// When the call is done, <see cref="Request{String, ResponseWrapper{TradingProfileData}}.InvokeComplete"/> will be called
        /// with <see cref="ResponseWrapper{TradingProfileData}" />
        /// </summary>
        /// <param name="request">requests parameters will be in <paramref name="request"/>.RequestParams</param>
        public void Execute(Request<string, ResponseWrapper<TradingProfileData>> request)
        {
            string accountNumber = request.RequestParams;
            if (!String.IsNullOrEmpty(accountNumber))
            {
                // A cache hit completes synchronously on the caller's thread with status Cached
                // and hands back the same cached instance, so later refreshes of that account
                // change objects callers already hold.
                if (_tradingProfileData.ContainsKey(accountNumber))
                {
                    ResponseWrapper<TradingProfileData> response =
                        new ResponseWrapper<TradingProfileData>(_logger);
                    response.Response = _tradingProfileData[accountNumber];
                    response.Status = ResponseStatusCode.Cached;
                    request.InvokeComplete(response);
                    return;
                }

                // set the parameters
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters["ACCOUNT"] = request.RequestParams;

                // The request completes later through one of the two wrapped callbacks; nothing is
                // returned here and the cache is only filled on a successful response.
                Update(_endpoints["TradingProfileEndpoint"],
                    request,
                    parameters,
                    GetShuntedAction<string, ResponseWrapper<TradingProfileData>>
                    (ProcessTradingProfileAsync),
                    GetShuntedAction<string, ResponseWrapper<TradingProfileData>>
                    (HandleTradingProfileExceptionAsync),
                    "");
            }
            else
            {
                // An empty or null account number is only logged; InvokeComplete is never called,
                // so the caller receives no response at all.
                _logger.Error(MethodBase.GetCurrentMethod(), "TradingProfileService invoked for null account");
            }
        }

        /// <summary>
        /// ProcessTradingProfileAsync is an async task to process trading  profile message
        /// received asynchronouslyd
        /// </summary>
        /// <param name="asyncContext">Holds the context of the response</param>
        protected void ProcessTradingProfileAsync(BaseHttpService.HttpServiceContext<string, ResponseWrapper<TradingProfileData>> asyncContext)
        {
            // Create the response wrapper
            ResponseWrapper<TradingProfileData> response =
                new ResponseWrapper<TradingProfileData>(_logger);
            // Any exception while parsing still completes the request with Error, so callers are
            // always answered once the response arrives.
            try
            {
                // get response message 
                XDocument xmlDocument = asyncContext.Context.XmlData;
                string accountNumber = asyncContext.Request.RequestParams;
                ResponseStatusCode responseStatus =
                response.ParseStatus(xmlDocument, TradeProfileNameSpace,
                MethodBase.GetCurrentMethod().Name);
                if (ResponseStatusCode.Success == responseStatus)
                {
                    // Must run before the lookup below, which relies on the cache now holding an
                    // entry for this account.
                    UpdateTradingProfileCache(xmlDocument, accountNumber);
                    response.Response = _tradingProfileData[accountNumber];
                    response.Status = ResponseStatusCode.Success;
                    asyncContext.Request.InvokeComplete(response);
                }
                else
                {
                    _logger.Warn(MethodBase.GetCurrentMethod(), "Error processing trade profile response");
                    response.Status = ResponseStatusCode.Error;
                    response.Response = null;
                    asyncContext.Request.InvokeComplete(response);
                }

            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing trading profile service", ex);

                response.Status = ResponseStatusCode.Error;
                response.Response = null;
                asyncContext.Request.InvokeComplete(response);
            }
        }


        /// <summary>
        /// Insert response the hash if not found. Update it if found.
        /// </summary>
        /// <param name="xmlDocument">the message document</param>
        /// <param name="accountNumber">Account Number</param>
        private void UpdateTradingProfileCache(XDocument xmlDocument, string accountNumber)
        {
            string rest81CdValue = xmlDocument.Root.GetElemValue(TradeProfileNameSpace + Rest81CdTag);
            // A missing or lowercase value is handled by ToUpper; only "Y" or "y" enables the
            // restriction, any other text leaves it disabled.
            bool isRest81CdValueEnabled = rest81CdValue.ToUpper().Equals("Y");
            string rest81CdDescription = xmlDocument.Root.GetElemValue(TradeProfileNameSpace + Rest81DescriptionTag);

            // An existing entry is updated in place rather than replaced, keeping the same object
            // that earlier cached responses handed out.
            if (_tradingProfileData.ContainsKey(accountNumber))
            {
                _tradingProfileData[accountNumber].IsRestriction81Enabled = isRest81CdValueEnabled;
                _tradingProfileData[accountNumber].Restriction81Description = rest81CdDescription;
            }
            else
            {
                TradingProfileData data = new TradingProfileData(accountNumber)
                {
                    IsRestriction81Enabled = isRest81CdValueEnabled,
                    Restriction81Description = rest81CdDescription
                };
                _tradingProfileData.Add(accountNumber, data);
            }
        }


        /// <summary>
        /// Handle exception
        /// </summary>
        /// <param name="asyncContext">Holds the context of the response</param>
        protected void HandleTradingProfileExceptionAsync(BaseHttpService.HttpServiceContext<string, ResponseWrapper<TradingProfileData>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving trading  profile respose");
            // Unlike the other paths this wrapper is built with a null logger; callers still get
            // status Error with a null response.
            asyncContext.Request.InvokeComplete(new ResponseWrapper<TradingProfileData>(null)
            {
                Status = ResponseStatusCode.Error,
                Response = null
            });
        }

        /// <summary>
        /// Subscribes this instance to <see>
        ///   <cref>IMessaging.Subscribe</cref>
        /// </see>
        /// </summary>
        public void Subscribe()
        {
            MessagingService<ApplicationStateSubject>.Instance.Subscribe(
                       subject =>
                       {
                           // Logout and Invalid both drop every cached account so a new session
                           // never sees the previous session's restrictions. The clear runs
                           // outside the lock taken by the response callbacks.
                           if (subject.Equals(ApplicationStateSubject.Logout) ||
                               subject.Equals(ApplicationStateSubject.Invalid))
                           {
                               _tradingProfileData.Clear();
                           }
                       });
        }

        /// <summary>
        /// Unsubscribe of this instance from <see cref="IMessaging.Unsubscribe"/>
        /// </summary>
        public void Unsubscribe() { }

    }
}
