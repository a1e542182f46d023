/*
 * A string-keyed bag of preference values, serialized through its public _data dictionary. The
 * indexer sets DirtyFlag whenever a key is added or its stored reference changes. Clone and
 * GetAsDictionary make shallow copies, and Merge writes each source entry through the indexer so
 * that dirtiness is tracked.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    [DataContract]
    public class PreferenceData : INotifyPropertyChanged
    {
        public object this[string key]
        {
            get
            {
                // A missing key returns null, which cannot be told apart from a stored null.
                if (!ContainsKey(key)) return null;
                return _data[key];
            }
            set
            {
                if (!ContainsKey(key))
                {
                    _data.Add(key, value);
                    DirtyFlag = true;
                }
                else
                {
                    // This is reference comparison on object: two boxed 5s are different
                    // references, so setting 5 again marks the data dirty.
                    if (_data[key] != value)
                    {
                        _data[key] = value;
                        DirtyFlag = true;
                    }
                }
            }
        }

        public bool ContainsKey(string key)
        {
            return _data.ContainsKey(key);
        }

        /// <summary>
        /// Remove and Clear leave DirtyFlag unchanged.
        /// </summary>
        public bool Remove(string key)
        {
            return _data.Remove(key);
        }

        public void Clear()
        {
            _data.Clear();
        }

        public Dictionary<string, object> GetAsDictionary()
        {
            return new Dictionary<string, object>(_data);
        }

        public PreferenceData Clone()
        {
            // The clone starts with DirtyFlag false and no version.
            return new PreferenceData { _data = GetAsDictionary() };
        }

        public void Merge(PreferenceData source)
        {
            foreach (string key in source._data.Keys)
            {
                this[key] = source[key];
            }
        }

        [DataMember]
        public Dictionary<string, object> _data = new Dictionary<string, object>();
        public event PropertyChangedEventHandler PropertyChanged;

        public bool DirtyFlag { get; set; }
        public Version version { get; set; }

        private void SafePropertyChanged(PropertyChangedEventArgs value)
        {
            // The handler is copied to a local, so an unsubscribe between the null check and the
            // call cannot null it.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (null != handler)
            {
                handler(this, value);
            }
        }

        /// <summary>
        /// Returns the unboxed value when obj is a boxed T; null or any other type returns
        /// default(T), so SafeCast&lt;int&gt;("5") returns 0.
        /// </summary>
        protected static T SafeCast<T>(object obj) where T : struct
        {
            if (obj is T)
            {
                T? val = (T)obj;
                if (null != val)
                {
                    return val.Value;
                }
                else return new T();
            }
            else return new T();
        }

    }
}
