using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    /// <summary>
    /// Converts value into its negative.
    /// </summary>
    public class NegativeValueConverter : IValueConverter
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
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // A bool is inverted, so true gives false. Other values are converted to Int32 and
            // negated, for example 5 gives -5 and "7" gives -7. A value that cannot be converted
            // gives UnsetValue, and null gives an empty string.
            object result;
            if (value != null)
            {
                if (value is bool)
                {
                    return !((bool)value);
                }
                try
                {
                    // Convert.ToInt32 rounds fractional values to the nearest integer, with ties
                    // going to the even one, before negating, so 2.5 gives -2.
                    result = -System.Convert.ToInt32(value);
                }
                catch (Exception)
                {
                    result = DependencyProperty.UnsetValue;
                }
            }
            else
            {
                return string.Empty;
            }

            return result;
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
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
