/*
 * Loads a user's saved custom market scans from a SOAP preference service and turns them into
 * CustomScan objects. Execute posts a fixed envelope that asks for ten preference codes,
 * CustomMarketScans1 through CustomMarketScans10. The response callback parses the reply and
 * completes the request in a finally block. The transport-error callback completes with a failure.
 * Parsing first looks for Error elements; if any exist it gathers their messages. Otherwise each
 * PERSON_PREFERENCES_ITEM holds JSON text in PREFERENCE_XML, which becomes one scan: its first
 * nested entry is the description and the later entries are fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Xml.Linq;
using System.Xml.XPath;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// One shared instance serves all importers of IEdbService.
    /// </summary>
    [Export(typeof(IEdbService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EdbService : BaseHttpService, IEdbService
    {

        #region Constants
        /// <summary>
        /// Response element names. Error and ErrorMessage are looked up under ErrorNamespace, and
        /// PERSON_PREFERENCES_ITEM and PREFERENCE_XML under Namespace.
        /// </summary>
        private const string ErrorTag = "Error";
        private const string ErrorMessageTag = "ErrorMessage";
        private const string PersonPreferencesItem = "PERSON_PREFERENCES_ITEM";
        private const string ValueTag = "PREFERENCE_XML";

        /// <summary>
        /// JSON property names read from each field entry. A show value of N hides that field.
        /// </summary>
        private const string OrderTag = "order";
        private const string SortOrderTag = "sortOrder";
        private const string MinValueTag = "minValue";
        private const string ShowTag = "show";
        private const string TypeValueTag = "typeValue";
        private const string ParamNameTag = "paramName";
        private const string FieldIDTag = "fieldID";
        private const string MaxValueTag = "maxValue";

        private const string CUSTOMSCAN_ENDPOINT = "EdbCustomScanPreferencesPassthroEndpoint";
        /// <summary>
        /// Preference items are looked up only in this namespace. Items in any other namespace are
        /// not found, which gives an empty but successful list.
        /// </summary>
        private XNamespace Namespace = "http://brokerage.tellevex.com/ns/edb/services/eDBIPC/2003-08";
        /// <summary>
        /// Error elements are matched in the same namespace the request's ServiceInputHeader
        /// declares.
        /// </summary>
        private XNamespace ErrorNamespace = "http://brokerage.tellevex.com/ns/fbc/messages/2003-08";
        #endregion

        /// <summary>
        /// The template is sent as is: this class never substitutes the USER_ID placeholder and
        /// never passes the text to string.Format. Ten preference codes are requested, one per
        /// saved scan slot.
        /// </summary>
        private const string CUSTOMSCAN_REQUEST_TEMPLATE = @"<?xml version='1.0' encoding='UTF-8'?>
                         <soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'
                                        xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'
                                        xmlns:xsd='http://www.w3.org/2001/XMLSchema'>
                                    <soap:Header>
                                           <ServiceInputHeader xmlns='http://brokerage.tellevex.com/ns/fbc/messages/2003-08'>
                                                <ServiceName>GET_PERSON_PREFERENCE_XMLS</ServiceName>
                                                <ConsumerRole>OLTX</ConsumerRole>
                                           </ServiceInputHeader>
                                    </soap:Header>
                                                  <soap:Body>
                                                        <GET_PERSON_PREFERENCE_XMLS xmlns='http://brokerage.tellevex.com/ns/edb/services/eDBIPCServices/2003-08'>
                                                         <USER_ID>${rt.az.uuid}</USER_ID>
                                                         <ID_TYPE>SID</ID_TYPE>
                                                         <REALM>RETAIL</REALM>
                                                         <PREFERENCE_NAME_LIST>
                                                         <PREFERENCE_NAME>
                                                               <APPLICATION_NM>MLO</APPLICATION_NM>
                                                               <PREFERENCE_NAME_CD>CustomMarketScans1</PREFERENCE_NAME_CD>
                                                        </PREFERENCE_NAME>
                                                          <PREFERENCE_NAME>
                                                                <APPLICATION_NM>MLO</APPLICATION_NM>
                                                                <PREFERENCE_NAME_CD>CustomMarketScans2</PREFERENCE_NAME_CD>
                                                      </PREFERENCE_NAME>
                                                    <PREFERENCE_NAME>
                                                               <APPLICATION_NM>MLO</APPLICATION_NM>
                                                               <PREFERENCE_NAME_CD>CustomMarketScans3</PREFERENCE_NAME_CD>
                                                    </PREFERENCE_NAME>
                                                    <PREFERENCE_NAME>
                                                              <APPLICATION_NM>MLO</APPLICATION_NM>
                                                              <PREFERENCE_NAME_CD>CustomMarketScans4</PREFERENCE_NAME_CD>
                                                    </PREFERENCE_NAME>
                                                    <PREFERENCE_NAME>
                                                            <APPLICATION_NM>MLO</APPLICATION_NM>
                                                            <PREFERENCE_NAME_CD>CustomMarketScans5</PREFERENCE_NAME_CD>
                                                    </PREFERENCE_NAME>
                                                    <PREFERENCE_NAME>
                                                            <APPLICATION_NM>MLO</APPLICATION_NM>
                                                            <PREFERENCE_NAME_CD>CustomMarketScans6</PREFERENCE_NAME_CD>
                                                    </PREFERENCE_NAME>
                                                    <PREFERENCE_NAME>
                                                             <APPLICATION_NM>MLO</APPLICATION_NM>
                                                             <PREFERENCE_NAME_CD>CustomMarketScans7</PREFERENCE_NAME_CD>
                                                     </PREFERENCE_NAME>
                                                     <PREFERENCE_NAME>
                                                             <APPLICATION_NM>MLO</APPLICATION_NM>
                                                             <PREFERENCE_NAME_CD>CustomMarketScans8</PREFERENCE_NAME_CD>
                                                    </PREFERENCE_NAME>
                                                    <PREFERENCE_NAME>
                                                            <APPLICATION_NM>MLO</APPLICATION_NM>
                                                            <PREFERENCE_NAME_CD>CustomMarketScans9</PREFERENCE_NAME_CD>
                                                    </PREFERENCE_NAME>
                                                   <PREFERENCE_NAME>
                                                            <APPLICATION_NM>MLO</APPLICATION_NM>
                                                            <PREFERENCE_NAME_CD>CustomMarketScans10</PREFERENCE_NAME_CD>
                                                 </PREFERENCE_NAME>
                                                 </PREFERENCE_NAME_LIST>
                                               </GET_PERSON_PREFERENCE_XMLS>
                                       </soap:Body>
                          </soap:Envelope>";

        private ILog _logger;


        [ImportingConstructor]
        public EdbService([Import] IConfiguration configuration, [Import] ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The request's EdbPreferenceType parameter is not read, so every call sends the same
        /// template. Nothing here catches exceptions, so one thrown by the endpoint lookup or
        /// Update reaches the caller and does not complete the request.
        /// </summary>
        public void Execute(Request<EdbPreferenceType, ResponseWrapper<List<CustomScan>>> request)
        {

            var templateValues = new Dictionary<string, object>();
            templateValues.Add("REQUEST_XML", CUSTOMSCAN_REQUEST_TEMPLATE);

            Update(_endpoints[CUSTOMSCAN_ENDPOINT], request, templateValues, LoadEdbResponseAsync, HandleEdbExceptionAsync);
        }

        /// <summary>
        /// Completion callback. The finally block calls InvokeComplete once on this path, whether
        /// parsing succeeds, records a service error or throws.
        /// </summary>
        private void LoadEdbResponseAsync(
            HttpServiceContext<EdbPreferenceType, ResponseWrapper<List<CustomScan>>> asyncContext)
        {

            XDocument xmlData = null;

            var customResponse = new ResponseWrapper<List<CustomScan>>(_logger);

            try
            {
                xmlData = asyncContext.Context.XmlData;

                ParseCustomScan(xmlData, customResponse);
            }
            catch (Exception ex)
            {
                // ParseCustomScan catches its own exceptions, including the one a null XmlData
                // causes there. This catch mainly sees failures from reading asyncContext.Context,
                // and in that case xmlData is still null.
                if (xmlData == null)
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), String.Format("Failed to read Custom Scan - empty data set was received"));
                }
                else
                {
                    _logger.Error(MethodBase.GetCurrentMethod(), String.Format("Failed to read Custom Scan {0}", ex.StackTrace));
                }
                customResponse.Status = ResponseStatusCode.Failure;
            }
            finally
            {
                asyncContext.Request.InvokeComplete(customResponse);
            }
        }

        /// <summary>
        /// Fills response in place. With any Error element it sets Failure and gathers the
        /// messages. Otherwise it sets Success and a list of scans, which may be empty. Bad JSON,
        /// unparsable numbers or any other exception are logged and set Failure without assigning
        /// Response.
        /// </summary>
        private void ParseCustomScan(XDocument xmlData, ResponseWrapper<List<CustomScan>> response)
        {
            try
            {

                // The Select is an identity projection. Any() only tests whether at least one
                // Error element exists anywhere in the document.
                var errorElements = xmlData.Descendants(ErrorNamespace + ErrorTag).Select(element => element);


                if (errorElements.Any())
                {
                    var errorMessages = xmlData.Descendants(ErrorNamespace + ErrorMessageTag).Select(message => message.Value);

                    // Each message gets a leading newline, so two messages A and B give newline,
                    // A, newline, B. If ErrorMessage was null, += treats it as empty.
                    foreach (string errMsg in errorMessages)
                    {
                        response.ErrorMessage += Environment.NewLine + errMsg;
                    }

                    _logger.Error(MethodBase.GetCurrentMethod(), response.ErrorMessage);
                    response.Status = ResponseStatusCode.Failure;
                }
                else
                {

                    var customScanList = new List<CustomScan>();
                    // An item without a PREFERENCE_XML element, or with blank text, is skipped
                    // silently, so an unused slot does not fail the response.
                    foreach (XElement preference in xmlData.Descendants(Namespace + PersonPreferencesItem))
                    {
                        if (preference != null && preference.Element(Namespace + ValueTag) != null)
                        {
                            string jsonData = preference.Element(Namespace + ValueTag).Value;
                            if (!string.IsNullOrWhiteSpace(jsonData))
                            {
                             
                                    // Malformed JSON makes JObject.Parse throw, which fails the
                                    // whole response instead of skipping one scan.
                                    JObject scanJson = JObject.Parse(jsonData);

                                    // These checks need a first property whose value has children.
                                    // For {"Gaps":["Looks for gaps",{...},{...}]}, First is the
                                    // Gaps property, its one child is the array, and the array's
                                    // elements become scanEntries. A value with no children, such
                                    // as a plain string, is skipped without error.
                                    if (scanJson.First != null)
                                        if (scanJson.First.Children().Count() != 0)
                                            if (scanJson.First.Children().First() != null)
                                                if (scanJson.First.Children().First().Children().Count() != 0)
                                                {
                                                    JEnumerable<JToken> scanEntries = scanJson.First.Children().First().Children();
                                                    string name = scanJson.First.Children().First().Path;
                                                    // Entry 0 is the description. For a JSON string,
                                                    // ToString gives the bare text, so "Looks for gaps"
                                                    // becomes Looks for gaps.
                                                    JToken description = scanEntries.ElementAt(0);

                                                    // The name is the JSON path of the property's value.
                                                    // For a plain name such as Gaps that is just Gaps,
                                                    // but a name with spaces comes back in bracket path
                                                    // form.
                                                    Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.CustomScan customScan = new BusinessObjects.CustomScan(name.ToString(), description.ToString() );

                                                    // Fields start at index 1 because index 0 was used
                                                    // as the description.
                                                    for (int entryIndex = 1; entryIndex < scanEntries.Count(); entryIndex++)
                                                    {
                                                        string show = (string)scanEntries.ElementAt(entryIndex).SelectToken(ShowTag);
                                                        // A missing show token casts to null and so counts
                                                        // as shown. Only an exact uppercase N hides a field.
                                                        if (show != "N")
                                                        {
                                                            string minText = (string)scanEntries.ElementAt(entryIndex).SelectToken(MinValueTag);
                                                            string maxText = (string)scanEntries.ElementAt(entryIndex).SelectToken(MaxValueTag);

                                                            string order = (string)scanEntries.ElementAt(entryIndex).SelectToken(OrderTag);
                                                            string sortOrder = (string)scanEntries.ElementAt(entryIndex).SelectToken(SortOrderTag);
                                                            double? minValue;
                                                            if (string.IsNullOrWhiteSpace(minText) == true)
                                                                minValue = null;
                                                            else
                                                                minValue = Convert.ToDouble(minText);
                                                            string typevalue = (string)scanEntries.ElementAt(entryIndex).SelectToken(TypeValueTag);
                                                            string paramname = (string)scanEntries.ElementAt(entryIndex).SelectToken(ParamNameTag);
                                                            string fieldid = (string)scanEntries.ElementAt(entryIndex).SelectToken(FieldIDTag);

                                                            double? maxValue;
                                                            if (string.IsNullOrWhiteSpace(maxText) == true)
                                                                maxValue = null;
                                                            else
                                                                maxValue = Convert.ToDouble(maxText);

                                                            // Arguments follow the constructor's order, with
                                                            // minValue third and maxValue last.
                                                            Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.CustomScan.CustomScanField customScanField = new BusinessObjects.CustomScan.CustomScanField(order, sortOrder, minValue, typevalue, paramname, fieldid, maxValue);

                                                            customScan.ScanFieldList.Add(customScanField);
                                                        }
                                                    }
                                                    // A scan with only a description, or with every
                                                    // field hidden, is still added with an empty field
                                                    // list.
                                                    customScanList.Add(customScan);

                                                }
                            }
                        }

                    }
                    response.Response = customScanList;
                    response.Status = ResponseStatusCode.Success;
                }
            }
            catch (Exception ex)
            {
                // An exception here drops every scan parsed so far, because Response is assigned
                // only after the loop finishes.
                Logger.Error(MethodBase.GetCurrentMethod(),
                                                    String.Format("Error in Parsing Response"));

                Logger.Error(MethodBase.GetCurrentMethod(),
                                                    String.Format("Failed to read Custom Scan {0}", ex.StackTrace));
                response.Status = ResponseStatusCode.Failure;
            }
        }

        /// <summary>
        /// Transport-error callback. It completes with a failure and sets no Response or
        /// ErrorMessage, since no document was received to parse.
        /// </summary>
        private void HandleEdbExceptionAsync(
            HttpServiceContext<EdbPreferenceType, ResponseWrapper<List<CustomScan>>> asyncContext)
        {
            _logger.Error(MethodBase.GetCurrentMethod(), "Error in Custom Scan request");

            asyncContext.Request.InvokeComplete(new ResponseWrapper<List<CustomScan>>(null) { Status = ResponseStatusCode.Failure });
        }

    }
}
