using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    /// <summary>
    /// Used for one-way bindings only; Convert always yields null and ConvertBack always yields
    /// UnsetValue, so the target shows its null value.
    /// </summary>
    public class AsOfDateTimeConverter : IValueConverter
    {
        /// <summary>
        /// Converts the text.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;

        }


        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
