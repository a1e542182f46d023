// Stand-in for an outside library: the Blend SDK's Microsoft.Expression.Interactions
// (namespace Microsoft.Expression.Interactivity.Core). Only the DataTrigger that the program
// derives from is held.
using System.Windows;
using System.Windows.Interactivity;

namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>
    /// Trigger that runs its actions when the bound value equals <see cref="Value"/>. The bound
    /// value is checked each time it changes, and whenever a subclass calls
    /// <see cref="EvaluateBindingChange"/>.
    /// </summary>
    public class DataTrigger : TriggerBase<DependencyObject>
    {
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.Register("Binding", typeof(object), typeof(DataTrigger), new PropertyMetadata(OnBindingChanged));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(DataTrigger), new PropertyMetadata(null));

        public object Binding
        {
            get { return GetValue(BindingProperty); }
            set { SetValue(BindingProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataTrigger)d).EvaluateBindingChange(e);
        }

        /// <summary>
        /// Runs the actions when the trigger is attached and the bound value equals Value. A
        /// value of another type is converted to the bound value's type before comparing, so
        /// "5" from XAML matches a bound 5.
        /// </summary>
        protected virtual void EvaluateBindingChange(object args)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            if (AreEqual(Binding, Value))
            {
                InvokeActions(args);
            }
        }

        private static bool AreEqual(object bound, object value)
        {
            if (bound == null || value == null)
            {
                return bound == null && value == null;
            }

            if (bound.GetType() != value.GetType())
            {
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(bound.GetType());
                if (converter != null && converter.CanConvertFrom(value.GetType()))
                {
                    try
                    {
                        value = converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value);
                    }
                    catch (System.Exception)
                    {
                        return false;
                    }
                }
            }

            return Equals(bound, value);
        }
    }
}
