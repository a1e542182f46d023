using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    /// <summary>
    /// Converts Enum Value to its corresponding string representation
    /// </summary>
    public class EnumToStringConverter : IValueConverter
    {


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
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value, not only an enum, is converted with ToString. Null gives an empty string.
            if (value != null)
            {
                return value.ToString();
            }

            return string.Empty;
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
            // One-way only: the binding source is never updated.
            return DependencyProperty.UnsetValue;
        }
    }
}
