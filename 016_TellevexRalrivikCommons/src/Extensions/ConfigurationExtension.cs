using Tellevex.Ralrivik.Commons;

namespace Tellevex.Ralrivik.Commons.Extensions
{
    /// <summary>
    /// useful extension methods
    /// </summary>
    public static class ConfigurationExtension
    {
        /// <summary>
        /// gets the parent node by name
        /// </summary>
        /// <param name="config">configuration service</param>
        /// <param name="container">the name of the configuration dictionary node e.g. "appSettings"</param>
        /// <returns>a dictionary with the parameters</returns>
        public static System.Collections.Generic.IDictionary<string, object> GetContainer(this IConfigurationService config, string container)
        {
            // Stays null when no configuration service is given, so callers must handle a null
            // result as well as a missing container.
            System.Collections.Generic.IDictionary<string, object> dictionary = null;
            if (config != null)
            {
                // Only dictionaries stored under the object value type are found; a container
                // stored under another value type yields null here.
                dictionary = config.GetDictionary<object>(container);
            }

            return dictionary;
        }
    }
}
