namespace Tellevex.Kali.Filters
{
    using System.ComponentModel.Composition;
    using System.Net;
    using Tellevex.Kali.Common.Abstractions;

    /// <summary>
    /// Filter to add the SOAP Action header
    /// </summary>
    [Export("Tellevex.Kali.Filters.SoapActionHeaderFilter", typeof(IFilter<RequestResponseContext>))]
    public class SoapActionHeaderFilter : IFilter<RequestResponseContext>, IInitialize
    {
        /// <summary>
        /// Adds the SOAP Action header to the HttpWebRequest headers
        /// </summary>
        /// <param name="context">Request Response Context</param>
        /// <returns>Process Value</returns>
        public bool Process(ref RequestResponseContext context)
        {
            // Requests that are not HTTP pass through unchanged. Process always returns true, so
            // the chain continues either way.
            HttpWebRequest request = context.WebRequest as HttpWebRequest;
            if (request != null)
            {
                // Every request gets this same fixed value, whatever the context holds. Setting
                // the indexer replaces any SOAPAction header already present.
                request.Headers["SOAPAction"] = "SOAP_ACTION";
            }

            return true;
        }

        /// <summary>
        /// Initialize configuration
        /// </summary>
        /// <param name="properties">Custom settings</param>       
        public bool Initialize(ConfigurationDictionary properties)
        {
            return true;
        }
    }
}
