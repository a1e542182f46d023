/*
 * Keeps one row's values in a single dictionary keyed by name and serves it three ways: typed
 * GetValue and SetValue, dynamic member access, and a type descriptor whose properties are the
 * keys stored at the time of the call. Dynamic sets and descriptor sets both go through SetValue,
 * so each of them raises PropertyChanged with the member's name. A name becomes a property only
 * once some value, even null, has been stored under it.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// The object behind a DataRow: values by column name, readable and writable as dynamic members
    /// and, for data binding and export, as properties through its type descriptor.
    /// </summary>
    public class DynamicObject : System.Dynamic.DynamicObject, INotifyPropertyChanged, ICustomTypeDescriptor
    {
        /// <summary>
        /// Uses the default string comparer, so names are case-sensitive: "Price" and "price" are
        /// two columns.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public T GetValue<T>(string propertyName)
        {
            object value;
            // A missing key, a null value or a value of another type all give default(T); a stored
            // int 5 read as GetValue<long> gives 0, because the is-check does not convert.
            if (_values.TryGetValue(propertyName, out value) && value is T)
            {
                return (T)value;
            }
            return default(T);
        }

        public void SetValue<T>(string propertyName, T value)
        {
            // Adds the name or overwrites it, and raises the event even when the new value equals
            // the old one.
            _values[propertyName] = value;
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _values.Keys;
        }

        public override bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result)
        {
            // A name never stored returns false, so a dynamic read of it fails rather than
            // yielding null.
            return _values.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(System.Dynamic.SetMemberBinder binder, object value)
        {
            SetValue<object>(binder.Name, value);
            // Always succeeds, so assigning any new name adds it as a column.
            return true;
        }

        #region ICustomTypeDescriptor

        public PropertyDescriptorCollection GetProperties()
        {
            // Built anew on every call, so a property added later shows up only on the next call.
            return new PropertyDescriptorCollection(_values.Keys.Select(name => (PropertyDescriptor)new ValuePropertyDescriptor(name)).ToArray());
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; every stored name is returned.
            return GetProperties();
        }

        public AttributeCollection GetAttributes() { return AttributeCollection.Empty; }

        public string GetClassName() { return GetType().Name; }

        public string GetComponentName() { return null; }

        public TypeConverter GetConverter() { return null; }

        public EventDescriptor GetDefaultEvent() { return null; }

        public PropertyDescriptor GetDefaultProperty() { return null; }

        public object GetEditor(Type editorBaseType) { return null; }

        public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }

        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }

        /// <summary>
        /// Each descriptor is handed this object as its component.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }

        #endregion

        private class ValuePropertyDescriptor : PropertyDescriptor
        {
            public ValuePropertyDescriptor(string name) : base(name, null) { }

            public override Type ComponentType { get { return typeof(DynamicObject); } }

            public override bool IsReadOnly { get { return false; } }

            public override Type PropertyType { get { return typeof(object); } }

            public override bool CanResetValue(object component) { return false; }

            /// <summary>
            /// The descriptor holds only the name, and the component must be a DynamicObject; a
            /// name missing from the component reads as null.
            /// </summary>
            public override object GetValue(object component) { return ((DynamicObject)component).GetValue<object>(Name); }

            public override void ResetValue(object component) { }

            public override void SetValue(object component, object value) { ((DynamicObject)component).SetValue<object>(Name, value); }

            public override bool ShouldSerializeValue(object component) { return false; }
        }
    }
}
