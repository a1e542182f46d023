/*
 * Sends two kinds of requests to HTTP endpoints: option statistics for one symbol, and filter
 * results either for a stored scan id or for a custom scan posted as XML. Each Execute fills a
 * placeholder dictionary (the token plus request values) and passes it to the base Update with an
 * endpoint looked up by name, a success callback and an error callback. Success callbacks parse
 * the XML with parsers created in the constructor and set Success or Error status on a
 * ResponseWrapper. Error callbacks log a fixed message. Each callback ends by calling
 * InvokeComplete on the request.
 */
#region

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;

#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices {
    public class LiveVolAdaptor : BaseHttpService,
        IService<OptionStatisticsRequest, ResponseWrapper<OptionStatistics>>,
        IService<FilterRequest, ResponseWrapper<List<FilterQuoteItem>>> {
        /// <summary>
        /// These names are keys into _endpoints, so the configured endpoint entries must use the
        /// same spelling.
        /// </summary>
        private const string OptionStatisticsEndpointName = "OptionStatisticsEndpoint";
        private const string FilterOptionsEndpointName = "OptionFiltersEndpoint";

        private const string PreviewScanEndPointName = "PreviewScanEndPoint";
        /// <summary>
        /// {0} is the escaped scan name and {1} is the concatenation of every field element built
        /// from the field template below.
        /// </summary>
        private const string PREVIEWSCAN_XML_TEMPLATE = "<scan><scan_name>{0}</scan_name>{1}</scan>";
        /// <summary>
        /// Placeholders are name, display name, sort, min and max in that order; visible is always
        /// 1.
        /// </summary>
        private const string PREVIEWSCAN_XML_TEMPLATE_FIELDS =
            "<field><name>{0}</name><display_name>{1}</display_name><sort>{2}</sort><filter><min>{3}</min><max>{4}</max></filter><visible>1</visible></field>";

        /// <summary>
        /// Read from the "token" entry of the "LiveVol" configuration section; TryGetValue leaves
        /// it null when the entry is absent, and it is then sent as-is in every request.
        /// </summary>
        private string _token;

        private IResponseParser<XDocument, OptionStatistics> _optionStatisticsParser;
        private IResponseParser<XDocument, List<FilterQuoteItem>> _filterOptionsParser;

        public LiveVolAdaptor(IConfiguration configuration, ILog logger) : base(configuration, logger) {
            _optionStatisticsParser = ClassFactory.CreateInstance<IResponseParser<XDocument, OptionStatistics>>();
            _filterOptionsParser = ClassFactory.CreateInstance<IResponseParser<XDocument, List<FilterQuoteItem>>>();
            var config = configuration.GetDictionary("LiveVol");
            config.TryGetValue("token", out _token);
        }

        #region IService members
        /// <summary>
        /// Fills the TOKEN and SYMBOL placeholders of the statistics endpoint; the reply arrives
        /// through ProcessOptionStatisticsResponse or HandleOptionStatisticsExceptionResponse.
        /// </summary>
        public void Execute(Request<OptionStatisticsRequest, ResponseWrapper<OptionStatistics>> request) {
            Dictionary<string, object> values = new Dictionary<string, object> {
                { "TOKEN", _token }, { "SYMBOL", request.RequestParams.Symbol }
            };
            Update(_endpoints[OptionStatisticsEndpointName], request, values, ProcessOptionStatisticsResponse,
                HandleOptionStatisticsExceptionResponse, "");

        }

        /// <summary>
        /// Returns null for a null scan, and an empty string if building throws, for example on a
        /// null field list or null SortOrder.
        /// </summary>
        private string GetPreviewScanRequestTemplate(BusinessObjects.CustomScan customscan) {
            string requestXML = null;
            StringBuilder scanFields = null;

            try {
                if (customscan != null) {
                    scanFields = new StringBuilder();
                    for (int fieldId = 0; fieldId < customscan.ScanFieldList.Count; fieldId++) {
                        BusinessObjects.CustomScan.CustomScanField scanfield = customscan.ScanFieldList[fieldId];
                        // Example: FieldID "iv", ParamName "IV", SortOrder "D", min 10, max 20
                        // gives
                        // <field><name>iv</name><display_name>IV</display_name><sort>DESC</sort><filter><min>10</min><max>20</max></filter><visible>1</visible></field>.
                        // "A" maps to ASC and any other sort code to an empty sort. Min and max
                        // are formatted with their own ToString without escaping.
                        scanFields.Append(string.Format(PREVIEWSCAN_XML_TEMPLATE_FIELDS,
                            EscapeXmlText(scanfield.FieldID),
                            EscapeXmlText(scanfield.ParamName),
                            scanfield.SortOrder.Equals("D") ? "DESC" : (scanfield.SortOrder.Equals("A")) ? "ASC" : string.Empty,
                            scanfield.MinValue, scanfield.MaxValue));
                    }
                    requestXML = string.Format(PREVIEWSCAN_XML_TEMPLATE, EscapeXmlText(customscan.Name), scanFields.ToString());

                }
            }
            catch (Exception ex) {
                Logger.Error(MethodInfo.GetCurrentMethod(), "Error creating request template", ex);
                // The empty string, not null, is what reaches the REQUEST_XML placeholder after a
                // failure.
                requestXML = string.Empty;
            }

            return requestXML;
        }

        /// <summary>
        /// XText.ToString escapes markup characters in text, so "A&amp;B" becomes "A&amp;amp;B";
        /// null and empty input both give an empty string.
        /// </summary>
        private static string EscapeXmlText(object value) {
            string text = value == null ? null : value.ToString();
            return string.IsNullOrEmpty(text) ? string.Empty : new XText(text).ToString();
        }

        private void ProcessOptionStatisticsResponse(HttpServiceContext<OptionStatisticsRequest, ResponseWrapper<OptionStatistics>> asyncContext) {
            ResponseWrapper<OptionStatistics> response = new ResponseWrapper<OptionStatistics>(null);

            // A null result from the parser is treated as a parse failure rather than an empty
            // answer.
            OptionStatistics options = _optionStatisticsParser.ParseResponse(asyncContext.Context.XmlData);
            if (options != null) {
                response.Status = ResponseStatusCode.Success;
                response.Response = options;
            }
            else {
                response.Status = ResponseStatusCode.Error;
                response.ErrorMessage = "Unable to parse response.";
            }

            // Completes the request whether parsing succeeded or not.
            asyncContext.Request.InvokeComplete(response);
        }

        /// <summary>
        /// Logs only a fixed message; nothing from asyncContext is included in the log or the
        /// wrapper.
        /// </summary>
        protected void HandleOptionStatisticsExceptionResponse(
            HttpServiceContext<OptionStatisticsRequest, ResponseWrapper<OptionStatistics>> asyncContext) {
            ResponseWrapper<OptionStatistics> exceptionResponse = new ResponseWrapper<OptionStatistics>(null) {
                Status = ResponseStatusCode.Error,
                ErrorMessage = "Error in Options Statistics response."
            };

            Logger.Error(MethodInfo.GetCurrentMethod(), exceptionResponse.ErrorMessage);

            // Invoke completion calback
            asyncContext.Request.InvokeComplete(exceptionResponse);
        }



        /// <summary>
        /// Without a custom scan the stored scan id from RequestSymbol is queried. Otherwise the
        /// scan is serialized to XML and sent to the preview scan endpoint. Both branches share
        /// ProcessFilterOptionsResponse because both return FilterQuoteItem lists, while their
        /// separate error handlers log distinct messages.
        /// </summary>
        public void Execute(Request<FilterRequest, ResponseWrapper<List<FilterQuoteItem>>> request) {

            //Check which API to call - Filter Options or Run Custom Scan
            if (request.RequestParams.CustomScan == null) {

                Dictionary<string, object> values = new Dictionary<string, object> {
                { "TOKEN", _token }, { "SCANID", request.RequestParams.RequestSymbol }
                };
                Update(_endpoints[FilterOptionsEndpointName], request, values, ProcessFilterOptionsResponse,
                    HandleFilterOptionsExceptionResponse, "");
            }
            else {
                // CustomScan is non-null here, so the result is the XML or, on failure, an empty
                // string, and the request is still sent.
                string requestXML = GetPreviewScanRequestTemplate(request.RequestParams.CustomScan);

                Dictionary<string, object> values = new Dictionary<string, object> {
                    { "TOKEN", _token }, { "REQUEST_XML", requestXML }
                };
                Update(_endpoints[PreviewScanEndPointName], request, values, ProcessFilterOptionsResponse,
                    HandlePreviewScanExceptionResponse, "");

            }
        }


        private void ProcessFilterOptionsResponse(HttpServiceContext<FilterRequest, ResponseWrapper<List<FilterQuoteItem>>> asyncContext) {
            ResponseWrapper<List<FilterQuoteItem>> response = new ResponseWrapper<List<FilterQuoteItem>>(null);

            // Serves both the stored-scan and preview-scan replies, so the parser must accept both
            // response formats.
            List<FilterQuoteItem> options = _filterOptionsParser.ParseResponse(asyncContext.Context.XmlData);
            if (options != null) {
                response.Status = ResponseStatusCode.Success;
                response.Response = options;
            }
            else {
                response.Status = ResponseStatusCode.Error;
                response.ErrorMessage = "Unable to parse response.";
            }

            asyncContext.Request.InvokeComplete(response);
        }

        //Asynchronous error response handler
        protected void HandleFilterOptionsExceptionResponse(
            HttpServiceContext<FilterRequest, ResponseWrapper<List<FilterQuoteItem>>> asyncContext) {
            // Same shape as the statistics error wrapper, with a message naming the filter call.
            ResponseWrapper<List<FilterQuoteItem>> exceptionResponse = new ResponseWrapper<List<FilterQuoteItem>>(null) {
                Status = ResponseStatusCode.Error,
                ErrorMessage = "Error in Filter Options response."
            };

            Logger.Error(MethodInfo.GetCurrentMethod(), exceptionResponse.ErrorMessage);

            // Invoke completion calback
            asyncContext.Request.InvokeComplete(exceptionResponse);
        }

        //Asynchronous error response handler
        protected void HandlePreviewScanExceptionResponse(
            HttpServiceContext<FilterRequest, ResponseWrapper<List<FilterQuoteItem>>> asyncContext) {
            // Used only for the custom scan branch, so this message marks failures of the preview
            // scan endpoint.
            ResponseWrapper<List<FilterQuoteItem>> exceptionResponse = new ResponseWrapper<List<FilterQuoteItem>>(null) {
                Status = ResponseStatusCode.Error,
                ErrorMessage = "Error in Preview Scan response."
            };

            Logger.Error(MethodInfo.GetCurrentMethod(), exceptionResponse.ErrorMessage);

            // Invoke completion calback
            asyncContext.Request.InvokeComplete(exceptionResponse);
        }


        #endregion
    }
}
