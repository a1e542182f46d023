using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    /// <summary>
    /// Value converter that converts from a bool to a double based on a parameter; the double that
    /// is returned is DoubleNaN if the bool is true
    /// </summary>
    public class InverseConditionalDoubleValueConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value based on a parameter
        /// </summary>
        /// <param name="value">a bool</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">the double that the value should be if the bool is false</param>
        /// <param name="culture">The culture.</param>
        /// <returns>false passed parameter or NaN if the bool is true</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-bool value, or a parameter that is not a string parsable as a double, falls
            // through to NaN.
            if (value is bool)
            {
                var invertedValue = !(bool)value;
                double desired;
                
                // Parsing uses the current culture, so a parameter such as "1.5" reads differently
                // where the decimal separator is a comma.
                if (double.TryParse(parameter as string, out desired))
                {
                    // A false input gives the parsed parameter, for example "200" gives 200.0; a
                    // true input gives NaN.
                    return invertedValue ? desired : double.NaN;
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        /// <param name="value">the double</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>a NotSupportedException</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The exception is returned, not thrown, so a two-way binding receives the exception
            // object as its value.
            return new NotSupportedException();
        }
    }
}
