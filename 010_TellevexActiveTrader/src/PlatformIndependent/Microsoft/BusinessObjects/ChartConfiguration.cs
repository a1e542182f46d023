namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using System.Collections.Generic;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Ralrivik.Commons;

    /// <summary>
    /// ChartConfiguration class.
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(IConfigurationService))]
    public class ChartConfiguration : IConfigurationService
    {
        #region Private Fields
        private Dictionary<string, object> _configurationList;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartConfiguration" /> class.
        /// </summary>
        /// <param name="productConfig">The product configuration.</param>
        [System.ComponentModel.Composition.ImportingConstructor]
        public ChartConfiguration(IConfiguration productConfig)
        {
            // Each section is copied into a new dictionary so that the defaults added below and
            // later changes stay out of the product configuration.
            var chartConfig = productConfig.GetDictionary("Chart");
            var recogniaConfig = productConfig.GetDictionary("Recognia");

            _configurationList = new Dictionary<string, object>();
            var newChartConfig = new Dictionary<string, object>();
            chartConfig.CopyTo(newChartConfig);            
            // Defaults go into the copy before it is stored, so readers of "Chart" always see
            // these keys.
            AddConfig(newChartConfig);
            var newRecogniaConfig = new Dictionary<string, object>();
            recogniaConfig.CopyTo(newRecogniaConfig);
           
            SetDictionary("Chart", newChartConfig);
            SetDictionary("Recognia", newRecogniaConfig);
            var optionConfig = productConfig.GetDictionary("Option");
            var newOptionConfig = new Dictionary<string, object>();
            optionConfig.CopyTo(newOptionConfig);
            SetDictionary("Option", newOptionConfig);
        }
        #endregion
       
        #region Public Methods
        /// <summary>
        /// Intentionally does nothing; the action is never invoked, so callers waiting on it will
        /// not be called back.
        /// </summary>
        public void LoadCustomConfiguration(Action action)
        {
         
        }
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>/
        /// <returns>Value of the requested key.</returns>
        public string GetValue(string key)
        {
            // Single values are not supported; only the dictionaries set in the constructor hold
            // data.
            return string.Empty;
        }

        /// <summary>
        /// Gets the dictionary.
        /// </summary>
        /// <param name="name">The name of the config element.</param>
        /// <returns>
        /// Returns the dictionary related to the name for configuration custom data.
        /// </returns>
        public IDictionary<string, T> GetDictionary<T>(string name) where T : class 
        {
            object result;
            
            // An unknown section name gives null rather than throwing.
            if (!_configurationList.TryGetValue(name, out result))
            {
                return null;
            }

            // The stored sections are Dictionary<string, object>, so asking for any other T makes
            // this cast throw InvalidCastException.
            return (IDictionary<string, T>)result;
        }

        /// <summary>
        /// Sets the dictionary.
        /// </summary>
        /// <param name="name">The name of the config element.</param>
        /// <param name="data">Custom data for the dictionary.</param>
        public void SetDictionary<T>(string name, IDictionary<string, T> data)  where T:class
        {
            object result;

            // Reads in GetDictionary take no lock, so writes are serialized only against each
            // other.
            lock (_configurationList)
            {
                if (!_configurationList.TryGetValue(name, out result))
                {
                    _configurationList.Add(name, data);
                    return;
                }

                _configurationList[name] = data;
            }
        }

        /// <summary>
        /// Gets the specified value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// Returns the type T value for the requested key.
        /// </returns>
        public T GetValue<T>(string key)
        {
            // Always default(T); nothing is looked up.
            return default(T);
        }

        /// <summary>
        /// Sets the specified value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue<T>(string key, T value)
        {

        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Add some custom behavior in dictionary coming from products.config
        /// </summary>
        /// <param name="chartConfig">The chart config.</param>
        private void AddConfig(Dictionary<string, object> chartConfig)
        {
            // Each default is added only when missing, so values from products.config take
            // priority.
            if (!chartConfig.ContainsKey("DefaultHistorySliderExpanded"))
            {
                chartConfig.Add("DefaultHistorySliderExpanded", false);
            }

            if (!chartConfig.ContainsKey("HistorySliderExpanded1"))
            {
                chartConfig.Add("HistorySliderExpanded1", false);
            }

            if (!chartConfig.ContainsKey("HistorySliderExpanded2"))
            {
                chartConfig.Add("HistorySliderExpanded2", false);
            }
            //Dispaly Date Option
            if (!chartConfig.ContainsKey("dd"))
            {
                // The display date option defaults to "n".
                chartConfig.Add("dd", "n");
            } 
          
        }
        #endregion
        
    }
}
