/*
 * Posts form-style parameter strings to four configured endpoints (chart, probability, analytics
 * and expirations) and hands the response text back through a callback. Each public method reads
 * its URL from the "Option" configuration container, builds a body that starts with the UserID and
 * Password constants, and calls SendPostRequest. A three-stage asynchronous chain follows:
 * SendPostRequest opens the request stream, BeginGetResponse writes and closes the body and then
 * asks for the response, and EndGetResponse reads the response text. An AsyncState object carries
 * the callback, request and body between the stages. Results and asynchronous failures reach the
 * callback on the UI thread through DispatcherHelper, while synchronous failures call back null on
 * the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Tellevex.OptionsCalculator.Common;
using Tellevex.OptionsCalculator.Common.Extensions;
using Tellevex.OptionsCalculator.Common.Models;
using Tellevex.OptionsCalculator.Common.Services;
using Tellevex.OptionsCalculator.Services.Interface;
using Tellevex.OptionsCalculator.Services.Models;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.ApplicationFramework;
using Tellevex.Ralrivik.Commons.Services.Logging;
using Tellevex.Ralrivik.Commons.Extensions;

namespace Tellevex.OptionsCalculator.Services
{
    #region NOTE: Implementation for IDalbeBexServices

    /// <summary>
    /// Implementation for IDalbeBexServices
    /// </summary>
    [Export(typeof(IDalbeBexServices))]
    public class DalbeBexServices : IDalbeBexServices
    {
        #region NOTE: Members

        /// <summary>
        /// Gets or sets the configuration service.
        /// </summary>
        /// <value>
        /// The configuration service.
        /// </value>
        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        /// <value>
        /// The log.
        /// </value>
        [Import(typeof(IApplicationLogger))]
        public IApplicationLogger Logger { get; set; }
        #endregion

        #region NOTE: Constants
        /// <summary>
        /// Constants for authentication.
        /// </summary>
        private const string UserID = "YOUR_USER_ID";
        /// <summary>
        /// Both constants are sent as the username and password fields at the start of every
        /// request body this class builds.
        /// </summary>
        private const string Password = "YOUR_PASSWORD";
        #endregion

        #region NOTE: IDalbeBexServices Implementation

        /// <summary>
        /// Method which make the service call to Liquid Pointt to get Chart Data.
        /// </summary>
        /// <param name="functionUpdateData">Call back function to be invoked once  chart data is fetched</param>
        /// <param name="inputParameters">Passed in parameters for service call</param>
        public void GetChartData(Action<string> functionUpdateData, Parameters inputParameters)
        {
            // There is no separate check on inputParameters. A null instance throws when its
            // properties are read below, and the catch reports it as null.
            if (ConfigurationService == null)
            {
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "ConfigurationService is null.");
                functionUpdateData(null);
                return;
            }

            try
            {
                // SendPostRequest parses this value as an absolute URI, so a relative or missing
                // value fails before any request is made.
                var serviceUrl = ConfigurationService.GetContainer("Option").GetValue("chartservice", (string)null);

                // The body has twelve fields, in the order of the numbered markers. Each property
                // is written with its default string formatting, and no escaping is applied.
                string requestParameters = string.Format("username={0}&password={1}&symbols={2}&symbolTypes={3}&chartTypes={4}&volatilityChange={5}&chartSeriesValues={6}&chartSeriesType={7}&days={8}&daysIncrement={9}&volatility={10}&volatilityPeriod={11}",
                   /*0*/UserID, /*1*/Password, /*2*/inputParameters.Symbols, /*3*/inputParameters.SymbolTypes, /*4*/inputParameters.ChartTypes, /*5*/inputParameters.VolatilityChange, /*6*/inputParameters.ChartSeriesValues,
                   /*7*/inputParameters.ChartSeriesType, /*8*/inputParameters.Days, /*9*/inputParameters.DaysIncrement, /*10*/inputParameters.Volatility, /*11*/inputParameters.HvPeriod);

                // SendPostRequest rethrows a malformed URL and lets other synchronous errors
                // propagate, so this catch is what turns them into a null callback. Later failures
                // arrive through the UI-thread callback instead.
                SendPostRequest(functionUpdateData, serviceUrl, requestParameters);
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), ex);
                functionUpdateData(null);
            }
        }

        /// <summary>
        /// Method which make the service call to Liquid Pointt to get Probability Data.
        /// </summary>
        /// <param name="functionUpdateData">Call back function to be invoked once option data is fetched</param>
        /// <param name="inputParameters">Passed in parameters for service call</param>
        public void GetProbabilityData(Action<string> functionUpdateData, Parameters inputParameters)
        {
            if (ConfigurationService == null)
            {
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "ConfigurationService is null.");
                functionUpdateData(null);
                return;
            }

            try
            {
                var serviceUrl = ConfigurationService.GetContainer("Option").GetValue("probforexpirationsservice", (string)null);

                inputParameters.IsOptionable = true; // Set to true so that service can be fetched proper with proper symbol

                string daysCount;
                string daysStart;
                string daysIncrement;

                if (inputParameters.IsOptionable)
                {
                    // For example, a Symbols value of "ABC" becomes "ABC:ABC:ABC". This writes
                    // back into the caller's Parameters, so passing the same instance again
                    // triples the already-joined value.
                    inputParameters.Symbols = string.Format("{0}:{0}:{0}",inputParameters.Symbols);
                    // This yields today, an empty middle slot and DaysStart, all in MM/dd/yyyy.
                    // The three colon-separated slots line up with the three symbol entries.
                    daysStart = DateTime.Today.ToString("MM/dd/yyyy") + "::" + inputParameters.DaysStart.ToString("MM/dd/yyyy");
                    // This is again three slots, matching the three symbols, with EXP in the
                    // middle.
                    daysCount = "1:EXP:1";
                    // For example, a DaysIncrement of 7 gives "1:7:1". Only the middle slot
                    // depends on the input.
                    daysIncrement = "1:" + inputParameters.DaysIncrement.ToString() + ":1";
                }
                else
                {
                    var symbolsList = new List<string>();
                    var daysList = new List<string>();
                    var daysIncrementList = new List<string>();

                    daysStart = GenerateDaysStartForOptionable(inputParameters);

                    while (symbolsList.Count < daysStart.Split(':').Count())
                    {
                        symbolsList.Add(inputParameters.Symbols);
                        daysList.Add("1");
                        daysIncrementList.Add("1");
                    }

                    inputParameters.Symbols = string.Join(":", symbolsList);
                    daysCount = string.Join(":", daysList);
                    daysIncrement = string.Join(":", daysIncrementList);
                }

                var extendedResponse = "true"; //This allows missing strike info when an option does not exists for a strike on a expiration
                // The body has fourteen fields. daysCount is sent as the days field, and extRsp is
                // always "true" for this request.
                string requestParameters = string.Format("username={0}&password={1}&symbols={2}&symbolTypes={3}&chartTypes={4}&volatilityChange={5}&chartSeriesValues={6}&chartSeriesType={7}&days={8}&daysStart={9}&daysIncrement={10}&extRsp={11}&volatility={12}&volatilityPeriod={13}",
                   UserID, Password, inputParameters.Symbols, inputParameters.SymbolTypes, inputParameters.ChartTypes, inputParameters.VolatilityChange, inputParameters.ChartSeriesValues,
                   inputParameters.ChartSeriesType, daysCount, daysStart, daysIncrement, extendedResponse, inputParameters.Volatility, inputParameters.HvPeriod);

                SendPostRequest(functionUpdateData, serviceUrl, requestParameters);
            }
            catch (Exception ex)
            {
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), ex);
                functionUpdateData(null);
            }
        }

        /// <summary>
        /// Generate dates for optionable symbol.
        /// </summary>
        /// <returns></returns>
        private static string GenerateDaysStartForOptionable(Parameters inputParameters)
        {
            // The list starts with today, so the first entry of the result is always the current
            // date.
            var daysList = new List<DateTime>();
            daysList.Add(DateTime.Today);

            // Each of the eight steps starts from the day after the previous entry and adds
            // whatever LastDayOfQuarter returns for it. Each lookup therefore begins past the
            // prior result.
            for (int i = 0; i < 8; i++)
            {
                daysList.Add(daysList.Last().AddDays(1).LastDayOfQuarter());
            }

            //last length
            daysList.Add(inputParameters.DaysStart);

            var dayFormatList = new List<string>();
            // Every entry, including the trailing DaysStart, is formatted MM/dd/yyyy. That gives
            // ten dates: today, eight computed dates and DaysStart.
            daysList.ForEach(date => dayFormatList.Add(date.ToString("MM/dd/yyyy")));

            // With ten dates the result holds nine colons, so Split(':') on it yields ten parts.
            return string.Join(":", dayFormatList);
        }

        /// <summary>
        /// Method which make the service call to DalbeBex to get Analytics data.
        /// </summary>
        /// <param name="functionUpdateData">Call back function to be invoked once Analytics data is fetched</param>
        /// <param name="inputParameters">Passed in parameters for service call</param>
        public void GetAnalytics(Action<string> functionUpdateData, Parameters inputParameters)
        {
            if (ConfigurationService == null)
            {
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "ConfigurationService is null.");
                functionUpdateData(null);
                return;
            }

            try
            {
                // The analytics endpoint is read from its own "analytics" key, and it fails the
                // same way as the others when the value is not an absolute URL.
                var serviceUrl = ConfigurationService.GetContainer("Option").GetValue("analytics", (string)null);

                // The body has nine fields, taken from the analytics-specific properties of
                // Parameters. There is no null check, so a null inputParameters throws here and
                // ends in the catch.
                string requestParameters = string.Format("username={0}&password={1}&symbols={2}&quantity={3}&invested={4}&calcType={5}&evalDate={6}&ulPrice={7}&volatilityChange={8}",
                 UserID, Password, inputParameters.Symbols, inputParameters.QuantityForAnalytics, inputParameters.InvestedForAnalytics, inputParameters.CalcTypeForAnalytics,
                 inputParameters.EvalDateForAnalytics, inputParameters.UlPricesForAnalytics, inputParameters.VolatilitiesForAnalytics);

                SendPostRequest(functionUpdateData, serviceUrl, requestParameters);
            }
            catch (Exception ex)
            {
                // This catch logs and reports null to the callback.
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "ConfigurationService is null.");
                // This entry records the exception under a fixed method-name string rather than
                // one from LoggerHelper.
                Logger.Log(LogSeverity.Error, "DalbeBexServices.GetAnalytics", ex);
                functionUpdateData(null);
            }
        }

        /// <summary>
        /// call for Expiration By Underlyings Service
        /// </summary>
        /// <param name="functionUpdateData"></param>
        /// <param name="symbol"></param>
        public void GetExpirationsByUnderlyings(Action<string> functionUpdateData, string symbol)
        {
            if (ConfigurationService == null)
            {
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "ConfigurationService is null.");
                functionUpdateData(null);
                return;
            }

            try
            {
                var serviceUrl = ConfigurationService.GetContainer("Option").GetValue("expirationbyunderlying", (string)null);

                //Service request parameters
                var count = "1";

                // count is always "1". The symbol is not validated, so a null symbol is written as
                // an empty symbols= value.
                string requestParameters = string.Format("username={0}&password={1}&symbols={2}&count={3}",
                    UserID, Password, symbol, count);

                SendPostRequest(functionUpdateData, serviceUrl, requestParameters);
            }
            catch (Exception ex)
            {
                // This catch logs and reports null to the callback.
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "ConfigurationService is null.");
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), ex);
                functionUpdateData(null);
            }

        }

        #endregion


        #region NOTE: Service call logic

        /// <summary>
        /// Sends the post request.
        /// </summary>
        /// <param name="callback">The call back function.</param>
        /// <param name="serviceURL">The service URL</param>
        /// <param name="requestParameters">The request parameters</param>
        private void SendPostRequest(Action<string> callback, string serviceURL, string requestParameters)
        {
            // Only UriFormatException is caught here, and it is logged and then rethrown to the
            // public method's catch. Other exceptions, such as a null URL, propagate without this
            // log entry.
            try
            {
                // UriKind.Absolute makes the constructor reject relative URLs here, before any
                // network activity.
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(serviceURL, UriKind.Absolute));
                webRequest.Method = HTTPRequestMethods.POST.ToString();
                // AsyncState carries the callback, the request and the body through both
                // asynchronous stages. The body is only stored here and is written once the
                // request stream is ready.
                var asyncState = new AsyncState(callback, webRequest)
                {
                    ServiceParameters = requestParameters
                };

                // This starts the chain. The private BeginGetResponse method below runs when the
                // request stream becomes available.
                webRequest.BeginGetRequestStream(BeginGetResponse, asyncState);
            }
            catch (UriFormatException ex)
            {
                Logger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Callback function for first service call
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        private void BeginGetResponse(IAsyncResult asyncResult)
        {
            // An unexpected state type yields null. In that case there is no callback to reach, so
            // only a warning is logged.
            var state = asyncResult.AsyncState as AsyncState;
            if (state != null)
            {
                try
                {
                    HttpWebRequest webRequest = state.WebRequest;

                    // This must be ended with the same IAsyncResult that the stream request
                    // produced. Connection failures from the first stage surface here and go to
                    // the catch.
                    Stream streamResult = webRequest.EndGetRequestStream(asyncResult);
                    byte[] parameters = Encoding.UTF8.GetBytes(state.ServiceParameters);
                    streamResult.Write(parameters, 0, state.ServiceParameters.Length);
                    // The stream is closed before the response is requested, which completes the
                    // request body.
                    streamResult.Close();

                    // The same state object is handed on, so EndGetResponse reaches the same
                    // callback and request.
                    webRequest.BeginGetResponse(new AsyncCallback(EndGetResponse), state);
                }
                catch (Exception ex)
                {
                    // The callback is copied to a local for the lambda. Null is queued on the UI
                    // thread before the warning is logged.
                    var callback = state.Action;
                    DispatcherHelper.ExecuteOnUiThread(() => callback(null));
                    Logger.Log(LogSeverity.Warn, LoggerHelper.GetCurrentMethodFullName(), ex);
                }
            }
            else
            {
                // Without state there is no callback to inform, so the caller receives nothing in
                // this case.
                Logger.Log(LogSeverity.Warn, LoggerHelper.GetCurrentMethodFullName(), "AsyncState is null");
            }
        }

        /// <summary>
        /// Callback function for second service call
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        private void EndGetResponse(IAsyncResult asyncResult)
        {
            var state = asyncResult.AsyncState as AsyncState;
            if (state != null)
            {
                try
                {
                    HttpWebRequest webRequest = state.WebRequest;
                    Action<string> functionUpdateData = state.Action;
                    // HttpWebRequest.EndGetResponse throws a WebException for failing HTTP status
                    // codes, which sends those responses to the catch below.
                    HttpWebResponse serverResponse = (HttpWebResponse)webRequest.EndGetResponse(asyncResult);
                    Stream streamResponse = serverResponse.GetResponseStream();
                    StreamReader streamRead = new StreamReader(streamResponse);

                    // The whole response body is read into one string before any stream is closed.
                    string result = streamRead.ReadToEnd();

                    //Close the streams
                    streamResponse.Close();
                    // The reader is closed after the underlying stream, and then the response
                    // itself is closed.
                    streamRead.Close();
                    serverResponse.Close();

                    // The result is captured in a local and delivered on the UI thread, matching
                    // the failure path below.
                    DispatcherHelper.ExecuteOnUiThread(() => functionUpdateData(result));
                }
                catch (Exception ex)
                {
                    var callback = state.Action;
                    // Any failure while reading the response reaches the caller as null on the UI
                    // thread.
                    DispatcherHelper.ExecuteOnUiThread(() => callback(null));

                    Logger.Log(LogSeverity.Warn, LoggerHelper.GetCurrentMethodFullName(), ex);
                }
            }
            else
            {
                Logger.Log(LogSeverity.Warn, LoggerHelper.GetCurrentMethodFullName(), "AsyncState is null");
            }
        }

        #endregion
    }
    #endregion
}
