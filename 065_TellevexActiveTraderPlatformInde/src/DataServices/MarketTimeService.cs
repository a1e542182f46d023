/*
 * Fetches the business-day pre-market, regular and post-market hours from a SOAP schedule service
 * and returns them to the caller as a MarketTime. Execute fills the multi-schedule envelope with
 * the current local time. It passes the envelope, the MarketTimeEndpoint address and two callbacks
 * to the base class's Update, then returns without completing the request.
 * ProcessGetScheduleDetailsAsync cuts the response element out of the reply text, reads each
 * MARKET entry and places its time range by sub-product code.
 * HandleGetScheduleDetailsExceptionAsync reports Failed. Every path through the callbacks ends by
 * completing the caller's request.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Reflection;

using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// MEF exports one shared instance under both interfaces, so the fields set in the constructor
    /// are set once per container and seen by every caller.
    /// </summary>
    [Export(typeof(IMarketTimeService))]
    [Export(typeof(IInitializeDataService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MarketTimeService : BaseHttpService, IMarketTimeService, IInitializeDataService
    {
        /// <summary>
        /// Single-schedule request template; String.Format puts its one argument into both
        /// SERVICE_CD and SUB_PRODUCT_CD, since both use {0}.
        /// </summary>
        const string GET_SCHEDULE_DETAILS_TEMPLATE = @"<?xml version='1.0' encoding='UTF-8'?>
                                                            <soapenv:Envelope xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' 
                                                                    xmlns:xsd='http://www.w3.org/2001/XMLSchema' 
                                                                    xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>
                                                                <soapenv:Header>
                                                                    <ServiceInputHeader soapenv:mustUnderstand='1' 
                                                                        xmlns:fbc='http://brokerage.tellevex.com/ns/fbc/messages/2003-08'>
                                                                        <ServiceName>GET_SCHEDULE_DETAILS</ServiceName>
                                                                        <ConsumerRole>1234567890</ConsumerRole>
                                                                    </ServiceInputHeader>
                                                                </soapenv:Header>
                                                                <soapenv:Body>
                                                                    <GET_SCHEDULE_DETAILS>
                                                                        <SESSION>
                                                                            <ORIGIN_ID>FEB</ORIGIN_ID>
                                                                        </SESSION>
                                                                        <ORGANIZATION_CD>RETAIL</ORGANIZATION_CD>
                                                                            <SERVICE_CD>{0}</SERVICE_CD>
                                                                            <PRODUCT_CD>OLTX</PRODUCT_CD>
                                                                            <SUB_PRODUCT_CD>{0}</SUB_PRODUCT_CD>
                                                                            <CALENDAR_CD>BUSINESS</CALENDAR_CD>
                                                                    </GET_SCHEDULE_DETAILS>
                                                                </soapenv:Body>
                                                            </soapenv:Envelope>";

        /// <summary>
        /// Requests all three day-trading sessions in one call, and {0} is the CHECK_TMSTP value.
        /// The envelope holds no other braces, which String.Format requires: any literal brace
        /// added here must be doubled as {{ or }}.
        /// </summary>
        const string GET_MULTI_SCHEDULE_DETAILS = @"<?xml version='1.0'?>
                                                        <soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'
                                                                       xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' 
                                                                       xmlns:xsd='http://www.w3.org/2001/XMLSchema'>
                                                            <soap:Header>
                                                                <ServiceInputHeader xmlns='http://brokerage.tellevex.com/ns/fbc/messages/2003-08'>
                                                                <ServiceName>GET_MULTI_SCHEDULE_DETAILS</ServiceName>
                                                                    <ConsumerRole></ConsumerRole>
                                                                </ServiceInputHeader>
                                                            </soap:Header>
                                                            <soap:Body>
                                                                <GET_MULTI_SCHEDULE_DETAILS xmlns='http://brokerage.tellevex.com/ns/edb/services/AppSchdServices/2003-08'>
                                                                    <ORGANIZATION_CD>RETAIL</ORGANIZATION_CD>
                                                                    <SERVICE_CD>PRE_MARKET</SERVICE_CD>
                                                                    <PRODUCT_CD>OLTX</PRODUCT_CD>
                                                                    <SUB_PRODUCT_LIST>
                                                                        <SUB_PRODUCT_CD>DT_PRE_MARKET</SUB_PRODUCT_CD>
                                                                        <SUB_PRODUCT_CD>DT_MARKET</SUB_PRODUCT_CD>
                                                                        <SUB_PRODUCT_CD>DT_POST_MARKET</SUB_PRODUCT_CD>
                                                                    </SUB_PRODUCT_LIST>
                                                                    <CALENDAR_CD>BUSINESS</CALENDAR_CD>
                                                                    <CHECK_TMSTP>{0}</CHECK_TMSTP>
                                                                </GET_MULTI_SCHEDULE_DETAILS>
                                                            </soap:Body>
                                                        </soap:Envelope>";

        const string GET_SCHEDULE_DETAILS_NODE = "GET_SCHEDULE_DETAILSResponse";

        /// <summary>
        /// Sub-product codes sent in the multi-schedule request and matched in the response switch
        /// to pick which MarketTime range a MARKET entry fills.
        /// </summary>
        const string DT_PRE_MARKET = "DT_PRE_MARKET";
        const string DT_MARKET = "DT_MARKET";
        const string DT_POST_MARKET = "DT_POST_MARKET";

        /// <summary>
        /// Local element names inside each MARKET entry; they are joined with the response's
        /// default namespace before lookup.
        /// </summary>
        const string SUB_PRODUCT_CD = "SUB_PRODUCT_CD";
        const string BUS_DAY_IND = "BUS_DAY_IND";
        const string BNK_HOL_IND = "BNK_HOL_IND";
        const string SCHEDULE_START_TMSTP = "SCHEDULE_START_TMSTP";
        const string SCHEDULE_END_TMSTP = "SCHEDULE_END_TMSTP";

        /// <summary>
        /// Holds the session's DratefenTime when it has one, otherwise the local time at which this
        /// shared instance was constructed.
        /// </summary>
        DateTime _currentDay;
        SessionModel _sessionModel;
        IConfiguration _configuration;
        /// <summary>
        /// When non-null, this value is returned in place of anything parsed from the reply.
        /// </summary>
        MarketTime _overrideMarketTime;

        [ImportingConstructor]
        public MarketTimeService(IConfiguration configuration, ILog logger,
                                SessionModel sm, MarketTimeHelper marketTimeHelper) : base(configuration, logger)
        {
            _sessionModel = sm;
            _currentDay = (_sessionModel.DratefenTime != null) ? (DateTime)_sessionModel.DratefenTime : DateTime.Now;
            _configuration = configuration;
        }

        #region IService<Request<MarketTimeRequest, MarketTime>> Members

        /// <summary>
        /// The request's parameters are not read; the request is only handed to Update so that a
        /// callback can complete it later.
        /// </summary>
        public void Execute(Request<MarketTimeRequest, ResponseWrapper<MarketTime>> request)
        {
            string requestXml = null;
            // Format "M/dd/yyyy h:mm:ss" uses the invariant culture, so the separator is always "/".
            // It has no AM/PM marker, so 1:30 PM and 1:30 AM both render as "1:30:00". The month
            // is unpadded and the day is padded, e.g. "3/05/2024".
            requestXml = String.Format(GET_MULTI_SCHEDULE_DETAILS, System.DateTime.Now.ToString("M/dd/yyyy h:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                
            if (requestXml != null)
            {
                Dictionary<string, object> httpProperties = new Dictionary<string, object>();
                httpProperties.Add("REQUEST_XML", requestXml);

                // Update receives the endpoint, the request, the XML under the REQUEST_XML key and
                // both callbacks; the request is completed by whichever callback runs, not here.
                this.Update(_endpoints["MarketTimeEndpoint"],
                                                request,
                                                httpProperties,
                                                new AsyncResponseCallback<MarketTimeRequest, ResponseWrapper<MarketTime>>(ProcessGetScheduleDetailsAsync),
                                                new AsyncResponseCallback<MarketTimeRequest, ResponseWrapper<MarketTime>>(HandleGetScheduleDetailsExceptionAsync),
                                                "");
            }
        }
        /// <summary>
        /// Parses the reply into a MarketTime and completes the request with Success, or with
        /// Failed when the reply has no response content or any step throws.
        /// </summary>
        protected void ProcessGetScheduleDetailsAsync(HttpServiceContext<MarketTimeRequest, ResponseWrapper<MarketTime>> asyncContext)
        {
            ResponseWrapper<MarketTime> responseWrapper = new ResponseWrapper<MarketTime>(Logger);

            try
            {
                XDocument xmlResult = asyncContext.Context.XmlData;

                string xmlResultText = xmlResult.ToString();

                // The response is found by text search on the serialized document. If the marker
                // is missing, IndexOf gives -1 and Substring throws, so the catch below answers
                // Failed.
                string getScheduleDetailsDoc = xmlResultText.Substring(xmlResultText.IndexOf("<GET_MULTI_SCHEDULE_DETAILSResponse"));

                // The end is the literal closing tag with the soapenv prefix, so a reply whose
                // envelope uses another prefix also yields -1 here and ends Failed. The cut text
                // must be well-formed on its own, so a namespace prefix declared only on the
                // envelope would make Parse throw.
                string getScheduleDetailsString = getScheduleDetailsDoc.Substring(0, getScheduleDetailsDoc.IndexOf("</soapenv:Body>"));

                XElement getScheduleDetailsXml = XElement.Parse(getScheduleDetailsString);

                // MARKET entries are read from the first child of the response element; a response
                // with no child elements goes to the Failed branch below unless an override is
                // set.
                XElement getResponse = getScheduleDetailsXml.Elements().FirstOrDefault();

                // Child names are qualified with the response element's default namespace; when
                // none is declared this is XNamespace.None and plain names match.
                XNamespace wsNamespace = getScheduleDetailsXml.GetDefaultNamespace();

                // With no override set, a reply that has a first child but no usable MARKET
                // entries still completes Success with an empty MarketTime.
                if (getResponse != null && _overrideMarketTime == null)
                {
                    MarketTime marketTimeData = new MarketTime();

                    foreach (var marketTimeNode in getResponse.Elements(wsNamespace + "MARKET"))
                    {
                        DateTime startTime;
                        DateTime endTime;

                        // Element returns null for a missing child, so .Value throws and the whole
                        // reply fails; a timestamp that does not parse under the current culture
                        // only skips this entry.
                        if (DateTime.TryParse(marketTimeNode.Element(wsNamespace + SCHEDULE_START_TMSTP).Value, out startTime)
                            && DateTime.TryParse(marketTimeNode.Element(wsNamespace + SCHEDULE_END_TMSTP).Value, out endTime))
                        {
                            string subProduct = marketTimeNode.Element(wsNamespace + SUB_PRODUCT_CD).Value;
                        
                            MarketTimeRange marketTimeRange = new MarketTimeRange(startTime, endTime);

                            // Unknown codes are ignored, and a repeated code overwrites the
                            // earlier range. For example, entries DT_MARKET 9:30–16:00 and
                            // DT_POST_MARKET 16:00–20:00 set MarketHours and PostMarketHours and
                            // leave PreMarketHours unassigned by this loop.
                            switch (subProduct)
                            {
                                case DT_PRE_MARKET:
                                    marketTimeData.PreMarketHours = marketTimeRange;
                                    break;

                                case DT_MARKET:
                                    marketTimeData.MarketHours = marketTimeRange;
                                    break;

                                case DT_POST_MARKET:
                                    marketTimeData.PostMarketHours = marketTimeRange;
                                    break;

                            }

                        }
                    }

                    responseWrapper.Response = marketTimeData;
                    responseWrapper.Status = ResponseStatusCode.Success;
                    asyncContext.Request.InvokeComplete(responseWrapper);
                }
                else if (_overrideMarketTime != null)
                {
                    responseWrapper.Response = _overrideMarketTime as MarketTime;
                    responseWrapper.Status = ResponseStatusCode.Success;
                    asyncContext.Request.InvokeComplete(responseWrapper);
                }
                else
                {
                    this.Logger.Error(MethodBase.GetCurrentMethod(), "Error processing Market Time Service response");
                    asyncContext.Request.InvokeComplete(new ResponseWrapper<MarketTime>(null)
                    {
                        Status = ResponseStatusCode.Failed,
                        Response = null
                    }); ;
                }


            }
            catch (Exception ex)
            {
                // Catches failures from slicing, parsing and element access, logs them and
                // completes the request Failed.
                this.Logger.Error(MethodBase.GetCurrentMethod(), "Error processing Market Time Service response", ex);
                asyncContext.Request.InvokeComplete(new ResponseWrapper<MarketTime>(null)
                {
                    Status = ResponseStatusCode.Failed,
                    Response = null
                }); ;
            }
        }

        /// <summary>
        /// Completes the request Failed without reading the context's data; only a fixed message is
        /// logged.
        /// </summary>
        protected void HandleGetScheduleDetailsExceptionAsync(HttpServiceContext<MarketTimeRequest, ResponseWrapper<MarketTime>> asyncContext)
        {
            this.Logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving market time data");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<MarketTime>(null)
            {
                Status = ResponseStatusCode.Failed,
                Response = null
            }); ;
            return;
        }

        #endregion

        #region HTTPService Overrides

        /// <summary>
        /// The configuration dictionary is not read, and setup always reports success.
        /// </summary>
        public bool Initialize(ConfigurationDictionary prop)
        {
            return true;
        }

        /// <summary>
        /// Nothing to release.
        /// </summary>
        public void FinalizeService()
        {
        }

        #endregion
    }
}
