using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Tellevex.Ralrivik.Commons.Theming
{
    /// <summary>
    /// Reads a single entry out of a bound ResourceDictionary, using the converter parameter as the
    /// key.
    /// </summary>
    [ValueConversion(typeof(ResourceDictionary), typeof(object))]
    public class ThemeConverter : IValueConverter
    {
        #region Convert
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            object result;

            var key = parameter as string;

            try
            {
                var dicitonary = value as ResourceDictionary;
                
                // A missing dictionary, a blank key or an absent key all yield null rather than
                // throwing, so the binding target simply gets no value.
                if (dicitonary == null || string.IsNullOrWhiteSpace(key) || !dicitonary.Contains(key))
                {
                    return null;
                }

                // Any exception raised while fetching the entry is swallowed below, so the binding
                // receives null instead of failing.
                result = dicitonary[key];
            }
            catch (Exception)
            {
                result = null;
            }

            return result;
        }
        #endregion

        #region ConvertBack
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// Always <see cref="DependencyProperty.UnsetValue"/>.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetType">The type to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
