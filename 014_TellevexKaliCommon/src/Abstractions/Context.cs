using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;

namespace Tellevex.Kali.Common.Abstractions
{
    /// <summary>
    /// A bag of named values passed between tools (the symbol, account, quantity a tool is opened
    /// with). Setting a value through the indexer or one of the named properties raises
    /// PropertyChanged with the key as the property name, so "Symbol" is both the key and the name
    /// that listeners see. Reading a missing key gives null.
    /// The container's single export is the application's global context.
    /// </summary>
    [Serializable]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class Context : Dictionary<string, object>, INotifyPropertyChanged
    {
        public Context()
        {
        }

        protected Context(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public new object this[string key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set
            {
                base[key] = value;
                OnPropertyChanged(key);
            }
        }

        public string Symbol
        {
            get { return this["Symbol"] as string; }
            set { this["Symbol"] = value; }
        }

        public string AccountNumber
        {
            get { return this["AccountNumber"] as string; }
            set { this["AccountNumber"] = value; }
        }

        public string AccountType
        {
            get { return this["AccountType"] as string; }
            set { this["AccountType"] = value; }
        }

        public string TradeAction
        {
            get { return this["TradeAction"] as string; }
            set { this["TradeAction"] = value; }
        }

        public string OrderType
        {
            get { return this["OrderType"] as string; }
            set { this["OrderType"] = value; }
        }

        public string OrderAction
        {
            get { return this["OrderAction"] as string; }
            set { this["OrderAction"] = value; }
        }

        public string Url
        {
            get { return this["Url"] as string; }
            set { this["Url"] = value; }
        }

        /// <summary>
        /// Any stored number is read as a double; a missing quantity is 0.
        /// </summary>
        public double OrderQuantity
        {
            get
            {
                object value = this["OrderQuantity"];
                return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            set { this["OrderQuantity"] = value; }
        }

        /// <summary>
        /// A missing tab index is 0, the first tab.
        /// </summary>
        public int TabIndex
        {
            get
            {
                object value = this["TabIndex"];
                return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            set { this["TabIndex"] = value; }
        }

        /// <summary>
        /// A new context with the same entries. The values themselves are shared, not copied.
        /// </summary>
        public Context Clone()
        {
            Context clone = new Context();
            foreach (KeyValuePair<string, object> entry in this)
            {
                clone.Add(entry.Key, entry.Value);
            }
            return clone;
        }

        /// <summary>
        /// Sets every entry of other over this one; each key set raises PropertyChanged.
        /// </summary>
        public void Merge(Context other)
        {
            if (other == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> entry in other)
            {
                this[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// The entries as a plain dictionary, for example to fill a URL template from them.
        /// </summary>
        public Dictionary<string, object> GetAsDictionary()
        {
            return new Dictionary<string, object>(this);
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
