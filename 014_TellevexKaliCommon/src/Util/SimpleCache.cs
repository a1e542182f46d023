/*
 * Unbounded in-memory ICache exported under its full type name, so CacheFilter can name it as
 * cacheTypeName. Flush and Shutdown do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.Kali.Common.Util
{
    [Export("Tellevex.Kali.Common.Util.SimpleCache", typeof(ICache))]
    public class SimpleCache :ICache
    {
        private Dictionary<String, Object> _contents = new Dictionary<string, object>();

        #region ICache Members

        public void Flush()
        {}

        public void Shutdown()
        {}

        public T GetData<T>(string cacheKey) where T : class
        {
            Object value = null;
            _contents.TryGetValue(cacheKey, out value);
            // A missing key and a stored value of another type both give null.
            return value as T;
        }

        public void Add<T>(string key, T value)
        {
            // Dictionary.Add throws on a key that is already present.
            _contents.Add(key, value);
        }
        #endregion
    }
}
