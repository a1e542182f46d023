using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Tellevex.Kali.Common.Abstractions
{
    /// <summary>
    /// The named settings of one configuration section, keyed by the part of the setting name after
    /// the section name ("LoginEndpoint.url" is "url" in the "LoginEndpoint" section). Values are
    /// kept as the strings they were read as and converted when asked for another type.
    /// </summary>
    public class ConfigurationDictionary : Dictionary<string, string>
    {
        public ConfigurationDictionary()
        {
        }

        public ConfigurationDictionary(IDictionary<string, string> values)
            : base(values)
        {
        }

        /// <summary>
        /// Leaves value as it was when the key is missing, so a caller can set its default first
        /// and read the setting over it.
        /// </summary>
        public bool TryGetValue(string key, ref string value)
        {
            string found;
            if (base.TryGetValue(key, out found))
            {
                value = found;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts the stored text to T with the invariant culture. A missing key or text that
        /// does not convert gives false and the default of T.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            value = default(T);
            string text;
            if (!base.TryGetValue(key, out text))
            {
                return false;
            }

            try
            {
                value = Convert<T>(text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Splits the value at the separator, so "a,b" gives two entries. A missing key gives false
        /// and an empty array, never null.
        /// </summary>
        public bool TryGetArray(string key, out string[] values, char separator)
        {
            string text;
            if (base.TryGetValue(key, out text) && text != null)
            {
                values = text.Split(separator);
                return true;
            }
            values = new string[0];
            return false;
        }

        /// <summary>
        /// Reads a setting that must be present: a missing key throws KeyNotFoundException.
        /// </summary>
        public T Index<T>(string key)
        {
            return Convert<T>(this[key]);
        }

        /// <summary>
        /// Copies every entry of data over this one, so values that arrive later (a server
        /// configuration, a domain override) replace the ones read before.
        /// </summary>
        public void Merge(ConfigurationDictionary data)
        {
            if (data == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> entry in data)
            {
                this[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// Copies the entries into a dictionary of objects, replacing keys it already holds.
        /// </summary>
        public void CopyTo(IDictionary<string, object> destination)
        {
            foreach (KeyValuePair<string, string> entry in this)
            {
                destination[entry.Key] = entry.Value;
            }
        }

        private static T Convert<T>(string text)
        {
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsAssignableFrom(typeof(string)) || text == null)
            {
                return (T)(object)text;
            }
            if (target.IsEnum)
            {
                return (T)Enum.Parse(target, text, true);
            }
            TypeConverter converter = TypeDescriptor.GetConverter(target);
            return (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, text.Trim());
        }
    }
}
