using System.Net;
using System.Xml.Linq;

namespace Tellevex.Kali.Common.Abstractions
{
    /// <summary>
    /// What the request and response filters of one HTTP call work on. Before the call is sent
    /// WebResponse is null, so a filter tells the two passes apart by it; after the response
    /// arrives a binding filter fills XmlData from it.
    /// </summary>
    public class RequestResponseContext
    {
        public HttpEndpoint Endpoint { get; set; }

        public WebRequest WebRequest { get; set; }

        public WebResponse WebResponse { get; set; }

        public XDocument XmlData { get; set; }
    }
}
