using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Tellevex.Ralrivik.Commons
{
    /// <summary>
    /// Base class for objects that tell bound views when one of their properties changes.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after a property value has changed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the named property. An empty name tells the
        /// listeners that every property may have changed.
        /// </summary>
        /// <param name="propertyName">name of the changed property</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the property named by the expression, e.g.
        /// <c>RaisePropertyChanged(() => Symbol)</c>.
        /// </summary>
        /// <typeparam name="T">type of the property</typeparam>
        /// <param name="propertyExpression">expression naming the property</param>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(PropertySupport.ExtractPropertyName(propertyExpression));
        }
    }
}
