using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.Kali.Common.Util
{
    [Export(typeof(IConfiguration))]
    public class SimpleConfiguration : IConfiguration
    {
        /// <summary>
        /// The store is static, so every SimpleConfiguration instance shares the dictionaries
        /// merged from the server and those built from app settings.
        /// </summary>
        static private Dictionary<String, ConfigurationDictionary> _configuration;

        private System.Configuration.Configuration config;

        public SimpleConfiguration()
        {
            lock (this)
            {
                if (_configuration == null)
                {
                    _configuration = new Dictionary<string, ConfigurationDictionary>();
                }
            }
            // Note that the following call only applies in .Net Clients.
            // Create the configuration.
            config = ConfigurationManager.OpenExeConfiguration(
                                ConfigurationUserLevel.None);
        }

        public string GetValue(string key)
        {
            return config.AppSettings.Settings[key].Value;
        }


        #region IConfiguration Members

        /// <summary>
        /// Builds the dictionary from app settings whose keys start with "name.", with that prefix
        /// stripped. For example, "Log.level" becomes "level" under "Log". The result is cached.
        /// </summary>
        public ConfigurationDictionary GetDictionary(string name)
        {
            ConfigurationDictionary section;
            lock (_configuration)
            {
                if (_configuration.TryGetValue(name, out section))
                {
                    return section;
                }
            }

            //didn't find it - need to create it.
            section = new ConfigurationDictionary();
            string prefix = name + ".";
            foreach(string key in config.AppSettings.Settings.AllKeys)
            {
                if(key.StartsWith(prefix))
                {
                    string keyName = key.Substring(prefix.Length);
                    section.Add(keyName, GetValue(key));
                }
            }

            //cache it and exit
            lock (_configuration)
            {
                ConfigurationDictionary existing;
                if (_configuration.TryGetValue(name, out existing))
                {
                    return existing;
                }
                _configuration.Add(name, section);
            }

            return section;
        }

        /// <summary>
        /// Merges the supplied keys, one by one, into the section as the app settings give it, so
        /// that the keys the data does not name keep their app settings values.
        /// </summary>
        public void SetDictionary(string name, ConfigurationDictionary data)
        {
            lock (_configuration)
            {
                GetDictionary(name).Merge(data);
            }
        }

        #endregion
    }
}
