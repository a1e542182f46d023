/*
 * Sends a list of symbols to a configured HTTP endpoint through the inherited Update call and
 * reports completion with true. Execute packs the symbols into one comma-joined context value and
 * passes two callbacks: one ignores the response, the other logs an error.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static Tellevex.Kali.Common.Abstractions.BaseHttpService;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class BellenorCountingAdapter : BaseHttpService, IService<List<string>, bool>
    {
        private readonly ILog _logger;

        public BellenorCountingAdapter(IConfiguration configuration, ILog logger) : base(configuration, logger)
        {
            _logger = logger;
        }

        public void Execute(Request<List<string>, bool> request)
        {
            var contextParams = new Dictionary<string, object>();
            // Symbols ["AAA","BBB"] become "AAA,BBB"; an empty list gives an empty string.
            contextParams["symbol"] = string.Join(",", request.RequestParams.ToArray());

            Update<List<string>, bool>(
                    _endpoints["BellenorCountingEndpoint"],
                    request,
                    contextParams,
                    ProcessQuoteCountingResposneAsync,
                    HandleQuoteCountingExceptionAsync,
                    ""
                    );
            // Completion is reported as true once Update returns, whether or not the error
            // callback ran.
            request.InvokeComplete(true);
        }

        protected void ProcessQuoteCountingResposneAsync(HttpServiceContext<List<string>, bool> asyncContext)
        {

        }

        protected void HandleQuoteCountingExceptionAsync(HttpServiceContext<List<string>, bool> asyncContext)
        {
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error in quote counting request");
        }
    }
}
