using System;
using System.Collections.Generic;

namespace Tellevex.Ralrivik.Commons
{
    /// <summary>
    /// Defines common behaviors and operations for an application configuration.
    /// </summary>
    public interface IConfigurationService
    {
        /// <summary>
        /// Retrieve a configuration value
        /// </summary>
        /// <typeparam name="T">The type of the value</typeparam>
        /// <param name="key">the configuration key</param>
        /// <returns>the configuration value</returns>
        T GetValue<T>(string key);

        /// <summary>
        /// Sets the configuration value
        /// </summary>
        /// <typeparam name="T">the type of the value</typeparam>
        /// <param name="key">the configuration key</param>
        /// <param name="value">the value</param>
        void SetValue<T>(string key, T value);

        /// <summary>
        /// Gets a configuration dictionary
        /// </summary>
        /// <typeparam name="T">configuration dictionary type</typeparam>
        /// <param name="name">configuration name</param>
        /// <returns>configuration dictionary</returns>
        IDictionary<string, T> GetDictionary<T>(string name) where T : class;

        /// <summary>
        /// Sets the configuration dictionary
        /// </summary>
        /// <typeparam name="T">configuration dictionary type</typeparam>
        /// <param name="name">configuration name</param>
        /// <param name="data">configuration data</param>
        void SetDictionary<T>(string name, IDictionary<string, T> data) where T : class;

        /// <summary>
        /// Loads custom configuration(s).
        /// </summary>
        /// <param name="action">action to perform</param>
        void LoadCustomConfiguration(Action action);
    }
}
