/*
 * Fetches three kinds of quote data (a one-year price history, a current quote and a list of
 * strike prices) by building GET query strings and downloading the response text with a WebClient.
 * Each method follows the same path: it checks its dependencies and input, reads an endpoint URL
 * and other values from the "Option" configuration container, formats a query string, and starts
 * an asynchronous download. The completion handler passes a successful result to the callback
 * through DispatcherHelper, so it runs on the UI thread. Guard failures, synchronous exceptions
 * and download errors all reach the callback as null. The only state the methods share is the two
 * imported services.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Tellevex.OptionsCalculator.Common;
using Tellevex.OptionsCalculator.Common.Models;
using Tellevex.OptionsCalculator.Common.Services;
using Tellevex.OptionsCalculator.Services.Interface;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.ApplicationFramework;
using Tellevex.Ralrivik.Commons.Services.Logging;
using Tellevex.Ralrivik.Commons.Extensions;

namespace Tellevex.OptionsCalculator.Services
{
    #region NOTE: Implementation of IActiveQuoteServices Interface for all Active Quote Services related REST calls

    /// <summary>
    /// Implementation of IActiveQuoteServices Interface for all Active Quote Services related REST calls
    /// </summary>
    [Export(typeof(IActiveQuoteServices))]
    public class ActiveQuoteServices : IActiveQuoteServices
    {
        #region Imports

        /// <summary>
        /// Logger
        /// </summary>
        [Import(typeof(IApplicationLogger))]
        public IApplicationLogger IsolatedStorageLogger { get; set; }

        /// <summary>
        /// ConfigurationService to get Service URL
        /// </summary>
        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        #endregion Imports

        #region NOTE: Implementation of IActiveQuoteServices Interface

        /// <summary>
        /// Method which make the service call to Active Quote to Get History data for the passed in Symbol.
        /// </summary>
        /// <param name="callback">Call back function to be invoked once active quote data is available</param>
        /// <param name="inputParameters">Holds the input values for service call</param>
        public void GetHistoricalData(Action<string> callback, Parameters inputParameters)
        {
            // Both guards run before the try block and call back synchronously on the caller's
            // thread, so a caller can receive null before this method returns. The configuration
            // check comes first because every later step reads from the configuration container.
            if (ConfigurationService == null)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "ConfigurationService is null.");
                callback(null);
                return;
            }

            // Checking here gives a specific log entry, instead of the generic exception entry a
            // null dereference inside the try would produce.
            if (inputParameters == null)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "inputParameters is null.");
                callback(null);
                return;
            }

            // This covers the configuration lookups, URL building and starting the download. The
            // completion handler runs later, outside this block, so exceptions thrown inside it
            // are not caught here.
            try
            {
                //Service URL
                var wepServiceUrl = ConfigurationService.GetContainer("Option").GetValue("charthistory", (string)null);

                // Only the symbol, the configured uuid and the date window vary between calls.
                // Every other query field comes from Constants.
                var symbols = inputParameters.Symbols;
                var granularity = Constants.Granularity;
                var ytd = Constants.Ytd;
                var intraday = Constants.Intraday;
                var productid = Constants.ProductIdForActiveQuoteService;
                var origin = Constants.Origin;
                var incExtendedHours = Constants.IncExtendedHours;
                var dd = Constants.Dd;
                // If the lookup falls back to the empty default passed here, the query carries
                // "uuid=" with no value instead of failing.
                var uuid = ConfigurationService.GetContainer("Option").GetValue("uuid", string.Empty);
                // This whole comma-separated list is sent unchanged as the single value of the
                // field parameter.
                var tableHead = "time,open,high,low,close,volume,actions";
                // The window runs from one year before today to today, both taken from
                // DateTime.Today. On 29 February, AddYears(-1) lands on 28 February of the
                // previous year.
                string dateMin = DateTime.Today.AddYears(-1).ToString("yyyy/MM/dd-hh:mm:ss");
                string dateMax = DateTime.Today.ToString("yyyy/MM/dd-hh:mm:ss");

                // Create the request parameters
                var inputParams = string.Format("symbols={0}&granularity={1}&ytd={2}&dateMin={3}&dateMax={4}&intraday={5}&field={6}&productid={7}&origin={8}&incextendedhours={9}&dd={10}&uuid={11}",
                                            symbols, granularity, ytd , dateMin, dateMax, intraday, tableHead, productid, origin, incExtendedHours, dd, uuid);

                // Create the service URL
                var serviceUrl = string.Format("{0}?{1}", wepServiceUrl, inputParams);
                // If the configured URL is null, string.Format writes it as nothing and the string
                // starts with "?". That is not absolute, so this constructor throws and the catch
                // turns the failure into a null callback.
                var serviceUri = new Uri(serviceUrl);

                // A new client is created for each call and is reached afterwards only through the
                // handler closure, so concurrent calls never share a pending request.
                WebClient serviceClient = new WebClient();

                // The handler is attached before the download starts so that its completion cannot
                // be missed.
                serviceClient.DownloadStringCompleted += delegate (object sender, DownloadStringCompletedEventArgs e)
                    {
                        // Error is checked first because reading Result on a failed download
                        // throws. When there is no error but Result is null, no callback is made.
                        if (e.Error == null)
                        {
                            if (e.Result != null)
                            {
                                string xmlString = e.Result;

                                // The result is copied to a local and captured, and the callback
                                // is queued on the UI thread through DispatcherHelper.
                                DispatcherHelper.ExecuteOnUiThread(() => callback(xmlString));
                            }
                        }
                        else
                        {
                            // The error path invokes the callback directly, without
                            // DispatcherHelper, so it runs on whichever thread raised the
                            // completion event.
                            callback(null);
                        }
                    };

                // This returns at once. Data arrives later through the handler, so nothing is
                // available when GetHistoricalData returns.
                serviceClient.DownloadStringAsync(serviceUri);
            }
            catch (Exception ex)
            {
                // The exception is logged and the caller receives null, the same signal used by
                // the guards and by download errors. Callers cannot tell these failures apart from
                // the value alone.
                IsolatedStorageLogger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), ex);
                callback(null);
            }
        }

        /// <summary>
        /// Method which make the service call to Active Quote to Get Script data for the passed in Symbol.
        /// </summary>
        /// <param name="functionUpdateData">Call back function to be invoked once active quote data is available</param>
        /// <param name="inputParameters">Holds the input values for service call</param>
        public void GetScriptData(Action<string> functionUpdateData, Parameters inputParameters)
        {
            // Uses the same guard order and synchronous null callbacks as GetHistoricalData.
            if (ConfigurationService == null)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "ConfigurationService is null.");
                functionUpdateData(null);
                return;
            }

            if (inputParameters == null)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "inputParameters is null.");
                functionUpdateData(null);
                return;
            }

            try
            {
                //Service URL
                var wepServiceUrl = ConfigurationService.GetContainer("Option").GetValue("quoteservice", (string)null);

                // Only the symbol comes from inputParameters. The product id is the same constant
                // GetHistoricalData sends, while uuid and quotetype come from configuration.
                var symbols = inputParameters.Symbols;
                var productid = Constants.ProductIdForActiveQuoteService;
                var uuid = ConfigurationService.GetContainer("Option").GetValue("uuid", string.Empty);
                // If the lookup falls back to this null default, string.Format writes it as
                // nothing and the query carries "quotetype=" with no value.
                var quoteType = ConfigurationService.GetContainer("Option").GetValue("quotetype", (string)null);

                // Create the request parameters
                var inputParams = string.Format("symbols={0}&productid={1}&uuid={2}&quotetype={3}", symbols, productid, uuid, quoteType);

                // Create the service URL
                var serviceUrl = string.Format("{0}?{1}", wepServiceUrl, inputParams);
                // As in GetHistoricalData, a missing configured URL yields a non-absolute string
                // that makes this constructor throw into the catch.
                var serviceUri = new Uri(serviceUrl);

                WebClient serviceClient = new WebClient();
                // Uses the same completion rules as GetHistoricalData: success is marshalled to
                // the UI thread, an error calls back directly, and a null result produces no
                // callback.
                serviceClient.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
                    {
                        if (e.Error == null)
                        {
                            if (e.Result != null)
                            {
                                var xmlString = e.Result;

                                DispatcherHelper.ExecuteOnUiThread(() => functionUpdateData(xmlString));
                            }
                        }
                        else
                        {
                            functionUpdateData(null);
                        }
                    };

                serviceClient.DownloadStringAsync(serviceUri);
            }
            catch (Exception ex)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), ex);
                functionUpdateData(null);
            }
        }

        /// <summary>
        /// Get List of Strike Prices
        /// </summary>
        /// <param name="functionUpdateData">Call back method to be invoked after getting the response from service call</param>
        /// <param name="symbol">Symbol for which strike prices are fetched</param>
        public void GetStrikePrices(Action<string> functionUpdateData, string symbol)
        {
            // The symbol here is a plain string rather than a Parameters instance, and the guard
            // after this one rejects an empty string as well as null.
            if (ConfigurationService == null)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "ConfigurationService is null.");
                functionUpdateData(null);
                return;
            }

            if (string.IsNullOrEmpty(symbol))
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), "symbol is null or empty.");
                functionUpdateData(null);
                return;
            }

            try
            {
                //Service URL
                var wepServiceUrl = ConfigurationService.GetContainer("Option").GetValue("quotechain", (string)null);
                // Strike prices use their own product id constant, separate from the one the other
                // two methods send.
                var productid = Constants.ProductIdForActiveQuoteServiceGetStrikePrices;
                var uuid = ConfigurationService.GetContainer("Option").GetValue("uuid", string.Empty);
                // The query below spells this parameter quoteType, while GetScriptData sends
                // quotetype. Each name goes out exactly as written.
                var quoteType = ConfigurationService.GetContainer("Option").GetValue("quotetype", (string)null);

                // Create the request parameters
                var inputParams = string.Format("symbols={0}&productid={1}&quoteType={2}&uuid={3}", symbol, productid, quoteType, uuid);

                // Create the service URL
                var serviceUrl = string.Format("{0}?{1}", wepServiceUrl, inputParams);
                var serviceUri = new Uri(serviceUrl);

                WebClient serviceClient = new WebClient();
                serviceClient.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
                    {
                        // A successful, non-null result is marshalled to the UI thread. An error
                        // calls back with null, and a null result leaves the caller with no callback.
                        if (e.Error == null && e.Result != null)
                        {
                            var xmlString = e.Result;

                            // The result is copied to a local before the UI-thread dispatch
                            // captures it.
                            DispatcherHelper.ExecuteOnUiThread(() => functionUpdateData(xmlString));
                        }
                        else if (e.Error != null)
                        {
                            functionUpdateData(null);
                        }
                    };

                serviceClient.DownloadStringAsync(serviceUri);
            }
            catch (Exception e)
            {
                // Synchronous failures, such as a missing configured URL, end here as a logged
                // exception and a null callback.
                IsolatedStorageLogger.Log(LogSeverity.Error, LoggerHelper.GetCurrentMethodFullName(), e);
                functionUpdateData(null);
            }
        } 
        #endregion
    }
    #endregion
}
