namespace Tellevex.Kali.Filters
{
    using System;
    using System.ComponentModel.Composition;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.Kali.Common.Abstractions;

    /// <summary>
    /// Updates the user's last activity time
    /// </summary>
    [Export("Tellevex.Kali.Filters.UpdateActivityFilter", typeof(IFilter<RequestResponseContext>))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UpdateActivityFilter : IFilter<RequestResponseContext>, IInitialize
    {
        /// <summary>
        /// Ignore Activity Tag
        /// </summary>
        private const string IgnoreActivityUpdateTag = "ignoreactivityupdate";

        /// <summary>
        /// Product configuration.
        /// </summary>
        [Import]
        public IConfiguration ProductConfig
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SessionData
        /// </summary>
        [Import]
        public Lazy<SessionModel> SessionData { get; set; }

        /// <summary>
        /// Gets or sets the Logger
        /// </summary>
        [Import]
        public ILog Logger { get; set; }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="properties">Custom Settings</param>
        /// <returns>Returns Boolean</returns>
        public bool Initialize(ConfigurationDictionary properties)
        {
            return true;
        }

        /// <summary>
        /// Updates the last activity time unless the endpoint is configured to ignore it
        /// </summary>
        /// <param name="context">Request Response Context</param>
        /// <returns>Process Value</returns>
        public bool Process(ref RequestResponseContext context)
        {
            try
            {
                // Settings are looked up per request by the name of the endpoint being called.
                ConfigurationDictionary configData = this.ProductConfig.GetDictionary(context.Endpoint.Name);
                string ignoreActivityUpdate = string.Empty;

                // Activity is recorded unless the endpoint's settings hold ignoreactivityupdate
                // equal to "True" in any case. A missing dictionary, a missing key, or any other
                // value such as "yes" still records it. The session is created on the first access
                // to SessionData.Value.
                if (configData == null || !configData.TryGetValue(IgnoreActivityUpdateTag, out ignoreActivityUpdate)
                    || !string.Equals("True", ignoreActivityUpdate, StringComparison.InvariantCultureIgnoreCase))
                {
                    ////Update Last Activity Time
                    this.SessionData.Value.UpdateLastActivityTime();
                }
            }
            catch (Exception exception)
            {
                // Errors from configuration or session lookup are logged and swallowed, so the
                // request is never stopped by this filter.
                this.Logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), exception);
            }

            return true;
        }
    }
}
