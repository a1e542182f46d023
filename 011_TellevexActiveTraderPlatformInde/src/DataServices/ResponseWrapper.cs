namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Extensions;
    using Tellevex.Kali.Common.Abstractions;
    using global::System.Xml.Linq;
    using Microsoft.Utility;

    /// <summary>
    /// Represents the Response structure for all mailbox operations
    /// </summary>
    /// <typeparam name="T">Actual Response type</typeparam>
    public class ResponseWrapper<T>
    {
        /// <summary>
        /// Status code element name
        /// </summary>
        private const string TxnStatusTag = "txnStatus";

        /// <summary>
        /// Error message element name
        /// </summary>
        private const string ErrorMessageTag = "errorMsgs";

        /// <summary>
        /// Information message element name
        /// </summary>
        private const string InformationMessageTag = "informationMsgs";

        /// <summary>
        /// Warning message element name
        /// </summary>
        private const string WarningMessageTag = "warningMsgs";

        /// <summary>
        /// Actual messages
        /// </summary>
        private const string MessageTag = "message";

        /// <summary>
        /// Psl response tag
        /// </summary>
        private const string PslResponeTag = "PSL_RESPONSE";

        /// <summary>
        /// Psl transaction status tag
        /// </summary>
        private const string PslStatusTag = "PSL_STATUS";

        /// <summary>
        /// Psl transaction error message tag
        /// </summary>
        private const string PslErrorTag = "PSL_ERROR";

        /// <summary>
        /// Namespace used for parsing the Error Statuses
        /// </summary>
        private static XNamespace StatusNamespace = "http://xmlns.tellevex.com/ralrivik/at/status/2009/12";

        /// <summary>
        /// Logger instance
        /// </summary>
        private ILog _logger;

        /// <summary>
        /// Initializes a new instance of the ResponseWrapper class
        /// </summary>
        /// <param name="logger">Logger instance</param>
        [ImportingConstructor]
        public ResponseWrapper([Import] ILog logger = null)
        {
            this._logger = logger;
        }

        /// <summary>
        /// Gets or sets response status
        /// </summary>
        public ResponseStatusCode Status { get; set; }

        /// <summary>
        /// Gets or sets actual response
        /// </summary>
        public T Response { get; set; }

        /// <summary>
        /// Gets or sets error message
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets warning message
        /// </summary>
        public string WarningMessage { get; set; }

        /// <summary>
        /// Gets or sets information message
        /// </summary>
        public string InfoMessage { get; set; }

        /// <summary>
        /// Gets or sets Psl Error message
        /// </summary>
        public string PslErrorMessage { get; set; }

        /// <summary>
        /// Parses the status code from Xml into a ResposeStatusCode enum
        /// </summary>
        /// <param name="xmlData">Xml structure</param>
        /// <param name="rootNameSpace">Root namespace associated with the response XML</param>
        /// <param name="requestName">Request name</param>
        /// <returns>ResposeStatusCode enum value</returns>
        public ResponseStatusCode ParseStatus(XDocument xmlData, XNamespace rootNameSpace, string requestName)
        {
            // Status starts as Success and moves to Failure only on a null document, a non-empty
            // error message or an exception. Warnings and info messages never change it.
            try
            {
                this.Status = ResponseStatusCode.Success;
                if (xmlData == null)
                {
                    // A null document is a failure. The message properties keep whatever an
                    // earlier call on this instance left in them.
                    this.Status = ResponseStatusCode.Failure;
                    this._logger?.Info(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Request name: {0} - XML missing data", requestName));
                    return this.Status;
                }

                // The txnStatus element is matched in the caller's namespace, while the message
                // elements use the fixed status namespace. Only the first errorMsgs block is read,
                // with HTML tags stripped. If no element matches, the result is null and the reply
                // still counts as success.
                this.ErrorMessage = xmlData.Descendants(rootNameSpace + ResponseWrapper<T>.TxnStatusTag)
                        .Descendants(ResponseWrapper<T>.StatusNamespace + ResponseWrapper<T>.ErrorMessageTag)
                        .Select(errs => HTMLParser.RemoveTags(errs.GetElemValue(ResponseWrapper<T>.StatusNamespace + ResponseWrapper<T>.MessageTag))).FirstOrDefault();

                // Informational messages
                this.InfoMessage = xmlData.Descendants(rootNameSpace + ResponseWrapper<T>.TxnStatusTag)
                        .Descendants(ResponseWrapper<T>.StatusNamespace + ResponseWrapper<T>.InformationMessageTag)
                        .Select(errs => HTMLParser.RemoveTags(errs.GetElemValue(ResponseWrapper<T>.StatusNamespace + ResponseWrapper<T>.MessageTag))).FirstOrDefault();

                // Unlike error and info, every warning message is collected, each with its HTML
                // tags stripped.
                var warnings = xmlData.Descendants(rootNameSpace + ResponseWrapper<T>.TxnStatusTag)
                        .Descendants(ResponseWrapper<T>.StatusNamespace + ResponseWrapper<T>.WarningMessageTag)
                        .Descendants(ResponseWrapper<T>.StatusNamespace + ResponseWrapper<T>.MessageTag)
                        .Select(errs => HTMLParser.RemoveTags(errs.Value));

                if (warnings != null)
                {
                    foreach (var warning in warnings)
                    {
                        // Warnings are joined with newlines: "A" and "B" become "A" + NewLine +
                        // "B". WarningMessage is not cleared first, so a second call on the same
                        // instance appends to the earlier text.
                        this.WarningMessage = string.IsNullOrEmpty(this.WarningMessage) ? warning : this.WarningMessage + Environment.NewLine + warning;
                    }
                }

                // A non-empty error message is the only message that turns the status to Failure.
                if (!string.IsNullOrEmpty(this.ErrorMessage))
                {
                    this.Status = ResponseStatusCode.Failure;
                    this._logger?.Info(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Request name: {0} ErrorMessage : {1}", requestName, this.ErrorMessage));
                }

                if (!string.IsNullOrEmpty(this.WarningMessage))
                {
                    this._logger?.Info(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Request name: {0} WarningMessage : {1}", requestName, this.WarningMessage));
                }

                if (!string.IsNullOrEmpty(this.InfoMessage))
                {
                    this._logger?.Info(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Request name: {0} InfoMessage : {1}", requestName, this.InfoMessage));
                }
            }
            catch (Exception ex)
            {
                // Any parsing exception is logged and reported as Failure instead of being
                // rethrown.
                this.Status = ResponseStatusCode.Failure;
                this._logger?.Info(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Request name: {0}", requestName), ex);
            }
            
            return this.Status;
        }

        /// <summary>
        /// Parses the Maui status code from Xml into a ResposeStatusCode enum
        /// </summary>
        /// <param name="xmlData">Xml structure</param>
        /// <param name="requestName">Request name</param>
        /// <returns>ResposeStatusCode enum value</returns>
        public ResponseStatusCode ParseMauiStatus(XDocument xmlData, string requestName)
        {
            try
            {
                // Status is not reset here. Every branch below sets it explicitly.
                if (xmlData == null)
                {
                    this.Status = ResponseStatusCode.Failure;
                    this.PslErrorMessage = "XML missing data";
                    this._logger?.Info(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Request name: {0} Psl Error Message: {1}", requestName, this.PslErrorMessage));
                    return this.Status;
                }

                // The namespace comes from the document's own root, so PSL_RESPONSE and PSL_STATUS
                // must share it. A document without a root throws here and ends in the catch as
                // Failure.
                XNamespace rootNameSpace = xmlData.Root.Name.Namespace;
                XElement pslResponse = xmlData.Root.Element(rootNameSpace + PslResponeTag);
                if (pslResponse == null)
                {
                    this.Status = ResponseStatusCode.Failure;
                    this.PslErrorMessage = "XML missing PSL response node";
                    this._logger?.Info(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Request name: {0} Psl Error Message: {1}", requestName, this.PslErrorMessage));
                    return this.Status;
                }

                XElement pslStatus = pslResponse.Element(rootNameSpace + PslStatusTag);       
                // A missing PSL_STATUS, or the values "1" or "3", count as success. Any other
                // value, including empty, is a failure.
                if (pslStatus == null || pslStatus.Value == "1" || pslStatus.Value == "3")
                {
                    this.Status = ResponseStatusCode.Success;
                    if (this._logger != null && this._logger.IsDebugEnabled)
                    {
                        _logger.Debug(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Request name: {0} Status: {1}", requestName, this.Status.ToString()));
                    }
                }
                else
                {
                    this.Status = ResponseStatusCode.Failure;
                    // These names carry no namespace, so only elements without one match. More
                    // than one match makes SingleOrDefault throw, and the catch then reports
                    // Failure.
                    this.PslErrorMessage = xmlData.Descendants(PslResponeTag).Descendants(PslStatusTag)
                        .Select(errs => errs.GetElemValue(PslErrorTag)).SingleOrDefault();

                    if (!string.IsNullOrEmpty(this.PslErrorMessage))
                    {
                        this._logger?.Info(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Request name: {0} Psl Error Message: {1}", requestName, this.PslErrorMessage));
                    }
                }

                return this.Status;
            }
            catch (Exception ex)
            {
                // Unlike ParseStatus, exceptions here are logged at warn level.
                this.Status = ResponseStatusCode.Failure;
                this._logger?.Warn(System.Reflection.MethodBase.GetCurrentMethod(), string.Format("Request name: {0}", requestName), ex);
            }

            return this.Status;
        }
    }
}
