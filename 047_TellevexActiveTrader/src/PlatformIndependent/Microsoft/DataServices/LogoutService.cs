using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Shared export, so every importer of ILogoutService uses this one instance and its endpoint
    /// set.
    /// </summary>
    [Export(typeof(ILogoutService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LogoutService : BaseHttpService, ILogoutService
    {
        private ILog _logger;

        [ImportingConstructor]
        public LogoutService(IConfiguration configuration, 
                             ILog logger)
            : base(configuration, logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Import SessionModel part
        /// </summary>
        [Import]
        public Lazy<SessionModel> SessionModel { get; set; }

        /// <summary>
        /// Sends the logout request and marks the login window as expired.
        /// </summary>
        /// <param name="request"></param>
        public void Execute( Request<object, bool> request )
        {
            // Logout sends no template values; the endpoint URL is used as configured.
            Dictionary<string, object> templateValues = new Dictionary<string, object>();
            base.Update( this._endpoints[ "LogoutEndpoint" ], request, templateValues,
                         this.ProcessLogoutAsync, this.HandleLogoutExceptionAsync, "" );
            // Set right after starting the logout, not in its callbacks, so the next login shows
            // the re-login window whether or not the server answered.
            SessionModel.Value.IsLoginWindowExpired = true;
        }

        /// <summary>
        /// Completes the logout request successfully.
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void ProcessLogoutAsync( HttpServiceContext<object, bool> asyncContext )
        {
            // Communicate back
            asyncContext.Request.InvokeComplete( true );
        }

        /// <summary>
        /// Completes the logout request as failed.
        /// </summary>
        /// <param name="asyncContext"></param>
        protected void HandleLogoutExceptionAsync( HttpServiceContext<object, bool> asyncContext )
        {
            // Communicate back
            asyncContext.Request.InvokeComplete( false );
        }
    }
}
