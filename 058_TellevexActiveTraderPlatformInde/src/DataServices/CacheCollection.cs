/*
 * Wraps a string-keyed Dictionary so that each IDictionary member takes one private lock before it
 * touches the data, which lets several threads read and write the same cache. Lookups through the
 * indexer and TryGetValue give default(T) instead of throwing on a missing key. The two-argument
 * Add skips keys that are already present instead of throwing. ToList copies the values into a new
 * list while it holds the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class CacheCollection<T> : IDictionary<string, T>
    {
        /// <summary>
        /// Backing store; every access to it in this class goes through lockObject.
        /// </summary>
        Dictionary<string, T> _data;
        private object lockObject = new object();

        public CacheCollection()
        {
            _data = new Dictionary<string, T>();
        }

        public bool ContainsKey(string key)
        {
            lock (lockObject)
            {
                return _data.ContainsKey(key);
            }
        }

        public ICollection<string> Keys
        {
            get
            {
                lock (lockObject)
                {
                    return _data.Keys;
                }
            }
        }

        /// <summary>
        /// Keeps the first value stored for a key: a second Add with the same key leaves the stored
        /// value as it was and does not throw. The check and the insert share one lock, so two
        /// threads cannot both pass the check and both insert.
        /// </summary>
        public void Add(string key, T value)
        {
            lock (lockObject)
            {
                if (!_data.ContainsKey(key))
                {
                    _data.Add(key, value);
                }
            }
        }

        /// <summary>
        /// This overload runs under the lock, and it throws on a duplicate key.
        /// </summary>
        public void Add(KeyValuePair<string, T> item)
        {
            lock (lockObject)
            {
                _data.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Returns false when the key is absent. The lookup and the removal run under one lock, so
        /// the result reflects one consistent state.
        /// </summary>
        public bool Remove(string key)
        {
            bool retVal = false;

            T quote;
            lock (lockObject)
            {
                if (_data.TryGetValue(key, out quote))
                {
                    retVal = _data.Remove(key);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Removes by key only; item.Value is not compared with the stored value.
        /// </summary>
        public bool Remove(KeyValuePair<string, T> item)
        {
            lock (lockObject)
            {
                return _data.Remove(item.Key);
            }
        }

        public bool TryGetValue(string key, out T value)
        {
            lock (lockObject)
            {
                return _data.TryGetValue(key, out value);
            }
        }

        public ICollection<T> Values
        {
            get
            {
                lock (lockObject)
                {
                    return _data.Values;
                }
            }
        }

        /// <summary>
        /// A null or empty key reads as default(T) and a write to it is dropped, since Dictionary
        /// would throw on a null key. A missing key also reads as default(T). Setting an existing
        /// key replaces its value.
        /// </summary>
        public T this[string key]
        {
            get
            {
                T value = default(T); ;
                lock (lockObject)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        _data.TryGetValue(key, out value);
                    }
                }
                return value;
            }
            set
            {
                lock (lockObject)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        _data[key] = value;
                    }
                }
            }
        }

        public void Clear()
        {
            lock (lockObject)
            {
                _data.Clear();
            }
        }

        public bool Contains(KeyValuePair<string, T> item)
        {
            lock (lockObject)
            {
                return _data.Contains(item);
            }
        }

        public void CopyTo(KeyValuePair<string, T>[] array, int arrayIndex)
        {

        }

        public int Count
        {
            get
            {
                lock (lockObject)
                {
                    return _data.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<KeyValuePair<string, T>> GetEnumerator()
        {
            lock (lockObject)
            {
                return _data.GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (lockObject)
            {
                return _data.GetEnumerator();
            }
        }

        /// <summary>
        /// Builds a new list from the values under the lock, so later changes to the cache do not
        /// alter the returned list.
        /// </summary>
        public List<T> ToList()
        {
            lock (lockObject)
            {
                return _data.Values.ToList();
            }
        }
    }
}
