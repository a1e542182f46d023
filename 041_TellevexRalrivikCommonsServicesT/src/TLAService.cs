/*
 * Fetches tax lot history for one security and a set of accounts from a REST endpoint and hands
 * the parsed lots to callbacks. GetTLAData validates the request, checks login through the
 * optional cookie service, builds a GET query string and starts an asynchronous download. When the
 * download finishes, the handler strips namespaces from the XML, deserializes each taxLot element
 * into a TaxLot and reports the list through onCompleted. Any parse or download failure is
 * reported through onError rather than thrown. Validation errors are the exception: they throw
 * synchronously before any request is made.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.ComponentModel.Composition;

using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Services.Cookie;

namespace Tellevex.Ralrivik.Commons.Services.TLA
{
    [ExportService(typeof(ITLAService), Name = "Default")]
    public class TLAService : ITLAService
    {
        /// <summary>
        /// Placeholders: {0} endpoint, {1} start date, {2} end date, {3} security type, {4}
        /// SecurityId as CUSIP, {5} max rows, {6} comma-joined accounts. The other parameters are
        /// fixed for every request.
        /// </summary>
        private const string QueryStringFormat = "{0}/ftgw/fbc/ofaccounts/rest/retrieveTaxLotHistory?" +
"RequestLoggingLevel=DEBUG&TimeoutMillis=30000&ReturnPerfStats=true&MockUpdate=false&" +
"OperationName=RetrieveTaxLotHistory&SessionId=6&From=ATP&Version=1.0&" +
"CustomerType=S&SourceSystemCode=B&StartDate={1}&EndDate={2}&SecurityType={3}&" +
"CUSIP={4}&ExcludeOutOfBalance=Y&ExcludeSuppressed=Y&FixedIncomeAdjusted=N&" +
"IncludeNonReportableEvents=N&MaxRowsReturn={5}&AccountNumbers={6}";

        /// <summary>
        /// AllowDefault lets composition succeed without a cookie service, leaving this property
        /// null.
        /// </summary>
        [Import(typeof(ICookieService), AllowRecomposition = true, AllowDefault = true)]
        public ICookieService CookieService { get; set; }

        public void GetTLAData(TLARequest request, Action<List<TaxLot>> onCompleted, Action<TLAError> onError)
        {
            // Throws ArgumentException to the caller; onError is not used for bad input.
            Validate(request);

            // If CookieService is available and user is not logged in already report an error
            if (CookieService != null && !CookieService.IsLoggedIn())
            {
                if (onError != null)
                    onError(new TLAError("User not logged in."));
                return;
            }

            // Both dates use the yyyy-MM-dd form, and SecurityType is sent as its enum name.
            var queryString = string.Format(QueryStringFormat, request.EndPoint,
    request.StartDate.ToString("yyyy-MM-dd"), request.EndDate.ToString("yyyy-MM-dd"), request.SecurityType.ToString(),
    request.SecurityId, request.MaxCount, FormatAccountList(request.Accounts));

            var query = new WebClient();
            CookieService.SetCookies(query, new Uri(queryString));

            XmlReader reader = null;

            // Declared as null first so the lambda can refer to itself when unsubscribing in the
            // finally block.
            DownloadStringCompletedEventHandler handler = null;
            handler = (sender, downloadEvent) =>
            {
                try
                {
                    // Remove all namespaces from the result xml
                    reader = XmlReader.Create(new StringReader(downloadEvent.Result.Trim()));
                    var root = XDocument.Load(reader);

                    // After namespaces are removed, the local names used in Descendants and
                    // Element below can match.
                    root.Root.RemoveNamespaces();
                    root.Root.Trim(true);
                    root.Root.RemoveEmptyElements(true);

                    // Only the first output element is read; without one, onError gets "Invalid
                    // xml format.".
                    var resultRoot = root.Root.Descendants("retrieveTaxLotHistoryOutput").FirstOrDefault();
                    if (resultRoot != null)
                    {
                        var taxLotLines = resultRoot.Descendants("taxLot");

                        var taxLots = new List<TaxLot>();
                        var serializer = new XmlSerializer(typeof(TaxLot));
                        foreach (var taxLine in taxLotLines)
                        {
                            // Each element is deserialized on its own, reusing one serializer for
                            // all of them.
                            var taxLot = (TaxLot)serializer.Deserialize(taxLine.CreateReader());
                            // Set from the raw element: true only when netRealizedGainLoss exists
                            // and has non-whitespace text.
                            taxLot.IsNetRealizedGainLossSpecified = IsNetRealizedGainLossSpecified(taxLine);
                            taxLots.Add(taxLot);
                        }

                        if (onCompleted != null)
                            onCompleted(taxLots);
                    }
                    else
                    {
                        if (onError != null)
                            onError(new TLAError("Invalid xml format."));
                    }
                }
                catch (Exception)
                {
                    if (onError != null)
                        onError(new TLAError("Failed to get TLA data. "));
                }
                finally
                {
                    if (reader != null)
                        reader.Close();

                    // Unsubscribing keeps the handler from running again if this WebClient is
                    // reused.
                    query.DownloadStringCompleted -= handler;
                }
            };

            query.DownloadStringCompleted += handler;
            query.DownloadStringAsync(new Uri(queryString));
        }

        private bool IsNetRealizedGainLossSpecified(XElement element)
        {
            var netRealizedLossGains = element.Element("netRealizedGainLoss");
            return netRealizedLossGains != null && !string.IsNullOrWhiteSpace(netRealizedLossGains.Value);
        }

        private static void Validate(TLARequest request)
        {
            if (string.IsNullOrWhiteSpace(request.EndPoint))
                throw new ArgumentException("Invalid EndPoint. You must pass a value for the endpoint.");

            if (string.IsNullOrWhiteSpace(request.ProductId))
                throw new ArgumentException("Invalid ProductId. You must pass a value for the productid.");

            if (string.IsNullOrWhiteSpace(request.SecurityId))
                throw new ArgumentException("Invalid CUSIP. You must pass a value for the CUSIP.");

            // At least one account is required, since the query needs a non-empty AccountNumbers
            // list.
            if (request.Accounts == null || request.Accounts.Count <= 0)
                throw new ArgumentException("No acount available. You must at least pass one account.");
        }

        /// <summary>
        /// Joins with commas and no spaces, so ["A1","B2"] becomes "A1,B2"; the first flag keeps a
        /// comma from leading the result.
        /// </summary>
        private static string FormatAccountList(IList<string> accounts)
        {
            var joined = new StringBuilder();

            var first = true;
            foreach (var account in accounts)
            {
                if (!first)
                    joined.Append(",");

                joined.Append(account);
                first = false;
            }

            return joined.ToString();
        }
    }
}
