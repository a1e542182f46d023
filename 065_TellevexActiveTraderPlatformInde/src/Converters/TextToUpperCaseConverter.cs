#region Namespaces

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    /// <summary>
    /// Convert input value to Upper case value
    /// </summary>
    public class TextToUpperCaseConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter,
                      System.Globalization.CultureInfo culture)
        {
            // Only strings are upper-cased. Null and any other type pass through unchanged, so a
            // bound number keeps its own formatting.
            if (value is string)
            {
                //get value to invariant culture in upper case
                string text = value as string;

                // This uses the invariant culture rather than the culture argument, so the result
                // does not depend on the user's locale settings.
                return text.ToUpperInvariant();
            }

            return value;
        }

        /// <summary>
        /// Convert back
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter,
                        System.Globalization.CultureInfo culture)
        {
            // There is no way back to the original casing, so this converter only suits one-way
            // bindings.
            throw new NotSupportedException();
        }
    }
}
