/*
 * Fetches support and resistance prices for a symbol over HTTP and reports them through the
 * request's completion callback. Execute builds the query parameters and passes them to the
 * inherited Update along with two callbacks: ProcessSupportResistanceAsync for a parsed XML reply
 * and HandleSupportResistanceExceptionAsync for a failure. On the success path the XML is first
 * checked for error messages, and the support and resistance list is parsed only when there are
 * none. Each callback ends in one InvokeComplete call with a ResponseWrapper whose Status marks
 * the outcome.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Exported as a single shared MEF part, so every importer of ISupportResistanceService
    /// receives the same instance.
    /// </summary>
    [Export(typeof(ISupportResistanceService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SupportResistanceService : BaseHttpService, ISupportResistanceService
    {
        /// <summary>
        /// Key looked up in the inherited _endpoints map to find the request URL; the constants
        /// below are query parameter names and XML element or attribute names.
        /// </summary>
        private const string SupportResistanceEndpoint = "SupportResistanceEndpoint";
        private const string SymbolParam = "symbol";
        private const string ExchangeParam = "exchange";
        private const string TermParam = "term";
        private const string CurrentDateParam = "currentDate";
        private const string PeriodParam = "period";
        private const string DateFormatString = "yyyy-MM-dd";
        private const string ErrorsTag = "errors";
        private const string MessageTag = "message";
        private const string ListTag = "list";
        private const string SupportResistanceTag = "support_and_resistance";
        private const string TypeTag = "type";
        private const string PriceTag = "price";
        private readonly ILog _logger;
        [ImportingConstructor]
        public SupportResistanceService([Import]IConfiguration configuration, [Import] ILog logger) 
            : base(configuration, logger)
        {
            _logger = logger;
        }

        #region Implementation of IService<SupportResistanceRequest,ResponseWrapper<TradeArmorSupportResistance>>
        /// <summary>
        /// The current date comes from the local clock in yyyy-MM-dd form and the period is fixed
        /// at D, while symbol, exchange and term are copied straight from the request parameters.
        /// </summary>
        public void Execute(Request<SupportResistanceRequest, ResponseWrapper<TradeArmorSupportResistance>> request)
        {
            Dictionary<string, object> paramsData = new Dictionary<string, object>
            {
                { SymbolParam, request.RequestParams.Symbol },
                { ExchangeParam, request.RequestParams.Exchange },
                { TermParam, request.RequestParams.Term },
                { CurrentDateParam, DateTime.Now.ToString(DateFormatString) },
                { PeriodParam, "D" }
            };

            // Update performs the call; the two method groups passed here are the callbacks for a
            // parsed response and for a failure.
            Update(_endpoints[SupportResistanceEndpoint], request, paramsData, ProcessSupportResistanceAsync, HandleSupportResistanceExceptionAsync);
        }

        protected void ProcessSupportResistanceAsync(HttpServiceContext<SupportResistanceRequest, ResponseWrapper<TradeArmorSupportResistance>> asyncContext)
        {
            ResponseWrapper<TradeArmorSupportResistance> supportResistance = new ResponseWrapper<TradeArmorSupportResistance>();

            // An error reply takes precedence: if any message is found, only the first becomes
            // ErrorMessage and the body is not parsed.
            var errors = GetErrors(asyncContext.Context.XmlData);
            if (errors.Count > 0)
            {
                supportResistance.Status = ResponseStatusCode.Error;
                supportResistance.ErrorMessage = errors[0];
                asyncContext.Request.InvokeComplete(supportResistance);
                return;
            }

            // This is null when the reply has no matching list, yet Status is still set to
            // Success, so consumers must check Response for null.
            TradeArmorSupportResistance supportresitanceResult = GetSupportResistance(asyncContext.Context.XmlData);
            supportResistance.Status = ResponseStatusCode.Success;
            supportResistance.Response = supportresitanceResult;

            asyncContext.Request.InvokeComplete(supportResistance);
        }

        protected void HandleSupportResistanceExceptionAsync(HttpServiceContext<SupportResistanceRequest, ResponseWrapper<TradeArmorSupportResistance>> asyncContext)
        {
            // On failure, a fixed message is logged and the request completes with Error and a
            // null Response; unlike the error-tag path, ErrorMessage is left unset.
            _logger.Error(MethodBase.GetCurrentMethod(), "Error retrieving Support & Resistance data.");
            asyncContext.Request.InvokeComplete(new ResponseWrapper<TradeArmorSupportResistance>{Status = ResponseStatusCode.Error, Response = null});
        }
        private List<string> GetErrors(XDocument response)
        {

            // Each errors element contributes its first message descendant, and errors elements
            // without one are dropped, so an errors tag with no message does not count as a
            // failure.
            IEnumerable<XElement> errors = response.Descendants(ErrorsTag);
            return errors.Select(error => error.Descendants(MessageTag).FirstOrDefault()).Where(message => message != null)
                   .Select(message => message.Value).ToList();
        }

        private TradeArmorSupportResistance GetSupportResistance(XDocument response)
        {
            // Only the first list element whose type attribute equals support_and_resistance is
            // used; if there is none, the method returns null.
            var supprtResistanceElement = response.Descendants(ListTag).FirstOrDefault(x => ((x.AttrHasValue(TypeTag)) && (x.Attribute(TypeTag).Value == SupportResistanceTag)));
            if (supprtResistanceElement == null)
            {
                return null;
            }
            IEnumerable<XElement> supportResistanceEntries = supprtResistanceElement.Descendants(SupportResistanceTag);
            TradeArmorSupportResistance supportResistance = new TradeArmorSupportResistance();
            // Entries are applied in document order, so with several S or R entries the last one
            // wins; other type values are ignored, as are entries with no type child.
            foreach (XElement entry in supportResistanceEntries)
            {
                var type = entry.Element(TypeTag);
                if (type != null)
                {
                    // Reset for each entry, so a missing price element or a failed parse stores 0.
                    // Parsing uses the invariant culture and allows thousands separators, so
                    // 1,234.5 becomes 1234.5.
                    double price = 0.0;
                    switch(type.Value)
                    {
                        case "S":
                            var priceS = entry.Element(PriceTag);
                            if (priceS != null)
                            {
                                double.TryParse(priceS.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out price);
                            }
                            supportResistance.Support = price;
                            break;
                        case "R":
                            var priceR = entry.Element(PriceTag);
                            if (priceR != null)
                            {
                                double.TryParse(priceR.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out price);
                            }
                            supportResistance.Resistance = price;
                            break;
                    }
                }
            }
            return supportResistance;
        }

        #endregion
    }
}
