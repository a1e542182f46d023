/*
 * Fetches an account list and per-account options summaries as raw strings from service URLs read
 * from the "Option" configuration container. The results go back through a callback that the
 * caller supplies. MEF supplies a logger and an optional configuration service. Each method checks
 * its inputs, adds the product id as a query parameter, starts an asynchronous WebClient download,
 * and passes either the response text or null to the callback. Callers must treat null as failure.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.OptionsCalculator.Common.Services;
using Tellevex.Ralrivik.Commons.Services.Logging;
using Tellevex.OptionsCalculator.Services.Interface;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.OptionsCalculator.Common.Models;
using Tellevex.OptionsCalculator.Services.Models;
using System.Net;

namespace Tellevex.OptionsCalculator.Services
{
    /// <summary>
    /// Exported as IOltxServices, so consumers get it through the interface, and composition fills
    /// both imported properties before any method runs.
    /// </summary>
    [Export(typeof(IOltxServices))]
    public class OltxServices : IOltxServices
    {
        [Import(typeof(IApplicationLogger))]
        public IApplicationLogger IsolatedStorageLogger { get; set; }

        /// <summary>
        /// AllowDefault lets composition succeed without a configuration service, which leaves this
        /// null, so each method checks for null first.
        /// </summary>
        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        public void GetAccountList(Action<string> functionUpdateData)
        {
            if (ConfigurationService == null)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, "OltxServices.GetAccountList", "ConfigurationService is null.");
                functionUpdateData(null);
                return;
            }
            try
            {
                // A missing key yields an empty string, so the URL becomes "?PRODUCT=…", which new
                // Uri rejects as a relative URI; the catch below then reports null.
                var baseUrl = ConfigurationService.GetContainer("Option").GetValue<string>("accountlistservice", string.Empty);
                var productid = Tellevex.OptionsCalculator.Common.Models.Constants.ProductIdForOltxService;
                var requestParam = string.Format("PRODUCT={0}", productid);

                string url = string.Format("{0}?{1}", baseUrl, requestParam);
                Uri getAccListUri = new Uri(url);

                WebClient clientDownLoadXml = new WebClient();
                // The handler runs when the download completes. Errors send null to the callback,
                // and non-null results send the text, so a successful null result triggers no call
                // at all.
                clientDownLoadXml.DownloadStringCompleted += (sender, e) =>
                {
                    if (e.Error == null)
                    {
                        if (e.Result != null)
                        {
                            functionUpdateData(e.Result);                            
                        }
                    }
                    else
                    {
                        functionUpdateData(null);
                    }
                };
                // Returns at once; on this path the callback runs only from the completion
                // handler.
                clientDownLoadXml.DownloadStringAsync(getAccListUri);
            }
            catch (Exception ex)
            {
                // Failures while building the URI or starting the request are logged, and null is
                // passed to the callback before the method returns.
                IsolatedStorageLogger.Log(LogSeverity.Error, "OltxServices.GetAccountList", ex);                
                functionUpdateData(null);
            }
        }

        public void GetOptionsSummuryForAccount(Action<string> functionUpdateData, string accountNumber)
        {
            if (ConfigurationService == null)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, "OltxServices.GetOptionsSummuryForAccount", "ConfigurationService is null.");
                functionUpdateData(null);
                return;
            }

            // Rejected before any URL is built, so the service is never asked about a blank
            // account.
            if (string.IsNullOrEmpty(accountNumber))
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, "OltxServices.GetOptionsSummuryForAccount", "accountNumber is null or empty.");
                functionUpdateData(null);
                return;
            }

            try
            {
                var baseUrl = ConfigurationService.GetContainer("Option").GetValue<string>("optionssummaryservice", string.Empty);
                var productid = Tellevex.OptionsCalculator.Common.Models.Constants.ProductIdForOltxService;
                // The account number is inserted as given, e.g. "ACCOUNT=123&PRODUCT=" followed by
                // the product id.
                var requestParam = string.Format("ACCOUNT={0}&PRODUCT={1}", accountNumber, productid);

                string url = string.Format("{0}?{1}", baseUrl, requestParam);
                Uri getAccListUri = new Uri(url);

                WebClient clientDownLoadXml = new WebClient();
                // Uses the same completion rules as the account list request.
                clientDownLoadXml.DownloadStringCompleted += (sender, e) =>
                {
                    if (e.Error == null)
                    {
                        if (e.Result != null)
                        {
                            functionUpdateData(e.Result);                            
                        }
                    }
                    else
                    {
                        functionUpdateData(null);
                    }
                };
                clientDownLoadXml.DownloadStringAsync(getAccListUri);
            }
            catch (Exception ex)
            {
                IsolatedStorageLogger.Log(LogSeverity.Error, "OltxServices.GetOptionsSummuryForAccount", ex);               
                functionUpdateData(null);
            }
        }
    }
}
