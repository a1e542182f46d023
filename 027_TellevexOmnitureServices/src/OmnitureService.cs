/*
 * Builds a tracking URL from a record's fields and starts an asynchronous web request to it
 * without waiting for or reading the reply, and is offered through MEF as IOmnitureService.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.Omniture.Properties;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Services.Omniture;

namespace Tellevex.Omniture.Services
{
    [Export(typeof(IOmnitureService))]
    public class OmnitureService : IOmnitureService
    {
        /// <summary>
        /// AllowDefault lets composition succeed without a configuration service, leaving this
        /// null.
        /// </summary>
        [Import(AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        public void Record(OmnitureRecord record) {
            try {
                // A null, empty or whitespace Url falls back to the resource default server.
                var server = new Uri(string.IsNullOrWhiteSpace(record.Url) ? Resource.DefaultServer : record.Url);
                // Fields fill template placeholders 0 to 8 in this order.
                var requestUriPart = string.Format(Resource.OmnitureTemplate, record.Log, record.Version, record.Page,
                                                   record.Module, record.Description, record.Event, record.Bricklet,
                                                   record.Channel, record.Vid);
                var omnitureRequest = new System.Net.WebClient();
                // The server text and query part are joined directly, and any exception raised
                // while building the URI or starting the request is caught and ignored.
                omnitureRequest.DownloadStringAsync(new Uri(string.Format("{0}{1}", server, requestUriPart)));
            }
            catch (Exception) {}
        }
    }
}
