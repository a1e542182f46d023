/*
 * Fetches configuration from the HTTP endpoint named ConfigurationEndpoint and merges it into the
 * local IConfiguration. The constructor resolves the response parser by the contract name given as
 * the endpoint's ParserType. Execute hands the request to the base Update, which calls
 * ProcessConfigurationAsync on success and HandleConfigurationExceptionAsync on failure. Either
 * callback completes the caller's request, with the parsed sections or with null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tellevex.Kali.Common.Abstractions;
using System.Xml.Linq;
using Tellevex.Kali.Common.Util;

namespace Tellevex.Kali.Common.Services
{
    [Export(typeof(IConfigurationService))]
    public class ConfigurationService : BaseHttpService, IConfigurationService
    {
        private IConfiguration _configuration;

        private IResponseParser<XDocument, Dictionary<string, ConfigurationDictionary>> _parser;

        public Abstractions.HttpEndpoint Endpoint
        {
            get
            {
                return _endpoints["ConfigurationEndpoint"];
            }
        }

        [ImportingConstructor]
        public ConfigurationService([Import] IConfiguration configuration, [Import] ILog logger)
            : base(configuration, logger)
        {
            _configuration = configuration;
            string parserType = _endpoints["ConfigurationEndpoint"].ParserType;
            // Without a ParserType, the constructor logs an error and carries on, and _parser
            // stays null.
            if (parserType != null)
            {
                _parser =
                    ClassFactory.CreateInstance<IResponseParser<XDocument, Dictionary<string, ConfigurationDictionary>>>(parserType);
            }
            else
            {
                Logger.Error(this.GetType().FullName + "can't construct parser no type specified");
            }
        }

        public void Execute(Request<object, Dictionary<string, ConfigurationDictionary>> request)
        {
            Update<object, Dictionary<string, ConfigurationDictionary>>
                (_endpoints["ConfigurationEndpoint"], request, new Dictionary<string, object>(), ProcessConfigurationAsync,
                HandleConfigurationExceptionAsync, "");
        }

        protected void ProcessConfigurationAsync(HttpServiceContext<object, Dictionary<string, ConfigurationDictionary>> asyncContext)
        {
            // Each parsed section is written through SetDictionary under its section name before
            // the caller is told the request is complete.
            Dictionary<string, ConfigurationDictionary> sections = _parser.ParseResponse(asyncContext.Context.XmlData);
            foreach (var entry in sections)
            {
                _configuration.SetDictionary(entry.Key, entry.Value);
            }

            asyncContext.Request.InvokeComplete(sections);
        }

        protected void HandleConfigurationExceptionAsync(HttpServiceContext<object, Dictionary<string, ConfigurationDictionary>> asyncContext)
        {
            // Failures complete with null, so callers must treat a null result as a fetch that did
            // not succeed.
            asyncContext.Request.InvokeComplete(null);
        }
    }
}
