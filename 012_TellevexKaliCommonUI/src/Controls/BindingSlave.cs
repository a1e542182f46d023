/*
 * Exposes one object-valued dependency property, Value, and reports each change to it as a
 * PropertyChanged event named "Value". A value fed in through a WPF binding can then be observed
 * by any INotifyPropertyChanged listener.
 */
using System.ComponentModel;
using System.Windows;

namespace Tellevex.Kali.CommonUI.Controls
{
    // allows us to bind a FrameworkElement to a DataContext and a Value
    public class BindingSlave : FrameworkElement, INotifyPropertyChanged
    {
        #region Value Property

        /// <summary>
        /// The default is null. OnValueChanged runs each time the effective value changes, whether
        /// it was set directly or through a binding.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(BindingSlave), new PropertyMetadata(null, OnValueChanged));

        #endregion

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var bs = depObj as BindingSlave;
            bs.OnPropertyChanged("Value");
        }

        #region INPC

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
