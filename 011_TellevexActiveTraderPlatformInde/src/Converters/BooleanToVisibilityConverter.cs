/*
 * One-way bool-to-Visibility converter that can also be written inline in XAML as a markup
 * extension. ProvideValue hands out a single, lazily created static instance. Every markup use
 * therefore shares that one converter rather than the instance the parser built.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class BooleanToVisibilityConverter : MarkupExtension, IValueConverter
    {
        #region Fields
        private static BooleanToVisibilityConverter _converter = null;
        #endregion // Fields
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False gives Collapsed, which removes the element from layout rather than only hiding
            // it.
            Visibility vis = Visibility.Collapsed;

            // The value must be a bool; this unboxing cast has no fallback.
            bool isShow = (bool)value;
            if (isShow)
            {
                vis = Visibility.Visible;
            }

            return vis;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UnsetValue tells the binding there is no value to write back, leaving the source
            // unchanged.
            return DependencyProperty.UnsetValue;
        }

        #endregion // IValueConverter implementation
        #region Private Properties

        private static BooleanToVisibilityConverter Converter
        {
            get
            {
                if (_converter == null)
                {
                    _converter = new BooleanToVisibilityConverter();
                }
                return _converter;
            }
        }
        #endregion // Private Properties
        #region Public Methods
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Converter;
        }
        #endregion // Public Methods
    }
}
