/*
 * Formats a change percentage as text wrapped in "(…%)". Doubles, longs and ints are formatted
 * with the format string passed as the converter parameter, and non-empty strings are wrapped as
 * they are. Null, empty strings and other types are returned untouched. Doubles with more than two
 * decimal places are formatted with a culture copy that uses four decimals. ConvertBack returns
 * DependencyProperty.UnsetValue, so a two-way binding leaves the source unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System.Globalization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    /// <summary>
    /// Provides a way to better format the Change % field
    /// </summary>
    public class ChangePercentConverter : IValueConverter
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                double val = (double)value;
                // The fraction is taken from the default ToString text, dot included. For 1.23456
                // it is ".23456" (length 6), which exceeds 3 and triggers four decimals. For 0.5
                // it is ".5", so the culture's default is kept.
                string s = val.ToString();

                int i = s.IndexOf('.');
                string fraction = "";

                if (i > 0)
                    fraction = s.Substring(i, s.Length - i);

                if (fraction.Length > 3)
                {
                    // The culture is cloned because the instance passed in may be read-only. The
                    // four digits apply to standard formats given without a precision, such as "N"
                    // or "F", and to "C" through CurrencyDecimalDigits. With "N", 1.23456 becomes
                    // "(1.2346%)".
                    culture = (CultureInfo)culture.Clone();
                    culture.NumberFormat.NumberDecimalDigits = 4;
                    culture.NumberFormat.CurrencyDecimalDigits = 4;
                }


                return string.Format("({0}%)", val.ToString(parameter.ToString(), culture));
            }

            // Integer values skip the decimal check and use the culture as given.
            if (value is long)
            {
                long val = (long)value;
                return string.Format("({0}%)", val.ToString(parameter.ToString(), culture));
            }
            if (value is int)
            {
                int val = (int)value;
                return string.Format("({0}%)", val.ToString(parameter.ToString(), culture));
            }

            if (value is string && !string.IsNullOrEmpty(value.ToString()))
            {
                return string.Format(culture, "({0}%)", value);
            }

            return value;
        }//end Convert()

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }//end ConvertBack()
    }//end class ChangePercentConverter
}
