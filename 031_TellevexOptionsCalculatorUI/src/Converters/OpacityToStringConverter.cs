namespace Tellevex.OptionsCalculator.UI.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converter from opacity double to string
    /// </summary>
    public class OpacityToStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">double for conversion</param>
        /// <param name="targetType">type of target - string</param>
        /// <param name="parameter">convert parameter</param>
        /// <param name="culture">cultureinfo</param>
        /// <returns>converted value</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double is formatted; null or any other type shows as empty text.
            if (value is double)
            {
                return FormatOpacity((double)value);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// ConvertBack method
        /// </summary>
        /// <param name="value">string for conversion</param>
        /// <param name="targetType">type of target - double</param>
        /// <param name="parameter">convert parameter</param>
        /// <param name="culture">cultureinfo</param>
        /// <returns>converted value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                return GetOpacity((string)value);
            }

            // Non-string input converts back to fully transparent.
            return 0d;
        }

        /// <summary>
        /// Format opacity
        /// </summary>
        /// <param name="opacity">opacity value</param>
        /// <returns>formatted opacity</returns>
        private static string FormatOpacity(double opacity)
        {
            // Scales to a whole percentage with midpoint-to-even rounding, e.g. 0.5 gives "50 %"
            // and 0.125 gives "12 %".
            return string.Format("{0} %", System.Convert.ToString(System.Convert.ToInt32(opacity * 100)));
        }

        /// <summary>
        /// Get opacity from string incoming text
        /// </summary>
        /// <param name="opacityText">string with text opacity value</param>
        /// <returns>opacity as double</returns>
        private static double GetOpacity(string opacityText)
        {
            // Strips the percent sign and all spaces so "50 %", "50%" and " 50" all parse the same
            // way.
            string opacity = opacityText.Replace("%", string.Empty);
            opacity = opacity.Replace(" ", string.Empty);
            int resultOpacity;
            if (int.TryParse(opacity, out resultOpacity))
            {
                // Values above 100 are clamped so opacity never exceeds 1.0; negative numbers are
                // not clamped and pass through, e.g. "-20" gives -0.2.
                resultOpacity = resultOpacity > 100 ? 100 : resultOpacity;
                return System.Convert.ToDouble(resultOpacity) / System.Convert.ToDouble(100);    
            }

            // Unparseable text, including empty or decimal input such as "50.5", yields 0.
            return 0;
        }
    }
}
