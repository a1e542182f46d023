/*
 * Fetches the user agreement text over HTTP once and answers later requests from a cached copy.
 * Execute checks the cache first. When it is empty, Execute hands the request to the base class
 * Update along with a processing callback and an error callback. Otherwise it completes the
 * request at once with the cached text. The processing callback stores the downloaded text as the
 * cache and completes the request. Both failure paths complete it with an Exception status and a
 * null response. Because the part is shared, one instance and one cache serve every importer.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.Silverlight.ATP.Shell.Services
{
    [Export(typeof(IUserAgreementService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserAgreementService : BaseHttpService, IUserAgreementService
    {
        #region Defines

        /// <summary>
        /// Key looked up in the base class endpoint table to find the address used for the
        /// agreement request.
        /// </summary>
        private const string ESCAUserAgreementEndpoint = "ESCAUserAgreementEndpoint";

        #endregion Defines

        /// <summary>
        /// cache for the service result.
        /// </summary>
        private string _escaAgreementCache;

        /// <summary>
        /// Kept alongside the base class copy so the callbacks here can log errors and build the
        /// response wrapper.
        /// </summary>
        private ILog _logger;

        /// <summary>
        /// UserAgreementService constructor
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="logger"></param>
        [ImportingConstructor]
        public UserAgreementService(
            [Import]IConfiguration configuration, 
            [Import]ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Executes the specified request asynchronously.
        /// </summary>
        /// <param name="request">The request.</param>
        public void Execute(Request<object, ResponseWrapper<string>> request)
        {
            // Empty or whitespace-only text counts as not cached, so a blank download causes a
            // fresh fetch next time. Calls made before the first response arrives each start their
            // own request.
            if (string.IsNullOrWhiteSpace(_escaAgreementCache))
            {
                // The two method groups are the callbacks that complete the request: the first
                // processes the downloaded data, the second handles a failed retrieval.
                Update(
                    _endpoints[ESCAUserAgreementEndpoint],
                    request,
                    null,
                    ProcessESCAUserAgreementDataAsync,
                    HandleESCAUserAgreementDataEdxceptionAsync,
                    "");
            }
            else
            {
                // Return cached value
                request.InvokeComplete(
                    new ResponseWrapper<string>(null)
                    {
                        Status = ResponseStatusCode.Success,
                        Response = _escaAgreementCache
                    }
                );
            }
        }

        /// <summary>
        /// Processes the ESCA user agreement data response
        /// </summary>
        /// <param name="asyncContext">The async context.</param>
        protected void ProcessESCAUserAgreementDataAsync(HttpServiceContext<object, ResponseWrapper<string>> asyncContext)
        {
            // Built with the logger, unlike the wrappers in the cached and error paths, which are
            // given null.
            var responseWrapper = new ResponseWrapper<string>(_logger);

            try
            {
                // Populate response container from downloaded query data
                responseWrapper.Response = asyncContext.Context.XmlData.ToString();
                responseWrapper.Status = ResponseStatusCode.Success;

                // Cache results to improve performance
                _escaAgreementCache = responseWrapper.Response;

                // Completion runs inside the try. If the caller's handler throws, the catch
                // completes the request again with an Exception status, and the cache stays set.
                asyncContext.Request.InvokeComplete(responseWrapper);
            }
            catch (Exception exception)
            {
                _logger.Error(MethodInfo.GetCurrentMethod(), "Error processing ESCA user agreement data response", exception);

                responseWrapper.Status = ResponseStatusCode.Exception;
                // Cleared because Response may already hold the text when the failure comes after
                // assignment, for example from the completion call.
                responseWrapper.Response = null;

                asyncContext.Request.InvokeComplete(responseWrapper);
            }
        }

        /// <summary>
        /// Handle ESCA user agreement data Edxception
        /// </summary>
        /// <param name="asyncContext">The async context.</param>
        protected void HandleESCAUserAgreementDataEdxceptionAsync(HttpServiceContext<object, ResponseWrapper<string>> asyncContext)
        {
            // The cache is left untouched, so the next Execute call attempts the download again.
            _logger.Error(MethodInfo.GetCurrentMethod(), "Error retrieving ESCA user agreement");

            asyncContext.Request.InvokeComplete(
                new ResponseWrapper<string>(null)
                {
                    Status = ResponseStatusCode.Exception,
                    Response = null
                });
        }
    }
}
