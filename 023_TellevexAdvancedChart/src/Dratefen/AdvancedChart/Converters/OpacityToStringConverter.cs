/*
 * Shows a 0-to-1 opacity as a whole-number percentage string and parses such a string back into an
 * opacity.
 */
using System;
using System.Windows.Data;

namespace Dratefen.AdvancedChart.Converters
{
    public class OpacityToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return FormatOpacity((double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetOpacity((string)value);
        }

        /// <summary>
        /// Format the Opacity to percentage: 0.0 - 100%
        /// </summary>
        /// <param name="opacity"></param>
        /// <returns></returns>
        private static string FormatOpacity(double opacity)
        {
            // Scales to percent and rounds to the nearest integer: 0.37 gives "37 %".
            return  string.Format("{0} %", System.Convert.ToString(System.Convert.ToInt32(opacity * 100)));
        }

        /// <summary>
        /// Gets the opacity between 0.0 - 1.0
        /// </summary>        
        private static double GetOpacity(string opacityText)
        {
            // Percent signs and all spaces are stripped before parsing, so "37 %" and "37%" both
            // give 0.37.
            string opacityValue = opacityText.Replace("%", string.Empty);            
            opacityValue = opacityValue.Replace(" ", string.Empty);
            int nValue;
            // Only whole numbers parse, so text such as "37.5" or an empty string returns 0;
            // values above 100 are capped so the result does not exceed 1.0.
            if (Int32.TryParse(opacityValue, out nValue))
            {                                                                
                nValue = nValue > 100 ? 100 : nValue;
                return System.Convert.ToDouble(nValue) / System.Convert.ToDouble(100);
            }
            return 0;
        }
    }
}
