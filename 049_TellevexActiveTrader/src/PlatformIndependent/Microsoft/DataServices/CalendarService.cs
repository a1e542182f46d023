/*
 * Fetches market holidays from the session date to one year later and stores them on the shared
 * session model. Initialize builds the date range and invokes the request with this service.
 * Execute formats the XML request and sends it through the base class's Update. The response
 * callback maps each CALENDAR_INFO element to a holiday record, stores the list (or an empty one)
 * in SessionModelData, broadcasts whether any holidays exist and completes the request. The error
 * callback also broadcasts before it completes with a failure. FinalizeService empties the list so
 * the next session starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.ComponentModel.Composition;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using System.Reflection;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// A single shared instance is exported under both interfaces, so the calendar consumer and the
    /// initializer work with the same object and the same session model.
    /// </summary>
    [Export(typeof(ICalendarService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IInitializeDataService))]
    public class CalendarService : BaseHttpService, ICalendarService, IInitializeDataService
    {

        /// <summary>
        /// The session model is resolved lazily and read on every use. It supplies the product code
        /// and current date, and it receives HolidayList.
        /// </summary>
        [Import]
        public Lazy<SessionModel> SessionModelData { get; set; }

        /// <summary>
        /// Tag names from the EDB Calendar Response XML
        /// </summary>
        private const string OutputResponseTag = "OUTPUT_RESPONSE";
        private const string CalendarInfoTag = "CALENDAR_INFO";
        private const string CountryCodeTag = "COUNTRY_CODE";
        private const string CalendarDateTag = "CAL_DATE";
        private const string CalendarDescriptionTag = "CAL_DESC";
        private const string CalendarHolidayTypeTag = "CAL_HOLIDAY_TYPE";

        /// <summary>
        /// The same format writes FROM_DATE and TO_DATE and parses CAL_DATE, so both directions
        /// agree on a four-digit year with two-digit month and day.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";

        /// <summary>
        /// string.Format fills {0} with the session product code and {1} and {2} with the from and
        /// to dates. Any literal brace added here must be doubled, or formatting throws and
        /// GetRequestTemplate returns an empty string.
        /// </summary>
        private const string CalendarInfo_Request_Template = @"<?xml version='1.0' encoding='UTF-8' standalone='no'?>
                                                               <ECAHOLC_REQUEST>
                                                                    <PSL_VIEW>ECAHOLC.VIEW</PSL_VIEW>
                                                                    <PSL_ECI_TIMEOUT>100</PSL_ECI_TIMEOUT>
                                                                    <FBSRVBLK_PRODUCT_ID_03>{0}</FBSRVBLK_PRODUCT_ID_03>
                                                                    <FIRM_CODE>0000</FIRM_CODE>
                                                                    <COUNTRY_CODE>US</COUNTRY_CODE>
                                                                    <PRODUCT_CODE></PRODUCT_CODE>
                                                                    <DATE></DATE>
                                                                    <YEAR></YEAR>
                                                                    <BANK_DATES></BANK_DATES>
                                                                    <FROM_DATE>{1}</FROM_DATE> 
                                                                    <TO_DATE>{2}</TO_DATE>
                                                                </ECAHOLC_REQUEST>";

        private ILog _logger;

        [ImportingConstructor]
        public CalendarService(IConfiguration configuration, ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Sends the holiday request when a template can be built. Otherwise it completes the
        /// request with a failure and makes no network call. An exception raised while sending is
        /// logged and also reported through InvokeComplete as a failure.
        /// </summary>
        public void Execute(Request<HolidayCalendarRequest, ResponseWrapper<List<MarketHolidayInfo>>> request)
        {
            try
            {
                var templateValues = new Dictionary<string, object>();
                string xml = GetRequestTemplate(request.RequestParams);
                if (!string.IsNullOrEmpty(xml))
                {
                    templateValues.Add("REQUEST_XML", xml);

                    // Update runs asynchronously. A returned document goes to
                    // ProcessHolidayCalendarResponseAsync, and a failed call goes to
                    // HandleHolidayCalendarExceptionAsync.
                    Update(_endpoints["MauiPassthroughEndpoint"], request, templateValues, ProcessHolidayCalendarResponseAsync, HandleHolidayCalendarExceptionAsync);
                }
                else
                {
                    request.InvokeComplete(new ResponseWrapper<List<MarketHolidayInfo>>(null) { Status = ResponseStatusCode.Failure, ErrorMessage = "Error creating request template", Response = null });
                }

            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error Processing Request", ex);
                request.InvokeComplete(new ResponseWrapper<List<MarketHolidayInfo>>(null) { Status = ResponseStatusCode.Failure, ErrorMessage = "Error Processing Request", Response = null });
            }
        }

        /// <summary>
        /// Runs when the call returns. It checks the status, maps the holidays, stores them,
        /// notifies observers and only then completes the requester.
        /// </summary>
        protected void ProcessHolidayCalendarResponseAsync(HttpServiceContext<HolidayCalendarRequest, ResponseWrapper<List<MarketHolidayInfo>>> asyncContext)
        {
            ResponseWrapper<List<MarketHolidayInfo>> response = new ResponseWrapper<List<MarketHolidayInfo>>(_logger);
            try
            {
                XDocument xmlData = asyncContext.Context.XmlData;

                List<MarketHolidayInfo> holidayInfo = null;
                // On a failure status holidayInfo stays null, and an empty list is stored below.
                // Status is not set on this branch.
                if (response.ParseMauiStatus(xmlData, (MethodBase.GetCurrentMethod()).Name) == ResponseStatusCode.Failure)
                {
                    response.Response = null;
                }
                else
                {
                    // SingleOrDefault throws if several OUTPUT_RESPONSE elements exist. If there
                    // are none it returns null, and the next Descendants call throws. Both cases
                    // end in the catch as a failure.
                    var responseNode = xmlData.Descendants(OutputResponseTag).SingleOrDefault();

                    // A CAL_DATE that is not in yyyy-MM-dd form makes ParseExact throw. That fails
                    // the whole response instead of skipping one entry.
                    holidayInfo = responseNode.Descendants(CalendarInfoTag).Select(calInfo => new MarketHolidayInfo
                    {
                        CountryCode = calInfo.GetElemValue(CountryCodeTag),
                        Date = DateTime.ParseExact(calInfo.GetElemValue(CalendarDateTag), DateFormat, System.Globalization.CultureInfo.InvariantCulture),
                        Description = calInfo.GetElemValue(CalendarDescriptionTag),
                        HolidayType = calInfo.GetElemValue(CalendarHolidayTypeTag)
                    }
                    ).ToList();

                    response.Status = ResponseStatusCode.Success;

                }

                // An empty list is stored instead of null, so NotifyListeners' Count check and
                // FinalizeService's Clear have a list to work on.
                SessionModelData.Value.HolidayList = holidayInfo ?? new List<MarketHolidayInfo>();

                NotifyListeners();

                asyncContext.Request.InvokeComplete(response);
            }
            catch (Exception ex)
            {
                // An exception during parsing leaves HolidayList as it was and sends no broadcast,
                // but the requester still receives a failure.
                _logger.Error(MethodBase.GetCurrentMethod(), "Error processing response", ex);
                response.Status = ResponseStatusCode.Failure;
                response.Response = null;
                asyncContext.Request.InvokeComplete(response);
            }
        }

        /// <summary>
        /// Handles a transport failure. It logs, broadcasts the current holiday state (which still
        /// reflects any earlier list) and completes with a failure that carries no error message.
        /// </summary>
        protected void HandleHolidayCalendarExceptionAsync(HttpServiceContext<HolidayCalendarRequest, ResponseWrapper<List<MarketHolidayInfo>>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error in request");

            NotifyListeners();

            asyncContext.Request.InvokeComplete(new ResponseWrapper<List<MarketHolidayInfo>>(null) { Status = ResponseStatusCode.Failure, Response = null });
        }

        /// <summary>
        /// Returns the filled template, or an empty string when formatting throws (for example on a
        /// null request). Execute treats the empty string as a failure.
        /// </summary>
        private string GetRequestTemplate(HolidayCalendarRequest holidayCalenderRequest)
        {
            string requestXml = string.Empty;
            try
            {
                requestXml = String.Format(CalendarInfo_Request_Template,
                                                SessionModelData.Value.MauiProductCode,
                                                holidayCalenderRequest.FromDate.ToString(DateFormat),
                                                holidayCalenderRequest.ToDate.ToString(DateFormat));
            }
            catch (Exception ex)
            {
                Logger.Error(MethodBase.GetCurrentMethod(), "Error creating request template", ex);
                requestXml = string.Empty;
            }
            return requestXml;
        }

        /// <summary>
        /// State is true only when the session holds at least one holiday. An empty result and a
        /// failed request broadcast false unless an earlier list is still stored.
        /// </summary>
        private void NotifyListeners()
        {
            CalendarStateSubject subject = new CalendarStateSubject();
            subject.State = (SessionModelData.Value.HolidayList != null && SessionModelData.Value.HolidayList.Count > 0);
            MessagingService<CalendarStateSubject>.Instance.NotifyObservers(subject);
        }

        /// <summary>
        /// Clear empties the existing list instance, so anything holding the same list sees it
        /// empty. It throws if HolidayList is null.
        /// </summary>
        public void FinalizeService()
        {
            //initialize runs again each session
            SessionModelData.Value.HolidayList.Clear();
        }

        /// <summary>
        /// FromDate is midnight of the DratefenTime date, while ToDate adds a year to the full
        /// timestamp. Only the yyyy-MM-dd part is sent, so the range runs from that date to the
        /// same calendar date one year later. Returns true at once, before any response arrives.
        /// </summary>
        public bool Initialize(ConfigurationDictionary properties)
        {
            var holidayCalendarRequest = new HolidayCalendarRequest();
            holidayCalendarRequest.FromDate = SessionModelData.Value.DratefenTime.Value.Date;
            holidayCalendarRequest.ToDate = SessionModelData.Value.DratefenTime.Value.AddYears(1);

            // Results reach the rest of the program through SessionModelData and the
            // CalendarStateSubject broadcast, not through this method's return value.
            Request<HolidayCalendarRequest, ResponseWrapper<List<MarketHolidayInfo>>> holidayCalendarDataRequest = new Request<HolidayCalendarRequest, ResponseWrapper<List<MarketHolidayInfo>>>(holidayCalendarRequest, null);
            holidayCalendarDataRequest.Invoke(this);
            return true;
        }
    }
}
