/*
 * Fetches option chain data for a symbol and the list of optionable symbols with GET requests
 * through a WebClient, passing the raw response text to a callback. Each method checks its
 * dependencies, reads an endpoint URL from the "Option" configuration container, builds the URI,
 * and starts an asynchronous download whose completion handler calls the callback. Success and
 * error results are invoked directly from the completion event, without DispatcherHelper. Guard
 * failures and synchronous exceptions call back null on the caller's thread. Log entries use fixed
 * method-name strings.
 */
using System;
using System.ComponentModel.Composition;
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
    #region NOTE: Implementation of IMloServices Interface for all MLO Services related REST calls

    /// <summary>
    /// Implementation of IMloServices Interface for all MLO Services related REST calls
    /// </summary>
    [Export(typeof(IMloServices))]
    public class MloServices : IMloServices
    {
        #region Imports

        /// <summary>
        /// ConfigurationService to get Service URL
        /// </summary>
        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        /// <summary>
        /// Logger
        /// </summary>
        [Import(typeof(IApplicationLogger))]
        public IApplicationLogger IsolatedStorageLogger { get; set; }

        #endregion Imports

        #region NOTE: Implementation of IMloServices Interface

        /// <summary>
        /// Method which make the service call to MLO Services to Get Option Chain Data for the passed in Symbol.
        /// </summary>
        /// <param name="functionUpdateData">Call back function to be invoked once options chain data is available</param>
        /// <param name="symbol">Symbol which needs quote to be fetched</param>
        public void GetOptionChainData(Action<string> functionUpdateData, string symbol)
        {
            // The configuration check comes first because the endpoint URL comes from
            // configuration. Like the other guards, it calls back synchronously before anything is
            // requested.
            if (ConfigurationService == null)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, "MloServices.GetOptionChainData", "ConfigurationService is null.");
                functionUpdateData(null);
                return;
            }

            // Both null and empty symbols are rejected before a URL is built.
            if (string.IsNullOrEmpty(symbol))
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, "MloServices.GetOptionChainData", "Symbol is null or empty.");
                functionUpdateData(null);
                return;
            }

            try
            {
                //Service URL
                var wepServiceUrl = ConfigurationService.GetContainer("Option").GetValue("optionschain", (string)null);

                // All three filter values come from Constants, so the symbol is the only value
                // that varies between calls.
                var filterDat = Constants.FilterDat;
                var moneyFilter = Constants.MoneyFilter;
                var additional = Constants.Additional;

                // Create the request parameters
                var inputParams = string.Format("symbols={0}&FILTER_DAT={1}&moneyFilter={2}&additional={3}", symbol, filterDat, moneyFilter, additional);

                // Create the service URL
                var serviceUrl = string.Format("{0}?{1}", wepServiceUrl, inputParams);
                // UriKind.RelativeOrAbsolute accepts a relative string. Unlike the absolute-only
                // constructors elsewhere, a missing configured URL does not throw here.
                var serviceUri = new Uri(serviceUrl, UriKind.RelativeOrAbsolute);

                WebClient serviceClient = new WebClient();

                // Error is checked before Result because reading Result on a failed download
                // throws. When there is no error but Result is null, no callback is made.
                serviceClient.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
                    {
                        if (e.Error == null)
                        {
                            if (e.Result != null)
                            {
                                // The result is passed straight through on the completion event's
                                // thread, not marshalled through DispatcherHelper.
                                functionUpdateData(e.Result);
                            }
                        }
                        else
                        {
                            functionUpdateData(null);
                        }
                    };

                // This returns immediately, and the callback fires later from the handler above.
                serviceClient.DownloadStringAsync(serviceUri);
            }
            catch (Exception ex)
            {
                // Synchronous failures are logged and reported as null, the same value used for
                // download errors.
                IsolatedStorageLogger.Log(LogSeverity.Error, "MloServices.GetOptionChainData", ex);
                functionUpdateData(null);
            }
        }

        /// <summary>
        /// Method which make the service call to MLO Services to Get Optionable.
        /// </summary>
        /// <param name="functionUpdateData">Function to be called After fetching Optionable.</param>
        public void GetOptionable(Action<string> functionUpdateData)
        {
            // This method takes no input, so configuration is the only precondition checked.
            if (ConfigurationService == null)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, "MloServices.GetOptionable", "ConfigurationService is null.");
                functionUpdateData(null);
                return;
            }

            try
            {
                //Service URL
                var wepServiceUrl = ConfigurationService.GetContainer("Option").GetValue("optionablesymbols", (string)null);

                // Formatting with a single placeholder returns the configured string unchanged, or
                // an empty string when the value is null.
                var serviceUrl = string.Format("{0}", wepServiceUrl);
                // As in GetOptionChainData, a relative or empty string is accepted here rather
                // than rejected.
                var serviceUri = new Uri(serviceUrl, UriKind.RelativeOrAbsolute);

                WebClient serviceClient = new WebClient();

                serviceClient.DownloadStringCompleted += delegate (object sender, DownloadStringCompletedEventArgs e)
                    {
                        if (e.Error == null)
                        {
                            if (e.Result != null)
                            {
                                // The raw response text goes to the callback directly on the
                                // completion event's thread.
                                functionUpdateData(e.Result);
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
                // Exceptions thrown before the download starts are logged and reported to the
                // caller as null.
                IsolatedStorageLogger.Log(LogSeverity.Error, "MloServices.GetOptionable", ex);
                functionUpdateData(null);
            }
        }


        #endregion
    }
    #endregion
}
