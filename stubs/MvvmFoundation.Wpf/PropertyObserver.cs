// Stand-in for the MvvmFoundation.Wpf library (not served by the package registry): only the
// members this program calls, written from its callers. Calls a handler when a named property of
// an object changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace MvvmFoundation.Wpf
{
    /// <summary>
    /// Listens to the source through the weak PropertyChanged event manager, so the observer does
    /// not keep the source alive. A change with no property name (everything changed) calls every
    /// registered handler.
    /// </summary>
    public class PropertyObserver<TPropertySource> : IWeakEventListener
        where TPropertySource : INotifyPropertyChanged
    {
        private readonly Dictionary<string, Action<TPropertySource>> _handlers = new Dictionary<string, Action<TPropertySource>>();
        private readonly WeakReference _source;

        public PropertyObserver(TPropertySource propertySource)
        {
            if (propertySource == null)
            {
                throw new ArgumentNullException("propertySource");
            }
            _source = new WeakReference(propertySource);
        }

        /// <summary>
        /// Registers handler for the property the expression reads (x => x.Name); registering the
        /// same property again replaces its handler. Returns this observer, so calls can be chained.
        /// </summary>
        public PropertyObserver<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            TPropertySource source = GetSource();
            if (source != null)
            {
                if (_handlers.Count == 0)
                {
                    PropertyChangedEventManager.AddListener(source, this, string.Empty);
                }
                _handlers[GetPropertyName(expression)] = handler;
            }
            return this;
        }

        public PropertyObserver<TPropertySource> UnregisterHandler(Expression<Func<TPropertySource, object>> expression)
        {
            TPropertySource source = GetSource();
            if (source != null && _handlers.Remove(GetPropertyName(expression)) && _handlers.Count == 0)
            {
                PropertyChangedEventManager.RemoveListener(source, this, string.Empty);
            }
            return this;
        }

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType != typeof(PropertyChangedEventManager))
            {
                return false;
            }
            OnPropertyChanged(sender, (PropertyChangedEventArgs)e);
            return true;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TPropertySource source = (TPropertySource)sender;
            if (String.IsNullOrEmpty(e.PropertyName))
            {
                foreach (Action<TPropertySource> handler in new List<Action<TPropertySource>>(_handlers.Values))
                {
                    handler(source);
                }
            }
            else
            {
                Action<TPropertySource> handler;
                if (_handlers.TryGetValue(e.PropertyName, out handler))
                {
                    handler(source);
                }
            }
        }

        private TPropertySource GetSource()
        {
            object target = _source.Target;
            return target == null ? default(TPropertySource) : (TPropertySource)target;
        }

        /// <summary>
        /// A value-typed property is read through a conversion to object, which is looked through.
        /// </summary>
        private static string GetPropertyName(Expression<Func<TPropertySource, object>> expression)
        {
            System.Linq.Expressions.Expression body = expression.Body;
            UnaryExpression conversion = body as UnaryExpression;
            if (conversion != null)
            {
                body = conversion.Operand;
            }
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must read a property, as in x => x.Name.", "expression");
            }
            return member.Member.Name;
        }
    }
}
