/*
 * Formats a percent change as text wrapped in parentheses with a percent sign, such as "(1.25%)".
 * Numbers are formatted with the format string passed as the converter parameter. Non-empty
 * strings are wrapped as given.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class ChangePercentConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Double)
            {
                Double percent = (Double)value;
                String percentStr = percent.ToString();
                // The fraction keeps its leading dot, so a length over 3 means more than two
                // decimal places: 1.23456 gives ".23456" (length 6), while 1.25 gives ".25"
                // (length 3).
                int index = percentStr.IndexOf('.');
                String fraction = "";
                if (index > 0)
                {
                    fraction = percentStr.Substring(index, percentStr.Length - index);
                }

                if (fraction.Length > 3)
                {
                    // Cloned because the supplied culture may be read-only and shared. The copy
                    // raises the default decimals to 4, which matters for format strings without a
                    // precision, so 1.23456 with "N" gives "(1.2346%)".
                    culture = (CultureInfo)culture.Clone();
                    culture.NumberFormat.NumberDecimalDigits = 4;
                    culture.NumberFormat.CurrencyDecimalDigits = 4;
                }
                // The parameter must be non-null, since its text is the numeric format string.
                return string.Format("({0}%)", percent.ToString(parameter.ToString(), culture));
            }
            else if (value is Int64)
            {
                Int64 percent = (Int64)value;
                return string.Format("({0}%)", percent.ToString(parameter.ToString(), culture));
            }
            else if (value is int)
            {
                int percent = (int)value;
                return string.Format("({0}%)", percent.ToString(parameter.ToString(), culture));
            }
            else if (value is string && !string.IsNullOrEmpty(value.ToString()))
            {
                return string.Format(culture, "({0}%)", new object[] { value });
            }
            // Null, empty strings and other types such as decimal or float pass through
            // unformatted.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        #endregion
    }
}
