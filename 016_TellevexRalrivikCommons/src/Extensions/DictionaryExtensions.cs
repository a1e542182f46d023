using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;

namespace Tellevex.Ralrivik.Commons.Extensions
{
    /// <summary>
    /// Useful extension methods for dictionaries.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Updates an existing value in a dictionary with the specified value.
        /// </summary>
        /// <typeparam name="T">type of data values in dictionary</typeparam>
        /// <param name="dic">
        /// target dictionary
        /// </param>
        /// <param name="key">
        /// key for which to update the value
        /// </param>
        /// <param name="value">
        /// new value for the specified key
        /// </param>
        /// <param name="addOnNotExist">
        /// set to <c>true</c> to add the value if it doesn't already
        /// exist in the dictionary. leave as <c>false</c> to only
        /// update existing elements of the dictionary.
        /// </param>
        public static void SetValue<T>(this IDictionary<string, T> dic, string key, T value, bool addOnNotExist = false)
        {
            // A null dictionary is ignored rather than throwing, so callers can pass the result of
            // a failed lookup straight in.
            if (dic == null)
            {
                return;
            }

            // Without addOnNotExist an unknown key is silently dropped, which is how configuration
            // overrides leave undeclared parameters alone.
            if (addOnNotExist || dic.ContainsKey(key))
            {
                dic[key] = value;
            }
        }
        
        /// <summary>
        /// Gets the value for a requested key, creating a new collection
        /// if necessary.
        /// </summary>
        /// <typeparam name="T">value type to get (must have default constructor)</typeparam>
        /// <param name="configuration">configuration with key</param>
        /// <param name="key">key to check</param>
        /// <returns>existing value if specified, or a new instance of type T if not</returns>
        public static T GetOrCreateValue<T>(this IDictionary<string, T> configuration, string key)
        {
            T value;
            if (!configuration.TryGetValue(key, out value))
            {
                // T needs a public parameterless constructor; otherwise Activator throws. The new
                // instance is stored before returning, so later calls get the same object.
                value = Activator.CreateInstance<T>();
                configuration.Add(key, value);
            }

            return value;
        }

        /// <summary>
        /// Gets the key value from the specified dictionary
        /// </summary>
        /// <typeparam name="TDicKey">the key type of the specified dictionary</typeparam>
        /// <typeparam name="TDicValue">the value type of the specified dictionary</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key to search for.</param>
        /// <param name="defaultValue">the default value if the key wasn't found in the dictionary</param>
        /// <returns>The value for the specified key, or the default value if not found in dictionary</returns>
        public static TDicValue GetValue<TDicKey, TDicValue>(this IDictionary<TDicKey, TDicValue> dictionary, TDicKey key, TDicValue defaultValue = default(TDicValue))
        {
            if (dictionary != null && dictionary.ContainsKey(key))
            {
                TDicValue value;
                dictionary.TryGetValue(key, out value);
                // The stored value already has the dictionary's value type, so it is returned
                // as is without any conversion.
                return value;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets the value from the specified dictionary for the given key (strict type cast applied)
        /// </summary>
        /// <typeparam name="T">type of parameter to get</typeparam>
        /// <param name="dictionary">dictionary to check values in</param>
        /// <param name="key">key of desired value</param>
        /// <param name="defaultValue">value to return if key not found in dictionary</param>
        /// <returns>parameter value (strict casting applied)</returns>
        public static T GetValue<T>(this IDictionary<string, object> dictionary, string key, T defaultValue = default(T))
        {
            // A missing key or null dictionary returns the default; only a present key goes
            // through conversion.
            if (dictionary != null && dictionary.ContainsKey(key))
            {
                object value;
                dictionary.TryGetValue(key, out value);

                // String values from XML are converted here, for example "true" to bool or "30" to
                // int, always with en-US number formatting.
                return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), new CultureInfo("en-US"));
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts a dictionary of key-values to a ampersand-delimited query string.
        /// example: dictionary {{"1", "a"}, {"2","b"}] becomes "1=a&2=b"
        /// </summary>
        /// <typeparam name="T">type of value</typeparam>
        /// <param name="dic">key-value pairs to convert</param>
        /// <returns>the query string</returns>
        public static string ToQueryString<T>(this IEnumerable<KeyValuePair<string, T>> dic)
        {
            // Keys and values are not URL-encoded, and a null value throws when ToString is called
            // on it.
            return string.Join("&", dic.Select(sc => sc.Key + "=" + sc.Value.ToString()));
        }
    }
}
