using Tellevex.Ralrivik.Commons.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace Tellevex.Ralrivik.Commons
{
    /// <summary>
    /// Defines an XML configuration from an XML string
    /// </summary>
    public abstract class XmlConfiguration : IConfigurationService
    {
        /// <summary>
        /// The key -> value map of the configuration files; each key apecifies the name
        /// of a set of configuration parameters, and then the actual Configuration objects.
        /// This dictionary is keyed by the ComponentName (as defined above in the ConfigurationItemName descriptions).
        /// This top-level dictionary has a Dictionary entry for each ComponentName, which contains the actual parameters
        /// of the configuration.
        /// </summary>
        private static Dictionary<string, IDictionary<Type, object>> _configurationList;

        /// <summary>
        /// A key->Dictionary{string, Dictionary{string, object}} that defines a configSet entry from the configuration file.
        /// Each configSet is collection of ComponentName -> {Parameter name -> Value} mappings (inner dictionary).
        /// The key to the configSet is the name of the configSet; a special 'env' configuration will cause this configSet
        /// name to be applied when the file is loaded (i.e. you can select between a set of configuration values from
        /// within the file you are loading).
        /// </summary>
        private static Dictionary<string, Dictionary<string, Dictionary<string, object>>> _configSets;

        /// <summary>
        /// the environment configuration (used when loading); specifies the name of a configSet to load
        /// </summary>
        private static string _env;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlConfiguration"/> class.
        /// </summary>
        public XmlConfiguration()
        {
            // The fields are static and shared by all instances, so they are created only once.
            if (_configurationList == null)
            {
                _configurationList = new Dictionary<string, IDictionary<Type, object>>();
                _configSets = new Dictionary<string, Dictionary<string, Dictionary<string, object>>>();
                _env = string.Empty;
            }
        }

        /// <summary>
        /// Loads custom configuration(s).
        /// </summary>
        /// <param name="action">action to perform</param>
        public abstract void LoadCustomConfiguration(Action action);

        /// <summary>
        /// Retrieve a configuration value.
        /// </summary>
        /// <typeparam name="T">the type of the value</typeparam>
        /// <param name="key">the configuration key</param>
        /// <returns>the configuration value</returns>
        public T GetValue<T>(string key)
        {
            // don't get values from the string config
            return default(T);
        }

        /// <summary>
        /// Sets the configuration value.
        /// </summary>
        /// <typeparam name="T">the type of the value</typeparam>
        /// <param name="key">the configuration key</param>
        /// <param name="value">the value</param>
        public void SetValue<T>(string key, T value)
        {
            ConfigurationItemName itemName = new ConfigurationItemName(key);

            if (itemName.IsValid)
            {
                if (itemName.IsConfigSet)
                {
                    Dictionary<string, Dictionary<string, object>> config;
                    // The value's text chooses a config set by name; an unknown name is ignored,
                    // and a null value throws.
                    if (_configSets.TryGetValue(value.ToString(), out config))
                    {
                        // Set values only overwrite parameters that already exist from
                        // appSettings, since SetValue adds no new keys.
                        UpdateParamsWithConfigSet(config);
                    }
                }
                else
                {
                    // A key without a component prefix applies the parameter to every component
                    // that already has it.
                    if (string.IsNullOrWhiteSpace(itemName.ComponentName))
                    {
                        this.SetParameterValue(itemName.ParameterName, value);
                        return;
                    }

                    this.SetParameterValue(itemName.ComponentName, itemName.ParameterName, value);
                }
            }
        }

        /// <summary>
        /// Processes the response and updates the instance.
        /// </summary>
        /// <param name="xmlResponse">the xml response.</param>
        protected void ParseXml(string xmlResponse)
        {
            if (string.IsNullOrEmpty(xmlResponse))
            {
                return;
            }

            // Any leading text before the XML declaration, such as a byte order mark or response
            // noise, is cut off so the parser sees the declaration first.
            int declarationStart = xmlResponse.IndexOf("<?");
            if (declarationStart > 0)
            {
                xmlResponse = xmlResponse.Substring(declarationStart);
            }

            if (string.IsNullOrEmpty(xmlResponse))
            {
                return;
            }

            using (StringReader reader = new StringReader(xmlResponse))
            {
                XDocument xdoc = XDocument.Load(XmlReader.Create(reader));

                // configuration is stored like:
                // <appSettings>
                //   <add key="ComponentName.ParameterName" value="ParameterValue"/>
                // <appSettings>
                IEnumerable<XElement> appSettingsNodes = xdoc.Descendants(ConfigurationXName.AppSettingsName).Elements(ConfigurationXName.SettingNodeName);
                // appSettings are parsed and stored first so that config sets applied later can
                // override them.
                Dictionary<string, Dictionary<string, object>> componentToParameterSet = ParseConfigXNodes(appSettingsNodes);

                foreach (var entry in componentToParameterSet)
                {
                    this.SetDictionary(entry.Key, entry.Value);
                }

                // configuration sets are stored like:
                // <configSet name="ConfigSetName">
	            //    <add key="ComponentName1.ParameterName1" value="value"/>
	            //    <add key="ComponentName1.ParameterName2" value="value"/>
	            //    <add key="ComponentName2.ParameterName1" value="value"/>
                // </configSet>
                foreach (XElement configSetNode in xdoc.Descendants(ConfigurationXName.ConfigSetNodeName))
                {
                    Dictionary<string, Dictionary<string, object>> configSetValues = ParseConfigXNodes(configSetNode.Elements(ConfigurationXName.SettingNodeName));
                    // Each configSet needs a name attribute, and a repeated name makes Add throw.
                    _configSets.Add(configSetNode.Attribute("name").Value, configSetValues);
                }

                // The env value found while parsing is applied last, after both appSettings and
                // config sets are loaded.
                if (!string.IsNullOrWhiteSpace(_env))
                {
                    // This goes through SetValue, whose "env" key selects the named config set.
                    this.SetValue("env", _env);
                }
            }
        }
        
        /// <summary>
        /// Parses any config settings that are present in the specified nodes.
        /// </summary>
        /// <param name="nodes">The nodes to check for settings.</param>
        /// <returns>A dictionary of (Configuration Name -> (key -> value)) for the configuration values parsed from the nodes.</returns>
        private static Dictionary<string, Dictionary<string, object>> ParseConfigXNodes(IEnumerable<XElement> nodes)
        {
            Dictionary<string, Dictionary<string, object>> dictionary = new Dictionary<string, Dictionary<string, object>>();

            foreach (var node in nodes)
            {
                // Every add element needs key and value attributes; a missing attribute causes a
                // NullReferenceException.
                ConfigurationItemName key = new ConfigurationItemName(node.Attribute(ConfigurationXName.KeyAttributeName).Value);
                if (key.IsValid)
                {
                    if (string.IsNullOrWhiteSpace(key.ComponentName))
                    {
                        // Only the component-less key "env" is kept; other keys without a
                        // component are ignored while parsing.
                        if (key.FullName.Equals("env"))
                        {
                            _env = node.Attribute(ConfigurationXName.ValueAttributeName).Value;
                        }
                    }
                    else
                    {
                        Dictionary<string, object> componentValues = dictionary.GetOrCreateValue(key.ComponentName);
                        // A later duplicate key in the same section overwrites the earlier value.
                        componentValues.SetValue(key.ParameterName, node.Attribute(ConfigurationXName.ValueAttributeName).Value, true);
                    }
                }
            }

            return dictionary;
        }
        
        /// <summary>
        /// Updates the parameters with configuration set.
        /// </summary>
        /// <param name="configSet">The configuration set.</param>
        private void UpdateParamsWithConfigSet(Dictionary<string, Dictionary<string, object>> configSet)
        {
            foreach (KeyValuePair<string, Dictionary<string, object>> componentKvp in configSet)
            {                    
                this.UpdateMultipleParams(componentKvp.Key, configSet[componentKvp.Key]);
            }
        }

        /// <summary>
        /// Updates multiple params.
        /// </summary>
        /// <param name="componentName">The component name.</param>
        /// <param name="dictionary">The dictionary.</param>
        private void UpdateMultipleParams(string componentName, Dictionary<string, object> dictionary)
        {
            foreach (var nameToValue in dictionary)
            {
                this.SetParameterValue(componentName, nameToValue.Key, nameToValue.Value);
            }
        }

        private void SetParameterValue<T>(string parameterName, T value)
        {
            // Parameters are matched by the static type of T. Values coming from configuration are
            // typed as object, so only object dictionaries match.
            foreach (var typeDictionary in _configurationList.Values)
            {
                SetParameterValue(typeDictionary, parameterName, value);
            }
        }

        private void SetParameterValue<T>(string componentKey, string parameterName, T value)
        {
            IDictionary<Type, object> typeDictionary;
            if (_configurationList.TryGetValue(componentKey, out typeDictionary))
            {
                SetParameterValue(typeDictionary, parameterName, value);
            }
        }

        private static void SetParameterValue<T>(IDictionary<Type, object> typeDictionary, string parameterName, T value)
        {
            if (typeDictionary == null)
            {
                return;
            }

            object dictionaryAsObj;
            if (typeDictionary.TryGetValue(typeof(T), out dictionaryAsObj))
            {
                // A stored value that is not a string-keyed object dictionary becomes null here,
                // and SetValue then ignores it.
                IDictionary<string, object> dictionary = dictionaryAsObj as IDictionary<string, object>;
                dictionary.SetValue(parameterName, value);
            }
        }

        /// <summary>
        /// Gets the configuration dictionary.
        /// </summary>
        /// <typeparam name="T">configuration dictionary type</typeparam>
        /// <param name="name">configuration name</param>
        /// <returns>configuration dictionary</returns>
        public IDictionary<string, T> GetDictionary<T>(string name) where T : class
        {
            IDictionary<Type, object> parameterDictionary;
            if (_configurationList.TryGetValue(name, out parameterDictionary))
            {
                object parameters;
                // Dictionaries are kept per value type, so asking for a different T than the one
                // stored returns null.
                if (!parameterDictionary.TryGetValue(typeof(T), out parameters))
                {
                    return null;
                }

                return parameters as IDictionary<string, T>;
            }

            return null;
        }

        /// <summary>
        /// Sets the configuration dictionary.
        /// </summary>
        /// <typeparam name="T">configuration dictionary type</typeparam>
        /// <param name="name">configuration name</param>
        /// <param name="data">configuration data</param>
        public void SetDictionary<T>(string name, IDictionary<string, T> data) where T : class
        {
            IDictionary<Type, object> parameterDictionary;
            // Only writes are locked; reads and parameter updates run without the lock.
            lock (_configurationList)
            {
                if (!_configurationList.TryGetValue(name, out parameterDictionary))
                {
                    _configurationList.Add(name, new Dictionary<Type, object>());
                    // The dictionary is stored by reference, so the caller's later changes to it
                    // show through.
                    _configurationList[name].Add(typeof(T), data);
                }
                else
                {
                    parameterDictionary[typeof(T)] = data;
                }
            }
        }

        /// <summary>
        /// Configuration XName element for well-known configuration names used when parsing Xml values.
        /// </summary>
        private static class ConfigurationXName
        {
            /// <summary>
            /// The AppSettings section name
            /// </summary>
            public const string AppSettingsName = "appSettings";

            /// <summary>
            /// The ConfigSet section name
            /// </summary>
            public const string ConfigSetNodeName = "configSet";
            
            /// <summary>
            /// The element name describing a single named setting.
            /// </summary>
            public const string SettingNodeName = "add";
            
            /// <summary>
            /// The element name describing the key of a named setting.
            /// </summary>
            public const string KeyAttributeName = "key";

            /// <summary>
            /// The element name describing the value of a named setting.
            /// </summary>
            public const string ValueAttributeName = "value";
        }

        /// <summary>
        /// Provides easier access to the components of a configuration item name.
        /// </summary>
        private class ConfigurationItemName
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ConfigurationItemName" /> class.
            /// </summary>
            /// <param name="name">The name of the configuration item.</param>
            public ConfigurationItemName(string name)
            {
                this.FullName = name;
                this.IsValid = true;

                // "Comp.Param" splits into component and parameter, "Param" alone has an empty
                // component, and three or more parts or blank parts are invalid.
                string[] splitName = this.FullName.Split('.');
                if (splitName.Length == 1 && !string.IsNullOrWhiteSpace(splitName[0]))
                {
                    // Configured as *ParameterName only*
                    this.ComponentName = string.Empty;
                    this.ParameterName = splitName[0];
                }
                else if (splitName.Length == 2 && !string.IsNullOrWhiteSpace(splitName[0]) && !string.IsNullOrWhiteSpace(splitName[1]))
                {
                    // Configured as ComponentName.ParameterName
                    this.ComponentName = splitName[0];
                    this.ParameterName = splitName[1];
                }
                else
                {
                    // badly formed configuration item name
                    this.IsValid = false;
                }
            }

            /// <summary>
            /// Gets the full name of the configuration item.
            /// </summary>
            /// <value>
            /// The full name of the configuration item.
            /// </value>
            public string FullName { get; private set; }

            /// <summary>
            /// Gets the component name from the configuration item (may be null).
            /// </summary>
            /// <value>
            /// The name of the component if specified; empty to apply to any component with referenced parameter; otherwise null.
            /// </value>
            public string ComponentName { get; private set; }

            /// <summary>
            /// Gets the parameter name from the configuration item.
            /// </summary>
            /// <value>
            /// The name of the parameter.
            /// </value>
            public string ParameterName { get; private set; }

            /// <summary>
            /// Gets a value indicating whether this this item is valid.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this this item is valid; otherwise, <c>false</c>.
            /// </value>
            public bool IsValid { get; private set; }

            /// <summary>
            /// Gets a value indicating whether this is a configuration set item.
            /// </summary>
            /// <value>
            /// <c>true</c> if this is a configuration set item; otherwise, <c>false</c>.
            /// </value>
            public bool IsConfigSet 
            {
                get
                {
                    // The match is ordinal and case-sensitive, so "Env" is treated as an ordinary
                    // parameter.
                    return this.FullName.Equals("env");
                }
            }
        }
    }
}
